// Stand-in for UnityEngine.PlayerPrefs (Unity engine): int, float and string values kept in
// <EngineHost.PersistentDataPath>/PlayerPrefs.json, written on every change and re-read when that folder changes.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new();
            public Dictionary<string, float> floats { get; set; } = new();
            public Dictionary<string, string> strings { get; set; } = new();
        }

        static Store s_store;
        static string s_file;

        static string File => Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (s_file != File)
                {
                    s_file = File;
                    s_store = System.IO.File.Exists(s_file)
                        ? JsonSerializer.Deserialize<Store>(System.IO.File.ReadAllText(s_file)) ?? new Store()
                        : new Store();
                }
                return s_store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;

        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        public static void SetInt(string key, int value) => Set(key, Data.ints, value);
        public static void SetFloat(string key, float value) => Set(key, Data.floats, value);
        public static void SetString(string key, string value) => Set(key, Data.strings, value);

        static void Set<T>(string key, Dictionary<string, T> dict, T value)
        {
            DeleteKey(key);
            dict[key] = value;
            Save();
        }

        public static void DeleteKey(string key)
        {
            if (Data.ints.Remove(key) | Data.floats.Remove(key) | Data.strings.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            s_file = File;
            s_store = new Store();
            Save();
        }

        public static void Save()
        {
            var data = Data;
            Directory.CreateDirectory(Path.GetDirectoryName(s_file));
            System.IO.File.WriteAllText(s_file, JsonSerializer.Serialize(data));
        }
    }
}
