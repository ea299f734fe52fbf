// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity 4 API), headless.
namespace UnityEngine
{
    public partial class Component : Object
    {
        GameObject m_gameObject;

        internal void Bind(GameObject owner)
        {
            m_gameObject = owner;
            owner.components.Add(this);
            MonoBehaviour mb = this as MonoBehaviour;
            if (mb != null)
            {
                EngineLoop.Register(mb);
            }
        }

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>();
        }

        internal override void DestroyNow()
        {
            MonoBehaviour mb = this as MonoBehaviour;
            if (mb != null)
            {
                mb.Shutdown();
            }
            m_gameObject.components.Remove(this);
            // Destruction only sets the destroyed flag here, so the gameObject, transform and name
            // properties still work on a destroyed component, unlike Unity, where accessing a
            // destroyed component throws MissingReferenceException.
            destroyed = true;
        }
    }

    public partial class Behaviour : Component
    {
        internal bool enabledSelf = true;

        public bool enabled
        {
            get { return enabledSelf; }
            set
            {
                if (enabledSelf == value)
                {
                    return;
                }
                enabledSelf = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null)
                {
                    mb.EnabledChanged();
                }
            }
        }
    }
}
