// Stand-in for Unity's GameObject: components, activation (with OnEnable/OnDisable down the
// hierarchy), messages, and lookup by name. A placeholder object (scene or prefab content that is
// not written) adds what GetComponent asks of it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal bool keepOnLoad;
        internal bool isAsset;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            tr = new Transform();
            tr.Attach(this);
            components.Add(tr);
            if (!asset) Player.AddRoot(this);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when a tag that is not defined is
        /// set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset) return false;
                for (Transform t = tr; t != null; t = t.parent)
                    if (!t.gameObject.selfActive) return false;
                return !tr.root.gameObject.isAsset;
            }
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            if (value)
            {
                selfActive = true;
                if (activeInHierarchy) Player.Activated(this);
            }
            else
            {
                bool was = activeInHierarchy;
                selfActive = false;
                if (was) Player.Deactivated(this);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) { return Player.AddComponent(this, type, false); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            // A placeholder object adds and returns a component of any type that
            // Placeholders.CanAdd accepts. Unity would return null for a component the object
            // lacks.
            if (placeholder && !destroyed && Placeholders.CanAdd(type)) return Player.AddComponent(this, type, true);
            return null;
        }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in tr.Walk())
            {
                if (!includeInactive && !go.activeInHierarchy && go != this) continue;
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c)) return c;
            }
            // As in GetComponent, a placeholder adds the missing component to itself, not to a
            // child, when no object in the walk has one.
            if (placeholder && !destroyed && Placeholders.CanAdd(type)) return Player.AddComponent(this, type, true);
            return null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (GameObject go in tr.Walk())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                list.AddRange(go.components.OfType<T>());
            }
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = tr; t != null; t = t.parent)
                foreach (Component c in t.gameObject.components)
                    if (c is T found) return found;
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>An active object by name, or by path ("A/B", "/Root/B").</summary>
        public static GameObject Find(string name) { return Player.FindActive(name); }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
