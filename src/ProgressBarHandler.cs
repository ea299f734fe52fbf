/*
 * Drives one shared loading bar through static calls: ShowProgress maps each phase's 0–1 progress
 * onto its slice of the overall bar, then ShowLoadingProgress shows the container and redraws it.
 * Awake stores the instance, so it must run before any static call. At full progress, a flag makes
 * Update start a one-second coroutine that empties the fill and hides the container.
 */
using System.Collections;
using UnityEngine;

public class ProgressBarHandler : MonoBehaviour
{
    private static ProgressBarHandler instance;

    public UnityEngine.GameObject Container;
    public UILabel label;
    public UISprite background;
    public UISprite foreground;
    private bool hide = false;

    //static

    public static void ShowProgress(float progress, LoadingOptions loadingOptions)
    {
        // Values above 1 are ignored, so an input of 1.2 changes nothing on screen.
        if (progress > 1)
        {
            return;
        }

        switch (loadingOptions)
        {
            case LoadingOptions.Main:
                progress *= 0.5f;
                break;
            case LoadingOptions.Furnitures:
                // For example, Furnitures at 0.5 gives 0.5 + 0.125 = 0.625 of the whole bar.
                progress = 0.5f + progress * 0.25f;
                break;
            case LoadingOptions.Textures:
                progress = 0.75f + progress * 0.25f;
                break;
            default:
                break;
        }

        ShowLoadingProgress(progress);
    }

    private static void ShowLoadingProgress(float progress)
    {
        GameObject go = instance.Container;
        if (progress >= 1)
        {
            instance.Refresh(progress);
            instance.hide = true;
        }
        else
        {
            //not active
            if (go && !go.activeSelf)
            {
                go.SetActive(true);
            }
            instance.Refresh(progress);
        }
    }


    #region Unity events

    void Awake()
    {
        instance = this;
    }

    #endregion Unity events

    void Refresh(float progress)
    {
        // The cast truncates, so 0.999 shows as 99%.
        label.text = string.Format("{0}%", (int)(progress * 100));
        foreground.width = (int)(background.width * progress);
    }

    void Update()
    {
        if (hide)
        {
            StartCoroutine(Wait(1));
            hide = false;
        }
    }

    IEnumerator Wait(float value)
    {
        yield return new WaitForSeconds(value);

        foreground.width = 0;
        instance.Container.SetActive(false);
    }
}
