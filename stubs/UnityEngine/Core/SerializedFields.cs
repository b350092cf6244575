// Stand-in for the effect of Unity's serializer on new components (Unity engine, not rebuilt): a component
// created from a scene, a prefab or AddComponent never has null serialized strings, arrays, lists or
// [Serializable] class fields (nor arrays or lists of those or of plain values and engine objects). Only public or [SerializeField] fields; fields of UnityEngine.Object types are left alone.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        const int MaxDepth = 10;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        // Public or [SerializeField], and not static, const, readonly or [NonSerialized].
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        // The serialized instance fields of a type and its bases (down to the engine's own base classes).
        internal static FieldInfo[] SerializedFieldsOf(Type type)
        {
            return s_Fields.GetOrAdd(type, t =>
            {
                List<FieldInfo> fields = new List<FieldInfo>();
                for (Type c = t; c != null && !Cloner.IsEngineBase(c) && c != typeof(object); c = c.BaseType)
                {
                    foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (IsSerialized(f))
                        {
                            fields.Add(f);
                        }
                    }
                }
                return fields.ToArray();
            });
        }

        internal static void ApplyDefaults(object target)
        {
            if (target != null)
            {
                Apply(target, 0);
            }
        }

        static void Apply(object target, int depth)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFieldsOf(target.GetType()))
            {
                Type ft = f.FieldType;
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    continue;
                }
                object value = f.GetValue(target);
                object filled = Fill(value, ft, depth);
                if (!ReferenceEquals(filled, value) || ft.IsValueType)
                {
                    f.SetValue(target, filled);
                }
            }
        }

        // The value Unity's serializer would leave in a field of type ft holding value.
        static object Fill(object value, Type ft, int depth)
        {
            if (ft == typeof(string))
            {
                return value ?? "";
            }
            if (ft.IsArray)
            {
                if (ft.GetArrayRank() != 1)
                {
                    return value;
                }
                Type element = ft.GetElementType();
                if (value == null && !IsSerializedElement(element))
                {
                    return null;
                }
                if (value == null)
                {
                    return Array.CreateInstance(element, 0);
                }
                FillElements((IList)value, element, depth);
                return value;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (value == null && !IsSerializedElement(ft.GetGenericArguments()[0]))
                {
                    return null;
                }
                if (value == null)
                {
                    value = Activator.CreateInstance(ft);
                }
                FillElements((IList)value, ft.GetGenericArguments()[0], depth);
                return value;
            }
            if (IsSerializableClass(ft))
            {
                if (value == null)
                {
                    value = CreateSerializable(ft);
                }
                if (value != null)
                {
                    Apply(value, depth + 1);
                }
                return value;
            }
            if (IsSerializableStruct(ft) && value != null)
            {
                Apply(value, depth + 1);
            }
            return value;
        }

        static void FillElements(IList list, Type element, int depth)
        {
            if (element == typeof(string) || IsSerializableClass(element))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i] = Fill(list[i], element, depth + 1);
                }
            }
        }

        // A plain [Serializable] class of the project or the stand-in (not an engine Object, not a delegate).
        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsArray && !t.ContainsGenericParameters
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly == typeof(Object).Assembly && t.IsDefined(typeof(SerializableAttribute), false);
        }

        // Unity serializes no array or list of a plain class that is not [Serializable]: such a field stays null.
        static bool IsSerializedElement(Type t)
        {
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsSerializableClass(t);
        }

        static bool IsSerializableStruct(Type t)
        {
            return t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly == typeof(Object).Assembly
                && t.IsDefined(typeof(SerializableAttribute), false) && Cloner.HasReferences(t);
        }

        static object CreateSerializable(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return null;
            }
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
