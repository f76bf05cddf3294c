// Stand-in for Unity's PlayerPrefs: key/value settings kept in PlayerPrefs.json in the data folder.
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string File = "PlayerPrefs.json";

        public static bool HasKey(string key) => DataFolder.Read(File).ContainsKey(key);

        public static int GetInt(string key) => DataFolder.Read(File)[key] is JsonValue v && v.TryGetValue(out int i) ? i : 0;

        /// <summary>
        /// Writes the file at once; Unity holds changes until PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            JsonObject data = DataFolder.Read(File);
            data[key] = value;
            DataFolder.Write(File, data);
        }

        public static void DeleteAll() => DataFolder.Write(File, new JsonObject());
    }
}
