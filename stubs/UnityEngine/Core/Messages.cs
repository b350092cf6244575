// Stand-in for Unity's message dispatch (Unity engine, not rebuilt): a message (Awake, Update, OnEnable,
// OnTriggerEnter2D, SendMessage names...) is the method of that name on the most-derived type that declares
// it, public or not; a subclass's private Update hides the base one. Exceptions are logged, never thrown on.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly object[] s_NoArgs = new object[0];
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Cache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        // The method that receives message `name` with `argc` arguments on `type`, or null. A handler may
        // take fewer parameters than sent (OnCollisionEnter2D()), or more when they are optional.
        internal static MethodInfo Find(Type type, string name, int argc)
        {
            (Type, string, int) key = (type, name, argc);
            MethodInfo found;
            if (!s_Cache.TryGetValue(key, out found))
            {
                found = Lookup(type, name, argc);
                s_Cache[key] = found;
            }
            return found;
        }

        static MethodInfo Lookup(Type type, string name, int argc)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo fewer = null;
                MethodInfo optional = null;
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == argc)
                    {
                        return m;
                    }
                    if (ps.Length < argc)
                    {
                        if (fewer == null || ps.Length > fewer.GetParameters().Length)
                        {
                            fewer = m;
                        }
                    }
                    else if (ps[argc].IsOptional)
                    {
                        optional = optional ?? m;
                    }
                }
                if (fewer != null)
                {
                    return fewer;
                }
                if (optional != null)
                {
                    return optional;
                }
            }
            return null;
        }

        // Sends a message to one component (enabled or not). Returns whether it has a receiver.
        internal static bool Send(Component c, string name, params object[] args)
        {
            return SendObject(c, name, args);
        }

        // Same for any object (ScriptableObject and other stand-in objects).
        internal static bool SendObject(object target, string name, params object[] args)
        {
            if (target == null)
            {
                return false;
            }
            if (args == null)
            {
                args = s_NoArgs;
            }
            MethodInfo m = Find(target.GetType(), name, args.Length);
            if (m == null)
            {
                return false;
            }
            Call(target, m, args);
            return true;
        }

        // Sends a message to every component of a GameObject; disabled behaviours only if includeDisabled.
        internal static void SendToGameObject(GameObject go, string name, bool includeDisabled, params object[] args)
        {
            SendToAll(go, name, includeDisabled, args);
        }

        internal static int SendToAll(GameObject go, string name, bool includeDisabled, object[] args)
        {
            if ((object)go == null)
            {
                return 0;
            }
            int received = 0;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed)
                {
                    continue;
                }
                Behaviour b = c as Behaviour;
                if (!includeDisabled && (object)b != null && !b.m_Enabled)
                {
                    continue;
                }
                if (SendObject(c, name, args))
                {
                    received++;
                }
            }
            return received;
        }

        // Invokes a found handler; a handler returning IEnumerator on a MonoBehaviour runs as a coroutine
        // (IEnumerator Start(), OnTriggerEnter2D coroutines).
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            object result;
            try
            {
                result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, Fit(m, args), null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && (object)mb != null)
            {
                mb.StartCoroutine(routine);
            }
            return result;
        }

        static object[] Fit(MethodInfo m, object[] args)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0)
            {
                return null;
            }
            if (args != null && ps.Length == args.Length)
            {
                return args;
            }
            object[] fitted = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (args != null && i < args.Length)
                {
                    fitted[i] = args[i];
                }
                else if (ps[i].HasDefaultValue)
                {
                    fitted[i] = ps[i].DefaultValue;
                }
                else if (ps[i].ParameterType.IsValueType)
                {
                    fitted[i] = Activator.CreateInstance(ps[i].ParameterType);
                }
            }
            return fitted;
        }
    }
}
