// Stand-in for NGUI 3 UIPanel, headless: keeps its clip offset; draws nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField]
    private Vector2 mClipOffset = Vector2.zero;

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }
}
