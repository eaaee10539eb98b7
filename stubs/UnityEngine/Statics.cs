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
        public static float unscaledDeltaTime { get { return Player.FrameStep; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get { return (float)Player.realTime; } }
        public static float unscaledTime { get { return (float)Player.realTime; } }
        public static float timeSinceLevelLoad { get { return (float)Player.time; } }
        public static int frameCount { get { return Player.frameCount; } }
        public static float timeScale { get; set; } = 1f;
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum SystemLanguage { Chinese = 6, English = 10, Japanese = 22, Unknown = 42 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public static string persistentDataPath { get { return Player.PersistentDataPath; } }
        public static string temporaryCachePath { get { return Player.PersistentDataPath; } }
        /// <summary>The project's assets folder (the host's data folder), with no separator at its end.</summary>
        public static string dataPath { get { return Player.DataPath.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(Player.DataPath, "StreamingAssets"); } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static string version { get { return "1.0"; } }
        public static string bundleIdentifier { get { return "player"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.Japanese; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = 30;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }
        public static string loadedLevelName { get { return Player.loadedScene; } }
        public static int loadedLevel { get { return Player.Scenes.IndexOf(Player.loadedScene); } }
        public static int levelCount { get { return Player.Scenes.Count; } }
        public static bool isLoadingLevel { get { return false; } }

        public static void LoadLevel(string name) { Player.RequestLoad(name, false); }
        public static void LoadLevel(int index) { Player.RequestLoad(Player.SceneName(index), false); }
        public static void LoadLevelAdditive(string name) { Player.RequestLoad(name, true); }
        public static void LoadLevelAdditive(int index) { Player.RequestLoad(Player.SceneName(index), true); }
        public static AsyncOperation LoadLevelAsync(string name) { return Player.RequestLoad(name, false); }
        public static AsyncOperation LoadLevelAsync(int index) { return Player.RequestLoad(Player.SceneName(index), false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Player.RequestLoad(name, true); }
        public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Player.RequestLoad(Player.SceneName(index), true); }

        /// <summary>No browser here: prints the address it would open.</summary>
        public static void OpenURL(string url) { Player.Log.WriteLine("[OpenURL] " + url); }
        public static void Quit() { Player.Log.WriteLine("[Quit]"); }
        public static void ExternalCall(string function, params object[] args) { }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write("Log", message); }
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogException(Exception e) { Write("Exception", e.GetType().Name + ": " + e.Message); }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration) { }
        public static void DrawRay(Vector3 a, Vector3 dir) { }
        public static void DrawRay(Vector3 a, Vector3 dir, Color c) { }
        public static void Break() { }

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
        public static void SetFloat(string key, float value) { prefs[key] = new JsonData((double)value); Save(); }
        public static void SetString(string key, string value) { prefs[key] = new JsonData(value); Save(); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            return prefs.TryGetValue(key, out JsonData v) && v.IsInt ? (int)v : defaultValue;
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            return prefs.TryGetValue(key, out JsonData v) && v.IsDouble ? (float)(double)v : defaultValue;
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            return prefs.TryGetValue(key, out JsonData v) && v.IsString ? (string)v : defaultValue;
        }
        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { prefs.Remove(key); Save(); }
        public static void DeleteAll() { prefs.Clear(); Save(); }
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
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", "" };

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
        public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }
        public static Object[] LoadAll(string path) { return new Object[0]; }
        public static Object[] LoadAll(string path, Type type) { return new Object[0]; }
        public static void UnloadAsset(Object asset) { }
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
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static float dpi { get { return 160f; } }
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static void SetResolution(int w, int h, bool full) { }
    }
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, LandscapeLeft = 3, AutoRotation = 5 }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "standin-device"; } }
        public static string deviceModel { get { return "Stand-in"; } }
        public static string operatingSystem { get { return "Linux"; } }
        public static int systemMemorySize { get { return 4096; } }
    }
}
