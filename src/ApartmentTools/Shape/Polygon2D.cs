/*
 * Holds one or more BoundingPolygon rings built from Vector2D arrays, along with their vertex
 * arrays, an axis-aligned min/max box around all rings, and a loop direction taken from the signed
 * area of the first ring. Both constructors go through InitByVertex. It builds the rings, prunes
 * contained rings when several arrays are given, and only then recomputes the box and the
 * direction, since both read the pruned list. Containment queries test against the first ring
 * only, while intersection queries run a box rejection before per-ring tests. GetArea sums the
 * rings, and the edge getters turn rings into closed Edge2D loops carrying the stored direction.
 */
using System.Collections.Generic;
using AdvanceMath;
using AdvanceMath.Geometry2D;
using UnityEngine;
using ApartmentTools.Helper;

namespace ApartmentTools.Shape
{
    /// <summary>
    /// 2D Polygon Class
    /// </summary>
    public class Polygon2D
    {
        /* Class Member
         * -------------------------------------------------------
         */
        private List<BoundingPolygon> boundingPolygonList;
        /// <summary>
        /// Set by UpdateVertexDir from the first ring only; its sign picks loopDirection.
        /// </summary>
        private double signedArea;
        private VertexLoopDir loopDirection;
        private Vector2D min, max;                      // Rough Bounding of the BoundingPolygon
        /// <summary>
        /// Kept parallel to boundingPolygonList, with entry i holding ring i's vertices.
        /// </summary>
        private Vector2D[][] boundingVerticesList;

        /// <summary>
        /// (KeyParameter) constructor
        /// </summary>
        /// <param name="vecList">Polygon Vertices, clockwise or anti-clockwise</param>
        public Polygon2D(Vector2D[] vecList)
        {
            InitByVertex(vecList);
        }

        /// <summary>
        /// (KeyParameter) constructor
        /// </summary>
        /// <param name="vec2DList"></param>
        public Polygon2D(Vector2D[][] vec2DList)
        {
            InitByVertex(vec2DList);
        }

        /// <summary>
        /// Min Vertex
        /// </summary>
        public Vector2D Min
        {
            get { return min; }
        }

        /// <summary>
        /// Max Vertex
        /// </summary>
        public Vector2D Max
        {
            get { return max; }
        }

        /// <summary>
        /// Vertices of the Polygon
        /// </summary>
        public Vector2D[] BoundingVertices
        {
            get
            {
                // Returns the first ring's vertices, or null; with an empty ring list, the access
                // at index 0 throws instead.
                return (boundingPolygonList != null && boundingPolygonList[0] != null) ? boundingPolygonList[0].Vertexes : null;
            }
        }

        /// <summary>
        /// List of Vertices of the Polygon
        /// </summary>
        public Vector2D[][] BoundingVerticesList
        {
            get
            {
                // Returns the stored array itself, so changes made through it reach this object.
                return boundingPolygonList != null ? boundingVerticesList : null;
            }
        }

        public Vector2[] BoundingVerticesVec2
        {
            get
            {
                if (boundingPolygonList != null && boundingPolygonList[0] != null)
                {
                    List<Vector2> temp = new List<Vector2>();
                    // Concatenates every ring's converted vertices in ring order into one array,
                    // so rings of 4 and 3 points give 7.
                    int count = BoundingVerticesVec2List.Length;
                    for (int i = 0; i < count; i++)
                    {
                        temp.AddRange(BoundingVerticesVec2List[i]);
                    }
                    return temp.ToArray();
                }
                return null;
            }
        }

        public Vector2[][] BoundingVerticesVec2List
        {
            get
            {
                if (boundingPolygonList != null)
                {
                    // Builds fresh Vector2 arrays on each call, converting each vertex with
                    // ToVector2.
                    Vector2[][] temp = new Vector2[boundingVerticesList.Length][];
                    for (int i = 0; i < boundingVerticesList.Length; i++)
                    {
                        temp[i] = new Vector2[boundingVerticesList[i].Length];
                        for (int j = 0; j < boundingVerticesList[i].Length; j++)
                        {
                            temp[i][j] = boundingVerticesList[i][j].ToVector2();
                        }
                    }
                    return temp;
                }
                return null;
            }
        }

