/*
 * Checks for a newer release by fetching the update JSON, choosing the beta or stable version
 * string per the BetaChannel setting and comparing it with LastVersion as System.Version values.
 * Any download, parse or format failure yields (false, null).
 */
using System.Net.Http;
using System.Text.Json;
using IdleSlayerModManager.Domain.Constants;
using IdleSlayerModManager.Domain.Models;

namespace IdleSlayerModManager.Domain.Managers;

public class NetworkManager
{
  private readonly ConfigManager _configManager;

  public NetworkManager(ConfigManager configManager)
  {
    _configManager = configManager;
  }

  public async Task<(bool updateAvailable, string? downloadUrl)> CheckForUpdatesAsync()
  {
    using var client = new HttpClient();
    try
    {
      var response = await client.GetStringAsync(AppConstants.UpdateDataUrl);
      var updateData = JsonSerializer.Deserialize<UpdateData>(response);
      if (updateData == null)
        return (false, null);

      var updateVersion = Version.Parse(_configManager.Current.BetaChannel ? updateData.LatestVersionBeta : updateData.LatestVersion);
      var currentVersion = Version.Parse(_configManager.Current.LastVersion);

      // Version compares numerically, so 1.10.0 beats 1.9.0; the URL is returned even when no
      // update is found.
      return (updateVersion > currentVersion, updateData.DownloadUrl);
    }
    catch (Exception ex)
    {
      Console.WriteLine($"Error checking for updates: {ex.Message}");
      return (false, null);
    }
  }
}
