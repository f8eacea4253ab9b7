/*
 * Mod metadata mapped from JSON by the attribute names. Every member starts empty, so keys absent
 * from the input leave empty strings or arrays rather than null, though an explicit JSON null
 * still sets null. Members are init-only and fixed after deserialization.
 */
using System.Text.Json.Serialization;

namespace IdleSlayerModManager.Domain.Models;

public class ModManifest
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("version")]
    public string Version { get; init; } = string.Empty;

    [JsonPropertyName("author")]
    public string Author { get; init; } = string.Empty;

    [JsonPropertyName("description")]
    public string Description { get; init; } = string.Empty;

    [JsonPropertyName("nexus_id")]
    public string NexusId { get; init; } = string.Empty;

    [JsonPropertyName("github_url")]
    public string GithubUrl { get; init; } = string.Empty;

    [JsonPropertyName("donate_url")]
    public string DonateUrl { get; init; } = string.Empty;

    [JsonPropertyName("dependencies")]
    public string[] Dependencies { get; init; } = Array.Empty<string>();

    [JsonPropertyName("additional_files")]
    public string[] AdditionalFiles { get; init; } = Array.Empty<string>();
}
