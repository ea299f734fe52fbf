// Stand-in for the Unity player loop, headless: the host calls Frame once a frame (Start, Update, coroutines, LateUpdate, OnGUI, end of frame, destroy queue).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal enum Wait
        {
            Frame,
            Seconds,
            Condition,
            EndOfFrame,
            Coroutine
        }

        struct PendingCall
        {
            public Object target;
            public string methodName;
            public float time;
        }

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<PendingCall> invokes = new List<PendingCall>();
        static readonly List<PendingCall> destroyQueue = new List<PendingCall>();
        static bool inEndOfFrame;

        public static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            gameObjects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(mb => mb.destroyed);
            MonoBehaviour[] frameBehaviours = behaviours.ToArray();
            foreach (MonoBehaviour mb in frameBehaviours)
            {
                if (!mb.started && mb.isRunning)
                {
                    mb.started = true;
                    mb.Send("Start");
                }
            }
            // No FixedUpdate is ever sent in this loop, unlike Unity, which calls FixedUpdate on
            // its fixed timestep before Update.
            SendToRunning(frameBehaviours, "Update");
            RunInvokes();
            ResumeCoroutines(false);
            SendToRunning(frameBehaviours, "LateUpdate");
            // OnGUI is sent once a frame here, unlike Unity, which sends it several times a frame,
            // once for the Layout event and again for each event such as Repaint.
            SendToRunning(behaviours.ToArray(), "OnGUI");
            GUI.EndPass();
            inEndOfFrame = true;
            ResumeCoroutines(true);
            inEndOfFrame = false;
            // Queued destroys run after the end-of-frame coroutines here, so an object passed to
            // Destroy during Update still exists when WaitForEndOfFrame resumes, unlike Unity,
            // which finishes such destruction before rendering.
            RunDestroyQueue();
            Input.EndFrame();
        }

        public static void Reset()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                GameObject[] roots = gameObjects.Where(go => !go.destroyed && !go.isAsset && go.transform.parent == null).ToArray();
                if (roots.Length == 0)
                {
                    break;
                }
                foreach (GameObject root in roots)
                {
                    Object.DestroyImmediate(root);
                }
            }
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            inEndOfFrame = false;
            Time.Reset();
            Input.Reset();
            GUI.Reset();
            Application.Reset();
            Resources.Reset();
        }

        static void SendToRunning(MonoBehaviour[] list, string message)
        {
            foreach (MonoBehaviour mb in list)
            {
                if (mb.started && mb.isRunning)
                {
                    mb.Send(message);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            return gameObjects.Where(go => go.isLive).ToArray();
        }

        internal static void QueueDestroy(Object obj, float time)
        {
            destroyQueue.Add(new PendingCall { target = obj, time = time });
        }

        static void RunDestroyQueue()
        {
            PendingCall[] due = destroyQueue.Where(d => d.time <= Time.time).ToArray();
            destroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (PendingCall d in due)
            {
                if (!d.target.destroyed)
                {
                    d.target.DestroyNow();
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay)
        {
            invokes.Add(new PendingCall { target = owner, methodName = methodName, time = Time.time + delay });
        }

        internal static void CancelInvokes(MonoBehaviour owner)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.target, owner));
        }

        static void RunInvokes()
        {
            PendingCall[] due = invokes.Where(i => i.time <= Time.time).ToArray();
            invokes.RemoveAll(i => i.time <= Time.time);
            foreach (PendingCall call in due)
            {
                MonoBehaviour owner = (MonoBehaviour)call.target;
                if (!owner.destroyed && !owner.ReceiveMessage(call.methodName, null))
                {
                    Debug.LogError(string.Format("Trying to Invoke method: {0}.{1} couldn't be called.", owner.GetType().Name, call.methodName));
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.isLive)
            {
                Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", owner.name));
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine co in coroutines)
            {
                if (ReferenceEquals(co.owner, owner) && !co.done && match(co))
                {
                    co.done = true;
                }
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                bool more;
                try
                {
                    more = co.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (co.done)
                {
                    return;
                }
                if (!more)
                {
                    co.done = true;
                    foreach (Coroutine waiting in coroutines.Where(c => c.waitingFor == co && !c.done).ToArray())
                    {
                        waiting.waitingFor = null;
                        Step(waiting);
                    }
                    return;
                }
                object current = co.routine.Current;
                IEnumerator nested = current as IEnumerator;
                Coroutine child = nested != null ? StartCoroutine(co.owner, nested, null) : current as Coroutine;
                if (child != null)
                {
                    if (child.done)
                    {
                        continue;
                    }
                    co.wait = Wait.Coroutine;
                    co.waitingFor = child;
                    return;
                }
                co.readyFrame = Time.frameCount + 1;
                WaitForSeconds seconds = current as WaitForSeconds;
                WWW www = current as WWW;
                AsyncOperation operation = current as AsyncOperation;
                if (seconds != null)
                {
                    co.wait = Wait.Seconds;
                    co.readyTime = Time.time + seconds.seconds;
                }
                else if (current is WaitForEndOfFrame)
                {
                    co.wait = Wait.EndOfFrame;
                    co.readyFrame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                }
                else if (www != null)
                {
                    co.wait = Wait.Condition;
                    co.condition = () => www.isDone;
                }
                else if (operation != null)
                {
                    co.wait = Wait.Condition;
                    co.condition = () => operation.isDone;
                }
                else
                {
                    co.wait = Wait.Frame;
                }
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.readyFrame > Time.frameCount || (co.wait == Wait.EndOfFrame) != endOfFrame)
                {
                    continue;
                }
                bool ready;
                switch (co.wait)
                {
                    case Wait.Seconds:
                        ready = Time.time >= co.readyTime;
                        break;
                    case Wait.Condition:
                        ready = co.condition();
                        break;
                    case Wait.Coroutine:
                        ready = false;
                        break;
                    default:
                        ready = true;
                        break;
                }
                if (ready)
                {
                    Step(co);
                }
            }
            coroutines.RemoveAll(co => co.done);
        }
    }
}
