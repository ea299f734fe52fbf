// Stand-in for NGUI 3 NGUIMath, headless: pivot offsets and widget bounds from the widgets' sizes and transforms.
using UnityEngine;

public static class NGUIMath
{
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        Vector2 v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom)
        {
            v.x = 0.5f;
        }
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight)
        {
            v.x = 1f;
        }

        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right)
        {
            v.y = 0.5f;
        }
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight)
        {
            v.y = 1f;
        }
        return v;
    }

    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        return WidgetBounds(trans, false, false);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
    {
        return WidgetBounds(trans, considerInactive, true);
    }

    /// <summary>
    /// The bounds of the widgets' corners under trans, in trans's space when relative, else in the
    /// world's; with no widget, an empty box at trans's origin in that space.
    /// </summary>
    private static Bounds WidgetBounds(Transform trans, bool considerInactive, bool relative)
    {
        if (trans == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>(considerInactive);
        Matrix4x4 toLocal = trans.worldToLocalMatrix;
        bool found = false;
        Bounds b = new Bounds(relative ? Vector3.zero : trans.position, Vector3.zero);
        foreach (UIWidget w in widgets)
        {
            if (!considerInactive && !w.enabled)
            {
                continue;
            }
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 p = relative ? toLocal.MultiplyPoint3x4(corner) : corner;
                if (!found)
                {
                    b = new Bounds(p, Vector3.zero);
                    found = true;
                }
                else
                {
                    b.Encapsulate(p);
                }
            }
        }
        return b;
    }
}
