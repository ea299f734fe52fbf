/*
 * Swaps room renderers between placeholder ("dull") materials and textured materials, and runs the
 * staged texture loading for the rooms on show. Between BeginCollect and EndCollect,
 * model-importer events fill maps that link dull materials to texture materials, texture materials
 * to their texture properties, and plain texture paths to versioned ones. UpdateRoomsTexture stops
 * running work, puts the recorded dull materials back, then runs UpdateTexture. UpdateTexture
 * loads the lightmap, wall textures, furniture and room textures, and optionally refreshes
 * cubemaps, reporting progress through onTextureLoading. Wall edits are kept as a texture path or
 * color per renderer and applied during loading. CleanUp releases everything and destroys the
 * manager's object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Brateza.Web;

/// <summary>
/// Room texture manager.
/// </summary>
public class RoomTextureManager : MonoBehaviour
{
    /// <summary>
    /// Must match the number of StartNextLoading calls in UpdateTexture, since GetLoadPercent
    /// asserts loadingStep never exceeds this value.
    /// </summary>
    private const int LoadingStepMax = 5;   // LoadLightMap, WallTextures, FurnitureTextures, RoomTextures, UpdateAllCubemap
    /// <summary>
    /// Passed to SceneMeshLoader.LoadTexture in the room-texture step; this class only creates it
    /// and drops it in ReleaseAllAsset.
    /// </summary>
    private HashSet<Material> materialWithErrorShader = new HashSet<Material>();
    /// <summary>
    /// Maps a texture path to every MaterialTexProperty waiting on it, with no duplicates in a
    /// list. One download can therefore fill several materials.
    /// </summary>
    private Dictionary<string, List<MaterialTexProperty>> texture2MatTexPro = new Dictionary<string, List<MaterialTexProperty>>();
    /// <summary>
    /// Maps an unversioned texture path to its versioned path. The first mapping for a path is
    /// kept, and UpdateTexture uses it to rewrite paths before loading.
    /// </summary>
    private Dictionary<string, string> versionPathDict = new Dictionary<string, string>();
    /// <summary>
    /// Holds every imported texture property, so that all of them can be reset before a reload and
    /// on release.
    /// </summary>
    private HashSet<MaterialTexProperty> matTexProSet = new HashSet<MaterialTexProperty>();
    /// <summary>
    /// Maps a texture material to its property, and the last import for a material wins. EndCollect
    /// treats a texture material without an entry here as having nothing to load.
    /// </summary>
    private Dictionary<Material, MaterialTexProperty> mat2MatTexProDict = new Dictionary<Material, MaterialTexProperty>();
    /// <summary>
    /// Walls map their own material to itself (OnImportWall). EndCollect also turns entries with
    /// nothing to load into self-maps, so step 3 of UpdateTexture still recognises these materials.
    /// </summary>
    private Dictionary<Material, Material> dull2TextureMat = new Dictionary<Material, Material>();   // LoadedMat => TextureMat
    /// <summary>
    /// Holds the material that ReleaseAllTexture writes back to each renderer. UpdateTexture clears
    /// it, so restoring has to happen before a reload starts.
    /// </summary>
    private Dictionary<Renderer, Material> renderer2DullMatForReset = new Dictionary<Renderer, Material>();
    /// <summary>
    /// Its keys decide which texture materials get their textures loaded in step 4 of
    /// UpdateTexture. Its lists are the renderers that receive each material once loaded.
    /// </summary>
    private Dictionary<Material, List<Renderer>> useAfterTextureLoaded = new Dictionary<Material, List<Renderer>>();
    /// <summary>
    /// Holds each wall's texture path and 28 its color material; RecordWallTexture and
    /// RecordWallColor leave at most one of the two non-null for a renderer.
    /// </summary>
    private Dictionary<Renderer, string> wall2TextureDict = new Dictionary<Renderer, string>();
    private Dictionary<Renderer, Material> wall2ColorDict = new Dictionary<Renderer, Material>();
    /// <summary>
    /// Walls in this set skip the generic texture queue in UpdateTexture and are handled through
    /// the wall records instead.
    /// </summary>
    private HashSet<Renderer> wallChangedSet = new HashSet<Renderer>();
    /// <summary>
    /// Snapshot of the shown rooms' renderers from the last UpdateTexture. It stays null before the
    /// first run, so UpdateWallTextures then touches no wall.
    /// </summary>
    private Renderer[] curShowRenderers;
    private HashSet<Transform> hasCatchedCubeMapRooms = new HashSet<Transform>();
    public Action onTextureReleased;    // RoomTextureManager call releaseAsset
    /// <summary>
    /// Awake adds a handler that stops progress polling. Assigning with = instead of += would drop
    /// that handler.
    /// </summary>
    public Action onTextureLoadEnd;     // RoomTextureManager call updateTexture
    /// <summary>
    /// Awake adds a handler that starts UpdateLoadingPecent. Assigning with = instead of += would
    /// stop progress reports from being polled.
    /// </summary>
    public Action onTextureLoadBegin;   // RoomTextureManager call updateTexture
    public Action onLoadLightmapEnd;     // RoomTextureManager call updateTexture
    public Action<float, LoadingOptions> onTextureLoading; // RoomTextureManager call updateTexture !
    private RoomInfoHelper roomInfoHelper = new RoomInfoHelper();
    private static RoomTextureManager _instance;
    private DownloadManager downloadManager;
    /// <summary>
    /// Fraction of cubemaps already updated, from 0 up to (count-1)/count. For example, with 4
    /// cubemaps the highest value it reaches is 0.75.
    /// </summary>
    private float cubemapPercentage ;
    /// <summary>
    /// Read once by GetLoadPercent, which then clears it.
    /// </summary>
    private bool cubemapLoadStarted;
    /// <summary>
    /// Advanced only by StartNextLoading.
    /// </summary>
    private int loadingStep; // 0, 1, 2, 3, 4, 5
    /// <summary>
    /// Passed with lightmapPath to SceneMeshLoaderBase.GetLightmapLoader when lightmap download
    /// URLs are built.
    /// </summary>
    public string lightmapVersion;
    public string lightmapPath;
    public ApartmentInfo apartmentInfo;
    public ApartmentTools.RoomManager roomMgr;

    /// <summary>
    /// Created lazily through Singleton on first access and cached in _instance afterwards.
    /// </summary>
    public static RoomTextureManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = Singleton<RoomTextureManager>.Instance;
            return _instance;
        }
    }

    /// <summary>
    /// Decides whether wall and copy changes touch renderer materials at once or are only recorded.
    /// </summary>
    private bool IsTimeUseGoodMat
    {
        get
        {
            return roomInfoHelper.IsTimeUseGoodMat;
        }
    }

    /// <summary>
    /// Records wall renderers whose material or color was set at import. Each renderer's current
    /// material is mapped to itself in dull2TextureMat so UpdateTexture treats it as known and
    /// records it for reset. Color entries run after material entries, so a renderer listed in both
    /// ends up with the color record.
    /// </summary>
    public void OnImportWall(Dictionary<Color, List<Renderer>> useForColorChange, Dictionary<string, List<Renderer>> useForMaterialChange)
    {
        foreach (KeyValuePair<string, List<Renderer>> en in useForMaterialChange)
        {
            string relPath = en.Key;
            // Entries with no texture path are skipped without recording anything.
            if (string.IsNullOrEmpty(relPath))
                continue;
            List<Renderer> rdrList = en.Value;
            foreach (Renderer r in rdrList)
            {
                if (null != r)
                {
                    dull2TextureMat[r.sharedMaterial] = r.sharedMaterial;
                    RecordWallTexture(r, relPath);
                }
            }
        }
        foreach (KeyValuePair<Color, List<Renderer>> en in useForColorChange)
        {
            Material colorMat = Utils.GetDullMaterialWithColor(en.Key);
            List<Renderer> rdrList = en.Value;
            foreach (Renderer r in rdrList)
            {
                if (null != r)
                {
                    dull2TextureMat[r.sharedMaterial] = r.sharedMaterial;
                    RecordWallColor(r, colorMat);
                }
            }
        }
    }

    /// <summary>
    /// Null entries are skipped, so renderers destroyed since they were listed are ignored.
    /// </summary>
    private void replaceMaterial(Material mat, List<Renderer> rdrList)
    {
        foreach (Renderer r in rdrList)
        {
            if (r == null)
                continue;
            r.sharedMaterial = mat;
        }
    }

    private void RecordWallTexture(Renderer r, string relPath)
    {
        wall2TextureDict[r] = relPath;
        // The color is cleared so that a later texture change replaces an earlier color change,
        // and the other way round.
        wall2ColorDict[r] = null;   // override wall color, if exist
        wallChangedSet.Add(r);
    }

    private void RecordWallColor(Renderer r, Material colorMat)
    {
        wall2TextureDict[r] = null; // override wall texture, if exist
        wall2ColorDict[r] = colorMat;
        wallChangedSet.Add(r);
    }

    /// <summary>
    /// The keys are kept with null values rather than removed. Removing the renderer from
    /// wallChangedSet is what marks it as unedited for UpdateTexture and WrapWallMatChange.
    /// </summary>
    private void ClearWallRecord(Renderer r)
    {
        wall2TextureDict[r] = null;
        wall2ColorDict[r] = null;
        wallChangedSet.Remove(r);
    }

    /// <summary>
    /// Works in three phases separated by a frame each. It collects shown walls that have a texture
    /// path, applies any material already cached in MaterialChangeNode, then downloads bundles for
    /// the remaining paths and caches and applies their materials.
    /// </summary>
    private IEnumerator UpdateWallTextures()
    {
        Dictionary<string, List<Renderer>> useAfterWallTextureLoaded = new Dictionary<string, List<Renderer>>();
        foreach (var en in wall2TextureDict)
        {
            Renderer aRenderer = en.Key;
            // Array.IndexOf is a linear search, so this pass costs walls times shown renderers.
            bool isShow = null != curShowRenderers && -1 != Array.IndexOf(curShowRenderers, aRenderer);
            if (!isShow)
                continue;
            string path = en.Value; // relPath
            if (!string.IsNullOrEmpty(path))
            {
                if (!useAfterWallTextureLoaded.ContainsKey(path))
                {
                    useAfterWallTextureLoaded[path] = new List<Renderer>();
                }
                useAfterWallTextureLoaded[path].Add(aRenderer);
                // Keeps the material in place before the swap so that ReleaseAllTexture can put it
                // back.
                renderer2DullMatForReset[aRenderer] = aRenderer.sharedMaterial;
            }
        }
        yield return null;
        // The keys are copied to an array because removing entries while enumerating the key
        // collection would throw.
        Dictionary<string, List<Renderer>>.KeyCollection pathKeys = useAfterWallTextureLoaded.Keys;
        string[] relPaths = new string[pathKeys.Count];
        pathKeys.CopyTo(relPaths, 0);
        for (int i = 0; i < relPaths.Length; ++i)
        {
            string relPath = relPaths[i];
            Material mat = MaterialChangeNode.GetUsedMaterial(relPath);
            if (null != mat)
            {
                replaceMaterial(mat, useAfterWallTextureLoaded[relPath]);
                // Paths served from the cache are removed, so only uncached paths reach the
                // download phase.
                useAfterWallTextureLoaded.Remove(relPath);
            }
        }
        yield return null;
        pathKeys = useAfterWallTextureLoaded.Keys;
        relPaths = new string[pathKeys.Count];
        pathKeys.CopyTo(relPaths, 0);
        // wwwPaths[i] lines up with relPaths[i], so the index the callback receives maps straight
        // back to the relative path.
        string[] wwwPaths = new string[pathKeys.Count];
        for (int i = 0; i < relPaths.Length; ++i)
        {
            string path = RunTimePreference.Instance.addiUnityFileBase + relPaths[i];
            wwwPaths[i] = Tools_Path.getURL(path);
        }
        yield return StartCoroutine(downloadManager.StartTasks(wwwPaths, (www, i) =>
        {
            if (www != null)
            {
                AssetBundle bundle = www.assetBundle;
                if (null != bundle)
                {
                    try
                    {
                        string relPath = relPaths[i];
                        List<Renderer> rdrList = useAfterWallTextureLoaded[relPath];
                        // The cache is checked again first, so a material already registered for
                        // the path is reused and the bundle's asset is left unused.
                        Material mat = MaterialChangeNode.GetUsedMaterial(relPath);
                        if (null != mat)
                        {
                            replaceMaterial(mat, rdrList);
                        }
                        else
                        {
                            // If the bundle's main asset is not a Material, the cast gives null
                            // and the renderers keep their current material.
                            mat = bundle.mainAsset as Material;
                            if (null != mat)
                            {
                                MaterialChangeNode.UpdateUsedMaterial(relPath, mat);
                                replaceMaterial(mat, rdrList);
                            }
                        }
                    }
                    finally
                    {
                        // Unload(false) frees the bundle data but keeps the assets already loaded
                        // from it, so the material stays valid for the renderers.
                        if (null != bundle)
                            bundle.Unload(false);
                    }
                }
            }
        }, true, null, 3, 0.1f, true, 4, null));
    }

    /// <summary>
    /// Applies wall changes and records them. A Material change uses the cached material when one
    /// exists; otherwise it sets a flag so that one UpdateWallTextures pass runs after the loop.
    /// Color and other changes set matChange.mat. Renderers are touched only when IsTimeUseGoodMat
    /// holds, but every change is recorded either way.
    /// </summary>
    private void UpdateWallMaterials(Dictionary<Renderer, MaterialChange> wallRenderer2MatChange)
    {
        bool needUpdateTexture = false;
        foreach (var en in wallRenderer2MatChange)
        {
            Renderer rdr = en.Key;
            MaterialChange matChange = en.Value;
            switch (matChange.changeType)
            {
                case MaterialChange.ChangeType.Material:
                    if (IsTimeUseGoodMat)
                    {
                        Material mat = MaterialChangeNode.GetUsedMaterial(matChange.relPath);
                        if (null != mat)
                        {
                            rdr.sharedMaterial = mat;
                        }
                        else
                        {
                            needUpdateTexture = true;
                        }
                    }
                    RecordWallTexture(rdr, matChange.relPath);
                    break;
                default:
                    if (IsTimeUseGoodMat)
                    {
                        rdr.sharedMaterial = matChange.mat;
                    }
                    // Only Color changes are recorded; any other non-Material change wipes the
                    // wall's record.
                    if (matChange.changeType == MaterialChange.ChangeType.Color)
                        RecordWallColor(rdr, matChange.mat);
                    else
                        ClearWallRecord(rdr);
                    break;
            }
        }
        if (IsTimeUseGoodMat)
        {
            if (needUpdateTexture)
            {
                StartCoroutine(UpdateWallTextures());
            }
        }
    }

    /// <summary>
    /// Keeps only the cached wall materials that some wall still uses. The cache is emptied, those
    /// entries are registered again, and UnloadUnusedAssets can then free the rest. For example, if
    /// two walls with path A still use A's cached material but the wall with path B now shows
    /// something else, only A survives.
    /// </summary>
    private void UnloadUnusedWallAssets()
    {
        Dictionary<string, Material> useMats = new Dictionary<string, Material>();
        foreach (KeyValuePair<Renderer, string> en in wall2TextureDict)
        {
            string relPath = en.Value;
            Material mat = en.Key.sharedMaterial;
            if (null != mat && null != relPath && MaterialChangeNode.GetUsedMaterial(relPath) == mat)
            {
                useMats[relPath] = mat;
            }
        }
        MaterialChangeNode.CleanUp();
        foreach (KeyValuePair<string, Material> en in useMats)
        {
            MaterialChangeNode.UpdateUsedMaterial(en.Key, en.Value);
        }
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// With a live instance, releases its assets (which also destroys the apartment) and destroys
    /// the manager's object. Without one, only the apartment is destroyed. Passing true to
    /// DestroyImmediate allows assets to be destroyed as well.
    /// </summary>
    public static void CleanUp(GameObject ToDestroyApartment)
    {
        if (null != _instance)
        {
            _instance.ReleaseAllAsset(ToDestroyApartment);
            DestroyImmediate(_instance.gameObject, true);
        }
        else
        {
            DestroyImmediate(ToDestroyApartment, true);
        }
    }

    // 每个MaterialTexProperty只能调用一次
    // 记录放到字典<MaterialTexProperty>
    // 纹理放到字典<纹理名,MaterialTexProperty>
    private void onImportMaterialTexProperty(MaterialTexProperty matTexProp)
    {
        // Properties without a material are ignored, so they are never reset or loaded.
        if (null == matTexProp.mat)
            return;

        matTexProSet.Add(matTexProp);
        mat2MatTexProDict[matTexProp.mat] = matTexProp;
        // Only the first waitToLoadTextureCnt paths of texPath are registered.
        for (int i = 0; i < matTexProp.waitToLoadTextureCnt; ++i)
        {
            string texPath = matTexProp.texPath[i];
            if (!texture2MatTexPro.ContainsKey(texPath))
            {
                texture2MatTexPro.Add(texPath, new List<MaterialTexProperty>());
            }
            // The Contains check keeps a property from being listed twice under the same path.
            if (!texture2MatTexPro[texPath].Contains(matTexProp))
                texture2MatTexPro[texPath].Add(matTexProp);
        }
    }

    private void onAddVersion(string noVersionTexPath, string versionTexPath)
    {
        // The first versioned path for a plain path is kept; a second mapping only logs an error.
        if (!versionPathDict.ContainsKey(noVersionTexPath))
            versionPathDict.Add(noVersionTexPath, versionTexPath);
        else
            Debug.LogError("Add Version bug ");

    }

    // onLoadMaterial时的原始的Material,Collect的时候用到
    // <textureMaterial, dullMaterial>
    // dullMaterial指的是中灰色
    private void onImportMaterial(Material dullMaterial, Material textureMaterial, Renderer renderer)
    {
        // The first texture material seen for a dull material is kept.
        if(!dull2TextureMat.ContainsKey(dullMaterial))
            dull2TextureMat[dullMaterial] = textureMaterial;

        // Reset records are only taken when IsTimeUseGoodMat holds, and only the first dull
        // material per renderer is kept.
        if (IsTimeUseGoodMat && !renderer2DullMatForReset.ContainsKey(renderer))
            renderer2DullMatForReset.Add(renderer, dullMaterial);
    }

    /// <summary>
    /// Gives a copied piece of furniture the same pending-texture and reset records as the
    /// original. Renderers are paired by index from GetComponentsInChildren, and a pair counts only
    /// if names and shared materials match. The first mismatch logs an error and stops, leaving the
    /// remaining renderers without records.
    /// </summary>
    private void OnCopyFurniture(Transform origFurTrans, Transform copiedFurTrans)
    {
        if (IsTimeUseGoodMat)  // just for milestone1
        {
            Renderer[] origFurRdrs = origFurTrans.GetComponentsInChildren<Renderer>(true);
            Renderer[] copiedFurRdrs = copiedFurTrans.GetComponentsInChildren<Renderer>(true);
            if (origFurRdrs.Length == copiedFurRdrs.Length)
            {
                for (int i = 0; i < origFurRdrs.Length; ++i)
                {
                    Renderer origFurRdr = origFurRdrs[i];
                    Renderer copiedFurRdr = copiedFurRdrs[i];
                    if (String.Compare(origFurRdr.name, copiedFurRdr.name) == 0 && origFurRdr.sharedMaterial == copiedFurRdr.sharedMaterial)
                    {
                        Material origFurMat = origFurRdr.sharedMaterial;
                        bool hasWaitingTexture = dull2TextureMat.ContainsKey(origFurMat);
                        if (hasWaitingTexture)
                        {
                            // The copy joins the list of renderers that get the texture material
                            // after loading. This assumes UpdateTexture has already built a list
                            // for that texture material.
                            useAfterTextureLoaded[dull2TextureMat[origFurMat]].Add(copiedFurRdr);
                            // The copy restores to the original's current material, which is the
                            // dull material that is waiting for its texture.
                            renderer2DullMatForReset.Add(copiedFurRdr, origFurMat);
                        }
                        else
                        {
                            // When nothing is pending, the copy inherits whatever reset material
                            // the original has, if any.
                            bool isHasDull = renderer2DullMatForReset.ContainsKey(origFurRdr);
                            if (isHasDull)
                            {
                                Material dullMat = renderer2DullMatForReset[origFurRdr];
                                renderer2DullMatForReset.Add(copiedFurRdr, dullMat);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError("Copy furniture error: the renderer's order from GetComponentsInChildren isn't the same");
                        break;
                    }
                }
            }
            else
            {
                Debug.LogError("Copy furniture error: renderer's num isn't the same!! ");
            }
        }
    }

    private bool IsSkipTexture(string texPath)
    {
        return true;
    }

    /// <summary>
    /// Starts the next.
    /// </summary>
    /// <param name="log">Log.</param>
    private void StartNextLoading(string log = "", bool isFirstLoading = false)
    {
        // Logs a memory dump tagged with the step name before the step counter changes.
        Tool_Misc.DumpMemory(log);
        // The first call resets the counter to 0; every other call adds one.
        loadingStep = isFirstLoading ? 0 : ++loadingStep;
    }

    /// <summary>
    /// Each step is worth 1/LoadingStepMax of the bar, plus the current download or cubemap
    /// fraction scaled to one step. For example, at step 2 with the download half done: 3/5 + 0.5/5
    /// = 0.7. Because step+1 is used, the bar already shows 0.2 when the lightmap step begins.
    /// </summary>
    private float GetLoadPercent()
    {
        Assert.die(loadingStep <= LoadingStepMax, null);
        float cubemapPercent = 0f;
        // The cubemap fraction is used once after the cubemap step starts, and the flag is then
        // cleared, so later calls read downloadManager.Percentage again.
        if (cubemapLoadStarted)
        {
            cubemapPercent = cubemapPercentage;
            cubemapLoadStarted = false;
        }
        else
        {
            cubemapPercent = downloadManager.Percentage;
        }
        float stepPercent = (loadingStep + 1) / (float)(LoadingStepMax);
        float totalPercent = stepPercent + cubemapPercent / (float)(LoadingStepMax);
        return totalPercent;
    }

    /// <summary>
    /// Reports progress once per frame for as long as onTextureLoading has a handler, and ends as
    /// soon as it has none.
    /// </summary>
    private IEnumerator UpdateLoadingPecent()
    {
        while (true)
        {
            if (onTextureLoading != null)
            {
                onTextureLoading(GetLoadPercent(), LoadingOptions.Textures);
                yield return null;
            }
            else
                break;
        }
    }

    /// <summary>
    /// Updates the textures.
    /// </summary>
    /// <returns>The texture.</returns>
    /// it must call by realApartmentInfoView (load finished), and it will stop adjust light
    private IEnumerator UpdateTexture()
    {
        // Clears the flag so GetLoadPercent reports download progress until the cubemap step
        // starts.
        cubemapLoadStarted = false;
        if (onTextureLoadBegin != null)
            onTextureLoadBegin();

        Transform[] roomsTrans = roomInfoHelper.ShowRoomsTrans;
        // 1.需要清理纹理，恢复缺省的Material
        MaterialTexProperty[] mps = new MaterialTexProperty[matTexProSet.Count];
        matTexProSet.CopyTo(mps, 0);
        // Every texture property is reset before renderers are sorted, so each load starts from
        // properties with nothing loaded.
        for (int i = 0; i < mps.Length; ++i)
            mps[i].Reset();
        useAfterTextureLoaded.Clear();
        renderer2DullMatForReset.Clear();

        // Unused assets are freed and a frame is yielded, spreading the work of this coroutine
        // over several frames.
        Resources.UnloadUnusedAssets();
        yield return null;

        // 2.从RoomTrans中取出Renderer
        List<Renderer> rendererList = new List<Renderer>();
        if (roomsTrans != null)
        {
            for (int i = 0; i < roomsTrans.Length; ++i)
            {
                if (roomsTrans[i] != null)
                {
                    // Inactive children are included, so hidden parts of the shown rooms are
                    // prepared as well.
                    rendererList.AddRange(roomsTrans[i].GetComponentsInChildren<Renderer>(true));
                }
            }
        }
        Renderer[] renderers = rendererList.ToArray();
        curShowRenderers = renderers;
        yield return null;

        // 3.将Renderer的默认的Material换成DullMaterial
        for (int i = 0; i < renderers.Length; ++i)
        {
            Renderer aRenderer = renderers[i];
            Material curMat = aRenderer.sharedMaterial;
            // Only renderers whose current material is a known dull material take part; all others
            // keep their material.
            if (null != curMat && dull2TextureMat.ContainsKey(curMat))
            {
                renderer2DullMatForReset[aRenderer] = curMat;
                bool isChangedWall = wallChangedSet.Contains(aRenderer);
                // Edited walls are kept out of the texture queue. A wall with a color record gets
                // its color at once, and a wall with a texture path is left for
                // UpdateWallTextures.
                if (isChangedWall)
                {
                    Material colorMat = wall2ColorDict[aRenderer];
                    bool isUseColorMat = null != colorMat;
                    if (isUseColorMat)
                    {
                        aRenderer.sharedMaterial = colorMat;
                    }
                }
                else
                {
                    Material mat = dull2TextureMat[curMat];
                    if (!useAfterTextureLoaded.ContainsKey(mat))
                    {
                        useAfterTextureLoaded.Add(mat, new List<Renderer>());
                    }
                    // Renderers sharing a dull material share one list under that material's
                    // texture material.
                    useAfterTextureLoaded[mat].Add(aRenderer);
                }
            }
        }
        yield return null;

        // 4.取出要加载纹理的DullMaterial
        Dictionary<Material, List<Renderer>>.KeyCollection keys = this.useAfterTextureLoaded.Keys;
        Material[] toLoadMaterials = new Material[keys.Count];
        keys.CopyTo(toLoadMaterials, 0);

        // The HashSet removes duplicates, so two materials that use the same path cause one
        // download.
        HashSet<string> pendingToLoadTexture = new HashSet<string>();
        for (int i = 0; i < toLoadMaterials.Length; ++i)
        {
            Material mat = toLoadMaterials[i];
            if (mat2MatTexProDict.ContainsKey(mat))
            {
                MaterialTexProperty mp = mat2MatTexProDict[mat];
                for (int t = 0; t < mp.waitToLoadTextureCnt; ++t)
                {
                    string texPath = mp.texPath[t];
                    // A versioned path replaces the plain one when known, so the download uses the
                    // versioned name.
                    if (versionPathDict.ContainsKey(texPath))
                        texPath = versionPathDict[texPath];
                    pendingToLoadTexture.Add(texPath);
                }
            }
        }
        yield return null;

        // 5.加载Lightmap
        StartNextLoading("LoadLightMap", true);
        // Only the first shown room is passed. LoadLightMap keeps lightmaps on that room's group
        // and clears them on the other rooms.
        yield return StartCoroutine(LoadLightMap(roomsTrans[0])); // 不会Instant
        Resources.UnloadUnusedAssets();
        // A skipped step does not advance loadingStep, so later progress values are lower by one
        // step per skipped stage.
        if (RunTimePreference.Instance.DisplayRoomTexture)
        {
            // 6.加载/更新墙面纹理
            StartNextLoading("WallTextures", false);
            yield return StartCoroutine(UpdateWallTextures());
        }

        // ChangeShaders.changeToTheRealShader will change a new material,
        // so SceneMeshLoader should use new renderers.materials
        List<Renderer> newRenderers = new List<Renderer>();
        foreach (var item in useAfterTextureLoaded.Values)
            newRenderers.AddRange(item);
        // ChangeShaders receives every queued renderer before the furniture and room textures are
        // loaded.
        ChangeShaders changeShaders = this.gameObject.AddComponent<ChangeShaders>();
        changeShaders.Renderers = newRenderers.ToArray();

        if (RunTimePreference.Instance.DisplayFurnitureTexture)
        {
            GameObject curCoroutineGo = this.gameObject;
            // 7.加载家具纹理
            StartNextLoading("FurnitureTextures", false);
            // ShowRoomsTrans is read again here instead of using roomsTrans.
            yield return StartCoroutine(SceneMeshLoader.LoadTexture(roomInfoHelper.ShowRoomsTrans, downloadManager, curCoroutineGo, true));

            // 8.加载墙体+地板+天花板纹理
            StartNextLoading("RoomTextures", false);
            // The maps are passed so the loader can find, for each downloaded path, the properties
            // and renderers to update.
            yield return StartCoroutine(SceneMeshLoader.LoadTexture(pendingToLoadTexture, texture2MatTexPro, materialWithErrorShader,
                useAfterTextureLoaded, string.Empty, downloadManager, curCoroutineGo, true, true));
        }

        // 9.加载CubeMap
        cubemapLoadStarted = true;
        cubemapPercentage = 0f;
        if (RunTimePreference.Instance.IsRealtimeCubemap)
        {
            StartNextLoading("UpdateAllCubemap", false);
            // limit cubemaps to the rooms
            var cubemapGOList = new List<GameObject>();
            // Only cubemap objects whose renderer belongs to the shown rooms are kept.
            foreach (GameObject go in SceneMeshLoaderBase.cubemapGOList)
            {
                if (null != go && -1 != Array.IndexOf(renderers, go.renderer))
                    cubemapGOList.Add(go);
            }
            var cubemapCount = cubemapGOList.Count;
            // A frame is yielded after indices 0, 3, 6 and so on. For example, 7 cubemaps give 3
            // yields.
            var frame = 3;
            if (cubemapCount > 0)
            {
                int cullingMask = roomInfoHelper.MainCamera.cullingMask;
                using (var toolsCubeMap = new Tools_UpdateCubemap())
                {
                    for (int i = 0; i < cubemapCount; ++i)
                    {
                        toolsCubeMap.UpdateCubemap(cullingMask, cubemapGOList[i], 63, 128);
                        // The fraction is taken from the index before the update finishes
                        // counting, so it never reaches 1. The final 1f is sent at the end of this
                        // method.
                        cubemapPercentage =	(float)(i) / (float)(cubemapCount);
                        if (i % frame == 0)
                        {
                            yield return null;
                        }
                    }
                }
            }
        }

        Tool_Misc.DumpMemory("AfterCubemap");

        // 10.Unload All Unused Assets
        Resources.UnloadUnusedAssets();
        yield return null;

        Tool_Misc.DumpMemory("UnloadUnusedAssets");

        // Sends the full value explicitly, because GetLoadPercent's step sum does not land on it.
        if (onTextureLoading != null)
            onTextureLoading(1f, LoadingOptions.Textures);
        // Awake's handler stops UpdateLoadingPecent here, so no progress reports follow this call.
        if (onTextureLoadEnd != null)
            onTextureLoadEnd();
        Tool_Misc.DumpMemory("Done");
    }

    public void BeginCollect()
    {
        // Handlers are removed before being added, so calling BeginCollect twice does not
        // subscribe them twice. Removing a handler that is not subscribed does nothing.
        Tools_ModelImporter.onImportMaterial -= onImportMaterial;
        Tools_ModelImporter.onImportMaterialTexProperty -= onImportMaterialTexProperty;
        Tools_ModelImporter.onAddVersion -= onAddVersion;

        Tools_ModelImporter.onImportMaterial += onImportMaterial;
        Tools_ModelImporter.onImportMaterialTexProperty += onImportMaterialTexProperty;
        Tools_ModelImporter.onAddVersion += onAddVersion;
    }

    /// <summary>
    /// Stops listening to the importer. Given an apartment, dull materials whose texture material
    /// has no texture property have nothing to load, so their renderers get the texture material
    /// right away. The mapping then becomes texture material to itself, so UpdateTexture still
    /// recognises it.
    /// </summary>
    public void EndCollect(Transform apartment = null)
    {
        Tools_ModelImporter.onImportMaterial -= onImportMaterial;
        Tools_ModelImporter.onImportMaterialTexProperty -= onImportMaterialTexProperty;
        Tools_ModelImporter.onAddVersion -= onAddVersion;
        if (apartment != null)
        {
            List<Material> dullMaterial = new List<Material>();
            foreach (KeyValuePair<Material, Material> en in this.dull2TextureMat)
            {
                if (!mat2MatTexProDict.ContainsKey(en.Value))
                {
                    dullMaterial.Add(en.Key);
                }
            }
            if (dullMaterial.Count > 0)
            {
                foreach (Renderer r in apartment.GetComponentsInChildren<Renderer>(true))
                {
                    // List.Contains is a linear search, so this costs renderers times the number
                    // of such materials.
                    if (dullMaterial.Contains(r.sharedMaterial))
                    {
                        r.sharedMaterial = this.dull2TextureMat[r.sharedMaterial];
                    }
                }
                for (int i = 0; i < dullMaterial.Count; i++)
                {
                    Material key = dullMaterial[i];
                    Material value = this.dull2TextureMat[key];
                    this.dull2TextureMat[value] = value;
                    this.dull2TextureMat.Remove(key);
                }
            }
        }
    }

    /// <summary>
    /// Writes a wall's recorded edit onto its MaterialChangeNode, adding the component when needed.
    /// A color record wins over a texture path, and a wall with neither loses its node. Walls not
    /// in wallChangedSet are left untouched.
    /// </summary>
    private void WrapWallMatChange(Transform wallTrans, Renderer wallRenderer)
    {
        if (!wallChangedSet.Contains(wallRenderer))
            return;
        MaterialChangeNode mcn = wallTrans.GetComponent<MaterialChangeNode>();
        if (wall2ColorDict[wallRenderer] != null)
        {
            if (null == mcn)
                mcn = wallTrans.gameObject.AddComponent<MaterialChangeNode>();
            mcn.color = wall2ColorDict[wallRenderer].color;
        }
        else if (wall2TextureDict[wallRenderer] != null)
        {
            if (null == mcn)
                mcn = wallTrans.gameObject.AddComponent<MaterialChangeNode>();
            mcn.relPath = wall2TextureDict[wallRenderer];
        }
        else if (null != mcn)
        {
            Destroy(mcn);
        }
    }

    void OnDestroy()
    {
        // Unhooks the static importer events so they no longer call into a destroyed instance.
        this.EndCollect(null);
    }

    /// <summary>
    /// The order matters: stopping first halts a running load; releasing next restores dull
    /// materials while renderer2DullMatForReset still holds them. UpdateTexture then clears that
    /// map and rebuilds it.
    /// </summary>
    public IEnumerator UpdateRoomsTexture()
    {
        StopMyAllCoroutines();
        ReleaseAllTexture();
        yield return StartCoroutine(UpdateTexture());
    }

    private void StopMyAllCoroutines()
    {
        // StopAllCoroutines only affects coroutines started on this component, so the
        // DownloadManager's own coroutines are stopped separately.
        StopAllCoroutines();
        if (downloadManager)
        {
            downloadManager.StopAllCoroutines();
        }
    }

    private void ReleaseAllAsset(GameObject ToDestroyApartment)
    {
        StopMyAllCoroutines();

        List<LightmapData> lightmapDataList = new List<LightmapData>();
        // An empty array removes every scene lightmap.
        LightmapSettings.lightmaps = lightmapDataList.ToArray();
        if (ToDestroyApartment != null)
        {
            Renderer[] renderers = ToDestroyApartment.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in renderers)
            {
                // Materials are detached before the apartment is destroyed, since DestroyImmediate
                // with true may destroy assets too.
                r.sharedMaterial = null;
            }
            DestroyImmediate(ToDestroyApartment, true);
        }
        MaterialTexProperty[] mps = new MaterialTexProperty[matTexProSet.Count];
        matTexProSet.CopyTo(mps, 0);
        for (int i = 0; i < mps.Length; ++i)
        {
            mps[i].Reset();
        }
        // The collections are set to null, so the instance cannot be used afterwards; CleanUp
        // destroys it straight after this call.
        materialWithErrorShader = null;
        texture2MatTexPro = null;
        versionPathDict = null;
        matTexProSet = null;
        mat2MatTexProDict = null;
        dull2TextureMat = null;
        renderer2DullMatForReset = null;
        useAfterTextureLoaded = null;
        wall2ColorDict = null;
        wallChangedSet = null;
        MaterialChangeNode.CleanUp();
        Resources.UnloadUnusedAssets();
    }

    private void ReleaseAllTexture()
    {
        foreach (KeyValuePair<Renderer, Material> en in this.renderer2DullMatForReset)
        {
            // Destroyed renderers compare as false through Unity's bool operator and are skipped.
            if (en.Key)
            {
                en.Key.sharedMaterial = en.Value;
            }
        }
        MaterialTexProperty[] mps = new MaterialTexProperty[matTexProSet.Count];
        matTexProSet.CopyTo(mps, 0);
        for (int i = 0; i < mps.Length; ++i)
        {
            mps[i].Reset();
        }
        MaterialChangeNode.CleanUp();
        FacadeMaterial.ClearTextures();
        Resources.UnloadUnusedAssets();
        if (onTextureReleased != null)
            onTextureReleased();
    }

    void Awake()
    {
        onTextureLoadBegin += () =>
        {
            // Started by name so that the handler below can stop it by name.
            StartCoroutine("UpdateLoadingPecent");
        };
        onTextureLoadEnd += () =>
        {
            StopCoroutine("UpdateLoadingPecent");
        };
        useAfterTextureLoaded.Clear();
        renderer2DullMatForReset.Clear();
        mat2MatTexProDict.Clear();
        // The DownloadManager is added here so it exists before any load begins.
        downloadManager = this.gameObject.AddComponent<DownloadManager>();
    }

    /// <summary>
    /// Loads lightmaps for all rooms. It returns early when there is no lightmap, when realtime
    /// light is in use, or when apartmentInfo is unset. Lightmaps are first disabled on every room
    /// under the root.
    /// </summary>
    private IEnumerator LoadAllLightMap()
    {
        if (!roomInfoHelper.IsHasLightmap || roomInfoHelper.UseRealtimeLight)
            yield break;
        if (apartmentInfo == null)
            yield break;
        Transform roomsRoot = roomInfoHelper.ShowRoomsTrans[0].parent;
        DisableLightMap(roomsRoot, null);
        yield return null;
        string[] lightmapLoader = SceneMeshLoaderBase.GetLightmapLoader(roomMgr, apartmentInfo, null, this.lightmapPath, this.lightmapVersion);
        int count = 0;
        yield return StartCoroutine(downloadManager.StartWWWs(lightmapLoader, (www, i) =>
        {
            if (www != null)
            {
                // The first processed lightmap passes false and every later one passes true, since
                // count++ compares the value before it is incremented.
                SceneMeshLoaderBase.ProcessLightMap((LoadInfo)www, i, roomMgr, apartmentInfo, null, count++ != 0);
            }
            else if (www != null)
            {
                Debug.LogError(string.Format("LoadLightMap {0} error: {1}", i, www.error));
            }
            else
            {
                Debug.LogError("LoadLightMap  error : " + i);
            }
        }));
        if (onLoadLightmapEnd != null)
            onLoadLightmapEnd();
    }

    /// <summary>
    /// Loads lightmaps for one room's group. It clears lightmaps on every other room under the same
    /// root, downloads the loaders, and processes each result for that room. Nothing happens
    /// without a room or a room manager.
    /// </summary>
    private IEnumerator LoadLightMap(Transform room)
    {
        if (!roomInfoHelper.IsHasLightmap || roomInfoHelper.UseRealtimeLight)
            yield break;
        if (room && roomMgr != null)
        {
            Transform roomsRoot = room.parent;
            Transform[] excludeRooms = roomMgr.FindRoomGroup(room);
            DisableLightMap(roomsRoot, excludeRooms);
            yield return null;
            string[] lightmapLoader = SceneMeshLoaderBase.GetLightmapLoader(roomMgr, apartmentInfo, room, this.lightmapPath, this.lightmapVersion);
            yield return StartCoroutine(downloadManager.StartWWWs(lightmapLoader, (www, i) =>
            {
                if (www != null)
                {
                    SceneMeshLoaderBase.ProcessLightMap((LoadInfo)www, i, roomMgr, apartmentInfo, room, false);
                }
                else if (www != null)
                {
                    Debug.LogError(string.Format("LoadLightMap {0} error: {1}", i, www.error));
                }
                else
                {
                    Debug.LogError("LoadLightMap  error : " + i);
                }
            }));
            if (onLoadLightmapEnd != null)
                onLoadLightmapEnd();
        }
		yield return null;
    }

    /// <summary>
    /// Only direct children of roomsRoot are compared with the exclude list, and each one that is
    /// not excluded has all of its nested renderers cleared.
    /// </summary>
    private void DisableLightMap(Transform roomsRoot, Transform[] excludeRooms)
    {
        foreach (Transform child in roomsRoot)
        {
            bool isExclude = excludeRooms != null && -1 != Array.IndexOf(excludeRooms, child);
            if (!isExclude)
            {
                Renderer[] rs = child.GetComponentsInChildren<Renderer>(true);
                if (rs != null)
                {
                    for (int i = 0; i < rs.Length; i++)
                    {
                        // A lightmapIndex of -1 tells Unity the renderer uses no lightmap.
                        rs[i].lightmapIndex = -1;
                    }

                }
            }
        }
    }
}
