/*
 * Static helpers for 2D vertex arrays. They convert between Unity's Vector2 and AdvanceMath's
 * Vector2D, lift 2D points to Vector3 through ToVector3XZ, and find bounds, means and the nearest
 * vertex or edge to a point. Each method stands alone and none keeps state between calls. The
 * bound and nearest-point methods read element 0 before looping, so they need a non-empty array,
 * while the mean methods return zero for an empty one.
 */
using UnityEngine;
using AdvanceMath;
using AdvanceMath.Geometry2D;

namespace ApartmentTools.Helper
{
    public class VectorHelper
    {
        /// <summary>
        /// Builds a new array of the same length and converts each element in order with
        /// ToVector2D; an empty input gives an empty array.
        /// </summary>
        public static Vector2D[] Vec2ToVec2DArray(Vector2[] vec2Array)
        {
            int vec2Count = vec2Array.Length;
            Vector2D[] vec2DArray = new Vector2D[vec2Count];
            for (int i = 0; i < vec2Count; i++)
            {
                vec2DArray[i] = vec2Array[i].ToVector2D();
            }
          
            return vec2DArray;
        }
        public static Vector2[] Vec2DToVec2Array(Vector2D[] vec2DArray)
        {
            int vec2Count = vec2DArray.Length;
            Vector2[] vec2Array = new Vector2[vec2Count];
            for (int i = 0; i < vec2Count; i++)
            {
                vec2Array[i] = vec2DArray[i].ToVector2();
            }

            return vec2Array;
        }

        /// <summary>
        /// Each 2D point becomes a Vector3 through ToVector3XZ, keeping index order so the result
        /// lines up with the input polygon.
        /// </summary>
        public static Vector3[] Vec2ToVec3Array(Vector2[] vec2Array)
        {
            int vec2Count = vec2Array.Length;
            Vector3[] vec3Array = new Vector3[vec2Count];
            for (int i = 0; i < vec2Count; i++)
            {
                vec3Array[i] = vec2Array[i].ToVector3XZ();
            }
            return vec3Array;
        }

        /// <summary>
        /// Seeds both corners with vertex 0 and widens them axis by axis, so a corner can mix
        /// coordinates from different vertices: for (1,5) and (3,2), min is (1,2) and max is (3,5).
        /// An empty array throws on the first read.
        /// </summary>
        public static void GetVerticesMaxMinPt(Vector2[] refVertices, out Vector2 minPt, out Vector2 maxPt)
        {
            int vtxCount = refVertices.Length;
            minPt = refVertices[0];
            maxPt = refVertices[0];
            Vector2 vtx;
            for (int i = 1; i < vtxCount; i++)
            {
                vtx = refVertices[i];
           
                if (vtx.x < minPt.x)
                    minPt.x = vtx.x;
                if (vtx.y < minPt.y)
                    minPt.y = vtx.y;
                if (vtx.x > maxPt.x)
                    maxPt.x = vtx.x;
                if (vtx.y > maxPt.y)
                    maxPt.y = vtx.y;
            }
        }
       
        /// <summary>
        /// Same axis-by-axis bounds as the Vector2 overload, for Vector2D input.
        /// </summary>
        public static void GetVerticesMaxMinPt(Vector2D[] refVertices, out Vector2D minPt, out Vector2D maxPt)
        {
            int vtxCount = refVertices.Length;
            minPt = refVertices[0];
            maxPt = refVertices[0];
            Vector2D vtx;
            for (int i = 1; i < vtxCount; i++)
            {
                vtx = refVertices[i];
                if (vtx.X < minPt.X)
                    minPt.X = vtx.X;
                if (vtx.Y < minPt.Y)
                    minPt.Y = vtx.Y;
                if (vtx.X > maxPt.X)
                    maxPt.X = vtx.X;
                if (vtx.Y > maxPt.Y)
                    maxPt.Y = vtx.Y;
            }
        }

