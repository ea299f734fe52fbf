/*
 * Keeps a process-wide list of visited views, each recorded with its type name, the time of the
 * visit and its data object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace Brateza.UI.Core
{
    /// <summary>
    /// 界面切换记录
    /// </summary>
    public class BrowseHistory
    {
        /// <summary>
        /// Created on first access to Instance.
        /// </summary>
        private static BrowseHistory instance;
        private IList<HistoryItem> items = new List<HistoryItem>();
        public HistoryItem[] All { get { return items.ToArray(); } }

        public static BrowseHistory Instance
        {
            get
            {

                if (null == instance)
                {
                    instance = new BrowseHistory();
                }
                return instance;
            }
        }

        public void Add(System.Type viewType, object data)
        {
            items.Add(new HistoryItem() { Data = data, StartTime = DateTime.Now, View = viewType.Name });
        }

        /// <summary>
        /// Returns the entry before the newest one; with fewer than two entries, the list indexer
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public HistoryItem Last()
        {
            return items[items.Count - 2];
        }

    }

    public class HistoryItem
    {
        public String View { get; set; }
        public DateTime StartTime { get; set; }
        public Object Data { get; set; }

    }

}
