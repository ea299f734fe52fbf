// Stand-in for NGUI 3 UIEventTrigger, headless: on a click it sets UIEventTrigger.current and calls OnClick() of the nearest project script above it, as the prefabs wired it.
using System;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    public static UIEventTrigger current;

    public void OnClick()
    {
        UIEventTrigger previous = current;
        current = this;
        try
        {
            NGUIWiring.CallNearest(this, "OnClick", Type.EmptyTypes, null, false);
        }
        finally
        {
            current = previous;
        }
    }
}
