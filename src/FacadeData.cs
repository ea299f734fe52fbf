/*
 * Describes serialized material setups and keeps static registries that link texture URLs to the
 * materials waiting for them. Callers register per-room URLs and door URLs, plus FacadeMaterial
 * lists keyed by URL; later they list a room's URLs, fetch the matching materials for each loaded
 * texture and call SetTexture on them. Door entries are handed out once: listing URLs clears the
 * door URLs, and fetching a door material list removes it. URL keys match whatever "?v" version
 * suffix either side carries.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Brateza.Melmelio.Model;

#region _Temp
[Serializable]
public class FacadeData
{
    public string materialNames;
    public string shaderName;
    public FacadeProperty[] facadeProperties;
}

[Serializable]
public class FacadeProperty
{
    public string propName;
    public string texturePath;
    public Color color;
    public float value;
    public Vector2 texEnvOffset;
    public Vector2 texEnvScale;
    public Vector2 vector;
    public ShaderPropertyType type;
}
#endregion

/// <summary>
/// Store some info. about one Material
/// </summary>
public class FacadeMaterial
{
    public Material material;
    public string propName;
    public Vector2 texEnvOffset;
    public Vector2 texEnvScale;

    #region static instance
    /// <summary>
    ///  roomName <- material TextureUrls
    /// </summary>
    private static Dictionary<string, HashSet<string>> roomName_textureUrls = new Dictionary<string, HashSet<string>>();
    /// <summary>
    ///  textureUrl <- instantiated FacadeMatrials
    /// </summary>
    private static Dictionary<string, List<FacadeMaterial>> textureUrl_facadeMaterials = new Dictionary<string, List<FacadeMaterial>>();

    /// <summary>
    ///  material texture urls
    /// </summary>
    private static HashSet<string> doorsTextureUrls = new HashSet<string>();

    /// <summary>
    ///  textureUrl <- doors facadematrials
    /// </summary>
    private static Dictionary<string, List<FacadeMaterial>> doors_textureUrl_facadeMaterials = new Dictionary<string, List<FacadeMaterial>>();
    #endregion

    /// <summary>
    /// Applies the texture together with the offset and scale captured from the serialized
    /// property, so tiling is kept; passing null detaches the texture.
    /// </summary>
    public void SetTexture(Texture2D texture)
    {
        material.SetTexture(propName, texture);
        material.SetTextureOffset(propName, texEnvOffset);
        material.SetTextureScale(propName, texEnvScale);
    }


    /// <summary>
    /// Creates the room's set on first use, and merging into a set keeps repeated URLs only once.
    /// </summary>
    public static void AddTextureUrls(string roomName, IEnumerable<string> textureUrls)
    {
        if (!roomName_textureUrls.ContainsKey(roomName))
        {
            roomName_textureUrls[roomName] = new HashSet<string>();
        }
        var hashSet = roomName_textureUrls[roomName];
        foreach (var url in textureUrls)
        {
            hashSet.Add(url);
        }
    }

    public static void AddDoorsTextureUrls(IEnumerable<string> textureUrls)
    {
        foreach (var url in textureUrls)
        {
            doorsTextureUrls.Add(url);
        }
    }

    /// <summary>
    /// Merges a batch, such as the map filled by FurnitureFacadeInfo.ParseFacadeInfo, into the
    /// shared registry; a URL already present under any version suffix gets its list appended.
    /// </summary>
    public static void AddFacadeMaterials(Dictionary<string, List<FacadeMaterial>> partial_textureUrl_facadeMaterials)
    {
        foreach (var kvp in partial_textureUrl_facadeMaterials)
        {
            AddFacadeMaterials(kvp.Key, kvp.Value, textureUrl_facadeMaterials);
        }
    }

    public static void AddDoorsFacadeMaterials(Dictionary<string, List<FacadeMaterial>> partial_textureUrl_facadeMaterials)
    {
        foreach (var kvp in partial_textureUrl_facadeMaterials)
        {
            AddFacadeMaterials(kvp.Key, kvp.Value, doors_textureUrl_facadeMaterials);
        }
    }

    public static void AddFacadeMaterials(string textureUrl, List<FacadeMaterial> facadeMaterials, Dictionary<string, List<FacadeMaterial>> collections)
    {
        List<FacadeMaterial> exist;
        if (TryGetValue(textureUrl, out exist, collections))
        {
            exist.AddRange(facadeMaterials);
        }
        else
        {
            // The caller's list object is stored by reference, so later changes to it show up in
            // the registry.
            collections[textureUrl] = facadeMaterials;
        }
    }

    private static bool TryGetValue(string textureUrl, out List<FacadeMaterial> facadeMaterials, Dictionary<string, List<FacadeMaterial>> collections, bool remove = false)
    {
        // Strips everything from the last "?v" onward and then matches keys equal to the rest or
        // followed by a "?v" suffix, so a URL finds its entry whatever version suffix either side
        // carries. The first match wins.
        var index = textureUrl.LastIndexOf("?v");
        var textureUrlNoVersion = textureUrl;
        if (0 <= index)
        {
            textureUrlNoVersion = textureUrl.Substring(0, index);
        }
        foreach (var key in collections.Keys)
        {
            if (key == textureUrlNoVersion || key.StartsWith(textureUrlNoVersion + "?v"))
            {
                facadeMaterials = collections[key];
                if (remove)
                {
                    // Removing inside the foreach works only because the method returns right
                    // away, before enumeration continues.
                    collections.Remove(key);
                }
                return true;
            }
        }
        facadeMaterials = null;
        return false;
    }


    /// <summary>
    /// Returns the room's URLs followed by all pending door URLs and then empties the door set, so
    /// door URLs go to whichever room asks first. An unknown room yields just the door URLs.
    /// </summary>
    public static List<string> GetTextureUrls(string roomName)
    {
        HashSet<string> hashSet = null;
        if (roomName_textureUrls.ContainsKey(roomName))
        {
            hashSet = roomName_textureUrls[roomName];
        }
        else
        {
            hashSet = new HashSet<string>();
        }
        var result = new List<string>(hashSet.Count + doorsTextureUrls.Count);
        result.AddRange(hashSet);
        result.AddRange(doorsTextureUrls);
        doorsTextureUrls.Clear();
        return result;
    }

    /// <summary>
    /// The door entry is removed as it is read, so a second call for the same URL returns only the
    /// general materials.
    /// </summary>
    public static List<FacadeMaterial> GetFacadeMaterials(string textureUrl)
    {
        var result = new List<FacadeMaterial>();
        List<FacadeMaterial> facadeMaterials = null;
        if (TryGetValue(textureUrl, out facadeMaterials, textureUrl_facadeMaterials))
        {
            result.AddRange(facadeMaterials);
        }

        if (TryGetValue(textureUrl, out facadeMaterials, doors_textureUrl_facadeMaterials, true))
        {
            result.AddRange(facadeMaterials);
        }

        return result;
    }

    /// <summary>
    /// Clear the static info.
    /// </summary>
    public static void ClearAllFacadeMaterials()
    {
        // Only the room and general registries are emptied; the two door collections keep their
        // contents.
        roomName_textureUrls.Clear();
        textureUrl_facadeMaterials.Clear();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Clear the instantiated texture.
    /// </summary>
    public static void ClearTextures()
    {
        // Detaches textures but keeps the registry entries, so GetFacadeMaterials still finds them
        // for a later reload.
        foreach (var facadeMaterials in textureUrl_facadeMaterials.Values)
        {
            foreach (var facade in facadeMaterials)
            {
                facade.SetTexture(null);
            }
        }

        Resources.UnloadUnusedAssets();
    }
}