        /// <summary>
        /// Sums all vertices and then divides by the count; the count check leaves meanPt at zero
        /// for an empty array instead of dividing by zero.
        /// </summary>
        public static void GetVerticesMean(Vector2[] refVertices, out Vector2 meanPt)
        {
            int vtxCount = refVertices.Length;
            meanPt = Vector2.zero;
            for (int i = 0; i < vtxCount; i++)
            {
                meanPt += refVertices[i];
            }
            if (vtxCount > 0)
                meanPt /= vtxCount;
        }


        public static void GetVerticesMean(Vector3[] refVertices, out Vector3 meanPt)
        {
            int vtxCount = refVertices.Length;
            meanPt = Vector3.zero;
            for (int i = 0; i < vtxCount; i++)
            {
                meanPt += refVertices[i];
            }
            if (vtxCount > 0)
                meanPt /= vtxCount;
        }

        /// <summary>
        /// Compares squared distances and takes one square root at the end. Ties keep the lower
        /// index, since only a strictly smaller value replaces the best. For vertices (3,4) and
        /// (1,0) with refPt (0,0), the squares are 25 then 1, giving index 1 and distance 1.
        /// </summary>
        public static void GetMinPtDistance(Vector2[] refVertices, Vector2 refPt, out int pIndex, out float distance)
        {
            int pCount = refVertices.Length;
            float cDistance = 0;
            Vector2 vDelta = refVertices[0] - refPt;
            float minDistance = vDelta.SqrMagnitude();
            pIndex = 0;
           
            for (int i = 1; i < pCount; i++)
            {
                vDelta = refVertices[i] - refPt;
                cDistance = vDelta.sqrMagnitude;
                if (cDistance < minDistance)
                {
                    pIndex = i;
                    minDistance = cDistance;
                }
            }
            distance = Mathf.Sqrt(minDistance);
        }

        /// <summary>
        /// Treats the vertices as a closed polygon. Pass i measures the segment from vertex i-1 to
        /// vertex i, and the first pass uses the last vertex as the start, so pIndex names the end
        /// vertex of the nearest edge. The seed is the squared distance to vertex 0, which is an
        /// endpoint of the first edge measured.
        /// </summary>
        public static void GetMinEdgeDistance(Vector2[] refVertices, Vector2 refPt, out int pIndex, out float distance)
        {
            int pCount = refVertices.Length;
            float cDistance = 0;
            Vector2 vDelta = refVertices[0] - refPt;
            float minDistance = vDelta.SqrMagnitude();
            pIndex = 0;
            Vector2D preV = refVertices[pCount - 1].ToVector2D();
            Vector2D nextV;
            Vector2D refV = refPt.ToVector2D();
            for (int i = 0; i < pCount; i++)
            {
                nextV = refVertices[i].ToVector2D();
                LineSegment.GetDistanceSq(ref preV, ref nextV, ref refV, out cDistance);
                if (cDistance < minDistance)
                {
                    pIndex = i;
                    minDistance = cDistance;
                }
                preV = nextV;
            }
            distance = Mathf.Sqrt(minDistance);
        }

        /// <summary>
        /// Converts each corner to Vector2 and defers to the float overload.
        /// </summary>
        public static bool CheckBoundIntersect(Vector2D min1, Vector2D max1, Vector2D min2, Vector2D max2)
        {
            return CheckBoundIntersect(min1.ToVector2(), max1.ToVector2(), min2.ToVector2(), max2.ToVector2());
        }
        /// <summary>
        /// Two boxes overlap unless one lies wholly past the other on some axis. The strict
        /// comparisons count touching edges as intersecting, so min1.x equal to max2.x still gives
        /// true.
        /// </summary>
        public static bool CheckBoundIntersect(Vector2 min1, Vector2 max1, Vector2 min2, Vector2 max2)
        {
            if (min1.x > max2.x ||
                min1.y > max2.y ||
                min2.x > max1.x ||
                min2.y > max1.y
                )
                return false;
            return true;
        }
    }
}
