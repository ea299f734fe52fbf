// Stand-in for UnityEngine.MonoBehaviour and its yield instructions (Unity 4 API), headless: magic methods by reflection, coroutines, Invoke, messages.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        const BindingFlags DeclaredMethods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<(Type, string), MethodInfo[]> methodCache = new ConcurrentDictionary<(Type, string), MethodInfo[]>();
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> messageCache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal bool awakened;
        internal bool started;
        bool enableNotified;
        bool shutDown;

        internal bool isRunning
        {
            get { return awakened && enabledSelf && !destroyed && gameObject.isLive; }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = FindMethod(methodName, value);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError(string.Format("Coroutine '{0}' couldn't be started!", methodName));
                return null;
            }
            var routine = (IEnumerator)Call(method, value);
            return routine == null ? null : EngineLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            EngineLoop.StopCoroutines(this, co => co.methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this, co => true);
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.AddInvoke(this, methodName, time);
        }

        internal void Wake()
        {
            if (!awakened)
            {
                awakened = true;
                Send("Awake");
            }
            if (enabledSelf && !enableNotified && !destroyed && gameObject.isLive)
            {
                enableNotified = true;
                Send("OnEnable");
            }
        }

        internal void Sleep()
        {
            EngineLoop.StopCoroutines(this, co => true);
            if (enableNotified)
            {
                enableNotified = false;
                Send("OnDisable");
            }
        }

        internal void EnabledChanged()
        {
            if (enabledSelf && awakened && gameObject.isLive)
            {
                Wake();
            }
            else if (!enabledSelf && enableNotified)
            {
                enableNotified = false;
                Send("OnDisable");
            }
        }

        internal void Shutdown()
        {
            if (shutDown)
            {
                return;
            }
            shutDown = true;
            Sleep();
            EngineLoop.CancelInvokes(this);
            if (awakened)
            {
                Send("OnDestroy");
            }
        }

        /// <summary>
        /// Every message sent here whose parameterless method returns an IEnumerator is started as
        /// a coroutine, Awake, OnEnable and OnDestroy included; Unity runs only some messages, such
        /// as Start, as coroutines, and never Awake.
        /// </summary>
        internal void Send(string message)
        {
            MethodInfo method = messageCache.GetOrAdd((GetType(), message),
                key => Array.Find(FindMethods(key.Item1, key.Item2), m => m.GetParameters().Length == 0));
            if (method != null)
            {
                IEnumerator routine = Run(method, null) as IEnumerator;
                if (routine != null)
                {
                    EngineLoop.StartCoroutine(this, routine, null);
                }
            }
        }

        internal bool ReceiveMessage(string methodName, object value)
        {
            MethodInfo method = FindMethod(methodName, value);
            if (method == null)
            {
                return false;
            }
            Call(method, value);
            return true;
        }

        MethodInfo FindMethod(string methodName, object value)
        {
            MethodInfo[] candidates = methodCache.GetOrAdd((GetType(), methodName), key => FindMethods(key.Item1, key.Item2));
            MethodInfo withoutParameter = null;
            foreach (MethodInfo m in candidates)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    withoutParameter = withoutParameter ?? m;
                }
                else if (value != null && ps[0].ParameterType.IsInstanceOfType(value))
                {
                    return m;
                }
            }
            if (withoutParameter != null || value != null)
            {
                return withoutParameter;
            }
            return candidates.Length > 0 ? candidates[0] : null;
        }

        static MethodInfo[] FindMethods(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo[] found = Array.FindAll(t.GetMethods(DeclaredMethods),
                    m => m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length <= 1);
                if (found.Length > 0)
                {
                    return found;
                }
            }
            return new MethodInfo[0];
        }

        object Call(MethodInfo method, object value)
        {
            ParameterInfo[] ps = method.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                Type type = ps[0].ParameterType;
                args = new[] { value ?? (type.IsValueType ? Activator.CreateInstance(type) : null) };
            }
            return Run(method, args);
        }

        object Run(MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Only isDone is kept here, set from inside the stub; Unity's AsyncOperation also reports
    /// progress, priority and allowSceneActivation.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation(bool done)
        {
            isDone = done;
        }

        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal EngineLoop.Wait wait;
        internal int readyFrame;
        internal float readyTime;
        internal Func<bool> condition;
        internal Coroutine waitingFor;

        internal Coroutine()
        {
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
