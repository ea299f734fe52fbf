/*
 * Keeps a disk cache of downloaded files under Application.persistentDataPath, keyed by the URL's
 * path and versioned by its query string. An in-memory list of CacheEntry records, kept sorted by
 * Url, is loaded once from a JSON inventory file in the static constructor and rewritten in full
 * after each change. RegisterCache writes the bytes and adds or replaces an entry. Exist and
 * GetCache answer lookups, and GetCache returns a WWW that reads the stored file. Reference counts
 * are set by UpdateCacheInventoryStock or lowered by UnregisterCache, and both then delete every
 * entry whose count is zero.
 */
using System;
using System.IO;
using System.Collections.Generic;
using LitJson;
using Brateza.Web.Data;
using UnityEngine;

namespace Brateza.Web
{
    public class CacheManager
    {
        /// <summary>
        /// Orders entries by Url alone with string.Compare, so Version, CachePath and
        /// ReferenceCount play no part in the sort or the search.
        /// </summary>
        class CacheEntryComp : IComparer<CacheEntry>
        {
            public int Compare(CacheEntry x, CacheEntry y)
            {
                return string.Compare(x.Url, y.Url);
            }
        }

        private static readonly string CACHE_INVENTORY_LIST;
        private static readonly string INVENTORY_DIRECTORY;
        private static readonly string TOO_LONG_PATH_DIRECTORY;

        /// <summary>
        /// Must stay sorted by Url for the BinarySearch in IndexOf; inserts go in at ~index, and
        /// the loaded inventory is used in the order it was saved.
        /// </summary>
        private static List<CacheEntry> cacheEntries = new List<CacheEntry>();

        static CacheManager()
        {
            // The inventory holds JSON written by LitJson despite its .csv name.
            CACHE_INVENTORY_LIST = string.Format("{0}/Library/inventoryList.csv", Application.persistentDataPath);
            INVENTORY_DIRECTORY = string.Format("{0}/Library/File/", Application.persistentDataPath);
            TOO_LONG_PATH_DIRECTORY = "TooLong";
            
            string folder = Path.GetDirectoryName(CACHE_INVENTORY_LIST);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Any load failure is swallowed, and the null check below replaces a null list with an
            // empty one, so the cache still starts.
            try
            {
                LoadInventoryFile();
            }
            catch (Exception)
            {
            }
            if (cacheEntries == null)
            {
                cacheEntries = new List<CacheEntry>();
            }
        }

        public void UpdateCache(WWW www)
        {
            // A finished download without error is written to the cache; any other WWW is ignored.
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                RegisterCache(www.url, www.bytes);
            }
        }

        /// <summary>
        /// With ignoreVersion, any stored copy of the path is returned. Otherwise a copy is
        /// returned only when Exist finds its version is at least the requested one, so asking for
        /// ?v5 with ?v3 stored gives null.
        /// </summary>
        public static WWW GetCache(string url, bool ignoreVersion)
        {
            int index = -1;
            if (ignoreVersion || Exist(url))
            {
                index = IndexOf(url);
            }            
            if (index >= 0)
            {
                CacheEntry ce = cacheEntries[index];
                string wwwLoc = string.Format("file:///{0}/{1}", INVENTORY_DIRECTORY, ce.CachePath);
                return new WWW(wwwLoc);
            }

            return null;
        }

        /// <summary>
        /// Lowers each named URL's count by one, never below zero, and ignores URLs that are not
        /// cached; the following GC drops every zero-count entry, not only the ones named here.
        /// </summary>
        public static void UnregisterCache(string[] urls)
        {
            for (int i = 0; i < urls.Length; i++)
            {
                int index = IndexOf(urls[i]);
                if (index >= 0)
                {
                    CacheEntry info = cacheEntries[index];

                    if (info.ReferenceCount != 0)
                    {
                        info.ReferenceCount -= 1;
                    }
                }
            }

            GC();
            UpdateCacheInventory();
        }

        public static bool RegisterCache(string url, byte[] datas)
        {
            Uri u = new Uri(url);

            CacheEntry entry = new CacheEntry();
            entry.Url = u.LocalPath;
            entry.CachePath = u.LocalPath;
            entry.Version = u.Query;

            int index = IndexOf(entry);
            if (index < 0)
            {
                try
                {
                    CacheContent(datas, entry);

                    entry.ReferenceCount += 1;

                    // BinarySearch returned the bitwise complement of the insertion point, so
                    // ~index keeps cacheEntries sorted by Url, which every later IndexOf relies on.
                    cacheEntries.Insert(~index, entry);                    
                    UpdateCacheInventory();
                    return true;
                }
                catch (Exception exc)
                {
                    Debug.LogError(exc.Message);
                    // External darta access issues.
                }
            }
            else
            {
                CacheEntry oldEntry = cacheEntries[index];
                // Only a greater version replaces the stored file.
                if (CompareVersion(entry.Version, oldEntry.Version) > 0)
                {
                    // Write failures on this branch are not caught and reach the caller; the new
                    // entry starts at a count of 1 instead of carrying over the old count, and the
                    // method still returns false.
                    CacheContent(datas, entry);       

                    entry.ReferenceCount += 1;
                    cacheEntries[index] = entry;

                    UpdateCacheInventory();
                }
            }
            return false;
        }

