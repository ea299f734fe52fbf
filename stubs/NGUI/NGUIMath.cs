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
        if (trans == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
        bool found = false;
        Bounds b = new Bounds(trans.position, Vector3.zero);
        foreach (UIWidget w in widgets)
        {
            if (!w.enabled)
            {
                continue;
            }
            foreach (Vector3 corner in w.worldCorners)
            {
                if (!found)
                {
                    b = new Bounds(corner, Vector3.zero);
                    found = true;
                }
                else
                {
                    b.Encapsulate(corner);
                }
            }
        }
        return b;
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
    {
        return CalculateRelativeWidgetBounds(trans, trans, considerInactive);
    }

    internal static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
    {
        if (relativeTo == null || content == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
        Matrix4x4 toLocal = relativeTo.worldToLocalMatrix;
        bool found = false;
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (UIWidget w in widgets)
        {
            if (!considerInactive && !w.enabled)
            {
                continue;
            }
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 p = toLocal.MultiplyPoint3x4(corner);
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
