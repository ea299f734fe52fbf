// Stand-in for UnityEngine.PlayerPrefs (Unity 4 API), headless: a JSON file in persistentDataPath, read on first use and written on each change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (values == null || loadedFrom != file)
                {
                    values = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                    loadedFrom = file;
                }
                return values;
            }
        }

        public static string GetString(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // The whole file is rewritten on every SetString. Unity keeps changes in memory and
            // writes them on PlayerPrefs.Save or when the application quits.
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
        }
    }
}
