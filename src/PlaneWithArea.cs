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
        Vector3 lhsPos = lhs.position;
        Vector3 rhsPos = rhs.position;

        // Both positions go through lhs's matrix, so results depend on lhs's transform and on
        // which operand comes first.
        Matrix4x4 toWorldMatrix = lhs.localToWorldMatrix;

        Vector3 worldLhsPos = toWorldMatrix.MultiplyPoint3x4(lhsPos);
        Vector3 worldRhsPos = toWorldMatrix.MultiplyPoint3x4(rhsPos);

        // Orders by descending y, then z, then x; the exact zero tests only fall through on
        // identical values, and differences under 0.001 still truncate to 0.
        float val = worldRhsPos.y - worldLhsPos.y;
        if (val == 0)
        {
            val = worldRhsPos.z - worldLhsPos.z;
            if (val == 0)
            {
                val = worldRhsPos.x - worldLhsPos.x;
            }
        }
        return (int)(val * 1000);
    }
}
