// Stand-in for Unity's UnityEngine.Object: identity, destruction, copies (Instantiate) and the
// Unity null semantics (a destroyed object compares equal to null and converts to false).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objName;
        internal bool destroyed;
        internal bool placeholder;

        public virtual string name { get { return objName; } set { objName = value; } }
        public HideFlags hideFlags { get; set; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        internal Object ShallowCopy()
        {
            Object o = (Object)MemberwiseClone();
            o.id = ++nextId;
            return o;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (t > 0f) { Player.Later(t, () => Player.Destroy(obj, false)); return; }
            Player.Destroy(obj, false);
        }
        public static void DestroyImmediate(Object obj) { if (!ReferenceEquals(obj, null) && !obj.destroyed) Player.Destroy(obj, true); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // For an object that is not a root, its root is marked as kept here, while Unity only
            // warns that DontDestroyOnLoad works for root objects and leaves the object alone.
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Copier.Copy(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Copier.Copy(original, position, rotation);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Copier.Copy(original, null, null); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Player.AllActiveObjects())
            {
                if (type == typeof(GameObject)) { found.Add(go); continue; }
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The item name is dropped here; Unity's ContextMenu keeps it in menuItem.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string item) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type type) { m_Type0 = type; }
    }
}
