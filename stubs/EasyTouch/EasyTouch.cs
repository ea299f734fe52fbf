// Stand-in for EasyTouch 3, headless: its static gesture events, raised by the host's touch commands through the Fire* methods.
using UnityEngine;

public class EasyTouch : MonoBehaviour
{
    public delegate void TouchStartHandler(Gesture gesture);
    public delegate void LongTapStartHandler(Gesture gesture);
    public delegate void LongTapHandler(Gesture gesture);
    public delegate void LongTapEndHandler(Gesture gesture);
    public delegate void TouchStart2FingersHandler(Gesture gesture);
    public delegate void TouchUp2FingersHandler(Gesture gesture);
    public delegate void PinchInHandler(Gesture gesture);
    public delegate void PinchOutHandler(Gesture gesture);

    public static event TouchStartHandler On_TouchStart;
    public static event LongTapStartHandler On_LongTapStart;
    public static event LongTapHandler On_LongTap;
    public static event LongTapEndHandler On_LongTapEnd;
    public static event TouchStart2FingersHandler On_TouchStart2Fingers;
    public static event TouchUp2FingersHandler On_TouchUp2Fingers;
    public static event PinchInHandler On_PinchIn;
    public static event PinchOutHandler On_PinchOut;

    public static void FireTouchStart(Vector2 position)
    {
        TouchStartHandler handler = On_TouchStart;
        if (handler != null)
        {
            handler(NewGesture(position, 0f));
        }
    }

    public static void FireLongTapStart(Vector2 position, float actionTime)
    {
        LongTapStartHandler handler = On_LongTapStart;
        if (handler != null)
        {
            handler(NewGesture(position, actionTime));
        }
    }

    public static void FireLongTap(Vector2 position, float actionTime)
    {
        LongTapHandler handler = On_LongTap;
        if (handler != null)
        {
            handler(NewGesture(position, actionTime));
        }
    }

    public static void FireLongTapEnd(Vector2 position, float actionTime)
    {
        LongTapEndHandler handler = On_LongTapEnd;
        if (handler != null)
        {
            handler(NewGesture(position, actionTime));
        }
    }

    public static void FireTouchStart2Fingers()
    {
        TouchStart2FingersHandler handler = On_TouchStart2Fingers;
        if (handler != null)
        {
            handler(NewGesture(Vector2.zero, 0f));
        }
    }

    /// <summary>
    /// One frame of a two-finger pinch: the fingers move apart (delta above zero, pinch out) or
    /// together (delta below zero, pinch in) by |delta| pixels.
    /// </summary>
    public static void FirePinch(float delta)
    {
        Gesture pinch = NewGesture(Vector2.zero, 0f);
        pinch.deltaPinch = Mathf.Abs(delta);
        if (delta > 0f)
        {
            PinchOutHandler handler = On_PinchOut;
            if (handler != null)
            {
                handler(pinch);
            }
        }
        else if (delta < 0f)
        {
            PinchInHandler handler = On_PinchIn;
            if (handler != null)
            {
                handler(pinch);
            }
        }
    }

    public static void FireTouchUp2Fingers()
    {
        TouchUp2FingersHandler handler = On_TouchUp2Fingers;
        if (handler != null)
        {
            handler(NewGesture(Vector2.zero, 0f));
        }
    }

    private static Gesture NewGesture(Vector2 position, float actionTime)
    {
        Gesture g = new Gesture();
        g.position = position;
        g.actionTime = actionTime;
        return g;
    }
}
