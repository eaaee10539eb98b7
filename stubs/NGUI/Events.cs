// Stand-in for NGUI's event plumbing (a UI plug-in for Unity): EventDelegate and UIEventListener
// call their targets; UICamera holds the current event's state; NGUITools' helpers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    /// <summary>An argument of the call: obj itself, or its field or property of that name, read at the call.</summary>
    [Serializable]
    public class Parameter
    {
        public Object obj;
        public string field;
        public Parameter() { }
        public Parameter(Object obj, string field) { this.obj = obj; this.field = field; }
        public object value
        {
            get
            {
                string name = this.field;
                if (obj == null || string.IsNullOrEmpty(name)) return obj;
                FieldInfo f = obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                return f != null ? f.GetValue(obj) : obj.GetType().GetProperty(name).GetValue(obj);
            }
        }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] Parameter[] mParameters;
    [NonSerialized] Callback mCallback;
    public bool oneShot;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mCallback = null; } }
    public string methodName { get { return mMethodName; } set { mMethodName = value; mCallback = null; } }
    public Parameter[] parameters { get { return mParameters; } set { mParameters = value; } }
    public bool isValid { get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }
    public bool isEnabled { get { return mCallback != null || (mTarget != null && mTarget.enabled); } }

    void Set(Callback call)
    {
        mCallback = call;
        mTarget = call != null ? call.Target as MonoBehaviour : null;
        mMethodName = call != null ? call.Method.Name : null;
    }

    public bool Execute()
    {
        if (mCallback != null)
        {
            if (mCallback.Target is Object o && !o) return false;
            mCallback();
            return true;
        }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
        Parameter[] ps = mParameters ?? new Parameter[0];
        for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                x => x.Name == mMethodName && x.GetParameters().Length == ps.Length);
            if (m == null) continue;
            try { m.Invoke(mTarget, Array.ConvertAll(ps, p => p.value)); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message); }
            return true;
        }
        return false;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray())
        {
            if (d == null) continue;
            d.Execute();
            if (d.oneShot) list.Remove(d);
        }
    }
    public static bool IsValid(List<EventDelegate> list) { return list != null && list.Exists(d => d != null && d.isValid); }
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        list.Clear();
        return Add(list, callback);
    }
    public static void Set(List<EventDelegate> list, EventDelegate del) { if (list != null) { list.Clear(); list.Add(del); } }
    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate d in list) if (d != null && d.mCallback == callback) return d;
        EventDelegate ed = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(ed);
        return ed;
    }
    public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev.oneShot); }
    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null) return;
        ev.oneShot = oneShot;
        list.Add(ev);
    }
    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        return list != null && list.RemoveAll(d => d != null && d.mCallback == callback) > 0;
    }
}

/// <summary>Holds the delegates that a click, press, drag... calls. The host's click calls onClick.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

    public object parameter;
    public VoidDelegate onSubmit, onClick, onDoubleClick, onDragStart, onDragEnd, onDragOver, onDragOut;
    public BoolDelegate onHover, onPress, onSelect;
    public FloatDelegate onScroll;
    public VectorDelegate onDrag;
    public ObjectDelegate onDrop;
    public KeyCodeDelegate onKey;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

/// <summary>NGUI's event camera: here only the state of the current event.</summary>
public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos, delta, totalDelta;
        public GameObject current, pressed;
        public int clickNotification;
    }
    public enum ClickNotification { None, Always, BasedOnDelta }

    public static UICamera current;
    public static Camera currentCamera;
    public static int currentTouchID = -1;
    public static MouseOrTouch currentTouch;
    public static GameObject hoveredObject;
    public static GameObject selectedObject;
    public static Vector2 lastTouchPosition;
    public static bool isDragging;
    public static bool inputHasFocus;
    public static GameObject genericEventHandler;
    public static UICamera eventHandler { get { return current; } }
    public static int touchCount { get { return 0; } }
    public bool useMouse = true, useTouch = true, useKeyboard = true;
    public static bool IsHighlighted(GameObject go) { return hoveredObject == go; }
}

public static class NGUITools
{
    public static float soundVolume = 1f;

    /// <summary>A new empty child, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        if (parent != null)
        {
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>A copy of the prefab under the parent, at the parent's origin.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            go.name = prefab.name;
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }
    public static T AddChild<T>(GameObject parent) where T : Component
    {
        GameObject go = AddChild(parent);
        go.name = typeof(T).Name;
        return go.AddComponent<T>();
    }
    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        return comp != null ? comp : go.AddComponent<T>();
    }
    public static void SetActive(GameObject go, bool state) { if (go) go.SetActive(state); }
    public static void SetActive(GameObject go, bool state, bool compatibilityMode) { SetActive(go, state); }
    public static void SetActiveChildren(GameObject go, bool state)
    {
        foreach (Transform child in go.transform) child.gameObject.SetActive(state);
    }
    public static bool GetActive(GameObject go) { return go && go.activeInHierarchy; }
    public static bool GetActive(Behaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }
    public static void SetActiveSelf(GameObject go, bool state) { go.SetActive(state); }
    public static void Destroy(Object obj) { if (obj) Object.Destroy(obj); }
    public static void DestroyImmediate(Object obj) { if (obj) Object.DestroyImmediate(obj); }
    public static void DestroyChildren(this Transform t)
    {
        foreach (Transform child in t) Object.Destroy(child.gameObject);
    }
    public static T FindInParents<T>(GameObject go) where T : Component { return go != null ? go.GetComponentInParent<T>() : null; }
    public static T FindInParents<T>(Transform t) where T : Component { return t != null ? t.gameObject.GetComponentInParent<T>() : null; }
    public static GameObject GetRoot(GameObject go) { return go.transform.root.gameObject; }
    public static void MarkParentAsChanged(GameObject go) { }
    public static void BringForward(GameObject go) { }
    public static void PushBack(GameObject go) { }
    public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f, 1f); }
    public static AudioSource PlaySound(AudioClip clip, float volume) { return PlaySound(clip, volume, 1f); }
    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
    {
        UnityStandIn.Player.Log.WriteLine("[Audio] play " + (clip != null ? clip.name : "(none)"));
        return null;
    }
}
