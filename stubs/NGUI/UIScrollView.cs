// Stand-in for NGUI 3 UIScrollView, headless: a component the views switch on and off; nothing is dragged.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
}
