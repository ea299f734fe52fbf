/*
 * Shows the user's shopping cart, loading every entry in one request and displaying it through a
 * recycling scroll view. Selection is tracked inversely: every entry counts as selected unless it
 * is in unSelectShoppingCart. The totals shown are the server totals minus the unselected entries.
 * Quantity changes, deletions and checkout each take a numbered tick from BeginNextRequest and
 * report back through OnResponse, which brings back the info panel only after the newest request
 * has answered. Checkout saves the selected cart ids, receives a verify code and opens the
 * confirmation page in the web view.
 */
using UnityEngine;
using System.Collections.Generic;
using Brateza.UI.Model;
using Brateza.UI.Core;
using System.Collections;
using Brateza.Melmelio.Model;
using System;
using LitJson;
using UT = Tool_Misc_Static;

public class UIView_ShoppingCart : UIView 
{
	
	private const int PageSize = 4;

	public Transform btnGoBack;
	public ShoppingCartPreview cartPreviewPre;
	public ScrollViewControl scrollViewControl;

	public GameObject goGettingPageInfoTip;
	public GameObject goInfos;
	public GameObject goRefreshing;

	public UIToggle tglSelectAllCart;
	public Transform btnSelectAllCart;
	public Transform btnDelete;
	public Transform btnPay;
	public UILabel lblTotalNum;
	public UILabel lblTotalPrice;

	/// <summary>
	/// Cart totals as last reported by the server, before unselected entries are subtracted.
	/// </summary>
	int totalCountInCart = 0;
	decimal totalPriceInCart = 0;
	/// <summary>
	/// Request counters; the info panel returns only when the highest answered tick equals the last
	/// issued one.
	/// </summary>
	int curRequestTick = 0;
	int curResponseTick = 0;

	Dictionary<int, UnityShoppingCart> infoDict = new Dictionary<int, UnityShoppingCart>();
	/// <summary>
	/// Entries the user has deselected; anything not in this list is treated as selected.
	/// </summary>
	List < UnityShoppingCart > unSelectShoppingCart = new List<UnityShoppingCart> ();
	
