// Stand-in for NGUI 3 UISpriteAnimation, headless: a component the views switch on and off; there is no atlas to animate.
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
}
