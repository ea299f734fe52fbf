// Stand-in for NGUI 3 UILabel, headless: keeps its text.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField]
    private string mText = "";

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }
}
