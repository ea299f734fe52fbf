/*
 * Converts between Unity vectors and AdvanceMath Vector2D, mapping 3D points onto the XZ floor
 * plane (Y dropped, or set to 0 going back), with 2D negation, cross product and angle helpers.
 */
using UnityEngine;
using AdvanceMath;

namespace ApartmentTools.Helper
{
  public static class VectorExtension
  {
    public static Vector2 ToVector2XZ(this Vector3 vec3)
    {
      return new Vector2(vec3.x, vec3.z);
    }
    public static Vector2 ToVector2(this Vector2D vec2D)
    {
      return new Vector2(vec2D.X, vec2D.Y);
    }
    public static Vector3 ToVector3XZ(this Vector2 vec2)
    {
      return new Vector3(vec2.x, 0f, vec2.y);
    }

    public static Vector3 ToVector3XZ(this Vector2D vec2D)
    {
      return new Vector3(vec2D.X, 0f, vec2D.Y);
    }

    public static Vector2D ToVector2D(this Vector2 vec2)
    {
      return new Vector2D(vec2.x, vec2.y);
    }
    public static Vector2D[] ToVector2DArray(this Vector2[] vec2Array)
    {
      Vector2D[] vec2DArray = new Vector2D[vec2Array.Length];
      for (int i = 0; i < vec2Array.Length; i++)
      {
        vec2DArray[i] = vec2Array[i].ToVector2D();
      }
      return vec2DArray;
    }
    
    public static Vector2D ToVector2DXZ(this Vector3 vec3)
    {
      return new Vector2D(vec3.x, vec3.z);
    }

    public static Vector2D Flip(this Vector2D vec2D)
    {
      return new Vector2D(-vec2D.X, -vec2D.Y);
    }
    public static Vector2 Flip(this Vector2 vec2)
    {
      return new Vector2(-vec2.x, -vec2.y);
    }

    public static string DebugString(this Vector2D vec2D)
    {
      return "{" + vec2D.X + "," + vec2D.Y + "}";
    }

    public static Vector2 Sub(this Vector2 vec2, Vector2 refVec)
    {
      return vec2 - refVec;
    }

    /*
     *         v2
     *       /
     *      /__v1
    */
    public static float Cross(this Vector2 a, Vector2 b)
    {
      // Positive when b lies counterclockwise of a, e.g. (1,0) with (0,1) gives 1; zero when they
      // are parallel.
      return a.x * b.y - a.y * b.x;
    }

    /// <summary>
    /// Angle of v from +X in radians, within [0, 2π): negative Atan2 results get 2π added, so (0,
    /// -1) gives 3π/2 rather than -π/2.
    /// </summary>
    public static float Angle(this Vector2 v)
    {
      float r = Mathf.Atan2(v.y, v.x);
      if (r < 0)
      {
        // 0 to 2*PI
        r += Mathf.PI * 2;
      }
      return r;
    }


  }
}
