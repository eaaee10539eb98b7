// Stand-in for Unity's static services: Time (virtual), Application (scenes through the host's
// loaders, the data folders), Debug (one line each to the log), PlayerPrefs (a file in the data
// folder), Resources (text from the Resources folders of the data folder, blank placeholders
// otherwise),
// Screen, Input (no device: the host presses keys), SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityStandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)Player.time; } }
        public static float deltaTime { get { return Player.FrameStep * timeScale; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get { return (float)Player.realTime; } }
        public static int frameCount { get { return Player.frameCount; } }
        public static float timeScale { get; set; } = 1f;
    }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static string persistentDataPath { get { return Player.PersistentDataPath; } }
        /// <summary>The project's assets folder (the host's data folder), with no separator at its end.</summary>
        public static string dataPath { get { return Player.DataPath.TrimEnd('/', '\\'); } }
        public static ThreadPriority backgroundLoadingPriority { get; set; }

        public static void LoadLevel(string name) { Player.RequestLoad(name, false); }
        public static void LoadLevel(int index) { Player.RequestLoad(Player.SceneName(index), false); }
        public static void LoadLevelAdditive(string name) { Player.RequestLoad(name, true); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Player.RequestLoad(name, true); }

        /// <summary>No browser here: prints the address it would open.</summary>
        public static void OpenURL(string url) { Player.Log.WriteLine("[OpenURL] " + url); }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) { Write("Log", message); }
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }

        static void Write(string kind, object message)
        {
            string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", "\\n");
            lock (Player.Log) Player.Log.WriteLine("[" + kind + "] " + text);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonData> prefs = new Dictionary<string, JsonData>();
        static string FilePath { get { return Path.Combine(Player.PersistentDataPath, "PlayerPrefs.json"); } }

        internal static void Reload()
        {
            prefs = new Dictionary<string, JsonData>();
            if (!File.Exists(FilePath)) return;
            JsonData all = JsonMapper.ToObject(File.ReadAllText(FilePath));
            foreach (string key in all.Keys) prefs[key] = all[key];
        }

        public static void SetInt(string key, int value) { prefs[key] = new JsonData(value); Save(); }
        public static int GetInt(string key, int defaultValue)
        {
            return prefs.TryGetValue(key, out JsonData v) && v.IsInt ? (int)v : defaultValue;
        }
        public static void Save()
        {
            JsonData all = new JsonData();
            all.SetJsonType(JsonType.Object);
            foreach (var kv in prefs) all[kv.Key] = kv.Value;
            Directory.CreateDirectory(Player.PersistentDataPath);
            File.WriteAllText(FilePath, all.ToJson());
        }
    }

    public static class Resources
    {
        /// <summary>An asset from a Resources folder of the data folder (Resources/, or one a folder
        /// down such as Bundles/Resources/: Unity reads them all as one), found by its path without extension:
        /// a text file gives a TextAsset; a blank art file (.png, .ogg, .prefab...) a blank asset of its
        /// kind. Any other type asked for, or a missing file, gives a blank placeholder.</summary>
        public static Object Load(string path) { return Load(path, null); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            string file = Find(path);
            Type kind = file != null ? KindOf(Path.GetExtension(file)) : null;
            string name = Path.GetFileName(path);
            if (kind == typeof(TextAsset) && (type == null || type.IsAssignableFrom(typeof(TextAsset))))
                return new TextAsset(File.ReadAllBytes(file)) { name = name };
            if (type == typeof(TextAsset)) return null;
            if (kind != null && kind != typeof(TextAsset)) return Typed(kind, type ?? typeof(Object), name);
            return Blank(type ?? typeof(GameObject), name);
        }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }

        static string Find(string path)
        {
            foreach (string root in new[] { Player.DataPath }.Concat(Directory.GetDirectories(Player.DataPath)))
            {
                string file = Find(Path.Combine(root, "Resources"), path);
                if (file != null) return file;
            }
            return null;
        }

        static string Find(string root, string path)
        {
            string exact = Path.Combine(root, path);
            if (File.Exists(exact)) return exact;
            string dir = Path.GetDirectoryName(exact);
            if (!Directory.Exists(dir)) return null;
            string[] found = Directory.GetFiles(dir, Path.GetFileName(path) + ".*");
            Array.Sort(found, StringComparer.Ordinal);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>The kind of asset a file of that extension holds.</summary>
        internal static Type KindOf(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".txt": case ".json": case ".bytes": case ".xml": case ".csv": return typeof(TextAsset);
                case ".png": case ".jpg": case ".tga": return typeof(Texture2D);
                case ".mp3": case ".ogg": case ".wav": return typeof(AudioClip);
                case ".mat": return typeof(Material);
                case ".anim": return typeof(AnimationClip);
                default: return typeof(GameObject);
            }
        }

        /// <summary>A blank asset of the file's kind if the type asked for takes it (a component is looked
        /// for on a prefab); else null.</summary>
        internal static Object Typed(Type kind, Type wanted, string name)
        {
            if (wanted == typeof(Object) || wanted.IsAssignableFrom(kind)) return Blank(kind, name);
            if (kind == typeof(GameObject) && typeof(Component).IsAssignableFrom(wanted)) return Blank(wanted, name);
            return null;
        }

        /// <summary>A blank asset of that type: a GameObject placeholder (a prefab not in the scene), or an empty asset.</summary>
        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name, true) { placeholder = true };
                if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                return go;
            }
            if (type == typeof(Texture)) type = typeof(Texture2D);
            if (type.IsAbstract) return null;
            Object o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            o.placeholder = true;
            return o;
        }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
}
