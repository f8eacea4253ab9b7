/*
 * Update information read from JSON by the attribute names: a latest version, a separate
 * beta-channel latest version and a download location.
 */
using System.Text.Json.Serialization;

namespace IdleSlayerModManager.Domain.Models;

public class UpdateData
{
    [JsonPropertyName("latest_version")]
    public string LatestVersion { get; set; } = string.Empty;

    [JsonPropertyName("latest_version_beta")]
    public string LatestVersionBeta { get; set; } = string.Empty;

    [JsonPropertyName("download_url")]
    public string DownloadUrl { get; set; } = string.Empty;
}
