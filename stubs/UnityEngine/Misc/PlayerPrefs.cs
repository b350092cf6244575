// Stand-in for UnityEngine's PlayerPrefs (Unity engine, not rebuilt): ints kept in memory,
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

        public static void SetInt(string key, int value)
        {
            lock (gate)
            {
                Prefs.Int[key] = value;
                Save();
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                Prefs.Int.Remove(key);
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
        private static void Save()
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
    }
}
