// Stand-in for EasyTouch 3 Gesture: what a touch event reports.
using UnityEngine;

public class Gesture
{
    public Vector2 position;
    public float actionTime;
    public float deltaPinch;
}
