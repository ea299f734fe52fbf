// Stand-in for UnityEngine.GameObject (Unity 4 API), headless: components, activity with Awake/OnEnable/OnDisable, tags, path Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_active = true;
        internal bool isAsset;
        bool destroying;
        readonly Transform m_transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            m_transform = new Transform();
            m_transform.Bind(this);
            EngineLoop.Register(this);
        }

        internal static GameObject NewAsset(string name)
        {
            return new GameObject(name, true);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is accepted in this stub, unlike Unity, which accepts only layers 0 to 31 and
        /// reports an error otherwise.
        /// </summary>
        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool isStatic { get; set; }

        public bool activeSelf
        {
            get { return m_active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.m_active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool isLive
        {
            get
            {
                if (destroyed)
                {
                    return false;
                }
                Transform root = m_transform;
                for (Transform t = m_transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.m_active)
                    {
                        return false;
                    }
                    root = t;
                }
                return !root.gameObject.isAsset;
            }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public void SetActive(bool value)
        {
            if (m_active == value)
            {
                return;
            }
            bool wasLive = isLive;
            m_active = value;
            UpdateLiveness(wasLive);
        }

        internal void UpdateLiveness(bool wasLive)
        {
            bool nowLive = isLive;
            if (nowLive && !wasLive)
            {
                Activate();
            }
            else if (wasLive && !nowLive)
            {
                Deactivate();
            }
        }

        void Activate()
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed)
                {
                    mb.Wake();
                }
                if (!isLive)
                {
                    return;
                }
            }
            foreach (Transform child in m_transform.children.ToArray())
            {
                if (child.gameObject.m_active && isLive)
                {
                    child.gameObject.Activate();
                }
            }
        }

        void Deactivate()
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    mb.Sleep();
                }
            }
            foreach (Transform child in m_transform.children.ToArray())
            {
                if (child.gameObject.m_active)
                {
                    child.gameObject.Deactivate();
                }
            }
        }

        internal override void DestroyNow()
        {
            if (isLive)
            {
                Deactivate();
            }
            DestroyTree();
            m_transform.Detach();
        }

        void DestroyTree()
        {
            if (destroying)
            {
                return;
            }
            destroying = true;
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    mb.Shutdown();
                }
            }
            foreach (Transform child in m_transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            destroyed = true;
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            Component c = CreateComponent(componentType);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && isLive)
            {
                mb.Wake();
            }
            return c;
        }

        internal Component CreateComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                return m_transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Bind(this);
            return c;
        }

        internal Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                CollectInChildren(found, includeInactive);
            }
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    found.Add((T)(object)c);
                }
            }
            foreach (Transform child in m_transform.children)
            {
                if (includeInactive || child.gameObject.m_active)
                {
                    child.gameObject.CollectInChildren(found, includeInactive);
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            if (!activeInHierarchy)
            {
                return default(T);
            }
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && mb.ReceiveMessage(methodName, value))
                {
                    received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
            }
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (path.Length == 0)
            {
                return null;
            }
            bool absolute = name.StartsWith("/", StringComparison.Ordinal);
            foreach (GameObject go in EngineLoop.gameObjects)
            {
                if (go.name == path[0] && (!absolute || go.m_transform.parent == null) && go.isLive)
                {
                    Transform found = go.m_transform.FindPath(path, 1, true);
                    if (found != null)
                    {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An unknown tag gives an empty array in this stub, unlike Unity, which throws a
            // UnityException for a tag that is not defined.
            return EngineLoop.LiveGameObjects().Where(go => go.tag == tag).ToArray();
        }
    }
}
