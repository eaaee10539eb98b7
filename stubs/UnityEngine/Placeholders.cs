// Part of the Unity stand-in: blank placeholders for the scene and prefab content that isn't
// written, and Unity's serialization rules (which fields a scene fills and a copy carries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Placeholders
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static bool CanAdd(Type type)
        {
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Component) && !type.IsInterface;
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, const, readonly or [NonSerialized].
        /// The stand-ins' own components keep their state in private fields, which count too.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                List<FieldInfo> list = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(Flags))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || f.Name.Contains("<")) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        bool engineState = t.Assembly == engine && t.Namespace != "UnityEngine";
                        // Public fields count whatever their type, so a public Dictionary or
                        // another type Unity does not serialize is still carried by Instantiate
                        // here.
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || engineState) list.Add(f);
                    }
                return fieldCache[type] = list.ToArray();
            }
        }

        /// <summary>Gives each empty serialized field of c what the unwritten scene or prefab would hold
        /// (the stand-ins' own components start as their defaults).</summary>
        internal static void Fill(Component c)
        {
            GameObject go = c.gameObject;
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                if (f.DeclaringType.Assembly == engine) continue;
                object value = f.GetValue(c);
                Type ft = f.FieldType;
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    if (value is Object o && o) continue;
                    Object made = Make(go, ft, f.Name);
                    if (made != null) f.SetValue(c, made);
                }
                else if (value == null) f.SetValue(c, Blank(ft, 0));
            }
        }

        static Object Make(GameObject go, Type ft, string fieldName)
        {
            if (ft == typeof(GameObject)) return Existing(go, fieldName) ?? Child(go, fieldName);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                for (Transform t = go.transform; t != null; t = t.parent)
                    foreach (Component onPath in t.gameObject.components)
                        if (ft.IsInstanceOfType(onPath)) return onPath;
                if (!CanAdd(ft) && ft != typeof(Transform)) return null;
                GameObject child = Existing(go, fieldName) ?? Child(go, fieldName);
                return child.GetComponent(ft) ?? Player.AddComponent(child, ft, true);
            }
            if (ft == typeof(Texture) || ft == typeof(Object)) ft = ft == typeof(Texture) ? typeof(Texture2D) : null;
            if (ft == null || ft.IsAbstract) return null;
            Object asset = (Object)Activator.CreateInstance(ft, true);
            asset.name = fieldName;
            asset.placeholder = true;
            return asset;
        }

        static GameObject Existing(GameObject go, string name)
        {
            foreach (Transform c in go.transform.children) if (c.gameObject.name == name) return c.gameObject;
            return null;
        }

        /// <summary>A blank child object standing for unwritten content.</summary>
        internal static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name, true);
            child.isAsset = false;
            child.placeholder = true;
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>What Unity's deserializer leaves in an unset field: "", empty arrays and lists, new [Serializable] objects.</summary>
        internal static object Blank(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType())) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
                return Activator.CreateInstance(t);
            // Only classes in the global namespace and at most three levels deep are created here,
            // while Unity creates [Serializable] classes from any namespace and nests them down to
            // its depth limit of 10.
            if (depth < 3 && t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null
                && t.Namespace == null && !typeof(IEnumerable).IsAssignableFrom(t))
            {
                object o = Activator.CreateInstance(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (f.GetValue(o) == null && !typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(o, Blank(f.FieldType, depth + 1));
                return o;
            }
            return null;
        }

        internal static bool Serializable(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine") || (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t));
        }
    }

    /// <summary>Instantiate: copies an object's hierarchy and components, pointing references inside the copy at the copies.</summary>
    internal static class Copier
    {
        internal static Object Copy(Object original, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // Assets and other plain Objects are copied member by member here, so
                // reference-typed fields share their contents with the original, whereas Unity's
                // Instantiate copies them through serialization.
                Object clone = original.ShallowCopy();
                clone.name = original.name + "(Clone)";
                return clone;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = null;
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            Player.Batch(() =>
            {
                copy = CopyTree(source, null, map, pairs);
                copy.name = source.name + "(Clone)";
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
                foreach (var (from, to) in pairs)
                    foreach (FieldInfo f in Placeholders.SerializedFields(from.GetType()))
                        f.SetValue(to, Value(f.GetValue(from), map, 0));
            });
            return original is GameObject ? copy : map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(src.name, true);
            go.isAsset = false;
            go.selfActive = src.selfActive;
            go.placeholder = src.placeholder;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            else Player.AddRoot(go);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components.ToList())
            {
                if (c is Transform || !c) continue;
                Component nc = Player.AddComponent(go, c.GetType(), false, false);
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (Transform child in src.transform.children.ToList())
                CopyTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || v is string || depth > 8) return v;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) nl.Add(Value(e, map, depth + 1));
                return nl;
            }
            if (t.IsSerializable && t.IsClass && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object n = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in Placeholders.SerializedFields(t)) f.SetValue(n, Value(f.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }
    }
}
