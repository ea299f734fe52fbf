/*
 * Identifies a furniture asset by brand, type and prefab name, parses that triple out of asset
 * paths, and rebuilds Maya, DAE and prefab paths from it. Equality compares the three strings, and
 * the hash comes from their comma-joined text. Equal instances therefore hash alike and can serve
 * as dictionary or set keys.
 */
using UnityEngine;
using System;

[Serializable]
public class ExportInfo : IEquatable<ExportInfo>
{
    public string Brand; // 品牌
    public string Type; // 家具类型
    public string PrefabName; // 模型名称

    /// <summary>
    /// Splits on slashes and dots and reads backwards from the token before the extension:
    /// "X/Brand/Chair/Sofa01.ma" gives Sofa01, Chair, Brand. Too few tokens only log an error, and
    /// fields assigned before the failure keep their new values; a dot elsewhere in the path shifts
    /// every token.
    /// </summary>
    public void ParseByMaya(string assetPath)
    {
        string[] tokens = assetPath.Split(new char[]{'\\','/','.'});
        try
        {
            int index = tokens.Length - 1 - 1; // index == tokens.Length-1 is the exension
            PrefabName = tokens[index--];
            Type = tokens[index--];
            Brand = tokens[index--];
        }
        catch (IndexOutOfRangeException)
        {
            Debug.LogError(string.Format("Fail to Parse {0} to {1} Instance", assetPath, GetType().Name));
        }
    }
    /// <summary>
    /// Same backward walk, but one folder sits between brand and type:
    /// "Brand/furniturePrefabs/Chair/Sofa01.prefab" gives Sofa01, Chair and Brand. The skipped
    /// folder is dropped by position, not checked by name.
    /// </summary>
    public void ParseByPrefab(string assetPath)
    {
        string[] tokens = assetPath.Split(new char[] { '\\', '/', '.' });
        try
        {
            int index = tokens.Length - 1 - 1; // index == tokens.Length-1 is the exension
            PrefabName = tokens[index--];
            Type = tokens[index--];
            index--; // skip "furniturePrefabs"
            Brand = tokens[index];
        }
        catch (IndexOutOfRangeException)
        {
            Debug.LogError(string.Format("Fail to Parse {0} to {1} Instance", assetPath, GetType().Name));
        }
    }
    public string ToPrefabPath()
    {
        return ToPrefabPath(Brand, Type, PrefabName);
    }

    public string ToMayaModelPath()
    {
        return ToMayaModelPath(Brand, Type, PrefabName);
    }
    public string ToDaeModelPath()
    {
        return ToDaeModelPath(Brand, Type, PrefabName);
    }

    public override string ToString()
    {
        return string.Format("{0},{1},{2}", Brand, Type, PrefabName);
    }
    public override int GetHashCode()
    {
        return ToString().GetHashCode();
    }


    public static string ToMayaModelPath(string brand, string type, string prefabName)
    {
        return string.Format("{0}{1}/{2}/{3}.ma",
            InteConstants.FURNITURE_MODEL_PATH, brand, type, prefabName);
    }
    public static string ToPrefabPath(string brand, string type, string prefabName)
    {
        return string.Format("{0}{1}/{2}/{3}/{4}.prefab",
            InteConstants.FURNITURE_PREFAB_PATH, brand, InteConstants.PREFAB_BASE_REL, type, prefabName);
    }

    public static string ToDaeModelPath(string brand, string type, string prefabName)
    {
        return string.Format("{0}{1}/{2}/{3}.dae",
            InteConstants.FURNITURE_MODEL_PATH, brand, type, prefabName);
    }

    public bool Equals(ExportInfo other)
    {
        return string.Equals(PrefabName, other.PrefabName)
            && string.Equals(Brand, other.Brand)
            && string.Equals(Type, other.Type);
    }
}
