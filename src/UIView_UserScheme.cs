/*
 * A UI screen lists schemes in a paged scroll view and switches between two sources: the user's
 * schemes, fetched from the web, and scenes held in the local SceneManager cache. The infoDict
 * property chooses which of the two dictionaries every other method reads and writes, based on
 * _displayCache. Setting DisplayCache updates the cache button visuals and calls Switch, which
 * fills the chosen dictionary through Load when it is empty and then rebuilds the scroll view. The
 * scroll view creates preview items through GetItemsCache and fills them through ShowItem. Events
 * raised by the previews handle selection, entering the experience scene and removing cache
 * entries.
 */
using System.Collections.Generic;
using Brateza.Melmelio.Model;
using Brateza.UI.Core;
using Brateza.UI.Model;
using UnityEngine;
using Zaldaren.Cache;

public class UIView_UserScheme : UIView
{
	/// <summary>
	/// Items per page, passed to the scroll view and used in ShowItem to turn an item index into a
	/// page index, e.g. index 9 / 4 gives page 2.
	/// </summary>
	private const int PageSize = 4;
	
	public Transform btnGoBack;
	public Transform btnGoHousePage;
	public Transform btnShowCache;
	public GameObject btnCacheNormal;
	public GameObject btnCacheChecked;

	public SchemePreview schemePreviewPre;
	public ScrollViewControl scrollViewControl;
	
	public UIToggle tglShowContent;

	public GameObject goLoading;
	public GameObject goNoContentTip;

	/// <summary>
	/// The highlighted preview; OnSelectPreview deselects it before highlighting another.
	/// </summary>
	private SchemePreview selectPreview;
	/// <summary>
	/// Tells InitScrollViewControl whether ShowItem is already attached; Switch sets it to false so
	/// the handler is attached again.
	/// </summary>
	private bool hasInitViewControl = false;

	// 方案数据容器
	private Dictionary<int, UnityScheme> mySchemeDict = new Dictionary<int, UnityScheme>();
	/// <summary>
	/// Rebuilt from the scene cache on each Switch, because Switch clears it before checking
	/// whether it is empty.
	/// </summary>
	private Dictionary<int, UnityScheme> cacheDict = new Dictionary<int, UnityScheme>();
	
	private Dictionary<int, UnityScheme> infoDict
	{
		get 
		{
			return !_displayCache ? mySchemeDict : cacheDict;
		}
	}
	
	private bool _displayCache = false;
	/// <summary>
	/// Every assignment, even of the same value, swaps the button visuals and calls Switch; Show
	/// relies on this by assigning the current value to force a refresh.
	/// </summary>
	private bool DisplayCache
	{
		get 
		{
			return _displayCache;
		}
		set 
		{
			_displayCache = value;
			btnCacheNormal.SetActive(!_displayCache);
			btnCacheChecked.SetActive(_displayCache);
			
			Switch();
		}
	}

	/// <summary>
	/// Factory the scroll view calls to create needNum previews; IsShowClearCache takes the mode
	/// current at creation time.
	/// </summary>
	private void GetItemsCache(ref List<Transform> itemsList, int needNum)
	{
		for (int i = 0; i < needNum; ++i)
		{
			SchemePreview newPreview = Instantiate(schemePreviewPre) as SchemePreview;
			newPreview.onSelect += OnSelectPreview;
			newPreview.onGoScene += ShowExperienceScene;
			newPreview.onClear += OnClear;
			newPreview.IsShowClearCache = DisplayCache;
			itemsList.Add(newPreview.transform);
		}
	}
	
	/// <summary>
	/// When an item with index idx becomes visible, it gets its scheme from infoDict; if no entry
	/// exists yet, the user scheme list is requested for page idx / PageSize.
	/// </summary>
	private void ShowItem(int idx, Transform trans, bool isShow)
	{
		if (trans != null)
		{
			GameObject goItem = trans.gameObject;
			
			if(isShow)
			{
				goItem.SetActive(true);
				if(infoDict.ContainsKey(idx))
				{
					SchemePreview preview = trans.GetComponent<SchemePreview>();
					preview.unityScheme = infoDict[idx];
				}
				else
				{
					UpdateUserSchemeList(idx / PageSize);
				}
			}
		}
	}

