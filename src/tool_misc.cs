/*
 * Shared client helpers. Tool_Misc_Static adds extension methods for transforms, buttons and
 * collections. Tool_Misc offers static utilities for fitting a camera to objects, tracking
 * temporary render textures, picking objects by raycast, scheduling delayed actions, and loading
 * or scaling furniture. Its coroutine helpers run on Singleton<Tool_Misc>.Instance, so callers
 * need no MonoBehaviour of their own. Two static buffers, the issued render textures and the
 * pending browser log lines, persist across calls until CleanUp releases and clears both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Brateza.Web;
using UnityEngine;
using Brateza.Melmelio.Model;
using LitJson;

public static class Tool_Misc_Static
{
    /// <summary>
    /// Copies the children into an array first, so the caller can reparent or destroy them while
    /// looping without disturbing the transform's own enumeration.
    /// </summary>
    public static Transform[] Children(this Transform tx)
    {
        var childTransforms = new List<Transform>();
        foreach (Transform child in tx)
        {
            childTransforms.Add(child);
        }
        return childTransforms.ToArray();
    }

    /// <summary>
    /// 让按纽（最好是UISprite）变灰
    /// </summary>
    /// <param name="btnTrans">按纽(掉collider来实现让按纽失灵)</param>
    /// <param name="enableFlag">是否启用功能</param>
    public static void EnableButton(this Transform btnTrans, bool enableFlag)
    {
        // Turning the collider off is what blocks clicks; the sprite tint, white when enabled and
        // gray when not, only shows the state. Either component may be missing, and a missing one
        // is skipped.
        Collider collider = btnTrans.GetComponent<Collider>();
        if (collider != null)
        {
            collider.enabled = enableFlag;
        }
        UISprite sprite = btnTrans.GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.color = (enableFlag) ? Color.white : Color.gray;
        }
    }

    // http://stackoverflow.com/questions/1013820/numbering-is-out-of-order-when-inserting-or-removing-from-a-dictionary
    //维持原有顺序的方法
    public static void RemoveItemAndRearrangeKey<T>(this Dictionary<int, T> dict, int removeIdx)
    {
        // Keeps keys contiguous after a removal by lowering every key above removeIdx by one. For
        // example, keys 0,1,2,3 minus 1 become 0,2,3 and then 0,1,2; keys 0,2,5 minus 0 become
        // 1,4. A missing removeIdx leaves the dictionary unchanged.
        if (dict.ContainsKey(removeIdx))
        {
            dict.Remove(removeIdx);
            int count = dict.Keys.Count;
            int[] keys = new int[count];
            dict.Keys.CopyTo(keys, 0);
            List<int> keyList = new List<int>(keys);
            // Keys move in ascending order so that key-1 is always free, being either removeIdx or
            // a key that has just moved. In any other order, Add could hit an existing key and
            // throw.
            keyList.Sort();
            //根据key的顺序迁移value
            for (int i = 0; i < count; ++i)
            {
                int key = keyList[i];
                //移动比removeIdx大的值
                if (key > removeIdx)
                {
                    T data = dict[key];
                    dict.Remove(key);
                    key = key - 1;
                    dict.Add(key, data);
                }
            }
        }
    }

    /// <summary>
    /// Removes every element that is greater than or equal to markItem, as judged by
    /// markItem.CompareTo. The contents are copied first so that removing does not disturb
    /// iteration. For example, {1,4,7} with markItem 4 leaves {1}.
    /// </summary>
    public static void DeleteItemsNoLessThan<T>(this ICollection<T> collection, T markItem)
        where T : IComparable
    {
        int length = collection.Count;
        T[] dataArray = new T[length];
        collection.CopyTo(dataArray, 0);
        for (int i = 0; i < length; ++i)
        {
            T item = dataArray[i];
            if (markItem.CompareTo(item) <= 0)
            {
                collection.Remove(item);
            }
        }
    }
}

public class Tool_Misc : MonoBehaviour
{
    /// <summary>
    /// Temporary render textures issued by GetRenderTexture. Only textures in this set are released
    /// by the clean-up methods.
    /// </summary>
    private static HashSet<RenderTexture> renderTextureBuffer = new HashSet<RenderTexture>();

    /// <summary>
    /// Pending browser log lines, flushed when five have built up or on demand.
    /// </summary>
    private static List<string> browserConsoleLogBuffer = new List<string>();

    public static void AdjustCameraFov(Camera cam, Transform transTarget)
    {
        AdjustCameraFov(cam, new Transform[] { transTarget });
    }

    /// <summary>
    /// Starts from an inverted box (min at float.MaxValue, max at float.MinValue) so that the first
    /// Encapsulate replaces it; with no targets, that inverted box is returned. Each target is
    /// measured through toCameraPlaneMat times its own localToWorldMatrix, so the result lies in
    /// the space toCameraPlaneMat maps world space into.
    /// </summary>
    public static MyBound GetBound(Transform[] transTargets, Matrix4x4 toCameraPlaneMat)
    {
        MyBound boundResult = new MyBound(
            Vector3.one * float.MaxValue
            , Vector3.one * float.MinValue);
        foreach (Transform trans in transTargets)
        {
            MyBound tempBound = Utils.findMinMaxRecursive(
                trans, toCameraPlaneMat * trans.localToWorldMatrix, true, true);
            boundResult.Encapsulate(tempBound);
        }
        return boundResult;
    }

    /// <summary>
    /// Aims the camera at the targets and sets a vertical fieldOfView that fits them. Only the
    /// camera's rotation and FOV change; its position is never moved.
    /// </summary>
    public static void AdjustCameraFov(Camera cam, Transform[] transTargets)
    {
        Matrix4x4 toCameraPlaneMat;

        MyBound finalBound = GetBound(transTargets, Matrix4x4.identity);

        Vector3 centerPos = (finalBound.max + finalBound.min) / 2f;

        Vector3 newLookAtPos = centerPos;
        Transform camTrans = cam.transform;
        // Three passes refine the aim. Each pass looks at the current point, remeasures the
        // targets in camera-local space, and moves the point to the box center lowered by a tenth
        // of the box height, converted back to world space.
        for (int i = 0; i < 3; i++)
        {
            camTrans.LookAt(newLookAtPos);
            toCameraPlaneMat = camTrans.worldToLocalMatrix;
            finalBound = GetBound(transTargets, toCameraPlaneMat);
            centerPos = (finalBound.max + finalBound.min) / 2f;

            newLookAtPos = centerPos + (Vector3.down * (finalBound.max - finalBound.min).y * 0.1f);
            newLookAtPos = camTrans.localToWorldMatrix.MultiplyPoint3x4(newLookAtPos);
        }


        // Uses the larger distance from the camera axis so the off-center side still fits. d is
        // the nearest depth, which yields the widest required angle.
        float maxW = Mathf.Max(Mathf.Abs(finalBound.max.x), Mathf.Abs(finalBound.min.x));
        float maxH = Mathf.Max(Mathf.Abs(finalBound.max.y), Mathf.Abs(finalBound.min.y));

        float d = Mathf.Min(Mathf.Abs(finalBound.max.z), Mathf.Abs(finalBound.min.z));

        float guessH = maxH / d;

        float neededAngleH = Mathf.Atan(guessH) * Mathf.Rad2Deg;

        float guessW = maxW / d;

        // Dividing by aspect converts the horizontal need into the vertical angle that produces
        // it, since Unity's fieldOfView is vertical.
        float neededAngleW = Mathf.Atan(guessW / cam.aspect) * Mathf.Rad2Deg;

        float neededAngle = Mathf.Max(
            neededAngleH, neededAngleW);

        // Doubles the half-angle. For example, maxH 1 and d 2 give atan(0.5) ≈ 26.6°, so 53.1°
        // when height dominates.
        cam.fieldOfView = neededAngle * 2;
    }

    #region renderTexture
    /// <summary>
    /// Releases discardTexture only if this class issued it, then allocates a new temporary texture
    /// and records it. Passing the previous texture swaps it out in one call.
    /// </summary>
    public static RenderTexture GetRenderTexture(RenderTexture discardTexture, int width, int height, int depthBuffer = 16, RenderTextureFormat format = RenderTextureFormat.ARGB32)
    {
        if (renderTextureBuffer.Contains(discardTexture))
        {
            RenderTexture.ReleaseTemporary(discardTexture);
            renderTextureBuffer.Remove(discardTexture);
        }
        RenderTexture returnRT = RenderTexture.GetTemporary(width, height, depthBuffer, format);
        renderTextureBuffer.Add(returnRT);

        return returnRT;
    }

    public static void CleanRenderTexture(RenderTexture discardTexture)
    {
        if (renderTextureBuffer.Contains(discardTexture))
        {
            RenderTexture.ReleaseTemporary(discardTexture);
            renderTextureBuffer.Remove(discardTexture);
        }
    }

    /// <summary>
    /// Releases every tracked texture and also empties the browser log buffer without printing it.
    /// </summary>
    public static void CleanUp()
    {
        foreach (RenderTexture rt in renderTextureBuffer)
        {
            RenderTexture.ReleaseTemporary(rt);
        }
        renderTextureBuffer.Clear();

        browserConsoleLogBuffer.Clear();
    }
    #endregion

    #region transform


    /// <summary>
    /// Gets the transform from cam ray.
    /// </summary>
    /// <returns>The transform from cam ray.</returns>
    /// <param name="cam">Cam.</param>
    /// <param name="rayScreenPos">Screen pos.</param>
    /// <param name="findName">Need to check name.</param>
    /// <param name="maxDistance">Max distance.</param>
    public static Transform GetTransformFromCamRay(Camera cam, Vector3 rayScreenPos, string findName, float maxDistance)
    {
        // Returns the first hit whose collider name matches, in the order RaycastAll reports them,
        // which is not sorted by distance. Returns null if nothing matches within maxDistance.
        Ray ray = cam.ScreenPointToRay(rayScreenPos);
        RaycastHit[] raycastHits = Physics.RaycastAll(ray, maxDistance);
        foreach (RaycastHit hit in raycastHits)
        {
            if (hit.collider.name == findName)
            {
                return hit.transform;
            }
        }
        return null;
    }
    #endregion
    #region coroutine

    public static Coroutine StartCorout(IEnumerator routine)
    {
        return Singleton<Tool_Misc>.Instance.StartCoroutine(routine);
    }

    public static void BeginCoroutine(Action action, float interval, int count = 1, bool endOfFrame = false)
    {
        Singleton<Tool_Misc>.Instance.StartCoroutine(CallAction(action, interval, count, endOfFrame));
    }

    /// <summary>
    /// Runs action once, either right away or at end of frame, because count 0 skips the interval
    /// wait.
    /// </summary>
    public static void BeginCoroutine(Action action, bool endOfFrame)
    {
        Singleton<Tool_Misc>.Instance.StartCoroutine(CallAction(action, 0f, 0, endOfFrame));
    }


    /// <summary>
    /// With endOfFrame set, first waits for the end of the current frame. A count below 1 runs
    /// action once with no interval wait. Otherwise it runs count times, each after interval
    /// seconds; interval 0.5 and count 3 call at about 0.5, 1.0 and 1.5 s.
    /// </summary>
    static IEnumerator CallAction(Action action, float interval, int count, bool endOfFrame)
    {
        if (endOfFrame)
        {
            yield return new WaitForEndOfFrame();
        }

        //当count小于1次数（count=0）的时候直接调用
        if (count < 1)
        {
            action();
            yield break;
        }
        while (count-- > 0)
        {
            yield return new WaitForSeconds(interval);
            action();
        }
    }

    #endregion

    #region other

    // 默认furnitureAutoScale是1.5m
    public static void AutoScaleFurniture(Transform trans, float furnitureAutoScale=1.5f)
    {
        // Measures the bound of the named collider child; without that child the scale is left as
        // is. The factor multiplies the current localScale, so a largest side of 3 with the
        // default 1.5 gives a factor of 0.5.
        Transform transSelect = trans.FindChild(InteConstants.REL_FURNITURE_COLLIDER);
        if (transSelect != null)
        {
            MyBound bound = Utils.findMinMaxRecursive(transSelect);
            Vector3 boundSize = bound.Size();
            //获得包围盒的长宽高的最大值，将整个模型放缩到1.5m左右。
            float rightMaxSize = Mathf.Max(boundSize.x, boundSize.y, boundSize.z);
            //计算出缩放的比例
            float autoScale = furnitureAutoScale / rightMaxSize;
            trans.localScale *= autoScale;
        }
    }

    /// <summary>
    /// Casts one ray up to 1000 units from the mouse position and resolves the hit collider to its
    /// owning prefab through PrefabMarker. dataWrapper is reset first, so it is null whenever no
    /// furniture is returned. A prefab without a FurnitureDataWrapper is returned with a null
    /// wrapper, and one that is not selectable yields null for both.
    /// </summary>
    public static Transform GetHitFurnitureTrans(Camera cameraRay, Vector3 mousePos, ref FurnitureDataWrapper dataWrapper)
    {
        Ray finalRay = cameraRay.ScreenPointToRay(mousePos);
        // Draws the ray for Scene-view debugging only.
        Debug.DrawLine(finalRay.origin, finalRay.origin + finalRay.direction * 1000);

        RaycastHit hitInfo;
        Transform resultFurTrans = null;
        dataWrapper = null;
        if (Physics.Raycast(finalRay, out hitInfo, 1000))
        {
            PrefabMarker prefabMark = hitInfo.collider.gameObject.GetComponent<PrefabMarker>();
            if (prefabMark != null)
            {
                resultFurTrans = prefabMark.prefabGameObject.transform;
                dataWrapper = resultFurTrans.GetComponent<FurnitureDataWrapper>();
                if (dataWrapper != null)
                {
                    if (!IsSelectable(dataWrapper.fData))
                    {
                        dataWrapper = null;
                        resultFurTrans = null;
                    }
                }
            }
        }
        return resultFurTrans;
    }

    /// <summary>
    /// Only furniture that is both complete and saleable can be picked.
    /// </summary>
    public static bool IsSelectable(FurnitureData fData)
    {
        return fData.Completemodel && fData.Saleable;
    }

    /// <summary>
    /// Fetches attributes only when the data is marked incomplete, and copies the three attribute
    /// fields when the reply reports no error; updateCompleted still runs after an error reply.
    /// Otherwise the attribute list is made non-null and updateCompleted runs at once, so callers
    /// must handle both immediate and later completion.
    /// </summary>
    public static void UpdateFurnitureAttributes(FurnitureData furData, Action updateCompleted = null)
    {
        //残缺状态
        if (furData.IsNeedUpdateAttributes)
        {
            //发送请求
            WebManager.GetProductAttributesByID(UserInfo.Inst.credentialToken
                , furData.ID
                , furData.prefabName
                , delegate(ServerPageInOut pageInOut)
                {
                    //处理返回值
                    if (furData != null)
                    {
                        JsonModel<FurnitureData> model = JsonMapper.ToObject<JsonModel<FurnitureData>>(pageInOut.result);
                        if (!model.IsError)
                        {
                            FurnitureData dataReturn = model.Data;
                            furData.chineseAttributes = dataReturn.chineseAttributes;
                            furData.attributes = dataReturn.attributes;
                            furData.attributeTemplates = dataReturn.attributeTemplates;
                        }

                        if (updateCompleted != null)
                        {
                            updateCompleted();
                        }
                    }
                });
        }
        else
        {
            if (furData.attributes == null)
            {
                furData.attributes = new List<FurnitureAttribute>();
            }
            //直接返回
            if(updateCompleted != null)
            {
                updateCompleted();
            }
        }
    }

    /// <summary>
    /// Builds base + brand/type/prefabName_0.png with the version as the query, then passes it
    /// through Tools_Path.getURL. For example, base "B/", brand "b", type "t", prefab "p" and
    /// Version 3 give "B/b/t/p_0.png?v3".
    /// </summary>
    public static string GetFurniturePreviewURL(FurnitureData furnitureData)
    {
        string imgURL = string.Format(
            "{0}{1}/{2}/{3}_0.png?v{4}",
            RunTimePreference.Instance.FurniturePreviewBase,
            furnitureData.brand,
            furnitureData.type,
            furnitureData.prefabName,
            furnitureData.Version
        );
        return Tools_Path.getURL(imgURL);
    }


    /// <summary>
    /// Logs four memory figures in KB (divided by 1024) with thousands separators, tagged with
    /// location.
    /// </summary>
    public static void DumpMemory(string location)
    {
        Debug.Log(string.Format(
                      "{0}-TotalAllocated:{1:N0}\tHeap:{2:N0}\tMonoUsed:{3:N0}\tMonoHeap:{4:N0}",
                      location,
                      Profiler.GetTotalAllocatedMemory() / 1024u,
                      Profiler.usedHeapSize / 1024u,
                      Profiler.GetMonoUsedSize() / 1024u,
                      Profiler.GetMonoHeapSize() / 1024u
                  ));
    }

    /// <summary>
    /// 缓存浏览器端的调试信息，经一段时间一次性print出来
    /// 方便接收端截屏观测
    /// </summary>
    public static void FlushBrowserConsoleLog()
    {
        // Prints all buffered lines as one log entry, each followed by a blank line. The buffer is
        // cleared even when it was empty.
        if (browserConsoleLogBuffer.Count > 0)
        {
            StringBuilder strBuff = new StringBuilder();
            foreach (var log in browserConsoleLogBuffer)
            {
                strBuff.AppendLine(log);
                strBuff.AppendLine();
            }
            Debug.Log(strBuff.ToString());
        }

        browserConsoleLogBuffer.Clear();
    }

    /// <summary>
    /// 缓存浏览器端的调试信息，经一段时间一次性print出来
    /// 方便接收端截屏观测
    /// </summary>
    public static void BrowserConsoleLog(string info, bool immediatelyFlush = false)
    {
        // Null or empty info is not buffered, but immediatelyFlush still prints earlier lines. The
        // fifth buffered line triggers a flush automatically.
        if (!string.IsNullOrEmpty(info))
        {
            browserConsoleLogBuffer.Add(info);
        }

        if (immediatelyFlush || browserConsoleLogBuffer.Count >= 5)
        {
            FlushBrowserConsoleLog();
        }
    }
    #endregion
}
