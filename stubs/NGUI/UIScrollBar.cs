// Stand-in for NGUI 3 UIScrollBar, headless: a value change reaches every project script above it that declares OnScrollBarChange(), as the prefabs wired it.
using System;

public class UIScrollBar : UIProgressBar
{
    protected override void OnValueChanged()
    {
        NGUIWiring.CallAll(this, "OnScrollBarChange", Type.EmptyTypes, null, true);
    }
}