	public override void Show()
	{
		base.Show();
		
		DisplayCache = _displayCache;
	}

	public void OnClick()
	{
		// One handler serves all buttons, so the clicked transform decides the action.
		Transform click = EventHelper.GetClickButton();
		if(null == click)
		{
			return;
		}
		if(click == btnGoBack)// 返回
		{
			UIViewManager.Instance.BackTo<UIView_Login>();
		}
		else if(click == btnGoHousePage)// 查看我的房间
		{
			// SwitchTo can return null, in which case the house view is opened with GoTo instead.
			UIView_House viewHouse = UIViewManager.Instance.SwitchTo<UIView_House>();
			if (viewHouse == null)
			{
				UIViewManager.Instance.GoTo<UIView_House>();
			}
		}
		else if(click == btnShowCache)// 查看缓存
		{
			DisplayCache = !DisplayCache;
		}
	}

	/// <summary>
	/// 当数据全部为空，或者用户显示缓存时，则每次都要进行更新
	/// </summary>
	private void Switch()
	{
		cacheDict.Clear();
		
		// If the dictionary is empty in user-scheme mode, the refresh is left to the web callback
		// started by Load; in cache mode Load fills the dictionary synchronously, so the refresh
		// goes ahead.
		bool needToShow = true;
		// 进来后首先我的方案为空，则必然是要更新我的方案
		if (infoDict.Count == 0)
		{
			// 不显示缓存优先显示我的方案；此时如果为空进行填充
			// 当显示缓存时，进来肯定为空，需要填充
			needToShow = DisplayCache;
			Load(); // 我的方案为空，需要加载方案，则必然重新初始化方案控制器
		}
		
		// 只有确认了要刷新界面才开始进行刷新
		if(needToShow)
		{
			// Reset so that InitScrollViewControl attaches ShowItem again.
			hasInitViewControl = false;
			tglShowContent.value = 0 < infoDict.Count;
			goNoContentTip.SetActive(0 == infoDict.Count);
			InitScrollViewControl(infoDict.Count);
			scrollViewControl.Refresh();
		}
	}
	
	private void Load ()
	{
		if (DisplayCache)
		{
			// 先加载缓存
			goLoading.SetActive(true);
			SceneInfo[] cacheScenes = SceneManager.GetAllCacheScene(true);
			// The loop starts at the current count, which is zero here because Switch cleared
			// cacheDict; each cached SceneInfo is copied into a new UnityScheme.
			for (int i = infoDict.Count, count = cacheScenes.Length; i < count; ++i)
			{
				SceneInfo scene = cacheScenes[i];
				UnityScheme unityScheme = new UnityScheme();
				unityScheme.Designer = scene.Designer;
				unityScheme.ArrangeStep = scene.ArrangeStep;
				unityScheme.CreateTime = scene.TimeStamp;
				unityScheme.MainImgUrl = scene.PreviewUrl;
				unityScheme.SceneId = scene.ID;
				unityScheme.SceneName = scene.Name;
				
				// Using the count before Add as the key keeps the keys contiguous from 0.
				infoDict.Add(infoDict.Count, unityScheme);
			}
			goLoading.SetActive(false);
		}
		else
		{
			// Page 0 with isInitControl true, so the callback sizes the scroll view to the number
			// of schemes fetched.
			UpdateUserSchemeList(0, true);
		}
	}

	private void UpdateNow ()
	{
	}

