using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace Brateza.Globalization
{
    public class Language
    {
        private const string resourceFileFormattor = "Localization/Language_{0}";

        private static Dictionary<string, string> pairs;
        private static string language = "cn";

        /// <summary>
        /// Clearing the cache makes the next lookup reload the files for the new locale.
        /// </summary>
        public static void SetLocale(string lang)
        {
            language = lang;
            pairs = null;
        }

        public static string GetLocale()
        {
            return language;
        }

        /// <summary>
        /// Loads every text asset for the current locale on first use. Returns the key itself when
        /// it is not found, and formats the stored value with param.
        /// </summary>
        public static string GetLocalizeString(string key, params object[] param)
        {
            if (pairs == null)
            {
                pairs = new Dictionary<string, string>();

                TextAsset[] langaugeFiles = Resources.LoadAll<TextAsset>(string.Format(resourceFileFormattor, language));

                if (langaugeFiles != null)
                {
                    for (int i = 0; i < langaugeFiles.Length; i++)
                    {
                        TextAsset langaugeTextFile = langaugeFiles[i];

                        using (StringReader reader = new StringReader(langaugeTextFile.text))
                        {
                            string str = null;
                            while ((str = reader.ReadLine()) != null)
                            {
                                // Lines starting with "#" are comments; lines without '=' are
                                // skipped by the check below.
                                if (str.StartsWith("#"))
                                    continue;

                                int separator = str.IndexOf('=');

                                // IndexOf returns -1 when there is no '='; the check is true only
                                // when a separator exists. A line "=x" yields an empty key.
                                if (separator + 1 > 0)
                                {
                                    string langKey = str.Substring(0, separator);

                                    // The first definition of a key wins, across lines and across
                                    // files.
                                    if (!pairs.ContainsKey(langKey))
                                    {
                                        pairs.Add(langKey, str.Substring(separator + 1));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (pairs.ContainsKey(key))
            {
                return string.Format(pairs[key], param);
            }

            return key;
        }
    }
}
