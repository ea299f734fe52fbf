// Stand-in for AdvanceMath.Geometry2D (2D math library): point-to-segment distance, including
// the project's overload on UnityEngine.Vector2 that also returns the closest point.
using UnityEngine;

namespace AdvanceMath.Geometry2D
{
    public static class LineSegment
    {
        public static void GetDistanceSq(ref Vector2D vertex1, ref Vector2D vertex2, ref Vector2D point, out float result)
        {
            float closestX, closestY;
            result = DistanceSq(vertex1.X, vertex1.Y, vertex2.X, vertex2.Y, point.X, point.Y, out closestX, out closestY);
        }

        public static void GetDistanceSqRefPt(ref Vector2 vertex1, ref Vector2 vertex2, ref Vector2 point, out float distanceSq, out Vector2 closestPt)
        {
            float closestX, closestY;
            distanceSq = DistanceSq(vertex1.x, vertex1.y, vertex2.x, vertex2.y, point.x, point.y, out closestX, out closestY);
            closestPt = new Vector2(closestX, closestY);
        }

        private static float DistanceSq(float ax, float ay, float bx, float by, float px, float py, out float closestX, out float closestY)
        {
            double dx = (double)bx - ax;
            double dy = (double)by - ay;
            double lengthSq = dx * dx + dy * dy;
            double t = 0;
            if (lengthSq > 0)
            {
                t = (((double)px - ax) * dx + ((double)py - ay) * dy) / lengthSq;
                if (t < 0)
                {
                    t = 0;
                }
                else if (t > 1)
                {
                    t = 1;
                }
            }
            double cx = ax + t * dx;
            double cy = ay + t * dy;
            closestX = (float)cx;
            closestY = (float)cy;
            double ex = px - cx;
            double ey = py - cy;
            return (float)(ex * ex + ey * ey);
        }
    }
}
