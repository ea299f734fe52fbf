/*
 * Record for one cached file in CacheManager's JSON inventory; Url is the sort and search key, and
 * Version holds the URL's query string.
 */
namespace Brateza.Web.Data
{
    public class CacheEntry
    {
        public CacheEntry()
        {
        }

        public string Url
        {
            get;
            set;
        }

        public string CachePath
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public int ReferenceCount
        {
            get;
            set;
        }
    }
}
