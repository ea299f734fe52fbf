/*
 * Shows a long grid list with a small pool of item transforms, binding them only to the indices
 * near the scroll bar position. Init sizes the layout from the UIGrid and the caller's counts,
 * asks the caller to fill the pool, and places two empty guard widgets at the first and last
 * cells. UpdateItems turns the scroll bar value into a column, works out the index range to show,
 * recycles or takes over transforms for that range, and reports each one through onShowItem. Items
 * fill columns of grid.maxPerLine cells. PrevCol, NextCol and SlideToColumn move by tweening the
 * scroll bar value, and DeleteItem shrinks the count and rebinds what remains.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Brateza.UI.Core;

public class ScrollViewControl : MonoBehaviour
{
    /// <summary>
    /// The callback fills itemsList with item transforms. needNum is the pool size Init asks for,
    /// and the list's final count becomes the pool size.
    /// </summary>
    public delegate void GetItemsCache(ref List<Transform> itemsList, int needNum);
    /// <summary>
    /// Called with isShow true for every index in the visible range on each update, and with false
    /// for bound indices that fall outside it.
    /// </summary>
    public delegate void ShowItemDelegate(int itemIdx, Transform itemTrans, bool isShow);
    public delegate void DeleteItemDelegate(int itemIdx, Transform itemTrans);

    public Transform itemParent;
    public UIScrollBar scrollBar;
    public UIGrid grid;

    public ShowItemDelegate onShowItem;
    public DeleteItemDelegate onDeleteItem;

    private int maxItemNum = 0;
    private int viewItemNum = 0;
    /// <summary>
    /// Cells per column, from grid.maxPerLine.
    /// </summary>
    private int viewRowNum = 0;
    private int viewColNum = 0;
    /// <summary>
    /// Column count, rounded up so that a partly filled last column is counted.
    /// </summary>
    private int totalColNum = 0;

    /// <summary>
    /// Pool size taken from the list the caller filled. When it is 0, UpdateItems does nothing.
    /// </summary>
    private int itemsCacheNum = 0;

    private float cellWidth = 1f;
    private float cellHeight = 1f;
    /// <summary>
    /// When true, one extra column on each side of the view is kept bound.
    /// </summary>
    public bool needExternEdgeItem = true;

    /// <summary>
    /// Empty widgets placed at the first and last cells, so widgets exist at both ends of the full
    /// list even though only nearby items are bound.
    /// </summary>
    private Transform startGuardTrans;
    private Transform endGuardTrans;
    private UIWidget.Pivot pivot;

    /// <summary>
    /// Index to transform for bound items. Entries can stay here after they leave the visible
    /// range.
    /// </summary>
    private Dictionary<int, Transform> itemsInfo = new Dictionary<int, Transform>();
    /// <summary>
    /// Unbound, hidden transforms waiting to be reused. UpdateItems takes them from the end of the
    /// list.
    /// </summary>
    private List<Transform> itemsCache = new List<Transform>();

    /// <summary>
    /// Integer half: 5 visible columns give 2, and 4 give 2.
    /// </summary>
    private int HalfViewColNum
    {
        get
        {
            return viewColNum / 2;
        }
    }

    public void Init(int pageSize, int viewColNum, int totalItemCount, GetItemsCache onGetItemsCache, UIWidget.Pivot itemPivot = UIWidget.Pivot.Center)
    {
        // Destroys every child, guard objects included, and forgets the guards, so
        // UpdateRangeGuard makes new ones.
        RemoveAllItems();

        maxItemNum = totalItemCount;
        // A maxPerLine of 0 or less is treated as one cell per column.
        viewRowNum = Mathf.Max(1, grid.maxPerLine);
        this.viewColNum = viewColNum;
        viewItemNum = viewRowNum * viewColNum;
        // Ceiling division: 10 items with 3 per column give (10 + 2) / 3 = 4 columns.
        totalColNum = (maxItemNum + viewRowNum - 1) / viewRowNum;
        cellWidth = grid.cellWidth;
        cellHeight = grid.cellHeight;
        pivot = itemPivot;

        if (onGetItemsCache != null)
        {
            // With pageSize 4, 2 visible columns and 3 rows, this is Max(8, 2, 6 + 2) = 8
            // transforms requested.
            int itemsCacheNum = Mathf.Max(pageSize * 2, 2, viewItemNum + viewColNum);
            onGetItemsCache(ref itemsCache, itemsCacheNum);

            foreach (var itemTrans in itemsCache)
            {
                // These are parented after RemoveAllItems has run its destroy loop, so that loop
                // does not destroy them.
                itemTrans.parent = itemParent;
                itemTrans.localScale = Vector3.one;
                itemTrans.gameObject.SetActive(false);
            }
            this.itemsCacheNum = itemsCache.Count;
        }

        // itemsInfo was just cleared in RemoveAllItems, so this only matters if that changes.
        if (itemsInfo.Count > 0)
        {
            Dictionary<int, Transform>.ValueCollection itemsInfoValue = itemsInfo.Values;
            foreach (var item in itemsInfoValue)
            {
                if (item != null)
                {
                    item.gameObject.SetActive(false);
                    itemsCache.Add(item);
                }
            }
            itemsInfo.Clear();
        }

        // Guards are placed first, then the items in the current range are bound.
        UpdateRangeGuard();
        UpdateItems();
    }

    private void UpdateRangeGuard()
    {
        // The guard widgets are centered, so they are shifted from the item pivot to the cell
        // center. A Center pivot gives no shift, and TopLeft shifts by half a cell right and down.
        Vector2 offset = NGUIMath.GetPivotOffset(pivot);
        Vector3 offsetPos = new Vector3(cellWidth * (0.5f - offset.x), cellHeight * (0.5f - offset.y));
        if (startGuardTrans == null)
        {
            GameObject startItem = new GameObject("startGuard");
            UIWidget uiWidget = startItem.AddComponent<UIWidget>();
            uiWidget.width = (int)cellWidth;
            uiWidget.height = (int)cellHeight;
            Transform trans = startItem.transform;
            trans.parent = itemParent;
            trans.localScale = Vector3.one;
            startGuardTrans = trans;
        }
        startGuardTrans.localPosition = GetOffsetLocalPos(0) + offsetPos;

        if (endGuardTrans == null)
        {
            GameObject endItem = new GameObject("endGuard");
            UIWidget uiWidget = endItem.AddComponent<UIWidget>();
            uiWidget.width = (int)cellWidth;
            uiWidget.height = (int)cellHeight;
            Transform trans = endItem.transform;
            trans.parent = itemParent;
            trans.localScale = Vector3.one;
            endGuardTrans = trans;
        }
        // The last cell of the last column, even when that column is only partly filled.
        endGuardTrans.localPosition = GetOffsetLocalPos(viewRowNum * totalColNum - 1) + offsetPos;
    }

    /// <summary>
    /// Re-places the guards and rebinds items after the item count or layout changes, as DeleteItem
    /// does.
    /// </summary>
    public void Refresh()
    {
        UpdateRangeGuard();
        UpdateItems();
    }

    /// <summary>
    /// 清除所有滚动条item
    /// </summary>
    private void RemoveAllItems()
    {
        // Destroy takes effect at the end of the frame, so these objects still exist during the
        // rest of this call.
        foreach (Transform child in itemParent)
        {
            Destroy(child.gameObject);
        }
        itemsInfo.Clear();
        itemsCache.Clear();
        startGuardTrans = null;
        endGuardTrans = null;
    }

    private int GetScrollBarIndicateCol()
    {
        // With 10 columns, 4 visible and a value of 0.5, this gives (int)(0.5 * 6) + 2 = 5.
        return (int)(scrollBar.value * (totalColNum - viewColNum)) + HalfViewColNum;
    }

    private float GetScrollBarValue(int indicateCol)
    {
        // Inverse of GetScrollBarIndicateCol. Column 5 with 10 columns and 4 visible gives (5 - 2)
        // / 6 = 0.5, and columns near either end snap to 0 or 1.
        if (indicateCol < HalfViewColNum || totalColNum <= viewColNum)
        {
            return 0f;
        }

        if (indicateCol > totalColNum - 1 - HalfViewColNum)
        {
            return 1f;
        }

        float value = (float)(indicateCol - HalfViewColNum) / (totalColNum - viewColNum);
        return value;
    }
    /// <summary>
    /// 获得应该在view范围内的item indexrange（包含两侧可见）
    /// [maxRow-minRow]
    /// </summary>
    private int[] GetViewIdxRange()
    {
        // For example, with column 5 indicated, 4 visible columns and the extra edge column on,
        // this gives columns 2 to 7. With 3 per column and 30 items, that is indices 6 to 23.
        int externColNum = needExternEdgeItem ? 1 : 0;
        int halfExternPageNum = HalfViewColNum + externColNum;
        int indicateCol = GetScrollBarIndicateCol();
        int startCol = Mathf.Max(0, indicateCol - halfExternPageNum);
        int endCol = Mathf.Min(startCol + viewColNum + (externColNum * 2), totalColNum);

        // Both ends are capped at the last item, so a partly filled final column does not run past
        // maxItemNum.
        int startViewItemIdx = Mathf.Min(startCol * viewRowNum, maxItemNum - 1);
        int endViewItemIdx = Mathf.Min(endCol * viewRowNum - 1, maxItemNum - 1);

        return new int[] { startViewItemIdx, endViewItemIdx };
    }

    private void ShowItem(int idx, Transform trans, bool isShow)
    {
        if (onShowItem != null)
        {
            onShowItem(idx, trans, isShow);
        }
    }

    private void UpdateItems()
    {
        // Nothing can be bound without a pool or without items.
        if (itemsCacheNum < 1 || maxItemNum < 1)
        {
            return;
        }

        int[] range = GetViewIdxRange();
        int startIdx = range[0];
        int maxIdx = range[1];

        // The bound indices are sorted so that the two pointers below can take over items from the
        // far ends first.
        int[] keys = new int[itemsInfo.Keys.Count];
        itemsInfo.Keys.CopyTo(keys, 0);
        List<int> keysList = new List<int>(keys);
        keysList.Sort();
        keys = keysList.ToArray();

        int minKeysStartIdx = 0;
        int maxKeysStartIdx = keys.Length - 1;
        for (int i = 0; i < keys.Length; i++)
        {
            int nowKeyIdx = keys[i];
            // Out-of-range items are only reported as hidden. They stay in itemsInfo until the
            // loop below takes them over.
            if (nowKeyIdx < startIdx
                || nowKeyIdx > maxIdx)
            {
                ShowItem(nowKeyIdx, itemsInfo[nowKeyIdx], false);
            }
        }

        for (int i = startIdx; i <= maxIdx; i++)
        {
            Transform itemTrans = null;
            if (!itemsInfo.ContainsKey(i))
            {
                // Free pool transforms are used before any bound item is reassigned.
                if (itemsCache.Count > 0)
                {
                    itemTrans = itemsCache[itemsCache.Count - 1];
                    itemsCache.Remove(itemTrans);
                }
                else
                {
                    // With the pool empty, a bound item is taken from the sorted keys. The two
                    // pointers move inward, so each key is taken at most once per call.
                    if (minKeysStartIdx <= maxKeysStartIdx)
                    {
                        int minKey = keys[minKeysStartIdx];
                        int maxKey = keys[maxKeysStartIdx];
                        int replaceKey = 0;
                        // Takes whichever end of the sorted keys lies farther from the index being
                        // filled.
                        if (Mathf.Abs(i - minKey) > Mathf.Abs(i - maxKey))
                        {
                            itemTrans = itemsInfo[minKey];
                            replaceKey = minKey;
                            minKeysStartIdx++;
                        }
                        else
                        {
                            itemTrans = itemsInfo[maxKey];
                            replaceKey = maxKey;
                            maxKeysStartIdx--;
                        }
                        itemsInfo.Remove(replaceKey);
                        // Runs each time an item is reassigned, to release assets left unused by
                        // the old binding.
                        Resources.UnloadUnusedAssets();
                    }
                }

                if (itemTrans != null)
                {
                    // The spring is disabled so a reused transform jumps straight to its new cell
                    // instead of sliding from its old place.
                    SpringPosition springPos = itemTrans.GetComponent<SpringPosition>();
                    if (springPos != null)
                    {
                        springPos.enabled = false;
                    }

                    itemTrans.localPosition = GetOffsetLocalPos(i);
                    itemsInfo.Add(i, itemTrans);
                }
                else
                {
                    UnityEngine.Debug.LogError("UpdateItems no cache trans");
                    continue;
                }
            }
            else
            {
                itemTrans = itemsInfo[i];
                // Items that are already bound spring to their slot, which animates the shift
                // after a deletion.
                SpringPosition.Begin(itemTrans.gameObject, GetOffsetLocalPos(i), 10f);
            }

            if (itemTrans != null)
            {
                // Both reused and already bound items are reported, so onShowItem must handle
                // being called repeatedly for the same index.
                ShowItem(i, itemTrans, true);
            }
        }
    }

    /// <summary>
    /// Rebinds items for the current scroll bar value.
    /// </summary>
    public void OnScrollBarChange()
    {
        UpdateItems();
    }

    public void PrevCol()
    {
        // Moves back by one page of visible columns.
        SlideColumn(-viewColNum);
    }

    public void NextCol()
    {
        SlideColumn(viewColNum);
    }

    /// <summary>
    /// 滑动页
    /// </summary>
    /// <param name="slideColNum"></param>
    private void SlideColumn(int slideColNum)
    {
        // Nothing to scroll when all columns fit in the view.
        if (totalColNum <= viewColNum || slideColNum == 0)
        {
            return;
        }

        int nowCol = GetScrollBarIndicateCol();
        // Clamps the target column. Moving 4 columns from column 8 of 10 targets column 9, which
        // maps to a value of 1.
        int wantCol = Mathf.Clamp(nowCol + slideColNum, 0, totalColNum - 1);
        float wantSliderValue = GetScrollBarValue(wantCol);

        if (scrollBar.value != wantSliderValue)
        {
            // iTween calls SlideBarTween by name on this object at each step of the 0.2 second
            // tween, so renaming that method stops the slide.
            iTween.ValueTo(gameObject, iTween.Hash("from", scrollBar.value,
            "to", wantSliderValue, "time", 0.2f, "onUpdate", "SlideBarTween", "easetype", iTween.EaseType.easeInOutSine));
        }
        else
        {
            scrollBar.value = wantSliderValue;
        }
    }

    /// <summary>
    /// Unlike SlideColumn, the target column is not clamped. GetScrollBarValue turns out-of-range
    /// columns into 0 or 1.
    /// </summary>
    public void SlideToColumn(int targetCol)
    {
        float wantSliderValue = GetScrollBarValue(targetCol);
        if (Mathf.Abs(scrollBar.value - wantSliderValue) > float.Epsilon)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", scrollBar.value,
            "to", wantSliderValue, "time", 0.2f, "onUpdate", "SlideBarTween", "easetype", iTween.EaseType.easeInOutSine));
        }
        else
        {
            scrollBar.value = wantSliderValue;
        }
    }

    /// <summary>
    /// Linear search over bound items. It returns -1 for pooled or unknown transforms, and it can
    /// return an off-screen index that is still bound.
    /// </summary>
    public int GetItemIdx(Transform itemTrans)
    {
        int itemIdx = -1;
        foreach (var item in itemsInfo)
        {
            if (item.Value == itemTrans)
            {
                itemIdx = item.Key;
                break;
            }
        }
        return itemIdx;
    }

    public void DeleteItem(int removeIdx)
    {
        // Indices outside 0..maxItemNum-1 are ignored.
        if (0 <= removeIdx && removeIdx < maxItemNum)
        {
            Transform removeItemTrans;
            if (itemsInfo.TryGetValue(removeIdx, out removeItemTrans))
            {
                removeItemTrans.gameObject.SetActive(false);
                itemsCache.Add(removeItemTrans);
            }
            // An index with no row still moves the rows after it up by one.
            itemsInfo[removeIdx] = null;
            Tool_Misc_Static.RemoveItemAndRearrangeKey<Transform>(itemsInfo, removeIdx);
            // With 10 items and 3 per column, deleting one leaves 9 items in (9 + 2) / 3 = 3
            // columns.
            maxItemNum--;
            totalColNum = (maxItemNum + viewRowNum - 1) / viewRowNum;
            Refresh();
        }
    }

    /// <summary>
    /// Target of the iTween onUpdate callback. It only sets the scroll bar value.
    /// </summary>
    private void SlideBarTween(float val)
    {
        scrollBar.value = val;
    }

    /// <summary>
    /// Index to grid position. With 3 per column, index 7 is column 2, cell 1, which gives
    /// (cellWidth, -2 * cellHeight) for Horizontal and (2 * cellWidth, -cellHeight) otherwise. With
    /// one cell per column, every index is in column 0 at cell idx.
    /// </summary>
    private Vector3 GetOffsetLocalPos(int idx)
    {
        UIGrid.Arrangement arrangement = grid.arrangement;

        int rowIdx = idx;
        int colIdx = 0;
        if (viewRowNum > 1)
        {
            colIdx = idx / viewRowNum;
            rowIdx = idx % viewRowNum;
        }

        float z = 0f;
        Vector3 localPos = arrangement == UIGrid.Arrangement.Horizontal ?
        new Vector3(cellWidth * rowIdx, -cellHeight * colIdx, z) :
        new Vector3(cellWidth * colIdx, -cellHeight * rowIdx, z);

        return localPos;
    }
}
