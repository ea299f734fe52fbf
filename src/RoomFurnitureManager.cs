/*
 * Loads furniture asset bundles for a group of rooms and replaces each recorded placeholder
 * transform with a configured clone of the loaded model. RoomsPossessions keeps static registries
 * that its AddPossessions overloads fill first: room names, prefab path to placeholders,
 * placeholder to room, versions and door paths. UpdateRoomsFurnitures stops earlier loads and
 * fires onFurnitureLoadBegin, which clears the download manager and starts progress reporting. It
 * then builds URLs from the furniture markers in those rooms, adding the doors on the first call
 * after a reset, and downloads them. Each bundle becomes a template that is cloned once per
 * placeholder and then destroyed, after which onFurnitureLoadEnd stops the progress reporting.
 */
using System.Collections.Generic;
using UnityEngine;
using Brateza;
using System.Collections;
using Brateza.Web;
using System.Linq;
using Brateza.Melmelio.Model;
using System;

/// <summary>
/// 家具实体管理
/// </summary>
public class RoomFurnitureManager : MonoBehaviour
{
    private static RoomFurnitureManager _instance;
    public static RoomFurnitureManager Instance
    {
        get
        {
            // Caches what Singleton<RoomFurnitureManager>.Instance returns on first access; a null
            // result is looked up again on the next access.
            if (_instance == null)
            {
                _instance = Singleton<RoomFurnitureManager>.Instance;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Awake subscribes its own handlers to the begin and end events, so external subscribers are
    /// invoked alongside them.
    /// </summary>
    public System.Action onFurnitureLoadBegin;
    public System.Action onFurnitureLoadEnd;
    /// <summary>
    /// Receives the download percentage once per frame while a load is running and at least one
    /// subscriber exists.
    /// </summary>
    public System.Action<float, LoadingOptions> onFurnitureLoading;

    private DownloadManager downloadMgr ;

    void Awake()
    {
        // The download manager lives on the same GameObject, so StopMyAllCoroutines can reach and
        // halt its coroutines.
        downloadMgr = this.gameObject.AddComponent<DownloadManager>();

        this.onFurnitureLoadBegin += () =>
        {
            downloadMgr.Clear();
            // The coroutine is started by its string name so that the end handler's StopCoroutine
            // with the same string can stop it.
            StartCoroutine("UpdateLoadingPecent");
        };

        this.onFurnitureLoadEnd += () =>
        {
            StopCoroutine("UpdateLoadingPecent");
        };
    }

    IEnumerator UpdateLoadingPecent()
    {
        // The loop ends by itself once every subscriber has been removed, otherwise only through
        // StopCoroutine or StopAllCoroutines.
        while (onFurnitureLoading != null)
        {
            onFurnitureLoading(downloadMgr.Percentage,LoadingOptions.Furnitures);
            yield return null;
        }
    }

    public IEnumerator UpdateRoomsFurnitures(Transform[] currentRoomGroup,FurnitureData[] datas)
    {
        // Halts any earlier load, including its progress loop and downloads, before starting a new
        // one. An interrupted load never fires onFurnitureLoadEnd.
        StopMyAllCoroutines();
        yield return StartCoroutine(UpdateFurnitures(currentRoomGroup,datas));
        
    }

    /// <summary>
    /// 停止自身以及子组建相关的 协同过程
    /// </summary>
    void StopMyAllCoroutines()
    {
        StopAllCoroutines();
        if (downloadMgr)
        {
            downloadMgr.StopAllCoroutines();
        }
    }

    #region 创建家具
    IEnumerator UpdateFurnitures(Transform[] currentRoomGroup,FurnitureData[] datas)
    {
        if (onFurnitureLoadBegin != null)
        {
            onFurnitureLoadBegin();
        }
        // Waits one frame after the begin event before the downloads start.
        yield return null;

        yield return StartCoroutine(LoadFurnitureEntities(currentRoomGroup, datas));
        if (onFurnitureLoadEnd != null)
        {
            onFurnitureLoadEnd();
        }
        yield return null;

    }

    /// <summary>
    /// These arrays are parallel: currentLoadingPaths[i] is the URL for
    /// currentLoadingPrefabInfos[i], and the download callback's index i addresses both.
    /// </summary>
    string[] currentLoadingPrefabInfos = null;
    string[] currentLoadingPaths = null;

    IEnumerator LoadFurnitureEntities(Transform[] currRoomGroup, FurnitureData[] datas)
    {
        ToDecideWhatToLoad(currRoomGroup);

        // The download runs on downloadMgr's coroutine host, so stopping that component's
        // coroutines also stops this download.
        yield return downloadMgr.StartCoroutine(
            downloadMgr.StartWWWs(
                currentLoadingPaths,
                (WWW www, int i) =>
                {
                    if (www != null)
                    {
                        // A failed or missing download is only logged, so the remaining furniture
                        // still loads.
                        if (!string.IsNullOrEmpty(www.error))
                        {
                            Debug.LogError(string.Format("Download {0} fail : {1}",currentLoadingPaths[i], www.error));
                        }
                        else
                        {
                            // Exceptions during import are caught per file, so one malformed
                            // bundle does not abort the others.
                            try
                            {
                                ProcessFurnitureU3dFile(www,i,datas);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(string.Format("Import {0} fail : {1}", currentLoadingPaths[i], e.Message));
                            }
                        }
                    }
                    else
                    {
                        Debug.LogError(string.Format("Fail to download #{0} [{1}",i,currentLoadingPaths[i]));
                    }
                }));
    }

    void ToDecideWhatToLoad(Transform[] currRoomGroup)
    {
        // The result already holds the door paths at its start when this is the first load after
        // ClearAllPossessions.
        currentLoadingPrefabInfos = RoomsPossessions.GetPossessionsList(currRoomGroup);
        
        int count = currentLoadingPrefabInfos.Length;
        currentLoadingPaths = new string[count];
        for (int i = 0; i < count; i++)
        {
            string info = currentLoadingPrefabInfos[i];
            
            // The version is looked up with the raw marker string, before the platform transform.
            // For example, a path registered with version 3 gets the suffix "?v3", and an
            // unregistered path gets "?v0".
            string version = string.Format("?v{0}",RoomsPossessions.GetPossessionsInt(info));
            
            info = Tools_Path.genPathDependonPlatform(info);
            string path =
                        Tools_Path.getURL(RoomsPossessions.FurnitureFilePath + info + InteConstants.UNITY3D_EXTENSION) + version;
            currentLoadingPaths[i] = path;
        }
    }

    /// <summary>
    /// Turns one downloaded bundle into a template, merges matching FurnitureData into it, clones
    /// it onto every placeholder of its prefab path, registers facade materials by room, and then
    /// destroys the template.
    /// </summary>
    private void ProcessFurnitureU3dFile(WWW www,int i,FurnitureData[] datas)
    {
        AssetBundle bundle = www.assetBundle;
        GameObject resObj = bundle.mainAsset as GameObject;
		GameObject templateObj = GameObject.Instantiate(resObj) as GameObject;

        // The loaded asset is destroyed and the bundle is unloaded with false, which keeps objects
        // already loaded from it. The instantiated copy therefore stays usable as the template.
        UnityEngine.Object.DestroyImmediate(resObj, true);

        bundle.Unload(false);

        // Recording the template lets ClearAllPossessions destroy it if it still exists at reset.
        RoomsPossessions.AddPossessions(templateObj);
        FurnitureFacadeInfo facadeInfo = templateObj.GetComponent<FurnitureFacadeInfo>();

        string prefabInfo = currentLoadingPrefabInfos[i];

        List<Transform> currTransforms = RoomsPossessions.GetPossessionsTransforms(prefabInfo);
        // The prefab path must have at least three segments: brand, type, name. For example,
        // "Brand/Chair/Model01" gives brand "Brand", type "Chair" and name "Model01". Fewer
        // segments throw, and the caller's catch logs the error.
        string[] infos = RoomsPossessions.GetPossessionsList(prefabInfo);
        
        string brand = infos[0];
        string type = infos[1];
        string name = infos[2];
        // For brand "Brand", this gives FurnitureFilePath + "Brand/" + InteConstants.PLATFORM +
        // "texture".
        string path = string.Format("{0}{1}/{2}texture", RoomsPossessions.FurnitureFilePath, brand, InteConstants.PLATFORM);
        string version = string.Format("?v{0}", RoomsPossessions.GetPossessionsInt(prefabInfo));
        
        // ParseFacadeInfo fills this dictionary, and its keys and values are registered with
        // FacadeMaterial at the end of this method.
        Dictionary<string, List<FacadeMaterial>> facadeMats = new Dictionary<string, List<FacadeMaterial>>();
        facadeInfo.ParseFacadeInfo(path, brand, facadeMats, version,true);
        FurnitureDataWrapper fdw = templateObj.AddComponent<FurnitureDataWrapper>();
        // This fresh record carries only brand, type and name, and it is the value
        // ProcessFurnitureData compares against the supplied data.
        FurnitureData fData = new FurnitureData();
        fData.brand = brand;
        fData.type = type;
        fData.prefabName = name;
        fdw.fData = fData;

		// This may replace fdw.fData with a matching entry from datas, which every clone then
		// shares.
		ProcessFurnitureData (fdw,datas);

        Transform templateTrans = templateObj.transform;
        Transform colliderTran = templateTrans.Find(InteConstants.FURNITURE_COLLIDER_SLICE_MODEL);
        // Markers are added to the template before cloning, so every clone carries them.
        // Instantiate remaps references inside the copied hierarchy, so each clone's markers point
        // to that clone's root.
        if (colliderTran)
        {
            Collider[] cols = colliderTran.GetComponentsInChildren<Collider>();
            foreach (var c in cols)
            {
                c.gameObject.AddComponent<PrefabMarker>().prefabGameObject = templateObj;
            }
        }
        // Lights are disabled on the template, so every clone starts with its lights off.
        Light[] lights = templateObj.GetComponentsInChildren<Light>();
        foreach (var light in lights)
            light.enabled = false;
        int instancesCount = currTransforms.Count;
        
        List<Transform> affectedTrans = new List<Transform>(instancesCount);
        for (int j = 0; j < instancesCount; j++)
        {
            Transform singleTrans = currTransforms[j];
            // Placeholders destroyed by an earlier load still sit in the registry list but test
            // false, so they are skipped.
            if (singleTrans)
            {
                Transform furnitureTrans = Clone(templateObj, singleTrans.gameObject);
                FurnitureDataWrapper wrapper = furnitureTrans.GetComponent<FurnitureDataWrapper>();
                // All clones of this prefab share one FurnitureData instance, so changing it
                // through one clone affects them all.
                wrapper.fData = fdw.fData;
                // Collects each distinct room that received a clone. A null room is collected as
                // well, but the loop below skips it.
                Transform holderTrans = RoomsPossessions.GetPossessionTrans(singleTrans);
                if (!affectedTrans.Contains(holderTrans))
                {
                    affectedTrans.Add(holderTrans);
                }
                GameObject.Destroy(singleTrans.gameObject);
            }
        }

        // The type is read after ProcessFurnitureData, so it comes from the matching supplied data
        // when a match was found.
        bool isDoor = fdw.fData.type == "Door";
        foreach (var holderTrans in affectedTrans)
        {
            
            if (holderTrans)
            {
                Dictionary<string, List<FacadeMaterial>>.KeyCollection keyCollection = facadeMats.Keys;

                if (isDoor)
                {
                    // For doors, the texture keys are registered once per affected room without a
                    // room name.
                    FacadeMaterial.AddDoorsTextureUrls(keyCollection);
                    continue;
                }
                FacadeMaterial.AddTextureUrls(holderTrans.name, keyCollection);
            }
        }

        // The materials are registered once per downloaded file, however many rooms were affected.
        if (isDoor)
        {
            FacadeMaterial.AddDoorsFacadeMaterials(facadeMats);
        }
        else
        {
            FacadeMaterial.AddFacadeMaterials(facadeMats);
        }
        GameObject.Destroy(templateObj);

        // Unused assets are unloaded and a collection is forced after every file, so the cost
        // grows with the number of files.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

	/// <summary>
	/// Resets the wrapper's data to isHardDecorative true and Completemodel false, then updates
	/// every supplied entry equal to it. The last equal entry becomes wrapper.fData.
	/// </summary>
	private void ProcessFurnitureData(FurnitureDataWrapper wrapper, FurnitureData[] datas)
	{
		wrapper.fData.isHardDecorative = true;
		wrapper.fData.Completemodel = false;
		for (int j = 0, m = datas.Length; j < m; j++)
		{
			FurnitureData data =  datas[j];
			if (data != null && wrapper.fData.Equals(data))
			{
				if (!data.isHardDecorative)
				{
					// For example, brand "renovation_wall" counts as hard decorative because the
					// comparison ignores case, and so does any entry of type "Door".
					data.isHardDecorative = data.brand.StartsWith("Renovation_", StringComparison.OrdinalIgnoreCase) || data.type == "Door";

					// For example, a chair with no paste flags gets pasteFloor true, and also
					// movedByOtherFur true when neither move flag was set.
					if (!data.isHardDecorative && !data.pasteCeiling && !data.pasteFloor && !data.pasteWall)
					{
						data.pasteFloor = true;
						if (!data.movedByOtherFur && !data.moveOtherFur)
						{
							data.movedByOtherFur = true;
						}
					}
				}
				// Completemodel is set on every matched entry, including entries that were already
				// hard decorative.
				data.Completemodel = true;
				wrapper.fData = data;
			}
		}
	}

    /// <summary>
    /// Copies the per-instance customizations from a placeholder onto a fresh copy of the template,
    /// in this order: sliced meshes, nine-slice layout, per-child transforms, then the door frame
    /// link. Last, it copies the placeholder's parent, local transform, name and active state.
    /// </summary>
    public static Transform Clone(GameObject srcGameObject, GameObject infoHolder)
    {
        GameObject gameObject = GameObject.Instantiate(srcGameObject) as GameObject;
        FurnitureMarker storeMarker = infoHolder.GetComponent<FurnitureMarker>();
        ExportData exportData = infoHolder.GetComponent<ExportData>();
        if (exportData != null && exportData.slicedMesh != null)
        {
            ExportData gameObjectExportData = gameObject.AddComponent<ExportData>();
            gameObjectExportData.copyFrom(exportData);
            // A cut piece is also registered under its marker string plus cut info. A later clone
            // with the same key replaces the earlier entry.
            SwitchMesh(gameObject, exportData.slicedMesh);

            if (exportData.IsCut() && storeMarker != null)
            {
                string fileName = exportData.AppendWithCutInfo(storeMarker.ToString());

                SliceObjectDatabase.SliceObjMap[fileName] = gameObject;

            }
        }
        
        NineSliceExportNode nineSliceInfo = infoHolder.GetComponent<NineSliceExportNode>();
        if (nineSliceInfo != null && nineSliceInfo.infoDict!=null)
        {
            // Only an empty marker component is added here; the layout itself is applied by name
            // from the placeholder's dictionary.
            gameObject.AddComponent<NineSliceExportNode>();
            SwitchTransformAndMesh(gameObject, nineSliceInfo.infoDict);
        }
        
        FurnitureChangeNode furnitureChange = infoHolder.GetComponent<FurnitureChangeNode>();
        if (furnitureChange != null && furnitureChange.localPosition != null && furnitureChange.localRotation != null&& furnitureChange.localScale != null)
        {
            gameObject.AddComponent<FurnitureChangeNode>();
            // The values are matched by index to GetComponentsInChildren(true) order, which
            // includes the root and inactive children. When the counts differ, the error is logged
            // and no transform is changed.
            Transform[] arr = gameObject.GetComponentsInChildren<Transform>(true);
            Vector3[] pos = furnitureChange.localPosition;
            Quaternion[] rot = furnitureChange.localRotation;
            Vector3[] scale = furnitureChange.localScale;
            if (arr.Length != pos.Length)
            {
                Debug.LogError(infoHolder.name + " Transform count conflict in FurnitureChange! source count : " + arr.Length + " change count : " +
                    pos.Length);
            }
            else
            {
                for (int i = 0, m = arr.Length; i < m; i++)
                {
                    Transform t = arr[i];
                    t.localPosition = pos[i];
                    t.localRotation = rot[i];
                    t.localScale = scale[i];
                }
            }
        }

        DoorToFrameNode doorToFrame = infoHolder.GetComponent<DoorToFrameNode>();
        if (doorToFrame!=null)
        {
            string doorFramePath = doorToFrame.DoorFramePath;
            DoorToFrameNode myDoorToFrame = gameObject.AddComponent<DoorToFrameNode>();
            myDoorToFrame.DoorFramePath = doorFramePath;
            // GameObject.Find only returns active objects, so an inactive frame is not found.
            GameObject doorFrame = GameObject.Find(doorFramePath);
            if (doorFrame!=null)
            {
                Transform placeTrans = doorFrame.transform.Find(InteConstants.FURNITURE_COLLIDER);
                if (placeTrans != null)
                {
                    gameObject.transform.parent = placeTrans;
                }
            }
        }

        Transform holder = infoHolder.transform;
        Transform t1 = gameObject.transform;

        gameObject.name = infoHolder.name;
        t1.parent = holder.parent;
        t1.localPosition = holder.localPosition;
        t1.localRotation = holder.localRotation;
        t1.localScale = holder.localScale;
        // The clone takes over the placeholder's active state, because the placeholder is
        // destroyed right after cloning.
        gameObject.SetActive(infoHolder.activeSelf);
        // Adds the clone's cubemap nodes to the shared list in SceneMeshLoaderBase.
        CubeMapNode.GrabCubeMapNodes(gameObject, SceneMeshLoaderBase.cubemapGOList);

        return t1;
    }

    /// <summary>
    /// Meshes are matched by position to MeshFilters in GetComponentsInChildren order, which skips
    /// inactive children. For example, three filters and two meshes only log an error and change
    /// nothing.
    /// </summary>
    static void SwitchMesh(GameObject go, Mesh[] meshArray)
    {
        MeshFilter[] mfs = go.GetComponentsInChildren<MeshFilter>();
        int meshCount = mfs.Length;
        if (meshArray == null || meshCount != meshArray.Length)
        {
            Debug.LogError(string.Format("Switch {0}'s mesh  Fail : source mesh count :{1} , target mesh count:{2}", go.name, meshCount, meshArray != null ? meshArray.Length : 0));
            return;
        }
        for (int i = 0; i < meshCount; i++)
        {
            MeshFilter mf = mfs[i];
            Mesh m = meshArray[i];
            mf.mesh = m;
            MeshCollider mc = mf.GetComponent<MeshCollider>();
            if (mc != null)
            {
                mc.sharedMesh = m;
            }
        }
    }
    
    /// <summary>
    /// Entries are matched by child name, so children with the same name all receive the same
    /// entry. The transform is applied even when no mesh is swapped.
    /// </summary>
    static void SwitchTransformAndMesh(GameObject go, Dictionary<string, NineSliceInfo> infoDict)
    {
        Transform[] arrs = go.GetComponentsInChildren<Transform>();
        for (int i = 0, j = arrs.Length; i < j; i++)
        {
            Transform t = arrs[i];
            string name = t.name;
            if (infoDict == null || !infoDict.ContainsKey(name))
            {
                continue;
            }
            NineSliceInfo info = infoDict[name];
            t.localPosition = info.localPosition;
            t.localRotation = info.localRotation;
            t.localScale = info.localScale;
            MeshFilter mf = t.GetComponent<MeshFilter>();
            Mesh m = info.mesh;
            if (mf != null && m != null)
            {
                mf.sharedMesh = m;
                MeshCollider mc = t.GetComponent<MeshCollider>();
                if (mc != null)
                {
                    mc.sharedMesh = m;
                }
            }
        }

    }
    #endregion

   
}

/// <summary>
/// 记录中所有物品放置情况
/// </summary>
public class RoomsPossessions
{
    /// <summary>
    /// This prefix is used for both the bundle URLs and the texture paths.
    /// </summary>
    public static string FurnitureFilePath;

    /// <summary>
    /// Versions are keyed by prefab path, and a missing path reads as version 0.
    /// </summary>
    private static Dictionary<string, int> versions = new Dictionary<string, int>();

    private string roomName;
    private Transform singleRoom;

    /// <summary>
    /// Each prefab path maps to every placeholder that should receive a clone of that prefab.
    /// </summary>
    private static Dictionary<string, List<Transform>> furnitureCorpses = new Dictionary<string, List<Transform>>();
    /// <summary>
    /// Each placeholder maps to its room transform, which can be null when it was registered
    /// without a room.
    /// </summary>
    private static Dictionary<Transform, Transform> furniture_rooms = new Dictionary<Transform, Transform>();

    private HashSet<string> relPrefabPaths = new HashSet<string>();

    private static List<GameObject> meshGameObjects;

    private static List<string> doors;
    private static bool doorLoaded = false;
    /// <summary>
    /// Holds one entry per room name from the last ApartmentInfo; it is null until that overload
    /// runs or after a reset.
    /// </summary>
    private static RoomsPossessions[] allRoomPossessions;

    private static RoomsPossessions FindRoomsPossession(string name)
    {
        // The first room whose name matches is returned. This reads allRoomPossessions.Length, so
        // callers must check that the array is not null first.
        int c = allRoomPossessions.Length;
        for (int i = 0; i < c; i++)
        {
            RoomsPossessions rp = allRoomPossessions[i];
            if (rp.roomName == name)
            {
                return rp;
            }
        }
        return null;
    }
    /// <summary>
    /// 清理数据
    /// </summary>
    public static void ClearAllPossessions()
    {
        // Resets all static registries, including the flag that adds doors on the next load, and
        // destroys any templates that still exist.
        allRoomPossessions = null;
        furnitureCorpses.Clear();
        versions.Clear();
        doorLoaded = false;
        furniture_rooms.Clear();
        doors = null;
        if (meshGameObjects != null)
        {
            foreach (GameObject go in meshGameObjects)
            {
                if (go)
                {
                    GameObject.Destroy(go);
                }
            }
            meshGameObjects = null;
        }

        // 释放掉回收的
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// 每家户型模型
    /// </summary>
    public static void AddPossessions(GameObject meshGameObject)
    {
        if (meshGameObjects == null)
        {
            // The initial capacity is the number of registered prefab paths.
            meshGameObjects = new List<GameObject>(furnitureCorpses.Keys.Count);
        }

        meshGameObjects.Add(meshGameObject);
    }

    /// <summary>
    /// 录入房间数据
    /// </summary>
    public static void AddPossessions(ApartmentInfo apartmentInfo)
    {
        string[] roomNames = apartmentInfo.RoomNames;
        string[][] relFurnitures = apartmentInfo.MarkerInfos;
        int roomCount = apartmentInfo.RoomNames.Length;
        // Rebuilds the room list from scratch, discarding any placeholders recorded on the earlier
        // room entries.
        allRoomPossessions = new RoomsPossessions[roomCount];
        for (int i = 0; i < roomCount; i++)
        {
            RoomsPossessions rp = new RoomsPossessions();
            rp.roomName = roomNames[i];
            allRoomPossessions[i] = rp;
        }
    }

    /// <summary>
    /// 添加物品信息
    /// </summary>
    public static void AddPossessions(Transform room,string prefabPath,Transform placeHolder)
    {
        RoomsPossessions rp;
        // The placeholder is recorded under prefabPath even when the room is null or matches no
        // registered name.
        if (allRoomPossessions != null && room!=null)
        {
            for (int i = 0, m = allRoomPossessions.Length; i < m; i++)
            {
                rp = allRoomPossessions[i];
                if (rp.roomName.Equals(room.name))
                {
                    rp.singleRoom = room;
                    rp.relPrefabPaths.Add(prefabPath);
                    break;
                }
            }
        }
        List<Transform> placeHolders;
        if (furnitureCorpses.TryGetValue(prefabPath, out placeHolders))
        {
            placeHolders.Add(placeHolder);
        }
        else
        {
            placeHolders = new List<Transform>();
            placeHolders.Add(placeHolder);
            furnitureCorpses.Add(prefabPath, placeHolders);
        }
        furniture_rooms[placeHolder] = room;
    }

    /// <summary>
    /// 添加物品信息
    /// </summary>
    public static void AddPossessions(string prefabPath)
    {

        // This replaces any existing list, dropping placeholders already recorded for the path.
        furnitureCorpses[prefabPath] = new List<Transform>();
    }

    /// <summary>
    /// 添加版本号
    /// </summary>
    public static void AddPossessions(string prefabPath, int version)
    {
        versions[prefabPath] = version;
    }

    /// <summary>
    /// 记录门路径信息
    /// </summary>
    /// <param name="doorList">门信息</param>
    public static void AddPossessions(List<string> doorList)
    {
        // The list reference itself is stored, so later changes to that list are visible here.
        doors = doorList;
    }

    /// <summary>
    /// 获得所有物品的列表
    /// </summary>
    public static string[] GetAllPossessionList()
    {
        // Returns a snapshot of the keys, so later registrations do not change the returned array.
        Dictionary<string, List<Transform>>.KeyCollection keys = furnitureCorpses.Keys;
        string[] infos = new string[keys.Count];
        keys.CopyTo(infos, 0);
        return infos;
    }

    /// <summary>
    /// 获得所有物品的列表
    /// </summary>
    public static string[] GetPossessionsList(Transform[] currRoomGroup)
    {
        // The HashSet removes duplicates, so each prefab is downloaded once however many
        // placeholders use it.
        HashSet<string> infos = new HashSet<string>();
        FurnitureMarker storeMarker = null;
        if (allRoomPossessions != null && currRoomGroup != null)
        {
            for (int i = 0; i < currRoomGroup.Length; i++)
            {
                Transform currRoom = currRoomGroup[i];
                RoomsPossessions rp = FindRoomsPossession(currRoom.name);
                if (rp != null)
                {
                    HashSet<string> objNames = rp.relPrefabPaths;
                    Transform furnitureRoot = currRoom.Find(InteConstants.FURNITURES_NODE);
                    // Only leaf children with a FurnitureMarker count. Each matched room must have
                    // the furniture node, and doors must already be set before this runs.
                    foreach (Transform t in furnitureRoot)
                    {
                        if (t.childCount == 0)
                        {
                            storeMarker = t.GetComponent<FurnitureMarker>();
                            if (storeMarker)
                            {
                                infos.Add(storeMarker.ToString());
                            }
                        }
                    }
                }
            }
            int doorCount = doors.Count;
            string[] possessions;
            // On the first call after a reset the doors fill the first slots, for example doors
            // {D1} and markers {A, B} give three entries starting with D1. Later calls return the
            // markers only.
            if (!doorLoaded)
            {//暂时不考虑读取户型的反复读取，门铁定在第一次读的户型读取
                possessions = new string[infos.Count + doorCount];
                doorLoaded = true;
                doors.CopyTo(possessions, 0);
            }
            else
            {
                doorCount = 0;
                possessions = new string[infos.Count];
            }
            infos.CopyTo(possessions, doorCount);

            return possessions;
        }
        // Returns null when no rooms are registered or no room group is given.
        return null;
    }
    /// <summary>
    /// 拆分家具路径
    /// </summary>
    public static string[] GetPossessionsList(string prefabPath)
    {

        // Splits on both slash kinds and drops empty parts, so "Brand\\Chair//Model01" gives three
        // segments.
        string[] infos = prefabPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);

        return infos;
    }

    /// <summary>
    /// 获取家具版本号
    /// </summary>
    public static int GetPossessionsInt(string prefabPath)
    {
        int version = 0;
        versions.TryGetValue(prefabPath,out version);
        return version;
    }

    /// <summary>
    /// 获取替换位置信息
    /// </summary>
    public static List< Transform> GetPossessionsTransforms(string prefabPath)
    {
        List<Transform> trans;
        if (furnitureCorpses.TryGetValue(prefabPath, out trans))
        {
            // Returns the live registry list, so changing it alters the registry. A missing path
            // gets a new empty list that is not stored.
            return trans;
        }
        return new List<Transform>();
    }

    public static Transform GetPossessionTrans(Transform placeHolder)
    {
        Transform trans;

        // Returns null for a placeholder that was never registered.
        furniture_rooms.TryGetValue(placeHolder, out trans);

        return trans;
    }
}
