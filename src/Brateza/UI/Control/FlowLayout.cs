/*
 * Positions the children of this transform in a grid of rows and columns, and can place separator
 * instances between neighbours in the same row. A caller asks for a pass by setting performLayout
 * or by calling SetWidth or SetSize. The next Update then counts the participating children and
 * works out the column, row and cell sizes. It creates or removes separators under a dedicated
 * child group so their number matches the gaps. It then places items either on the cell grid or,
 * in fix-gap mode, through FixWidthLayout; because the separator group is itself a child, every
 * loop over children skips it.
 */
using Brateza.Extension.Unity;
using UnityEngine;

namespace Brateza.UI.Control
{
    /// <summary>
    /// This layout can align the children in a flow format, in the vertical or horizontal mode.
    /// </summary>
    [ExecuteInEditMode]
    public class FlowLayout : MonoBehaviour
    {
        public enum FlowAlignment
        {
            Left,
            Center,
            Right
        }

        public enum LayoutStyle
        {
            Vertical,
            Horizontal
        }

        /// <summary>
        /// Horizontal fills each row left to right and stacks rows downwards. Vertical swaps the
        /// axes through GetLocalOffsetVector, so a row runs down the y axis and each following row
        /// moves along +x.
        /// </summary>
        public LayoutStyle style = LayoutStyle.Horizontal;

        /// <summary>
        /// One-shot request flag: Update does nothing until it is true and clears it before laying
        /// out, so each request produces one pass.
        /// </summary>
        public bool performLayout = false;
        /// <summary>
        /// When true, Update hands positioning to FixWidthLayout, which steps by gapWidth and wraps
        /// rows at width instead of using the cell grid.
        /// </summary>
        [SerializeField]
        private bool isFixGapMode = false;
        [SerializeField]
        private int gapWidth = 0;
        [SerializeField]
        private int gapHeight = 0;

        /// <summary>
        /// Not serialized, so every new instance starts as Center unless it is set through
        /// Alignment.
        /// </summary>
        private FlowAlignment alignment = FlowAlignment.Center;

        public Transform separatorPrefab = null;

        private Transform thisTrans;

        /// <summary>
        /// Name used to look up the child that holds the separator instances, so any existing child
        /// with this name is reused as the group.
        /// </summary>
        public static readonly string SEPARATOR_GROUP = "SeparatorGroup";
        private Transform separatorGroupTrans = null;

        /// <summary>
        /// Total row width shared among the columns; in fix-gap mode a value of 0 turns off
        /// wrapping.
        /// </summary>
        [SerializeField]
        private int width = 0;
        /// <summary>
        /// A value of 0 or less puts every item in one row; larger values are capped at the item
        /// count.
        /// </summary>
        [SerializeField]
        private int columnCount = 0;
        [SerializeField]
        private int height = 0;

        /// <summary>
        /// Width of one cell (width divided by the column count), recalculated on each layout pass.
        /// </summary>
        public float ItemWidth { get; private set; }

        /// <summary>
        /// When true, the grid mode neither counts nor positions children whose own activeSelf is
        /// false.
        /// </summary>
        public bool IgnoreInActive { get; set; }

        public FlowAlignment Alignment
        {
            get { return this.alignment; }
            set { this.alignment = value; }
        }

        public int GetSize()
        {
            return width;
        }

        /// <summary>
        /// Lays out synchronously. thisTrans is normally set in Start, so it is filled in here for
        /// calls that arrive before Start has run.
        /// </summary>
        private void ImmediatelyUpdate()
        {
            if (null == this.thisTrans)
                this.thisTrans = transform;
            this.performLayout = true;
            Update();
        }

        /// <summary>
        /// Requests a layout only when the width changes, unless immediatelyUpdate forces both the
        /// assignment and a synchronous pass.
        /// </summary>
        public void SetWidth(int size, bool immediatelyUpdate = false)
        {
            if (this.width != size || immediatelyUpdate)
            {
                this.width = size;
                this.performLayout = true;
                if (immediatelyUpdate)
                {
                    ImmediatelyUpdate();
                }
            }
        }

