// Stand-in for iTween: ScaleTo and ValueTo run over frames on a component added to the target, eased, reporting by SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeInOutSine,
        easeInOutCubic,
    }

    private enum Kind
    {
        Scale,
        Value,
    }

    private Kind kind;
    private float time = 1f;
    private float delay;
    /// <summary>
    /// Without an easetype the tween is linear here, unlike iTween, whose default is easeOutExpo.
    /// </summary>
    private EaseType easeType = EaseType.linear;
    private Vector3 scaleFrom;
    private Vector3 scaleTo;
    private float valueFrom;
    private float valueTo;
    private string onUpdate;
    private GameObject onUpdateTarget;
    private string onComplete;
    private GameObject onCompleteTarget;
    private float elapsed;
    private bool running;
    private bool done;

    public static Hashtable Hash(params object[] args)
    {
        // An odd argument count throws here; iTween instead logs an error and returns null.
        if (args.Length % 2 != 0)
        {
            throw new ArgumentException("iTween.Hash needs key/value pairs.");
        }

        Hashtable hash = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2)
        {
            hash.Add(args[i], args[i + 1]);
        }
        return hash;
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Dictionary<string, object> a = Clean(args);
        iTween tween = Launch(target, Kind.Scale, a);
        tween.scaleTo = a.ContainsKey("scale") ? (Vector3)a["scale"] : target.transform.localScale;
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Dictionary<string, object> a = Clean(args);
        // Missing from or to throws here; iTween logs an error and returns without tweening, and
        // it also requires onupdate, which this stub does not.
        if (!a.ContainsKey("from") || !a.ContainsKey("to"))
        {
            throw new ArgumentException("iTween.ValueTo needs 'from' and 'to'.");
        }
        iTween tween = Launch(target, Kind.Value, a);
        tween.valueFrom = Convert.ToSingle(a["from"]);
        tween.valueTo = Convert.ToSingle(a["to"]);
    }

    private static Dictionary<string, object> Clean(Hashtable args)
    {
        Dictionary<string, object> a = new Dictionary<string, object>();
        foreach (DictionaryEntry e in args)
        {
            a[e.Key.ToString().ToLowerInvariant()] = e.Value;
        }
        return a;
    }

    private static iTween Launch(GameObject target, Kind kind, Dictionary<string, object> a)
    {
        foreach (iTween running in target.GetComponents<iTween>())
        {
            if (running.kind == kind && !running.done)
            {
                running.done = true;
                Destroy(running);
            }
        }

        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        if (a.ContainsKey("time"))
        {
            tween.time = Convert.ToSingle(a["time"]);
        }
        if (a.ContainsKey("delay"))
        {
            tween.delay = Convert.ToSingle(a["delay"]);
        }
        if (a.ContainsKey("easetype"))
        {
            object ease = a["easetype"];
            tween.easeType = ease is string ? (EaseType)Enum.Parse(typeof(EaseType), (string)ease, true) : (EaseType)ease;
        }
        tween.onUpdate = a.ContainsKey("onupdate") ? (string)a["onupdate"] : null;
        tween.onUpdateTarget = a.ContainsKey("onupdatetarget") ? (GameObject)a["onupdatetarget"] : target;
        tween.onComplete = a.ContainsKey("oncomplete") ? (string)a["oncomplete"] : null;
        tween.onCompleteTarget = a.ContainsKey("oncompletetarget") ? (GameObject)a["oncompletetarget"] : target;
        return tween;
    }

    protected void Update()
    {
        if (done)
        {
            return;
        }

        if (!running)
        {
            delay -= Time.deltaTime;
            if (delay > 0f)
            {
                return;
            }
            running = true;
            scaleFrom = transform.localScale;
            elapsed = 0f;
        }
        else
        {
            elapsed += Time.deltaTime;
        }

        float percentage = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        Apply(Ease(easeType, percentage));

        if (percentage >= 1f)
        {
            done = true;
            if (!string.IsNullOrEmpty(onComplete) && onCompleteTarget != null)
            {
                onCompleteTarget.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
            }
            Destroy(this);
        }
    }

    private void Apply(float eased)
    {
        if (kind == Kind.Scale)
        {
            transform.localScale = scaleFrom + (scaleTo - scaleFrom) * eased;
        }
        else
        {
            float v = valueFrom + (valueTo - valueFrom) * eased;
            if (!string.IsNullOrEmpty(onUpdate) && onUpdateTarget != null)
            {
                onUpdateTarget.SendMessage(onUpdate, v, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private static float Ease(EaseType type, float t)
    {
        switch (type)
        {
            case EaseType.easeInOutSine:
                return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
            case EaseType.easeInOutCubic:
                if (t < 0.5f)
                {
                    return 4f * t * t * t;
                }
                float u = 2f * t - 2f;
                return 0.5f * u * u * u + 1f;
            default:
                return t;
        }
    }
}
