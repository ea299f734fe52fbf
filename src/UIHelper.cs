/*
 * Sets the NGUI root size for a 1334x750 design and keeps a scale and an offset that map screen
 * pixels to UI coordinates. It also holds helpers that switch children on or off and set layers
 * down a hierarchy.
 */
using System;
using UnityEngine;

public static class UIHelper
{
    public const int perfectScreenWidth = 1334;
    public const int perfectScreenHeight = 750;
    
    private static Vector2 ui2ScreenScale = Vector2.zero;
    private static Vector2 ui2ScreenOffset = Vector2.zero;

    public static void SetScreen(ScreenOrientation orientation)
    {
        Screen.orientation = orientation;
        if (orientation == ScreenOrientation.Portrait)
        {
            // Portrait swaps the design size to 750x1334.
            AdaptiveUI(perfectScreenHeight, perfectScreenWidth);
        }
        else
        {
            AdaptiveUI();
        }
    }

    /// <summary>
    /// Adaptive UI
    /// </summary>
    /// <param name="ManualWidth">If UIRoot attach is on a Free Camera, Then it is Pixel; Or to Adjust according.</param>
    /// <param name="ManualHeight">If UIRoot attach is on a Free Camera, Then it is Pixel; Or to Adjust according.</param>
    public static void AdaptiveUI(int ManualWidth = perfectScreenWidth, int ManualHeight = perfectScreenHeight)
    {
        UIRoot root = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
        if (root != null)
        {
            root.manualWidth = ManualWidth;
            ui2ScreenScale = Vector2.zero;
            ui2ScreenOffset = Vector2.zero;

            Vector2 worldLeftDownPos = Vector2.zero;
            Vector2 worldRightTopPos = new Vector2(ManualWidth, ManualHeight);
            Vector2 screenLeftDownPos = Vector2.zero;
            Vector2 screenRightTopPos = new Vector2(Screen.width, Screen.height);

            // A screen taller than the design keeps the design width and adds height, with bars
            // above and below; otherwise the design height is kept, with bars at the sides. For a
            // 1334x1000 screen the height becomes 1000 and the design area spans y 125 to 875. For
            // 2000x750 it spans x 333 to 1667. The integer product and division here truncate.
            if (Convert.ToSingle(Screen.height)/Screen.width > Convert.ToSingle(ManualHeight)/ManualWidth)
            {
				root.manualHeight = Mathf.RoundToInt(Convert.ToSingle(ManualWidth) / Screen.width * Screen.height);
                screenLeftDownPos.y = (Screen.height - Screen.width * ManualHeight / ManualWidth) * 0.5f;
                screenRightTopPos.y = Screen.height - screenLeftDownPos.y;
            }
            else
            {
                root.manualHeight = ManualHeight;
				screenLeftDownPos.x = (Screen.width - Screen.height * ManualWidth / ManualHeight) * 0.5f;
                screenRightTopPos.x = Screen.width - screenLeftDownPos.x;
            }

            // The scale is screen pixels per design unit inside the design area; both examples
            // above give (1, 1), with offsets (0, 125) and (333, 0).
            ui2ScreenScale = new Vector2((screenRightTopPos.x - screenLeftDownPos.x) / (worldRightTopPos.x - worldLeftDownPos.x),
                (screenRightTopPos.y - screenLeftDownPos.y) / (worldRightTopPos.y - worldLeftDownPos.y));

            ui2ScreenOffset = screenLeftDownPos;
        }
    }

    /// <summary>
    /// Needs AdaptiveUI to have run with a UIRoot present, since the scale starts at zero. In the
    /// 2000x750 example, screen point (1000, 300) maps to (667, 300), and z of the result is 0.
    /// </summary>
    public static Vector3 GetUILocalPos(Vector3 screenPos)
    {
        Vector2 vScreenPos = new Vector2(screenPos.x, screenPos.y);
        Vector2 vOffset = vScreenPos - ui2ScreenOffset;
        return new Vector2(vOffset.x / ui2ScreenScale.x, vOffset.y / ui2ScreenScale.y);
    }

    public static void DisableAllChild(Transform trans)
    {
        // A null transform is ignored, and only direct children are deactivated.
        if (null == trans) {
            return;
        }

        for (int i = 0; i < trans.childCount; ++i) {
            Transform child = trans.GetChild(i);
            child.gameObject.SetActive(false);
        }
    }

    public static void ActiveChildren(Transform trans, bool isActive)
    {
        foreach (Transform child in trans)
        {
            child.gameObject.SetActive(isActive);
        }
    }

    public static void SetLayer(this GameObject g, int layer)
    {
        g.layer = layer;

        // Recurses so that every descendant gets the layer, not only direct children.
        foreach(Transform t in g.transform)
        {
            t.gameObject.SetLayer(layer);
        }
    }
}
