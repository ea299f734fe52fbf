// Stand-in for UnityEngine.MeshCollider (Unity 4 API), headless: rays are tested against the mesh's triangles in world space (front faces only, like Unity), with the texture coordinate of the hit.
namespace UnityEngine
{
    public sealed class MeshCollider : Collider
    {
        private Mesh colliderMesh;
        private bool meshAssigned;
        private bool isConvex;

        public Mesh sharedMesh
        {
            get
            {
                TakeFilterMesh();
                return colliderMesh;
            }
            set
            {
                colliderMesh = value;
                meshAssigned = true;
            }
        }

        /// <summary>
        /// The flag is only stored, and Intersect always tests the mesh's own triangles, whereas
        /// Unity tests a convex MeshCollider against the convex hull it builds from the mesh.
        /// </summary>
        public bool convex
        {
            get { return isConvex; }
            set { isConvex = value; }
        }

        internal void TakeFilterMesh()
        {
            if (meshAssigned)
            {
                return;
            }
            meshAssigned = true;
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null)
            {
                colliderMesh = filter.sharedMesh;
            }
        }

        internal override bool Intersect(Ray ray, float distance, ref RaycastHit hit)
        {
            Mesh mesh = sharedMesh;
            if (mesh == null)
            {
                return false;
            }
            Vector3[] vertices = mesh.SharedVertices;
            int[] triangles = mesh.SharedTriangles;
            if (vertices.Length == 0 || triangles.Length < 3)
            {
                return false;
            }
            Matrix4x4 localToWorld = transform.localToWorldMatrix;
            Matrix4x4 worldToLocal = transform.worldToLocalMatrix;

            Bounds b = mesh.bounds;
            float enter, exit;
            int axis;
            Vector3 pad = new Vector3(1e-4f, 1e-4f, 1e-4f) + b.extents * 1e-4f;
            if (!RayBox(worldToLocal.MultiplyPoint3x4(ray.origin), worldToLocal.MultiplyVector(ray.direction), b.min - pad, b.max + pad, out enter, out exit, out axis)
                || enter > distance)
            {
                return false;
            }

            Vector3 c0 = localToWorld.MultiplyVector(Vector3.right);
            Vector3 c1 = localToWorld.MultiplyVector(Vector3.up);
            Vector3 c2 = localToWorld.MultiplyVector(Vector3.forward);
            bool mirrored = Vector3.Dot(Vector3.Cross(c0, c1), c2) < 0f;

            Vector3[] world = new Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                world[i] = localToWorld.MultiplyPoint3x4(vertices[i]);
            }

            Vector3 origin = ray.origin;
            Vector3 dir = ray.direction;
            float best = distance;
            int bestTriangle = -1;
            float bestU = 0f, bestV = 0f;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 v0 = world[triangles[i]];
                Vector3 e1 = world[triangles[i + 1]] - v0;
                Vector3 e2 = world[triangles[i + 2]] - v0;
                Vector3 p = Vector3.Cross(dir, e2);
                float det = Vector3.Dot(e1, p);
                if ((mirrored ? -det : det) <= 1e-12f)
                {
                    continue;
                }
                float inv = 1f / det;
                Vector3 s = origin - v0;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f)
                {
                    continue;
                }
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(dir, q) * inv;
                if (v < 0f || u + v > 1f)
                {
                    continue;
                }
                float t = Vector3.Dot(e2, q) * inv;
                if (t < 0f || t > best)
                {
                    continue;
                }
                best = t;
                bestTriangle = i / 3;
                bestU = u;
                bestV = v;
            }
            if (bestTriangle < 0)
            {
                return false;
            }

            int a = triangles[bestTriangle * 3];
            int bi = triangles[bestTriangle * 3 + 1];
            int ci = triangles[bestTriangle * 3 + 2];
            Vector3 bary = new Vector3(1f - bestU - bestV, bestU, bestV);
            Vector3 normal = Vector3.Cross(world[bi] - world[a], world[ci] - world[a]).normalized;
            if (mirrored)
            {
                normal = -normal;
            }
            hit.hitDistance = best;
            hit.hitPoint = ray.GetPoint(best);
            hit.hitNormal = normal;
            Vector2[] uv = mesh.SharedUv;
            if (uv.Length == vertices.Length)
            {
                hit.hitTextureCoord = uv[a] * bary.x + uv[bi] * bary.y + uv[ci] * bary.z;
            }
            return true;
        }
    }
}
