using System.Globalization;
using IdleSlayerModManager.Domain.Models;
using Tommy;

namespace IdleSlayerModManager.Domain.Helpers;

/// <summary>
/// Reads and writes a mod's MelonLoader TOML config file: each [Category] table holds one setting a
/// key, with the comment lines above the key as its description.
/// </summary>
public static class TomlHelper
{
  public static List<ConfigSetting> ParseTomlFile(string path)
  {
    using var reader = File.OpenText(path);
    var table = TOML.Parse(reader);
    var settings = new List<ConfigSetting>();

    foreach (var category in table.Keys)
      foreach (var name in table[category].Keys)
      {
        var node = table[category][name];
        settings.Add(new ConfigSetting
        {
          Category = category,
          Name = name,
          Description = node.Comment?.Split('\n').ToList() ?? new List<string>(),
          // A string's text comes without its quotes.
          Value = node.ToString(),
          ValueType = node.IsBoolean ? typeof(bool) : node.IsInteger ? typeof(long) : node.IsFloat ? typeof(double) : typeof(string)
        });
      }

    return settings;
  }

  public static void WriteTomlFile(string path, List<ConfigSetting> settings)
  {
    var table = new TomlTable();

    foreach (var setting in settings)
    {
      TomlNode node = setting.ValueType == typeof(bool) ? new TomlBoolean { Value = bool.Parse(setting.Value) }
        : setting.ValueType == typeof(long) ? new TomlInteger { Value = long.Parse(setting.Value, CultureInfo.InvariantCulture) }
        : setting.ValueType == typeof(double) ? new TomlFloat { Value = double.Parse(setting.Value, CultureInfo.InvariantCulture) }
        : new TomlString { Value = setting.Value };

      if (setting.Description.Count > 0)
        node.Comment = string.Join("\n", setting.Description);

      table[setting.Category][setting.Name] = node;
    }

    using var writer = File.CreateText(path);
    table.WriteTo(writer);
  }
}
