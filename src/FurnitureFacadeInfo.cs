/*
 * Rebuilds a furniture piece's materials at runtime from serialized facade data. ParseFacadeInfo
 * gathers the leaf transforms under the sliced-mesh child and matches each renderer name to a
 * leaf. It then reuses an earlier slot's material or builds a new one; non-cubemap textures go
 * into the caller's URL-to-FacadeMaterial map for later loading, while cubemaps are set at once
 * from a preloaded dictionary. GetTexturePaths lists those same non-cubemap paths.
 */
using System.Collections.Generic;
using UnityEngine;

public class FurnitureFacadeInfo : MonoBehaviour
{
    public FacadeData[] facadeDatas;
    /// <summary>
    /// Per renderer slot, the index of an earlier slot whose material it reuses, or a negative
    /// value to build its own from facadeDatas at the same index.
    /// </summary>
    public int[] shareIndexes;
    public string[] rendererNames;
    public Material[] facadeMaterials;
    public Dictionary<string, FacadeProperty> textureProperties;

    public void ParseFacadeInfo(string textureBasePath, string brand,
        Dictionary<string, List<FacadeMaterial>> textureUrlToLoad_facadeMaterial, string version, bool useDefaultTextureExtension = true)
    {
        // facadeDatas, shareIndexes and rendererNames are read at the same index, so each must be
        // at least as long as rendererNames.
        int numFacadeMaterials = rendererNames.Length;
        facadeMaterials = new Material[numFacadeMaterials];
        var slicedTrans = transform.Find(InteConstants.FURNITURE_MESH_SLICE_MODEL);
        List<Transform> slicedMeshLeafChildren = GetAllLeafChildren(slicedTrans);
        for (int i = 0; i < numFacadeMaterials; ++i)
        {
            // A name matching no leaf logs an error and leaves that slot null.
            var leafTransform = FindLeafChild(slicedMeshLeafChildren, rendererNames[i]);
            if (leafTransform)
            {
                var go = leafTransform.gameObject;
                int shareIndex = shareIndexes[i];
                Material mat = null;
                // The shared slot must already be filled, so shareIndex has to be lower than i;
                // with shareIndexes {-1, 0}, slot 1 reuses the material built for slot 0.
                if (0 <= shareIndex)
                {
                    // share with others, just refer facadeMaterials[shareIndex]
                    mat = facadeMaterials[shareIndex];
                }
                else
                {
                    mat = CreateFacadeMaterial(go, facadeDatas[i], textureBasePath, brand, textureUrlToLoad_facadeMaterial, version, useDefaultTextureExtension);
                }
                var renderer = go.GetComponent<MeshRenderer>();
                // A leaf without a MeshRenderer gets one so the material has a place to go.
                if (!renderer)
                {
                    renderer = leafTransform.gameObject.AddComponent<MeshRenderer>();
                }
                renderer.sharedMaterial = mat;
                facadeMaterials[i] = mat;

            }
        }
    }

    /// <summary>
    /// Copies array references, not contents, so both components share the same arrays;
    /// textureProperties is not copied.
    /// </summary>
    public void CopyInfoFromFacadeInfo(FurnitureFacadeInfo facadeInfo)
    {
        this.facadeDatas = facadeInfo.facadeDatas;
        this.shareIndexes = facadeInfo.shareIndexes;
        this.facadeMaterials = facadeInfo.facadeMaterials;
        this.rendererNames = facadeInfo.rendererNames;
    }

    /// <summary>
    /// Adds each non-empty, non-cubemap texture path once, checking the caller's list for repeats.
    /// After ParseFacadeInfo these paths hold load URLs, because SetTexturePath overwrites
    /// texturePath in place.
    /// </summary>
    public void GetTexturePaths(List<string> texturePaths)
    {
        foreach (var fData in facadeDatas)
        {
            var facadeProperties = fData.facadeProperties;
            foreach (var prop in facadeProperties)
            {
                if (prop.type == ShaderPropertyType.TexEnv)
                {
                    var path = prop.texturePath;
                    if (!string.IsNullOrEmpty(path) && !InteConstants.IsCubemapTexture(path) && !texturePaths.Contains(path))
                    {
                        texturePaths.Add(path);
                    }
                }
            }
        }
    }

    public void TrySetTexture(string path, Texture2D texture)
    {
        foreach (var fData in facadeDatas)
        {
            var facadeProperties = fData.facadeProperties;
            foreach (var prop in facadeProperties)
            {
                if (prop.type == ShaderPropertyType.TexEnv)
                {
                    var texPath = prop.texturePath;
                    if (!string.IsNullOrEmpty(texPath) && !InteConstants.IsCubemapTexture(texPath) && path.Equals(texPath))
                    {
                        for (int i = 0, N = rendererNames.Length; i < N; ++i)
                        {
                            var rendererPath = rendererNames[i];
                        }
                    }
                }

            }


        }
    }

