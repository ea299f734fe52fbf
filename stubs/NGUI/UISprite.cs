// Stand-in for NGUI 3 UISprite, headless: keeps the sprite name (there is no atlas).
using UnityEngine;

public class UISprite : UIBasicSprite
{
    [SerializeField]
    private string mSpriteName;

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }
}
