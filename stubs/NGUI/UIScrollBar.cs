// Stand-in for NGUI 3 UIScrollBar, headless: a value change, or a change of the content beside it (NGUI's scroll view then resizes the bar, which fires its change), reaches every project script above it that declares OnScrollBarChange(), as the prefabs wired it.
using System;
using UnityEngine;

public class UIScrollBar : UIProgressBar
{
    private Bounds mContent;

    protected override void OnValueChanged()
    {
        NGUIWiring.CallAll(this, "OnScrollBarChange", Type.EmptyTypes, null, true);
    }

    protected void LateUpdate()
    {
        if (transform.parent == null)
        {
            return;
        }
        Bounds content = new Bounds();
        bool first = true;
        foreach (UIWidget widget in transform.parent.GetComponentsInChildren<UIWidget>())
        {
            if (widget.transform.IsChildOf(transform))
            {
                continue;
            }
            if (first)
            {
                content = new Bounds(widget.transform.position, Vector3.zero);
                first = false;
            }
            content.Encapsulate(widget.transform.position);
        }
        if (content != mContent)
        {
            mContent = content;
            OnValueChanged();
        }
    }
}
