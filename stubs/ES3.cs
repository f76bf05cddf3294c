// Stand-in for Easy Save 3 (ES3): keys and values kept as JSON in SaveFile.es3 in the data folder.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

public static class ES3
{
    const string File = "SaveFile.es3";
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    public static void Save<T>(string key, T value)
    {
        JsonObject data = DataFolder.Read(File);
        data[key] = JsonSerializer.SerializeToNode(value, options);
        DataFolder.Write(File, data);
    }

    public static T Load<T>(string key)
    {
        JsonObject data = DataFolder.Read(File);
        if (!data.TryGetPropertyValue(key, out JsonNode node))
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in " + File + " in " + DataFolder.path);
        return node.Deserialize<T>(options);
    }

    public static bool KeyExists(string key) => DataFolder.Read(File).ContainsKey(key);

    public static void DeleteKey(string key)
    {
        JsonObject data = DataFolder.Read(File);
        if (data.Remove(key)) DataFolder.Write(File, data);
    }
}
