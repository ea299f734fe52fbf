// Stand-in for NGUI 3 UIProgressBar, headless: keeps its value (0..1) and alpha; a change calls OnValueChanged.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    [SerializeField]
    private float mValue = 0f;
    [SerializeField]
    private float mAlpha = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v)
            {
                return;
            }
            mValue = v;
            OnValueChanged();
        }
    }

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    protected virtual void OnValueChanged()
    {
    }
}
