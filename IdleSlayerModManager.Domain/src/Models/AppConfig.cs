/*
 * Settings persisted as JSON by ConfigManager under the snake_case keys in the attributes. Keys
 * absent from the file keep these defaults, and an empty LastVersion is filled on load.
 */
using System.Text.Json.Serialization;

namespace IdleSlayerModManager.Domain.Models;

public class AppConfig
{
    [JsonPropertyName("game_path")]
    public string GamePath { get; set; } = "";

    [JsonPropertyName("entry_dll")]
    public string EntryDll { get; init; } = "version.dll";

    [JsonPropertyName("disabled_mods")]
    public List<string> DisabledMods { get; init; } = new List<string>();

    [JsonPropertyName("beta_channel")]
    public bool BetaChannel { get; set; }

    [JsonPropertyName("last_version")]
    public string LastVersion { get; set; } = "";
}