	private void GetItemsCache(ref List<Transform> itemsList, int needNum)
	{
		for (int i = 0; i < needNum; i++)
		{
			ShoppingCartPreview p = (ShoppingCartPreview)Instantiate(cartPreviewPre);
			p.onUpdateQuantity += OnUpdateCartQuantity;
			p.onDelete += OnDeleteCart;
			p.onSelect += OnSelectCart;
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
					ShoppingCartPreview preview = trans.GetComponent<ShoppingCartPreview>();
					preview.shoppingCart = infoDict[idx];
					preview.SetSelectUI(!unSelectShoppingCart.Contains(infoDict[idx]));
				}
				else
				{
					// Beyond the loaded entries; this call returns at once because the whole cart
					// is loaded up front.
					UpdateShoppingCartList(idx / PageSize + 1);
				}
			}
		}
	}
	
	public override void Load()
	{
		base.Load();

		goGettingPageInfoTip.SetActive(true);
		ShowInfos(false);
		UpdateShoppingCartList(0, true);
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
		else if (t == btnSelectAllCart)
		{
			if (tglSelectAllCart.value)
			{
				// The true argument includes inactive children, so hidden recycled previews also
				// get the selected look.
				ShoppingCartPreview[] previews = GetComponentsInChildren<ShoppingCartPreview>(true);
				foreach(ShoppingCartPreview preview in previews)
				{
					preview.SetSelectUI(true);
				}
				unSelectShoppingCart.Clear ();
				UpdateTotalInfo ();
			}
		}
		else if (t == btnPay)
		{
			StartCoroutine(ShowOrderPage());
		}
		else if (t == btnDelete)
		{
			DeleteSelect();
		}
	}
	
	private IEnumerator ShowOrderPage()
	{
		yield return null;

		List<UnityShoppingCart> selectCarts = GetSelectCarts();
		if (selectCarts.Count < 1)
			yield break;

		int requestTick = BeginNextRequest();

		string verifyCode = string.Empty;
		string[] cartIds = new string[selectCarts.Count];
		
		for (int i = 0; i < cartIds.Length; i++)
		{
			cartIds[i] = selectCarts[i].CartId;
		}
		
		bool isASPSupport = false;
		string IDs = string.Join (",", cartIds);
		// Waits for the save request. The callback sets isASPSupport and the verify code only when
		// the reply parses and reports no error, so a parse failure or an error reply stops
		// checkout after this step.
		yield return StartCoroutine(SimpleWebManager.Request("Unity/Unity/SaveUnityRequest", (txt)=>{
			try
			{
				JsonModel<string> saveResult = JsonMapper.ToObject<JsonModel<string>>(txt);
				if (!saveResult.IsError)
				{
					isASPSupport = true;
					verifyCode = saveResult.Data;
				}
			}
			catch (Exception)
			{
				isASPSupport = false;
				Debug.LogError("don't sopport");
			}
		}, SimpleWebManager.KEY_CREDENTIAL, UserInfo.Inst.credentialToken, "cart_id", IDs));

		// Runs whatever the outcome, so the refreshing indicator is cleared for this tick.
		OnResponse(requestTick);

		if (isASPSupport)
		{
			string relUrl = string.Format("Unity/Unity/UnityConfirmedOrder?key={0}&verifycode={1}", UserInfo.Inst.credentialToken, verifyCode);
			string url = SimpleWebManager.GetAbsUrl(relUrl);
			
			UIViewManager.Instance.GoTo<UIView_UniWebView>(url);
		}
	}

	int BeginNextRequest()
	{
		ShowInfos (false);
		return ++curRequestTick;
	}

	void OnResponse(int responseTick)
	{
		// Max keeps the counter from moving backwards when replies arrive out of order. For
		// example, if requests 1 and 2 are issued and 2 answers first, the panel shows at tick 2,
		// and the later reply to 1 leaves the counter at 2.
		curResponseTick = Mathf.Max(curResponseTick, responseTick);
		if (curResponseTick == curRequestTick)
		{
			ShowInfos(true);
		}
	}

	/// <summary>
	/// True shows the info panel, and false shows the refreshing indicator in its place.
	/// </summary>
	void ShowInfos(bool noNeedRefresh)
	{
		goInfos.SetActive(noNeedRefresh);
		goRefreshing.SetActive(!noNeedRefresh);
	}

	/// <summary>
	/// Example: with server totals of 5 items and 300, and one unselected entry of 2 items and 100,
	/// the labels read 3 and ￥200.
	/// </summary>
	void UpdateTotalInfo()
	{
		int selectCount = totalCountInCart;
		decimal selectPrice = totalPriceInCart;

		for (int i = 0; i < unSelectShoppingCart.Count ; i++)
		{
			UnityShoppingCart cart = unSelectShoppingCart[i];
			selectCount -= cart.Quantity;
			selectPrice -= cart.TotalPrice;
		}

		lblTotalNum.text = selectCount.ToString ();
		lblTotalPrice.text = string.Format("￥{0}", selectPrice);
	}

	private void UpdateShoppingCartList(int pageIndex, bool isInitControl = false)
	{
		//购物车第一次全读取，暂时不需要scroll 
		if (!isInitControl)
			return;

		int requestTick = BeginNextRequest();
		int pagesize = -1; //全部
		SimpleWebManager.GetShoppingCartList(this, UserInfo.Inst.credentialToken, pagesize.ToString(), pageIndex.ToString(), (unityCart)=>
		{
			OnResponse(requestTick);

			if (scrollViewControl != null)
			{
				List<UnityShoppingCart> cartList = unityCart.CartList;
				int itemCount = cartList.Count;

				// Checks that the list holds every entry the server counted, because the keys
				// below assume indices 0 to n-1 cover the whole cart.
				Assert.die(itemCount == unityCart.CartCount);
				for (int i = 0, e = itemCount; i < e; i++)
				{
					infoDict.Add(i, cartList[i]);
				}

				if (isInitControl)
				{
					scrollViewControl.onShowItem += ShowItem;
					scrollViewControl.Init(PageSize, PageSize, itemCount, GetItemsCache);
					goGettingPageInfoTip.SetActive(false);
				}

				totalCountInCart = unityCart.TotalCount;
				totalPriceInCart = unityCart.TotalPrice;

				UpdateTotalInfo();
			}
		});
	}

	/// <summary>
	/// Sends the quantity already set on the preview's entry. On reply the server totals and the
	/// entry's quantity are replaced, and the preview is redrawn only if it still shows the same
	/// entry, since recycling may have rebound it.
	/// </summary>
	void OnUpdateCartQuantity(ShoppingCartPreview preview)
	{
		if (preview != null)
		{
			int requestTick = BeginNextRequest();
			preview.IsRefreshing = true;
			UnityShoppingCart cart = preview.shoppingCart;
			SimpleWebManager.UpdateCartQuantity(this, UserInfo.Inst.credentialToken, cart.CartId.ToString (), cart.Quantity.ToString (), (cartResult) =>
			{
				OnResponse(requestTick);

				if (cartResult != null)
				{
					totalCountInCart = cartResult.GoodsTotalCount;
					totalPriceInCart = cartResult.GoodsTotalPrice;

					if (cart != null)
					{
						cart.Quantity = cartResult.CurrGoodsTotalCount;

						if (preview != null && preview.shoppingCart == cart)
						{
							preview.IsRefreshing = false;
							preview.UpdateInfo (false);
						}
					}

				}

				// Runs even on a null reply, so the labels match whatever totals are held.
				UpdateTotalInfo ();
			});
		}
	}

	/// <summary>
	/// Collects every loaded entry that is not in the unselected list.
	/// </summary>
	List<UnityShoppingCart> GetSelectCarts()
	{
		List< UnityShoppingCart > selectCarts = new List<UnityShoppingCart> ();

		Dictionary<int, UnityShoppingCart>.Enumerator iter = infoDict.GetEnumerator ();
		while(iter.MoveNext())
		{
			KeyValuePair<int, UnityShoppingCart> one = iter.Current;
			//购物车中需要购买的商品
			if (!unSelectShoppingCart.Contains(one.Value))
			{
				selectCarts.Add(one.Value);
			}
		}

		return selectCarts;
	}

	void DeleteSelect()
	{
		List<UnityShoppingCart> selectCarts = GetSelectCarts();
		if (selectCarts.Count > 0)
		{
			UnityShoppingCart[] carts = selectCarts.ToArray();
			DeleteCarts(carts);
		}
	}

	void OnDeleteCart(ShoppingCartPreview preview)
	{
		if (preview != null)
		{
			Debug.Log("Delete one cart");
			UnityShoppingCart cart = preview.shoppingCart;
			DeleteCarts(new UnityShoppingCart[]{cart});
		}
	}

	/// <summary>
	/// Deletes the given entries in one request using their comma-joined ids. On a reply it
	/// refreshes totals, drops the entries from the unselected list and removes them from the
	/// dictionary and the scroll view.
	/// </summary>
	void DeleteCarts(UnityShoppingCart[] carts)
	{
		if (carts.Length < 1) 
			return;

		int requestTick = BeginNextRequest();
		int deleteNum = carts.Length;

		string[] cartIDs = new string[deleteNum];
		
		for (int i = 0; i < deleteNum; i++)
		{
			cartIDs [i] = carts [i].CartId;
		}

		string cartIDinfo = string.Join (",", cartIDs);

		SimpleWebManager.DeleteShoppingCart (this, UserInfo.Inst.credentialToken, cartIDinfo, (cartResult)=>{
			OnResponse (requestTick);

			if (cartResult != null)
			{
				totalCountInCart = cartResult.GoodsTotalCount;
				totalPriceInCart = cartResult.GoodsTotalPrice;
				for(int i = 0; i < deleteNum; i++)
				{
					unSelectShoppingCart.Remove (carts [i]);
				}
				UpdateTotalInfo();

				// Walks from the highest index down, so any key shifting after a removal only
				// touches indices already checked.
				for(int index = infoDict.Count - 1; index >= 0; index--)
				{
					if(Array.IndexOf(carts,infoDict[index])!=-1)
					{
						UT.RemoveItemAndRearrangeKey(infoDict, index);
						scrollViewControl.DeleteItem(index);

					}
				}

			}
		});
	}

	/// <summary>
	/// Deselecting also unticks the select-all toggle; selecting removes the entry from the
	/// unselected list but does not re-tick the toggle.
	/// </summary>
	void OnSelectCart(ShoppingCartPreview preview, bool selectFlag)
	{
		UnityShoppingCart cart = preview.shoppingCart;

		if (selectFlag)
		{
			unSelectShoppingCart.Remove (cart);
		}
		else
		{

			if (!unSelectShoppingCart.Contains(cart))
			{
				unSelectShoppingCart.Add(cart);
			}
			tglSelectAllCart.value = false;
		}

		UpdateTotalInfo ();
	}
}