        public VertexLoopDir VertexLoopDirection
        {
            get
            {
                return loopDirection;
            }
        }

        public BoundingPolygon BoundingShape
        {
            get
            {
                // Needs at least one ring, because the List indexer throws at index 0 on an empty
                // list.
                return boundingPolygonList[0];
            }
        }

        public List<BoundingPolygon> BoundingShapeList
        {
            // Returns the live list, not a copy.
            get { return boundingPolygonList; }
        }

        /// <summary>
        /// Update Polygon with Vertices
        /// </summary>
        /// <param name="vecList"></param>
        private void InitByVertex(Vector2D[] vecList)
        {
            boundingVerticesList = new Vector2D[1][];
            // Clone makes a new array, so replacing elements of the caller's array later does not
            // change this entry.
            boundingVerticesList[0] = (Vector2D[])vecList.Clone();

            // This single-array path skips RemovePolygonList, so its one ring is kept as given.
            boundingPolygonList = new List<BoundingPolygon>();
            BoundingPolygon polygon = new BoundingPolygon(vecList);
            boundingPolygonList.Add(polygon);

            UpdateRoughBound();
            UpdateVertexDir();
        }

        /// <summary>
        /// Update Polygon with BoundingPolygon
        /// </summary>
        /// <param name="vec2DList"></param>
        private void InitByVertex(Vector2D[][] vec2DList)
        {
            boundingPolygonList = new List<BoundingPolygon>();
            int count = vec2DList.Length;
            for (int i = 0; i < count; i++)
            {
                BoundingPolygon polygon = new BoundingPolygon(vec2DList[i]);
                boundingPolygonList.Add(polygon);
            }

            // Must run before the two updates below, which read the pruned list; it also rebuilds
            // boundingVerticesList.
            RemovePolygonList(count);
            UpdateRoughBound();
            UpdateVertexDir();
        }

        /// <summary>
        /// Remove the polygons that are contained in another polygon of the list
        /// </summary>
        /// <param name="listCnt"></param>
        public void RemovePolygonList(int listCnt)
        {
            // removeIndex may list the same index several times, which is harmless because only
            // membership is checked below.
            List<int> removeIndex = new List<int>();
            List<BoundingPolygon> newPolygonList = new List<BoundingPolygon>();

            for (int i = 0; i < listCnt; i++)
            {
                // j starts at 1, so the first polygon is never removed; a polygon is not tested
                // against itself, and only a Contains result removes it.
                for (int j = 1; j < listCnt; j++)
                {
                    // With rings A, B and C, where A contains B and B contains C, indices 1 and 2
                    // are listed and only A remains. A ring inside any other ring is dropped even
                    // if that other ring is dropped too.
                    if (i != j && boundingPolygonList[i].Contains(boundingPolygonList[j]) == ContainmentType.Contains)
                    {
                        removeIndex.Add(j);
                    }
                }
            }

            // Kept rings retain their original order.
            for (int i = 0; i < listCnt; i++)
            {
                bool isRemoved = false;
                for (int j = 0; j < removeIndex.Count; j++)
                {
                    if (i == removeIndex[j])
                    {
                        isRemoved = true;
                    }
                }
                if (isRemoved == false)
                {
                    newPolygonList.Add(boundingPolygonList[i]);
                }
            }

            boundingPolygonList = newPolygonList;

            // Rebuilt from the kept rings' Vertexes so it matches boundingPolygonList index for
            // index.
            boundingVerticesList = new Vector2D[boundingPolygonList.Count][];
            for (int i = 0; i < boundingPolygonList.Count;i++)
            {
                boundingVerticesList[i] = boundingPolygonList[i].Vertexes;
            }
        }

        /// <summary>
        /// Update Rough Bound
        /// </summary>
        public void UpdateRoughBound()
        {
            int boundingVertexCount = boundingPolygonList.Count;
            // Holds each polygon's min and max corner, two entries per polygon, e.g. 3 polygons
            // give 6 points.
            Vector2D[] allVertices = new Vector2D[2 * boundingVertexCount];
            for (int i = 0; i < boundingVertexCount; i++)
            {
                Vector2D polygonMin, polygonMax;
                // Each ring is first reduced to its own corner pair; the second call below then
                // finds the box around all of those corners.
                VectorHelper.GetVerticesMaxMinPt(boundingPolygonList[i].Vertexes, out polygonMin, out polygonMax);

                allVertices[2 * i] = polygonMin;
                allVertices[2 * i + 1] = polygonMax;
            }

            VectorHelper.GetVerticesMaxMinPt(allVertices, out min, out max);
        }

