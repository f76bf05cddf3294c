// Stand-in for Unity's persistent data location: the one folder where PlayerPrefs and ES3 keep their files.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

internal static class DataFolder
{
    // PROGRAM_DATA_DIR is read at every access, so tests and runs can each switch to their own folder.
    public static string path
    {
        get
        {
            string dir = Environment.GetEnvironmentVariable("PROGRAM_DATA_DIR");
            return string.IsNullOrEmpty(dir) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program") : dir;
        }
    }

    public static JsonObject Read(string file)
    {
        string full = Path.Combine(path, file);
        return File.Exists(full) ? JsonNode.Parse(File.ReadAllText(full)).AsObject() : new JsonObject();
    }

    public static void Write(string file, JsonObject data)
    {
        string dir = path;
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, file), data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }
}
