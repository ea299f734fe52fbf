/*
 * Shows a zoomable map of buildings and lets the user open a per-building detail map of houses.
 * Loading starts with a server call that returns the map base path and version. A CSV describing
 * both maps is then fetched and parsed by MapBasicInfo, and only after that are the map images
 * downloaded and clickable icons placed from the CSV coordinates. A shared tick counter tags each
 * download so that only the newest one may update the view. Clicks go to other views, to a
 * building's detail map, or to a chosen house, and two-finger pinch events zoom the main map
 * around a captured focus point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brateza.UI.Core;
using System;
using Brateza.Web;
using Brateza.Extension.Unity;
using Brateza.Melmelio.Model;
using LitJson;
using Brateza;

public class UIView_House : Brateza.UI.Model.UIView
{
    public Transform btnGoBack;
    public Transform btnGoBackMainMap;
    public Transform btnGoUserSchemePage;     // “我的档案”按钮

    public GameObject goLoadingTip;

    public UITexture uiTextureMainMap;
    public UISprite sptMainMapIcon;
    /// <summary>
    /// Set to (-width/2, -height/2) of the main map when its image arrives; the zoom math measures
    /// focus points from this point.
    /// </summary>
    Vector3 mainMapNormalizedStartPos = Vector3.zero;
    Transform mainMapTrans;

    public UITexture uiTextureDetailMap;

    // 主视图中可标记的索引id
    public GameObject locateBuildingIconPre;
    public UILabel lblLocateBuildingNum;
    /// <summary>
    /// Building icons on the main map; OnClick tells a building click apart from other buttons by
    /// checking membership in this set.
    /// </summary>
    HashSet<Transform> locateRidgepoleIconSet = new HashSet<Transform>();

    public GameObject locateHouseIconPre;
    public UILabel lblBuildingName;
    /// <summary>
    /// House icons on the current detail map, each mapped to the house ID read from the CSV; the
    /// dictionary is rebuilt on every detail load.
    /// </summary>
    Dictionary<Transform, string> locateHouseDict = new Dictionary<Transform, string>();    

    public UISprite sptDetailMapIcon;

    /// <summary>
    /// Holds the URLs and the parsed CSV for both maps. The CSV text holds a main-map grid and a
    /// detail-map grid separated by a row of asterisks. Init must run before any lookup, and
    /// LockDetailMap must succeed before the Lock accessors are used.
    /// </summary>
    public class MapBasicInfo
    {
        /// <summary>
        /// A coordinate row holds two corner points (x, y, x, y) in fields 0 to 3. Field 5 holds
        /// the building name in the main grid and the house ID in the detail grid. Main-map items
        /// start at row 1.
        /// </summary>
        const int IndexLastCoord = 3;
        const int IndexBuildingIdx = 5;
        const int IndexHouseID = 5;
        const int MainMapItemStartIdx = 1;

        public string version = "1";
        public string mapBasePath = string.Empty;
        string mapInfoFile = "map.csv";             // 地图描述文件
        string mainMapName = "map.png";

        string[][] mainMapInfo;
        string[][] detailMapInfo;
        int startItemIdxInLock = -1;
        int endItemIdxInLock = -1;

        public int ItemNumInMainMap { get; set; }
        /// <summary>
        /// Counts the inclusive range, so start 5 and end 8 give 4 items.
        /// </summary>
        public int ItemNumInLockDetailMap { get { return endItemIdxInLock - startItemIdxInLock + 1; } }

        /// <summary>
        /// Each URL appends the version as a query, so version 3 gives map.csv?v3 and a new version
        /// changes the requested address.
        /// </summary>
        public string GetCSVInfoUrl() {
            return mapBasePath + mapInfoFile + string.Format("?v{0}", version);
        }

        public string GetMainMapUrl()
        {
            return mapBasePath + mainMapName + string.Format("?v{0}",version);
        }
        
        public string GetDetailMainUrl(int buildingIdx)
        {
            return mapBasePath + string.Format("{0}.png?v{1}", buildingIdx,version);
        }

        public void Init(string txt)
        {
            string splitToken = "************";
            // The separator must be found after position 0; otherwise neither grid is parsed and
            // both stay null.
            int splitIdx = txt.IndexOf(splitToken);
            if (splitIdx > 0)
            {
                string mainMapCsv = txt.Substring(0, splitIdx);
                mainMapInfo = CSVReader.SplitCsvGrid_noSkipEmptyCol(mainMapCsv, new[] { ',' });
                // Item count is the row count minus IndexLastCoord (3). A 13-row grid gives 10
                // items, read from rows 1 through 10 via MainMapItemStartIdx.
                ItemNumInMainMap = mainMapInfo.Length - IndexLastCoord;
                
                string detailMapCsv = txt.Substring(splitIdx + splitToken.Length);
                detailMapInfo = CSVReader.SplitCsvGrid_noSkipEmptyCol(detailMapCsv, new[] { ',' });
            }
        }

        /// <summary>
        /// Turns a row's first four fields into two corner points and negates y, so 100,200,160,260
        /// gives (100,-200) and (160,-260). A null row, or one with fewer than three fields, gives
        /// two zero vectors.
        /// </summary>
        Vector3[] GetLocalPos(string[] stringVal)
        {
            Vector3[] pos = new Vector3[] { Vector3.zero, Vector3.zero };
            if ( stringVal != null && stringVal.Length >= IndexLastCoord)
            {
                pos[0].x = Convert.ToInt32(stringVal[0]);
                pos[0].y = -Convert.ToInt32(stringVal[1]);
                pos[1].x = Convert.ToInt32(stringVal[2]);
                pos[1].y = -Convert.ToInt32(stringVal[3]);

            }
            return pos;
        }

        /// <summary>
        /// 返回在主视图中索引标记的左下和右上两个坐标
        /// </summary>
        public Vector3[] GetCoordInMainMap(int ItemIdxInMainMap)
        {
            // Item 0 maps to grid row 1, so row 0 is skipped.
            string[] item = mainMapInfo[ItemIdxInMainMap + MainMapItemStartIdx];
            return GetLocalPos(item);
        }

        public string GetItemBuildingIndexName(int ItemIdxInMainMap) 
        {
            string[] item = mainMapInfo[ItemIdxInMainMap + MainMapItemStartIdx];
            return item[IndexBuildingIdx];
        }

        /// <summary>
        /// Finds the block between a Begin building row whose second field equals buildingItemName
        /// (case-sensitive; the marker itself is matched ignoring case) and the next End building
        /// row, and stores the inclusive row range of its items. Begin at row 4 and End at row 9
        /// give start 5 and end 8. Both indexes are reset first, so a failed search returns false.
        /// </summary>
        public bool LockDetailMap(string buildingItemName)
        {
            startItemIdxInLock = -1;
            endItemIdxInLock = -1;

            int num = detailMapInfo.Length;
            string strMark_BeginBuilding = "Begin building";
            string strMark_EndBuilding = "End building";
            for (int i = 0; i < num; i++)
            {
                string[] item = detailMapInfo[i];
                if (item != null && item.Length > 1)
                {
                    if (string.Equals(item[0], strMark_BeginBuilding, StringComparison.OrdinalIgnoreCase)
                         && string.Equals(item[1], buildingItemName))
                    {
                        startItemIdxInLock = i + 1;
                    }

                    // End markers count only after a start has been found, so End rows of earlier
                    // blocks are ignored.
                    if (startItemIdxInLock > 0
                        && string.Equals(item[0], strMark_EndBuilding, StringComparison.OrdinalIgnoreCase))
                    {
                        endItemIdxInLock = i - 1;
                        break;
                    }
                }
            }

            bool getLock = !(startItemIdxInLock == -1 || endItemIdxInLock == -1);
            return getLock;
        }

        public Vector3[] GetCoordInLockDetailMap(int itemIdx)
        {
            // itemIdx is relative to the locked block: 0 reads the first row after the Begin
            // marker.
            string[] item = detailMapInfo[startItemIdxInLock + itemIdx];
            return GetLocalPos(item);
        }

        /// <summary>
        /// 返回详细视图中索引的名称，用于从服务器端拿详细信息
        /// </summary>
        public string GetHouseIDInLockDetailMap(int itemIdx)
        {
            string[] item = detailMapInfo[startItemIdxInLock + itemIdx];
            return item[IndexHouseID];
        }
    }

    MapBasicInfo basicInfo;
    /// <summary>
    /// Generation counter. Each map load captures ++tick, and its download callback applies results
    /// only if tick is unchanged, so a newer load or a return to the main map discards older
    /// downloads.
    /// </summary>
    int tick = 0;

    /// <summary>
    /// Hides both maps behind the loading tip, then starts the main-map load chain.
    /// </summary>
    public override void Load()
    {
        base.Load();
        PreLoadTexture();
        StartCoroutine(LoadMainMapTexture());
    }

    void PreLoadTexture()
    {
        goLoadingTip.SetActive(true);
        ShowMainMap(false);
        ShowDetailMap(false);
    }

    void ShowMainMap(bool isShow)
    {
        uiTextureMainMap.gameObject.SetActive(isShow);
        sptMainMapIcon.enabled = isShow;
    }

    void ShowDetailMap(bool isShow)
    {
        uiTextureDetailMap.gameObject.SetActive(isShow);
        lblBuildingName.enabled = isShow;
        sptDetailMapIcon.enabled = isShow;
    }

    /// <summary>
    /// Places the texture at local position (-width/2, height/2), so a 2000x1000 image goes to
    /// (-1000, 500). It then sizes the widget to the image, hides the loading tip and reveals the
    /// matching map.
    /// </summary>
    void OnLoadTexture(UITexture uiTexture, Texture2D tex2d)
    {
        int width = tex2d.width;
        int height = tex2d.height;

        goLoadingTip.SetActive(false);
        uiTexture.transform.localPosition = new Vector3(-width / 2, height / 2);
        uiTexture.mainTexture = tex2d;
        uiTexture.width = width;
        uiTexture.height = height;

        // 在后面显示
        if (uiTexture == uiTextureDetailMap)
        {
            ShowDetailMap(true);
        }
        else if (uiTexture == uiTextureMainMap)
        {
            ShowMainMap(true);            
        }
    }

    /// <summary>
    /// The two requests run in order because the CSV URL depends on the first reply. If the first
    /// reply fails or reports an error, version stays 1 and mapBasePath stays empty, so the CSV URL
    /// is just map.csv?v1. If the CSV request fails, Init never runs and the grids stay null.
    /// </summary>
    IEnumerator LoadMapBasicInfo()
    {
        basicInfo = new MapBasicInfo();

        //------ 拿到服务器上地图服务器的地址及配置文件（地图、图版坐标及其它细节信息）用于初始化地图
        // 拿服务器端的配置信息
        string urlValue = "Unity/Wapbrowser/GetMap";
        yield return StartCoroutine(SimpleWebManager.Request(urlValue, (txt) =>
        {
            if (txt != null)
            {
                JsonModel<AppMap> appMap = JsonMapper.ToObject<JsonModel<AppMap>>(txt);
                if (!appMap.IsError)
                {
                    AppMap m = appMap.Data;
                    basicInfo.version = m.Version;                          // 本地地图服务器版本  
                    // A slash is appended so that file names can be concatenated directly.
                    basicInfo.mapBasePath = m.MapBase + "/";
                }
            }
        }));

        // 拿到本地地图服务器的csv描述文件
        string mapInfoUrl = basicInfo.GetCSVInfoUrl();
        yield return StartCoroutine(SimpleWebManager.RequestAbsUrl(mapInfoUrl, (txt) =>
        {
            if (txt != null)
            {
                basicInfo.Init(txt);
            }
        }));
    }

    IEnumerator LoadMainMapTexture()
    {
        // Map info is fetched once per view and reused for later loads.
        if (null == basicInfo)
        {
            yield return StartCoroutine(LoadMapBasicInfo());
        }

        int curTick = ++tick;

        string loadURL = basicInfo.GetMainMapUrl();
        yield return StartCoroutine(Singleton<DownloadManager>.Instance.StartTasks(new string[] { loadURL }, (w, taskIndex) =>
        {
            if (w != null && curTick == tick)
            {
                OnLoadTexture(uiTextureMainMap, w.textureNonReadable);
                uiTextureMainMap.ResizeCollider();
                // For a 2000x1000 image this is (-1000, -500), the reference point used by
                // SetMainMapScale and GetMainMapFocus.
                mainMapNormalizedStartPos = new Vector3(uiTextureMainMap.width * -0.5f, uiTextureMainMap.height * -0.5f);

                mainMapTrans = uiTextureMainMap.transform;

                //------ 主视图中的索引标记
                Transform parentOfLocateIconTrans = locateBuildingIconPre.transform.parent;
                int num = basicInfo.ItemNumInMainMap;
                for (int i = 0; i < num; i++)
                {
                    Vector3[] pos = basicInfo.GetCoordInMainMap(i);
                    GameObject go = Instantiate(locateBuildingIconPre) as GameObject;
                    go.SetActive(true);

                    Transform t = go.transform;
                    t.parent = parentOfLocateIconTrans;
                    t.Reset();
                    // The icon sits at the midpoint of its two corners, so (100,-200) and
                    // (160,-260) give (130,-230). Icons use the template's parent so they share
                    // its coordinate space.
                    t.localPosition = (pos[0] + pos[1]) * 0.5f;
                    locateRidgepoleIconSet.Add(t);

                    // The building name becomes the icon's object name, which GetRidgepole later
                    // parses back as an integer.
                    SetBuilding(t, basicInfo.GetItemBuildingIndexName(i));
                }
            }
        }));
    }

    int GetRidgepole(Transform trans)
    {
        // Convert.ToInt32 throws a FormatException if the name is not numeric text.
        return Convert.ToInt32(trans.name);
    }

    void SetBuilding(Transform trans, string indexName) 
    {
        trans.name = indexName;
        // The label is found by the template label's name, so it must be a direct child of the
        // icon with that name.
        Transform lblTrans = trans.Find(lblLocateBuildingNum.name);
        if (lblTrans != null)
        {
            UILabel lbl = lblTrans.GetComponent<UILabel>();
            lbl.text = indexName;
        }
    }

    IEnumerator LoadDetailMapTexture(int index)
    {
        // 清除先前可能存在的索引标记
        var keys = locateHouseDict.Keys;
        foreach (var t in keys)
        {
            GameObject.Destroy(t.gameObject);
        }
        locateHouseDict.Clear();

        int curTick = ++tick;

        // 对后退按钮的显示
        btnGoBack.gameObject.SetActive(false);
        // While a detail map is shown, the back control returns to the main map instead of leaving
        // the view.
        btnGoBackMainMap.gameObject.SetActive(true);

        string loadURL = basicInfo.GetDetailMainUrl(index);
        // The detail block is looked up by the decimal text of the index, so the CSV Begin
        // building row must name it the same way.
        string strIndex = index.ToString();

        yield return StartCoroutine(Singleton<DownloadManager>.Instance.StartTasks(new string[] { loadURL }, (w, i) =>
        {
            if (w != null && curTick == tick)
            {
                OnLoadTexture(uiTextureDetailMap, w.textureNonReadable);
                lblBuildingName.text = string.Format("锦园 {0}栋", index);

                // 附加信息
                bool isLocked = basicInfo.LockDetailMap(strIndex);
                if (isLocked)
                {
                    int num = basicInfo.ItemNumInLockDetailMap;
                    Transform parentOfLocateIconTrans = locateHouseIconPre.transform.parent;

                    for (int j = 0; j < num; j++)
                    {
                        Vector3[] houseLabelPos = basicInfo.GetCoordInLockDetailMap(j);

                        GameObject go = Instantiate(locateHouseIconPre) as GameObject;
                        go.SetActive(true);
                        Transform t = go.transform;
                        t.parent = parentOfLocateIconTrans;
                        t.Reset();
                        t.localPosition = houseLabelPos[0];

                        UIWidget wt = t.GetComponent<UIWidget>();
                        // Icon size is the corner difference with the y sign restored, so
                        // (100,-200) to (160,-260) gives width 60 and height 60. The icon is
                        // positioned at the first corner.
                        Vector3 offset = houseLabelPos[1] - houseLabelPos[0];
                        wt.width = (int)(offset.x);
                        wt.height = (int)(-offset.y);

                        string houseId = basicInfo.GetHouseIDInLockDetailMap(j);
                        locateHouseDict.Add(t, houseId);
                    }
                }

                // 删除一些资源，以免内存溢出
                Resources.UnloadUnusedAssets();
            }
        }));
    }

    /// <summary>
    /// Dispatches a click by comparing the clicked transform with the known buttons and icon
    /// collections, in the order listed.
    /// </summary>
    public void OnClick()
    {
        Transform t = EventHelper.GetClickButton();
        if (null == t)
        {
            return;
        }

        if (t == btnGoBack)
        {
            UIViewManager.Instance.BackTo<UIView_Login>();
        }
        else if (t == btnGoUserSchemePage)
        {
            // A null result from SwitchTo is treated as the view not existing yet, so the view is
            // then created with GoTo.
            UIView_UserScheme sc = UIViewManager.Instance.SwitchTo<UIView_UserScheme>();
            if (sc == null)
            {
                UIViewManager.Instance.GoTo<UIView_UserScheme>();
            }

        }
        else if (locateRidgepoleIconSet.Contains(t))// 进入详细方案页面
        {
            // Hides both maps and shows the loading tip before the detail download starts.
            int indexRidgepole = GetRidgepole(t);
            PreLoadTexture();
            StartCoroutine(LoadDetailMapTexture(indexRidgepole));
        }
        else if (locateHouseDict.ContainsKey(t)) // 进入户型方案页面
        {
            // The house ID is passed on through UserInfo, and the house view opens without
            // destroying this one.
            UserInfo.Inst.selectedHouse = locateHouseDict[t];
            // 进入户型方案
            UIViewManager.Instance.GoTo<UIView_Scheme>(destroyOldView: false);
        }
        else if (t == btnGoBackMainMap)
        {
            ++tick; // 停止掉当前的请求
            btnGoBack.gameObject.SetActive(true);
            btnGoBackMainMap.gameObject.SetActive(false);
            goLoadingTip.SetActive(false);
            ShowMainMap(true);
            ShowDetailMap(false);
            // 放大恢复原位
            SetMainMapScale(Vector3.zero, 1f);
        }
    }

    void OnEnable()
    {
        SubscribeEvent();        
    }

    void OnDisable()
    {
        UnsubscribeEvent();
    }

    void OnDestroy()
    {
        // Unsubscribing again does no harm, because removing a handler that is not attached leaves
        // a C# event unchanged.
        UnsubscribeEvent();
    }

    void SubscribeEvent()
    {
        EasyTouch.On_PinchIn += On_PinchIn;
        EasyTouch.On_PinchOut += On_PinchOut;
        EasyTouch.On_TouchStart2Fingers += On_TouchStart2Fingers;
    }

    void UnsubscribeEvent()
    {
        EasyTouch.On_PinchIn -= On_PinchIn;
        EasyTouch.On_PinchOut -= On_PinchOut;
        EasyTouch.On_TouchStart2Fingers -= On_TouchStart2Fingers;
    }

    /// <summary>
    /// Captured when two fingers touch, so a whole pinch zooms around the same map point.
    /// </summary>
    Vector3 mainMapPinchFocusPos = Vector3.zero;
    void On_TouchStart2Fingers(Gesture gesture)
    {
        mainMapPinchFocusPos = GetMainMapFocus();
    }

    void On_PinchIn(Gesture gesture)
    {
        float pinchSpeed = 1;
        // The scale change per frame is the pinch delta times the frame time. Pinching in shrinks
        // the map and pinching out grows it; SetMainMapScale clamps both.
        float pinchDistance = Time.deltaTime * gesture.deltaPinch * pinchSpeed;
        float mainMapScaleTarget = mainMapTrans.localScale.x - pinchDistance;

        SetMainMapScale(mainMapPinchFocusPos, mainMapScaleTarget);
    }

    void On_PinchOut(Gesture gesture)
    {
        float pinchSpeed = 1;
        float pinchDistance = Time.deltaTime * gesture.deltaPinch * pinchSpeed;
        float mainMapScaleTarget = mainMapTrans.localScale.x + pinchDistance;

        SetMainMapScale(mainMapPinchFocusPos, mainMapScaleTarget);
    }

    /// <summary>
    /// Clamps scale to the range 1 to 6 and sets the position to (start - focus) * scale with y
    /// flipped. With focus zero and scale 1 on a 2000x1000 map this gives (-1000, 500), the same
    /// place OnLoadTexture uses. The parent panel's clip offset and position are reset so that only
    /// the map position sets the view.
    /// </summary>
    void SetMainMapScale(Vector3 focusPos, float scale)
    {
        scale = Mathf.Clamp(scale, 1, 6);

        mainMapTrans.localScale = Vector3.one * scale;
        Vector3 offset = (mainMapNormalizedStartPos - focusPos) * scale;
        mainMapTrans.localPosition = new Vector3(offset.x, -offset.y, 0);

        UIPanel uiPanel = mainMapTrans.GetComponentInParent<UIPanel>();
        uiPanel.clipOffset = Vector2.zero;
        uiPanel.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// 获取主视图上的图片放大倍数进的焦点
    /// </summary>
    /// <returns></returns>
    Vector3 GetMainMapFocus()
    {
        // Inverse of SetMainMapScale: adds the panel and map positions, flips y, divides by the
        // scale and subtracts the result from the start point. With the panel at zero, the map at
        // (-1000, 500) and scale 1, it returns zero.
        UIPanel uiPanel = mainMapTrans.GetComponentInParent<UIPanel>();
        Vector3 panelLocalPos = uiPanel.transform.localPosition;
        Vector3 mainMapLocalPos = panelLocalPos + mainMapTrans.localPosition;
        mainMapLocalPos.y = -mainMapLocalPos.y;
        float mapScale = mainMapTrans.localScale.x;
        Vector3 focusPos = mainMapNormalizedStartPos - mainMapLocalPos * (1.0f / mapScale);
        return focusPos;
    }
}