        /// <summary>
        /// Update Clockwise or Anti-clockwise
        /// </summary>
        public void UpdateVertexDir()
        {
            float area = 0f;
            // Only the first ring decides the direction; without it, the area stays 0.
            if (boundingPolygonList != null && boundingPolygonList[0] != null)
            {
                BoundingPolygonExtension.GetAreaSigned(boundingPolygonList[0], out area);
            }
            signedArea = area;

            // A zero area, as with no first ring, counts as AntiClockwise.
            if (signedArea < 0)
            {
                loopDirection = VertexLoopDir.Clockwise;
            }
            else
            {
                loopDirection = VertexLoopDir.AntiClockwise;
            }
        }

        /// <summary>
        /// Return Bounding Edge
        /// </summary>
        /// <returns></returns>
        public Edge2D[] GetBoundingEdge()
        {
            Edge2D[] bounding = null;
            Vector2D[] boundingVertices = BoundingVertices;
            // Expects BoundingVertices to be non-null; an empty vertex array returns null.
            int count = boundingVertices.Length;
            if (count > 0)
            {
                bounding = new Edge2D[count];
                // Starting from the last vertex closes the loop, so vertices A, B, C give edges C
                // to A, A to B and B to C.
                Vector2D prev = boundingVertices[count - 1];
                Vector2D next;
                for (int i = 0; i < count; i++)
                {
                    next = boundingVertices[i];
                    // Every edge gets the first ring's loopDirection.
                    bounding[i] = new Edge2D(prev.ToVector2(), next.ToVector2(), Edge2DNormalDirection.Toward, loopDirection);

                    prev = next;
                }
            }

            return bounding;
        }

        public Edge2D[][] GetBoundingEdges()
        {
            Edge2D[][] edges = null;
            Vector2D[][] boundingVerticesTempList = BoundingVerticesList;
            // Expects BoundingVerticesList to be non-null, and yields one edge array per ring.
            int polygonCount = boundingVerticesTempList.Length;
            edges = new Edge2D[polygonCount][];  
      
            for (int j = 0; j < polygonCount;j++)
            {
                Edge2D[] bounding = null;
                // A ring with no vertices leaves its slot in edges null.
                int count = boundingVerticesTempList[j].Length;
                if (count > 0)
                {
                    bounding = new Edge2D[count];
                    Vector2D prev = boundingVerticesTempList[j][count - 1];
                    Vector2D next;
                    for (int i = 0; i < count; i++)
                    {
                        next = boundingVerticesTempList[j][i];
                        // Edges of every ring get the first ring's loopDirection, not one computed
                        // for their own ring.
                        bounding[i] = new Edge2D(prev.ToVector2(), next.ToVector2(), Edge2DNormalDirection.Toward, loopDirection);

                        prev = next;
                    }
                    edges[j] = bounding;
                }
            }

            return edges;
        }

        /// <summary>
        /// check that obj pologon is contained in boundingPolygon or not
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool IsContain(Polygon2D obj)
        {
            // True only when this object's first ring Contains every ring of obj; this object's
            // other rings play no part.
            return this.IsContain(obj.boundingPolygonList);
        }

        // all target polygons are contained in my first polygon
        public bool IsContain(List<BoundingPolygon> objList)
        {
            // A first ring with fewer than three vertices cannot enclose anything, so the answer
            // is false.
            if (boundingPolygonList == null || boundingPolygonList[0].Vertexes == null || boundingPolygonList[0].Vertexes.Length < 3)
            {
                return false;
            }

            bool isContained = true;
            int count = objList.Count;
            // Stops at the first ring whose result is not Contains. An Intersects result counts as
            // not contained, and an empty objList gives true.
            for (int i = 0; i < count && isContained != false; i++)
            {
                if (boundingPolygonList[0].Contains(objList[i]) == ContainmentType.Contains)
                {
                    isContained = true;
                }
                else
                {
                    isContained = false;
                }
            }

            return isContained;
        }

