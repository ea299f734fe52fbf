/*
 * Keeps an on-disk cache of scenes. Each cached scene is a JSON record under the persistent data
 * path holding its SceneInfo, the resource URLs it downloaded and its own relative path; one
 * shared preferences file sits beside them. CacheScene writes a placeholder record, then a hidden
 * loader component steps through a scene's download sequence and collects each fetched URL. The
 * loader reports progress to its own event; cacheLoader_Percentage forwards it to static
 * subscribers and, on reaching 1, rewrites the record with the collected URLs. Lookups and deletes
 * work on two in-memory lists filled from disk, whose indices must stay aligned.
 */
namespace Zaldaren.Cache
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using Brateza.Log;
    using Brateza.Web;
    using Brateza.Melmelio.Enum;
    using Brateza.Melmelio.Model;
    using LitJson;
    using UnityEngine;

    public class SceneManager
    {
        /// <summary>
        /// Relative to the persistent data path, which is how SaveCacheScene stores record paths.
        /// The two fields below are built from it, and static initializers run in text order, so it
        /// must stay declared above them.
        /// </summary>
        private static readonly string SUB_PATH = "Library/CacheScene/";


        private static readonly string SCENE_FOLDER = string.Format("{0}/{1}", Application.persistentDataPath,SUB_PATH);
        private static readonly string PREFERENCE_PATH = string.Format("{0}preference.json", SCENE_FOLDER);
        /// <summary>
        /// Parallel lists: entry i of sceneList is the SceneInfo of entry i of sceneCacheList, and
        /// the index from IndexOfCache is used on both.
        /// </summary>
        private static List<SceneInfo> sceneList = new List<SceneInfo>();
        private static List<SceneCacheModel> sceneCacheList = new List<SceneCacheModel>();
        public static SceneMeshLoadingListener listener;

        /// <summary>
        /// Static subscribers, fed only through cacheLoader_Percentage; the nested loader class has
        /// its own instance field with the same name.
        /// </summary>
        private static EventHandler<SceneEventArgs> percentageChanged;
        public static event EventHandler<SceneEventArgs> Percentage
        {
            // Synchronized on a static accessor makes the runtime lock on the type, so concurrent
            // subscribe and unsubscribe calls run one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                percentageChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                percentageChanged -= value;
            }
        }

        public static Preferences RuntimePreference
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs once before first use. It makes sure the cache folder exists, then loads
        /// preferences. Any read or parse failure, such as the file not existing on first run, is
        /// logged and replaced by a default Preferences, so RuntimePreference is never null
        /// afterwards.
        /// </summary>
        static SceneManager()
        {
            if (!Directory.Exists(SCENE_FOLDER))
            {
                Directory.CreateDirectory(SCENE_FOLDER);
            }
            try
            {
                using (StreamReader reader = new StreamReader(PREFERENCE_PATH))
                {
                    string config = reader.ReadToEnd();
                    RuntimePreference = JsonMapper.ToObject<Preferences>(config);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            if (RuntimePreference == null)
            {
                RuntimePreference = new Preferences();
            }
        }

        /// <summary>
        /// Immutable pair of the scene being cached and its progress; cacheLoader_Percentage treats
        /// a value of 1 or more as completion.
        /// </summary>
        public class SceneEventArgs : EventArgs
        {
            private SceneInfo sceneInfo;
            private float percentage;

            public SceneEventArgs(SceneInfo sceneInfo, float percentage)
            {
                this.sceneInfo = sceneInfo;
                this.percentage = percentage;
            }

            public SceneInfo Scene
            {
                get { return sceneInfo; }
            }

            public float Percentage
            {
                get { return percentage; }
            }
        }

        /// <summary>
        /// Scans the disk only when the lists are empty or refresh is true, so an empty cache
        /// folder is rescanned on every call. Each *.scene file, which excludes preference.json, is
        /// parsed into a record and appended to both lists in the same order. The returned array is
        /// a copy, so changing it leaves the cache untouched.
        /// </summary>
        public static SceneInfo[] GetAllCacheScene(bool refresh)
        {
            if (sceneList.Count == 0 || refresh)
            {
                sceneList.Clear();
                sceneCacheList.Clear();
                foreach (string path in Directory.GetFiles(SCENE_FOLDER, "*.scene"))
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        SceneCacheModel sceneCache = JsonMapper.ToObject<SceneCacheModel>(reader.ReadToEnd());
                        sceneCacheList.Add(sceneCache);
                        sceneList.Add(sceneCache.SceneInfo);
                    }
                }
            }
            return sceneList.ToArray();
        }

        /// <summary>
        /// Linear search for the first scene whose ID equals sceneID, skipping null entries;
        /// returns -1 when none matches. The index is valid for both internal lists as well as for
        /// the returned array.
        /// </summary>
        public static int IndexOfCache(string sceneID)
        {
            int index = -1;
            SceneInfo[] scenes = GetAllCacheScene(false);
            for (int i = 0; i < scenes.Length; i++)
            {
                SceneInfo scene = scenes[i];
                if (scene != null && string.Equals(sceneID, scene.ID))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        public static bool IsSceneCache(string sceneInfoID)
        {
            return IndexOfCache(sceneInfoID) >= 0;
        }

        public static SceneInfo GetCacheScene(string sceneID)
        {
            int index = IndexOfCache(sceneID);
            if (index >= 0)
            {
                return GetAllCacheScene(false)[index];
            }
            return null;
        }

        /// <summary>
        /// Removes the scene from both lists and deletes its record file, whose ModelPath is
        /// relative to the persistent data path. It then hands CacheManager every resource URL
        /// still held by the remaining cached scenes. Unknown IDs do nothing.
        /// </summary>
        public static void DeleteCacheScene(string sceneID)
        {
            int index = IndexOfCache(sceneID);
            if (index != -1)
            {
                string filePath = string.Empty;
                if (index < sceneList.Count)
                {
                    sceneList.RemoveAt(index);
                }
                if (index < sceneCacheList.Count)
                {
                    SceneCacheModel model = sceneCacheList[index];
                    filePath = string.Format("{0}/{1}", Application.persistentDataPath, model.ModelPath);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                    sceneCacheList.RemoveAt(index);
                }
                List<string> resources = new List<string>();
                for (int i = 0; i < sceneCacheList.Count; i++)
                {
                    resources.AddRange(sceneCacheList[i].ResourceURLs);
                }
                CacheManager.UpdateCacheInventoryStock(resources.ToArray());
            }
        }

        public static void DeleteCacheScene(SceneInfo sceneInfo)
        {
            DeleteCacheScene(sceneInfo.ID);
        }

        /// <summary>
        /// Shape of each .scene JSON file. ModelPath is the record's own location relative to the
        /// persistent data path, e.g. Library/CacheScene/abc.scene for scene ID abc.
        /// </summary>
        private class SceneCacheModel
        {
            public SceneInfo SceneInfo
            {
                get;
                set;
            }

            public List<string> ResourceURLs
            {
                get;
                set;
            }

            public string ScenePreviewUrl
            {
                get;
                set;
            }

            public string ModelPath
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Creates or updates the record for sceneInfo and writes it to disk, overwriting any
        /// earlier file. An existing record keeps its SceneInfo and path and only takes the new URL
        /// list. A missing one is built with the path SUB_PATH + ID + .scene and appended to both
        /// lists.
        /// </summary>
        private static void SaveCacheScene(SceneInfo sceneInfo, List<string> urls)
        {
            SceneCacheModel model = null;
            string path = string.Empty;
            int index = IndexOfCache(sceneInfo.ID);
            if (index >= 0)
            {
                model = sceneCacheList[index];
                if (model != null)
                {
                    model.ResourceURLs = urls;
                    path = sceneCacheList[index].ModelPath;
                }
                else
                {
                    // A null slot is dropped so that a fresh record is built and appended below.
                    sceneCacheList.RemoveAt(index);
                }
            }
            if (model == null)
            {
                path = string.Format("{0}{1}.scene", SUB_PATH, sceneInfo.ID);
                model = new SceneCacheModel();
                model.SceneInfo = sceneInfo;
                model.ModelPath = path;
                model.ResourceURLs = urls;
                sceneCacheList.Add(model);
                sceneList.Add(sceneInfo);
            }
            // Example: ModelPath Library/CacheScene/abc.scene becomes
            // persistentDataPath/Library/CacheScene/abc.scene. The folder is created first in case
            // it no longer exists.
            path = string.Format("{0}/{1}", UnityEngine.Application.persistentDataPath, model.ModelPath);
            string folder = System.IO.Path.GetDirectoryName(path);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                writer.Write(JsonMapper.ToJson(model));
            }
        }

        /// <summary>
        /// Hidden component that replays a scene's load sequence only to learn which URLs it
        /// fetches. Its fields must be set before Start runs; Unity calls Start after AddComponent
        /// has returned, so the assignments in CacheScene arrive in time.
        /// </summary>
        private class SceneCacheLoader : MonoBehaviour
        {
            /// <summary>
            /// Inside this class percentageChanged names the instance field, not the outer static
            /// one, so subscribers added here hear only this loader.
            /// </summary>
            public event EventHandler<SceneEventArgs> Percentage
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add
                {
                    percentageChanged += value;
                }

                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
                {
                    percentageChanged -= value;
                }
            }

            internal SceneInfo Scene
            {
                get;
                set;
            }
            internal List<string> sceneUrlList = new List<string>();
            /// <summary>
            /// Number of progress steps: CacheApartment calls StartNextLoading thirteen times,
            /// numbering the steps 0 to 12.
            /// </summary>
            private const int LoadingStepMax = 13;
            public string arrangeFileBase;
            public string apartmentFileBase;
            public string furnitureBasePath;
            public string addiUnityFileBase;
            public string designFileBase;
            public string originalStyle;
            public string roomName;
            public string skyBoxFileName;
            public string webplayerVersion;
            public string arrangeFileName;
            public string apartmentVersion;
            public string arrangeVersion;
            public string reArrangeVersion;
            public string skyBoxVersion;
            public int orphanVersion;
            private ApartmentInfo apartmentInfo;
            private ApartmentTools.RoomManager roomMgr;
            private int loadingStep;
            private SceneMeshLoaderBase loaderBase;
            private DownloadManager downloadManager;
            private bool isLoadingDone;
            private float lastPercentageTimeStamp;
            private EventHandler<SceneEventArgs> percentageChanged;

            /// <summary>
            /// Builds the loader from the fields copied in by CacheScene, with 1f as a fixed
            /// argument, then starts the download sequence.
            /// </summary>
            private void Start()
            {
                loaderBase = new SceneMeshLoaderBase(
                    arrangeFileBase,
                    arrangeFileName,
                    apartmentFileBase,
                    furnitureBasePath,
                    addiUnityFileBase,
                    designFileBase,
                    originalStyle,
                    reArrangeVersion,
                    skyBoxFileName,
                    apartmentVersion,
                    arrangeVersion,
                    webplayerVersion,
                    skyBoxVersion,
                    roomName,
                    1f,
                    orphanVersion);
                StartCoroutine(CacheApartment());
            }

            /// <summary>
            /// Runs each stage in turn: prepare the loader's URL set, download it through a
            /// DownloadManager with CacheUrl turned on, and in the callback add the URL of each
            /// non-null result to sceneUrlList. That list is saved as the scene's resources once
            /// progress reaches 1. The yield return null lines give up a frame between stages.
            /// </summary>
            public IEnumerator CacheApartment()
            {
                sceneUrlList.Clear();
                downloadManager = gameObject.AddComponent<DownloadManager>();
                downloadManager.CacheUrl = true;

                StartNextLoading("Load apartment Info file", true);
                loaderBase.PrepareApartmentInfoFile();

                yield return StartCoroutine(downloadManager.StartTasks(loaderBase.apartmentInfoLoader,
                    delegate(byte[] bytes, int i)
                    {
                        if (bytes != null)
                        {
                            // Parsed here because later stages read its MarkerInfos, RoomGroups
                            // and Separator; if this download yields nothing, the stages that need
                            // it are skipped.
                            apartmentInfo = JsonMapper.ToObject<ApartmentInfo>(System.Text.Encoding.UTF8.GetString(bytes));
                            string url = loaderBase.apartmentInfoLoader[0];
                            sceneUrlList.Add(url);
                        }
                    }));

                yield return null;

                StartNextLoading("Load apartment First file", false);
                loaderBase.PrepareApartmentFirstFile();
                string apartmentFirstFileLog = "AparmentFirstFile: ";
                if ((loaderBase.apartmentLoader != null) && loaderBase.apartmentLoader.Length > 0)
                {
                    apartmentFirstFileLog += loaderBase.apartmentLoader[0];
                }
                Tool_Misc.BrowserConsoleLog(apartmentFirstFileLog);
                
                yield return StartCoroutine(downloadManager.StartTasks(loaderBase.apartmentLoader,
                    delegate(byte[] bytes, int i)
                    {
                        if (bytes != null)
                        {
                            sceneUrlList.Add(loaderBase.GetApartmentFileURL(true));
                        }
                    }));

                yield return null;
                yield return null;

                StartNextLoading("Load shaders", false);
                loaderBase.PrepareShaderLoader();
                yield return StartCoroutine(downloadManager.StartTasks(loaderBase.shaderLoader,
                    delegate(byte[] bytes, int i)
                    {
                        if (bytes != null)
                        {
                            sceneUrlList.Add(loaderBase.GetShaderFileURL());
                        }
                    }));

                StartNextLoading("Load the CubeMap pack", false);
                // Skipped when the cubemap pack is already held in memory, and then its URL is not
                // recorded; the light cookie and skybox stages below follow the same rule.
                if (Tools_ModelImporter.cubemapDict == null)
                {
                    loaderBase.PrepareCubemapLoader();
                    yield return StartCoroutine(downloadManager.StartTasks(loaderBase.cubemapLoader,
                        delegate(byte[] bytes, int i)
                        {
                            if (bytes != null)
                            {
                                sceneUrlList.Add(loaderBase.GetCubemapFileURL());

                            }
                        }));
                }

                StartNextLoading("Load the light_cookie pack", false);
                if (Tools_ModelImporter.lightCookieDict == null)
                {
                    loaderBase.PrepareLightCookieLoader();
                    yield return StartCoroutine(downloadManager.StartTasks(loaderBase.lightCookieLoader,
                        delegate(byte[] bytes, int i)
                        {
                            if (bytes != null)
                            {
                                sceneUrlList.Add(loaderBase.GetLightCookieURL());

                            }
                        }));
                }

                // Collects each distinct furniture marker across all rooms, with the separator
                // replaced by a slash. For example, with separator | the marker a|b appearing in
                // two rooms gives one entry a/b. Null room entries are skipped.
                if (apartmentInfo != null && null != apartmentInfo.MarkerInfos)
                {
                    List<string> furnitureMarkerList = new List<string>();
                    var roomCount = apartmentInfo.MarkerInfos.Length;

                    for (int i = 0; i < roomCount; ++i)
                    {
                        if (apartmentInfo.MarkerInfos[i] == null)
                            continue;
                        var furnitureCount = apartmentInfo.MarkerInfos[i].Length;
                        for (int j = 0; j < furnitureCount; ++j)
                        {
                            string markerString = apartmentInfo.MarkerInfos[i][j].Replace(apartmentInfo.Separator, "/");
                            if (furnitureMarkerList.IndexOf(markerString) == -1)
                            {
                                furnitureMarkerList.Add(markerString);
                            }
                        }
                    }

                    loaderBase.toLoadFurnitureNames = furnitureMarkerList.ToArray();
                    loaderBase.toLoadFurnitureCnt = loaderBase.toLoadFurnitureNames.Length;
                }

                StartNextLoading("Load the arrangement file", false);
                bool arrangeFileGood = false;
                loaderBase.PrepareArrangeLoader();
                string arrangeFileLog = "ArrangeFile: ";
                if ((loaderBase.arrangeLoader != null) && loaderBase.arrangeLoader.Length > 0)
                {
                    arrangeFileLog += loaderBase.arrangeLoader[0];
                }
                Tool_Misc.BrowserConsoleLog(arrangeFileLog, true);
                // arrangeFileGood turns true if any download in this set returns bytes.
                yield return StartCoroutine(downloadManager.StartTasks(loaderBase.arrangeLoader,
                    delegate(byte[] bytes, int i)
                    {
                        if (bytes != null)
                        {
                            sceneUrlList.Add(loaderBase.arrangeLoader[i]);
                            arrangeFileGood = true;
                        }
                    }));

                // With no arrangement file the coroutine stops here. No final 1.0 progress is
                // sent and the resource list is never saved; the loader and its downloads are
                // destroyed.
                if (!arrangeFileGood)
                {
                    Destroy(gameObject);
                    yield break;
                }
                Debug.Log("Done loading arrangement file");

                #region Process Furniture Datas
                bool waitForData = true;
                // Checks once per frame until GetFurnitureDatas invokes its callback; the
                // coroutine stays in this loop until then.
                loaderBase.GetFurnitureDatas(loaderBase.toLoadFurnitureNames,
                    (datas) => { waitForData = false; }
                , null);


                while (waitForData == true)
                    yield return null;
                #endregion
                #region Load Furniture First Files
                StartNextLoading("Load all the furniture prefab's first file", false);
                LogManager.AddLog("ProcessFurnitureFirstFile");
                loaderBase.PrepareFurnitureFirstFileLoader();
                yield return StartCoroutine(downloadManager.StartTasks(loaderBase.furnitureLoader,
                    delegate(byte[] bytes, int i)
                    {
                        if (bytes != null)
                        {
                            sceneUrlList.Add(loaderBase.furnitureLoader[i]);
                        }
                    }));
                yield return null;
                yield return null;
                #endregion

                #region Load Apartment Second File
                StartNextLoading("Load apartment second file", false);
                loaderBase.PrepareApartmentSecondLoader();

                // Reuses apartmentLoader, now filled by PrepareApartmentSecondLoader, and passes
                // the bytes to loaderBase before recording the URL.
                yield return StartCoroutine(downloadManager.StartTasks(loaderBase.apartmentLoader,
                    delegate (byte[] bytes, int i) {
                        if (bytes != null) {
                            loaderBase.ProcessApartmentSecondFile(bytes);
                            sceneUrlList.Add(loaderBase.GetApartmentFileURL(false));
                        }
                    }));
                
                yield return null;
                yield return null;
                #endregion

                #region Load Furniture Second Files
                StartNextLoading("Load all the furniture prefab's second file", false);
                loaderBase.PrepareFurnitureSecondFileLoader();

                yield return StartCoroutine(downloadManager.StartTasks(loaderBase.furnitureLoader,
                    delegate(byte[] bytes, int i)
                    {
                        sceneUrlList.Add(loaderBase.furnitureLoader[i]);
                    }));
                #endregion

                #region Load Furniture Json Files
                StartNextLoading("Load all the furniture prefab's json file", false);
                loaderBase.PrepareFurnitureJsonFileLoader();

                yield return StartCoroutine(downloadManager.StartTasks(loaderBase.furnitureLoader,
                    delegate(byte[] bytes, int i)
                    {
                        if (bytes != null)
                        {
                            sceneUrlList.Add(loaderBase.furnitureLoader[i]);
                            try
                            {
                                // A furniture JSON file that fails to process is logged with its
                                // index and URL and then skipped, so the remaining stages still
                                // run.
                                loaderBase.ProcessFurnitureJsonFile(System.Text.Encoding.UTF8.GetString(bytes), i);
                            }
                            catch (Exception e)
                            {
                                LogManager.Log(string.Format("Fail to Process #{0} {1}:{2}",i, loaderBase.furnitureLoader[i], e.Message));
                            }
                        }
                    }));
                
                yield return null;
                yield return null;
                #endregion

                #region Load Common Textures
                StartNextLoading("Load normal texture", false);
                // Copied into an array so that the callback's index i can be mapped back to the
                // texture URL.
                int count = loaderBase.pendingToLoadTexture.Count;
                string[] toLoadTheseTextures = new string[count];
                int index = 0;
               
                foreach (string item in 
                                loaderBase.pendingToLoadTexture) {
                    toLoadTheseTextures[index++] = item;
                }

                

                yield return StartCoroutine(downloadManager.StartTasks(toLoadTheseTextures,
                    delegate(byte[] bytes, int i)
                    {
                        if (bytes != null)
                        {
                            sceneUrlList.Add(toLoadTheseTextures[i]);
                        }
                    }));

                yield return null;
                yield return null;
                #endregion

                StartNextLoading("Load the light map file", false);
                if (apartmentInfo != null)
                {
                    string[] roomGroups = apartmentInfo.RoomGroups;
                    if (roomGroups != null)
                    {
                        int roomGroupCount = roomGroups.Length;
                        string[] lightmapUrls = new string[roomGroupCount];
                        for (int i = 0; i < roomGroupCount; i++)
                        {
                            // Format order is base, platform, group, extension, then version. Base
                            // B, platform P, group g1, extension .e and version 3 give BPg1.e?v3,
                            // which is then passed to getURL.
                            lightmapUrls[i] = string.Format("{0}{4}{1}{2}?v{3}", arrangeFileBase, roomGroups[i], InteConstants.LIGHTMAP_FILE_EXT, arrangeVersion, InteConstants.PLATFORM);
                            lightmapUrls[i] = Tools_Path.getURL(lightmapUrls[i]);
                        }
                        yield return StartCoroutine(downloadManager.StartTasks(lightmapUrls,
                            delegate(byte[] bytes, int i)
                            {
                                if (bytes != null)
                                {
                                    sceneUrlList.Add(lightmapUrls[i]);
                                }
                            }));
                    }
                }

                yield return null;
                
                StartNextLoading("Load the skybox", false);
                if (RenderSettings.skybox == null)
                {
                    loaderBase.PrepareSkyboxLoader();
                    yield return StartCoroutine(downloadManager.StartTasks(loaderBase.skyBoxLoader, 
                        delegate(byte[] bytes, int i) 
                        {
                            if (bytes != null)
                            {
                                sceneUrlList.Add(loaderBase.skyBoxLoader[i]);
                            }
                        }));
                }

                // Setting isLoadingDone first stops Update from sending further timed reports. The
                // single 1f report then triggers the save in cacheLoader_Percentage, and the
                // component removes itself.
                loaderBase.DestroyPrefabLikeGameObject();
                isLoadingDone = true;
                if (percentageChanged != null)
                {
                    percentageChanged(this, new SceneEventArgs(Scene, 1f));
                }
                Destroy(gameObject);
            }

            /// <summary>
            /// Also runs when the coroutine stops early or the object is destroyed from outside, so
            /// the loader's objects are released on those paths too.
            /// </summary>
            private void OnDestroy()
            {
                if (loaderBase != null)
                {
                    loaderBase.DestroyPrefabLikeGameObject();
                    loaderBase = null;
                }
            }

            /// <summary>
            /// isFirstLoading resets the step to 0; otherwise the step advances by one.
            /// </summary>
            private void StartNextLoading(string log = "", bool isFirstLoading = false)
            {
                LogManager.AddLog(log);
                this.loadingStep = isFirstLoading ? 0 : ++this.loadingStep;
            }

            /// <summary>
            /// At most once per second of real time, and only until loading is done, reports (step
            /// + download fraction) / 13. For example, step 5 with a download Percentage of 0.5
            /// gives 5.5 / 13 ≈ 0.42.
            /// </summary>
            private void Update()
            {
                Assert.die(loadingStep <= LoadingStepMax);
                if (percentageChanged != null && Time.realtimeSinceStartup - lastPercentageTimeStamp > 1f && !isLoadingDone)
                {
                    float downloadPercentage = 0f;
                    if (downloadManager != null)
                    {
                        downloadPercentage = downloadManager.Percentage;
                    }
                    float percentage = (loadingStep + downloadPercentage) / LoadingStepMax;
                    lastPercentageTimeStamp = Time.realtimeSinceStartup;
                    percentageChanged(this, new SceneEventArgs(Scene, percentage));
                }
            }
        }

        /// <summary>
        /// Starts caching a scene. It creates a GameObject named after the scene ID with a loader,
        /// copies paths and versions from the scene and RuntimePreference, and subscribes the
        /// progress handler. It then writes a placeholder record with no URLs and saves the
        /// preferences file. Downloads begin later in the loader's Start, so IsSceneCache already
        /// returns true for this ID once this method returns.
        /// </summary>
        public static void CacheScene(SceneInfo currentScene)
        {
            GameObject gameObject = new GameObject(currentScene.ID);
            SceneCacheLoader loader = gameObject.AddComponent<SceneCacheLoader>();
            loader.addiUnityFileBase = RuntimePreference.AddiUnityFileBase;
            loader.apartmentFileBase = currentScene.ApartmentFileBase;
            // SingleStyleDemo scenes use the roughcast export; every other scene type uses the
            // auto-baked result.
            loader.arrangeFileName = currentScene.SceneType== SceneType.SingleStyleDemo ? InteConstants.EXPORT_ROUGHCAST:InteConstants.AUTO_BAKED_RESULT;
            if(!currentScene.ArrangeBasePath.EndsWith("/"))
            {
                // Changes the caller's SceneInfo, so the trailing slash is also kept in the saved
                // record.
                currentScene.ArrangeBasePath += "/";
            }
            loader.arrangeFileBase = currentScene.ArrangeBasePath;
            loader.furnitureBasePath = RuntimePreference.FurnitureBase;
            loader.designFileBase= currentScene.DesignFileBase;
            loader.originalStyle = currentScene.OriginalStyle;
            loader.webplayerVersion = RuntimePreference.WebplayerVersion.ToString();
            loader.arrangeVersion = currentScene.ArrangeVersion.ToString();
            loader.apartmentVersion = currentScene.ApartmentVersion.ToString();
            loader.skyBoxFileName = currentScene.SkyBoxFileName;
            loader.skyBoxVersion = currentScene.SkyBoxVersion.ToString();
            loader.orphanVersion = RuntimePreference.OrphanVersion;
            loader.Scene = currentScene;
            loader.Percentage += new EventHandler<SceneEventArgs>(cacheLoader_Percentage);
            SaveCacheScene(currentScene, new List<string>());
            using (StreamWriter writer = new StreamWriter(PREFERENCE_PATH, false))
            {
                string json = JsonMapper.ToJson(RuntimePreference);
                writer.Write(json);
            }
        }

        /// <summary>
        /// On a report of 1 or more, rewrites the record with the URLs the sending loader
        /// collected. Every report, final or not, is then forwarded to static Percentage
        /// subscribers with the loader as sender.
        /// </summary>
        private static void cacheLoader_Percentage(object sender, SceneEventArgs e)
        {
            if ( e.Percentage >= 1)
            {
                SceneCacheLoader loader = sender as SceneCacheLoader;
                if (null != loader)
                {
                    SaveCacheScene(e.Scene, loader.sceneUrlList);
                }
            }
            if (percentageChanged != null)
            {
                percentageChanged(sender, e);
            }
        }
    }
}
