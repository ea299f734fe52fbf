// Stand-in for UnityEngine.Color (Unity 4 API), headless: an RGBA colour with float channels.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color red
        {
            get { return new Color(1f, 0f, 0f, 1f); }
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f, 1f); }
        }

        public static Color black
        {
            get { return new Color(0f, 0f, 0f, 1f); }
        }

        public static Color gray
        {
            get { return new Color(0.5f, 0.5f, 0.5f, 1f); }
        }

        public static Color operator +(Color x, Color y)
        {
            return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        }

        public static Color operator -(Color x, Color y)
        {
            return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        }

        public static Color operator *(Color x, Color y)
        {
            return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        }

        public static Color operator *(Color x, float d)
        {
            return new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        }

        public static Color operator *(float d, Color x)
        {
            return new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        }

        public static Color operator /(Color x, float d)
        {
            return new Color(x.r / d, x.g / d, x.b / d, x.a / d);
        }

        public static bool operator ==(Color lhs, Color rhs)
        {
            return (Vector4)lhs == (Vector4)rhs;
        }

        public static bool operator !=(Color lhs, Color rhs)
        {
            return !(lhs == rhs);
        }

        public static implicit operator Vector4(Color c)
        {
            return new Vector4(c.r, c.g, c.b, c.a);
        }

        public static implicit operator Color(Vector4 v)
        {
            return new Color(v.x, v.y, v.z, v.w);
        }

        public override bool Equals(object other)
        {
            if (!(other is Color))
            {
                return false;
            }
            Color c = (Color)other;
            return r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
        }

        public override int GetHashCode()
        {
            return ((Vector4)this).GetHashCode();
        }

        public override string ToString()
        {
            return ToString("F3");
        }

        public string ToString(string format)
        {
            return "RGBA(" + r.ToString(format, CultureInfo.InvariantCulture) + ", "
                + g.ToString(format, CultureInfo.InvariantCulture) + ", "
                + b.ToString(format, CultureInfo.InvariantCulture) + ", "
                + a.ToString(format, CultureInfo.InvariantCulture) + ")";
        }
    }
}