        public void SetSize(int width, int height, int columnCount, bool immediatelyUpdate = false)
        {
            if (this.width != width || this.height != height || this.columnCount != columnCount || immediatelyUpdate)
            {
                this.width = width;
                this.height = height;
                this.columnCount = columnCount;
                this.performLayout = true;
                if (immediatelyUpdate)
                {
                    ImmediatelyUpdate();
                }
            }
        }

        /// <summary>
        /// Returns the existing separator child, or creates one parented to this transform; in both
        /// cases Reset is applied to it before it is returned.
        /// </summary>
        Transform GetSeparatorGroup()
        {
            Transform t = thisTrans.Find(SEPARATOR_GROUP);
            if (null == t)
            {
                t = new GameObject(SEPARATOR_GROUP).transform;
                t.parent = thisTrans;
                t.Reset();
            }
            else
            {
                t.Reset();
            }
            return t;
        }


        void Start()
        {
            thisTrans = transform;
        }

        /// <summary>
        /// Places active children in sequence with a fixed step and ignores ItemWidth, style and
        /// the row grid. Each child sits half a gap past the running x; x then advances by half a
        /// gap plus gapWidth, and a separator, if one is left, takes that position. Example with
        /// gapWidth 20 from x 0: child at 10, separator at 40, next child at 50, separator at 80.
        /// It checks activeSelf directly rather than IgnoreInActive.
        /// </summary>
        void FixWidthLayout(Vector3 startPos,int separatorCount)
        {
            Vector3 pos = startPos;
            int childrenCount = thisTrans.childCount;
            Transform child = null;
            int separatorCounter = 0;
            int width = this.gapWidth;
            for (int i = 0; i < childrenCount; i++)
            {
                child = thisTrans.GetChild(i);
                if (child == this.separatorGroupTrans)
                    continue;
                if (!child.gameObject.activeSelf)
                    continue;
                pos.x += width / 2;
                child.localPosition = pos;
                pos.x += width / 2 + gapWidth;
                if (null != separatorPrefab)
                {
                    if (separatorCounter < separatorCount)
                    {
                        Transform separator = separatorGroupTrans.GetChild(separatorCounter);
                        separator.localPosition = pos;

                        separatorCounter++;
                    }
                }

                // The wrap test runs after the child and its separator are placed, so the item
                // that crosses width stays on the current row. The next item starts a new row
                // gapHeight lower, at the original x.
                if (0 != this.width && (pos.x-startPos.x) > this.width)
                {
                    startPos.y -= gapHeight;
                    pos = startPos;

                }


            }
        }

