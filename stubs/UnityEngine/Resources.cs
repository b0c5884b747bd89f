// Stand-in for UnityEngine.Resources and UnityEngine.ScriptableObject (Unity engine). A path resolves to a prefab the
// host registered, else to <app dir>/Resources/<path>.json read into a ScriptableObject of the requested type with
// Unity's serialization rules (a field of a Unity object type holds a resource path), else, for art and sound types
// (any UnityEngine.Object that is not a GameObject, component or ScriptableObject), to a blank placeholder named after
// the path. Loaded assets are cached per path. Unknown JSON keys are errors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            so.SendLoadMessages();
            return so;
        }

        /// <summary>Unity calls Awake and OnEnable when a ScriptableObject is created or loaded.</summary>
        internal void SendLoadMessages()
        {
            var msgs = EngineHost.MessagesOf(GetType());
            foreach (var m in new[] { msgs[EngineHost.Awake], msgs[EngineHost.OnEnable] })
            {
                if (m != null)
                {
                    EngineHost.Invoke(m, this);
                }
            }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void ClearCache() => s_cache.Clear();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            path = path.Trim().Trim('/');
            if (EngineHost.prefabs.TryGetValue(path, out var prefab))
            {
                return type.IsAssignableFrom(typeof(GameObject)) ? prefab : prefab.GetComponent(type);
            }
            if (s_cache.TryGetValue(path, out var cached) && type.IsInstanceOfType(cached))
            {
                return cached;
            }
            var file = Path.Combine(Root, path + ".json");
            if (File.Exists(file))
            {
                return typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract ? ReadAsset(path, file, type) : null;
            }
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)
                || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Object))
            {
                return null;
            }
            // An art or sound type with no prefab and no JSON at the path gets this blank
            // instance, cached under the path, unlike Unity, where Resources.Load returns null
            // when no asset exists at the path.
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            return s_cache[path] = blank;
        }

        /// <summary>Every JSON asset of type T under the folder (subfolders included), ordered by path.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = path.Trim().Trim('/');
            var found = new SortedDictionary<string, T>(StringComparer.Ordinal);
            var dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                foreach (var f in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
                {
                    var rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - 5);
                    if (Load(rel, typeof(T)) is T asset)
                    {
                        found[rel] = asset;
                    }
                }
            }
            return new List<T>(found.Values).ToArray();
        }

        static Object ReadAsset(string path, string file, Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = Path.GetFileName(path);
            s_cache[path] = so;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                Fill(so, doc.RootElement);
            }
            catch (Exception e)
            {
                s_cache.Remove(path);
                throw new InvalidDataException($"Resources/{path}.json: {e.Message}", e);
            }
            so.SendLoadMessages();
            return so;
        }

        /// <summary>Sets the serialized fields named in a JSON object.</summary>
        static void Fill(object obj, JsonElement e)
        {
            var type = obj.GetType();
            var fields = Serializer.Fields(type);
            foreach (var p in e.EnumerateObject())
            {
                var f = Array.Find(fields, x => x.Name == p.Name)
                    ?? throw new FormatException($"{type.Name} has no serialized field '{p.Name}'");
                f.SetValue(obj, Read(p.Value, f.FieldType));
            }
        }

        static object Read(JsonElement e, Type t)
        {
            if (t == typeof(string))
            {
                return e.GetString();
            }
            if (t == typeof(bool))
            {
                return e.GetBoolean();
            }
            if (t.IsEnum)
            {
                return Enum.Parse(t, e.GetString());
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return Load(e.GetString(), t);  // a resource path
            }
            if (t.IsArray || Serializer.IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (var item in e.EnumerateArray())
                {
                    list.Add(Read(item, et));
                }
                if (!t.IsArray)
                {
                    return list;
                }
                var a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            var obj = Serializer.New(t);
            Fill(obj, e);
            return obj;
        }
    }
}
