/*
 * Loads a scene model from two binary streams read in sequence. importFirst reads a version header
 * and the geometry, then builds the GameObject hierarchy depth-first with colliders, lights and
 * plain colored placeholder materials, filling allMesh by id and linearized in visit order.
 * importSecond must then read the matching second stream: it adds UVs, normals and tangents to the
 * same meshes, builds the real materials, and walks linearized in the same order to queue each
 * renderer under its material until textures load. Texture paths are gathered into the caller's
 * collections, and the static callbacks report imports when recordOn is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class Tools_ModelImporter
{
    public static Dictionary<string, Cubemap> cubemapDict;
    public static Dictionary<string, Texture> lightCookieDict;
    /// <summary>
    /// Receives the reader positioned after the transform tree, together with the version computed
    /// from the header, so it can read trailing data.
    /// </summary>
    public delegate void ExtraImport(BinaryReader reader, int combineVersion);

    /// <summary>
    /// When false, each imported light is created disabled.
    /// </summary>
    public static bool lightsOn = true;
    /// <summary>
    /// Gates all three callbacks below; while false none of them is invoked.
    /// </summary>
    public static bool recordOn = true;

    /// <summary>
    /// Optional listeners called through the On* wrappers; a null listener is skipped.
    /// </summary>
    public static Action<Material, Material, Renderer> onImportMaterial;
    public static Action<MaterialTexProperty> onImportMaterialTexProperty;
    public static Action<string, string> onAddVersion;

    /// <summary>
    /// Reads the first stream in this order: version header, mesh table, transform tree, then a
    /// flag for extra data. Returns the root transform, or null when the stream marks the root as
    /// absent. An exception is logged with the path and rethrown, by which time allMesh and
    /// linearized may already be partly filled.
    /// </summary>
    public static Transform importFirst(string loadingPath, BinaryReader reader, Dictionary<int, Mesh> allMesh, List<GameObject> linearized, int lightCullingMask = 0, ExtraImport extraImport = null)
    {
        Transform trans = null;
        // This check sits outside the try, so an empty stream is not logged by the catch below.
        if (reader.BaseStream.Length == 0)
        {
            throw new Exception("Stream len is 0, file cannot read: " + loadingPath);
        }

        try
        {
            int version = 0;
            // Three consecutive ints are combined; C# evaluates the arguments left to right, so
            // they are read in stream order.
            version = Utils.GetVersion(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            int currentVer = Utils.GetCurrentVersion();
            // A newer file is only logged and reading goes on, so a real format change will
            // usually show up later as an exception.
            if (version > currentVer)
            {
                Debug.LogError(string.Format("[{2}] Version NO MATCH! current : {1}, loader : {0}", currentVer, version, loadingPath));
            }

            int meshAmount = reader.ReadInt32();
            for (int i = 0; i < meshAmount; i++)
            {
                string meshname = reader.ReadString();
                int id = reader.ReadInt32();

                Mesh mesh = new Mesh();

                // Vertices must be assigned before triangles, because Unity rejects triangle
                // indices beyond the current vertex count.
                mesh.vertices = MyIO.importVector3Array(reader);
                mesh.triangles = MyIO.importIntArray(reader);

                bool hasUV1 = reader.ReadBoolean();
                // This stream holds only a flag for UVs. A zeroed array of the vertex count
                // reserves the channel, e.g. 24 vertices give 24 (0,0) entries, and importSecond
                // later overwrites or clears it.
                if (hasUV1)
                {
                    mesh.uv = new Vector2[mesh.vertices.Length];
                }


                // Normals and tangents are computed here so the mesh is usable after this pass;
                // importSecond replaces or clears them.
                mesh.RecalculateNormals();
                Utils.calculateMeshTangents(mesh);
                mesh.RecalculateBounds();

                mesh.name = meshname;
                // The indexer means a repeated id replaces the earlier mesh instead of throwing.
                allMesh[id] = mesh;
            }

            trans = importTrans(loadingPath, reader, allMesh, linearized, lightCullingMask);

            bool hasOtherThing = reader.ReadBoolean();
            // The flag is always consumed, but the extra data is read only when a handler is
            // given; otherwise it stays unread in the stream.
            if (hasOtherThing && extraImport != null)
            {
                extraImport(reader, version);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error processing first file: " + loadingPath + " . Probably the file is old format");
            Debug.LogError(e);
            throw e;
        }

        return trans;
    }

    /// <summary>
    /// Reads one node record and then, recursively, its children, in depth-first pre-order. Each
    /// created object is appended to linearized in that order, and importSecond depends on it.
    /// Returns null without creating anything when the node is absent or flagged as exported but
    /// not rendered.
    /// </summary>
    private static Transform importTrans(string loadingPath, BinaryReader reader, Dictionary<int, Mesh> allMesh, List<GameObject> linearized, int lightCullingMask, Transform parentTrans = null)
    {
        bool hasTransform = reader.ReadBoolean();
        if (!hasTransform)
        {
            return null;
        }

        bool fExportedNotRendered = reader.ReadBoolean();
        if (fExportedNotRendered)
        {
            return null;//这个节点的数据里面已经不包含transform层次数据。不用再遍历这个节点了。
        }

        string name = reader.ReadString();
        string tag = reader.ReadString();

        GameObject go = new GameObject(name);
        go.tag = tag;
        // Added before the children are read, so each parent precedes its descendants; when the
        // caller passes an empty list, linearized[0] is the root.
        linearized.Add(go);

        Transform trans = go.transform;

        // Parenting is done before the local values are set, so they are taken relative to the
        // parent.
        if (parentTrans != null)
        {
            trans.parent = parentTrans;
        }

        trans.localPosition = MyIO.importVector3(reader);
        trans.localRotation = MyIO.importQuat(reader);
        trans.localScale = MyIO.importVector3(reader);

        bool hasMeshCollider = reader.ReadBoolean();
        if (hasMeshCollider == true)
        {
            // The id must have been defined in the mesh table; otherwise the dictionary throws and
            // the catch in importFirst aborts the whole import.
            int id = reader.ReadInt32();
            Mesh m = allMesh[id];
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = m;

            MeshCollider mc = go.AddComponent<MeshCollider>();
            mc.sharedMesh = m;
            mc.convex = reader.ReadBoolean();

            PrefabMarker pm = go.AddComponent<PrefabMarker>();
            // Every collider node points back to linearized[0], the first object in the list.
            pm.prefabGameObject = linearized[0];
        }

        bool hasMesh = reader.ReadBoolean();
        if (hasMesh == true)
        {
            // The three renderer flags are read in this fixed order before the mesh id.
            bool meshRenderer_Enabled = reader.ReadBoolean();
            bool meshRenderer_receiveShadows = reader.ReadBoolean();
            bool meshRenderer_castShadows = reader.ReadBoolean();

            int mesh_id = reader.ReadInt32();
            Mesh m = allMesh[mesh_id];
            // A node that also has a collider already got a MeshFilter above, so that filter is
            // reused.
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf == null)
            {
                mf = go.AddComponent<MeshFilter>();
            }

            mf.sharedMesh = m;

            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
            meshRenderer.enabled = meshRenderer_Enabled;
            meshRenderer.receiveShadows = meshRenderer_receiveShadows;
            meshRenderer.castShadows = meshRenderer_castShadows;

            Color color = MyIO.importColor(reader);
            Material material;
            // Any alpha below 1, e.g. 0.5, selects the transparent base material, and 1 selects
            // the opaque one. Each node gets its own instantiated copy, so setting its color
            // leaves the loaded resource untouched.
            if (color.a < 1)
                material = UnityEngine.Object.Instantiate(Resources.Load("Dull_Material_with_alpha")) as Material;
            else
                material = UnityEngine.Object.Instantiate(Resources.Load("Dull_Material")) as Material;

            material.color = color;
            // This placeholder is what importSecond later passes on as the renderer's
            // sharedMaterial.
            meshRenderer.material = material;
        }

        bool hasLight = reader.ReadBoolean();
        if (hasLight == true)
        {
            Light light = go.AddComponent<Light>();
            MyIO.importSingleLight(light, reader);
            // A mask of 0 keeps whatever importSingleLight set.
            if (lightCullingMask != 0)
            {
                light.cullingMask = lightCullingMask;
            }
            if (!lightsOn)
            {
                light.enabled = false;
            }
        }

        // Children are read right after their parent's own fields, matching the pre-order layout
        // of the stream.
        int childCount = reader.ReadInt32();
        for (int i = 0; i < childCount; i++)
        {
            importTrans(loadingPath, reader, allMesh, linearized, lightCullingMask, trans);
        }

        return trans;
    }



    /// <summary>
    /// Reads the second stream, which must pair with the first stream already loaded into allMesh
    /// and linearized. Its order is: version header, per-mesh extra channels, material table, then
    /// one record for each entry of linearized. Renderers are not given their textured materials
    /// here; each is collected in useAfterTextureLoaded under its material, subject to priority,
    /// for the caller to apply once textures load.
    /// </summary>
    public static void importSecond(string srcFileName, BinaryReader reader, Dictionary<int, Mesh> allMesh, List<GameObject> linearized, string textureBasePath, HashSet<string> pendingToLoadTexture, Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty, HashSet<Material> materialWithErrorShader, Dictionary<Material, List<Renderer>> useAfterTextureLoaded, int priority = 0)
    {
        try
        {
            int version = Utils.GetVersion(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            int currentVer = Utils.GetCurrentVersion();
            if (version > currentVer)
            {
                Debug.LogError(string.Format("[{2}] Version NO MATCH! current : {1}, loader : {0}", currentVer, version, srcFileName));
            }

            int meshCount = reader.ReadInt32();
            for (int i = 0; i < meshCount; i++)
            {
                int id = reader.ReadInt32();
                // An unknown id is logged, but its channels are still read and discarded so the
                // stream stays aligned for the next record.
                if (allMesh.ContainsKey(id))
                {
                    Mesh mesh = allMesh[id];
                    bool hasUV = reader.ReadBoolean();
                    if (hasUV == true)
                    {
                        mesh.uv = MyIO.importVector2Array(reader);
                    }
                    else
                    {
                        // Clearing a channel the file lacks removes the placeholder UVs, or the
                        // computed normals and tangents, left by the first pass.
                        mesh.uv = null;
                    }

                    bool hasUV2 = reader.ReadBoolean();
                    if (hasUV2 == true)
                    {
                        mesh.uv2 = MyIO.importVector2Array(reader);
                    }
                    else
                    {
                        mesh.uv2 = null;
                    }

                    bool hasnorm = reader.ReadBoolean();
                    if (hasnorm == true)
                    {
                        mesh.normals = MyIO.importVector3Array(reader);
                    }
                    else
                    {
                        mesh.normals = null;
                    }

                    bool hastangent = reader.ReadBoolean();
                    if (hastangent == true)
                    {
                        mesh.tangents = MyIO.importVector4Array(reader);
                    }
                    else
                    {
                        mesh.tangents = null;
                    }
                }
                else
                {
                    Debug.LogError(string.Format("{0} 's Mesh [{1}] not found.", srcFileName, id));
                    bool hasUV = reader.ReadBoolean();
                    if (hasUV == true)
                    {
                        MyIO.importVector2Array(reader);
                    }

                    bool hasUV2 = reader.ReadBoolean();
                    if (hasUV2 == true)
                    {
                        MyIO.importVector2Array(reader);
                    }

                    bool hasnorm = reader.ReadBoolean();
                    if (hasnorm == true)
                    {
                        MyIO.importVector3Array(reader);
                    }

                    bool hastangent = reader.ReadBoolean();
                    if (hastangent == true)
                    {
                        MyIO.importVector4Array(reader);
                    }
                }
            }

            Dictionary<int, Material> allMaterial = new Dictionary<int, Material>();

            int materialCount = reader.ReadInt32();
            for (int i = 0; i < materialCount; i++)
            {
                string name = reader.ReadString();
                int id = reader.ReadInt32();
                string shaderName = reader.ReadString();

                //是否是没有设计考虑的shader，只应该是保证模型可以读取不崩溃
                bool isUseErrorShader = false;
                // ShaderManager.GetShader can hand back a shader other than the one requested, and
                // a differing name is the only sign of that; such materials are collected in
                // materialWithErrorShader.
                Shader shader = ShaderManager.GetShader(shaderName);
                isUseErrorShader = shaderName != shader.name;
                Material mat = new Material(shader);
                mat.name = name;

                if (isUseErrorShader)
                {
                    materialWithErrorShader.Add(mat);
                    Debug.LogError("Missing shader: " + shaderName + ", for file: " + srcFileName + ", Mat ID: " + mat.GetInstanceID());
                }

                // The five property groups are read in this fixed order to match the stream
                // layout. Only the texture group receives the collections, since it alone records
                // paths to load.
                importProperty(reader, mat, ExportPropType.Texture, textureBasePath, pendingToLoadTexture, allMaterialTexProperty);
                importProperty(reader, mat, ExportPropType.Color, null, null, null);
                importProperty(reader, mat, ExportPropType.Float, null, null, null);
                importProperty(reader, mat, ExportPropType.Range, null, null, null);
                importProperty(reader, mat, ExportPropType.Vector, null, null, null);

                allMaterial[id] = mat;

                // The adjustment runs after all properties are set, and it receives the name of
                // the substitute shader.
                if (shaderName != shader.name)
                {
                    ShaderManager.AdjustSpecialShader(mat, shader.name);
                }
            }

            // One record is read per linearized object, in the depth-first order importFirst
            // produced. A name mismatch is only logged and reading continues.
            int count = linearized.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject go = linearized[i];
                 string objpath = reader.ReadString();
                if (objpath != go.name)
                {
                    Debug.LogError(objpath + " not match: " + go.name);
                }
                bool hasMaterial = reader.ReadBoolean();
                if (hasMaterial == true)
                {
                    int materialid = reader.ReadInt32();
                    // The renderer comes from the first pass's mesh branch; its sharedMaterial is
                    // the plain placeholder created there, reported together with the textured
                    // material.
                    MeshRenderer mr = go.GetComponent<MeshRenderer>();
                    Material textureMat = allMaterial[materialid];
                    OnImportMaterial(mr.sharedMaterial, textureMat, mr);
                    // Renderers are grouped per material, so several objects sharing one material
                    // id end up in a single list.
                    if (!useAfterTextureLoaded.ContainsKey(textureMat))
                    {
                        useAfterTextureLoaded[textureMat] = new List<Renderer>();
                    }
                    List<Renderer> rendererList = useAfterTextureLoaded[textureMat];
                    // The renderer is queued to receive textureMat once its textures load, subject to
                    // the priority rule.
                    AddRendererByPriority(rendererList, mr, priority);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error processing second file: " + srcFileName + " . Probably the file is old format");
            Debug.LogError(e);
            throw e;
        }
    }

    /// <summary>
    /// The first call for a GameObject stores the priority in a PiorityRecord and adds the
    /// renderer. Later calls add it only when the new priority is not below the stored one, e.g.
    /// with 2 stored, priority 1 is skipped while 2 or 3 are added. The stored value is never
    /// raised, so the first priority stays the threshold.
    /// </summary>
    public static void AddRendererByPriority(List<Renderer> rdrList, Renderer rdr, int priority)
    {
        GameObject go = rdr.gameObject;
        PiorityRecord record = go.GetComponent<PiorityRecord>();

        bool fAddCore = true;
        if (record != null)
        {
            if (priority < record.piority)
            {
                fAddCore = false;
            }
        }
        else//no exist record
        {
            record = go.AddComponent<PiorityRecord>();
            record.piority = priority;
        }

        if (fAddCore)
        {
            rdrList.Add(rdr);
        }
    }

    /// <summary>
    /// Selects how importProperty reads each value; in the code shown, the numeric values are not
    /// read from the stream.
    /// </summary>
    public enum ExportPropType
    {
        Texture = 0,
        Color = 1,
        Float = 2,
        Range = 3,
        Vector = 4,
    }

    /// <summary>
    /// Reads a count, then that many name/value entries of one property kind, and applies each one
    /// to mat. For textures, every slot's name and path go into one MaterialTexProperty sized to
    /// the count. That object is registered under each path it uses and reported once at the end;
    /// offset and scale are applied now, while the texture itself loads later. A count of 0 returns
    /// at once, so nothing is created or reported.
    /// </summary>
    public static void importProperty(BinaryReader reader, Material mat, ExportPropType type, string textureBasePath, HashSet<string> pendingToLoadTexture, Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty)
    {
        int amount = reader.ReadInt32();
        if (amount == 0)
            return;
        MaterialTexProperty matTexProp = null;
        if (type == ExportPropType.Texture)
        {
            matTexProp = new MaterialTexProperty(amount);
        }
        for (int i = 0; i < amount; i++)
        {
            string propName = reader.ReadString();
            if (type == ExportPropType.Texture)
            {
                string texName = reader.ReadString();
                string texPath = GetPathFromTextureName(texName, textureBasePath);
                Vector2 offset = MyIO.importVector2(reader);
                Vector2 scale = MyIO.importVector2(reader);

                if (!pendingToLoadTexture.Contains(texPath))
                {
                    pendingToLoadTexture.Add(texPath);
                }
                if (!allMaterialTexProperty.ContainsKey(texPath))
                {
                    allMaterialTexProperty[texPath] = new List<MaterialTexProperty>();
                }
                List<MaterialTexProperty> matTexPropList = allMaterialTexProperty[texPath];
                // Stops the same MaterialTexProperty from being listed twice when two of its slots
                // resolve to the same path; mat is set on its first registration, which happens in
                // the first iteration.
                if (!matTexPropList.Contains(matTexProp))
                {
                    matTexPropList.Add(matTexProp);
                    matTexProp.mat = mat;
                }

                // Slot i matches the order of the entries in the stream.
                matTexProp.propName[i] = propName;
                matTexProp.texPath[i] = texPath;

                mat.SetTextureOffset(propName, offset);
                mat.SetTextureScale(propName, scale);
            }
            else if (type == ExportPropType.Color)
            {
                Color color = MyIO.importColor(reader);
                mat.SetColor(propName, color);
            }
            else if (type == ExportPropType.Float || type == ExportPropType.Range)
            {
                // Float and Range values are both stored as a single float.
                float number = reader.ReadSingle();
                mat.SetFloat(propName, number);
            }
            else if (type == ExportPropType.Vector)
            {
                Vector4 vec4 = MyIO.importVector4(reader);
                mat.SetVector(propName, vec4);
            }
        }

        if (matTexProp != null)
        {
            OnImportMaterialTexProperty(matTexProp);
        }
    }

    public static void OnImportMaterial(Material dullMat, Material textureMat, Renderer rdr)
    {
        if (recordOn && onImportMaterial != null)
        {
            onImportMaterial(dullMat, textureMat, rdr);
        }
    }
    public static void OnImportMaterialTexProperty(MaterialTexProperty matTexProp)
    {
        if (recordOn && onImportMaterialTexProperty != null && null != matTexProp.mat)
        {
            onImportMaterialTexProperty(matTexProp);
        }
    }

    private static void OnAddVersion(string texture, string newlyAddTexture)
    {
        if (recordOn && onAddVersion != null)
        {
            onAddVersion(texture, newlyAddTexture);
        }
    }

    /// <summary>
    /// Turns a texture name into the path used as the load key. Cubemap names pass through
    /// unchanged. Otherwise the converted file name is prefixed with textureBasePath and gets the
    /// PNG extension when SceneMeshLoaderBase.isPNGExt is set; if not, InteConstants.PLATFORM is
    /// inserted before the name and the unity3d extension is appended.
    /// </summary>
    public static string GetPathFromTextureName(string texName, string textureBasePath)
    {
        string texPath;
        if (texName == string.Empty)
        {
            texPath = string.Empty;
        }
        else
        {
            bool isCubemapTex = InteConstants.IsCubemapTexture(texName);
            if (isCubemapTex)
            {
                texPath = texName;
            }
            else if (SceneMeshLoaderBase.isPNGExt)
            {
                texPath = string.Format("{0}{1}{2}", textureBasePath, TextureInfo.textureRelPathToFileName(texName), InteConstants.PNG_EXTENSION);
            }
            else
            {
                texPath = string.Format("{0}{1}{2}{3}", textureBasePath, InteConstants.PLATFORM, TextureInfo.textureRelPathToFileName(texName), InteConstants.UNITY3D_EXTENSION);
            }
        }

        return texPath;
    }

    /// <summary>
    /// Queues each texture in pendingToLoadTexture. A name containing STAR_FLAG is added unchanged,
    /// and the set ignores duplicates. Any other name gets version appended, but is skipped when a
    /// pending entry already contains the name followed by "?v"; e.g. with "t?v2" pending, "t" is
    /// not queued again. Only these newly versioned entries are reported through onAddVersion.
    /// </summary>
    public static void AddVersionsToTexturePath(IEnumerable<string> newlyAddTextures, string version, HashSet<string> pendingToLoadTexture)
    {
        foreach (string texture in newlyAddTextures)
        {
            string newlyAddTexture = texture;
            if (!texture.Contains(InteConstants.STAR_FLAG))
            {
                newlyAddTexture += version;

                bool fAdd = true;
                foreach (var item in pendingToLoadTexture)
                {
                    if (item.Contains(texture + "?v"))
                    {
                        fAdd = false;
                        break;
                    }
                }

                if (fAdd)
                {
                    pendingToLoadTexture.Add(newlyAddTexture);
                    OnAddVersion(texture, newlyAddTexture);
                }
            }
            else
            {
                if (!pendingToLoadTexture.Contains(newlyAddTexture))
                {
                    pendingToLoadTexture.Add(newlyAddTexture);
                }
            }
        }
    }
}
