/*
 * Shows one page of item transforms at a time, as children laid out by the required FlowLayout.
 * Navigation methods raise PageRequired with a 1-based page number, the page size and a callback.
 * When the callback delivers a PageResult, SetDatas destroys the previous page's items, parents
 * the new ones here and takes the page count from the result. It also sets isReposition, so the
 * next Update pushes width into the layout and requests a layout pass.
 */
using Brateza.Extension.Unity;
using Brateza.Message;
using Brateza.Melmelio.Model;
using System;
using UnityEngine;

namespace Brateza.UI.Control
{
    /// <summary>
    /// 分页控件
    /// </summary>
    [RequireComponent(typeof(FlowLayout))]
    public class PageControl : MonoBehaviour, IPageControl
    {
        public int pageSize;
        public int total;
        /// <summary>
        /// Stays -1 until a page is requested, so Next and Previous do nothing before First or
        /// Jump.
        /// </summary>
        public int pageIndex = -1;

        [SerializeField]
        private int width;
        public int height;

        private PageResult<Transform> datas = null;

        /// <summary>
        /// Copied from the latest PageResult. It is 0 before any page arrives, so until then Last
        /// and Jump refuse every page.
        /// </summary>
        private int pageCount = 0;

        public bool isReposition = false;

        FlowLayout layout = null;

        Transform thisTrans = null;

        public event QueryData<Transform> PageRequired;

        public int GetWidth()
        {
            return this.width;
        }

        public void SetWidth(int width)
        {
            if (this.width != width)
            {
                this.width = width;
                this.isReposition = true;
            }
        }

        void Update()
        {
            if (this.isReposition)
            {
                this.isReposition = false;
                Reposition();
            }
        }

        void Awake()
        {
            this.thisTrans = transform;
            this.layout = GetComponent<FlowLayout>();
        }

        /// <summary>
        /// performLayout is set here because FlowLayout.SetWidth only requests a layout when the
        /// width changes, and a new page needs one either way.
        /// </summary>
        private void Reposition()
        {
            this.layout.SetWidth(width);
            this.layout.performLayout = true;
        }

        private void SetDatas(PageResult<Transform> pageResult)
        {
            int count = 0;
            if (null != datas)
            {
                count = datas.Count;
                for (int i = 0; i < count; i++)
                {
                    Destroy(datas.Datas[i].gameObject);
                }
            }
            datas = pageResult;
            isReposition = true;
            this.pageCount = pageResult.PageCount;
            count = datas.Count;
            for (int i = 0; i < count; i++)
            {
                Transform t = datas.Datas[i];
                t.parent = thisTrans;
                t.Reset();
            }
        }

        /// <summary>
        /// Allowed from StartIndex up to one below the page count. Here pageIndex moves inside the
        /// callback, only once data arrives, while First, Last and Jump set it right after raising
        /// the event.
        /// </summary>
        public void Next()
        {
            if (this.StartIndex <= pageIndex && pageIndex < GetPageCount() && null != this.PageRequired)
            {
                PageRequired(pageIndex + 1, pageSize, (data) =>
                {
                    pageIndex++;
                    SetDatas(data);

                });
            }
        }

        public void Previous()
        {
            if (pageIndex > this.StartIndex && null != this.PageRequired)
            {
                PageRequired(pageIndex - 1, pageSize, (data) =>
                {
                    pageIndex--;
                    SetDatas(data);
                });
            }
        }

        public void First()
        {
            if (null != this.PageRequired)
            {
                PageRequired(StartIndex, pageSize, (data) =>
                {

                    SetDatas(data);
                });
                pageIndex = StartIndex;
            }
        }

        public void Last()
        {
            int lastPage = GetPageCount();
            if (pageIndex != lastPage && lastPage >= this.StartIndex && null != this.PageRequired)
            {
                PageRequired(lastPage, pageSize, (data) =>
                {
                    SetDatas(data);
                });
                pageIndex = lastPage;
            }
        }

        public void Jump(int page)
        {
            if (pageIndex != page && page >= this.StartIndex && page <= GetPageCount() && null != this.PageRequired)
            {
                PageRequired(page, pageSize, (data) =>
                {
                    SetDatas(data);
                });
                pageIndex = page;
            }
        }


        public int GetTotal()
        {
            return this.total;
        }

        public int GetPageSize()
        {
            return this.pageSize;
        }

        public int GetPageIndex()
        {
            return this.pageIndex;
        }

        public void SetPageSize(int pageSize)
        {
            if (pageSize <= 0)
            {
                throw new System.ArgumentException(string.Format("PageSize invalid."));
            }
            this.pageSize = pageSize;
        }

        public int GetPageCount()
        {
            return pageCount;
        }


        /// <summary>
        /// Pages are numbered from 1, and the navigation range checks all use this value.
        /// </summary>
        public int StartIndex { get{ return 1;} }
    }
}
