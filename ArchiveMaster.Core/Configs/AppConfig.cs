/*
 * The one JSON file under the user's application-data folder that keeps every panel's config.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ArchiveMaster.Configs;

public static class AppConfig
{
    private static readonly Dictionary<string, object> configs = new();
    private static JsonObject json;

    public static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ArchiveMaster", "config.json");

    /// <summary>The config object of a type, loaded from the file the first time it is asked for.</summary>
    public static T Get<T>() where T : class, new()
    {
        lock (configs)
        {
            json ??= File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath))!.AsObject() : new JsonObject();
            var key = typeof(T).Name;
            if (!configs.TryGetValue(key, out var config))
            {
                config = json[key]?.Deserialize<T>() ?? new T();
                configs[key] = config;
            }

            return (T)config;
        }
    }

    public static void Save()
    {
        lock (configs)
        {
            json ??= new JsonObject();
            foreach (var (key, config) in configs)
            {
                json[key] = JsonSerializer.SerializeToNode(config, config.GetType());
            }

            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, json.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
