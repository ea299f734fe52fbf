// Stand-in for NGUI 3 SpringPanel, headless: pulls a clipped panel toward its target position each frame, shifting the clip offset the other way, then switches itself off.
using System;
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    protected void Update()
    {
        Transform t = transform;
        Vector3 before = t.localPosition;
        float k = 1f - (float)Math.Exp(-strength * Time.deltaTime);
        Vector3 after = before + (target - before) * k;

        if ((target - after).sqrMagnitude < 0.01f)
        {
            after = target;
            enabled = false;
        }
        t.localPosition = after;

        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector3 moved = after - before;
            Vector2 offset = panel.clipOffset;
            offset.x -= moved.x;
            offset.y -= moved.y;
            panel.clipOffset = offset;
        }
    }
}
