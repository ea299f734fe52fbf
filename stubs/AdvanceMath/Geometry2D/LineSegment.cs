// Stand-in for AdvanceMath.Geometry2D (2D math library): point-to-segment distance, including
// the project's overload on UnityEngine.Vector2 that also returns the closest point.
using UnityEngine;

namespace AdvanceMath.Geometry2D
{
    public static class LineSegment
    {
        public static void GetDistanceSq(ref Vector2D vertex1, ref Vector2D vertex2, ref Vector2D point, out float result)
        {
            double closestX, closestY;
            result = (float)DistanceSq(vertex1.X, vertex1.Y, vertex2.X, vertex2.Y, point.X, point.Y, out closestX, out closestY);
        }

        public static void GetDistanceSqRefPt(ref Vector2 vertex1, ref Vector2 vertex2, ref Vector2 point, out float distanceSq, out Vector2 closestPt)
        {
            double closestX, closestY;
            distanceSq = (float)DistanceSq(vertex1.x, vertex1.y, vertex2.x, vertex2.y, point.x, point.y, out closestX, out closestY);
            closestPt = new Vector2((float)closestX, (float)closestY);
        }

        /// <summary>
        /// The squared distance from p to the segment a-b, and the segment's point closest to p.
        /// </summary>
        internal static double DistanceSq(double ax, double ay, double bx, double by, double px, double py, out double closestX, out double closestY)
        {
            double dx = bx - ax;
            double dy = by - ay;
            double lengthSq = dx * dx + dy * dy;
            double t = 0;
            if (lengthSq > 0)
            {
                t = ((px - ax) * dx + (py - ay) * dy) / lengthSq;
                if (t < 0)
                {
                    t = 0;
                }
                else if (t > 1)
                {
                    t = 1;
                }
            }
            closestX = ax + t * dx;
            closestY = ay + t * dy;
            double ex = px - closestX;
            double ey = py - closestY;
            return ex * ex + ey * ey;
        }
    }
}
