// Stand-in for UnityEngine.AssetBundle (Unity 4 API), headless: Unity's bundle format is not rebuilt; a bundle is a zip whose entries are the assets under the names the code asks for (.png/.jpg a Texture2D, .prefab a GameObject read by PrefabReader, .mat a Material in the Resources format "shader <name>" / "color r g b [a]", .shader/.shd a Shader, .cubemap a Cubemap, anything else (.txt/.bytes/.csv/.json) a TextAsset); the entry named "main.*", else the first, is mainAsset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private sealed class Entry
        {
            public string path;
            public string assetName;
            public string extension;
            public byte[] data;
            public Object asset;
        }

        private readonly List<Entry> entries = new List<Entry>();
        private bool unloaded;

        private AssetBundle()
        {
        }

        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            AssetBundle bundle = FromBytes(binary);
            if (bundle == null)
            {
                Debug.LogError("Error while loading AssetBundle from memory: the data is not an AssetBundle.");
            }
            return bundle;
        }

        internal static AssetBundle FromBytes(byte[] binary)
        {
            if (binary == null || binary.Length == 0)
            {
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary, false), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry zipEntry in zip.Entries)
                    {
                        if (zipEntry.FullName.EndsWith("/", StringComparison.Ordinal))
                        {
                            continue;
                        }
                        Entry entry = new Entry();
                        entry.path = zipEntry.FullName;
                        entry.assetName = Path.GetFileNameWithoutExtension(zipEntry.Name);
                        entry.extension = Path.GetExtension(zipEntry.Name).ToLowerInvariant();
                        using (Stream s = zipEntry.Open())
                        using (MemoryStream m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            entry.data = m.ToArray();
                        }
                        bundle.entries.Add(entry);
                    }
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
            return bundle;
        }

        public Object mainAsset
        {
            get
            {
                if (!Usable())
                {
                    return null;
                }
                foreach (Entry entry in entries)
                {
                    if (string.Equals(entry.assetName, "main", StringComparison.OrdinalIgnoreCase))
                    {
                        return Asset(entry);
                    }
                }
                return entries.Count > 0 ? Asset(entries[0]) : null;
            }
        }

        public bool Contains(string name)
        {
            return Usable() && Find(name, null) != null;
        }

        public Object Load(string name, Type type)
        {
            if (!Usable())
            {
                return null;
            }
            Entry entry = Find(name, type);
            return entry != null ? Asset(entry) : null;
        }

        public Object[] LoadAll()
        {
            return LoadAll(typeof(Object));
        }

        public Object[] LoadAll(Type type)
        {
            List<Object> assets = new List<Object>();
            if (!Usable())
            {
                return assets.ToArray();
            }
            foreach (Entry entry in entries)
            {
                Object asset = Asset(entry);
                if (asset != null && (type == null || type.IsInstanceOfType(asset)))
                {
                    assets.Add(asset);
                }
            }
            return assets.ToArray();
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloaded)
            {
                return;
            }
            unloaded = true;
            foreach (Entry entry in entries)
            {
                if (unloadAllLoadedObjects && entry.asset != null)
                {
                    DestroyImmediate(entry.asset, true);
                }
            }
            entries.Clear();
            DestroyImmediate(this);
        }

        private bool Usable()
        {
            if (unloaded)
            {
                Debug.LogError("AssetBundle has been unloaded.");
                return false;
            }
            return true;
        }

        private Entry Find(string name, Type type)
        {
            if (name == null)
            {
                return null;
            }
            foreach (Entry entry in entries)
            {
                if (!Matches(entry, name))
                {
                    continue;
                }
                if (type == null || type.IsAssignableFrom(AssetType(entry.extension)))
                {
                    return entry;
                }
            }
            return null;
        }

        private static bool Matches(Entry entry, string name)
        {
            string withoutExtension = entry.path.Substring(0, entry.path.Length - entry.extension.Length);
            return string.Equals(entry.path, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(withoutExtension, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(entry.assetName, name, StringComparison.OrdinalIgnoreCase);
        }

        private static Type AssetType(string extension)
        {
            switch (extension)
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                    return typeof(Texture2D);
                case ".prefab":
                    return typeof(GameObject);
                case ".mat":
                    return typeof(Material);
                case ".shader":
                case ".shd":
                    return typeof(Shader);
                case ".cubemap":
                    return typeof(Cubemap);
                default:
                    return typeof(TextAsset);
            }
        }

        private static Object Asset(Entry entry)
        {
            if (entry.asset == null)
            {
                entry.asset = Build(entry);
            }
            return entry.asset;
        }

        private static Object Build(Entry entry)
        {
            Object asset;
            Type type = AssetType(entry.extension);
            if (type == typeof(Texture2D))
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(entry.data);
                asset = texture;
            }
            else if (type == typeof(Cubemap))
            {
                // Only the decoded width is used, as the cubemap size (1 when the image does not
                // decode), and no pixels are copied into any face, so the cubemap does not carry
                // the contents a Unity bundle's cubemap would have.
                int width, height;
                byte[] rgba;
                bool isJpg;
                int size = ImageCodec.Decode(entry.data, out width, out height, out rgba, out isJpg) ? width : 1;
                asset = new Cubemap(size, TextureFormat.RGB24, false);
            }
            else if (type == typeof(Shader))
            {
                Match m = Regex.Match(Encoding.UTF8.GetString(entry.data), "Shader\\s*\"([^\"]*)\"");
                return Shader.Find(m.Success ? m.Groups[1].Value : entry.assetName);
            }
            else if (type == typeof(GameObject))
            {
                asset = PrefabReader.Read(entry.assetName, entry.data);
            }
            else if (type == typeof(Material))
            {
                asset = Resources.ReadMaterial(Encoding.UTF8.GetString(entry.data));
            }
            else
            {
                asset = new TextAsset(entry.data);
            }
            if (asset != null)
            {
                asset.name = entry.assetName;
            }
            return asset;
        }
    }
}
