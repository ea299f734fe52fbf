// Stand-in for EasyTouch 3 EasyJoystick, headless: a virtual joystick that reports whether it is being touched.
using UnityEngine;

public class EasyJoystick : MonoBehaviour
{
    public bool isTouching;
}
