/*
 * Shows one shopping cart entry. Assigning shoppingCart fills the style, brand and size labels,
 * starts a delayed download of the furniture preview and writes the quantity and price. Clicks
 * come through OnClick and typed quantities through OnChangeNum. Quantity changes are written into
 * the cart entry and reported with onUpdateQuantity, and delete and select clicks go to onDelete
 * and onSelect. While IsRefreshing is true the quantity input is disabled and clicks are ignored.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Brateza.Melmelio.Model;
using Brateza.Helper;
using Brateza.Web;

/// <summary>
/// 购物车预览界面脚本
/// </summary>
public class ShoppingCartPreview : MonoBehaviour
{
    public Transform btnDelete;
    public Transform btnIncrease;
    public Transform btnDecrease;
    public Transform btnSelect;
    public GameObject goLoadingTip;
    public GameObject goContent;
    public UIInput inputNum;
    public UILabel lblPrice;
    public UILabel lblBrand;
    public UILabel lblStyleName;
    public UILabel lblSize;
    public UITexture uiTextureFur;
    public GameObject goUnselectMask;

    /// <summary>
    /// Longer side of the preview box in pixels. Downloaded textures over twice this size are
    /// halved first.
    /// </summary>
    private const int PreviewMaxSize = 220;

    private string loadedTextureUrl;

    private UnityShoppingCart _shoppingCart;

    public Action<ShoppingCartPreview> onUpdateQuantity;

    public Action<ShoppingCartPreview> onDelete;

    public Action<ShoppingCartPreview, bool> onSelect;

    private bool _isRefreshing;

    /// <summary>
    /// Set from outside while a quantity update is pending. Assigning a new cart entry resets it to
    /// false.
    /// </summary>
    public bool IsRefreshing
    {
        get
        {
            return _isRefreshing;
        }
        set
        {
            _isRefreshing = value;
            inputNum.enabled = !_isRefreshing;
        }
    }

    public UnityShoppingCart shoppingCart
    {
        get
        {
            return _shoppingCart;
        }
        set
        {
            if (_shoppingCart != value)
            {
                // A new entry cancels the refreshing state.
                IsRefreshing = false;
                _shoppingCart = value;
                if (_shoppingCart != null)
                {
                    FurnitureData furData = _shoppingCart.FurnitureData;
                    if (furData != null)
                    {
                        Dictionary<string, string> chineseAttributes = furData.chineseAttributes;
                        lblStyleName.text = furData.StyleName;

                        //品牌
                        string brandKey = "品牌";
                        // The localized attribute wins over the brand field when the key exists.
                        string brand = chineseAttributes.ContainsKey(brandKey) ? chineseAttributes[brandKey] : furData.brand;
                        lblBrand.text = string.Format("品牌: {0}", brand);

                        //家具尺寸
                        string size = furData.Size;
                        if (size != null)
                        {
                            // 去掉cm部分
                            int idx = size.IndexOf("cm", 0);
                            // Formatting happens only when "cm" appears after the first character
                            // and the text has at least three '*' parts.
                            if (idx > 0 && size.Split('*').Length >= 3)
                            {
                                size = size.Substring(0, idx);
                                string[] sizeList = size.Split('*');
                                // For example "120*60*75cm" becomes "尺寸: 120.00*60.00*75.00".
                                size = string.Format("尺寸: {0:F2}*{1:F2}*{2:F2}", Convert.ToDouble(sizeList[0]), Convert.ToDouble(sizeList[1]), Convert.ToDouble(sizeList[2]));
                            }
                        }
                        // When the size text does not match that pattern, it is shown as it is,
                        // without the prefix.
                        lblSize.text = size;
                    }

                    string newLoadTexURL = Tool_Misc.GetFurniturePreviewURL(_shoppingCart.FurnitureData);
                    // URLs that differ only in letter case count as the same image, so no reload
                    // happens.
                    if (!string.Equals(loadedTextureUrl, newLoadTexURL, StringComparison.OrdinalIgnoreCase))
                    {
                        loadedTextureUrl = newLoadTexURL;
                        StartCoroutine(LoadTexture());
                    }
                    UpdateInfo();
                }
            }
        }
    }

    public void OnClick()
    {
        Transform trans = EventHelper.GetClickButton();
        if (null == trans)
        {
            return;
        }

        // Clicks are dropped while an update is pending, so the quantity cannot change twice
        // before the first update is handled.
        if (IsRefreshing)
        {
            return;
        }

        if (trans == btnDelete)
        {
            if (this.onDelete != null)
            {
                onDelete(this);
            }
        }
        else if (trans == btnIncrease)
        {
            _shoppingCart.Quantity += 1;
            UpdateInfo(true);
        }
        else if (trans == btnDecrease)
        {
            // The quantity never goes below 1 through the button.
            if (shoppingCart.Quantity > 1)
            {
                _shoppingCart.Quantity -= 1;
                UpdateInfo(true);
            }
        }
        else if (trans == btnSelect)
        {
            // The mask being visible means the entry is unselected, so a click selects it, and the
            // reverse.
            bool isSelect = goUnselectMask.activeSelf;
            SetSelectUI(isSelect);
            if (onSelect != null)
            {
                onSelect(this, isSelect);
            }
        }
    }

    public void OnChangeNum()
    {
        int num;
        // Text that does not parse leaves 0. With the clamp below, "abc", "0" and "-3" all become
        // 1.
        int.TryParse(inputNum.value, out num);
        num = Mathf.Max(1, num);
        inputNum.value = num.ToString();

        if (_shoppingCart != null && _shoppingCart.Quantity != num)
        {
            _shoppingCart.Quantity = num;
            if (onUpdateQuantity != null)
            {
                onUpdateQuantity(this);
            }
        }
    }

    public void SetSelectUI(bool isSelect)
    {
        goUnselectMask.SetActive(!isSelect);
    }

    /// <summary>
    /// Refreshes the quantity and price labels. Only when respondToASP is true is onUpdateQuantity
    /// raised.
    /// </summary>
    public void UpdateInfo(bool respondToASP = false)
    {
        inputNum.value = _shoppingCart.Quantity.ToString();
        lblPrice.text = String.Format("￥{0}", _shoppingCart.TotalPrice);
        if (respondToASP && onUpdateQuantity != null)
        {
            onUpdateQuantity(this);
        }
    }

    private IEnumerator LoadTexture()
    {
        string curLoadURL = loadedTextureUrl;
        goLoadingTip.SetActive(true);
        goContent.SetActive(false);

        // A one-second wait, so only the last of several quick reassignments downloads. Earlier
        // ones leave the loading tip for the newest load.
        yield return new WaitForSeconds(1f);

        if (curLoadURL == loadedTextureUrl)
        {
            yield return StartCoroutine(Singleton<DownloadManager>.Instance.StartTasks(
                new string[] { curLoadURL },
                ((w, i) =>
                {
                    if (w != null && curLoadURL == loadedTextureUrl && uiTextureFur != null)
                    {
                        Texture2D tex2d = w.texture;
                        // Textures wider or taller than 440 pixels are halved before display.
                        if (tex2d.width > 440 || tex2d.height > 440)
                        {
                            tex2d = TextureHelper.GetResizeTexture(tex2d, 0.5f);
                        }
                        SetPreview(tex2d);
                        goLoadingTip.SetActive(false);
                        goContent.SetActive(true);
                    }
                })));

            yield return null;
            // Waits a frame after the download, then unloads unused assets and runs a collection.
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }

    private void SetPreview(Texture furTexture)
    {
        bool hasFur = furTexture != null;
        if (hasFur)
        {
            uiTextureFur.color = Color.white;
            uiTextureFur.mainTexture = furTexture;
            // Keeps the aspect ratio inside a 220 pixel box. 400x200 gives 220x110, and 200x400
            // gives 110x220.
            float scale = (float)furTexture.height / furTexture.width;
            if (scale < 1)
            {
                uiTextureFur.width = PreviewMaxSize;
                uiTextureFur.height = (int)(PreviewMaxSize * scale);
            }
            else
            {
                uiTextureFur.width = (int)(PreviewMaxSize / scale);
                uiTextureFur.height = PreviewMaxSize;
            }
        }
        uiTextureFur.enabled = hasFur;
    }
}
