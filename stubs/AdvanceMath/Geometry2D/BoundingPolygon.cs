// Stand-in for AdvanceMath.Geometry2D (2D math library): a simple polygon with area, polygon
// containment and intersection, and the project's circle test. Boundaries are closed: a point
// within Constants.EPSILON of an edge counts as on the polygon.
using System;
using System.Collections.Generic;

namespace AdvanceMath.Geometry2D
{
    public sealed class BoundingPolygon
    {
        private readonly Vector2D[] vertexes;

        public BoundingPolygon(Vector2D[] vertexes)
        {
            if (vertexes == null)
            {
                throw new ArgumentNullException("vertexes");
            }
            this.vertexes = vertexes;
        }

        public Vector2D[] Vertexes
        {
            get { return vertexes; }
        }

        public float Area
        {
            get
            {
                double sum = 0;
                int count = vertexes.Length;
                for (int i = 0, j = count - 1; i < count; j = i++)
                {
                    sum += (double)vertexes[j].X * vertexes[i].Y - (double)vertexes[j].Y * vertexes[i].X;
                }
                return (float)Math.Abs(sum * 0.5);
            }
        }

        public ContainmentType Contains(BoundingPolygon polygon)
        {
            if (polygon == null)
            {
                throw new ArgumentNullException("polygon");
            }
            Vector2D[] other = polygon.vertexes;
            if (other.Length == 0 || vertexes.Length == 0)
            {
                return ContainmentType.Disjoint;
            }
            if (BoundaryInside(other))
            {
                return ContainmentType.Contains;
            }
            if (BoundariesTouch(vertexes, other))
            {
                return ContainmentType.Intersects;
            }
            if (PointInside(other, vertexes[0].X, vertexes[0].Y))
            {
                return ContainmentType.Intersects;
            }
            return ContainmentType.Disjoint;
        }

        public bool Intersects(BoundingPolygon polygon)
        {
            if (polygon == null)
            {
                throw new ArgumentNullException("polygon");
            }
            return BoundariesTouch(vertexes, polygon.vertexes);
        }

        public bool IntersectsCircle(ref Vector2D center, ref float radius)
        {
            if (vertexes.Length == 0)
            {
                return false;
            }
            if (PointInside(vertexes, center.X, center.Y))
            {
                return true;
            }
            double radiusSq = (double)radius * radius;
            int count = vertexes.Length;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                Vector2D a = vertexes[j];
                Vector2D b = vertexes[i];
                float distanceSq;
                LineSegment.GetDistanceSq(ref a, ref b, ref center, out distanceSq);
                if (distanceSq <= radiusSq)
                {
                    return true;
                }
            }
            return false;
        }

        private bool BoundaryInside(Vector2D[] other)
        {
            int count = other.Length;
            List<double> cuts = new List<double>();
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                double px = other[j].X, py = other[j].Y;
                double qx = other[i].X, qy = other[i].Y;
                if (!PointInside(vertexes, px, py))
                {
                    return false;
                }
                cuts.Clear();
                cuts.Add(0);
                cuts.Add(1);
                CollectCuts(px, py, qx, qy, cuts);
                cuts.Sort();
                for (int k = 1; k < cuts.Count; k++)
                {
                    double t = (cuts[k - 1] + cuts[k]) * 0.5;
                    if (cuts[k] - cuts[k - 1] > 0 && !PointInside(vertexes, px + (qx - px) * t, py + (qy - py) * t))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void CollectCuts(double px, double py, double qx, double qy, List<double> cuts)
        {
            double dx = qx - px;
            double dy = qy - py;
            double lengthSq = dx * dx + dy * dy;
            if (lengthSq <= 0)
            {
                return;
            }
            double length = Math.Sqrt(lengthSq);
            int count = vertexes.Length;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                double ax = vertexes[j].X, ay = vertexes[j].Y;
                double bx = vertexes[i].X, by = vertexes[i].Y;

                double t = ((ax - px) * dx + (ay - py) * dy) / lengthSq;
                if (t > 0 && t < 1 && Math.Abs((ax - px) * dy - (ay - py) * dx) / length <= Constants.EPSILON)
                {
                    cuts.Add(t);
                }

                double ex = bx - ax;
                double ey = by - ay;
                double denominator = dx * ey - dy * ex;
                if (denominator != 0)
                {
                    double s = ((ax - px) * ey - (ay - py) * ex) / denominator;
                    double u = ((ax - px) * dy - (ay - py) * dx) / denominator;
                    if (s > 0 && s < 1 && u >= 0 && u <= 1)
                    {
                        cuts.Add(s);
                    }
                }
            }
        }

        private static bool PointInside(Vector2D[] polygon, double x, double y)
        {
            int count = polygon.Length;
            bool inside = false;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                double ax = polygon[j].X, ay = polygon[j].Y;
                double bx = polygon[i].X, by = polygon[i].Y;
                if (SegmentDistanceSq(ax, ay, bx, by, x, y) <= (double)Constants.EPSILON * Constants.EPSILON)
                {
                    return true;
                }
                if ((ay > y) != (by > y) && x < ax + (y - ay) * (bx - ax) / (by - ay))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        private static bool BoundariesTouch(Vector2D[] first, Vector2D[] second)
        {
            int firstCount = first.Length;
            int secondCount = second.Length;
            for (int i = 0, j = firstCount - 1; i < firstCount; j = i++)
            {
                for (int k = 0, l = secondCount - 1; k < secondCount; l = k++)
                {
                    if (SegmentsTouch(first[j], first[i], second[l], second[k]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool SegmentsTouch(Vector2D a, Vector2D b, Vector2D c, Vector2D d)
        {
            double toleranceSq = (double)Constants.EPSILON * Constants.EPSILON;
            if (SegmentDistanceSq(a.X, a.Y, b.X, b.Y, c.X, c.Y) <= toleranceSq ||
                SegmentDistanceSq(a.X, a.Y, b.X, b.Y, d.X, d.Y) <= toleranceSq ||
                SegmentDistanceSq(c.X, c.Y, d.X, d.Y, a.X, a.Y) <= toleranceSq ||
                SegmentDistanceSq(c.X, c.Y, d.X, d.Y, b.X, b.Y) <= toleranceSq)
            {
                return true;
            }
            double d1 = Orientation(c, d, a);
            double d2 = Orientation(c, d, b);
            double d3 = Orientation(a, b, c);
            double d4 = Orientation(a, b, d);
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }

        private static double Orientation(Vector2D a, Vector2D b, Vector2D p)
        {
            return ((double)b.X - a.X) * ((double)p.Y - a.Y) - ((double)b.Y - a.Y) * ((double)p.X - a.X);
        }

        private static double SegmentDistanceSq(double ax, double ay, double bx, double by, double px, double py)
        {
            double closestX, closestY;
            return LineSegment.DistanceSq(ax, ay, bx, by, px, py, out closestX, out closestY);
        }
    }
}