        public bool IsIntersect(Polygon2D obj, bool isIncludeContain)
        {
            // Box rejection: a box spanning x 0 to 10 against an obj starting at x 11 returns
            // false at once. Because the tests are strict, boxes that only touch are not rejected.
            if (this.min.X > obj.max.X || this.min.Y > obj.max.Y || obj.min.X > this.max.X || obj.min.Y > this.max.Y)
            {
                return false;
            }

            bool isIntersect = false;
            int count = obj.boundingPolygonList.Count;
            // Any ring of obj meeting any ring of this object is enough, and the loop stops at the
            // first hit.
            for (int j = 0; j < count && !isIntersect; j++)
            {
                isIntersect = this.IsIntersect(obj.boundingPolygonList[j], isIncludeContain);
            }

            return isIntersect;
        }

        private bool IsIntersect(BoundingPolygon obj, bool isIncludeContain)
        {
            if (boundingPolygonList == null)
            {
                return false;
            }

            bool isIntersect = false;
            int count = boundingPolygonList.Count;
            for (int i = 0; i < count && !isIntersect; i++)
            {
                // Rings with fewer than three vertices are skipped.
                if (boundingPolygonList[i].Vertexes == null || boundingPolygonList[i].Vertexes.Length < 3)
                {
                    isIntersect = false;
                }
                else
                {
                    if (!isIncludeContain)
                    {
                        isIntersect = boundingPolygonList[i].Intersects(obj);
                    }
                    else
                    {
                        // With isIncludeContain, obj lying wholly inside this ring also counts,
                        // besides an Intersects result.
                        ContainmentType temp = boundingPolygonList[i].Contains(obj);
                        isIntersect = (temp == ContainmentType.Contains || temp == ContainmentType.Intersects);
                    }
                }
            }

            return isIntersect;
        }

        public bool IsIntersectCircle(ref Vector2 circleCenter, ref float circleRadius)
        {
            if (boundingPolygonList == null)
            {
                return false;
            }

            Vector2D center = circleCenter.ToVector2D();
            Vector2D radiusBias;
            radiusBias.X = radiusBias.Y = circleRadius;
            // Builds a square box around the circle, so center (5,5) with radius 2 gives (3,3) to
            // (7,7).
            Vector2D minPt = center - radiusBias;
            Vector2D maxPt = center + radiusBias;

            bool isIntersect = false;
            int count = boundingPolygonList.Count;
            for (int i = 0; i < count && !isIntersect; i++)
            {
                if (boundingPolygonList[i].Vertexes == null || boundingPolygonList[i].Vertexes.Length < 3)
                {
                    isIntersect = false;
                }
                else
                {
                    // pre-test intersect is available or not
                    if (!VectorHelper.CheckBoundIntersect(minPt, maxPt, min, max))
                    {
                        // The pretest uses the box around all rings rather than this ring's own
                        // box, so it gives the same result on every pass.
                        isIntersect = false;
                    }
                    else
                    {
                        isIntersect = boundingPolygonList[i].IntersectsCircle(ref center, ref circleRadius);
                    }
                }
            }

            return isIntersect;
        }

        /// <summary>
        /// get the area of the polygon
        /// </summary>
        /// <returns></returns>
        public float GetArea()
        {
            int count = boundingPolygonList.Count;
            float area = 0;
            for (int i = 0; i < count;i++)
            {
                // Adds the Area of each ring kept after pruning, accumulated as a float.
                area += boundingPolygonList[i].Area;
            }

            return area;
        }

        /// <summary>
        /// Print to console
        /// </summary>
        public void Print()
        {
            int count = boundingPolygonList.Count;

            for (int i = 0; i < count; ++i)
            {
                var polygon = boundingPolygonList[i];
                int length = polygon.Vertexes.Length;

                for (int j = 0; j < length; j++)
                {
                    Debug.Log(polygon.Vertexes[j]);
                }

                // Logged after each ring's vertices as a separator.
                Debug.Log("next");
            }
        }
    }
}
