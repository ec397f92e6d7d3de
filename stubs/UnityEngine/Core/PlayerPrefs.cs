// Stand-in for Unity's UnityEngine.PlayerPrefs (engine not available here): kept as JSON in a file under
// Application.persistentDataPath, written on every change; safe from any thread.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object s_Lock = new object();
        static Store s_Store;
        static string s_File;

        static Store Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Store != null && s_File == file) return s_Store;
                s_File = file;
                return s_Store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
            }
        }

        internal static void Load() { lock (s_Lock) { s_Store = null; _ = Values; } }

        public static void Save()
        {
            lock (s_Lock)
            {
                string json = JsonSerializer.Serialize(Values);
                Directory.CreateDirectory(Path.GetDirectoryName(s_File));
                File.WriteAllText(s_File, json);
            }
        }

        /// <summary>
        /// Each Set writes the file at once; Unity keeps changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { lock (s_Lock) { Values.Strings.Remove(key); Values.Ints[key] = value; Save(); } }
        public static void SetString(string key, string value) { lock (s_Lock) { Values.Ints.Remove(key); Values.Strings[key] = value ?? ""; Save(); } }
        public static int GetInt(string key, int defaultValue = 0) { lock (s_Lock) return Values.Ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { lock (s_Lock) return Values.Strings.TryGetValue(key, out string v) ? v : defaultValue; }
        public static bool HasKey(string key) { lock (s_Lock) return Values.Ints.ContainsKey(key) || Values.Strings.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) if (Values.Ints.Remove(key) | Values.Strings.Remove(key)) Save(); }
    }
}
