// Stand-in for NGUI 3 UIButton, headless: marks a clickable object; clicks go through UICamera.Click.
using UnityEngine;

public class UIButton : MonoBehaviour
{
}
