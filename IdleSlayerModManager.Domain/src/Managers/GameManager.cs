/*
 * Deploys the mod loader and the enabled mods, then can start the game. PrepareAndLaunchGameAsync
 * copies the configured entry dll, and the injector dll if present, from ModLoaderPath into the
 * game folder. On a thread pool thread it refills ModLoaderPath/Mods with the first dll of each
 * enabled mod, then launches. Settings are read from ConfigManager.Current, and errors end as
 * false, mostly logged, rather than as an exception.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using IdleSlayerModManager.Domain.Constants;
using IdleSlayerModManager.Domain.Models;

namespace IdleSlayerModManager.Domain.Managers;

public class GameManager
{
    private readonly ConfigManager _configManager;
    /// <summary>
    /// Guarded by _prepareLock. It is set before any work and cleared in finally, so an overlapping
    /// call returns false at once instead of waiting.
    /// </summary>
    private bool _isPreparingGame = false;
    private readonly object _prepareLock = new object();

    public GameManager(ConfigManager configManager)
    {
        _configManager = configManager;
    }

    public async Task<bool> PrepareAndLaunchGameAsync(ObservableCollection<ModInfo> modsToDeploy, bool launchGame = true)
        {
            lock (_prepareLock)
            {
                if (_isPreparingGame)
                    return false;
                _isPreparingGame = true;
            }

            try
            {
                var entryDll = Path.Combine(AppConstants.ModLoaderPath, _configManager.Current.EntryDll);
                var modInjector = Path.Combine(AppConstants.ModLoaderPath, "Unity-ModInjector.dll");

                if (!File.Exists(entryDll))
                {
                    Console.WriteLine("Entry DLL not found!");
                    return false;
                }

                await Task.Run(() =>
                {
                    // An empty or whitespace game path skips all copying, yet the method still
                    // goes on to the launch and returns true.
                    if (string.IsNullOrWhiteSpace(_configManager.Current.GamePath))
                    {
                        return;
                    }
                    
                    if (!FileManager.CopyFile(entryDll, Path.Combine(_configManager.Current.GamePath, _configManager.Current.EntryDll), true))
                        throw new IOException($"Failed to deploy {entryDll}");
                    
                    // The injector is optional and is copied only when it exists in ModLoaderPath.
                    if (File.Exists(modInjector) && !FileManager.CopyFile(modInjector, Path.Combine(_configManager.Current.GamePath, "Unity-ModInjector.dll"), true))
                        throw new IOException($"Failed to deploy {modInjector}");

                    var modDirectory = Path.Combine(AppConstants.ModLoaderPath, "Mods");
                    Directory.CreateDirectory(modDirectory);

                    CopySelectedMods(modDirectory, modsToDeploy);
                });

                if (launchGame)
                    await LaunchGameAsync();

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Do nothing.
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error preparing game: {ex.Message}");
                return false;
            }
            finally
            {
                lock (_prepareLock)
                {
                    _isPreparingGame = false;
                }
            }
        }
        
        /// <summary>
        /// First removes every top-level dll in the folder, so disabled mods drop out. Then it
        /// copies the first top-level dll of each enabled mod, skipping mods that have none. A
        /// failed copy leaves a partial set; the exception is logged here and rethrown, and the
        /// caller then returns false.
        /// </summary>
        private static void CopySelectedMods(string modDirectory, ObservableCollection<ModInfo> modsToDeploy)
        {
            try
            {
                // Delete existing mods.
                foreach (var dllFile in Directory.GetFiles(modDirectory, "*.dll"))
                {
                    FileManager.DeleteFile(dllFile);
                }

                // Copy over enabled mods.
                foreach (var mod in modsToDeploy.Where(mod => mod.IsEnabled).ToList())
                {
                    var modFile = Directory.GetFiles(mod.ModPath, "*.dll").FirstOrDefault();

                    if (modFile == null) continue;

                    // Only the file name is kept, so ModsPath/Foo/Foo.dll becomes Mods/Foo.dll. If
                    // two enabled mods share a dll name, only the later one is left.
                    var destPath = Path.Combine(modDirectory, Path.GetFileName(modFile));
                    if (!FileManager.CopyFile(modFile, destPath, true))
                        throw new IOException($"Failed to deploy {modFile}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. The executable is only checked for
        /// under GamePath; the start itself goes through a URI handed to the shell, and failures
        /// are logged.
        /// </summary>
        private Task LaunchGameAsync()
        {
            try
            {
                // Verify the game executable exists.
                if (!File.Exists(Path.Combine(_configManager.Current.GamePath, "Idle Slayer.exe")))
                {
                    Console.WriteLine("Game executable not found at the specified path.");
                    return Task.CompletedTask;
                }

                var startInfo = new ProcessStartInfo
                {
                    FileName = "steam://run/1353300",
                    UseShellExecute = true
                };

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error launching game: {ex.Message}");
            }

            return Task.CompletedTask;
        }
}
