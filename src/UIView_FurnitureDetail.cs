/*
 * Shows one piece of furniture from the selectable set as a 3D model the user can spin and
 * pinch-zoom, beside an info panel with its name, brand, price and attributes, and a scrolling
 * strip of previews below. Load copies up to 300 items into infoDict keyed by strip index, moves
 * the opened item into the first page, and builds the strip; picking a preview or pressing
 * prev/next goes through OnSelectPreview to SetFurnitureData. SetFurnitureData loads the model
 * asynchronously, then fetches attributes and the cart state, and each callback drops results for
 * an item that is no longer curFurnitureData. Show subscribes the touch gestures and Hide
 * unsubscribes them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Brateza.UI.Model;
using Brateza.UI.Core;
using Brateza.Melmelio.Model;
using Brateza.Extension.Unity;

public class UIView_FurnitureDetail : UIView
{
	/// <summary>
	/// Used both as the strip's page size and as the range of indices in which Load keeps the
	/// opened item without moving it.
	/// </summary>
	private const int PageSize = 5;
	private const int MaxDataNum = 300;
	
	/// <summary>
	/// Strip index to item; ShowItem binds previews by these keys, so an index with no entry logs
	/// an error.
	/// </summary>
	private Dictionary<int, FurnitureData> infoDict = new Dictionary<int,FurnitureData>();
	
	[SerializeField]
	private TweenPosition infoAreaTweener;
	[SerializeField]
	private TweenPosition furnitureAreaTweener;
	[SerializeField]
	private BoxCollider furnitureInteractCollider;
	
	public Transform btnGoBack;
	public Transform btnPrev;
	public Transform btnNext;
	public Transform btnHideInfo;
	public UIToggle tglHideInfo;
	public Transform btnAddShoppingCart;
	public Transform btnSeeShoppingCart;
	public Transform btnMoreInfo;
	
	public GameObject goShoppingCartNum;
	public UILabel lblShoppingCartNum;
	public UIScrollBar scrollBar;
	public Camera detailCam;
	public ScrollViewControl scrollViewControl;
	public FurniturePreview furniturePreviewPre;

	[SerializeField]
	private Transform leanTrans;
	[SerializeField]
	private Transform detailContainer;
	public SpinWithMouse spinWithMouse;
	public UILabel lblName;
	public UILabel lblBrand;
	public UILabel lblPrice;
	public GameObject goLoadingInfoTip;
	
	//info
	public GameObject goInfo;
	
	//Current Data
	private FurnitureData curFurnitureData;
	private Transform curFurTrans;
	/// <summary>
	/// Zoom bounds, recalculated from the auto-scaled model in AddTransformToDetailUI; both stay 1
	/// until a model has loaded.
	/// </summary>
	private float MaxFurScale = 1f;
	private float MinFurScale = 1f;

	//attributes
	private Vector4 detailCameraIdenticalViewRect = new Vector4(0f, 0f, 1f, 1f);
	public AttributeItemPreview attributeItemPreviewPre;
	public Transform itemsParent;
	public UIScrollView attributesScrollView;
	public UIScrollBar attributesScrollBar;


	private FurniturePreview selectPreview;
	/// <summary>
	/// Set once the user presses the hide-info button, which cancels the automatic hide scheduled
	/// in Load.
	/// </summary>
	private bool hasHideOnce = false;
	private Vector4 detailCameraViewRect;
	private const int SPLITTER_WIDTH = 15;

	private List<AttributeItemPreview> curItemPreviews = new List<AttributeItemPreview>();
	private AttributeItemPreview selectedAttributePreview = null;

	public override void Load ()
	{
		base.Load ();
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		int screenWidthHalf = Screen.width / 2;
		float infoPanelWidth = NGUIMath.CalculateRelativeWidgetBounds(infoAreaTweener.transform, false).size.x;
		// Tween positions are in pixels from screen centre. The forward tween slides the panel
		// from fully shown to SPLITTER_WIDTH px (15) short of the right edge, leaving a visible
		// strip.
		infoAreaTweener.from = new Vector3(screenWidthHalf - infoPanelWidth, 0f, 0f);
		infoAreaTweener.to = new Vector3(screenWidthHalf - SPLITTER_WIDTH, 0f, 0f);
		furnitureAreaTweener.from = new Vector3(-infoPanelWidth / 2f, 0f, 0f);
		furnitureAreaTweener.to = Vector3.zero;
		// Viewport used while the info panel is visible: it starts left of the screen by the
		// panel's share of the width. For example, a 480 px panel on a 1920 px screen gives x =
		// -0.25.
		detailCameraViewRect = new Vector4(-infoPanelWidth / Screen.width, 0f, 1f, 1f);
		
		scrollViewControl.transform.localPosition = new Vector3(0f, -Screen.height * 0.4f, 0f);
		btnMoreInfo.transform.localPosition = new Vector3(0f, Screen.height * 0.4f, 0f);
		furnitureInteractCollider.size = new Vector3(Screen.width - infoPanelWidth, Screen.height * 0.6f, 0f);

		HashSet<FurnitureData> furDatas = SimpleExperience.staticMe.GetSelectableFurniture();
		int maxNum = Mathf.Min(furDatas.Count, MaxDataNum);
		FurnitureData[] arrayDatas = new FurnitureData[maxNum];
		// Copies the first maxNum items in the set's enumeration order, so which items are kept
		// beyond 300 depends on that order.
		furDatas.CopyTo(arrayDatas, 0, maxNum);

		var curFurData = data as FurnitureData;
		int firstPageIndex = Array.IndexOf(arrayDatas, curFurData, 0);
		// If the opened item is absent or beyond the first page, it is swapped into index 0. For
		// example, an item at index 12 trades places with index 0; if it is absent (-1), it
		// overwrites index 0 and that item drops out of the strip.
		if(firstPageIndex < 0 || firstPageIndex >= PageSize)
		{
			var tempData = arrayDatas[0];
			arrayDatas[0] = curFurData;
			if(firstPageIndex != -1)
			{
				arrayDatas[firstPageIndex] = tempData;
			}
		}

		for(var i = 0; i < maxNum; i++)
		{
			infoDict[i] = arrayDatas[i];
		} 

		SetFurnitureData(curFurData);
		// Starts with the info panel shown.
		PlayTweenHideInfo(false);
		scrollViewControl.onShowItem += ShowItem;
		scrollViewControl.Init(PageSize, PageSize, infoDict.Count, GetItemsCache, UIWidget.Pivot.Center);
		scrollViewControl.scrollBar.value = 0f;
		// Looks up the index again because the swap above may have moved the item.
		SelectPreview(Array.IndexOf(arrayDatas, curFurData));

		// Hides the info panel automatically after five seconds unless the user has already used
		// the hide button.
		this.ExecuteAfter(5f, () => {
			if(tglHideInfo != null && !hasHideOnce)
			{
				tglHideInfo.value = true;		
				PlayTweenHideInfo(true);
			}
		});
	}

	public override bool IsHUD
	{
		get { return false; }
	}
	
	/// <summary>
	/// Plays the tweens forward to hide the panel and in reverse to show it. The camera switches to
	/// the full-screen rect when hidden and to the left-shifted rect when shown.
	/// </summary>
	private void PlayTweenHideInfo(bool isHide) 
	{
		var tweeners = new UITweener[]{furnitureAreaTweener, infoAreaTweener};
		foreach(var tweener in tweeners)
		{
			if(tweener == null) {continue;}
			if(isHide)
			{
				tweener.PlayForward();
			}
			else
			{
				tweener.PlayReverse();
			}
		}

		{
			var viewRect = isHide ? detailCameraIdenticalViewRect : detailCameraViewRect;
			detailCam.rect = new Rect(viewRect.x, viewRect.y, viewRect.z, viewRect.w);
		}
	}
	
	public override void Show ()
	{
		base.Show ();
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		// Refreshes the cart badge each time the view reappears, for example after returning from
		// the web cart page.
		CheckFurnitureIsInShoppingCart(curFurnitureData);
		SubscribeEvent();
	}
	
	public override void Hide ()
	{
		UnsubscribeEvent();
		base.Hide ();
	}
	
	/// <summary>
	/// The prev/next buttons step the strip index by one. SelectPreview does nothing when no live
	/// preview holds that index, so the ends of the list and unbound indices are ignored.
	/// </summary>
	public void OnClick()
	{
		Transform clickObj = EventHelper.GetClickButton();
		
		if (null == clickObj)
		{
			return;
		}

		if(clickObj == btnGoBack)
		{
			Close();	
		}
		else if(clickObj == btnPrev)
		{
			var curId = selectPreview == null ? 0 : selectPreview.ID;
			SelectPreview(curId - 1);
		}
		else if(clickObj == btnNext)
		{
			var curId = selectPreview == null ? 0 : selectPreview.ID;
			SelectPreview(curId + 1);
		}
		else if(clickObj == btnAddShoppingCart)
		{
			AddShoppingCart(curFurnitureData);
		}
		else if(clickObj == btnSeeShoppingCart)
		{
			UIViewManager.Instance.GoTo<UIView_UniWebView>( 
				SimpleWebManager.GetAbsUrl(@"/app/shoppingcart/index"), false);
			return;
		}
		else if(clickObj == btnMoreInfo)
		{
			if(curFurnitureData != null)
			{
				var path = string.Format(@"/App/Product/Details?productId={0}",
					curFurnitureData.ID, UserInfo.Inst.credentialToken);
				var url = SimpleWebManager.GetAbsUrl(path);
				UIViewManager.Instance.GoTo<UIView_UniWebView>(url, false);
			}
		}
		else if(clickObj == btnHideInfo)
		{
			hasHideOnce = true;
			// Hides the panel when the toggle reads false and shows it when it reads true. The
			// scale cap runs 0.2 s later, after the tween has had time to start.
			PlayTweenHideInfo(!tglHideInfo.value);
			this.ExecuteAfter(0.2f, ()=>{
				CheckFurScale();
			});
		}
	}

	/// <summary>
	/// Disables the add button while the request runs. On success the cart check re-enables it. On
	/// failure it is re-enabled here, and a "nologin" reply opens the login page first.
	/// </summary>
	private void AddShoppingCart(FurnitureData furData)
	{
		if(furData == null) { return ;}
		Tool_Misc_Static.EnableButton(btnAddShoppingCart, false);
		SimpleWebManager.AddToShoppingCart(this, UserInfo.Inst.credentialToken,
		                                   furData.ID, furData.AttributesID,
		                               () => {
			CheckFurnitureIsInShoppingCart(curFurnitureData);
		}, mesg=>{
			if(string.Equals(mesg, "nologin", StringComparison.OrdinalIgnoreCase))
			{
				UIViewManager.Instance.GoTo<UIView_UniWebView>(SimpleWebManager.GetAbsUrl(@"/app/loginauth/login"), false);
			}
			Tool_Misc_Static.EnableButton(btnAddShoppingCart, true);
		});
	}
	
	private void SetFurnitureData(FurnitureData furnitureData)
	{
		// Re-selecting the current item does nothing, so the model is not reloaded.
		if(furnitureData != null && furnitureData != curFurnitureData)
		{
			curFurnitureData = furnitureData;
			// Old models under the container are destroyed and unused assets released before the
			// new model is created.
			var children = detailContainer.Children();
			foreach(var child in children) 
			{
				GameObject.Destroy(child.gameObject);
			}
			
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			
			var go = new GameObject();
			go.transform.parent = detailContainer;
			go.transform.Reset();
			// The replacer loads the model file. AfterFileLoad passes the loaded Transform as
			// sender, and anything else is ignored.
			var furRpler = go.AddComponent<FurnitureReplacer>();
			furRpler.destroyReplaced = true;
			furRpler.syncPosition = false;
			furRpler.furnitureData = furnitureData;
			furRpler.mainCam = detailCam;
			furRpler.UpdateCubemap = false;
			furRpler.AfterFileLoad += (object sender, EventArgs e) => {
				Transform trans = sender as Transform;
				if(null != trans)
				{
					AddTransformToDetailUI(trans);
				}
			};
			goInfo.SetActive(false);
			goLoadingInfoTip.SetActive(true);

			// Adding to the cart stays disabled until the attributes are updated and the cart
			// check answers.
			Tool_Misc_Static.EnableButton(btnAddShoppingCart, false);
			Tool_Misc.UpdateFurnitureAttributes(furnitureData,
			                                    () => {
				// The lambda captures this furnitureData, so a late reply for an earlier item is
				// dropped by the checks inside the two calls.
				if(furnitureData != null && goInfo != null)
				{
					CheckFurnitureIsInShoppingCart(furnitureData);
					SetFurnitureDataInfo(furnitureData);
			}
			});
			Resources.UnloadUnusedAssets();
		}
	}

	private void CheckFurnitureIsInShoppingCart(FurnitureData fData)
	{
		// Skips items that are no longer current or whose attributes are still pending, because
		// AttributesID is what the cart query uses.
		if(fData == null || fData != curFurnitureData 
		   || fData.IsNeedUpdateAttributes)
		{
			return;
		}
		goShoppingCartNum.SetActive(false);
		SimpleWebManager.UnityFindProIsExistCart(this, UserInfo.Inst.credentialToken,
		                                     fData.AttributesID, (isInCart, cartNum)=>{
			// The user may have switched items while the request was pending.
			if(fData != curFurnitureData) { return; }
			Tool_Misc_Static.EnableButton(btnAddShoppingCart, true);
			goShoppingCartNum.SetActive(cartNum > 0);
			lblShoppingCartNum.text = cartNum.ToString();
		});
	}

	/// <summary>
	/// Grows the attribute preview pool; previews are reused across items and never destroyed here.
	/// </summary>
	private void CreateAttributeItemPreviews(int num)
	{
		for(var i = 0; i < num; i++)
		{
			var item = GameObject.Instantiate(attributeItemPreviewPre) as AttributeItemPreview;
			item.onSelect += OnSelect;
			Assert.die(item != null, "preiview null!");
			var trans = item.transform;
			trans.parent = itemsParent;
			trans.Reset();
			curItemPreviews.Add(item);
		}
	}

	private void SetFurnitureDataInfo(FurnitureData fData)
	{
		// A reply for a stale item, or a view whose labels are gone, is ignored.
		if(fData != curFurnitureData || lblBrand == null) { return ; }
		goInfo.SetActive(true);
		goLoadingInfoTip.SetActive(false);
		var curNames = fData.chineseAttributes;
		var nameKey = "名称";
		var brandKey = "品牌";
		// Name and brand come from the localized attribute map when it has those keys, otherwise
		// from prefabName and brand.
		lblName.text = !curNames.ContainsKey(nameKey) ? fData.prefabName : curNames[nameKey];
		lblBrand.text = !curNames.ContainsKey(brandKey) ? fData.brand : curNames[brandKey];
		lblPrice.text = fData.actualPrice.ToString();
		var curAttrsCnt = fData.attributes.Count;
		if(curItemPreviews.Count < curAttrsCnt)
		{
			Assert.die(curAttrsCnt < 31, "attribute more than 30");
			CreateAttributeItemPreviews(curAttrsCnt - curItemPreviews.Count);
		}

		// Every pooled preview is hidden and deselected first, so leftovers from an item with more
		// attributes do not show.
		for(var i = 0; i < curItemPreviews.Count; i++)
		{
			curItemPreviews[i].Show(false);
			curItemPreviews[i].Select(false);
		}

		var curY = 0f;
		int needIndex = 0;
		// Previews follow the order of attributeTemplates. For each template, the last attribute
		// whose type matches it, ignoring case, is shown, and templates with no match are skipped.
		foreach(var kv in fData.attributeTemplates)
		{
			var attrType = kv.Key;
			FurnitureAttribute attribute = null;
			for(var k = 0; k < curAttrsCnt; k++)
			{
				var candidate = fData.attributes[k];
				if(candidate.AttributeType.Equals(attrType, StringComparison.OrdinalIgnoreCase))
				{
					attribute = candidate;
				}
			}
			
			if(attribute != null)
			{
				// The separator line is shown on every preview except the first.
				bool isShowLine = 0 < needIndex;
				var preview = curItemPreviews[needIndex++];
				preview.Init(attribute, isShowLine);
				preview.Show(true);
				var trans = preview.transform;
				trans.localPosition = Vector3.down * curY;
				var bounds = NGUIMath.CalculateRelativeWidgetBounds(trans, true);
				// Stacks downward with a 20 unit gap. For example, items 60 and 80 high sit at y =
				// 0, -80 and -180.
				curY += bounds.size.y + 20;
			}
		}
		
		StartCoroutine(SelectFirstItem());
	}

	/// <summary>
	/// Waits two frames so the layout just built has time to update before OnSelect reads the
	/// attribute scroll bar's alpha.
	/// </summary>
	private IEnumerator SelectFirstItem()
	{
		yield return null;
		yield return null;
		if(curItemPreviews != null && curItemPreviews.Count > 0)
		{
			OnSelect(curItemPreviews[0]);
		}
	}
	
	private void OnSelect(AttributeItemPreview preview)
	{
		if(selectedAttributePreview != preview)
		{
			if(selectedAttributePreview != null)
			{
				selectedAttributePreview.Select(false);
			}
			
			selectedAttributePreview = preview;
		}
		
		preview.Select(true);
		// The scroll bar's visibility serves as a sign that the list overflows; only then is
		// scrolling enabled.
		attributesScrollView.enabled = attributesScrollBar.alpha > 0.5f; // to check the display item count
		if(attributesScrollView.enabled) {
			SpringPanel spring = itemsParent.GetComponent<SpringPanel>();
			if(spring!=null)
			{
				// Springs the list so the selected item comes to the top. For example, an item at
				// y = -80 gives the target (0, 80, 0).
				spring.target = Vector3.up * -preview.transform.localPosition.y;
				spring.enabled = true;
			}
		}
	}
	
	private void AddTransformToDetailUI(Transform goTrans)
	{
		// The container is tilted -30° on X and the model turned 180° on Y, and the spinner's own
		// rotation is set to match.
		spinWithMouse.SetRotationY(-30f);
		spinWithMouse.SetTarget(goTrans, detailContainer);
		curFurTrans = goTrans;
		this.leanTrans.localRotation = Quaternion.identity;
		this.detailContainer.localRotation = Quaternion.Euler(-30f, 0f, 0f);
		goTrans.parent = detailContainer;
		goTrans.Reset();
		goTrans.localRotation = Quaternion.Euler(0f, 180f, 0f);
		
		// Moves the model onto the detail camera's layer so that this camera renders it.
		UIHelper.SetLayer(goTrans.gameObject, detailCam.gameObject.layer);
		Tool_Misc.AutoScaleFurniture(goTrans, 1.5f);
		// Zoom range is 0.5x to 3x of the auto-scaled size. For example, a scale of 0.8 allows 0.4
		// to 2.4.
		MaxFurScale = goTrans.localScale.x * 3f;
		MinFurScale = goTrans.localScale.x * 0.5f;
	}
	
	/// <summary>
	/// Factory that ScrollViewControl calls to fill its pool of strip items; each new preview is
	/// wired to OnSelectPreview.
	/// </summary>
	private void GetItemsCache(ref List<Transform> itemsList, int needNum)
	{
		for(int i = 0; i < needNum; i++)
		{
			FurniturePreview preview = GameObject.Instantiate(furniturePreviewPre) as FurniturePreview;
			preview.onSelect += OnSelectPreview;
			itemsList.Add(preview.transform);
		}
	}
	
	private void ShowItem(int idx, Transform trans, bool isShow)
	{
		if(trans != null)
		{
			var go = trans.gameObject;
			go.SetActive(true);
			if(isShow)
			{
				if(infoDict.ContainsKey(idx)) 
				{
					var preview = trans.GetComponent<FurniturePreview>();
					preview.furnitureData = infoDict[idx];
					// The ID matches the strip index, which prev/next and SelectPreview rely on.
					preview.ID = idx;
				}
				else 
				{
					Debug.LogError("No found Furniture Data in Detail");
				}
			}
		}
	}

	private void SelectPreview(int id)
	{
		// Searches only the previews that currently exist, since the strip recycles a fixed pool.
		var allPreviews = scrollViewControl.GetComponentsInChildren<FurniturePreview>();
		foreach(var preview in allPreviews)
		{
			if(preview.ID == id && preview.furnitureData != null)
			{
				OnSelectPreview(preview);
				return;
			}
		}
	}
	private void OnSelectPreview(FurniturePreview preview)
	{
		if(selectPreview != preview)
		{
			if(selectPreview != null)
			{
				selectPreview.Select(false);
			}
			
			if(preview != null)
			{
				preview.Select(true);
				// Scrolls the strip to the chosen index before loading its furniture.
				scrollViewControl.SlideToColumn(preview.ID);
				SetFurnitureData(preview.furnitureData);
			}
			
			selectPreview = preview;
		}
	}
	
	public void OnScrollBarChange()
	{
		// Hides prev at the start of the scroll range and next at the end.
		btnPrev.gameObject.SetActive(scrollBar.value > float.Epsilon);
		btnNext.gameObject.SetActive(scrollBar.value < 1f);
	}
	
    private void SubscribeEvent()
    {
        EasyTouch.On_TouchStart2Fingers += On_TouchStart2Fingers;
        EasyTouch.On_PinchIn += On_PinchIn;
        EasyTouch.On_PinchOut += On_PinchOut;
        EasyTouch.On_TouchUp2Fingers += On_TouchUp2Fingers;
    }

    private void UnsubscribeEvent()
    {
        EasyTouch.On_PinchIn -= On_PinchIn;
        EasyTouch.On_PinchOut -= On_PinchOut;
        EasyTouch.On_TouchStart2Fingers -= On_TouchStart2Fingers;
        EasyTouch.On_TouchUp2Fingers -= On_TouchUp2Fingers;
    }
	
    /// <summary>
    /// Spinning is turned off while two fingers are down so that a pinch only zooms.
    /// </summary>
    private void On_TouchStart2Fingers(Gesture gesture)
    {
        spinWithMouse.enabled = false;
    }
	
    private void On_TouchUp2Fingers(Gesture gesture)
    {
        spinWithMouse.enabled = true;
    }
	
    private void On_PinchIn(Gesture gesture)
    {
        if (curFurTrans != null)
        {
            float targetFactor = 0.5f;
            // Scale change is frame time × pinch delta × 0.5. For example, 0.016 × 50 × 0.5 = 0.4,
            // and shrinking is clamped at MinFurScale.
            float deltaValue = Time.deltaTime * gesture.deltaPinch * targetFactor;
            deltaValue = Mathf.Max(curFurTrans.localScale.x - deltaValue, MinFurScale);
            curFurTrans.localScale = Vector3.one * deltaValue;

        }
    }

    private void On_PinchOut(Gesture gesture)
    {
        if (curFurTrans != null)
        {
            float targetFactor = 0.5f;
			float deltaValue = Time.deltaTime * gesture.deltaPinch * targetFactor;
            deltaValue = Mathf.Min(curFurTrans.localScale.x + deltaValue, MaxFurScale);
            curFurTrans.localScale = Vector3.one * deltaValue;
			// Growing is clamped at MaxFurScale and then by the info-panel cap below; shrinking
			// needs no such check.
			CheckFurScale();
        }
    }

	private void CheckFurScale()
	{
		// While the info panel is showing, the model is capped at 40% of its maximum. For example,
		// a MaxFurScale of 2.4 caps it at 0.96.
		if(curFurTrans != null && tglHideInfo != null && !tglHideInfo.value)
		{
			float value = Mathf.Min(curFurTrans.localScale.x, MaxFurScale * 0.4f);
			curFurTrans.localScale = Vector3.one * value;
		}
	}
}
