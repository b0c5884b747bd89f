// Stand-in for UnityEngine.PlayerPrefs (Unity engine): int and float values kept in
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
        }

        static Store s_store;
        static string s_file;

        static Store Data
        {
            get
            {
                var file = Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json");
                if (s_file != file)
                {
                    s_file = file;
                    s_store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
                }
                return s_store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value) => Set(key, Data.ints, value);
        public static void SetFloat(string key, float value) => Set(key, Data.floats, value);

        /// <summary>A key holds one value: setting it removes a value of the other type, then saves.</summary>
        static void Set<T>(string key, Dictionary<string, T> dict, T value)
        {
            var data = Data;
            data.ints.Remove(key);
            data.floats.Remove(key);
            dict[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(s_file));
            File.WriteAllText(s_file, JsonSerializer.Serialize(data));
        }
    }
}
