/*
 * Adds a signed-area calculation to AdvanceMath's BoundingPolygon.
 */
using System;
using AdvanceMath;
using AdvanceMath.Geometry2D;

namespace ApartmentTools.Helper
{
  public static class BoundingPolygonExtension
  {
    /// <summary>
    /// Shoelace formula: sums Vector2D.ZCross over every edge, starting with the last-to-first
    /// pair, and halves it; the sign follows vertex winding. Throws on null or fewer than three
    /// vertices.
    /// </summary>
    public static void GetAreaSigned(this BoundingPolygon poly, out float result)
    {
      var vertexes = poly.Vertexes;
      if (vertexes == null)
      {
        throw new ArgumentNullException("vertexes");
      }

      if (vertexes.Length < 3)
      {
        throw new ArgumentOutOfRangeException("vertexes", "There must be at least 3 vertexes");
      }

      float totalArea = 0,
            curArea;
      Vector2D prevVector2D = vertexes[vertexes.Length - 1];
      Vector2D curVector2D;
      int i = 0;
      for (; i < vertexes.Length; ++i)
      {
        curVector2D = vertexes[i];
        Vector2D.ZCross(ref prevVector2D, ref curVector2D, out curArea);
        totalArea += curArea;
        prevVector2D = curVector2D;
      }

      result = totalArea * .5f;
    }
  }
}
