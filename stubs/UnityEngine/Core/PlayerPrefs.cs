// Stand-in for UnityEngine (engine core): PlayerPrefs kept in a JSON file under Application.persistentDataPath. Not the real engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps preferences as typed string entries in a JSON file, which is reloaded whenever the
    /// data folder path changes and rewritten through a temporary file. A getter returns its
    /// default when the key is missing or was stored under another type.
    /// </summary>
    public static class PlayerPrefs
    {
        sealed class Entry
        {
            public string type;
            public string value;
        }

        static Dictionary<string, Entry> s_Values;
        static string s_LoadedFrom;

        public const string FileName = "PlayerPrefs.json";

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        // Reloads when the data folder changes (each test uses its own).
        static Dictionary<string, Entry> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values != null && s_LoadedFrom == path) return s_Values;
                s_LoadedFrom = path;
                s_Values = new Dictionary<string, Entry>();
                if (File.Exists(path))
                {
                    try
                    {
                        s_Values = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? new Dictionary<string, Entry>();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs file could not be read: " + e.Message);
                    }
                }
                return s_Values;
            }
        }

        static void Set(string key, string type, string value)
        {
            Values[key] = new Entry { type = type, value = value };
            // Each change writes the whole file at once, while Unity holds changes in memory until
            // Save is called or the application quits.
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "string", value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out Entry e) && e.type == "int" && int.TryParse(e.value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out Entry e) && e.type == "float" && float.TryParse(e.value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out Entry e) && e.type == "string" ? e.value : defaultValue;
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void Save()
        {
            string path = FilePath;
            Dictionary<string, Entry> values = Values;
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(values, Formatting.Indented));
            File.Move(tmp, path, true);
        }
    }
}
