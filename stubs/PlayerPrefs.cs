// Stand-in for Unity's PlayerPrefs: key/value settings kept in PlayerPrefs.json in the data folder.
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string File = "PlayerPrefs.json";

        public static bool HasKey(string key) => DataFolder.Read(File).ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) =>
            DataFolder.Read(File)[key] is JsonValue v && v.TryGetValue(out int i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            DataFolder.Read(File)[key] is JsonValue v && v.TryGetValue(out float f) ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            DataFolder.Read(File)[key] is JsonValue v && v.TryGetValue(out string s) ? s : defaultValue;

        public static void SetInt(string key, int value) => Set(key, JsonValue.Create(value));
        public static void SetFloat(string key, float value) => Set(key, JsonValue.Create(value));
        public static void SetString(string key, string value) => Set(key, JsonValue.Create(value));

        public static void DeleteKey(string key)
        {
            JsonObject data = DataFolder.Read(File);
            if (data.Remove(key)) DataFolder.Write(File, data);
        }

        public static void DeleteAll() => DataFolder.Write(File, new JsonObject());

        // Every change is written at once, so there is nothing left to flush.
        public static void Save() { }

        static void Set(string key, JsonNode value)
        {
            JsonObject data = DataFolder.Read(File);
            data[key] = value;
            DataFolder.Write(File, data);
        }
    }
}
