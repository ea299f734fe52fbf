using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sorts largest area first; differences below 0.001 truncate to equal.
/// </summary>
public class PlaneAreaComparer : IComparer<PlaneWithArea>
{
    public int Compare(PlaneWithArea lhs, PlaneWithArea rhs)
    {
        float val = rhs.area - lhs.area;
        return (int)(val * 1000);
    }
}
public class PlanePositionComparer : IComparer<Transform>
{
    public int Compare(Transform lhs, Transform rhs)
    {
        // Transform.position is already in world space.
        Vector3 worldLhsPos = lhs.position;
        Vector3 worldRhsPos = rhs.position;

        // Orders by descending y, then z, then x; a difference under 0.001 counts as equal and
        // falls through to the next axis.
        float val = worldRhsPos.y - worldLhsPos.y;
        if (Mathf.Abs(val) < 0.001f)
        {
            val = worldRhsPos.z - worldLhsPos.z;
            if (Mathf.Abs(val) < 0.001f)
            {
                val = worldRhsPos.x - worldLhsPos.x;
            }
        }
        return (int)(val * 1000);
    }
}
