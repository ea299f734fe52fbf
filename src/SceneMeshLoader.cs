/*
 * Loads one apartment scene as a single coroutine. Start builds a SceneMeshLoaderBase from the
 * public string fields and adds a DownloadManager. LoadApartment then runs a fixed chain of steps:
 * info JSON, first apartment file, shaders, cubemap, light cookies, arrangement, furniture data,
 * second apartment file, material changes and lightmap setup. Each step has loaderBase prepare a
 * URL list and passes it to downloadMgr.StartTasks, whose per-item callback writes results into
 * loaderBase or into this component's fields. StartNextLoading advances loadingStep, and Update
 * combines it with the download manager's percent to report progress. When the chain ends the
 * component destroys itself, and OnDestroy releases the download manager and the loader's objects.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Brateza;
using Brateza.Log;
using Brateza.Web;
using ApartmentTools.Lightmap;
using Brateza.Melmelio.Model;

public class SceneMeshLoader: MonoBehaviour
{
	/// <summary>
	/// Receives the start, progress, done and post-processing callbacks. PrepareLoadingApartment
	/// asserts it is set, and Update and LoadApartment call it with no null check.
	/// </summary>
	public SceneMeshLoadingListener notifier;

    //Loading files path
    public string arrangeFileBase;
    public string apartmentFileBase;
    public string furnitureBasePath;
    public string addiUnityFileBase;
    public string designFileBase;

    public string originalStyle;
    public string roomName;
    public string skyBoxFileName;

    //Loading file versions
    public string webplayerVersion;
    public string arrangeFileName;
    public string apartmentVersion;
    public string arrangeVersion;
	public string reArrangeVersion;
    public string skyBoxVersion;
    public int orphanVersion;//孤立 专用 version

    //Opt
    public bool moveDoorWindowFrame;
    public bool isLoadAllLight;

    /// <summary>
    /// Assigned from the processed first apartment file. LoadArrangeFile activates its GameObject
    /// and EndCollect receives it, so the first file must load before those steps.
    /// </summary>
    public Transform apartmentExport;//import components from apartment file

    //Valiable
    public ApartmentInfo apartmentInfo;
    /// <summary>
    /// Built in LoadApartmentFirstFile and later handed to the texture manager in
    /// PreLoadLightmapFiles.
    /// </summary>
    public ApartmentTools.RoomManager roomMgr;

    //Software settings (code edit)
    public float textureResizeRatio;

    /// <summary>
    /// Static, so it counts LoadApartment runs across all instances, one per run.
    /// </summary>
    public static int loadCount;
	/// <summary>
	/// Divides progress into tenths. StartNextLoading is called eleven times, so loadingStep ends
	/// at 10 on the skybox step, which the assert in Update still allows.
	/// </summary>
	private const int LoadingStepMax = 10;
    private int loadingStep;//每10%递进一次
	
	protected bool ManageTextureOn = true;
	private RoomTextureManager roomTextureMgr;

	/// <summary>
	/// Static, so shaders are fetched once per process and later loaders skip the download.
	/// </summary>
	static bool hasLoadShader = false;//program shaders borrow from unity
	
	/// <summary>
	/// Holds the URL lists and the processing code for every step; it is created in
	/// PrepareLoadingApartment and dropped in CleanUp.
	/// </summary>
	SceneMeshLoaderBase loaderBase;
	/// <summary>
	/// Called with the exception thrown while the arrangement file is processed.
	/// </summary>
	public Action<Exception> onArrangeFileFail;
	private DownloadManager downloadMgr;
	/// <summary>
	/// Bound to downloadMgr.getLoadPercent and called every frame by Update.
	/// </summary>
	private Func<float> getLoadingStepPercentFunc;
	
	// Use this for initialization
    void Start()
    {
        // Preparation must come first because every loading step uses loaderBase and downloadMgr.
        PrepareLoadingApartment();
        StartCoroutine(LoadApartment());
    }
	
	public virtual void PrepareLoadingApartment()
	{
        // All the public path and version fields are read here, so they must be set before Start
        // runs.
        loaderBase = new SceneMeshLoaderBase(arrangeFileBase, arrangeFileName, apartmentFileBase, furnitureBasePath, addiUnityFileBase, designFileBase, originalStyle, reArrangeVersion, skyBoxFileName, apartmentVersion, arrangeVersion, webplayerVersion, skyBoxVersion, roomName, textureResizeRatio, orphanVersion);

		Assert.die(notifier != null);

		if(ManageTextureOn)
		{
			roomTextureMgr = RoomTextureManager.Instance;
		}
		// Each loader adds its own DownloadManager component, which CleanUp destroys.
		downloadMgr = gameObject.AddComponent<DownloadManager>();
		getLoadingStepPercentFunc = downloadMgr.getLoadPercent;
		
	}
	public virtual IEnumerator LoadApartment()
	{
		// Static possessions and facade materials are cleared so data from a previous apartment
		// doesn't carry over; LoadApartmentInfoFile refills the possessions.
		RoomsPossessions.ClearAllPossessions();
		FacadeMaterial.ClearAllFacadeMaterials();
        ++loadCount;

        notifier.StartLoading();

        // A root left by an earlier load is destroyed, and one frame is yielded so Unity's
        // deferred Destroy completes before new objects are built.
        GameObject previousLoaded = GameObject.Find(InteConstants.ROOT_IN_SCENE);
		if(previousLoaded != null)
		{
            Destroy(previousLoaded);
            yield return null;		
        }
        // Drops lightmaps from the previous scene before new ones are set up.
        LightmapSettings.lightmaps = null;

        // Only the first step passes true, which resets loadingStep to 0.
        StartNextLoading("Load apartment Info file", true); 
        yield return StartCoroutine(LoadApartmentInfoFile());
        yield return null;
        
        StartNextLoading("Load apartment First file");
        yield return StartCoroutine(LoadApartmentFirstFile());
        yield return null;

        StartNextLoading("Load shaders");
        yield return StartCoroutine(LoadShaders());
        yield return null;

        StartNextLoading("Load the CubeMap pack");
        yield return StartCoroutine(LoadCubemap());
        yield return null;

		// Texture collection is opened here and closed after the second apartment file, so the
		// cookie, arrangement, furniture and second-file steps all fall inside it.
		if(roomTextureMgr) 
		{
			roomTextureMgr.BeginCollect();
		}
        StartNextLoading("Load the light_cookie pack");
        yield return StartCoroutine(LoadLightCookie());
        yield return null;

		StartNextLoading("Load the arrangement file");
        yield return StartCoroutine(LoadArrangeFile());
        yield return null;

       // Set after the arrangement file and before the furniture and second-file steps.
       SceneMeshLoaderBase.isPNGExt = -0.9 < textureResizeRatio;

       StartNextLoading("Load all the furniture's versions");
       yield return StartCoroutine(GetFurnitureVersions());

		StartNextLoading("Load apartment second file");
        yield return StartCoroutine(LoadApartmentSecondFile());
        yield return null;
		
		if(roomTextureMgr)
			roomTextureMgr.EndCollect(apartmentExport);
		
        yield return null;
        StartNextLoading("Load the changed material");
        yield return StartCoroutine(LoadChangeMaterial());
        yield return null;

        StartNextLoading("Load the light map file");
        yield return StartCoroutine(PreLoadLightmapFiles());
        yield return null;

        StartNextLoading("Load the skybox");
        yield return null;

        LogManager.AddLog("DestroyPrefabLikeGameObject");
        // Template objects are removed. Destroy(this) then triggers OnDestroy, which calls CleanUp
        // and runs DestroyPrefabLikeGameObject once more on the same loaderBase.
        loaderBase.DestroyPrefabLikeGameObject();
        notifier.DoneLoading();
        //after finish to load current apartment the ApartmentLoader should be
        //destroyied.
        Destroy(this);
    }
	
	/// <summary>
	/// Cleans up all loaded resources and game objects 
    /// (using Destroy) from previous load.
	/// 添加 清理之前加载过的资源
	/// </summary>
	public virtual void CleanUp()
	{
		// The null checks and the nulling of loaderBase mean a second call skips the parts already
		// released.
		roomTextureMgr = null;
		if( null != downloadMgr )
			Destroy(downloadMgr);
		
		if(loaderBase != null)
		{
			loaderBase.DestroyPrefabLikeGameObject();
			loaderBase = null;
		}
	}
    //销毁时清理
    void OnDestroy()
    {
		CleanUp();
    }
	
	//loading apartment info file
	protected IEnumerator LoadApartmentInfoFile()
    {
        loaderBase.PrepareApartmentInfoFile();
        // The callback runs once per downloaded item; a null www is skipped. The JSON text is
        // mapped to ApartmentInfo, and its possessions are registered.
        yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.apartmentInfoLoader,(www,i)=>{
            if(www != null)
            {
                this.apartmentInfo = LitJson.JsonMapper.ToObject<ApartmentInfo>(www.text);
                RoomsPossessions.AddPossessions(this.apartmentInfo); 
            } 
		}));
        // Later steps branch on whether apartmentInfo was filled: the RoomManager.Initialize
        // overload and the lightmap setup.
        if(this.apartmentInfo != null)
            Tool_Misc.BrowserConsoleLog(this.apartmentInfo.ToString());
        else
            Debug.LogError("Apartment info is null.");
    }

	//loading apartment file
	protected IEnumerator LoadApartmentFirstFile()
    {
        loaderBase.PrepareApartmentFirstFile();

		string apartmentFirstFileLog= "AparmentFirstFile: ";
		// Only the first URL is logged, and only when the list is not empty.
		if(loaderBase.apartmentLoader != null && loaderBase.apartmentLoader.Length > 0)
		{
			apartmentFirstFileLog += loaderBase.apartmentLoader[0];
		}
		Tool_Misc.BrowserConsoleLog(apartmentFirstFileLog);

        yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.apartmentLoader,(www,i)=>{
            if(www != null)
            {
                // The result is cast to LoadInfo, and -4097 is passed on as given.
                this.apartmentExport = loaderBase.ProcessApartmentFirstFile((LoadInfo)www,-4097);

				Transform roomsRoot = this.apartmentExport.FindChild("Apartment/" + InteConstants.ROOMS_NODE);
                this.roomMgr = new ApartmentTools.RoomManager();

                // The overload that takes ApartmentInfo is used when the info file was parsed;
                // otherwise the rooms are initialized from the node alone.
                if(this.apartmentInfo != null)
                    this.roomMgr.Initialize(roomsRoot,this.apartmentInfo);
                else
                    this.roomMgr.Initialize(roomsRoot);

                notifier.PostProcessApartment(this.apartmentExport);
            } 
		}));

    }

	//loading shader
    protected IEnumerator LoadShaders()
    {
        if(!hasLoadShader)
        {
            loaderBase.PrepareShaderLoader();
            yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.shaderLoader,(www,i)=>{
                // hasLoadShader is checked again inside the callback, so only the first result
                // with an asset bundle initializes ShaderManager.
                if(www != null && www.assetBundle != null && !hasLoadShader)
                {
                    ShaderManager.Init(www.assetBundle);
                    hasLoadShader = true;
                } 
			}));
        }
        yield return null;
    }

	//loading cube map file
    protected IEnumerator LoadCubemap()
    {
        // A cubemap dictionary filled by an earlier load is reused, and the download is skipped.
        if(Tools_ModelImporter.cubemapDict == null)
        {
            loaderBase.PrepareCubemapLoader();
            yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.cubemapLoader,(www,i)=>{
                // loaderBase is also checked for null before processing.
                if(www != null && loaderBase != null)
                {
                    loaderBase.ProcessCubemapFile((LoadInfo)www);
                } 
			}));
        }
        yield return null;
    }

	//加载灯的cookie贴图
	protected IEnumerator LoadLightCookie()
    {
		// As with cubemaps, a cookie dictionary that is already filled skips the download.
		if(Tools_ModelImporter.lightCookieDict == null)
        {
            loaderBase.PrepareLightCookieLoader();
            yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.lightCookieLoader,(www,i)=>{
                if(www != null)
                {
                   loaderBase.ProcessLightCookie((LoadInfo)www);
                } 
			}));
        }
        yield return null;
    }

	//loading arrange file
	protected IEnumerator LoadArrangeFile()
	{
		// Set only when processing finishes without an exception. The loop below waits on it, so
		// the following steps start only after a successful arrangement.
		bool arrangeFileGood = false;
		loaderBase.PrepareArrangeLoader();
		string arrangeFileLog = "ArrangeFile: Null";
		if(loaderBase.arrangeLoader != null && loaderBase.arrangeLoader.Length > 0)
		{
			arrangeFileLog = string.Format("ArrangeFile: {0}",loaderBase.arrangeLoader[0]);
		}
		Tool_Misc.BrowserConsoleLog(arrangeFileLog, true);
		yield return this.StartCoroutine(downloadMgr.StartTasks(loaderBase.arrangeLoader,(www,i)=>
        {//加载完成才执行
            if(www != null)//有可能加载失败
	        {
				try
				{
					// The apartment export must already be set by the first file, because it is
					// activated before the arrangement is applied.
					this.apartmentExport.gameObject.SetActive(true);
	            	loaderBase.ProcessArrangeFile((LoadInfo)www);
					if(notifier != null) {
						notifier.SetInitialPosition();
					}
					arrangeFileGood = true;
				}
				catch(Exception e)
				{
					if(onArrangeFileFail != null)
					{
						onArrangeFileFail(e);
					}
				}
			} 
		}));
		while(!arrangeFileGood)
		{
			yield return null;
		}
		Debug.Log("Done loading arrangement file");
	}
	
	protected IEnumerator GetFurnitureVersions()
	{
		bool waitForData = true;
		// Furniture data is requested for the names held in loaderBase.toLoadFurnitureNames. The
		// callback forwards the data to the notifier and clears waitForData, and the loop below
		// yields each frame until then.
		loaderBase.GetFurnitureDatas(loaderBase.toLoadFurnitureNames,(FurnitureData[] datas)=>{
			if(notifier != null) {
				notifier.GetFurnitureDatas(datas);
			}
			waitForData = false;
		},null);
		while(waitForData)//need to wait for database
		{
			yield return null;
		}
	}

	//loading furniture file
    protected IEnumerator LoadFurnitureFirstFile()
    {
        loaderBase.PrepareFurnitureFirstFileLoader();
        // The index i goes to the processing call so each result is matched with its furniture
        // entry.
        yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.furnitureLoader,(www,i)=>{
            if(www != null)
            {
                loaderBase.ProcessFurnitureFirstFile((LoadInfo)www,i,-4097);
            } 
		}));
    }

	//loading apartment file
    protected IEnumerator LoadApartmentSecondFile()
    {
        // The apartmentLoader array is reused after PrepareApartmentSecondLoader refills it.
        loaderBase.PrepareApartmentSecondLoader();
        yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.apartmentLoader,(www,i)=>{
            if(www != null)
            {
                loaderBase.ProcessApartmentSecondFile((LoadInfo)www);
            } 
		}));
    }

	//loading furniture second file
	protected IEnumerator LoadFurnitureSecondFile()
    {
        loaderBase.PrepareFurnitureSecondFileLoader();
        yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.furnitureLoader,(www,i)=>{
            if(www != null)
            {
                // An exception in one item is logged, and the remaining items still get processed.
                try
                {
                    loaderBase.ProcessFurnitureSecondFile((LoadInfo)www,i);
                }
                catch(Exception e)
                {
					Debug.Log("Import .second file wrong !!! Error : " + e.Message);
                }
            } 
		}));
	}
	
	protected IEnumerator LoadChangeMaterial()
	{
		// With a texture manager, wall color and material changes are handed to it; without one,
		// the change-material files are downloaded and applied.
		if(roomTextureMgr)
		{
			roomTextureMgr.OnImportWall(loaderBase.useForColorChange,loaderBase.useForMaterialChange);
			yield return null;
		}
		else
		{
	        loaderBase.PrepareChangeMaterialLoader();
	        yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.changeMaterialLoader,(www,i)=>{
	            if(www != null)
	            {
	                loaderBase.ProcessChangeMaterial((LoadInfo)www,i);
	            } 
	        }));
		}
	}

    protected IEnumerator PreLoadLightmapFiles()
    {
		// Nothing is downloaded here; the lightmap buffer is cleared and settings are passed on.
		// With a texture manager but no apartment info, IsUseBuffer keeps its previous value.
		LightmapSerializer.ClearBuffer();
		
		if(roomTextureMgr)
		{
			if(this.apartmentInfo != null)
			{
				LightmapSerializer.IsUseBuffer = false;
				// The manager gets the lightmap version and path, the apartment info and the room
				// manager.
				roomTextureMgr.lightmapVersion = loaderBase.GetLightmapVersion();
				roomTextureMgr.lightmapPath = loaderBase.GetLightmapPath();
				roomTextureMgr.apartmentInfo = this.apartmentInfo;
				roomTextureMgr.roomMgr = roomMgr;
				
			}
		}
		else
		{
			LightmapSerializer.IsUseBuffer = false;
		}
		
        yield return null;
    }
	
	
    protected IEnumerator LoadSkyBox()
    {
        // A skybox already set in RenderSettings is kept.
        if(RenderSettings.skybox == null)
        {
            //load skyBox arrangement file and import it
            loaderBase.PrepareSkyboxLoader();
            yield return StartCoroutine(downloadMgr.StartTasks(loaderBase.skyBoxLoader,(www,i)=>{
                if(www != null)
                {
                    loaderBase.ProcessSkybox((LoadInfo)www);
                } 
			}));
        }
        yield return null;
    }
	//记录一轮加载的信息
	private void StartNextLoading(string log="",bool isFirstLoading = false)
	{
		
		LogManager.AddLog(log);
		// The first call sets 0 and each later call adds one, e.g. the third call leaves 2.
		loadingStep = isFirstLoading ? 0 : ++loadingStep;//初始为 0
		// The download manager is cleared before each step's tasks start, and Update reads its
		// percent for the step in progress.
		downloadMgr.Clear();
		
	}


    #region Helper functions

    /// <summary>
    /// Attaches a FurnitureDataWrapper whose new FurnitureData copies the brand, type and prefab
    /// name; each call adds another component.
    /// </summary>
    public static void ProcessDataForSecondFile(GameObject actualGO,DataForSecondFile data)
    {
        FurnitureDataWrapper wrapper = actualGO.AddComponent<FurnitureDataWrapper>();
        FurnitureData fData = wrapper.fData = new FurnitureData();
		fData.brand = data.brand;
		fData.type = data.type;
        fData.prefabName = data.prefabName;
    }

	/// <summary>
	/// Same tagging as ProcessDataForSecondFile, but taking the values as separate strings.
	/// </summary>
	public static void ProcessU3DGameObject(GameObject go,string brand, string type, string prefabName)
	{
		FurnitureDataWrapper wrapper =  go.AddComponent<FurnitureDataWrapper>();
        FurnitureData fData = wrapper.fData = new FurnitureData();
		fData.brand = brand;
		fData.type = type;
        fData.prefabName = prefabName;
	}
	
	//加入rigidbody
    public static void PostProcessFurniture(GameObject actualGO)
    {
		// A kinematic body with rotation frozen; angularDrag copies drag, so both are 10.
		Rigidbody rigidbody = actualGO.AddComponent<Rigidbody>();
	    rigidbody.drag = 10;
	    rigidbody.angularDrag = rigidbody.drag;
	    rigidbody.isKinematic = true;
	    rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
    }


    #endregion
    
	void Update()
	{
		// Progress gives each step a tenth: with loadingStep 5 and a step percent of 0.4, it is
		// 5/10 + 0.4/10 = 0.54.
		Assert.die((loadingStep <= LoadingStepMax));//loadingStep本次的index init 0
		//根据当前DownloadManager的进度来增加percent的加载进度
		float loadingPercentage = 0f;
		float forStepPercent = getLoadingStepPercentFunc();
		loadingPercentage = (loadingStep / (float)SceneMeshLoader.LoadingStepMax) + (forStepPercent /(float)SceneMeshLoader.LoadingStepMax);
		notifier.NotifyProgress(loadingPercentage);
	}

	#region Static method for other loader using /*for room ....*/
	/// <summary>
	/// Loads the texture.
	/// </summary>
	/// <returns>The texture.</returns>
	/// <param name="pendingToLoadTexture">Pending to load texture.</param>
	/// <param name="allMaterialTexProperty">All material tex property.</param>
	/// <param name="materialWithErrorShader">Material with error shader.</param>
	/// <param name="useAfterTextureLoaded">Use after texture loaded.</param>
	/// <param name="versionString">Version string.</param>
	/// <param name="downloadManager">下载类型 版本 DownLoadManger TempDownLoadManager 可修改传入 </param>
	/// <param name="immediatelyUnloadUnused">If set to <c>true</c> immediately unload unused.</param>
	public static IEnumerator LoadTexture(HashSet<string> pendingToLoadTexture, Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty,
																				HashSet<Material> materialWithErrorShader, Dictionary<Material, List<Renderer>> useAfterTextureLoaded, string versionString,
																				DownloadManager downloadManager,GameObject startCoroutineGo = null, bool immediatelyUnloadUnused = false, bool calcPercentage = true)
	{
		// The prepare call fills two parallel arrays, so index i in the callback maps a download
		// back to its texture name.
		string[] pendingToLoadTextureArray = null;
		String[] textureLoader;
		SceneMeshLoaderBase.PrepareTextureLoader_static(pendingToLoadTexture, allMaterialTexProperty, materialWithErrorShader,
			useAfterTextureLoaded, versionString,out pendingToLoadTextureArray,out textureLoader);
		
		yield return downloadManager.StartCoroutine(downloadManager.StartWWWs(textureLoader,
		                                                                      (www,i)  =>
		                                                                      {
															// Results are processed only when startCoroutineGo
															// is given; with the default null the downloads
															// still run but nothing is applied.
															if(startCoroutineGo != null)
															{
																if(www != null && string.IsNullOrEmpty(www.error))
	                                                       		{
																	string pendingToLoadTextureStr = pendingToLoadTextureArray[i];
                                                            		SceneMeshLoaderBase.textureLoaded_static((LoadInfo)www, pendingToLoadTextureStr,
                                                              		allMaterialTexProperty, materialWithErrorShader, useAfterTextureLoaded);
																	// When requested, unused assets are unloaded and the
																	// GC is run after every single texture.
																	if(immediatelyUnloadUnused)
                                                            		{
																		Resources.UnloadUnusedAssets();  
																	    GC.Collect();
                                                            		}
                                                       			}
																else if(www != null)
																{
																	UnityEngine.Debug.LogError(string.Format("Download {0} Fail : {1}",textureLoader[i],www.error));
																}
																else
																{
																	UnityEngine.Debug.LogError(string.Format("Download {0} Fail : Null",textureLoader[i]));
																}
															}
														}
		                                  ));
		
	}
	
	
	
	public static IEnumerator LoadTexture(Transform[] currRoomGroups, DownloadManager downloadManager, GameObject startCoroutineGo = null, bool immediatelyUnloadUnused = false)
	{
		String[] textureLoader;
		// The URLs come from the given room groups, and each result is applied by index through
		// ProcessU3DTexture.
		SceneMeshLoaderBase.PrepareTextureLoader_RoomDepend_Static(currRoomGroups,out textureLoader);
		
		yield return downloadManager.StartCoroutine(downloadManager.StartWWWs(textureLoader,
		                (www,i)  =>
		{
													if(startCoroutineGo != null)
													{
														if(www != null && string.IsNullOrEmpty(www.error))
	                       								{
		                                                    SceneMeshLoaderBase.ProcessU3DTexture(www, i);
															if(immediatelyUnloadUnused)
		                                                    {
																Resources.UnloadUnusedAssets();  
															    GC.Collect();
		                                                    }
	                                                   }
														else if(www != null)
														{
															UnityEngine.Debug.LogError(string.Format("Download {0} Fail : {1}",textureLoader[i],www.error));
														}
														else
														{
															UnityEngine.Debug.LogError(string.Format("Download {0} Fail : Null",textureLoader[i]));
														}
													}
												}
		                                  ));
		
	}

	
	public static IEnumerator LoadTexture(HashSet<string> pendingToLoadTexture, 
	                                      Dictionary<string, List<MaterialTexProperty>> allMaterialTexProperty, 
	                                      HashSet<Material> materialWithErrorShader, 
	                                      Dictionary<Material, List<Renderer>> useAfterTextureLoaded, 
	                                      string versionString, 
	                                      GameObject startCoroutineGo = null, 
	                                      bool immediatelyUnloadUnused = false, 
	                                      bool calcPercentage = true)
	{
		string[] pendingToLoadTextureArray = null;
		String[] textureLoader;
		SceneMeshLoaderBase.PrepareTextureLoader_static(pendingToLoadTexture, allMaterialTexProperty, materialWithErrorShader, useAfterTextureLoaded, versionString,out pendingToLoadTextureArray,out textureLoader);
		
		yield return Singleton<DownloadManager>.Instance.StartCoroutine(Singleton<DownloadManager>.Instance.StartTasks(textureLoader,
		                                                                                                               (www,i) =>
		                                                                                                               {
																															     if(www != null)
		                                                                                                                 {
																																			string pendingToLoadTextureStr = pendingToLoadTextureArray[i];
																															        SceneMeshLoaderBase.textureLoaded_static((LoadInfo)www, pendingToLoadTextureStr, 
																															         allMaterialTexProperty, materialWithErrorShader, useAfterTextureLoaded);
																															     if(immediatelyUnloadUnused)
																															     {
																															          Resources.UnloadUnusedAssets();  
																															           GC.Collect();
																															                  }
																															            }
																														     }, iTween.Hash("coroutineGo", startCoroutineGo,
																															"calcPercentage", calcPercentage )));
		
	}
	#endregion


}
