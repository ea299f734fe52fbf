// Stand-in for AdvanceMath (2D math library): Vector2D, a plain 2D vector of floats.
using System;
using System.Globalization;

namespace AdvanceMath
{
    public struct Vector2D
    {
        public float X;
        public float Y;

        public Vector2D(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static void ZCross(ref Vector2D left, ref Vector2D right, out float result)
        {
            result = left.X * right.Y - left.Y * right.X;
        }

        public static Vector2D operator +(Vector2D left, Vector2D right)
        {
            return new Vector2D(left.X + right.X, left.Y + right.Y);
        }

        public static Vector2D operator -(Vector2D left, Vector2D right)
        {
            return new Vector2D(left.X - right.X, left.Y - right.Y);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", X, Y);
        }
    }
}
