// Stand-in for NGUI 3 UIWidget, headless: keeps size, colour, depth and pivot; draws nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    [SerializeField]
    private Color mColor = Color.white;
    [SerializeField]
    private Pivot mPivot = Pivot.Center;
    [SerializeField]
    private int mWidth = 100;
    [SerializeField]
    private int mHeight = 100;
    [SerializeField]
    private int mDepth = 0;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int width
    {
        get { return mWidth; }
        // Width and height are stored as given. NGUI's UIWidget raises a value below its minWidth
        // or minHeight to that minimum and marks the widget as changed.
        set { mWidth = value; }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = value; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    internal Vector3[] localCorners
    {
        get
        {
            Vector2 offset = NGUIMath.GetPivotOffset(mPivot);
            float x0 = -offset.x * mWidth;
            float y0 = -offset.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            return new Vector3[]
            {
                new Vector3(x0, y0, 0f),
                new Vector3(x0, y1, 0f),
                new Vector3(x1, y1, 0f),
                new Vector3(x1, y0, 0f),
            };
        }
    }

    internal Vector3[] worldCorners
    {
        get
        {
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Vector3[] corners = localCorners;
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = toWorld.MultiplyPoint3x4(corners[i]);
            }
            return corners;
        }
    }

    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            Vector3[] corners = localCorners;
            box.center = (corners[0] + corners[2]) * 0.5f;
            box.size = new Vector3(mWidth, mHeight, 0f);
        }
    }
}
