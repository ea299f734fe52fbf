// Stand-in for NGUI 3 NGUITools, headless: sizes a BoxCollider to the widgets under a GameObject.
using UnityEngine;

public static class NGUITools
{
    public static BoxCollider AddWidgetCollider(GameObject go, bool considerInactive)
    {
        if (go == null)
        {
            return null;
        }

        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box == null)
        {
            // NGUI marks a BoxCollider it adds as a trigger; this stub leaves isTrigger unset.
            box = go.AddComponent<BoxCollider>();
        }
        UpdateWidgetCollider(go, considerInactive);
        return box;
    }

    public static void UpdateWidgetCollider(GameObject go, bool considerInactive)
    {
        if (go == null)
        {
            return;
        }

        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box == null)
        {
            return;
        }

        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, considerInactive);
        box.center = b.center;
        box.size = new Vector3(b.size.x, b.size.y, 0f);
    }
}