	/// <summary>
	/// Opens the main view while keeping this one. If the selected scheme is in the scene cache,
	/// its scene and the runtime preference are serialised with LitJson, URL-escaped and handed to
	/// SimpleExperience as the start string.
	/// </summary>
	private void ShowExperienceScene(SchemePreview preview)
	{
		///////////////////// 清空上次场景数据，开始体验新场景
		UIViewManager.Instance.GoTo<UIView_Main>(destroyOldView: false);
		
		string cacheID = preview.GetUnitySchemeID(preview.unityScheme);
		SceneInfo info = SceneManager.GetCacheScene(cacheID);
		if(info != null)
		{
			// 替换用户选择的商品
			RuntimeParams param = new RuntimeParams();
			param.SceneInfo = info;
			param.Preference = SceneManager.RuntimePreference;
			
			string runtimeParam = LitJson.JsonMapper.ToJson(param);
			
			// 需要转义成utf-8
			SimpleExperience.staticMe.escaped_jsonString_Start = WWW.EscapeURL(runtimeParam);
		}
	}

	private void UpdateUserSchemeList(int pageIndex, bool isInitControl = false)
	{
		// 刷新
		goLoading.SetActive(true);
		// The callback ignores the result if the list is null, if the scroll view is gone, or if
		// the user switched to cache mode while the request was running.
		SimpleWebManager.GetUserSchemeList(this, UserInfo.Inst.credentialToken, (List<UnityScheme> userSchemeList)=>
		{
			// 可能已经销毁了
			if(null != userSchemeList 
			  && null != scrollViewControl
			  && !DisplayCache)
			{
				goLoading.SetActive(false);
				int cnt = userSchemeList.Count;
				tglShowContent.value = 0 < cnt;
				goNoContentTip.SetActive(0 == cnt);
				if(0 < cnt)
				{
					// 重新填充我的方案
					infoDict.Clear();
					for(int i = 0, count = cnt; i < count ; ++i)
					{
						// Keys 0 to cnt-1 line up with the scroll view item indices.
						infoDict.Add(i, userSchemeList[i]);
					}
				}

				// 匹配显示数量和实际数量
				if(isInitControl)
				{
					InitScrollViewControl(cnt);
				}
			}
		});
	}

	private void InitScrollViewControl(int totalItemCount)
	{
		if(hasInitViewControl)
		{
			scrollViewControl.Init(PageSize, 2, totalItemCount, GetItemsCache, UIWidget.Pivot.Center);
		}
		else
		{
			scrollViewControl.Init(PageSize, 2, totalItemCount, GetItemsCache, UIWidget.Pivot.Center);
			// Removing before adding keeps exactly one ShowItem subscription.
			scrollViewControl.onShowItem -= ShowItem;
			scrollViewControl.onShowItem += ShowItem;
			hasInitViewControl = true;
		}
	}

	private void OnSelectPreview(SchemePreview preview)
	{
		// Clicking the selected preview again does nothing.
		if(preview != selectPreview)
		{
			if(selectPreview != null)
			{
				selectPreview.Select(false);
			}
			preview.Select(true);
			selectPreview = preview;
			
			// 记录下当前所选择的方案
			
			// 给export赋值不能在这个地方，因为当这个方案被取消的时候，上次的所选方案会被覆盖
			UnityScheme unityScheme = preview.unityScheme;
			UserInfo.Inst.selectedScheme = unityScheme.SceneId;
			// Stores the arrange step as text, e.g. ArrangeStep 3 becomes "3".
			UserInfo.Inst.selectedSchemeArrangeStep = ((int)unityScheme.ArrangeStep).ToString();
		}
	}

	private void OnClear (SchemePreview preview)
	{
		// Clearing only applies in cache mode.
		if (preview != null && DisplayCache)
		{
			int removeIdx = scrollViewControl.GetItemIdx(preview.transform);
			// The same index comes from the scroll view and is used both to remove the dictionary
			// entry and to delete the scroll item.
			Tool_Misc_Static.RemoveItemAndRearrangeKey(infoDict, removeIdx);
			scrollViewControl.DeleteItem(removeIdx);
			goNoContentTip.SetActive(0 == infoDict.Count);
		}
	}
}
