/*
 * Records one pending change to a material. Setting relPath marks it a Material change and setting
 * color marks it a Color change, so changeType reports whichever setter ran last.
 */
using UnityEngine;
public class MaterialChange
{
    private ChangeType _changeType = ChangeType.None;
    private string _relPath = string.Empty;
    private Color _color;
    
    public enum ChangeType
    {
        None = 0,
        Material = 1,
        Color = 2,
    }

    public ChangeType changeType
    {
        get { return _changeType; }
    }

    public string relPath 
    {
        get { return _relPath; }
        set { _relPath = value; _changeType = ChangeType.Material; }
    }
    public Color color
    {
        get { return _color; }
        set { _color = value; _changeType = ChangeType.Color; }
    }
    /// <summary>
    /// Assigning mat leaves changeType unchanged.
    /// </summary>
    public Material mat;

}
