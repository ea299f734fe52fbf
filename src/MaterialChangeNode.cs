/*
 * Component that records on a renderer's GameObject either a material path or a color to apply.
 * Setting relPath or color also switches changeType, so whichever was written last decides the
 * kind of change. Two static dictionaries, shared by every instance, form a path-to-material
 * registry and its reverse. UpdateUsedMaterial fills them and CleanUp empties them; nothing else
 * clears them.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialChangeNode : MonoBehaviour
{
    public enum ChangeType
    {
        None,
        Material,
        Color
    }

    private string _relPath = string.Empty;
    public string relPath
    {
        get { return _relPath; }
        // Writing a path marks the node as a material change; the stored color is kept but stops
        // counting.
        set
        {
            _relPath = value;
            _changeType = ChangeType.Material;
        }
    }
    private Color _color;
    public Color color
    {
        get { return _color; }
        // Writing a color marks the node as a color change, overriding an earlier relPath.
        set
        {
            _color = value;
            _changeType = ChangeType.Color;
        }
    }
    /// <summary>
    /// Starts as None, the enum's default, until either property is written.
    /// </summary>
    ChangeType _changeType;
    public ChangeType changeType { get { return _changeType; } }

    private static Dictionary<string, Material> usedMaterialDict = new Dictionary<string, Material>();
    private static Dictionary<Material, string> material2PathDict = new Dictionary<Material, string>();
    /// <summary>
    /// Calls with an empty path or a null material are ignored. Re-registering a path with a new
    /// material replaces the forward entry, but the old material's reverse entry stays, so two
    /// materials can map to the same path.
    /// </summary>
    public static void UpdateUsedMaterial(string relPath, Material mat)
    {
        if (!string.IsNullOrEmpty(relPath) && null != mat)
        {
            usedMaterialDict[relPath] = mat;
            material2PathDict[mat] = relPath;
        }
    }

    /// <summary>
    /// Dictionary.ContainsKey throws ArgumentNullException for a null key, so a null path throws
    /// here and in GetUsedMaterial.
    /// </summary>
    public static bool IsFullPathUsed(string fullPath)
    {
        return usedMaterialDict.ContainsKey(fullPath);
    }

    public static Material GetUsedMaterial(string fullPath)
    {
        if (usedMaterialDict.ContainsKey(fullPath))
        {
            return usedMaterialDict[fullPath];
        }
        return null;
    }

    public static string GetMaterialPath(Material material)
    {
        if (material2PathDict.ContainsKey(material))
        {
            return material2PathDict[material];
        }
        return null;
    }

    /// <summary>
    /// Rebuilt from the forward map rather than copied from material2PathDict, so it holds only
    /// current path entries; a material registered under two paths keeps whichever pair is
    /// enumerated first.
    /// </summary>
    public static Dictionary<Material, string> GetDictMaterial2RelPath()
    {
        Dictionary<Material, string> result = new Dictionary<Material, string>();
        foreach (var kvPair in usedMaterialDict)
        {
            if (!result.ContainsKey(kvPair.Value))
            {
                result.Add(kvPair.Value, kvPair.Key);
            }
        }
        return result;
    }

    /// <summary>
    /// Reuses an existing component or adds one, so calling again overwrites the previous choice
    /// for every renderer in the list.
    /// </summary>
    public static void AddNode(List<MeshRenderer> rdrList, string relPath)
    {
        foreach (var item in rdrList)
        {
            GameObject go = item.gameObject;
            MaterialChangeNode matNode = go.GetComponent<MaterialChangeNode>();
            if (null == matNode)
            {
                matNode = go.AddComponent<MaterialChangeNode>();
            }
            matNode.relPath = relPath;
        }
    }

    public static void AddNode(List<MeshRenderer> rdrList, Color color)
    {
        foreach (var item in rdrList)
        {
            GameObject go = item.gameObject;
            MaterialChangeNode matNode = go.GetComponent<MaterialChangeNode>();
            if (null == matNode)
            {
                matNode = go.AddComponent<MaterialChangeNode>();
            }
            matNode.color = color;
        }
    }


    /// <summary>
    /// The registry is static and persists across scenes until this runs.
    /// </summary>
    public static void CleanUp()
    {
        usedMaterialDict.Clear();
        material2PathDict.Clear();
    }
}
