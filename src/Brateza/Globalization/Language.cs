/*
 * Maps keys to localized text for the current locale. On the first lookup it loads every text
 * asset under the locale's resource folder and caches the result until SetLocale clears it. Each
 * line is key=value, and lookups format the value with the caller's arguments.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace Brateza.Globalization
{
    public class Language
    {
        private const string resourceFileFormat = "Localization/Language_{0}";

        private static Dictionary<string, string> pairs;
        private static string language = "cn";

        public static void SetLocale(string lang)
        {
            language = lang;
            // Dropping the cache makes the next GetLocalizeString reload the files for the new
            // locale.
            pairs = null;
        }

        public static string GetLocale()
        {
            return language;
        }

        public static string GetLocalizeString(string key, params object[] param)
        {
            if (pairs == null)
            {
                pairs = new Dictionary<string, string>();

                // LoadAll returns every TextAsset in that resource folder; when a key repeats
                // across files or lines, the first one read wins.
                TextAsset[] languageFiles = Resources.LoadAll<TextAsset>(string.Format(resourceFileFormat, language));

                if (languageFiles != null)
                {
                    for (int i = 0; i < languageFiles.Length; i++)
                    {
                        TextAsset languageFile = languageFiles[i];

                        using (StringReader reader = new StringReader(languageFile.text))
                        {
                            string line = null;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (line.StartsWith("#"))
                                    continue;

                                int separator = line.IndexOf('=');

                                // True whenever '=' was found, even at index 0, which yields an
                                // empty key; the value is everything after the first '=', so
                                // "a=b=c" gives key "a" and value "b=c".
                                if (separator + 1 > 0)
                                {
                                    string langKey = line.Substring(0, separator);

                                    if (!pairs.ContainsKey(langKey))
                                    {
                                        pairs.Add(langKey, line.Substring(separator + 1));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (pairs.ContainsKey(key))
            {
                // For example, value "Found {0} rooms" with param 3 gives "Found 3 rooms".
                return string.Format(pairs[key], param);
            }

            // A missing key comes back as the key itself, with the arguments ignored.
            return key;
        }
    }
}
