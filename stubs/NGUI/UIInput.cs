// Stand-in for NGUI 3 UIInput, headless: keeps the typed value, shows it on its label and calls its change handlers (the prefab's OnChangeNum wiring).
using System;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum InputType
    {
        Standard,
        AutoCorrect,
        Password,
    }

    public UILabel label;
    public InputType inputType = InputType.Standard;

    [SerializeField]
    private string mValue = "";
    private bool mNotifying;

    public string value
    {
        get { return mValue; }
        set
        {
            // The text is stored as given. NGUI's UIInput first trims it to its characterLimit and
            // validation, and shows defaultText on the label when the value is empty.
            string v = value ?? "";
            if (mValue == v)
            {
                return;
            }
            mValue = v;
            UpdateLabel();
            ExecuteOnChange();
        }
    }

    public string text
    {
        get { return value; }
        set { this.value = value; }
    }

    public void UpdateLabel()
    {
        if (label == null)
        {
            return;
        }

        if (inputType == InputType.Password)
        {
            label.text = new string('*', mValue.Length);
        }
        else
        {
            label.text = mValue;
        }
    }

    private void ExecuteOnChange()
    {
        if (mNotifying)
        {
            return;
        }

        mNotifying = true;
        try
        {
            NGUIWiring.CallNearest(this, "OnChangeNum", Type.EmptyTypes, null, true);
        }
        finally
        {
            mNotifying = false;
        }
    }
}
