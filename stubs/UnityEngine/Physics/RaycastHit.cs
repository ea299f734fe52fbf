// Stand-in for UnityEngine.RaycastHit (Unity 4 API), headless: what a ray cast hit, as computed by the colliders.
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Vector3 hitPoint;
        internal Vector3 hitNormal;
        internal float hitDistance;
        internal Collider hitCollider;
        internal Vector2 hitTextureCoord;

        public Vector3 point
        {
            get { return hitPoint; }
        }

        public Vector3 normal
        {
            get { return hitNormal; }
        }

        public float distance
        {
            get { return hitDistance; }
        }

        public Collider collider
        {
            get { return hitCollider; }
        }

        /// <summary>
        /// Always the collider's own transform in this stub, whereas Unity returns the attached
        /// Rigidbody's transform when there is one.
        /// </summary>
        public Transform transform
        {
            get { return hitCollider != null ? hitCollider.transform : null; }
        }

        public Vector2 textureCoord
        {
            get { return hitTextureCoord; }
        }
    }
}
