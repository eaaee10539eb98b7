// Stand-in for Unity's Transform: the hierarchy (parent, children, Find) and position, rotation
// and scale, local and in the world.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Transform parent
        {
            get { return parentTr; }
            set { SetParent(value, true); }
        }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTr) return;
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 pos = position; Quaternion rot = rotation;
            if (parentTr != null) parentTr.children.Remove(this);
            else Player.RemoveRoot(go);
            parentTr = newParent;
            if (parentTr != null) parentTr.children.Add(this);
            else if (!go.isAsset) Player.AddRoot(go);
            if (worldPositionStays) { position = pos; rotation = rot; }
            bool nowActive = go.activeInHierarchy;
            if (wasActive != nowActive)
            {
                if (nowActive) Player.Activated(go);
                else Player.Deactivated(go);
            }
        }
        internal void Detach() { if (parentTr != null) parentTr.children.Remove(this); parentTr = null; }

        public Transform root { get { Transform t = this; while (t.parentTr != null) t = t.parentTr; return t; } }
        public int childCount { get { return children.Count; } }
        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        /// <summary>A child by name or path ("a/b"); a placeholder makes what it lacks.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null)
                {
                    // Unity's Find returns null for any missing name. Here a placeholder parent
                    // gets a made-up child instead, and the walk goes on.
                    if (!t.gameObject.placeholder) return null;
                    next = Placeholders.Child(t.gameObject, part).transform;
                }
                t = next;
            }
            return t;
        }

        internal IEnumerable<GameObject> Walk()
        {
            yield return gameObject;
            foreach (Transform c in new List<Transform>(children))
                foreach (GameObject g in c.Walk()) yield return g;
        }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get { return parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl); }
        }
        public Vector3 position
        {
            get { return parentTr == null ? localPos : parentTr.TransformPoint(localPos); }
            set { localPos = parentTr == null ? value : parentTr.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTr == null ? localRot : parentTr.rotation * localRot; }
            set { localRot = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 d = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        public void Translate(Vector3 t) { Translate(t, Space.Self); }
        public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.Self ? rotation * t : t; }
        public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
        public void Rotate(Vector3 euler, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRot = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRot = localRot * q;
            else rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}
