/*
 * Pairs a wall with its Utils.calArea result and a virtual flag, which defaults to false; width
 * and height start unset. WallComparer sorts largest area first and, like the room comparer,
 * treats areas within 0.001 as equal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WallComparer : IComparer<WallWithArea>
{
    public int Compare(WallWithArea lhs, WallWithArea rhs)
    {
        float val = rhs.area - lhs.area;
        return (int)(val * 1000);
    }
}

public class WallWithArea
{
    public Transform wall;
    public float area;
    public bool isVirtual;

    public float width;
    public float height;
    public bool widthHeightValid;

    public WallWithArea(Transform wall, bool isVirtual = false)
    {
        this.wall = wall;
        this.area = Utils.calArea(wall);
        this.isVirtual = isVirtual;
    }
}
