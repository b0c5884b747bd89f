// Part of the UnityEngine.Object stand-in (Unity engine): Unity's serialization rules, used by Instantiate to copy
// components and by Resources to read JSON. Serialized: instance fields that are public or [SerializeField], not
// [NonSerialized], not readonly, of a serializable type (primitive, enum, string, UnityEngine.Object, struct,
// [Serializable] class, array or List of those). Dictionaries, delegates, interfaces and abstract types are not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new();
        static readonly Dictionary<Type, bool> s_plain = new();

        internal static FieldInfo[] Fields(Type type)
        {
            if (!s_fields.TryGetValue(type, out var result))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(Declared))
                    {
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                            && IsSerializable(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                s_fields[type] = result = list.ToArray();
            }
            return result;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            // Nested arrays or lists such as int[][] or List<List<int>> pass this check, because
            // each element type is checked the same way; Unity does not serialize those.
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (IsList(t))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)
                || t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                return false;
            }
            return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>A value that copies as is: primitive, enum, string, or a struct with no reference-typed fields.</summary>
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return true;
            }
            if (!t.IsValueType)
            {
                return false;
            }
            if (!s_plain.TryGetValue(t, out var plain))
            {
                s_plain[t] = plain = Array.TrueForAll(Fields(t), f => IsPlain(f.FieldType));
            }
            return plain;
        }

        internal static object New(Type t) =>
            t.IsValueType || t.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
        }

        /// <summary>Copies a serialized value; UnityEngine.Object references are remapped through map when found.</summary>
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null field stays null in the copy, whereas Unity's serializer gives a null field
            // of a [Serializable] class a new empty instance.
            if (v == null)
            {
                return null;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out var r) ? r : o;
            }
            var t = v.GetType();
            if (IsPlain(t))
            {
                return v;
            }
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    na.SetValue(CopyValue(a.GetValue(i), map), i);
                }
                return na;
            }
            if (v is IList list && IsList(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in list)
                {
                    nl.Add(CopyValue(item, map));
                }
                return nl;
            }
            var copy = New(t);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
