/*
 * Component recording a furniture piece's brand, type and prefab name and formatting them as a
 * brand/type/name path.
 */
using System;
using UnityEngine;
using Brateza.Attributes;
public class FurnitureMarker : MonoBehaviour
{
    /// <summary>
    /// For debug.
    /// </summary>
    [ReadOnly]
    public string modelName;

    public string brand;
    public string type;
    public string prefabName;

    /// <summary>
    /// Falls back to the game object's name when prefabName is empty.
    /// </summary>
    public override string ToString()
    {
        if (string.IsNullOrEmpty(prefabName))
        {
            return string.Format("{0}/{1}/{2}", brand, type, this.gameObject.name);
        }
        else
        {
            return string.Format("{0}/{1}/{2}", brand, type, prefabName);
        }
    }

    public string GetAppropriateType()
    {
        return GetAppropriateType(type, this.name);
    }

    /// <summary>
    /// An empty type is taken from the name up to its first underscore: "Bed_Double" gives "Bed", a
    /// name with no underscore gives "Misc", and "_x" gives an empty string.
    /// </summary>
    public string GetAppropriateType(string type, string name)
    {
        if (string.IsNullOrEmpty(type))
        {
            var index = name.IndexOf('_');
            if (index == -1)
            {
                return "Misc";
            }
            else
            {
                return name.Substring(0, index);
            }
        }
        else
        {
            return type;
        }
    }
}
