// Stand-in for UnityEngine.PlayerPrefs: int and string values kept in one file (PlayerPrefs.json) in
// Application.persistentDataPath, read on first use (a file that can't be read gives empty prefs) and written by Save().
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                try
                {
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                    {
                        foreach (JsonProperty p in doc.RootElement.GetProperty("int").EnumerateObject()) values[p.Name] = p.Value.GetInt32();
                        foreach (JsonProperty p in doc.RootElement.GetProperty("string").EnumerateObject()) values[p.Name] = p.Value.GetString();
                    }
                }
                catch (JsonException)
                {
                    values.Clear(); // a file that can't be read: empty prefs, as the engine starts with
                }
                return values;
            }
        }

        // Drops the cache; the next use reads the file again.
        internal static void Forget() { values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        /// <summary>
        /// Changes stay in memory until Save is called; Unity also writes them when the application
        /// quits.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value; }

        public static void SetString(string key, string value) { Values[key] = value; }

        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            Dictionary<string, Dictionary<string, object>> file = new Dictionary<string, Dictionary<string, object>>
            {
                { "int", new Dictionary<string, object>() },
                { "string", new Dictionary<string, object>() }
            };
            foreach (KeyValuePair<string, object> kv in Values) file[kv.Value is int ? "int" : "string"][kv.Key] = kv.Value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(file));
        }
    }
}
