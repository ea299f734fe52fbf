// Stand-in for UnityEngine.Rigidbody and RigidbodyConstraints (Unity 4 API), headless: the body's settings kept as plain state; no simulation runs.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public sealed class Rigidbody : Component
    {
        private float bodyDrag;
        private float bodyAngularDrag = 0.05f;
        private bool bodyKinematic;
        private RigidbodyConstraints bodyConstraints = RigidbodyConstraints.None;

        public float drag
        {
            get { return bodyDrag; }
            set { bodyDrag = value; }
        }

        public float angularDrag
        {
            get { return bodyAngularDrag; }
            set { bodyAngularDrag = value; }
        }

        public bool isKinematic
        {
            get { return bodyKinematic; }
            set { bodyKinematic = value; }
        }

        public RigidbodyConstraints constraints
        {
            get { return bodyConstraints; }
            set { bodyConstraints = value; }
        }
    }
}
