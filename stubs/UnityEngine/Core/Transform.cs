// Stand-in for UnityEngine.Transform (Unity 4 API), headless: hierarchy, local and world pose, path Find, child enumeration.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform m_parent;
        Vector3 m_localPosition = Vector3.zero;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 lossyScale
        {
            // Multiplies the scales axis by axis and ignores rotation. Unity derives lossyScale
            // from the world matrix, so the two differ when a rotated child sits under a
            // non-uniformly scaled parent.
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 inverse = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Reciprocal(m_localScale))
                    * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(m_localRotation), Vector3.one)
                    * Matrix4x4.TRS(-m_localPosition, Quaternion.identity, Vector3.one);
                return m_parent == null ? inverse : inverse * m_parent.worldToLocalMatrix;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            m_localRotation = m_localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction);
            }
        }

        static float Reciprocal(float f)
        {
            return f == 0f ? 0f : 1f / f;
        }

        static Vector3 Reciprocal(Vector3 v)
        {
            return new Vector3(Reciprocal(v.x), Reciprocal(v.y), Reciprocal(v.z));
        }

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (value == m_parent)
                {
                    return;
                }
                if (value != null && value.IsChildOf(this))
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its own child.");
                    return;
                }
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                bool wasLive = gameObject.isLive;
                Attach(value);
                position = worldPosition;
                rotation = worldRotation;
                m_localScale = value == null ? worldScale : Vector3.Scale(worldScale, Reciprocal(value.lossyScale));
                gameObject.UpdateLiveness(wasLive);
            }
        }

        internal void Attach(Transform newParent)
        {
            Detach();
            m_parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
        }

        internal void Detach()
        {
            if (m_parent != null)
            {
                m_parent.children.Remove(this);
                m_parent = null;
            }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null)
                {
                    t = t.m_parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index outside 0 to childCount - 1 throws ArgumentOutOfRangeException from the
            // list. Unity throws a UnityException saying the child is out of bounds.
            return children[index];
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public Transform Find(string name)
        {
            return FindPath(name.Split('/'), 0, false);
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        internal Transform FindPath(string[] path, int index, bool activeOnly)
        {
            while (index < path.Length && path[index].Length == 0)
            {
                index++;
            }
            if (index == path.Length)
            {
                return this;
            }
            foreach (Transform child in children)
            {
                if (child.name == path[index] && (!activeOnly || child.gameObject.m_active))
                {
                    Transform found = child.FindPath(path, index + 1, activeOnly);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        internal override void DestroyNow()
        {
            Debug.LogError("Destroying the transform component of a GameObject is not allowed.");
        }
    }
}
