// Stand-in for UnityEngine.PlayerPrefs: a key-value store kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static Dictionary<string, char> kinds;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static void Load()
        {
            if (values != null && loadedFrom == FilePath) return;
            values = new Dictionary<string, string>();
            kinds = new Dictionary<string, char>();
            loadedFrom = FilePath;
            if (!File.Exists(FilePath)) return;
            Dictionary<string, string> stored = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
            foreach (KeyValuePair<string, string> kv in stored)
            {
                kinds[kv.Key.Substring(2)] = kv.Key[0];
                values[kv.Key.Substring(2)] = kv.Value;
            }
        }

        static void Set(string key, char kind, string value)
        {
            Load();
            values[key] = value;
            kinds[key] = kind;
            // Every set and delete writes the file at once here, where Unity keeps changes in
            // memory until Save is called or the application quits.
            Save();
        }

        static string Get(string key, char kind)
        {
            Load();
            string v;
            char k;
            if (values.TryGetValue(key, out v) && kinds.TryGetValue(key, out k) && k == kind) return v;
            return null;
        }

        public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, 's', value); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, 'i');
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, 'f');
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v = Get(key, 's');
            return v == null ? defaultValue : v;
        }

        public static bool HasKey(string key)
        {
            Load();
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Load();
            values.Remove(key);
            kinds.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Load();
            values.Clear();
            kinds.Clear();
            Save();
        }

        public static void Save()
        {
            Load();
            Dictionary<string, string> stored = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in values) stored[kinds[kv.Key] + ":" + kv.Key] = kv.Value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(stored));
        }
    }
}
