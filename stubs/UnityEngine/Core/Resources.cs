// Stand-in for UnityEngine.Resources and TextAsset (Unity 4 API), headless: assets from the Resources folder beside the program; view prefabs built from their scripts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static partial class Resources
    {
        const string ViewPrefabFolder = "UI/ViewPage/";
        static readonly string[] textExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string folder = Path.GetDirectoryName(Path.Combine(Root, path));
            string stem = Path.GetFileName(path);
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, stem + ".*").OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (Path.GetFileNameWithoutExtension(file) != stem)
                    {
                        continue;
                    }
                    Object asset = LoadFile(file);
                    if (systemTypeInstance.IsInstanceOfType(asset))
                    {
                        return asset;
                    }
                }
            }
            // Unity returns only assets stored under a Resources folder. Here, a path under
            // UI/ViewPage/ with no matching file instead gets a GameObject built for the
            // MonoBehaviour class named by the rest of the path. Each null serialized GameObject
            // or Component field on that object is filled with a new child named after the field.
            if (path.StartsWith(ViewPrefabFolder, StringComparison.Ordinal))
            {
                Object prefab = Cached(path, () => BuildFromScript(path.Substring(ViewPrefabFolder.Length)));
                if (systemTypeInstance.IsInstanceOfType(prefab))
                {
                    return prefab;
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string full = Path.Combine(Root, path);
            IEnumerable<string> files = Directory.Exists(full)
                ? Directory.GetFiles(full, "*", SearchOption.AllDirectories)
                : Directory.Exists(Path.GetDirectoryName(full))
                    ? Directory.GetFiles(Path.GetDirectoryName(full), Path.GetFileName(full) + ".*")
                        .Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full))
                    : Enumerable.Empty<string>();
            return files.OrderBy(f => f, StringComparer.Ordinal).Select(LoadFile).OfType<T>().ToArray();
        }

        /// <summary>
        /// Returns an already finished operation and frees nothing, so cached assets stay in the
        /// loaded dictionary. Unity unloads assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation(true);
        }

        internal static void Reset()
        {
            loaded.Clear();
        }

        static Object Cached(string key, Func<Object> load)
        {
            Object asset;
            if (!loaded.TryGetValue(key, out asset) || asset == null)
            {
                asset = load();
                loaded[key] = asset;
            }
            return asset;
        }

        static Object LoadFile(string file)
        {
            return Cached(Path.GetFullPath(file), () => ReadAsset(file));
        }

        static Object ReadAsset(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            string extension = Path.GetExtension(file).ToLowerInvariant();
            Object asset = null;
            if (textExtensions.Contains(extension))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (imageExtensions.Contains(extension))
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                asset = texture;
            }
            else if (extension == ".mat")
            {
                asset = ReadMaterial(File.ReadAllText(file));
            }
            if (asset != null)
            {
                asset.name = name;
            }
            return asset;
        }

        /// <summary>
        /// Reads plain lines of the form "shader &lt;name&gt;" and "color r g b [a]", not Unity's
        /// serialized material. A color line that comes before any shader line is skipped.
        /// </summary>
        internal static Material ReadMaterial(string text)
        {
            Material material = null;
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2)
                {
                    continue;
                }
                if (words[0] == "shader")
                {
                    material = new Material(Shader.Find(words[1].Trim()));
                }
                else if (words[0] == "color" && material != null)
                {
                    float[] c = words[1].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    material.color = new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
                }
            }
            return material;
        }

        static GameObject BuildFromScript(string className)
        {
            Type type = FindScript(className);
            if (type == null)
            {
                return null;
            }
            GameObject root = GameObject.NewAsset(className);
            Populate(root.AddComponent(type), new HashSet<Type>());
            ApplyEditorLayout(root.GetComponent(type));
            return root;
        }

        internal static Type FindScript(string className)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.Name == className && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract);
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        static void Populate(Component script, HashSet<Type> building)
        {
            building.Add(script.GetType());
            for (Type t = script.GetType(); t != null && !Cloner.IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Cloner.IsSerializedField(f) || f.GetValue(script) != null)
                    {
                        continue;
                    }
                    Type ft = f.FieldType;
                    Type element = ft.IsArray ? ft.GetElementType()
                        : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                    if (element != null)
                    {
                        if (element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element))
                        {
                            f.SetValue(script, ft.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(ft));
                        }
                        continue;
                    }
                    if (ft != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract))
                    {
                        continue;
                    }
                    GameObject child = GameObject.NewAsset(f.Name);
                    child.transform.Attach(script.transform);
                    if (ft == typeof(GameObject))
                    {
                        f.SetValue(script, child);
                        continue;
                    }
                    Component part = child.AddComponent(ft);
                    f.SetValue(script, part);
                    if (part is MonoBehaviour && !Cloner.IsEngineType(ft) && !building.Contains(ft))
                    {
                        Populate(part, building);
                    }
                }
            }
            building.Remove(script.GetType());
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public string text
        {
            get { return new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); }
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }
    }
}
