// Stand-in for NGUI 3 UICamera, headless: the UI camera, the current touch, and the host's click entry point UICamera.Click.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ClickNotification
    {
        None,
        Always,
        BasedOnDelta,
    }

    public class MouseOrTouch
    {
        public Vector2 pos;
        public GameObject current;
        public GameObject pressed;
        public ClickNotification clickNotification = ClickNotification.Always;
    }

    private static readonly List<UICamera> list = new List<UICamera>();

    public static MouseOrTouch currentTouch;

    public static GameObject hoveredObject { get; set; }

    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera uiCam in list)
            {
                if (uiCam != null)
                {
                    return uiCam.GetComponent<Camera>();
                }
            }
            return null;
        }
    }

    protected void OnEnable()
    {
        list.Add(this);
    }

    protected void OnDisable()
    {
        list.Remove(this);
    }

    /// <summary>
    /// A click on go as NGUI delivers it: refused when go is inactive or its collider is disabled;
    /// otherwise "OnClick" is sent to go's components, one of which is a UIEventTrigger.
    /// </summary>
    public static bool Click(GameObject go)
    {
        if (go == null || !go.activeInHierarchy)
        {
            return false;
        }

        Collider col = go.GetComponent<Collider>();
        if (col != null && !col.enabled)
        {
            return false;
        }

        if (go.GetComponent<UIEventTrigger>() == null)
        {
            go.AddComponent<UIEventTrigger>();
        }

        MouseOrTouch previous = currentTouch;
        MouseOrTouch touch = new MouseOrTouch();
        touch.current = go;
        touch.pressed = go;
        currentTouch = touch;
        try
        {
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
        finally
        {
            currentTouch = previous;
        }
        return true;
    }
}
