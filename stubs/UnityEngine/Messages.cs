// Part of the Unity stand-in: finds the methods Unity calls by name (the magic methods,
// SendMessage), of any access and in base classes too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The method of that name taking at most argCount parameters, most parameters first.</summary>
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (cache)
            {
                if (cache.TryGetValue(key, out MethodInfo m)) return m;
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    m = t.GetMethods(Flags).Where(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= argCount)
                        .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                    if (m != null) break;
                }
                cache[key] = m;
                return m;
            }
        }

        internal static object Invoke(Component target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, 1);
            if (m == null) { Debug.LogError("Method " + name + " not found on " + target.GetType().Name); return null; }
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Player.LogException(e.InnerException); return null; }
        }

        /// <summary>SendMessage: every component of the object with such a method gets it.</summary>
        internal static bool Send(GameObject go, string name, object value)
        {
            // A message no component takes is reported only by the false result, as nothing is
            // logged here; Unity's SendMessage, with its default RequireReceiver option, logs an
            // error then.
            bool received = false;
            foreach (Component c in go.components.ToList())
            {
                if (!(c is MonoBehaviour) || !c) continue;
                MethodInfo m = Find(c.GetType(), name, 1);
                if (m == null) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value)) continue;
                received = true;
                try { m.Invoke(c, ps.Length == 0 ? null : new[] { value ?? Default(ps[0].ParameterType) }); }
                catch (TargetInvocationException e) { Player.LogException(e.InnerException); }
            }
            return received;
        }

        static object Default(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
    }
}
