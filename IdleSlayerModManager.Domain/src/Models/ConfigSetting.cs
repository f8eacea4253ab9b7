/*
 * One setting from a mod's TOML config, in the lists ConfigManager loads and saves.
 */
namespace IdleSlayerModManager.Domain.Models;

public class ConfigSetting
{
    public string Category {get; set;}
    public string Name { get; set; }
    public List<string> Description { get; set; } = new ();
    public string Value { get; set; }
    public Type ValueType { get; set; }
}
