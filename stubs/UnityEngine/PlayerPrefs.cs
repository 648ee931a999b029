// Stand-in for UnityEngine.PlayerPrefs: the keys live in PlayerPrefs.json in
// Application.persistentDataPath, read on first use (and again when that folder changes) and
// written by Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
    /// <summary>
    /// Changing Application.persistentDataPath drops any unsaved values and reloads from the file
    /// in the new folder, whereas Unity keeps one store for the app whatever that path is.
    /// </summary>
    public static class PlayerPrefs {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        static Dictionary<string, object> Values {
            get {
                string file = FilePath;
                if(values == null || loadedFrom != file) {
                    values = new Dictionary<string, object>();
                    loadedFrom = file;
                    if(File.Exists(file))
                        foreach(KeyValuePair<string, JsonElement> pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
                            values[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? (object)pair.Value.GetInt32() : pair.Value.GetString();
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) {
            object v;
            return Values.TryGetValue(key, out v) && v is int i ? i : defaultValue;
        }

        public static void SetString(string key, string value) { Values[key] = value; }
        public static string GetString(string key) {
            object v;
            return Values.TryGetValue(key, out v) && v is string s ? s : "";
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }
}
