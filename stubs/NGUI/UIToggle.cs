// Stand-in for NGUI 3 UIToggle, headless: keeps its state; a change sets UIToggle.current and calls its handlers (the prefab's ValueChanged(bool) wiring).
using System;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    [SerializeField]
    private bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value)
            {
                return;
            }
            mIsActive = value;

            UIToggle previous = current;
            current = this;
            try
            {
                NGUIWiring.CallNearest(this, "ValueChanged", new Type[] { typeof(bool) }, new object[] { mIsActive }, true);
            }
            finally
            {
                current = previous;
            }
        }
    }

    public void OnClick()
    {
        if (enabled)
        {
            value = !value;
        }
    }
}
