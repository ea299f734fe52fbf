// Stand-in for NGUI 3 UICamera, headless: the UI camera, the current touch, and the host's entry points UICamera.Click and UICamera.Drag.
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
        public GameObject current;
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

        Touch(go, () => go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver));
        return true;
    }

    /// <summary>
    /// The widget under a screen point, as NGUI finds it: the first collider that a UI camera's ray
    /// hits becomes hoveredObject.
    /// </summary>
    public static bool Raycast(Vector3 inPos)
    {
        foreach (UICamera uiCam in list)
        {
            Camera cam = uiCam.GetComponent<Camera>();
            RaycastHit hit;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(inPos), out hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask))
            {
                hoveredObject = hit.collider.gameObject;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A drag over go as NGUI delivers it: OnDrag(delta) is sent to go's components (SpinWithMouse
    /// turns its model). The prefabs' UIDragScrollView passed a drag that no script takes to the
    /// scroll view holding the widget; the stand-in's views are flat, so such a widget moves by
    /// the delta as that scroll view would.
    /// </summary>
    public static bool Drag(GameObject go, Vector2 delta)
    {
        if (go == null || !go.activeInHierarchy)
        {
            return false;
        }

        Touch(go, () =>
        {
            bool received = false;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                received |= mb.ReceiveMessage("OnDrag", delta);
            }
            if (!received)
            {
                go.transform.localPosition += new Vector3(delta.x, delta.y, 0f);
            }
        });
        return true;
    }

    /// <summary>
    /// Runs what a touch on go does with currentTouch set to it, as NGUI does while it notifies.
    /// </summary>
    private static void Touch(GameObject go, System.Action notify)
    {
        MouseOrTouch previous = currentTouch;
        MouseOrTouch touch = new MouseOrTouch();
        touch.current = go;
        currentTouch = touch;
        try
        {
            notify();
        }
        finally
        {
            currentTouch = previous;
        }
    }
}
