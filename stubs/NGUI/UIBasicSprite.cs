// Stand-in for NGUI 3 UIBasicSprite, headless: keeps the fill amount.
using UnityEngine;

public class UIBasicSprite : UIWidget
{
    [SerializeField]
    private float mFillAmount = 1f;

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}
