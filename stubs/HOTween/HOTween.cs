// Stand-in for HOTween (a tweening plug-in for Unity): a tween moves the named fields or
// properties of its target from their values at its start to the given ones over virtual time,
// eased, then calls its callback.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityStandIn;
using Object = UnityEngine.Object;

namespace Holoville.HOTween.Core
{
    public class TweenEvent
    {
    }
}

namespace Holoville.HOTween.Plugins
{
    /// <summary>Tweens one axis of a Vector3 to the value.</summary>
    public class ABSTweenPlugin
    {
        internal int axis;
        internal float value;
    }
    public class PlugVector3X : ABSTweenPlugin { public PlugVector3X(float x) { axis = 0; value = x; } }
    public class PlugVector3Y : ABSTweenPlugin { public PlugVector3Y(float y) { axis = 1; value = y; } }
    public class PlugVector3Z : ABSTweenPlugin { public PlugVector3Z(float z) { axis = 2; value = z; } }
}

namespace Holoville.HOTween
{
    using Holoville.HOTween.Plugins;

    public enum EaseType
    {
        Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseInQuad, EaseOutQuad, EaseInOutQuad,
        EaseInCubic, EaseOutCubic, EaseInOutCubic, EaseInQuart, EaseOutQuart, EaseInOutQuart,
        EaseInQuint, EaseOutQuint, EaseInOutQuint, EaseInExpo, EaseOutExpo, EaseInOutExpo,
        EaseInCirc, EaseOutCirc, EaseInOutCirc, EaseInElastic, EaseOutElastic, EaseInOutElastic,
        EaseInBack, EaseOutBack, EaseInOutBack, EaseInBounce, EaseOutBounce, EaseInOutBounce
    }

    public static class TweenDelegate
    {
        public delegate void TweenCallback();
    }

    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
        internal EaseType ease = EaseType.EaseOutQuad;
        internal float delay;
        internal TweenDelegate.TweenCallback onComplete;

        public TweenParms Prop(string propName, object endValue) { props.Add(new KeyValuePair<string, object>(propName, endValue)); return this; }
        /// <summary>
        /// The isRelative flag is ignored here, so the end value is always absolute; in HOTween,
        /// true makes the end value relative to the start value.
        /// </summary>
        public TweenParms Prop(string propName, object endValue, bool isRelative) { return Prop(propName, endValue); }
        public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
        public TweenParms Delay(float seconds) { delay = seconds; return this; }
        public TweenParms OnComplete(TweenDelegate.TweenCallback callback) { onComplete = callback; return this; }
    }

    public class Tweener
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal EaseType ease;
        internal List<KeyValuePair<string, object>> props;
        internal object[] starts;
        internal TweenDelegate.TweenCallback onComplete;
        public bool isComplete { get; internal set; }

        internal bool Step(float dt)
        {
            elapsed += dt;
            if (elapsed < delay) return false;
            if (starts == null) starts = props.ConvertAll(p => Get(p.Key)).ToArray();
            float t = duration <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
            Apply(Eased(t));
            return t >= 1f;
        }

        internal void Finish()
        {
            if (starts == null) starts = props.ConvertAll(p => Get(p.Key)).ToArray();
            Apply(1f);
            isComplete = true;
            if (onComplete != null) onComplete();
        }

        float Eased(float t)
        {
            switch (ease)
            {
                case EaseType.Linear: return t;
                case EaseType.EaseInCubic: return t * t * t;
                case EaseType.EaseOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case EaseType.EaseOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                // Only four ease types have their own curve in this stub. Every other EaseType,
                // including the default EaseOutQuad, falls back to one in-out quadratic curve,
                // whereas HOTween gives each type its own curve.
                default: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            }
        }

        void Apply(float k)
        {
            if (target is Object o && !o) return;
            for (int i = 0; i < props.Count; i++)
            {
                object from = starts[i], to = props[i].Value;
                object v;
                if (to is ABSTweenPlugin plug && from is Vector3 fv)
                {
                    Vector3 r = fv;
                    r[plug.axis] = Mathf.Lerp(fv[plug.axis], plug.value, k);
                    v = r;
                }
                else if (to is Vector3 tv3) v = Vector3.Lerp((Vector3)from, tv3, k);
                else if (to is Vector2 tv2) v = (Vector2)Vector3.Lerp((Vector2)from, tv2, k);
                else if (to is Color tc) v = Color.Lerp((Color)from, tc, k);
                else if (to is float tf) v = Convert.ToSingle(from) + (tf - Convert.ToSingle(from)) * k;
                else if (to is int ti) v = (int)Math.Round(Convert.ToSingle(from) + (ti - Convert.ToSingle(from)) * k);
                else v = k >= 1f ? to : from;
                Set(props[i].Key, v);
            }
        }

        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        object Get(string name)
        {
            PropertyInfo p = target.GetType().GetProperty(name, Flags);
            if (p != null) return p.GetValue(target);
            FieldInfo f = target.GetType().GetField(name, Flags);
            return f != null ? f.GetValue(target) : null;
        }
        void Set(string name, object value)
        {
            PropertyInfo p = target.GetType().GetProperty(name, Flags);
            if (p != null && p.CanWrite) { p.SetValue(target, ConvertTo(value, p.PropertyType)); return; }
            FieldInfo f = target.GetType().GetField(name, Flags);
            if (f != null) f.SetValue(target, ConvertTo(value, f.FieldType));
        }
        static object ConvertTo(object v, Type t)
        {
            if (v != null && !t.IsInstanceOfType(v) && v is IConvertible) return Convert.ChangeType(v, t);
            return v;
        }
    }

    public static class HOTween
    {
        static readonly List<Tweener> tweens = new List<Tweener>();

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            Tweener t = new Tweener
            {
                target = target, duration = duration, delay = parms.delay, ease = parms.ease,
                props = new List<KeyValuePair<string, object>>(parms.props), onComplete = parms.onComplete
            };
            tweens.Add(t);
            Runner.Ensure();
            return t;
        }

        /// <summary>Finishes every tween at once, calling their callbacks.</summary>
        public static int Complete()
        {
            List<Tweener> all = new List<Tweener>(tweens);
            tweens.Clear();
            foreach (Tweener t in all) t.Finish();
            return all.Count;
        }

        internal static void Step(float dt)
        {
            foreach (Tweener t in new List<Tweener>(tweens))
            {
                if (!tweens.Contains(t)) continue;
                if (t.Step(dt)) { tweens.Remove(t); t.Finish(); }
            }
        }

        /// <summary>Drives the tweens from the frame loop, on an object kept across scenes and hidden from show.</summary>
        internal class Runner : MonoBehaviour
        {
            static Runner instance;
            internal static void Ensure()
            {
                if (instance) return;
                GameObject go = new GameObject("HOTween") { hideFlags = HideFlags.HideInHierarchy };
                Object.DontDestroyOnLoad(go);
                instance = go.AddComponent<Runner>();
            }
            void Update() { Step(Time.deltaTime); }
        }
    }
}
