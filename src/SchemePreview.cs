/*
 * Drives one scheme card in a list. Assigning unityScheme fills the designer or user labels,
 * switches the main image URL to a larger size, refreshes the cache buttons and starts a delayed
 * preview download. OnClick forwards select and enter-scene clicks to the onSelect and onGoScene
 * callbacks, starts or cancels a cache-clearing countdown, or requests the scene from the web and
 * caches it. WaitForClear, hooked in Start to the UI manager's per-frame handler, advances that
 * countdown and deletes the cached scene when it ends. SceneManager_Percentage moves the download
 * progress bar. Countdown progress sits in a dictionary shared by all instances and keyed by the
 * ID that GetUnitySchemeID builds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Brateza.Melmelio.Enum;
using Brateza.Web;
using Brateza.Melmelio.Model;
using Brateza.UI.Core;
using Zaldaren.Cache;


/// <summary>
/// 户型方案预览脚本
/// </summary>
public class SchemePreview : MonoBehaviour
{
    /// <summary>
    ///  方案关联的户型ID，如果不为空则预览的是户型覆盖后的数据
    /// </summary>
    public string SelectedApartmentID{ get; set; }

    /// <summary>
    /// 是否显示清空缓存
    /// </summary>
    public bool IsShowClearCache{ get; set; }
    public Transform transChoose;
    public GameObject goMask;
    public GameObject goLoadingTip;

    #region 界面组件

    [SerializeField]
    private Transform btnGoScene;
    [SerializeField]
    private Transform btnClear;
    [SerializeField]
    private Transform btnCancelClear;
    [SerializeField]
    private UISprite sptClearPercent;
    [SerializeField]
    private Transform btnDownLoad;
    [SerializeField]
    private GameObject goDownloadedSpt;

    public UITexture texturePreview;

    public UIToggle tglDesignScheme;


    public UILabel lblSceneName_Designer;

    public UILabel lblSceneName_User;

    public UILabel lblDesigner;

    public UILabel lblStyle;

    public UILabel lblApartmentType;

    public UILabel lblArea;

    public UILabel lblCreateTime;
    #endregion

    public GameObject UIDownloading;
    public Transform UIDownloading_progress;
    public GameObject UIDownload;
    public UILabel DownloadPercentage;
    //item下载是否在下载中
    bool isDownLoading = false;

    //是否正在清除缓存
    bool isClearingCache = false;

    /// <summary>
    /// 格式：unitySchemeID, 0~1 清除缓存的百分比
    /// </summary>
    private static Dictionary<string, float> clearCachePercentDict = new Dictionary<string, float>();

    public Action<SchemePreview> onSelect;
    public Action<SchemePreview> onGoScene;
    public Action<SchemePreview> onClear;

    /// <summary>
    /// Backing field for unityScheme; its setter does all the label, cache and texture work, so
    /// assign through the property.
    /// </summary>
    private UnityScheme _unityScheme;

    /// <summary>
    /// 方案主图地址
    /// </summary>
    private string CurMainImgUrl
    {
        get
        {
            // Reads the URL after the unityScheme setter has swapped in the larger size suffix, so
            // LoadTexture compares against the rewritten address.
            return unityScheme.MainImgUrl;
        }
    }

    /// <summary>
    /// 正在处于清理缓存状态
    /// </summary>
    bool IsClearingCache
    {
        get
        {
            return isClearingCache;
        }
        set
        {
            // Starting a countdown records 0 for the current ID in the shared dictionary and
            // empties the fill sprite. Stopping removes the entry for whatever unitySchemeID holds
            // at that moment, so it has to run before unitySchemeID is changed.
            isClearingCache = value;

            // 建立或清除缓存的任务记录
            if (isClearingCache)
            {
                clearCachePercentDict[unitySchemeID] = 0f;
                sptClearPercent.fillAmount = 0f;
            }
            else
            {
                clearCachePercentDict.Remove(unitySchemeID);
            }
        }
    }

    /// <summary>
    /// Key for the cache and for the shared countdown dictionary, rebuilt by GetUnitySchemeID on
    /// every scheme change.
    /// </summary>
    private string unitySchemeID;

    public UnityScheme unityScheme
    {
        get
        {
            return _unityScheme;
        }
        set
        {
            // Assigning the same reference again does nothing, so the URL rewrite and texture
            // reload run once per new value.
            if (_unityScheme != value)
            {
                _unityScheme = value;
                // A countdown belongs to the scheme shown, so it ends when the view gets another one.
                if (IsClearingCache && unitySchemeID != GetUnitySchemeID(_unityScheme))
                {
                    IsClearingCache = false;
                }
                // Updated only after the countdown check above, so that check still removes the
                // old scheme's dictionary entry.
                unitySchemeID = GetUnitySchemeID(_unityScheme);

                // 预览图URL后缀
                string replaceString = "_256x256";
                // Built lazily and reused: "_600x600".
                if (previewURLSuffix == null)
                {
                    previewURLSuffix = String.Format("_{0}x{1}", 600, 600);
                }
                // For example "a_256x256.jpg" becomes "a_600x600.jpg". A URL without the
                // "_256x256" token is left as it is.
                _unityScheme.MainImgUrl = _unityScheme.MainImgUrl.Replace(replaceString, previewURLSuffix);

                // 是否为设计师的方案
                bool isDesignScheme = (_unityScheme.ArrangeStep == ArrangeStep.Original);
                tglDesignScheme.value = isDesignScheme;
                if (isDesignScheme)
                {
                    lblSceneName_Designer.text = unityScheme.SceneName;
                    lblDesigner.text = unityScheme.Designer;
                    lblStyle.text = unityScheme.StyleName;
                }
                else
                {
                    lblSceneName_User.text = unityScheme.SceneName;
                    lblCreateTime.text = unityScheme.CreateTime.ToString();
                    // When Apartment is null, the type and area labels keep their earlier text.
                    if (unityScheme.Apartment != null)
                    {
                        lblApartmentType.text = unityScheme.Apartment.ApartmentType;
                        lblArea.text = unityScheme.Apartment.Size;
                    }
                }

                // IndexOfCache returns -1 when the scene is not cached. This also resets the clear
                // buttons and hides the enter-scene mask through Select(false).
                UpdateCacheStatus(SceneManager.IndexOfCache(unitySchemeID) != -1);
                Select(false);

                // Skips the reload when the new scheme shows the same image as the last one
                // loaded.
                if (lastLoadTextureURL != unityScheme.MainImgUrl)
                {
                    PreLoadTexture();
                    lastLoadTextureURL = unityScheme.MainImgUrl;
                    StartCoroutine(LoadTexture());
                }
            }
        }
    }

    private void Start()
    {
        // Both handlers are attached to shared events, so OnDestroy must detach them or they would
        // keep calling into a destroyed view.
        SceneManager.Percentage += SceneManager_Percentage;
        UIViewManager.Instance.updateHandler += WaitForClear;
    }

    private void OnDestroy()
    {
        SceneManager.Percentage -= SceneManager_Percentage;
        UIViewManager.Instance.updateHandler -= WaitForClear;
    }

    /// <summary>
    /// Runs every frame. The fill grows by 0.2 per second, so a countdown from 0 needs about 4.95
    /// seconds to pass 0.99 and delete the cache.
    /// </summary>
    void WaitForClear()
    {
        if (isClearingCache)
        {
            sptClearPercent.fillAmount += Time.deltaTime * 0.2f;
            float percent = sptClearPercent.fillAmount;
            if (percent > 0.99f)
            {
                // Ends the countdown and removes its dictionary entry before deletion, so
                // UpdateCacheStatus shows the plain clear button if the scene is still cached.
                IsClearingCache = false;

                // 删除缓存
                SceneManager.DeleteCacheScene(unitySchemeID);
                UpdateCacheStatus(SceneManager.IndexOfCache(unitySchemeID) != -1);

                if (onClear != null)
                {
                    onClear(this);
                }
            }
            else
            {
                // Mirrors the fill into the shared dictionary so UpdateCacheStatus can restore it
                // when this scheme is shown again.
                if (clearCachePercentDict.ContainsKey(unitySchemeID))
                {
                    clearCachePercentDict[unitySchemeID] = percent;
                }
                else
                {
                    clearCachePercentDict.Add(unitySchemeID, percent);
                }
            }
        }
    }

    void SceneManager_Percentage(object sender, SceneManager.SceneEventArgs e)
    {
        // Uses the same composite ID that the download writes into SceneInfo.ID, so only this
        // card's download matches.
        string id = GetUnitySchemeID(this._unityScheme);

        // Unity's overloaded equality makes null != this false once the component is destroyed, so
        // late events do nothing.
        if (null != this && e.Scene != null && string.Equals(e.Scene.ID, id))
        {
            // 刷新预览图UI
            float distY = (70) * e.Percentage - 70;
            UIDownloading_progress.localPosition = new Vector3(0, distY, 0);
            DownloadPercentage.text = (int)(e.Percentage * 100) + "%";
            Debug.Log(DownloadPercentage.text);
            // 下载完毕
            if (1f <= e.Percentage)
            {
                UIDownload.SetActive(true);

                // After completion the bar rests at -65, and the downloading panel is hidden.
                UIDownloading_progress.localPosition = new Vector3(0, -65, 0);
                UIDownloading.SetActive(false);
                UpdateCacheStatus(true);
            }
        }
    }



    public void OnClick()
    {
        // Returns the transform that was clicked, or null, in which case nothing happens.
        Transform trans = EventHelper.GetClickButton();
        if (null == trans)
        {
            return;
        }

        // 进入场景
        if (trans == btnGoScene)
        {
            if (this.onGoScene != null)
            {
                this.onGoScene(this);
            }
        }
        else if (trans == transChoose)
        {
            if (this.onSelect != null)
            {
                this.onSelect(this);
            }
        }
        else if (trans == btnClear)
        {
            // Swaps to the cancel button. The countdown itself is driven by WaitForClear.
            btnClear.gameObject.SetActive(false);
            btnCancelClear.gameObject.SetActive(true);

            IsClearingCache = true;
        }
        else if (trans == btnCancelClear)
        {
            btnClear.gameObject.SetActive(true);
            btnCancelClear.gameObject.SetActive(false);

            IsClearingCache = false;
        }
        else if (trans == btnDownLoad)
        {
            // Blocks repeated requests until UpdateCacheStatus or an error response clears the
            // flag.
            if (isDownLoading)
            {
                return;
            }
            isDownLoading = true;
            // Captured so the callback uses the scheme and ID from the time of the click, even if
            // the card is given another scheme before the reply comes back.
            UnityScheme scheme = this._unityScheme;
            string schemeID = unitySchemeID;
            WebManager.GetScene(this._unityScheme.SceneId, SelectedApartmentID, this._unityScheme.ArrangeStep, inout =>
            {
                // The reply wraps a string payload that is itself URL-escaped JSON for
                // RuntimeParams.
                JsonModel<string> json = LitJson.JsonMapper.ToObject<JsonModel<string>>(inout.result);

                if (!json.IsError)
                {
                    // 解析方案信息
                    string data = json.Data;
                    string unescapeData = WWW.UnEscapeURL(data);
                    RuntimeParams runtimeParams = LitJson.JsonMapper.ToObject<RuntimeParams>(unescapeData);

                    if (runtimeParams != null && runtimeParams.SceneInfo != null)
                    {
                        // Overwrites the server's ID with this card's composite ID, so the cache
                        // entry and the progress events line up with GetUnitySchemeID.
                        runtimeParams.SceneInfo.ID = schemeID;
                        runtimeParams.SceneInfo.Designer = scheme.Designer;
                        runtimeParams.SceneInfo.PreviewUrl = scheme.MainImgUrl;
                        runtimeParams.SceneInfo.TimeStamp = scheme.CreateTime;
                        // These preference values go into the global SceneManager settings, shared
                        // by every scene.
                        SceneManager.RuntimePreference.AddiUnityFileBase = runtimeParams.Preference.AddiUnityFileBase;
                        SceneManager.RuntimePreference.FurnitureBase = runtimeParams.Preference.FurnitureBase;
                        SceneManager.RuntimePreference.ServerPageBase = runtimeParams.Preference.ServerPageBase;
                        SceneManager.RuntimePreference.WebplayerVersion = runtimeParams.Preference.WebplayerVersion;
                        // 缓存
                        SceneManager.CacheScene(runtimeParams.SceneInfo);

                        // Shows the progress panel. SceneManager_Percentage switches back to the
                        // download view when progress reaches 1.
                        UIDownloading.SetActive(true);
                        UIDownload.SetActive(false);
                    }
                }
                else
                {
                    // An error response clears the guard so the user can try again.
                    isDownLoading = false;
                }

            });
        }
    }

    /// <summary>
    /// Sets which cache buttons are visible from whether the scene is cached, and keeps the
    /// countdown consistent with it.
    /// </summary>
    private void UpdateCacheStatus(bool isCache)
    {
        // 预览界面被销毁
        if (sptClearPercent == null)
        {
            return;
        }

        if (isCache)
        {
            // Restores the saved fill for a countdown that is still running, reading the shared
            // dictionary entry that IsClearingCache created.
            if (IsClearingCache)
            {
                sptClearPercent.fillAmount = clearCachePercentDict[unitySchemeID];
            }
        }
        else
        {
            // A scheme that is not cached cannot be cleared, so any countdown ends and its
            // dictionary entry is removed.
            IsClearingCache = false;
        }

        // 与我的空间有关的菜单动态
        bool isShowClearCache = isCache && this.IsShowClearCache;

        // 下载完成
        btnClear.gameObject.SetActive(isShowClearCache && !IsClearingCache);
        // Clear and cancel only appear when the card allows clearing and the scene is cached, and
        // the countdown state picks which of the two shows.
        btnCancelClear.gameObject.SetActive(isShowClearCache && IsClearingCache);
        // The downloaded marker is shown only for cached scenes whose card does not offer
        // clearing.
        goDownloadedSpt.SetActive(isShowClearCache ? false : isCache);
        btnDownLoad.gameObject.SetActive(!isCache);

        // Every status refresh re-enables the download button's click handling.
        isDownLoading = false;

    }

    /// <summary>
    /// URL of the last preview requested, compared in the unityScheme setter to skip reloading the
    /// same image.
    /// </summary>
    private string lastLoadTextureURL;

    private string previewURLSuffix;

    /// <summary>
    /// Waits one second and downloads only if the URL has not changed meanwhile, so fast scrolling
    /// through schemes does not start a download for each one.
    /// </summary>
    private IEnumerator LoadTexture()
    {
        string loadURL = CurMainImgUrl;
        yield return new WaitForSeconds(1f);

        // 一段时间内期间该URL一直减在使用
        if (loadURL == CurMainImgUrl)
        {
            yield return StartCoroutine(Singleton<DownloadManager>.Instance.StartTasks(
                new string[] { loadURL },
                ((w, i) =>
                {
                    // The result is applied only if the texture widget still exists and the card
                    // still shows the same URL.
                    if (w != null && texturePreview != null && loadURL == CurMainImgUrl)
                    {
                        texturePreview.color = Color.white;
                        // Sets the widget back to white so the image is not tinted by the loading
                        // color.
                        texturePreview.mainTexture = w.textureNonReadable;
                        goLoadingTip.SetActive(false);
                    }
                })));
        }
    }

    /// <summary>
    /// The texture widget's color before the first load, restored each time a new load starts.
    /// </summary>
    private Color? previewOldColor;

    /// <summary>
    /// 加载图片数据的时候，必须执行的预处理
    /// </summary>
    private void PreLoadTexture()
    {
        // Captures the color once, on the first call, and restores it on every later call.
        previewOldColor = previewOldColor == null ? texturePreview.color : previewOldColor;
        texturePreview.color = previewOldColor.Value;
        texturePreview.mainTexture = null;
        goLoadingTip.SetActive(true);
        Select(false);
    }

    /// <summary>
    /// Shows or hides the selection mask and the enter-scene button together.
    /// </summary>
    public void Select(bool isSelect)
    {
        goMask.SetActive(isSelect);
        btnGoScene.gameObject.SetActive(isSelect);
    }

    /// <summary>
    /// Builds the cache key. With SceneId "s1" and SelectedApartmentID "a9" it returns "s1_a9".
    /// With no apartment it returns "s1".
    /// </summary>
    public string GetUnitySchemeID(UnityScheme scheme)
    {
        string unitySchemeID = string.Empty;
        if (!string.IsNullOrEmpty(SelectedApartmentID))
        {
            unitySchemeID = string.Format("{0}_{1}", scheme.SceneId, SelectedApartmentID);
        }
        else
        {
            unitySchemeID = scheme.SceneId;
        }
        return unitySchemeID;
    }
}
