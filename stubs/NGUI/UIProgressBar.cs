// Stand-in for NGUI 3 UIProgressBar, headless: keeps its value (0..1) and alpha and calls its change handlers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public List<Action> onChange = new List<Action>();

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
            foreach (Action handler in onChange.ToArray())
            {
                handler();
            }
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
