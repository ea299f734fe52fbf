/*
 * Drives one interactive apartment scene in a Unity app: it takes scene parameters (from escaped
 * JSON or from a custom URL), configures and attaches a mesh loader, then reacts to the loader's
 * listener callbacks to hide or show rooms, place the first-person camera, fill furniture and
 * textures, and raise SceneLoaded. State is shared through fields set at different stages:
 * runtimePreference and the server address in Awake, currentScene in LoadScene,
 * roomMgr/doorMgr/showRoomsTrans in PostProcessApartment, furnitureDatas in GetFurnitureDatas, and
 * curJointDoorsList in ShowRooms. The room helpers therefore only work after PostProcessApartment
 * has run. CleanUpScene tears the loader and caches down before a new scene is requested.
 */
using Brateza.Melmelio.Model;
using Brateza.Melmelio.Enum;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using Brateza.Web;
using Brateza.UI.Core;
using Brateza.UI.Model;
using Brateza.Helper;
using System.Runtime.CompilerServices;
using Brateza.Extension;
using Zaldaren.Cache;


/// <summary>
/// Scene controller that also acts as the mesh loader's listener; one instance is expected in the
/// scene, reached through staticMe.
/// </summary>
public class SimpleExperience :
    MonoBehaviour,
    SceneMeshLoadingListener
{
    const string ESCAPED_JSON = "ESCAPED_JSON";

    static SimpleExperience _staticMe = null;
    /// <summary>
    /// Lazily finds the instance with FindObjectOfType and caches it; if none exists it returns
    /// null and searches again on the next access.
    /// </summary>
    public static SimpleExperience staticMe
    {
        get
        {
            if( _staticMe == null )
            {
                _staticMe = GameObject.FindObjectOfType<SimpleExperience>();
            }
            return _staticMe;
        }
    }

    /// <summary>
    /// Raised from DoneLoading's callback with currentScene, after furniture is placed and lights
    /// are adjusted but before room textures are updated.
    /// </summary>
    public event Action<SceneInfo> SceneLoaded;

    public string CustomURL = string.Empty;

    public string escaped_jsonString_Start
    {
        get;
        set;
    }

    RunTimePreference runtimePreference;

    public GameObject directionalLights;
    public GameObject noLightMapLights;
    public GameObject goJoystickMainView;

    [SerializeField]
    Transform rotateXHandleTrans;
    [SerializeField]
    Transform rotateYHandleTrans;

    public Camera mainCamera;

    private FurnitureData[] furnitureDatas;

    Transform[] showRoomsTrans;

    [SerializeField]
    public Transform FPSTrans;

    [SerializeField]
    public SceneInfo currentScene;


    /// <summary>
    /// Hard-wired to false, so LoadScene always sets the importer's lightsOn to false and
    /// DoneLoading always switches off the apartment's own Light components.
    /// </summary>
    public bool UseRealtimeLight
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Always returns true; no code here reads it.
    /// </summary>
    public bool IsTimeUseGoodMat
    {
        get
        {
            return true;
        }
    }

    public ArrangeStep ArrangeStep
    {
        get;
        set;
    }

    public Transform CurExportApartment { get; set; }

    public string requestID { get; set; }

    //only used for static demo if default special room set wrongly
    public List<string> showRoomsNamesList
    {
        get
        {
            return roomsNames;
        }
    }

    /// <summary>
    /// Names of the rooms marked visible by the last ShowRooms call; it is cleared and rebuilt on
    /// each call and exposed through showRoomsNamesList.
    /// </summary>
    List<string> roomsNames = new List<string>();

    public Transform[] ShowRoomsTrans
    {
        get
        {
            return showRoomsTrans;
        }
    }

    /// <summary>
    /// Taken from the SceneMeshLoader in PostProcessApartment; ShowSpecialRoom does nothing while
    /// it is null.
    /// </summary>
    ApartmentTools.RoomManager roomMgr;

    /// <summary>
    /// Joint doors of the visible room group, rebuilt at the end of ShowRooms; the door look-at and
    /// walk-through methods expect it to be set.
    /// </summary>
    List<Transform> curJointDoorsList;
    ApartmentTools.DoorManager doorMgr;

    /// <summary>
    /// Room named by currentScene.SpecialRoom and found in PostProcessApartment; it stays null when
    /// no name is given or no child has that name.
    /// </summary>
    public Transform   specialRoom       { get; private set; }

    /// <summary>
    /// True whenever no special room was resolved, meaning the whole apartment is the subject.
    /// </summary>
    public bool IsSuite
    {
        get
        {
            return null == specialRoom;
        }
    }

    /// <summary>
    /// The PNG flag is static on the loader base class, so it must be set before any loader is
    /// created.
    /// </summary>
    void Awake()
    {
        SceneMeshLoaderBase.isPNGExt = true;

        escaped_jsonString_Start = string.Empty;
        runtimePreference = RunTimePreference.Instance;
        // A server address saved in PlayerPrefs overrides the built-in default, and serverPageBase
        // is copied from whichever of the two wins.
        string savedServer = PlayerPrefs.GetString(AppConstant.Test_ServerDefault);
        if (!string.IsNullOrEmpty(savedServer))
        {
            SimpleWebManager.SERVER_DEFAULT = savedServer;
        }
        runtimePreference.serverPageBase = SimpleWebManager.SERVER_DEFAULT;
        // Keeps serverPageBase in step whenever the default server changes later, for example when
        // OnReceiveCustomURL rewrites it.
        SimpleWebManager.onUpdateServerDefault += () =>
        {
            runtimePreference.serverPageBase = SimpleWebManager.SERVER_DEFAULT;
        };
        // Registers this object as the listener of that SceneManager type.
        SceneManager.listener = this;
        UIHelper.AdaptiveUI(UIHelper.perfectScreenWidth, UIHelper.perfectScreenHeight);
        UIViewManager.Instance.ViewOpening += Instance_ViewOpening;

        // Every log message, whatever its type, is logged again as an error with its condition,
        // stack trace and type.
        Application.RegisterLogCallback((condition, stackTrace, type) =>
        {
            Debug.LogError(string.Format("condition:{0} ; stackTrace:{1} ; Type:{2}", condition, stackTrace, type));
        });
    }

    /// <summary>
    /// Opens the home page in an unframed web view at startup.
    /// </summary>
    void Start()
    {
        var uiView = UIViewManager.Instance.GoTo<UIView_UniWebView>(SimpleWebManager.GetAbsUrl("/app/homepage/index"));
        uiView.HasFramed = false;
        //handle new comer

        if (string.IsNullOrEmpty(PlayerPrefs.GetString("App_NewComer")))
        {
            // The PlayerPrefs key holds an empty string until something stores a value, so the
            // start view appears on first run; destroyOldView false keeps the web view underneath.
            UIViewManager.Instance.GoTo<UIView_AppStart>("App_NewComer", destroyOldView: false); 
        }
    }

    /// <summary>
    /// Runs on every view opening: it frees unused assets and collects garbage, and enables the 3D
    /// main camera only for HUD views so full-screen UI views don't render the scene behind them.
    /// </summary>
    void Instance_ViewOpening(UIView view)
    {
        Resources.UnloadUnusedAssets();
        GC.Collect();

        if (view.IsHUD)
        {
            mainCamera.enabled = true;
        }
        else
        {
            mainCamera.enabled = false;
        }
    }

    public void SetDirectionalLights(bool enableFlag)
    {
        directionalLights.SetActive(enableFlag);
    }

    /// <summary>
    /// Order matters: references to the old scene are dropped first (skybox, loader, textures,
    /// downloads, material nodes), and only then are unused assets unloaded and garbage collected.
    /// </summary>
    public void CleanUpScene()
    {
        RenderSettings.skybox = null;
        // The loader component is removed immediately so that LoadScene can add a fresh one and
        // PostProcessApartment's GetComponent finds the new loader, not the old one.
        var loader = GetComponent<SceneMeshLoader>();
        if (null != loader)
        {
            DestroyImmediate(loader, true);
        }

        // Passes null when no apartment has been exported yet.
        RoomTextureManager.CleanUp(null == CurExportApartment ? null : CurExportApartment.gameObject);

        if (Singleton<DownloadManager>.IsExist)
        {
            var dlMgr = Singleton<DownloadManager>.Instance;
            dlMgr.Clear();
            Destroy(dlMgr.gameObject);
        }

        MaterialChangeNode.CleanUp();
        Tool_Misc.CleanUp();

        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Handles links aimed at the app; any URL whose host and port don't match the current server
    /// is ignored, and any exception in the body is caught and logged with the URL.
    /// </summary>
    internal void OnReceiveCustomURL(string url)
    {
        Debug.Log(url);

        try
        {
            Uri uri = new Uri(url);
            if (null != uri && IsShopServer(uri))
            {
                Dictionary<string, string> dict = null;
                // Substring(1) drops the leading "?" of the query before it is split into keys and
                // values.
                if (!string.IsNullOrEmpty(uri.Query))
                {
                    dict = uri.Query.Substring(1).ToDict();
                }
                
                // Scene-open request: it needs SCENEID, ARRANGESTEP and KEY; only then is the old
                // scene cleaned up and the credential and selected scheme stored.
                if (string.Equals(uri.LocalPath, "/Unity/Wapbrowser/Unityruntimeparam", StringComparison.OrdinalIgnoreCase))
                {
                    const string sceneIDKey = "SCENEID";
                    const string ARRANGESTEP_KEY = "ARRANGESTEP";
                    const string KEY_KEY = "KEY";

                    if (dict.ContainsKey(sceneIDKey) && dict.ContainsKey(ARRANGESTEP_KEY) && dict.ContainsKey(KEY_KEY))
                    {
                        CleanUpScene();
                        var sceneId = dict[sceneIDKey];
                        var arrangeStep = dict[ARRANGESTEP_KEY];
                        UserInfo.Inst.credentialToken = dict[KEY_KEY];
                        UserInfo.Inst.selectedScheme = sceneId;                        
                        UserInfo.Inst.selectedSchemeArrangeStep = arrangeStep;

                        SimpleWebManager.SERVER_DEFAULT = string.Format("http://{0}:{1}/", uri.Host, uri.Port != -1 ? uri.Port : 80);

                        escaped_jsonString_Start = string.Empty;
                        UIView_Main main = null;
                        // Any open main view is closed, and a new one is opened so it starts from
                        // the new scheme; escaped_jsonString_Start was cleared just before.
                        if (null != (main = UIViewManager.Instance.BackTo<UIView_Main>()))
                        {
                            main.Close();
                        }
                        UIViewManager.Instance.GoTo<UIView_Main>(destroyOldView: false);
                    }

                    else
                    {
                        Debug.Log("Key not found.");
                    }
                }
                else if (string.Equals(uri.LocalPath, "/Redirect", StringComparison.OrdinalIgnoreCase))
                {
                    const string TARGET_KEY = "TARGET";
                    // The unescaped TARGET must itself point at the current server before the app
                    // navigates to it.
                    if (dict.ContainsKey(TARGET_KEY) && IsShopServer(new Uri(WWW.UnEscapeURL(dict[TARGET_KEY]))))
                    {
                        UIView_UniWebView webView = null;
                        // Reuses an existing web view if BackTo finds one, otherwise opens a new
                        // one.
                        if (null == (webView = UIViewManager.Instance.BackTo<UIView_UniWebView>()))
                        {
                            webView = UIViewManager.Instance.GoTo<UIView_UniWebView>();
                        }
                        string target = WWW.UnEscapeURL(dict[TARGET_KEY]);                       
                        webView.Goto(target);
                    }
                }
                else if(string.Equals(uri.LocalPath, "/UpdateCredential", StringComparison.OrdinalIgnoreCase))
                {
                    const string KEY_KEY = "KEY";

                    if (dict.ContainsKey(KEY_KEY))
                    {
                        UserInfo.Inst.credentialToken = dict[KEY_KEY];
                    }
                }

                else if (string.Equals(uri.LocalPath, "/ClearCache", StringComparison.OrdinalIgnoreCase))
                {
                    Caching.CleanCache();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("fail to process url {0} : {1}", url, e.Message));
        }
    }

    static bool IsShopServer(Uri uri)
    {
        Uri server = new Uri(SimpleWebManager.SERVER_DEFAULT);
        return string.Equals(uri.Host, server.Host, StringComparison.OrdinalIgnoreCase) && (uri.Port != -1 ? uri.Port : 80) == server.Port;
    }

    /// <summary>
    /// Coroutine that applies one escaped JSON parameter set: unescape, parse with LitJson into
    /// RuntimeParams, copy preferences into runtimePreference, then start LoadScene; it yields once
    /// at the end.
    /// </summary>
    internal IEnumerator OnGetUnityRunTimeParam(string escaped_jsonString)
    {
        Debug.Log("escaped_jsonString: " + escaped_jsonString);

        string jsonString = WWW.UnEscapeURL(escaped_jsonString);
        Debug.Log("JSON: " + jsonString);

        var runtimeParams = LitJson.JsonMapper.ToObject<RuntimeParams>(jsonString);
        Assert.die(null != runtimeParams);

        Preferences cfgPreferences = runtimeParams.Preference;
        SceneInfo cfgInfo = runtimeParams.SceneInfo;

        runtimePreference.playMode = cfgInfo.SceneType;
        runtimePreference.webplayerVersion = cfgPreferences.WebplayerVersion;
        requestID = runtimeParams.RequestId;

        runtimePreference.furnitureBasePath = cfgPreferences.FurnitureBase;
        // When CustomConfig is set, the locally chosen display and cubemap settings win over the
        // server's values.
        if (!runtimePreference.CustomConfig)
        {
            runtimePreference.DisplayFurnitureTexture = cfgPreferences.DisplayFurnitureTexture;
            runtimePreference.DisplayRoomTexture = cfgPreferences.DisplayRoomTexture;
            runtimePreference.IsRealtimeCubemap = cfgPreferences.IsRealtimeCubemap;
        }

        runtimePreference.addiUnityFileBase = cfgPreferences.AddiUnityFileBase;
        runtimePreference.FurniturePreviewBase = cfgPreferences.FurniturePreviewBase;
        runtimePreference.OrphanVersion = cfgPreferences.OrphanVersion;

        // A ratio between -0.9 and about zero is replaced by a random value in [0.25, 0.5]: 0
        // gives, e.g., 0.37, while -1 and 0.5 are kept as they are.
        if (-0.9 < cfgPreferences.TextureResizeRatio
            && cfgPreferences.TextureResizeRatio < double.Epsilon)
        {
            runtimePreference.TextureResizeRatio = UnityEngine.Random.Range(0.25f, 0.5f);
        }
        else
        {
            runtimePreference.TextureResizeRatio = (float)cfgPreferences.TextureResizeRatio;
        }

        //------------------------------ Scene and Content ------------------------------
        //Scene:
        ArrangeStep = cfgInfo.ArrangeStep;
        
        // LoadScene only attaches and configures the loader; the apartment arrives later through
        // the listener callbacks in this class.
        LoadScene(cfgInfo);

        Tool_Misc.BrowserConsoleLog("escaped_jsonString: " + escaped_jsonString);
        yield return null;
    }

    /// <summary>
    /// Shows only the given rooms, which must all share the parent of showRooms[0], and hides the
    /// rest. It also opens the outer walls, doors and windows of the shown rooms, then refreshes
    /// the joint-door list. A null, empty or null-first array changes nothing.
    /// </summary>
    void ShowRooms(Transform[] showRooms, bool showOutWall = false, bool showOtherRoomsApartment = false)
    {
        if (null != showRooms && showRooms.Length > 0
            && null != showRooms[0])
        {
            roomsNames.Clear();

            // The parent of the first room is the room list, so every sibling gets a visibility
            // decision.
            Transform roomList = showRooms[0].parent;
            for (int i = 0; i < roomList.childCount; ++i)
            {
                Transform room = roomList.GetChild(i);
                // A room counts as shown when it is in showRooms, compared by reference.
                bool show = -1 != Array.IndexOf(showRooms, room);

                foreach (Transform subNode in room)
                {
                    // In this mode only other rooms' furniture is hidden; their wall nodes and
                    // every child of non-furniture nodes stay active, so the rest of the apartment
                    // stays visible around the chosen rooms.
                    if (showOtherRoomsApartment)
                    {
                        if (subNode.name == InteConstants.FURNITURES_NODE)
                        {
                            subNode.gameObject.SetActive(show);
                        }
                        else
                        {
                            if (subNode.name == InteConstants.WALL_NODE)
                            {
                                subNode.gameObject.SetActive(true);
                            }
                            //show all window
                            foreach (Transform wnd in subNode)
                            {
                                wnd.gameObject.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        if (subNode.name == InteConstants.WALL_NODE || subNode.name == InteConstants.FURNITURES_NODE)
                        {
                            //walls are now logical not cutter
                            subNode.gameObject.SetActive(show);
                        }                       
                        else
                        {
                            foreach (Transform wnd in subNode)
                            {
                                wnd.gameObject.SetActive(show);
                            }
                        }
                    }
                }
                if (show)
                {
                    roomsNames.Add(room.name);
                }
            }

            // Second pass over the chosen rooms only: outer wall parts, doors and windows.
            for (int i = 0; i < showRooms.Length; i++)
            {
                Transform room = showRooms[i];

                Transform outerWall = room.FindChild("OuterWall");
                if (null != outerWall)
                {
                    for (int j = outerWall.childCount - 1; j >= 0; --j)
                    {
                        Transform wall = outerWall.GetChild(j);
                        // An outer wall part stays active when showOutWall is set or when its name
                        // matches regx, e.g. "wall_3_10" is kept while "wall_3_1" is hidden.
                        wall.gameObject.SetActive(showOutWall || regx.IsMatch(wall.name));
                    }
                }

                // A room not known to roomMgr, or one without a door list, skips its doors and
                // windows too.
                int index = roomMgr.IndexOf(room);
                if (index < 0 || null == roomMgr.roomDoors[index])
                {
                    continue;
                }

                foreach(GameObject door in roomMgr.roomDoors[index])
                {
                    if (null == door)
                    {
                        Debug.LogError("door null !!");
                        continue;
                    }

                    door.SetActive(true);
                }

                foreach(var window in roomMgr.roomWindows[index])
                {
                    if (null != window)
                    {
                        window.SetActive(true);
                    }
                    else
                    {
                        Debug.LogError("roow window is null !");
                    }
                }
            }

            // Needs doorMgr, which PostProcessApartment creates.
            curJointDoorsList = doorMgr.GetJointDoorsTrans(showRooms);
        }
    }

    /// <summary>
    /// Switches the view to the group that contains room. The switch only happens when that group
    /// differs by reference from the one shown, or when forceShow is set; the group is looked up
    /// once for the comparison and again for the assignment.
    /// </summary>
    public void ShowSpecialRoom(Transform room, bool showOutWall = false, bool showOtherRoomsApartment = true, bool forceShow = false)
    {
        if (null != room && null != roomMgr)
        {
            if (showRoomsTrans != roomMgr.FindRoomGroup(room) || forceShow)
            {
                showRoomsTrans = roomMgr.FindRoomGroup(room);
                roomMgr.SwitchToRoomGroup(showRoomsTrans);
                ShowRooms(showRoomsTrans, showOutWall, showOtherRoomsApartment);
            }
        }
    }

    /// <summary>
    /// Widens the view to every child of the current room list; it needs a prior non-empty
    /// showRoomsTrans, and it hides other rooms' walls mode-free because showOtherRoomsApartment
    /// keeps its false default.
    /// </summary>
    public void ShowAllRooms(bool showOutWall = false)
    {
        if (null != showRoomsTrans)
        {
            Transform roomList = showRoomsTrans[0].parent;
            showRoomsTrans = roomList.Children();
            ShowRooms(showRoomsTrans, showOutWall);
        }
    }

    /// <summary>
    /// False when nothing has been shown yet or room is null.
    /// </summary>
    bool IsRoomShow(Transform room)
    {
        return null != showRoomsTrans && null != room && -1 != Array.IndexOf(showRoomsTrans, room);
    }

    /// <summary>
    /// Turns off the slicer child of each item under window frame, sill and door frame nodes in
    /// every room, looked up at the Apartment/rooms path; an apartment without that path is left
    /// untouched.
    /// </summary>
    void DisableWindowDoorSlicerNodes(Transform apartment)
    {
        Transform roomList = apartment.FindChild("Apartment/" + InteConstants.ROOMS_NODE);
        if (null != roomList)
        {
            for (int i = 0; i < roomList.childCount; ++i)
            {
                Transform room = roomList.GetChild(i);
                foreach (Transform content in room)
                {
                    string name = content.name;
                    if (name == "WindowFrame" ||
                        name == "Windowsill" ||
                        name == "Doorframe")
                    {
                        foreach (Transform item in content)
                        {
                            Transform slicer = item.FindChild(InteConstants.FURNITURE_SLICER);
                            if (null != slicer)
                            {
                                slicer.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disables every Light under the exported apartment; it does nothing before an apartment
    /// exists.
    /// </summary>
    void ShutDownApartmentLight()
    {
        if (null != CurExportApartment)
        {
            var lights = CurExportApartment.GetComponentsInChildren<Light>();
            foreach (var light in lights)
            {
                light.enabled = false;
            }
        }
    }

    /// <summary>
    /// Renderers with lightmapIndex -1 carry no baked lightmap, so they are moved, including
    /// inactive ones, to the layer of noLightMapLights.
    /// </summary>
    public void AdjustFurnitureLightMap(Transform tranFurniture)
    {
        Renderer[] rds = tranFurniture.GetComponentsInChildren<Renderer>(true);

        foreach (var rd in rds)
        {
            bool noLightMap = rd.lightmapIndex == -1;

            if (noLightMap)
            {
                rd.gameObject.layer = noLightMapLights.gameObject.layer;
            }
        }
    }

    /// <summary>
    /// FindObjectsOfType returns only active objects; the activeSelf check additionally skips
    /// wrappers whose own object is off.
    /// </summary>
    void AdjustAllFurnituresLightMap()
    {
        FurnitureDataWrapper[] fWrappers = UnityEngine.Object.FindObjectsOfType<FurnitureDataWrapper>();

        foreach (var wrapper in fWrappers)
        {
            Transform tranFurniture = wrapper.transform;

            if (tranFurniture.gameObject.activeSelf)
            {
                AdjustFurnitureLightMap(tranFurniture);
            }
        }
    }

    /// <summary>
    /// Asks the room manager for a start position and angles, with an offset for the two demo scene
    /// types.
    /// </summary>
    void SetFpsInitialPosition(Transform specialRoom)
    {
        if (null != CurExportApartment)
        {
            Vector3 pos = Vector3.zero;
            Vector3 angle = Vector3.zero;
            bool offsetFlag = currentScene.SceneType == SceneType.SingleStyleDemo || currentScene.SceneType == SceneType.DemoList;

            ApartmentTools.RoomManager.SetFpsInitialPosition(CurExportApartment, specialRoom, roomMgr, offsetFlag, ref pos, ref angle);

            var oldPos = FPSTrans.position;
            // Only x and z are taken, so the camera rig keeps its current height.
            var newPos = new Vector3(pos.x, oldPos.y, pos.z);
            FPSTrans.position = newPos;

            // The yaw (angle.y) goes to the X handle and the pitch (angle.x) to the Y handle, each
            // on its own transform.
            rotateXHandleTrans.localEulerAngles = new Vector3(0f, angle.y, 0f);
            rotateYHandleTrans.localEulerAngles = new Vector3(angle.x, 0f, 0f);
        }
        else
        {
            Debug.LogError("CurExportApartment null");
        }
    }

    /// <summary>
    /// Collects every furniture wrapper under the room list, inactive ones included, separates out
    /// those whose type is "Door" case-insensitively, and hands both lists to the door manager; it
    /// does nothing until showRoomsTrans is set.
    /// </summary>
    private void PushDoorsToRelativeDoorFrame(bool destroyAllFurnitureSlicerNode = true)
    {
        if (null != showRoomsTrans) //wait data callback
        {
            Transform curRoot = showRoomsTrans[0];
            // The first room may have been destroyed, which Unity's object bool check treats as
            // false.
            if (curRoot)
            {
                Transform root = curRoot.parent;

                var furnitures = root.GetComponentsInChildren<FurnitureDataWrapper>(true);
                List <Transform> separatedFurnitures = new List<Transform>(furnitures.Length + 1);
                List<Transform> doors = new List<Transform>(furnitures.Length / 3);

                string doorType = "Door";
                foreach (var dw in furnitures)
                {
                    var furniture = dw.transform;
                    separatedFurnitures.Add(furniture);

                    FurnitureData data = dw.fData;
                    if (null != data
                        && data.type.Equals(doorType, StringComparison.OrdinalIgnoreCase))
                    {
                        doors.Add(furniture);
                    }
                }

                //always do push...
                //we will move doors' door frame edge for empty doors
                ApartmentTools.DoorManager.PushDoorsToRelativeDoorFrame(separatedFurnitures, doors, doorMgr, destroyAllFurnitureSlicerNode);
            }
        }
    }

    /// <summary>
    /// Fills furniture into the shown rooms first, then runs the callback, then updates room
    /// textures, so the callback sees placed furniture but not final textures.
    /// </summary>
    public IEnumerator UpdateSceneContents(Action onSceneContentsLoaded = null)
    {
        SetDirectionalLights(true);

        // Uses the furnitureDatas stored by GetFurnitureDatas and the current showRoomsTrans.
        yield return StartCoroutine(RoomFurnitureManager.Instance.UpdateRoomsFurnitures(ShowRoomsTrans, furnitureDatas));
        if(null != onSceneContentsLoaded)
        {
            onSceneContentsLoaded();
        }
        yield return StartCoroutine(RoomTextureManager.Instance.UpdateRoomsTexture());
    }

    /// <summary>
    /// Final loading step: it starts UpdateSceneContents with a callback that fixes doors, ceiling,
    /// lightmap layers, cut colliders and lights before raising SceneLoaded.
    /// </summary>
    public void DoneLoading()
    {
        StartCoroutine(
            UpdateSceneContents(               
                () =>
                {
                    PushDoorsToRelativeDoorFrame(true);              

                    ApartmentTools.RoomManager.DisplayCeiling(true);

                    AdjustAllFurnituresLightMap();

                    ExportData[] exportNodes = FindObjectsOfType<ExportData>();
                    foreach (var e in exportNodes)
                    {
                        // Mesh colliders under cut export nodes that have a parent are turned off.
                        if (e.IsCut() && null != e.transform.parent)
                        {
                            MeshCollider[] cutColliders = e.GetComponentsInChildren<MeshCollider>();
                            int mc_len = cutColliders.Length;
                            for (int i = 0; i < mc_len; ++i)
                            {
                                cutColliders[i].enabled = false;
                            }
                        }
                    }

                    // UseRealtimeLight is always false here, so this branch always runs.
                    if (!UseRealtimeLight)
                    {
                        ShutDownApartmentLight();
                    }

                    if (null != SceneLoaded)
                    {
                        // A throwing subscriber is logged instead of ending the coroutine, so the
                        // texture update still runs afterwards.
                        try
                        {
                            SceneLoaded(currentScene);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                        }
                    }
                }
            )
        );
    }

    /// <summary>
    /// Stores the scene and attaches a new SceneMeshLoader filled from it and from
    /// runtimePreference; the loader reports back to this object through notifier. CleanUpScene
    /// should run before a second call so only one loader component exists.
    /// </summary>
    void LoadScene(SceneInfo useThisInfo)
    {
        currentScene = useThisInfo;

        Tools_ModelImporter.lightsOn = UseRealtimeLight;

        Debug.Log("ApartmentFileBase: " + currentScene.ApartmentFileBase);

        SceneMeshLoader loader = gameObject.AddComponent<SceneMeshLoader>();
        loader.addiUnityFileBase = runtimePreference.addiUnityFileBase;
        loader.apartmentFileBase = currentScene.ApartmentFileBase;
        loader.moveDoorWindowFrame = true;

        // Only the no-lightmap scene type turns on directional lights; every other type uses the
        // no-lightmap light set instead.
        bool hasLighting = currentScene.SceneType == SceneType.AutoArrangeNoLightMap;
        directionalLights.SetActive(hasLighting);
        noLightMapLights.SetActive(!hasLighting);
        loader.isLoadAllLight = true;

        // Single-style demos load the roughcast export file; all other types load the auto-baked
        // result.
        loader.arrangeFileName = currentScene.SceneType == SceneType.SingleStyleDemo ? InteConstants.EXPORT_ROUGHCAST : InteConstants.AUTO_BAKED_RESULT;
        loader.arrangeFileBase = currentScene.ArrangeBasePath;

        loader.furnitureBasePath = runtimePreference.furnitureBasePath;
        loader.designFileBase = currentScene.DesignFileBase;
        loader.originalStyle = currentScene.OriginalStyle;

        loader.webplayerVersion = runtimePreference.webplayerVersion.ToString();
        loader.arrangeVersion = currentScene.ArrangeVersion.ToString();
        loader.apartmentVersion = currentScene.ApartmentVersion.ToString();
        loader.skyBoxFileName = currentScene.SkyBoxFileName;
        loader.skyBoxVersion = currentScene.SkyBoxVersion.ToString();
        loader.orphanVersion = runtimePreference.OrphanVersion;

        loader.textureResizeRatio = -1f;

        // Without a skybox name, a default file is chosen by whether the room type is Combination,
        // and its version falls back to the webplayer version.
        if (string.IsNullOrEmpty(loader.skyBoxFileName))
        {
            if (currentScene.RoomType != RoomType.Combination)
            {
                loader.skyBoxFileName = "City0_Skybox.unity3d";
            }
            else
            {
                loader.skyBoxFileName = "Combination_City0_Skybox.unity3d";
            }
            loader.skyBoxVersion = loader.webplayerVersion;
        }

        loader.notifier = this;
    }

    /// <summary>
    /// Expects a FurnitureData array, keeps it for UpdateSceneContents, and registers the string
    /// form of every door-type entry with RoomsPossessions; null entries are skipped.
    /// </summary>
    public void GetFurnitureDatas(object datas)
    {
        furnitureDatas = datas as FurnitureData[];

        string doorType = "Door";

        List<string> possessions = new List<string>();
        for (int i = 0, datas_length = furnitureDatas.Length; i < datas_length; i++)
        {
            var data = furnitureDatas[i];

            if (null != data
                && data.type.Equals(doorType, StringComparison.OrdinalIgnoreCase))
            {
                possessions.Add(data.ToString());
            }
        }
        RoomsPossessions.AddPossessions(possessions);
    }

    /// <summary>
    /// Matches names such as "wall_7_9", "wall_7_10", "wall_7_13" or "wall_7_14" exactly;
    /// "wall_7_11" and "wall_7_100" don't match.
    /// </summary>
    private Regex regx = new Regex(@"^wall_\d+_(9|(10)|(13)|(14))$");

    #region SceneMeshLoadingListener

    public void StartLoading()
    {
    }

    /// <summary>
    /// progress updated
    /// </summary>
    /// <param name="progress"> 0 ... 1 </param>
    public void NotifyProgress(float progress)
    {
        // Forwards loader progress to the main progress bar.
        ProgressBarHandler.ShowProgress(progress, LoadingOptions.Main);
    }

    public void ClearMappingFiles()
    {
    }

    public void GrabRoomContentsToMapping(WWW www, int wwwIndex)
    {
    }

    #endregion

    /// <summary>
    /// Returns the previous door if it is still a joint door and is still looked at, so a door
    /// being aimed at is kept without a new search; otherwise the door manager searches all joint
    /// doors and fills enterPos.
    /// </summary>
    public Transform GetLookAtJointDoor(Vector3 pos, Ray ray, ref Vector3 enterPos, Transform lastLookAtDoor = null)
    {
        if (null != lastLookAtDoor && curJointDoorsList.Contains(lastLookAtDoor)
            && doorMgr.IsLookAt(lastLookAtDoor, pos, ray, ref enterPos))
        {
            return lastLookAtDoor;
        }

        Transform lookAt = doorMgr.GetLookAtJointDoor(curJointDoorsList, pos, ray, ref enterPos);

        return lookAt;
    }

    /// <summary>
    /// Only acts on a current joint door: it moves the camera to the entry point, finds the room
    /// below it, and switches to that room's group with outer walls shown; the room must be found.
    /// </summary>
    public void GoToOtherRoomThroughDoor(Transform door, Transform fpsTrans, Vector3 enterPos)
    {
        if (curJointDoorsList.Contains(door))
        {
            fpsTrans.position = enterPos;

            Ray ray = new Ray(enterPos, Vector3.down);
            Transform room = RoomHelper.DetectRoom(ray, "Floor", false, true);
            Assert.die(null != room);

            if (!IsRoomShow(room))
            {
                ShowSpecialRoom(room, true);
            }
        }
    }

    /// <summary>
    /// Detects the room under the FPS transform by casting downward; the result may be null.
    /// </summary>
    public Transform GetFPSRoom()
    {
        Transform room = null;
        Ray ray = new Ray(FPSTrans.position, Vector3.down);
        room = RoomHelper.DetectRoom(ray, "Floor", true, true);

        return room;
    }

    /// <summary>
    /// Runs once the apartment mesh exists. It keeps the apartment, takes roomMgr from the loader,
    /// disables slicers, resolves the special room, builds doorMgr, shows every room and then hides
    /// the apartment until SetInitialPosition.
    /// </summary>
    public void PostProcessApartment(Transform apartmentExport)
    {
        CurExportApartment = apartmentExport;

        // The loader must still be attached here; CleanUpScene removes it.
        SceneMeshLoader loader = GetComponent<SceneMeshLoader>();
        roomMgr = loader.roomMgr;

        DisableWindowDoorSlicerNodes(apartmentExport);

        var roomList = apartmentExport.FindChild("Apartment/" + InteConstants.ROOMS_NODE);
        // Find looks only at direct children of the room list.
        if (!string.IsNullOrEmpty(currentScene.SpecialRoom))
        {
            specialRoom = roomList.Find(currentScene.SpecialRoom);
        }

        doorMgr = new ApartmentTools.DoorManager(roomList, roomMgr);
        showRoomsTrans = roomList.Children();
        // All rooms are put into showRoomsTrans first, because ShowAllRooms needs a non-empty
        // array to find the room list.
        ShowAllRooms();

        if (null != CurExportApartment)
        {
            CurExportApartment.gameObject.SetActive(false);
        }
    }

    public void PostLoadingApartment()
    {
    }

    /// <summary>
    /// Reactivates the apartment hidden by PostProcessApartment before placing the camera and
    /// detecting the room it stands in; that room's group is then force-shown with outer walls and
    /// the rest of the apartment visible.
    /// </summary>
    public void SetInitialPosition()
    {
        if (null != CurExportApartment)
        {
            CurExportApartment.gameObject.SetActive(true);
        }

        SetFpsInitialPosition(null);

        ShowSpecialRoom(GetFPSRoom(), true, true, true);

        SetDirectionalLights(true);

    }

    /// <summary>
    /// Gathers FurnitureData from active wrappers that pass IsSelectable; the set removes
    /// duplicates when several wrappers share one data object.
    /// </summary>
    public HashSet<FurnitureData> GetSelectableFurniture()
    {
        FurnitureDataWrapper[] fWrappers = GameObject.FindObjectsOfType<FurnitureDataWrapper>();

        HashSet<FurnitureData> selectable = new HashSet<FurnitureData>();
        foreach (var wrapper in fWrappers)
        {
            if (Tool_Misc.IsSelectable(wrapper.fData))
            {
                selectable.Add(wrapper.fData);
            }
        }

        return selectable;
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method from builds where DEBUG is not
    /// defined; it logs the data of each non-null wrapper.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    void DumpNoMatchFurniture(FurnitureDataWrapper[] wrappers)
    {
        for (int i = 0; i < wrappers.Length; ++i)
        {
            if (null != wrappers[i])
            {
                Debug.Log(wrappers[i].fData);
            }
        }
    }

}
