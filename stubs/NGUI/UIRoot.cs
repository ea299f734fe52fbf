// Stand-in for NGUI 3 UIRoot, headless: keeps the manual screen size that the UI is laid out for.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualWidth = 1280;
    public int manualHeight = 720;
}
