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

    /// <summary>An argument of the call: a value given, or obj itself, or its field or property of that name, read at the call.</summary>
    [Serializable]
    public class Parameter
    {
        public Object obj;
        public string field;
        object mValue;
        public Parameter() { }
        public Parameter(Object obj, string field) { this.obj = obj; this.field = field; }
        public Parameter(object val) { mValue = val; }
        public object value
        {
            get
            {
                if (mValue != null) return mValue;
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
    public Parameter[] parameters { get { return mParameters; } set { mParameters = value; } }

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
        // This overload adds the delegate even when an equal one is already in the list; NGUI
        // skips such duplicates.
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
    public VoidDelegate onClick;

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
}

public static class NGUITools
{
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
    public static T FindInParents<T>(GameObject go) where T : Component { return go != null ? go.GetComponentInParent<T>() : null; }
    public static T FindInParents<T>(Transform t) where T : Component { return t != null ? t.gameObject.GetComponentInParent<T>() : null; }
}
