// Stand-in for UnityEngine.Physics (Unity 4 API), headless: ray casts against the enabled colliders of active scene objects, honouring layer masks.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private Physics()
        {
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Closest(new Ray(origin, direction), distance, layerMask, out hit);
        }

        public static bool Raycast(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Closest(ray, distance, layerMask, out hit);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Closest(ray, distance, layerMask, out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Candidates(layerMask))
            {
                RaycastHit hit;
                if (collider.Raycast(ray, out hit, distance))
                {
                    hits.Add(hit);
                }
            }
            // Hits come back sorted nearest first in this stub, whereas Unity returns RaycastAll
            // hits in no guaranteed order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        private static bool Closest(Ray ray, float distance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider collider in Candidates(layerMask))
            {
                RaycastHit hit;
                if (collider.Raycast(ray, out hit, distance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        private static IEnumerable<Collider> Candidates(int layerMask)
        {
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0)
                {
                    yield return collider;
                }
            }
        }
    }
}