        /// <summary>
        /// Asking for ?v2 with ?v3 stored makes CompareVersion return -1, so the result is true;
        /// asking for ?v4 gives false.
        /// </summary>
        public static bool Exist(string url)
        {
            int index = IndexOf(url);
            if (index >= 0)
            {
                Uri u = new Uri(url);
                CacheEntry ce = cacheEntries[index];
                return CompareVersion(u.Query, ce.Version) <= 0;
            }
            return false;
        }

        /// <summary>
        /// Compares two version queries by their numbers, so "?v10" is newer than "?v9"; queries
        /// without a number are compared as strings.
        /// </summary>
        private static int CompareVersion(string x, string y)
        {
            long a, b;
            // TrimStart strips any leading run of ?, v and =, so ?v=10 parses as 10; if either
            // side fails to parse, the culture-sensitive string compare decides.
            if (long.TryParse(x.TrimStart('?', 'v', '='), out a) && long.TryParse(y.TrimStart('?', 'v', '='), out b))
            {
                return a.CompareTo(b);
            }
            return string.Compare(x, y);
        }

        /// <summary>
        /// Makes the listed URLs the whole cache: every count is reset to zero, each listed URL
        /// found in the cache adds one per occurrence, and GC then deletes the entries left at
        /// zero.
        /// </summary>
        public static void UpdateCacheInventoryStock(string[] urls)
        {
            for (int i = 0; i < cacheEntries.Count; i++)
            {
                cacheEntries[i].ReferenceCount = 0;
            }

            for (int i = 0; i < urls.Length; i++)
            {
                int index = IndexOf(urls[i]);
                if (index >= 0)
                {
                    cacheEntries[index].ReferenceCount += 1;
                }
            }
            GC();
            UpdateCacheInventory();
        }

        private static int IndexOf(string url)
        {
            // The probe carries only Url, which is all CacheEntryComp compares; a negative result
            // is the complement of the insertion point.
            CacheEntry target = new CacheEntry();
            Uri u = new Uri(url);
            target.Url = u.LocalPath;
            
            return IndexOf(target);
        }

        private static int IndexOf(CacheEntry entry)
        {
            return cacheEntries.BinarySearch(entry, new CacheEntryComp());
        }

        private static void UpdateCacheInventory()
        {
            // StreamWriter truncates the file, so the inventory is replaced by the current list
            // each time.
            using (StreamWriter sw = new StreamWriter(CACHE_INVENTORY_LIST))
            {
                sw.Write(JsonMapper.ToJson(cacheEntries));
            }
        }

        private static void GC()
        {
            for (int i = 0; i < cacheEntries.Count; i++)
            {
                CacheEntry entry = cacheEntries[i];
                if (entry == null)
                {
                    // Decrementing i after RemoveAt revisits the slot the next element shifts
                    // into, so none is skipped.
                    cacheEntries.RemoveAt(i--);
                    continue;
                }

                if (entry.ReferenceCount <= 0)
                {
                    // INVENTORY_DIRECTORY already ends with a slash, so no separator is added
                    // here.
                    string file = string.Format("{0}{1}", INVENTORY_DIRECTORY, entry.CachePath);
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                    cacheEntries.RemoveAt(i--);
                }
            }
        }

        private static void LoadInventoryFile()
        {
            // OpenOrCreate creates the inventory file when it is missing, so opening it does not
            // fail for lack of a file.
            using (FileStream fs = new FileStream(CACHE_INVENTORY_LIST, FileMode.OpenOrCreate))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    cacheEntries = JsonMapper.ToObject<List<CacheEntry>>(sr.ReadToEnd());
                }
            }
        }

        private static void CacheContent(byte[] datas, CacheEntry entry)
        {
            string file = string.Format("{0}/{1}", INVENTORY_DIRECTORY, entry.CachePath);
            
            // Chek file path length
            if (file.Length > 255)
            {
                // Beyond 255 characters, the file goes to the TooLong folder under a name built
                // from the current tick count and the array's hash code in hex. CachePath is
                // changed on the entry, so the saved inventory points at the new name.
                string name = string.Format("{0}_{1}.toolong", DateTime.Now.Ticks, datas.GetHashCode().ToString("X"));
                entry.CachePath = string.Format("{0}/{1}", TOO_LONG_PATH_DIRECTORY, name);
                file = string.Format("{0}/{1}", INVENTORY_DIRECTORY, entry.CachePath);
            }

            // Cache paths mirror URL paths, so nested folders are created as needed.
            string folder = Path.GetDirectoryName(file);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // FileMode.Create overwrites any file already at the path.
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                fs.Write(datas, 0, datas.Length);
            }
        }
    }
}
