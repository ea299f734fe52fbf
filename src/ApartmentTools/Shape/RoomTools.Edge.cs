/*
 * Pairs a 2D edge with the room on its far side and decides whether two edges coincide: IsSameEdge
 * needs parallel or antiparallel normals and matching endpoints in either order.
 */
using UnityEngine;
using Brateza.Extension.Unity;
using ApartmentTools.Shape.Internal;
using ApartmentTools.Helper;

namespace ApartmentTools.Shape
{
    public class ConnectedEdge
    {
        public Edge2D edge;
        public Transform otherRoomTransform;

        public ConnectedEdge(Edge2D edge, Transform otherRoomTransform)
        {
            this.edge = edge;
            this.otherRoomTransform = otherRoomTransform;
        }

        public static readonly float Parallel = 0.96f;

        public static readonly float EdgeEpsilon = 0.01f;

        public static bool IsSameEdge(Edge2D oneEdge, Edge2D otherEdge)
        {
            var ret = false;

            Vector2 n1;
            Vector2 n2;
            n1 = oneEdge.Normal.normalized;
            n2 = otherEdge.Normal.normalized;
            // An absolute cosine above 0.96 allows about 16 degrees between the normals, in either
            // direction.
            if (Mathf.Abs(Vector2.Dot(n1, n2)) > ConnectedEdge.Parallel)
            {
                if ((oneEdge.StartPt - otherEdge.StartPt).magnitude <= ConnectedEdge.EdgeEpsilon)
                {
                    if ((oneEdge.EndPt - otherEdge.EndPt).magnitude <= EdgeEpsilon)
                    {
                        ret = true;
                    }
                }
                // Reversed endpoints also match: (0,0)-(2,0) against (2,0.005)-(0,0) passes, since
                // each end lies within 0.01.
                if (!ret && (oneEdge.StartPt - otherEdge.EndPt).magnitude <= ConnectedEdge.EdgeEpsilon)
                {
                    if ((oneEdge.EndPt - otherEdge.StartPt).magnitude <= EdgeEpsilon)
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }
    }
}
