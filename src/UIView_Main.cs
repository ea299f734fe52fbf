/*
 * Drives the landscape first-person apartment view. Load wires scene, loading-progress and map
 * events, then the LoadScene coroutine asks for mobile data consent when not on a local network
 * before fetching runtime parameters. When SimpleExperience raises SceneLoaded, gestures, the door
 * check and the map update are hooked, and the arrange and render buttons are set from the scene
 * type. Per-frame work runs through the onUpdate delegate, which OnUpdate invokes and to which
 * handlers are added and removed at run time. Tapping selects furniture, a long tap opens its
 * detail view, and looking at a joint door shows a button that moves the player through it.
 */
using AppModels;
using Brateza.Extension.Unity;
using Brateza.Globalization;
using Brateza.UI.Core;
using Brateza.UI.Model;
using Brateza.Web;
using Brateza.Melmelio.Enum;
using Brateza.Melmelio.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UIView_Main : UIView
{
    const string TIP_MODELING = "你已提交毛柸房制作申\n请，在此期间不可申请";
    /// <summary>
    /// TIP_ARRANGING and TIP_UNARRANGE_SOLUTION are the texts InitArrangeOrRenderState hands to
    /// DisableArrangeRoom.
    /// </summary>
    const string TIP_ARRANGING = "正在排家私，在此期间\n不可申请";
    const string TIP_UNARRANGE_SOLUTION = "此方案不具备套入功能";

    [SerializeField]
    private UILabel warningLabel;
    [SerializeField]
    private GameObject warningAreaGo;

    public Transform btnOpenDoor;

    public Transform btnGoBackPageScheme;

    public GameObject LoadingSceneTip;

    private SimpleExperience simpleExperience;
    private Camera mainCamera;
    private Transform FPSTrans;
    public TapHandler tapHandler;
    public PinchHandler pinchHandler;
    private bool shouldDetectFurniture;
    private Transform selectedFur;
    /// <summary>
    /// Per-frame callback chain invoked by OnUpdate; Load adds the one-shot
    /// InitOnceWhenEnterFPSScene, and simpleExperience_SceneLoaded adds the door test and the map
    /// update.
    /// </summary>
    private Action onUpdate;

    public Transform transPreEnterDetail;
    private GameObject goJoysticks;

    public ApartmentMap apartmentMap;
    /// <summary>
    /// Set by DisableArrangeRoom to the reason arranging is unavailable.
    /// </summary>
    private string tip_Arrange = string.Empty;

    public GameObject goMainMenusRoot;

    public Transform btnArrange;
    public Transform btnRender;

    /// <summary>
    /// True only when the current scene is one of the two auto-arrange scene types; set in
    /// InitArrangeOrRenderState.
    /// </summary>
    private bool isArrangeSolution = false;

    /// <summary>
    /// Wraps the shared DownloadManager flag, so LoadScene's wait loop ends as soon as the allow
    /// button sets it.
    /// </summary>
    private bool allowUseMobileNet {
        get { return DownloadManager.allowCarrierDataNetwork; }
        set { DownloadManager.allowCarrierDataNetwork = value; }
    }

    public GameObject goAllowUseMobileNetTip;
    public Transform btnAllowMobileNet;
    public Transform btnRejectMobileNet;

    public override bool IsHUD
    {
        get
        {
            return true;
        }
    }
    
    public override void Load()
    {
        base.Load();

        Screen.orientation = ScreenOrientation.Landscape;
        simpleExperience = SimpleExperience.staticMe;
        mainCamera = simpleExperience.mainCamera;       
        FPSTrans = simpleExperience.FPSTrans;
        
        goJoysticks = simpleExperience.goJoystickMainView;

        // Runs every frame until CurExportApartment is present, then removes itself.
        onUpdate += InitOnceWhenEnterFPSScene;

        RoomTextureManager.Instance.onTextureLoading += ProgressBarHandler.ShowProgress;
        // When lightmaps finish loading, the directional lights are turned off.
        RoomTextureManager.Instance.onLoadLightmapEnd += () => {
            simpleExperience.SetDirectionalLights(false);
        };
        RoomFurnitureManager.Instance.onFurnitureLoading += ProgressBarHandler.ShowProgress;

        simpleExperience.SceneLoaded += simpleExperience_SceneLoaded;

        // When the map moves the player, the visible rooms are recomputed around the player's
        // room; scene contents reload only if ShowRoomsTrans changed, found by comparing the value
        // before and after ShowSpecialRoom.
        apartmentMap.onFPSPosChange += () => {
            Transform fpsRoomTrans = simpleExperience.GetFPSRoom();
            var showSpecialRooms = simpleExperience.ShowRoomsTrans;
            simpleExperience.ShowSpecialRoom(fpsRoomTrans, showOutWall: true, showOtherRoomsApartment: true, forceShow: false);
            if (showSpecialRooms != simpleExperience.ShowRoomsTrans)
            {
                EnableProgressBar();
                StartCoroutine(SimpleExperience.staticMe.UpdateSceneContents());
            }
        };

        // Pinch and the main menus stay off until simpleExperience_SceneLoaded enables them.
        pinchHandler.enabled = false;
        goMainMenusRoot.SetActive(false);
        StartCoroutine(LoadScene());
    }

    /// <summary>
    /// On any connection other than a local area network (carrier data or none) the mobile-data
    /// flag is reset, the consent tip is shown and the coroutine yields each frame until
    /// btnAllowMobileNet sets the flag; btnRejectMobileNet closes the view instead.
    /// </summary>
    private IEnumerator LoadScene()
    {
        if (Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            allowUseMobileNet = false;
            goAllowUseMobileNetTip.SetActive(true);
            while (!allowUseMobileNet)
            {
                yield return null;            
            }
            goAllowUseMobileNetTip.SetActive(false);
        }

        yield return null;
        
        // A start JSON string already held by SimpleExperience is used once and then cleared, so a
        // later LoadScene fetches from the server instead.
        if (!string.IsNullOrEmpty(simpleExperience.escaped_jsonString_Start))
        {
            StartCoroutine(simpleExperience.OnGetUnityRunTimeParam(simpleExperience.escaped_jsonString_Start));
            simpleExperience.escaped_jsonString_Start = string.Empty;
        }
        else
        {
            // Requests parameters for the user's selected scheme, house and arrange step; the
            // callback starts parsing them and, if the tutorial PlayerPrefs key is empty or
            // missing, opens the tutorial view on top while keeping this one.
            SimpleWebManager.GetUnityRuntimeParam(this, UserInfo.Inst.selectedScheme, UserInfo.Inst.selectedHouse, UserInfo.Inst.selectedSchemeArrangeStep, escaped_jsonString => {            
                StartCoroutine(simpleExperience.OnGetUnityRunTimeParam(escaped_jsonString));
                
                // 新手导引
                if (string.IsNullOrEmpty(PlayerPrefs.GetString("Unity_Tutorial_NewComer")))
                {
                    UIViewManager.Instance.GoTo<UIView_AppStart>("Unity_Tutorial_NewComer", destroyOldView: false);
                }
            });
        }
    }

    /// <summary>
    /// Starts with arrange shown and render hidden. Auto-arrange scene types switch to the render
    /// button; otherwise a scene without a style template, or one whose ArrangeStep is Arranging,
    /// keeps the arrange button and records a tip. The checks run in this order, so a scene lacking
    /// a template gets that tip even while arranging.
    /// </summary>
    private void InitArrangeOrRenderState()
    {        
        btnArrange.gameObject.SetActive(true);
        btnRender.gameObject.SetActive(false);

        isArrangeSolution = false;
        if (simpleExperience.currentScene.SceneType == SceneType.AutoArrangeNoLightMap ||
            simpleExperience.currentScene.SceneType == SceneType.AutoArrange)
        {
            isArrangeSolution = true;
            SwitchToRenderableState();
        }
        else if (!simpleExperience.currentScene.HasStyleTemplate)
            DisableArrangeRoom(TIP_UNARRANGE_SOLUTION);
        else if (simpleExperience.ArrangeStep == ArrangeStep.Arranging)
            DisableArrangeRoom(TIP_ARRANGING);
    }
    
    private void SwitchToRenderableState()
    {
        btnArrange.gameObject.SetActive(false);
        btnRender.gameObject.SetActive(true);
    }

    /// <summary>
    /// Keeps the arrange button visible while storing the given reason in tip_Arrange.
    /// </summary>
    private void DisableArrangeRoom(string tip)
    {
        btnArrange.gameObject.SetActive(true);
        btnRender.gameObject.SetActive(false);
        tip_Arrange = tip;        
    }

    private void OnClickArrange()
    {
        string token = UserInfo.Inst.credentialToken;
        string sceneID = simpleExperience.currentScene.ID;
        // Example: token abc and scene 42 give
        // "/app/usercenter/apartmentmanage?token=abc&sceneID=42", which GetAbsUrl makes absolute
        // before it opens in the web view.
        string url = string.Format("{0}?token={1}&sceneID={2}", "/app/usercenter/apartmentmanage", token, sceneID);
        UIViewManager.Instance.GoTo<UIView_UniWebView>(SimpleWebManager.GetAbsUrl(url));
    }

    private void OnClickRender()
    {
        string token = UserInfo.Inst.credentialToken;
        string sceneID = simpleExperience.currentScene.ID;
        // The render request also carries the request ID held by SimpleExperience.
        string requestID = simpleExperience.requestID;
        string url = string.Format("{0}?token={1}&sceneID={2}&requestId={3}",
            "/app/scheme/applyLightmapRender", 
            token, 
            sceneID, 
            requestID);
        UIViewManager.Instance.GoTo<UIView_UniWebView>(SimpleWebManager.GetAbsUrl(url));        
    }

    /// <summary>
    /// Runs when SimpleExperience reports a loaded scene: hooks the tap gestures, adds the door
    /// test and map update to the per-frame chain, and shows the map and menus. A warning appears
    /// unless the furniture texture, room texture and realtime cubemap preferences are all on.
    /// </summary>
    private void simpleExperience_SceneLoaded(SceneInfo sceneInfo)
    {
        tapHandler.onTouchStart += OnTouchStart;
        tapHandler.onLongTapStart += OnLongTapStart;
        tapHandler.onLongTap += OnLongTap;
        tapHandler.onLongTapEnd += OnLongTapEnd;

        onUpdate += TestJointDoor;
        pinchHandler.enabled = true;

        apartmentMap.Init(simpleExperience.CurExportApartment);
        onUpdate += () => apartmentMap.OnUpdate();
        apartmentMap.Show(true);
        
        goMainMenusRoot.SetActive(true);
        InitArrangeOrRenderState();
        bool isFullyDisplayModel = RunTimePreference.Instance.DisplayFurnitureTexture && RunTimePreference.Instance.DisplayRoomTexture && RunTimePreference.Instance.IsRealtimeCubemap;
        if (!isFullyDisplayModel)
        {
            DisplayWarning(Language.GetLocalizeString("Warning.NoFullyDisplay"));
        }
    }

    public override void Show()
    {
        base.Show();

        Screen.orientation = ScreenOrientation.Landscape;
        // Joysticks appear only when an apartment is exported; the selection is cleared so no
        // highlight or detail hint carries over from before the view was hidden.
        goJoysticks.SetActive(simpleExperience.CurExportApartment != null);
        tapHandler.enabled = true;
        mainCamera.enabled = true;

        SetSelectedFurniture(null);
    }

    public override void Hide()
    {
        mainCamera.enabled = false;
        tapHandler.enabled = false;
        goJoysticks.SetActive(false);
        base.Hide();
    }

    /// <summary>
    /// Detaches the scene and furniture-progress handlers added in Load and clears the scene before
    /// the base cleanup.
    /// </summary>
    protected override void CleanUp()
    {
        simpleExperience.SceneLoaded -= simpleExperience_SceneLoaded;
        RoomFurnitureManager.Instance.onFurnitureLoading -= ProgressBarHandler.ShowProgress;
        simpleExperience.CleanUpScene();        
        base.CleanUp();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (onUpdate != null)
            onUpdate();
    }

    /// <summary>
    /// Polled each frame; once CurExportApartment is truthy it enables furniture picking, hides the
    /// loading tip, shows joysticks and camera, and unsubscribes itself so it runs only once.
    /// </summary>
    private void InitOnceWhenEnterFPSScene()
    {
        if (simpleExperience.CurExportApartment)
        {
            shouldDetectFurniture = true;
            LoadingSceneTip.SetActive(false);
            goJoysticks.SetActive(true);
            mainCamera.enabled = true;
            onUpdate -= InitOnceWhenEnterFPSScene;
        }
    }

    /// <summary>
    /// Highlights the furniture through CameraScript and remembers it for the long-tap handlers;
    /// null clears both and hides the detail hint.
    /// </summary>
    private void SetSelectedFurniture(Transform hitTrans)
    {       
        CameraScript.highlightObject = hitTrans;
        if (hitTrans == null)
        {
            transPreEnterDetail.gameObject.SetActive(false);
        }        
        selectedFur = hitTrans;
    }

    private void OnTouchStart(Gesture gesture)
    {       
        // Ignored until InitOnceWhenEnterFPSScene sets shouldDetectFurniture.
        if (!shouldDetectFurniture) return;

        FurnitureDataWrapper wrapper = null;
        var hitTrans = Tool_Misc.GetHitFurnitureTrans(mainCamera, Input.mousePosition, ref wrapper);
        // Only furniture whose data is a complete model and not hard decorative becomes selected;
        // any other hit, or a miss, clears the selection.
        if ((wrapper != null) && (wrapper.fData.Completemodel) && !wrapper.fData.isHardDecorative)
        {
            SetSelectedFurniture(hitTrans);
        }
        else
        {
            SetSelectedFurniture(null);
        }
    }

    private void OnLongTapStart(Gesture gesture)
    {       
        // The detail hint is placed at the touch point and shown only when something is selected.
        bool show = selectedFur != null;
        if (show)
        {
            transPreEnterDetail.localPosition = UIHelper.GetUILocalPos(Input.mousePosition);
        }
        transPreEnterDetail.gameObject.SetActive(show);
    }

    private void OnLongTap(Gesture gesture)
    {
        // Opens the detail view once the long tap has lasted over 0.6 seconds, reading the
        // FurnitureDataWrapper on the selected transform; this view stays underneath.
        if (gesture.actionTime > 0.6f && selectedFur != null)
        {
            var furnitureData = selectedFur.GetComponent<FurnitureDataWrapper>().fData;
            UIViewManager.Instance.GoTo<UIView_FurnitureDetail>(furnitureData, destroyOldView: false);
        }
    }

    private void OnLongTapEnd(Gesture gesture)
    {
        transPreEnterDetail.gameObject.SetActive(false);
    }

    public void OnClick()
    {
        // Dispatches by the clicked button's transform; clicks with no button are ignored.
        Transform button = EventHelper.GetClickButton();
        if (null == button)
        {
            return;
        }

        if (button == btnGoBackPageScheme)
        {
            // Back first leaves pinch enlargement if it is active; otherwise the camera is
            // switched off and Close runs after the ExecuteAfter delay.
            if (pinchHandler.isPinching)
            {
                pinchHandler.DisableEnlargeUI();
            }
            else
            {
                mainCamera.enabled = false;
                this.ExecuteAfter(1, () => {
                    Close();
                });
            }
        }
        else if (button == btnOpenDoor)
        {
            OpenDoor();
        }        
        else if (button == warningLabel.transform)
        {
            warningAreaGo.SetActive(false);
        }        
        else if(button == btnArrange)
        {
            OnClickArrange();
        }
        else if(button == btnRender)
        {
            OnClickRender();
        }
        else if(button == btnAllowMobileNet)
        {
            allowUseMobileNet = true;
        }
        else if(button == btnRejectMobileNet)
        {
            Close();
        }
    }

    /// <summary>
    /// Casts a ray through the screen centre, not the touch point, and asks SimpleExperience for a
    /// joint door in view, passing the previous door and updating enterPos by reference. The
    /// open-door button is toggled only when the looked-at door changes, and the Return key opens
    /// the door directly.
    /// </summary>
    private void TestJointDoor()
    {
        Vector3 fingerPos = Input.mousePosition;
        fingerPos = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        Ray ray = mainCamera.ScreenPointToRay(fingerPos);

        Transform lookAtDoor = simpleExperience.GetLookAtJointDoor(FPSTrans.position, ray, ref enterPos, jointDoorLookAt);
        if (lookAtDoor != null)
        {
            if (jointDoorLookAt != lookAtDoor)
            {
                jointDoorLookAt = lookAtDoor;
                btnOpenDoor.gameObject.SetActive(true);
            }

            if (UnityEngine.Input.GetKeyDown(KeyCode.Return))
            {
                OpenDoor();
            }
        }
        else
        {
            if (jointDoorLookAt != null)
            {
                btnOpenDoor.gameObject.SetActive(false);
                jointDoorLookAt = null;
            }
        }
    }

    /// <summary>
    /// Shows the message and hides the area after 15 seconds; tapping warningLabel hides it
    /// earlier.
    /// </summary>
    private void DisplayWarning(string warningMsg)
    {
        warningAreaGo.SetActive(true);
        warningLabel.text = warningMsg;
        this.ExecuteAfter(15f, () => {
            warningAreaGo.SetActive(false);
        });
    }
    
    /// <summary>
    /// Written by TestJointDoor: enterPos through its ref argument, jointDoorLookAt whenever the
    /// looked-at door changes.
    /// </summary>
    private Vector3 enterPos;
    private Transform jointDoorLookAt;
    /// <summary>
    /// Needs jointDoorLookAt and enterPos from the latest TestJointDoor call.
    /// </summary>
    private void OpenDoor()
    {
        Transform fpsTrans = simpleExperience.FPSTrans;
        // Moves the player through the door, then reloads scene contents for the new position.
        simpleExperience.GoToOtherRoomThroughDoor(jointDoorLookAt, fpsTrans, enterPos);

        EnableProgressBar();
        StartCoroutine(SimpleExperience.staticMe.UpdateSceneContents());
    }
        
    public void NotifyLoading(float percent, LoadingOptions loadingOptions)
    {
        // Forwards progress to the shared progress bar; once percent equals exactly 1 it removes
        // itself from onFurnitureLoading.
        ProgressBarHandler.ShowProgress(percent, loadingOptions);
        if (percent == 1)
        {
            RoomFurnitureManager.Instance.onFurnitureLoading -= NotifyLoading;
        }
    }

    void EnableProgressBar()
    {
    }
}
