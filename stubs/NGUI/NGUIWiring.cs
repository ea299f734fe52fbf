// Stand-in for the NGUI event delegates that the Unity editor wired in the prefabs: calls the handler that the nearest project script above the widget declares.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

internal static class NGUIWiring
{
    private static readonly Assembly standInAssembly = typeof(NGUIWiring).Assembly;

    internal static bool CallNearest(Component origin, string methodName, Type[] signature, object[] args, bool publicOnly)
    {
        List<KeyValuePair<Component, MethodInfo>> targets = FindTargets(origin, methodName, signature, publicOnly, true);
        foreach (KeyValuePair<Component, MethodInfo> target in targets)
        {
            Invoke(target.Key, target.Value, args);
        }
        return targets.Count > 0;
    }

    internal static bool CallAll(Component origin, string methodName, Type[] signature, object[] args, bool publicOnly)
    {
        List<KeyValuePair<Component, MethodInfo>> targets = FindTargets(origin, methodName, signature, publicOnly, false);
        foreach (KeyValuePair<Component, MethodInfo> target in targets)
        {
            Invoke(target.Key, target.Value, args);
        }
        return targets.Count > 0;
    }

    private static List<KeyValuePair<Component, MethodInfo>> FindTargets(Component origin, string methodName, Type[] signature, bool publicOnly, bool nearestOnly)
    {
        List<KeyValuePair<Component, MethodInfo>> targets = new List<KeyValuePair<Component, MethodInfo>>();
        if (origin == null)
        {
            return targets;
        }

        BindingFlags flags = BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public;
        if (!publicOnly)
        {
            flags |= BindingFlags.NonPublic;
        }

        // NGUI's EventDelegate calls the one target and method stored with it; this stub instead
        // searches the ancestors, starting at the origin's parent, so a handler on the origin's
        // own GameObject is never reached, and any void method with the given name and signature
        // qualifies.
        for (Transform t = origin.transform.parent; t != null; t = t.parent)
        {
            foreach (MonoBehaviour c in t.GetComponents<MonoBehaviour>())
            {
                if (c == null)
                {
                    continue;
                }
                for (Type type = c.GetType(); type != null && type.Assembly != standInAssembly; type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(methodName, flags, null, signature, null);
                    if (method != null && method.ReturnType == typeof(void))
                    {
                        targets.Add(new KeyValuePair<Component, MethodInfo>(c, method));
                        if (nearestOnly)
                        {
                            return targets;
                        }
                        break;
                    }
                }
            }
        }
        return targets;
    }

    private static void Invoke(Component target, MethodInfo method, object[] args)
    {
        try
        {
            method.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
        }
    }
}
