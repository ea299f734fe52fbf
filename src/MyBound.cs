/*
 * Holds an axis-aligned box as a min and a max corner; Encapsulate grows it to also cover another
 * box, and Size returns the extent max minus min.
 */
using UnityEngine;

public class MyBound
{
    public Vector3 min;
    public Vector3 max;

    public MyBound()
    {

    }
    public MyBound(Vector3 min, Vector3 max)
    {
        this.min = min;
        this.max = max;
    }

    /// <summary>
    /// Each of the six components is compared on its own, so the result is the smallest box holding
    /// both; e.g. max (1,5,0) with other max (3,2,0) becomes (3,5,0).
    /// </summary>
    public void Encapsulate(MyBound others)
    {

        var cmax = others.max;
        var cmin = others.min;
        if (cmax.x > max.x)
        {
            max.x = cmax.x;
        }
        if (cmax.y > max.y)
        {
            max.y = cmax.y;
        }
        if (cmax.z > max.z)
        {
            max.z = cmax.z;
        }

        if (cmin.x < min.x)
        {
            min.x = cmin.x;
        }
        if (cmin.y < min.y)
        {
            min.y = cmin.y;
        }
        if (cmin.z < min.z)
        {
            min.z = cmin.z;
        }
    }

    public Vector3 Size()
    {
        var s = max - min;
        return s;
    }
}