        /// <summary>
        /// Performs at most one pass per request, in this order: find the separator group, count
        /// items, size the grid, match the separator count, compute the origin, then place items.
        /// </summary>
        void Update()
        {
            if (performLayout)
            {
                performLayout = false;
                separatorGroupTrans = GetSeparatorGroup();

                int childrenCount = thisTrans.childCount;

                int itemCount = 0;

                for (int i = 0; i < childrenCount; i++)
                {
                    Transform child = thisTrans.GetChild(i);

                    if (child == this.separatorGroupTrans)
                        continue;

                    if (IgnoreInActive && !child.gameObject.activeSelf)
                        continue;

                    itemCount++;
                }

                // With nothing to place, the pass stops here and leaves any separators from an
                // earlier pass where they were.
                if (itemCount <= 0)
                    return;

                int nColumns = (columnCount <= 0) ? itemCount : columnCount;

                nColumns = Mathf.Min(nColumns, itemCount);

                // Ceiling division: 7 items in 3 columns give (7 + 2) / 3 = 3 rows.
                int nRows = (itemCount + nColumns - 1) / nColumns;
                
                this.ItemWidth = (float)this.width / nColumns;
                float itemHeight = (float)this.height / nRows;
                

                // 由不足一行的剩余数决定。
                int lastRowUsedSeparatorNum = (nRows - 1) * (nColumns - 1) + (itemCount - 1) % nColumns;

                // The separator count is one fewer than the items in each full row, plus the gaps
                // in the last row. Example: 7 items in 3 columns give 2 * 2 + 6 % 3 = 4, which is
                // two separators in each of the first two rows and none beside the single last
                // item. The group is then grown or shrunk to exactly that many children, which the
                // placement loops index by position.
                if (null != separatorPrefab)
                {
                    int separatorCount = separatorGroupTrans.childCount;

                    if (separatorCount < lastRowUsedSeparatorNum)
                    {
                        for (int i = separatorCount; i < lastRowUsedSeparatorNum; i++)
                        {
                            Transform separator = Instantiate(separatorPrefab) as Transform;
                            separator.parent = this.separatorGroupTrans;
                            separator.Reset();
                        }
                    }
                    else
                    {

                        // Removes separators from the front until the count matches. In a running
                        // player Destroy is deferred to the end of the frame, so each separator is
                        // detached first; this makes childCount drop now and lets the loop end. In
                        // the editor, DestroyImmediate removes it at once.
                        while (separatorGroupTrans.childCount > lastRowUsedSeparatorNum)
                        {
                            Transform t = separatorGroupTrans.GetChild(0);
                            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                            {
                                DestroyImmediate(t.gameObject);
                            }
                            else
                            {
                                t.parent = null;
                                Destroy(t.gameObject);
                            }

                        }
                    }
                }

                // Cell steps along a row and between rows, mapped to local axes according to
                // style.
                Vector3 offsetX = GetLocalOffsetVector(new Vector2(ItemWidth, 0));
                Vector3 offsetY = GetLocalOffsetVector(new Vector2(0, itemHeight));

                Vector3 centerOffsetX = offsetX * 0.5f;

                Vector3 start = Vector3.zero;
                Vector3 secondStart = Vector3.zero;

                // Center puts the middle of the columns and the middle of all rows at the origin;
                // with width 300 and 3 columns, ItemWidth is 100 and the x positions are -100, 0
                // and 100. Left puts the first column at the origin and Right puts the last column
                // there, and both leave the first row at the origin. Every row starts at the same
                // point, so a short last row keeps the column positions and is not re-centred.
                switch (Alignment)
                {
                    case FlowAlignment.Center:
                        start = -offsetX * (nColumns - 1) * 0.5f;
                        secondStart = -offsetY * (nRows - 1) * 0.5f;
                        break;
                    case FlowAlignment.Left:
                        start = Vector3.zero;
                        break;
                    case FlowAlignment.Right:
                        start = -offsetX * (nColumns - 1);
                        break;
                    default:
                        break;
                }

                Vector3 pos = start + secondStart;
                if (this.isFixGapMode)
                {
                    this.FixWidthLayout(pos, lastRowUsedSeparatorNum);
                }
                else
                {
                    Transform child;
                    int nSepIndex = 0, count = 0;
                    for (int i = 0; i < childrenCount; i++)
                    {
                        child = thisTrans.GetChild(i);

                        if (child == this.separatorGroupTrans)
                            continue;

                        if (IgnoreInActive && !child.gameObject.activeSelf)
                            continue;

                        // Just move the position
                        child.localPosition = pos;
                        pos += offsetX;

                        if (null != separatorPrefab)
                        {
                            // No separator follows the last column of a row, and none is placed
                            // once the computed count is used up. The cap also keeps a separator
                            // from following the final item of a partial row.
                            if (nSepIndex < lastRowUsedSeparatorNum && count % nColumns != nColumns - 1)
                            {
                                Transform separator = separatorGroupTrans.GetChild(nSepIndex);
                                separator.localPosition = child.localPosition + centerOffsetX;
                                nSepIndex++;
                            }
                        }

                        count++;

                        // After every nColumns items, the position returns to the row start, one
                        // row step further on.
                        if (count % nColumns == 0)
                        {
                            secondStart += offsetY;
                            pos = start + secondStart;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal maps (x, y) to (x, -y) and Vertical maps it to (y, -x). With ItemWidth 50,
        /// the column step is (50, 0, 0) in Horizontal and (0, -50, 0) in Vertical.
        /// </summary>
        Vector3 GetLocalOffsetVector(Vector2 offset)
        {
            if (style == LayoutStyle.Horizontal)
            {
                return new Vector3(offset.x, -offset.y, 0);
            }
            return new Vector3(offset.y,-offset.x,0);
        }
    }
}
