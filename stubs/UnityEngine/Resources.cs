// Stand-in for UnityEngine.Resources and UnityEngine.ScriptableObject (Unity engine). A path resolves to a prefab the
// host registered, else to <app dir>/Resources/<path>.json read into a ScriptableObject of the requested type with
// Unity's serialization rules (a field of a Unity object type holds a resource path), else, for art and sound types
// (any UnityEngine.Object that is not a GameObject, component or ScriptableObject), to a blank placeholder named after
// the path. Loaded assets are cached per path. JSON keys starting with '$' are ignored; unknown keys are errors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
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
            var blank = (Object)Activator.CreateInstance(type, true);
            blank.name = Path.GetFileName(path);
            return s_cache[path] = blank;
        }

        /// <summary>Every asset of type T under the folder (subfolders included), ordered by path.</summary>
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
            foreach (var key in EngineHost.prefabs.Keys)
            {
                if ((path == "" || key.StartsWith(path + "/")) && Load(key, typeof(T)) is T asset)
                {
                    found[key] = asset;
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
                var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
                using var doc = JsonDocument.Parse(File.ReadAllText(file), options);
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

        /// <summary>Sets the serialized fields named in a JSON object (or, for a JSON array, the fields in order);
        /// a name with no such field may name a settable public property (e.g. Unity's m_ fields).</summary>
        static void Fill(object obj, JsonElement e)
        {
            var type = obj.GetType();
            var fields = Serializer.Fields(type);
            if (e.ValueKind == JsonValueKind.Array)
            {
                int i = 0;
                foreach (var item in e.EnumerateArray())
                {
                    if (i < fields.Length)
                    {
                        fields[i].SetValue(obj, Read(item, fields[i].FieldType));
                    }
                    i++;
                }
                return;
            }
            if (e.ValueKind != JsonValueKind.Object)
            {
                throw new FormatException($"{type.Name} expects a JSON object, got {e.ValueKind}");
            }
            foreach (var p in e.EnumerateObject())
            {
                if (p.Name.StartsWith("$"))
                {
                    continue; // "$comment" and the like
                }
                var f = Array.Find(fields, x => x.Name == p.Name)
                    ?? Array.Find(fields, x => string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                if (f != null)
                {
                    f.SetValue(obj, Read(p.Value, f.FieldType));
                    continue;
                }
                var prop = type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop == null || !prop.CanWrite)
                {
                    throw new FormatException($"{type.Name} has no serialized field '{p.Name}'");
                }
                prop.SetValue(obj, Read(p.Value, prop.PropertyType));
            }
        }

        static object Read(JsonElement e, Type t)
        {
            var kind = e.ValueKind;
            if (kind == JsonValueKind.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return kind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (t == typeof(bool))
            {
                return kind == JsonValueKind.True || kind == JsonValueKind.Number && e.GetDouble() != 0
                    || kind == JsonValueKind.String && bool.Parse(e.GetString());
            }
            if (t.IsEnum)
            {
                return kind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            }
            if (t.IsPrimitive)
            {
                var d = kind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
                return Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (kind == JsonValueKind.String)
                {
                    var path = e.GetString();
                    return string.IsNullOrEmpty(path) ? null : Load(path, t);
                }
                if (kind == JsonValueKind.Object && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    var inline = (ScriptableObject)Activator.CreateInstance(t, true);
                    Fill(inline, e);
                    inline.SendLoadMessages();
                    return inline;
                }
                throw new FormatException($"a {t.Name} is given by a resource path string");
            }
            if (t.IsArray || Serializer.IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var item in e.EnumerateArray())
                {
                    items.Add(Read(item, et));
                }
                if (t.IsArray)
                {
                    var a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        a.SetValue(items[i], i);
                    }
                    return a;
                }
                var list = (IList)Activator.CreateInstance(t);
                items.ForEach(x => list.Add(x));
                return list;
            }
            var obj = Serializer.New(t);
            Fill(obj, e);
            return obj;
        }
    }
}
