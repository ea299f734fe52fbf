// Stand-in for UnityEngine.SphereCollider (Unity 4 API), headless: the collider of the sphere primitive; a sphere of the object's largest scale, tested for real against rays.
namespace UnityEngine
{
    public sealed class SphereCollider : Collider
    {
        private Vector3 sphereCenter = Vector3.zero;
        private float sphereRadius = 0.5f;

        public Vector3 center
        {
            get { return sphereCenter; }
            set { sphereCenter = value; }
        }

        public float radius
        {
            get { return sphereRadius; }
            set { sphereRadius = value; }
        }

        internal override bool Intersect(Ray ray, float distance, ref RaycastHit hit)
        {
            Vector3 scale = transform.lossyScale;
            float r = Mathf.Abs(sphereRadius) * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            Vector3 c = transform.localToWorldMatrix.MultiplyPoint3x4(sphereCenter);
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float q = oc.sqrMagnitude - r * r;
            if (q <= 0f)
            {
                return false;
            }
            float disc = b * b - q;
            if (disc < 0f)
            {
                return false;
            }
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f || t > distance)
            {
                return false;
            }
            hit.hitDistance = t;
            hit.hitPoint = ray.GetPoint(t);
            hit.hitNormal = (hit.hitPoint - c).normalized;
            return true;
        }
    }
}
