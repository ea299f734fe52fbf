/*
 * Shows a one-time paged tutorial for the tutorial type passed in as the view's data. Show forces
 * landscape and checks PlayerPrefs under that type's key. LoadTutorials closes at once for
 * returning users; otherwise it requests tutorial metadata, builds one texture page and one index
 * dot per page, and downloads each page image into its slot. UpdatePageIndexTip runs alongside,
 * moving the solid dot to the current page and swapping Skip for Login on the last page. Pressing
 * either button marks the type as seen and closes the view.
 */
using System.Collections;
using System.Collections.Generic;
using Brateza;
using Brateza.Extension;
using Brateza.Extension.Unity;
using Brateza.UI.Model;
using Brateza.Web;
using Brateza.Melmelio.Model;
using LitJson;
using UnityEngine;

public class UIView_AppStart : UIView
{
    private string tutorialType;
    public Transform btnSkip;
    public Transform btnLogin;
    public Transform pageIndexTips;
    public Transform pageIndexCirclePre;
    public Transform pageIndexSolid;
    public GameObject goTutorial;
    public Transform transScrollView;
    public UITexture pageItemPre;
    public UISprite sptPageItemLoading;
    public UIGrid pageGrid;

    private int pageCount;
    private bool isNewComer;

    public override void Show()
    {
        base.Show();

        // tutorialType serves as both the PlayerPrefs key and the "type" parameter of the web
        // request.
        tutorialType = data as string;
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        // Any non-empty stored value counts as seen, and SetNewComerFalse writes one.
        isNewComer = string.IsNullOrEmpty(PlayerPrefs.GetString(tutorialType));
        goTutorial.SetActive(false);
        StartCoroutine(LoadTutorials());
    }

    public override void Hide()
    {
        base.Hide();
    }

    private void SetNewComerFalse()
    {
        PlayerPrefs.SetString(tutorialType, "NONEW");
    }

    private IEnumerator LoadTutorials()
    {
        // The check is put off by one frame, so Close is never called from inside Show.
        yield return null;

        if (!isNewComer)
        {
            Close();
        }
        else
        {
            AppTutorial tutorialData = null;

            // tutorialData stays null if the text is null or the model reports an error, and the
            // check below then closes the view.
            yield return StartCoroutine(SimpleWebManager.Request("Unity/Wapbrowser/GetAppTutorial", (txt) =>
            {
                if (null != txt)
                {
                    JsonModel<AppTutorial> model = JsonMapper.ToObject<JsonModel<AppTutorial>>(txt);

                    if (!model.IsError)
                    {
                        tutorialData = model.Data;
                    }
                }
            }, "type", tutorialType));

            // Each of these failures closes the view without marking it seen, so the tutorial is
            // tried again on the next Show.
            if (null == tutorialData || !tutorialData.HasTutorialFiles
                || string.IsNullOrEmpty(tutorialData.TutorialBase))
            {
                Close();

                yield break;
            }

            goTutorial.SetActive(true);

            // Its first pass runs straight away, before pageCount is set below.
            StartCoroutine(UpdatePageIndexTip());

            pageCount = tutorialData.PageCount;
            string[] loadUrls = new string[pageCount];
            Transform gridTrans = pageGrid.transform;
            List<UITexture> textureList = new List<UITexture>();

            for (int i = 0; i < pageCount; ++i)
            {
                // Pages are fetched by zero-based index, so page 2 becomes TutorialBase/2.jpg.
                loadUrls[i] = string.Format("{0}/{1}.jpg", tutorialData.TutorialBase, i);

                UITexture texture = GameObject.Instantiate(pageItemPre) as UITexture;
                Transform page = texture.transform;
                page.parent = gridTrans;
                page.Reset();
                page.name = string.Format("{0}", i);

                // textureList follows the same order as loadUrls, so the index i in the download
                // callback picks the matching page.
                textureList.Add(texture);

                Transform tip = GameObject.Instantiate(pageIndexCirclePre) as Transform;
                tip.parent = pageIndexTips;
                tip.Reset();
                tip.localPosition = GetTipPos(i);
            }

            pageGrid.Reposition();

            // The templates are hidden only after all clones exist, so the clones are created
            // active.
            pageItemPre.gameObject.SetActive(false);
            pageIndexCirclePre.gameObject.SetActive(false);
            pageIndexSolid.localPosition = GetTipPos(0);

            yield return StartCoroutine(Singleton<DownloadManager>.Instance.StartTasks(
                loadUrls, (w, i) =>
                {
                    // Results with no response are skipped, as are results that arrive after
                    // goTutorial has been destroyed.
                    if (null != w && null != goTutorial)
                    {
                        Texture2D tex = w.textureNonReadable;
                        UITexture pageTexture = textureList[i];
                        pageTexture.mainTexture = tex;

                        // This finds the page clone's child named after the loading sprite and
                        // hides it once the image is set.
                        Transform loading = pageTexture.transform.Find(sptPageItemLoading.name);

                        if (null != loading)
                        {
                            loading.gameObject.SetActive(false);
                        }
                    }
                }));
        }
    }

    /// <summary>
    /// Dots are spaced 50 units apart and centred on zero. For example, three pages give -50, 0 and
    /// 50, and an index of 5 clamps to the last dot at 50.
    /// </summary>
    private Vector3 GetTipPos(int pageIndex)
    {
        pageIndex = Mathf.Clamp(pageIndex, 0, pageCount - 1);

        float offset = 50f;
        float basePosx = -(pageCount - 1) * offset * 0.5f;

        return Vector3.right * (basePosx + offset * pageIndex);
    }

    private IEnumerator UpdatePageIndexTip()
    {
        while (true)
        {
            // Half a cell is added so the index changes halfway between pages. With cellWidth 1000
            // and a scroll position of -600, x is 1100 and the index is 1.
            float x = pageGrid.cellWidth * 0.5f - transScrollView.localPosition.x;
            int index = Mathf.FloorToInt(x / pageGrid.cellWidth);

            // Once the current page is the last one or beyond, Login takes Skip's place.
            bool isEnd = index >= pageCount - 1;
            btnSkip.gameObject.SetActive(!isEnd);
            btnLogin.gameObject.SetActive(isEnd);

            pageIndexSolid.localPosition = GetTipPos(index);
            // The two yields mean the indicator updates every second frame.
            yield return null;
            yield return null;
        }
    }

    public void OnClick()
    {
        Transform clickButton = EventHelper.GetClickButton();

        if (null == clickButton)
        {
            return;
        }

        // Skip and Login act the same here: each marks the type as seen and closes the view.
        if (clickButton == btnSkip || clickButton == btnLogin)
        {
            SetNewComerFalse();
            Close();
        }
    }
}
