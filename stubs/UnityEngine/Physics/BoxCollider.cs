// Stand-in for UnityEngine.BoxCollider (Unity 4 API), headless: a box given by center and size in the object's local space; rays are tested against it there.
namespace UnityEngine
{
    public sealed class BoxCollider : Collider
    {
        private Vector3 boxCenter = Vector3.zero;
        private Vector3 boxSize = Vector3.one;

        public Vector3 center
        {
            get { return boxCenter; }
            set { boxCenter = value; }
        }

        public Vector3 size
        {
            get { return boxSize; }
            set { boxSize = value; }
        }

        internal override bool Intersect(Ray ray, float distance, ref RaycastHit hit)
        {
            Matrix4x4 worldToLocal = transform.worldToLocalMatrix;
            Vector3 origin = worldToLocal.MultiplyPoint3x4(ray.origin);
            Vector3 direction = worldToLocal.MultiplyVector(ray.direction);
            Vector3 half = new Vector3(Mathf.Abs(boxSize.x), Mathf.Abs(boxSize.y), Mathf.Abs(boxSize.z)) * 0.5f;
            float enter, exit;
            int axis;
            if (!RayBox(origin, direction, boxCenter - half, boxCenter + half, out enter, out exit, out axis))
            {
                return false;
            }
            if (axis < 0 || enter < 0f || enter > distance)
            {
                return false;
            }
            Vector3 localNormal = Vector3.zero;
            localNormal[axis] = direction[axis] > 0f ? -1f : 1f;
            hit.hitDistance = enter;
            hit.hitPoint = ray.GetPoint(enter);
            hit.hitNormal = NormalToWorld(worldToLocal, localNormal);
            return true;
        }
    }
}
