// Stand-in for UnityEngine.Object (Unity engine, not rebuilt): name, instance id and Unity's "fake null"
// (== null and the bool conversion turn true/false once the object is destroyed), Destroy at the end of the
// frame, DestroyImmediate, DontDestroyOnLoad, Instantiate (deep clone, see Cloner.cs) and FindObject(s)OfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID;

        readonly int m_InstanceID = ++s_NextInstanceID;
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? "";
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return CompareObjects(this, (Object)other);
        }

        public override string ToString()
        {
            if (m_Destroyed)
            {
                return "null";
            }
            return name + " (" + GetType().FullName + ")";
        }

        static bool CompareObjects(Object a, Object b)
        {
            bool aNull = (object)a == null;
            bool bNull = (object)b == null;
            if (aNull && bNull)
            {
                return true;
            }
            if (bNull)
            {
                return a.m_Destroyed;
            }
            if (aNull)
            {
                return b.m_Destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static implicit operator bool(Object exists)
        {
            return (object)exists != null && !exists.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareObjects(x, y);
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            Lifecycle.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Lifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if ((object)go == null)
            {
                return;
            }
            if ((object)go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        // ---- instantiation ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, false, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] found = FindObjectsOfType(typeof(T));
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }

        // Objects on active GameObjects only, as Unity does (disabled components are included).
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (Transform root in Transform.s_Roots.ToArray())
            {
                CollectActive(root, type, result);
            }
            return result.ToArray();
        }

        static void CollectActive(Transform t, Type type, List<Object> result)
        {
            GameObject go = t.gameObject;
            if (go.m_Destroyed || !go.activeSelf)
            {
                return;
            }
            if (type.IsInstanceOfType(go))
            {
                result.Add(go);
            }
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    result.Add(c);
                }
            }
            for (int i = 0; i < t.m_Children.Count; i++)
            {
                CollectActive(t.m_Children[i], type, result);
            }
        }
    }
}
