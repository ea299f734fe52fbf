/*
 * Per-object export settings: a layout type plus optional X and Y cut positions. These settings
 * can be copied between objects and appended to a prefab path as a suffix.
 */
using UnityEngine;

public class ExportData : MonoBehaviour
{
    public LayoutType type;
    public bool cutInX;
    public bool cutInY;
    public float cutXValue;
    public float cutYValue;

    [HideInInspector]
    public Mesh[] slicedMesh;


    public static readonly string XFormatSpec = "|X{0:F4}";
    public static readonly string YFormatSpec = "|Y{0:F4}";

    public void copyFrom(ExportData srcData)
    {
        type = srcData.type;
        cutInX = srcData.cutInX;
        cutInY = srcData.cutInY;
        cutXValue = srcData.cutXValue;
        cutYValue = srcData.cutYValue;
    }
    public bool IsCut()
    {
        return cutInX || cutInY;
    }
    /// <summary>
    /// Example: cutInX true, cutXValue 1.5 and cutInY false turn "a/b.prefab" into
    /// "a/b.prefab|X1.5000"; with neither flag set the path comes back unchanged.
    /// </summary>
    public string AppendWithCutInfo(string prefabRelPath)
    {
        string exportPath = prefabRelPath;
        if (cutInX)
        {
            exportPath += string.Format(XFormatSpec, cutXValue);
        }
        if (cutInY)
        {
            exportPath += string.Format(YFormatSpec, cutYValue);
        }
        return exportPath;
    }
}
