// Stand-in for NGUI 3 UITexture, headless: keeps the texture it shows.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField]
    private Texture mTexture;

    public Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; }
    }
}
