// The stand-in's own engine loop, in place of the Unity player: virtual time, the frame
// (FixedUpdate as often as the fixed step fits, Start, Update, coroutines, delayed destruction, LateUpdate, end
// of frame, scene loads, destruction), the lifecycle calls, and the scenes that the host registers.
// Only the host calls this namespace.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Player
    {
        /// <summary>
        /// Every frame advances this fixed step of virtual time, unlike Unity, where the frame
        /// length follows the real clock.
        /// </summary>
        public const float FrameStep = 1f / 30f;
        /// <summary>Where Debug and the device stand-ins print.</summary>
        public static TextWriter Log = Console.Error;

        internal static double time, realTime, fixedTime;
        internal static int frameCount;
        internal static bool inFrame;
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Timer> timers = new List<Timer>();
        static List<Behaviour> deferred;
        static readonly Dictionary<string, Action> loaders = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        static readonly List<Action> pendingLoads = new List<Action>();
        internal static string loadedScene = "";

        class Timer { public Action action; public double at; }

        /// <summary>Registers a scene's loader; the first registered is scene 0.</summary>
        public static void RegisterScene(string name, Action loader)
        {
            if (!loaders.ContainsKey(name)) sceneOrder.Add(name);
            loaders[name] = loader;
        }
        public static IEnumerable<GameObject> Roots { get { return roots.ToList(); } }
        public static string DataPath = AppContext.BaseDirectory;
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "player-data");

        // ---- the scene's objects -------------------------------------------------------------

        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }

        internal static IEnumerable<GameObject> AllActiveObjects()
        {
            foreach (GameObject r in roots.ToList())
                foreach (GameObject go in r.transform.Walk())
                    if (go.activeInHierarchy) yield return go;
        }

        internal static GameObject FindActive(string name)
        {
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in AllActiveObjects())
            {
                if (go.name != parts[0] || (rooted && go.transform.parent != null)) continue;
                Transform t = go.transform;
                for (int i = 1; i < parts.Length && t != null; i++)
                    t = t.children.FirstOrDefault(c => c.gameObject.name == parts[i] && c.gameObject.activeInHierarchy);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        // ---- components and lifecycle --------------------------------------------------------

        internal static Component AddComponent(GameObject go, Type type, bool asPlaceholder, bool withRequired = true)
        {
            if (type == typeof(Transform)) return go.transform;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                throw new ArgumentException("AddComponent: " + type.Name + " can't be added");
            if (withRequired)
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && go.GetComponents(req.m_Type0).Length == 0 && !req.m_Type0.IsAbstract)
                    AddComponent(go, req.m_Type0, asPlaceholder);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(go);
            c.placeholder = asPlaceholder;
            go.components.Add(c);
            if (asPlaceholder) Placeholders.Fill(c);
            if (c is Behaviour b)
            {
                behaviours.Add(b);
                if (deferred != null) deferred.Add(b);
                else if (go.activeInHierarchy) Wake(b);
            }
            return c;
        }

        static void Wake(Behaviour b)
        {
            if (!b || b.awoken) return;
            b.awoken = true;
            Call(b, "Awake");
            if (b && b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        /// <summary>Runs a loader's creations as one scene: Awake and OnEnable come after all of them.</summary>
        public static void Batch(Action build)
        {
            List<Behaviour> outer = deferred;
            List<Behaviour> mine = new List<Behaviour>();
            deferred = mine;
            try { build(); }
            finally { deferred = outer; }
            foreach (Behaviour b in mine)
                if (b && b.gameObject.activeInHierarchy) Wake(b);
        }

        /// <summary>Adds a component as the scene or a prefab holds it: its unwritten fields become placeholders.</summary>
        public static T Add<T>(GameObject go) where T : Component { return (T)AddComponent(go, typeof(T), true); }
        public static Component Add(GameObject go, Type type) { return AddComponent(go, type, true); }

        internal static void Activated(GameObject go)
        {
            foreach (Behaviour b in Subtree(go).SelectMany(g => g.components.OfType<Behaviour>()).ToList())
            {
                if (!b || !b.gameObject.activeInHierarchy) continue;
                if (!b.awoken) { if (deferred == null) Wake(b); }
                else if (b.enabled) Call(b, "OnEnable");
            }
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (Behaviour b in Subtree(go).SelectMany(g => g.components.OfType<Behaviour>()).ToList())
            {
                if (b.awoken && b.enabled) Call(b, "OnDisable");
                if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
        }

        /// <summary>go and the descendants that were active under it (children switched off stay out).</summary>
        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform c in go.transform.children.ToList())
                if (c.gameObject.selfActive)
                    foreach (GameObject g in Subtree(c.gameObject)) yield return g;
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (!immediate && inFrame) { if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj); return; }
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (GameObject g in go.transform.Walk().Reverse().ToList())
                    foreach (Component c in g.components.ToList()) Teardown(c, active && g.activeInHierarchy);
                foreach (GameObject g in go.transform.Walk().ToList()) g.destroyed = true;
                go.transform.Detach();
                roots.Remove(go);
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
                Teardown(comp, comp.gameObject.activeInHierarchy);
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        static void Teardown(Component c, bool active)
        {
            if (c is Behaviour b)
            {
                if (active && b.awoken && b.enabled) Call(b, "OnDisable");
                if (b.awoken) Call(b, "OnDestroy");
                if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        /// <summary>Calls a magic method (any access), logging what it throws as Unity does.</summary>
        internal static object Call(Component target, string method, params object[] args)
        {
            MethodInfo m = Messages.Find(target.GetType(), method, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
        }

        internal static void LogException(Exception e)
        {
            // Only the exception's first stack frame is logged here, whereas Unity's console shows
            // the whole stack trace.
            Debug.LogError(e.GetType().Name + ": " + e.Message + " " + FirstFrame(e));
        }

        static string FirstFrame(Exception e)
        {
            string st = e.StackTrace ?? "";
            string first = st.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
            return first;
        }

        // ---- timers --------------------------------------------------------------------------

        internal static void Later(float delay, Action action) { timers.Add(new Timer { action = action, at = time + delay }); }

        // ---- scenes --------------------------------------------------------------------------

        internal static AsyncOperation RequestLoad(string name, bool additive)
        {
            AsyncOperation op = new AsyncOperation();
            if (!loaders.ContainsKey(name))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                op.done = true;
                return op;
            }
            Action load = () => { LoadNow(name, additive); op.done = true; };
            if (inFrame) pendingLoads.Add(load); else load();
            return op;
        }
        internal static string SceneName(int index) { return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : "#" + index; }

        static void LoadNow(string name, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject r in roots.ToList())
                    if (!r.keepOnLoad) Destroy(r, true);
                loadedScene = name;
            }
            Batch(loaders[name]);
            int index = sceneOrder.IndexOf(name);
            foreach (Behaviour b in behaviours.ToList())
                if (b && b.gameObject.activeInHierarchy) Call(b, "OnLevelWasLoaded", index);
        }

        // ---- the frame -----------------------------------------------------------------------

        /// <summary>One frame of FrameStep virtual seconds.</summary>
        public static void Frame()
        {
            inFrame = true;
            try
            {
                frameCount++;
                double dt = FrameStep * UnityEngine.Time.timeScale;
                time += dt;
                // Unscaled time advances by FrameStep whatever the time scale, so it is virtual
                // too rather than the wall clock Unity reads.
                realTime += FrameStep;
                // Only behaviours that have already run Start get FixedUpdate, so one starting
                // this frame first receives it next frame; Unity runs Start before that frame's
                // FixedUpdate.
                for (; fixedTime + UnityEngine.Time.fixedDeltaTime <= time + 1e-9; fixedTime += UnityEngine.Time.fixedDeltaTime)
                    foreach (Behaviour b in behaviours.ToList())
                        if (b && b.enabled && b.started && b.gameObject.activeInHierarchy) Call(b, "FixedUpdate");
                foreach (Behaviour b in behaviours.ToList())
                {
                    if (!b || !b.enabled || !b.awoken || !b.gameObject.activeInHierarchy) continue;
                    // Start and Update alternate per behaviour here, so an earlier behaviour's
                    // Update can run before a later one's Start in the same frame, whereas Unity
                    // runs all pending Starts before the Update pass.
                    if (!b.started)
                    {
                        b.started = true;
                        object r = Call(b, "Start");
                        if (r is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
                    }
                    if (b && b.enabled) Call(b, "Update");
                }
                Coroutines.Step(false);
                foreach (Timer t in timers.ToList())
                {
                    if (t.at > time + 1e-9 || !timers.Contains(t)) continue;
                    timers.Remove(t);
                    t.action();
                }
                foreach (Behaviour b in behaviours.ToList())
                    if (b && b.enabled && b.started && b.gameObject.activeInHierarchy) Call(b, "LateUpdate");
                Coroutines.Step(true);
            }
            finally { inFrame = false; }
            EndOfFrame();
        }

        /// <summary>Scene loads and destructions asked for during the frame.</summary>
        public static void EndOfFrame()
        {
            while (pendingLoads.Count > 0 || pendingDestroy.Count > 0)
            {
                foreach (Object o in pendingDestroy.ToList()) { pendingDestroy.Remove(o); Destroy(o, true); }
                if (pendingLoads.Count > 0) { Action a = pendingLoads[0]; pendingLoads.RemoveAt(0); a(); }
            }
        }

        /// <summary>Runs frames for that much virtual time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep - 1e-6);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>An empty world: no objects, time 0, no scenes; the data folder as given.</summary>
        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject r in roots.ToList()) Destroy(r, true);
            roots.Clear(); behaviours.Clear(); pendingDestroy.Clear(); timers.Clear(); pendingLoads.Clear();
            loaders.Clear(); sceneOrder.Clear();
            Coroutines.Clear();
            time = realTime = fixedTime = 0; frameCount = 0; loadedScene = "";
            UnityEngine.Time.timeScale = 1f;
            if (persistentDataPath != null) PersistentDataPath = persistentDataPath;
            Directory.CreateDirectory(PersistentDataPath);
            PlayerPrefs.Reload();
        }
    }
}
