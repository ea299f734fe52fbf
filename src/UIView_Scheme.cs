/*
 * Lists design schemes in a paged, recycling scroll view, fetching pages of four from the server
 * on demand and caching them by absolute item index. Load picks the keyword and listing mode that
 * every request uses, and Show then requests page 0. When page 0 arrives, it sets up the scroll
 * control with the server's total count. The control calls ShowItem for each visible slot, which
 * binds a cached scheme or requests the page that holds that index. Selecting a preview writes the
 * chosen scheme into the shared user info, and entering a scene hands the cached scene to the
 * experience component as escaped JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using Brateza.UI.Model;
using Brateza.UI.Core;
using Brateza.Melmelio.Model;
using LitJson;
using Zaldaren.Cache;

public class UIView_Scheme : UIView
{
	private const string KEY_KEYWORD = "keyword";
	private const string KEY_PAGESIZE = "pageSize";
	private const string KEY_PAGEINDEX = "pageIndex";

	/// <summary>
	/// Items per server page; it also maps an item index to its page, e.g. index 9 falls in page 9
	/// / 4 = 2.
	/// </summary>
	private const int PageSize = 4;
	
	public Transform btnGoBack;
	public SchemePreview schemePreviewPre;
	private SchemePreview selectPreview;
	public ScrollViewControl scrollViewControl;
	public GameObject goLoading;

	/// <summary>
	/// Cached schemes keyed by absolute item index across all pages, filled as page replies arrive.
	/// </summary>
	Dictionary<int, UnityScheme> infoDict = new Dictionary<int, UnityScheme>();
	/// <summary>
	/// Pages already requested, so a slot shown again before its page arrives does not trigger a
	/// second request for that page.
	/// </summary>
	List<int> requestPage = new List<int>(); 

	bool goToSeePureDesign = true;
	string keyWord = string.Empty;
	
	/// <summary>
	/// Factory the scroll control calls to build reusable slots: each preview is created from the
	/// prefab, wired to the selection and scene callbacks, and its transform appended to the list.
	/// </summary>
	private void GetItemsCache(ref List<Transform> itemsList, int needNum)
	{
		for (int i = 0; i < needNum; i++)
		{
			SchemePreview p = (SchemePreview)Instantiate(schemePreviewPre);
			p.SelectedApartmentID = UserInfo.Inst.selectedHouse;
			p.onSelect += OnSelectPreview;
			p.onGoScene += ShowExperienceScene;
			itemsList.Add(p.transform);
		}
	}
	private void ShowItem(int idx, Transform trans, bool isShow)
	{
		if (trans != null)
		{
			GameObject go = trans.gameObject;
			if (isShow)
			{
				go.SetActive(true);
				if (infoDict.ContainsKey(idx))
				{
					SchemePreview preview = trans.GetComponent<SchemePreview>();
					preview.unityScheme = infoDict[idx];
				}
				else
				{
					// Not loaded yet, so request the page holding this index; the slot is bound
					// when Refresh redraws after the page arrives.
					UpdateSchemeList(idx / PageSize);
				}
			}
		}
	}

	public override void Load()
	{
		base.Load();
		
		// Only a server address containing "weltedex" counts as supporting the ASP backend; any
		// other server switches to the pure-design listing.
		bool isSupportAsp = SimpleWebManager.SERVER_DEFAULT.IndexOf("weltedex") != -1;
		goToSeePureDesign = !isSupportAsp;
		if (goToSeePureDesign)
		{
			// In pure-design mode the previously selected house becomes the search keyword, and
			// the selection is then cleared.
			keyWord = UserInfo.Inst.selectedHouse;
			UserInfo.Inst.selectedHouse = string.Empty;
		}
		else
		{ 
			keyWord = string.Empty;
		}
	}

	public override void Show()
	{
		base.Show();
		UpdateSchemeList(0, true);
	}
	
	public void OnClick()
	{
		Transform t = EventHelper.GetClickButton();
		if (null == t)
			return;

		if (t == btnGoBack)
		{
			Close ();
		}
	}

	private void ShowExperienceScene(SchemePreview preview)
	{
		// Switches to the main view without destroying this one. If a cached scene exists for the
		// preview's scheme, it is passed with the runtime preference to the experience component
		// as URL-escaped JSON start data.
		UIViewManager.Instance.GoTo<UIView_Main>(destroyOldView: false);
		string cacheID = preview.GetUnitySchemeID(preview.unityScheme);
		SceneInfo unityScene = SceneManager.GetCacheScene(cacheID); //获取自由看房间
		if (unityScene != null)
		{
			RuntimeParams rp = new RuntimeParams();
			rp.SceneInfo = unityScene;
			rp.Preference = SceneManager.RuntimePreference;
			string json = JsonMapper.ToJson(rp);
			SimpleExperience.staticMe.escaped_jsonString_Start = WWW.EscapeURL(json);
		}
	}


	private void UpdateSchemeList(int pageIndex, bool isInitControl = false)
	{
		if (requestPage.Contains(pageIndex)) 
			return;

		goLoading.SetActive(true);
		requestPage.Add(pageIndex);
		SimpleWebManager.GetSchemeList(this, keyWord, PageSize.ToString(), pageIndex.ToString(), (pageResult) =>
		{
			if (pageResult != null && scrollViewControl != null)
			{
				goLoading.SetActive(false);
				List<UnityScheme> schemes = pageResult.Item;
				int itemCount = schemes.Count;
				int infoIdx = 0;

				// Items are placed at absolute indices: page 2 with 4 items fills keys 8 to 11.
				// Dictionary.Add throws on an existing key, which the requestPage guard keeps from
				// happening.
				int min = pageIndex * PageSize;
				for (int i = min, e = min + itemCount - 1; i <= e; i++)
				{
					infoDict.Add(i, schemes[infoIdx++]);
				}
				
				// Only the first reply hooks ShowItem and sets up the control with the total
				// count; later pages just refresh the visible slots.
				if (isInitControl)
				{
					scrollViewControl.onShowItem += ShowItem;
					scrollViewControl.Init(PageSize, 2, pageResult.TotalCount, GetItemsCache);
				}
				else
				{
					scrollViewControl.Refresh();
				}
			}
		}, goToSeePureDesign);
	}

	/// <summary>
	/// Keeps a single highlighted preview and stores its scene id and arrange step in the shared
	/// user info; picking the already-selected preview does nothing.
	/// </summary>
	void OnSelectPreview(SchemePreview preview)
	{
		if (preview != selectPreview)
		{
			if (selectPreview != null)
			{
				selectPreview.Select(false);
			}
			preview.Select(true);
			selectPreview = preview;
			UnityScheme unityScheme = preview.unityScheme;
			UserInfo.Inst.selectedScheme = unityScheme.SceneId;
			UserInfo.Inst.selectedSchemeArrangeStep = ((int)unityScheme.ArrangeStep).ToString();
		}
	}
}
