// Stand-in for NGUI 3 SpringPosition, headless: pulls the local position toward its target each frame, then switches itself off.
using System;
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    protected void Update()
    {
        Transform t = transform;
        Vector3 pos = t.localPosition;
        float k = 1f - (float)Math.Exp(-strength * Time.deltaTime);
        pos = pos + (target - pos) * k;

        // Snaps at a fixed 0.1 distance, unlike NGUI, whose snap threshold scales with the
        // starting distance.
        if ((target - pos).sqrMagnitude < 0.01f)
        {
            pos = target;
            enabled = false;
        }
        t.localPosition = pos;
    }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPosition>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }
}
