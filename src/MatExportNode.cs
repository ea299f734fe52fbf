/*
 * Component holding string-keyed texture paths, colors and floats, a Vector2 scale, and a nullable
 * color.
 */
using UnityEngine;
using System.Collections.Generic;

public class MatExportNode : MonoBehaviour
{
    public Dictionary<string, string> texturePathDict;
    public Dictionary<string, Color> colorDict;
    public Dictionary<string, float> floatDict;
    public Vector2 scale;
    public Color? roughColor;
}
