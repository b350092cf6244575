// Stand-in for UnityEngine's PlayerPrefs (Unity engine, not rebuilt): ints, floats and strings kept in memory,
// read on first use from PlayerPrefs.json under Application.persistentDataPath and written back on each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> Int { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Float { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> String { get; set; } = new Dictionary<string, string>();
        }

        private static Store store;
        private static readonly object gate = new object();

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (gate)
            {
                int value;
                return Prefs.Int.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (gate)
            {
                float value;
                return Prefs.Float.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (gate)
            {
                string value;
                return Prefs.String.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        // A key holds one kind of value at a time, as in Unity.
        public static void SetInt(string key, int value)
        {
            lock (gate)
            {
                DeleteQuietly(key);
                Prefs.Int[key] = value;
                Save();
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (gate)
            {
                DeleteQuietly(key);
                Prefs.Float[key] = value;
                Save();
            }
        }

        public static void SetString(string key, string value)
        {
            lock (gate)
            {
                DeleteQuietly(key);
                Prefs.String[key] = value ?? "";
                Save();
            }
        }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                return Prefs.Int.ContainsKey(key) || Prefs.Float.ContainsKey(key) || Prefs.String.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                DeleteQuietly(key);
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                store = new Store();
                Save();
            }
        }

        /// <summary>Writes the prefs file (a failed write is logged; the values stay in memory).</summary>
        public static void Save()
        {
            lock (gate)
            {
                string path = FilePath;
                string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                try
                {
                    File.WriteAllText(temp, JsonSerializer.Serialize(Prefs));
                    File.Move(temp, path, true);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Debug.LogWarning("PlayerPrefs: couldn't write " + path + ": " + e.Message);
                    try
                    {
                        File.Delete(temp);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>Stand-in only: empties the prefs in memory, leaving the file as it is.</summary>
        public static void Clear()
        {
            lock (gate)
            {
                store = new Store();
            }
        }

        private static Store Prefs
        {
            get
            {
                if (store == null)
                {
                    store = Read();
                }
                return store;
            }
        }

        private static Store Read()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return new Store();
            }
            try
            {
                return JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store();
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                Debug.LogWarning("PlayerPrefs: couldn't read " + path + ": " + e.Message);
                return new Store();
            }
        }

        private static void DeleteQuietly(string key)
        {
            Prefs.Int.Remove(key);
            Prefs.Float.Remove(key);
            Prefs.String.Remove(key);
        }
    }
}
