/*
 * Discovers mods as subfolders of the mods directory, each needing at least one DLL and a manifest
 * taken from manifest.json or, failing that, read from the first DLL's MelonInfo attribute and
 * saved as manifest.json. PopulateModList merges a scan into a UI-bound collection on the UI
 * thread, and UpdateDeployedModList writes enabled state back to the config's DisabledMods list,
 * keyed by folder name. Both touch that list under _updateLock.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using Avalonia.Threading;
using IdleSlayerModManager.Domain.Constants;
using IdleSlayerModManager.Domain.Models;
using System.Linq;
using System.Reflection;

namespace IdleSlayerModManager.Domain.Managers;

public class ModManager
{
  private readonly ConfigManager _configManager;
  private readonly object _updateLock = new();
  /// <summary>
  /// Lets only one PopulateModList run at a time; overlapping calls wait their turn.
  /// </summary>
  private readonly SemaphoreSlim _populateSemaphore = new(1, 1);
  /// <summary>
  /// Static because AssemblyResolve is process-wide, so the resolver is added once.
  /// </summary>
  private static bool _resolverAdded;

  public ModManager(ConfigManager configManager)
  {
    _configManager = configManager;
  }

  public void UpdateDeployedModList(ObservableCollection<ModInfo> modsList)
  {
    lock (_updateLock)
    {
      foreach (var mod in modsList)
      {
        // Mods whose name contains "Anti Splash Screen" are recorded as disabled even when enabled
        // in the list.
        if (mod.IsEnabled && !mod.Manifest.Name.Contains("Anti Splash Screen"))
        {
          _configManager.Current.DisabledMods.Remove(Path.GetFileName(mod.ModPath));
          continue;
        }

        if (!_configManager.Current.DisabledMods.Contains(Path.GetFileName(mod.ModPath)))
          _configManager.Current.DisabledMods.Add(Path.GetFileName(mod.ModPath));
      }

      _configManager.SaveAppConfig();
    }
  }

  private static ModManifest? TryLoadManifestFromAssembly(string dllPath)
  {
    try
    {
      // Set up resolver for MelonLoader dependencies, once per process
      if (!_resolverAdded)
      {
        _resolverAdded = true;
        AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
        {
          var dependencyName = args.Name.Split(',')[0] + ".dll";
          var dependencyPath = Path.Combine(AppConstants.ModLoaderPath, "MelonLoader", "net6", dependencyName);
          return !File.Exists(dependencyPath) ? null : Assembly.Load(File.ReadAllBytes(dependencyPath));
        };
      }

      // The attribute is found by type name, so no compile-time MelonLoader reference is needed;
      // constructor arguments 1, 2 and 3 are read as name, version and author, with missing ones
      // as empty strings.
      var assembly = Assembly.Load(File.ReadAllBytes(dllPath));
      var melonInfo = assembly.CustomAttributes.FirstOrDefault(attr => attr.AttributeType.Name == "MelonInfoAttribute");
      if (melonInfo == null)
        return null;

      // Extract the attribute parameters
      var name = melonInfo.ConstructorArguments.Count > 1 ? melonInfo.ConstructorArguments[1].Value?.ToString() ?? "" : "";
      return new ModManifest
      {
        Name = name,
        Version = melonInfo.ConstructorArguments.Count > 2 ? melonInfo.ConstructorArguments[2].Value?.ToString() ?? "" : "",
        Author = melonInfo.ConstructorArguments.Count > 3 ? melonInfo.ConstructorArguments[3].Value?.ToString() ?? "" : "",
        Description = name.Contains("Anti Splash Screen") ? "This mod is not required when using the mod manager. We've disabled it by default." : ""
      };
    }
    catch (Exception ex)
    {
      Console.WriteLine($"Error loading assembly {dllPath}: {ex.Message}");
      return null;
    }
  }

  private static async Task<ModManifest?> GetManifestForMod(string modFolder)
  {
    var manifestPath = Path.Combine(modFolder, "manifest.json");
    var dllFiles = Directory.GetFiles(modFolder, "*.dll");

    // A folder without DLLs is skipped even if it has a manifest.json.
    if (dllFiles.Length == 0)
      return null;

    if (File.Exists(manifestPath))
      return JsonSerializer.Deserialize<ModManifest>(await File.ReadAllTextAsync(manifestPath));

    // Try to load manifest from the first DLL
    var manifest = TryLoadManifestFromAssembly(dllFiles[0]);
    // The generated manifest is written beside the DLLs, so later scans read manifest.json instead
    // of loading the assembly.
    if (manifest == null)
      return null;

    // Write the generated manifest to file
    await File.WriteAllTextAsync(manifestPath, JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = true }));
    return manifest;
  }

  public async Task PopulateModList(ObservableCollection<ModInfo> availableMods)
  {
    await _populateSemaphore.WaitAsync();
    try
    {
      var modsPath = AppConstants.ModsPath;
      // Without a mods directory the collection is left untouched.
      if (!Directory.Exists(modsPath))
        return;

      var modDirs = Directory.GetDirectories(modsPath);
      var localModsList = new List<ModInfo>();

      // Load all mods first
      foreach (var modFolder in modDirs)
        try
        {
          if (!Directory.Exists(modFolder))
            continue;

          var manifest = await GetManifestForMod(modFolder);
          if (manifest == null)
            continue;

          // Check for duplicate mod paths
          if (localModsList.Any(m => m.ModPath == modFolder))
            continue;

          lock (_updateLock)
          {
            localModsList.Add(new ModInfo
            {
              Manifest = manifest,
              ModPath = modFolder,
              IsEnabled = !_configManager.Current.DisabledMods.Contains(Path.GetFileName(modFolder))
            });
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine($"Error loading mod from {modFolder}: {ex.Message}");
        }

      // Update UI collection on the UI thread
      await Dispatcher.UIThread.InvokeAsync(() =>
      {
        // Remove mods that aren't in the new list
        foreach (var mod in availableMods
                   .Where(m => localModsList.All(l => l.ModPath != m.ModPath))
                   .ToList())
          availableMods.Remove(mod);

        // Check if we should append or prepend new mods
        var isEmpty = availableMods.Count == 0;
        // isEmpty is taken after removals: the first fill appends in scan order, while later new
        // mods go to index 0, so A then B found in one scan end up as B, A at the top.
        foreach (var mod in localModsList)
        {
          // Listed entries keep their existing ModInfo, so a rescan does not refresh their
          // manifest or IsEnabled.
          if (availableMods.FirstOrDefault(m => m.ModPath == mod.ModPath) != null)
            continue; // Skip if already listed

          // Add new mods at appropriate position
          if (isEmpty)
            availableMods.Add(mod);
          else
            availableMods.Insert(0, mod);
        }
      });
    }
    finally
    {
      _populateSemaphore.Release();
    }
  }
}
