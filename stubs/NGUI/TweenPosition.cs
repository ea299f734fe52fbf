// Stand-in for NGUI 3 TweenPosition, headless: moves the local position from 'from' to 'to' as the tween runs.
using UnityEngine;

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = from * (1f - factor) + to * factor;
    }
}
