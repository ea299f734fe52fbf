/*
 * Relays four EasyTouch gestures to public Action fields that other code assigns: touch start,
 * long-tap start, long tap and long-tap end. The static event handlers are added in OnEnable and
 * removed in OnDisable and OnDestroy, so a disabled handler forwards nothing. Each relay invokes
 * its callback only when one is set, passing the gesture on unchanged.
 */
using System;
using UnityEngine;

public class TapHandler : MonoBehaviour
{
    /// <summary>
    /// Any of these callbacks may be left null, and each relay checks its own before calling it.
    /// </summary>
    public Action<Gesture> onTouchStart;
    public Action<Gesture> onLongTapStart;
    public Action<Gesture> onLongTap;
    public Action<Gesture> onLongTapEnd;

    private void OnEnable()
    {
        SubscribeEvent();
    }

    private void OnDisable()
    {
        UnsubscribeEvent();
    }

    private void OnDestroy()
    {
        // This can repeat the removal already done in OnDisable. Removing a delegate that is not
        // subscribed leaves a C# event unchanged.
        UnsubscribeEvent();
    }

    private void SubscribeEvent()
    {
        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_LongTapStart += On_LongTapStart;
        EasyTouch.On_LongTap += On_LongTap;
        EasyTouch.On_LongTapEnd += On_LongTapEnd;
    }

    private void UnsubscribeEvent()
    {
        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_LongTapStart -= On_LongTapStart;
        EasyTouch.On_LongTap -= On_LongTap;
        EasyTouch.On_LongTapEnd -= On_LongTapEnd;
    }

    private void On_TouchStart(Gesture gesture)
    {
        if (null != onTouchStart)
        {
            onTouchStart(gesture);
        }
    }

    private void On_LongTapStart(Gesture gesture)
    {
        if (null != onLongTapStart)
        {
            onLongTapStart(gesture);
        }
    }

    private void On_LongTap(Gesture gesture)
    {
        if (null != onLongTap)
        {
            onLongTap(gesture);
        }
    }

    private void On_LongTapEnd(Gesture gesture)
    {
        if (null != onLongTapEnd)
        {
            onLongTapEnd(gesture);
        }
    }
}
