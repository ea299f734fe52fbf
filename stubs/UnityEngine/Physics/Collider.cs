// Stand-in for UnityEngine.Collider (Unity 4 API), headless: the base of the colliders; Raycast is a real ray test against the collider's shape, and a disabled collider or one on an inactive object is never hit.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool colliderEnabled = true;

        public bool enabled
        {
            get { return colliderEnabled; }
            set { colliderEnabled = value; }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            if (!colliderEnabled || !gameObject.activeInHierarchy)
            {
                return false;
            }
            if (!Intersect(ray, distance, ref hitInfo))
            {
                hitInfo = new RaycastHit();
                return false;
            }
            hitInfo.hitCollider = this;
            return true;
        }

        internal virtual bool Intersect(Ray ray, float distance, ref RaycastHit hit)
        {
            return false;
        }

        internal static Vector3 NormalToWorld(Matrix4x4 worldToLocal, Vector3 localNormal)
        {
            return worldToLocal.transpose.MultiplyVector(localNormal).normalized;
        }

        internal static bool RayBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float enter, out float exit, out int enterAxis)
        {
            enter = float.NegativeInfinity;
            exit = float.PositiveInfinity;
            enterAxis = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = direction[axis];
                if (Mathf.Abs(d) < 1e-12f)
                {
                    if (o < min[axis] || o > max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - o) / d;
                float t2 = (max[axis] - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = axis;
                }
                if (t2 < exit)
                {
                    exit = t2;
                }
                if (enter > exit)
                {
                    return false;
                }
            }
            return exit >= 0f;
        }
    }
}
