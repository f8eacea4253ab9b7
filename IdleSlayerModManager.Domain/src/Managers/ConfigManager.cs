using System.Reflection;
using System.Text.Json;
using IdleSlayerModManager.Domain.Helpers;
using IdleSlayerModManager.Domain.Models;

namespace IdleSlayerModManager.Domain.Managers;

/// <summary>
/// Owns the app settings file; the constructor loads it immediately, so Current is usable as soon
/// as construction returns.
/// </summary>
public class ConfigManager
{
    private readonly string _configPath;
    private readonly Assembly _assembly;

    public AppConfig Current { get; private set; } = new AppConfig();

    public ConfigManager(string configPath, Assembly assembly)
    {
        _configPath = configPath;
        _assembly = assembly;
        LoadAppConfig();
    }

    public void UpdateAndSaveAppConfig(AppConfig config)
    {
        Current = config;
        SaveAppConfig();
    }

    /// <summary>
    /// A missing or unreadable file yields defaults, while malformed JSON throws from Deserialize
    /// and escapes the constructor.
    /// </summary>
    private void LoadAppConfig()
    {
        var fileContent = FileManager.ReadFile(_configPath);

        var config = new AppConfig();

        // Parse the config file if it could be read; otherwise use a default settings object.
        if (fileContent != null)
        {
            config = JsonSerializer.Deserialize<AppConfig>(fileContent) ?? new AppConfig();
        }

        // Record the current version if none is stored yet.
        if (config.LastVersion == string.Empty)
        {
            config.LastVersion = VersionHelper.GetFormattedVersion(_assembly);
        }

        Current = config;

        // If the settings file did not exist initially, we create a default one now.
        if (fileContent == null)
        {
            SaveAppConfig();
        }
    }

    public void SaveAppConfig()
    {
        var json = JsonSerializer.Serialize(Current, new JsonSerializerOptions() {WriteIndented = true});
        FileManager.SaveFile(_configPath, json);
    }

    public static List<ConfigSetting> LoadConfigFile(string filePath)
    {
        return TomlHelper.ParseTomlFile(filePath);
    }

    public static void SaveConfigFile(string filePath, List<ConfigSetting> settings)
    {
        TomlHelper.WriteTomlFile(filePath, settings);
    }
}
