/*
 * Shows a furniture thumbnail that loads from the web when furnitureData changes, and grows and
 * rises in depth when selected. Clicks on btnSelect are passed to onSelect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brateza.Melmelio.Model;

public class FurniturePreview : MonoBehaviour
{
    public Transform btnSelect;

    FurnitureData furData;
    public FurnitureData furnitureData
    {
        get
        {
            return furData;
        }
        set
        {
            // New data clears the old image, which brings up the loading tip, before the load
            // starts.
            if (value != furData)
            {
                SetPreview(null);
                furData = value;
                StartCoroutine(LoadTexture());
            }
        }
    }

    public int ID { get; set; }

    const int PreviewMaxSize = 90;
    public UITexture texturePreview;
    public UISprite bgSprite;
    public GameObject goLoadingTip;

    string CurMainImgUrl
    {
        get
        {
            return Tool_Misc.GetFurniturePreviewURL(furnitureData);
        }
    }

    public System.Action<FurniturePreview> onSelect;
    System.Collections.IEnumerator LoadTexture()
    {
        // Captures the URL, waits one second and compares it with the current one, so data changed
        // during the wait skips the download. The callback checks again, so a late result for old
        // data is dropped.
        string loadURL = CurMainImgUrl;
        yield return new WaitForSeconds(1f);
        if (string.Equals(loadURL, CurMainImgUrl))
        {
            yield return StartCoroutine(Singleton<Brateza.Web.DownloadManager>.Instance.StartTasks(new string[] { loadURL }, (WWW w, int i) =>
            {
                if (w != null && texturePreview != null && string.Equals(loadURL, CurMainImgUrl))
                {
                    Texture2D tex = w.texture;
                    // A texture wider or taller than 180 pixels goes through GetResizeTexture at
                    // 0.5 before it is shown.
                    if (tex.width > 180 || tex.height > 180)
                    {
                        tex = Brateza.Helper.TextureHelper.GetResizeTexture(tex, 0.5f);
                    }
                    SetPreview(tex);
                }
            }, false, null, 3, 0.1f, true, 4, null));
            yield return null;
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }

    void SetPreview(Texture texture)
    {
        bool isHaveTex = texture != null;
        if (isHaveTex)
        {
            texturePreview.color = Color.white;
            texturePreview.mainTexture = texture;
            // Fits the texture into a 90x90 box and keeps its shape: 200x100 gives scale 0.5 and a
            // size of 90x45, while 100x200 gives scale 2 and a size of 45x90.
            float scale = ((float)texture.height) / texture.width;
            if (scale < 1)
            {
                texturePreview.width = PreviewMaxSize;
                texturePreview.height = (int)(PreviewMaxSize * scale);
            }
            else
            {
                texturePreview.width = (int)(PreviewMaxSize / scale);
                texturePreview.height = PreviewMaxSize;
            }
        }
        // A null texture hides the preview and shows the loading tip instead.
        texturePreview.enabled = isHaveTex;

        goLoadingTip.SetActive(!isHaveTex);
    }

    bool isSelected = false;
    public void Select(bool isSelect)
    {
        // Acts only on a change, so the depth shift of 100 is never applied twice. Every child
        // widget, inactive ones too, moves up when selected and back down when deselected, so the
        // enlarged item draws over its neighbors.
        if (isSelect != isSelected)
        {
            isSelected = isSelect;
            transform.localScale = Vector3.one * (isSelect ? 1.5f : 1f);
            int addValue = 100 * (isSelect ? 1 : -1);
            UIWidget[] widgets = transform.GetComponentsInChildren<UIWidget>(true);
            foreach (var item in widgets)
            {
                item.depth += addValue;
            }
            bgSprite.spriteName = isSelect ? "UI-45" : "UI-44";
        }
    }

    public void OnClick()
    {
        Transform click = EventHelper.GetClickButton();
        if (null == click)
        {
            return;
        }

        if (click == btnSelect)
        {
            if (onSelect != null)
            {
                onSelect(this);
            }
        }
    }
}
