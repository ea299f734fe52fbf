/*
 * Builds a box fitted to a furniture object's bounding-box mesh and oriented by that mesh's
 * largest triangle. It stores the box's frame matrix, its bound in that frame, and its footprint
 * as a world XZ quad plus a widened quad. The constructor does all the work through a temporary
 * GameObject that supplies the frame, then destroys that object. The properties cannot be set from
 * outside afterwards. findMaxAreaWorldNormal supplies the orientation.
 */
using UnityEngine;

namespace ApartmentTools.Node
{
    /// <summary>
    /// 用来装载(FURNITURE_MESH)的Mesh数据
    /// </summary>
    public class CubeObject
    {
        public CubeObject(Transform objectTransform)
        {
            // Lookup falls back step by step: the slicer child, else the object itself; then the
            // bounding-box child, else a child found by the "box" prefix, else the object itself.
            // A warning is logged when the slicer is missing and when the prefix search also
            // fails.
            Transform trans = objectTransform.Find(InteConstants.FURNITURE_SLICER);
            if (null == trans)
            {
                Debug.LogWarning(string.Format("{0} 应该有 {1} 子节点.", objectTransform.getChainName(), InteConstants.FURNITURE_SLICER));
                trans = objectTransform;
            }


            Transform boxTrans = trans.Find(InteConstants.SLICER_BOUNDINGBOX);
            if (boxTrans == null)
            {
                boxTrans = trans.searchTransByPrefix("box");
                if (boxTrans == null)
                {
                    Debug.LogWarning(string.Format("{0} 应该有 {1} 子节点.", objectTransform.getChainName(), InteConstants.SLICER_BOUNDINGBOX));
                    boxTrans = objectTransform;
                }
            }
            Vector3 normal = findMaxAreaWorldNormal(boxTrans);
            // LookRotation turns the frame so that its forward axis follows the largest face's
            // normal.
            Quaternion newRotation = Quaternion.LookRotation(normal);
            MyBound boundBox = boxTrans.findMinMaxRecursive(Matrix4x4.identity);

            // The centre of the bound, computed with an identity matrix, is treated as local to
            // boxTrans and moved into world space to become the frame's origin.
            Vector3 newPos = (boundBox.max + boundBox.min) / 2;
            newPos = boxTrans.localToWorldMatrix.MultiplyPoint3x4(newPos);

            Transform shiftTransform = null;
            {
                GameObject go = new GameObject("Shifted");
                shiftTransform = go.transform;
                shiftTransform.parent = null;
                shiftTransform.position = newPos;
                shiftTransform.rotation = newRotation;
                shiftTransform.localScale = Vector3.one;
            }

            // LocalToWorldMatrix is copied now, because the frame object is destroyed at the end.
            LocalToWorldMatrix = shiftTransform.localToWorldMatrix;
            // The matrix takes boxTrans local points to world space and then into the frame, so
            // LocalBound is the box's extent along the frame's own axes.
            LocalBound = boxTrans.findMinMaxRecursive(shiftTransform.worldToLocalMatrix * boxTrans.localToWorldMatrix);

            // begin to computer local quad
            Vector2[] quad = new Vector2[]{
                LocalBound.max.ToVector2XZ(),
                new Vector2(LocalBound.max.x,LocalBound.min.z),
                LocalBound.min.ToVector2XZ(),
                new Vector2(LocalBound.min.x,LocalBound.max.z)
            };

            // The corners run around the rectangle (max x, max z), (max x, min z), (min x, min z),
            // (min x, max z); each is taken from frame space to world space and flattened to world
            // XZ.
            World2DPolygon = new Vector2[quad.Length];
            for (int i = 0; i < quad.Length; i++)
            {
                World2DPolygon[i] = shiftTransform.localToWorldMatrix.MultiplyPoint3x4(quad[i].ToVector3XZ()).ToVector2XZ();
            }
          
            float size = 0.1f;
            // The same rectangle stretched by size along the frame's z on both sides, with x
            // unchanged: a local z range of -0.5 to 0.5 becomes -0.6 to 0.6.
            Vector2[] quadLarge = new Vector2[]{
                new Vector2(LocalBound.max.x,LocalBound.max.z+size),
                new Vector2(LocalBound.max.x,LocalBound.min.z-size),
                new Vector2(LocalBound.min.x,LocalBound.min.z-size),
                new Vector2(LocalBound.min.x,LocalBound.max.z+size)
            };
            World2DPolygonLarge = new Vector2[quadLarge.Length];
            for (int i = 0; i < quadLarge.Length; i++)
            {
                World2DPolygonLarge[i] = shiftTransform.localToWorldMatrix.MultiplyPoint3x4(quadLarge[i].ToVector3XZ()).ToVector2XZ();
            }

            // begin to computer local quad, end
            GameObject.DestroyImmediate(shiftTransform.gameObject);
        }

        /// <summary>
        /// 
        /// gen local Matrix
        /// </summary>
        public Matrix4x4 LocalToWorldMatrix { get; private set; }
        /// <summary>
        /// 最小, 最大边框
        /// </summary>
        /// <value>The local bound.</value>

        public MyBound LocalBound { get; private set; }
        /// <summary>
        /// Gets the 2 d polygon.
        /// </summary>
        /// <value>The 2 d polygon.</value>

        public Vector2[] World2DPolygon { get; private set; }

        public Vector2[] World2DPolygonLarge { get; private set; }
        /// <summary>
        /// Scans every triangle of every MeshFilter under trans, inactive ones included, and
        /// returns the world-space unit normal of the largest. Ties keep the first triangle found,
        /// and with no meshes or triangles the result is Vector3.zero.
        /// </summary>
        public static Vector3 findMaxAreaWorldNormal(Transform trans)
        {
            float area = 0;
            Vector3 normal = Vector3.zero;
            MeshFilter[] mfs = trans.GetComponentsInChildren<MeshFilter>(true);
            for (int i = 0; i < mfs.Length; i++)
            {
                Matrix4x4 toWorld = mfs[i].transform.localToWorldMatrix;
                Mesh m = mfs[i].sharedMesh;
                if (m == null)
                    continue;
                Vector3[] verts = m.vertices;
                int[] triangles = m.triangles;
                int count = triangles.Length / 3;
                for (int j = 0; j < count; j++)
                {
                    int tr3 = j * 3;
                    Vector3 v0 = verts[triangles[tr3]];
                    Vector3 v1 = verts[triangles[tr3 + 1]];
                    Vector3 v2 = verts[triangles[tr3 + 2]];
                    // Each cross product's length is twice its triangle's area; the edges are taken to
                    // world space first, so scale counts in both the area and the normal.
                    Vector3 cross = Vector3.Cross(toWorld.MultiplyVector(v0 - v1), toWorld.MultiplyVector(v0 - v2));
                    {
                        float crossArea = Mathf.Abs(cross.magnitude * 0.5f);
                        if (crossArea > area)
                        {
                            area = crossArea;
                            normal = cross.normalized;
                        }
                    }
                }
            }
            return normal;
        }
    }
}