    /// <summary>
    /// Depth-first in child order: a transform with no children is a leaf and one with children is
    /// descended into; the passed transform itself is never returned.
    /// </summary>
    List<Transform> GetAllLeafChildren(Transform meshTransform)
    {
        List<Transform> result = new List<Transform>();
        for (int i = 0, N = meshTransform.childCount; i < N; ++i)
        {
            var child = meshTransform.GetChild(i);
            if (child.childCount == 0)
            {
                result.Add(child);
            }
            else
            {
                result.AddRange(GetAllLeafChildren(child));
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the first exact name match, so duplicate leaf names resolve to the earliest in
    /// depth-first order.
    /// </summary>
    Transform FindLeafChild(List<Transform> leafChildren, string name)
    {
        foreach (var child in leafChildren)
        {
            if (child.name.Equals(name))
            {
                return child;
            }
        }
        Debug.LogError("Miss : " + name);
        return null;
    }

    public Material CreateFacadeMaterial(GameObject go, FacadeData facadeData, string textureBasePath, string brand, Dictionary<string, List<FacadeMaterial>> textureUrlToLoad_facadeMaterial, string version, bool useDefaultTextureExtension)
    {
        var shader = ShaderManager.GetShader(facadeData.shaderName);
        var mat = new Material(shader);
        mat.name = facadeData.materialNames;

        var materialProps = facadeData.facadeProperties;
        for (int i = 0, N = materialProps.Length; i < N; ++i)
        {
            var prop = materialProps[i];
            // Range is set the same way as Float, and property types not listed here are ignored.
            switch (prop.type)
            {
                case ShaderPropertyType.Color:
                    mat.SetColor(prop.propName, prop.color);
                    break;
                case ShaderPropertyType.Vector:
                    mat.SetVector(prop.propName, prop.vector);
                    break;
                case ShaderPropertyType.Float:
                    mat.SetFloat(prop.propName, prop.value);
                    break;
                case ShaderPropertyType.Range:
                    mat.SetFloat(prop.propName, prop.value);
                    break;
                case ShaderPropertyType.TexEnv:
                    Cubemap cubemap;
                    if (SetTexturePath(prop, textureBasePath, brand, useDefaultTextureExtension, out cubemap))
                    {
                        // The version string is appended to form the key; FacadeMaterial's lookups
                        // strip a trailing "?v…" part, so keys with different versions still
                        // match.
                        var url = prop.texturePath + version;

                        List<FacadeMaterial> exist = null;
                        // Properties that need the same URL share one list, so a single load can
                        // fill them all.
                        if (!textureUrlToLoad_facadeMaterial.TryGetValue(url, out exist))
                        {
                            exist = new List<FacadeMaterial>();
                            textureUrlToLoad_facadeMaterial.Add(url, exist);
                        }
                        var facadeMat = new FacadeMaterial();
                        facadeMat.material = mat;
                        facadeMat.propName = prop.propName;
                        facadeMat.texEnvOffset = prop.texEnvOffset;
                        facadeMat.texEnvScale = prop.texEnvScale;
                        exist.Add(facadeMat);
                    }
                    else
                    {
                        // The CubeMapNode tag lets GrabCubeMapNodes find this object later.
                        if (cubemap)
                        {
                            string propName = prop.propName;
                            mat.SetTexture(propName, cubemap);
                            mat.SetTextureOffset(propName, prop.texEnvOffset);
                            mat.SetTextureScale(propName, prop.texEnvScale);
                            go.AddComponent<CubeMapNode>();
                        }
                    }
                    break;
            }
        }
        return mat;
    }

    /// <summary>
    /// Set Texture Path for async loading, if the texture is a cubemap, load it directly (it's not allowed to async load cubemap)
    /// </summary>
    bool SetTexturePath(FacadeProperty facadeProperty, string textureBasePath, string brand, bool useDefaultTextureExtension, out Cubemap cubemap)
    {
        // Returns true only for a non-empty, non-cubemap path. A cubemap path returns false with
        // the entry from Tools_ModelImporter.cubemapDict, or with null and a logged error if it is
        // missing.
        cubemap = null;
        var path = facadeProperty.texturePath;
        if (!string.IsNullOrEmpty(path))
        {
            if (!InteConstants.IsCubemapTexture(path))
            {
                string extension = InteConstants.UNITY3D_EXTENSION;
                if (!useDefaultTextureExtension)
                {
                    extension = InteConstants.PNG_EXTENSION;
                }
                // Overwrites the shared property, so a second ParseFacadeInfo on the same data
                // would pass this URL back through GenTextureLoadPath.
                facadeProperty.texturePath = GenTextureLoadPath(textureBasePath, path, brand, extension);
                return true;
            }
            else
            {
                if (Tools_ModelImporter.cubemapDict.ContainsKey(path))
                {
                    cubemap = Tools_ModelImporter.cubemapDict[path];
                }
                else
                {
                    Debug.LogError("Miss " + path);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Example: brand "B" and name "wood_png" have no dot, so the name becomes "wood.png", then
    /// "Assets_Model_Furnitures_B_Textures_wood.png". That result is turned into a file name,
    /// joined to basePath with the extension, and passed to Tools_Path.getURL.
    /// </summary>
    string GenTextureLoadPath(string basePath, string textureName, string brand, string extension)
    {
        var transformed = textureName;
        var index = transformed.IndexOf(".");
        if (index < 0)
        {
            // 对于aa_bb_cc 这样的来说, cc为后缀
            var lastUnderLineIndex = transformed.LastIndexOf("_");
            // An underscore at position 0 is not treated as a separator.
            if (0 < lastUnderLineIndex)
            {
                var namePart = transformed.Substring(0, lastUnderLineIndex);
                var extensionPart = transformed.Substring(lastUnderLineIndex + 1, transformed.Length - lastUnderLineIndex - 1);
                transformed = string.Format("{0}.{1}", namePart, extensionPart);
            }
        }

        if (!transformed.StartsWith("Assets"))
        {
            transformed = string.Format("Assets_Model_Furnitures_{0}_Textures_{1}", brand, transformed);
        }
        string texturePath = string.Format(@"{0}/{1}{2}", basePath, TextureInfo.textureRelPathToFileName(transformed), extension);
        return Tools_Path.getURL(texturePath);
    }
}
