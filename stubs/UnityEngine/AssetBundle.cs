// Stand-in for Unity's AssetBundle, in the stand-in's own format: a zip archive of named assets.
// A TextAsset gets the entry's text; any other type a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            if (binary == null || binary.Length == 0) return null;
            try
            {
                AssetBundle b = new AssetBundle();
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        using (Stream s = e.Open()) using (MemoryStream m = new MemoryStream()) { s.CopyTo(m); b.entries[e.FullName] = m.ToArray(); }
                    }
                return b;
            }
            catch (InvalidDataException) { Debug.LogError("The AssetBundle can't be loaded: not a bundle"); return null; }
        }

        string Key(string name)
        {
            if (entries.ContainsKey(name)) return name;
            return entries.Keys.FirstOrDefault(k => Path.GetFileNameWithoutExtension(k).Equals(Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase)
                && (Path.GetDirectoryName(name) == "" || k.StartsWith(Path.GetDirectoryName(name).Replace('\\', '/'), StringComparison.OrdinalIgnoreCase)));
        }
        public Object Load(string name) { return Load(name, typeof(Object)); }
        public Object Load(string name, Type type)
        {
            string key = Key(name);
            if (key == null) return null;
            return Make(key, type);
        }
        public Object[] LoadAll(Type type)
        {
            return entries.Keys.Select(k => Make(k, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray();
        }
        /// <summary>
        /// Unload does nothing here, so Load still finds entries after it. In Unity the bundle's
        /// data is freed, and later loads from it fail.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }

        Object Make(string key, Type type)
        {
            Type kind = Resources.KindOf(Path.GetExtension(key));
            if (kind == typeof(TextAsset) && (type == typeof(Object) || type == typeof(TextAsset)))
                return new TextAsset(entries[key]) { name = Path.GetFileNameWithoutExtension(key) };
            return Resources.Typed(kind, type, Path.GetFileNameWithoutExtension(key));
        }
    }
}
