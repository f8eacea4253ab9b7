/*
 * Keeps the manager's folders on disk and moves mods into them. Init stores the assembly for
 * embedded resources, creates the folders, unpacks the bundled mod loader archive and starts a
 * watcher whose events surface as ModsFolderChanged. Dropped dll or zip files, old game-folder
 * installations and loose dlls all end up as ModsPath/<name> subfolders. The file helpers log or
 * swallow errors instead of throwing; DeleteDirectory alone rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using IdleSlayerModManager.Domain.Constants;

namespace IdleSlayerModManager.Domain.Managers;

public static class FileManager
{
    /// <summary>
    /// Null until Init runs. The watcher is kept here so DisableFileWatcher can reach it.
    /// </summary>
    private static FileSystemWatcher? _watcher;
    /// <summary>
    /// Set by Init; before that, GetEmbeddedResourceContent returns its not-found text.
    /// </summary>
    private static Assembly _assembly;
    
    /// <summary>
    /// Carries the changed path and is raised from the watcher's callbacks, which run on thread
    /// pool threads.
    /// </summary>
    public static event EventHandler<string>? ModsFolderChanged;
    
    /// <summary>
    /// The assembly must be stored before ExtractModLoader reads from it. ModsPath must exist
    /// before StartFileWatcher, because the FileSystemWatcher constructor throws for a missing
    /// folder.
    /// </summary>
    public static void Init(Assembly assembly)
    {
        _assembly = assembly;
        
        // Ensure directories exists.
        if (!Directory.Exists(AppConstants.BaseDirectory))
            Directory.CreateDirectory(AppConstants.BaseDirectory);

        if (!Directory.Exists(AppConstants.ModLoaderPath))
            Directory.CreateDirectory(AppConstants.ModLoaderPath);

        if (!Directory.Exists(AppConstants.ModsPath))
            Directory.CreateDirectory(AppConstants.ModsPath);

        ExtractModLoader();
        StartFileWatcher();
    }

    /// <summary>
    /// The check ignores case, so "Mod.DLL" passes. A path without an extension gives "" and fails.
    /// </summary>
    public static bool IsValidModFile(string filePath)
    {
        var extension = Path.GetExtension(filePath).ToLower();
        return extension is ".dll" or ".zip";
    }

    /// <summary>
    /// Null means the file is missing (logged), access was denied (silent) or the read failed
    /// (logged). ConfigManager then writes a default settings file.
    /// </summary>
    public static string? ReadFile(string path)
    {
        try
        {
            // Throwing routes a missing file through the logging catch, so the caller gets null
            // instead of an exception.
            if (!File.Exists(path))
                throw new IOException("File could not be found.");

            return File.ReadAllText(path);
        }
        catch (UnauthorizedAccessException)
        {
            // Do nothing - added to remove try/catch from parent methods.
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to read file: {path}. Exception: {ex.Message}");
        }

        return null;
    }
    
    /// <summary>
    /// Failures are logged or swallowed, never rethrown; false tells the caller that the copy
    /// did not happen.
    /// </summary>
    public static bool CopyFile(string source, string destination, bool overwrite = false)
    {
        try
        {
            // With overwrite false, an existing destination makes File.Copy throw, which ends as a
            // logged false.
            File.Copy(source, destination, overwrite);
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            // Do nothing - added to remove try/catch from parent methods.
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to copy file: {source}. Exception: {ex.Message}");
        }

        return false;
    }
    
    /// <summary>
    /// A missing parent folder or any other failure is only logged, and the caller gets no signal.
    /// </summary>
    public static void SaveFile(string path, string data)
    {
        try
        {
            File.WriteAllText(path, data);
        }
        catch (UnauthorizedAccessException)
        {
            // Do nothing - added to remove try/catch from parent methods.
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to write to file: {path}. Exception: {ex.Message}");
        }
    }
    
    public static void DeleteFile(string path)
    {
        try
        {
            if (!File.Exists(path))
                throw new IOException("File could not be found.");

            File.Delete(path);
        }
        catch (UnauthorizedAccessException)
        {
            // Do nothing - added to remove try/catch from parent methods.
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to delete file: {path}. Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Deletes recursively and does nothing for an absent folder. Unlike the other helpers, it
    /// rethrows failures as an IOException wrapping the cause.
    /// </summary>
    public static void DeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
        catch (Exception ex)
        {
            throw new IOException($"Failed to delete directory at path: {path}", ex);
        }
    }

    /// <summary>
    /// A missing resource, or a call before Init, returns "Resource not found: " plus the name
    /// instead of null.
    /// </summary>
    public static string GetEmbeddedResourceContent(string resourceName)
    {
        using (Stream? stream = _assembly?.GetManifestResourceStream(resourceName))
        {
            if (stream == null)
                return "Resource not found: " + resourceName;
                
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
    
    /// <summary>
    /// Other extensions are ignored. The catch sits outside the loop, so an exception escaping one
    /// file skips the remaining files. One example is a relative path rejected by the Uri step in
    /// either handler.
    /// </summary>
    public static void ProcessDroppedFiles(string[] files)
    {
        try
        {
            foreach (var file in files)
            {
                var extension = Path.GetExtension(file).ToLower();
                switch (extension)
                {
                    case ".dll":
                        ProcessModFile(file);
                        break;
                    
                    case ".zip":
                        var extractedMods = ProcessZipFile(file);
                        if (extractedMods.Count == 0)
                            Console.WriteLine($"No DLL files found in ZIP: {Path.GetFileName(file)}");

                        break;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error processing file: {ex.Message}");
        }
    }

    /// <summary>
    /// Moves an old layout out of the game folder. Each dll under Mods goes into its own ModsPath
    /// subfolder, and each .cfg under UserData goes into ModConfigPath. The old folders are deleted
    /// only if every copy succeeded. A missing folder, or no .cfg files, returns early and deletes
    /// nothing, even after mods were already copied.
    /// </summary>
    public static void TransferOldMelonLoaderInstallation(string gamePath)
    {
        // If game directory doesn't exist.
        if (!Directory.Exists(gamePath)) return;

        // Verify MelonLoader installation exists.
        var melonLoaderDir = Path.Combine(gamePath, "MelonLoader");
        if (!Directory.Exists(melonLoaderDir)) return;

        var modsDirectory = Path.Combine(gamePath, "Mods");

        // Verify mods directory exists.
        if (!Directory.Exists(modsDirectory)) return;

        // Subfolders are searched too. Mods/A/Foo.dll and Mods/B/Foo.dll both map to ModsPath/Foo,
        // and the later one replaces the first.
        var modFiles = Directory.GetFiles(modsDirectory, "*.dll", SearchOption.AllDirectories);
        // Combined with every copy result: three copies giving true, false and true leave false,
        // and the old installation stays.
        var transferred = true;

        if (modFiles.Length > 0)
        {
            foreach (var modFile in modFiles)
            {
                // Ignore mods that depend on old storage location.
                var modName = Path.GetFileName(modFile);
                // These names are matched by substring and deleted with File.Delete directly, so a
                // failure here throws to the caller. They never change transferred.
                if (modName.Contains("NoSyncGameLoad") || modName.Contains("AntiSplashScreen"))
                {
                    File.Delete(modFile);
                    continue;
                }
                
                // &= evaluates both sides, so later mods are still copied after an earlier
                // failure.
                transferred &= ProcessModFile(modFile);
            }
        }
        
        // Copy any config files to new location.
        var userDataDirectory = Path.Combine(gamePath, "UserData");

        if (!Directory.Exists(userDataDirectory)) return;

        var configFiles = Directory.GetFiles(userDataDirectory, "*.cfg", SearchOption.AllDirectories);

        // Verify there are config files to copy.
        if (configFiles.Length == 0) return;

        // Verify new config directory exists.
        if (!Directory.Exists(AppConstants.ModConfigPath))
            Directory.CreateDirectory(AppConstants.ModConfigPath);
            
        foreach (var configFile in configFiles)
        {
            var fileName = Path.GetFileName(configFile);
            var newFilePath = Path.Combine(AppConstants.ModConfigPath, fileName);
            // Only the file name is kept, so same-named configs from different UserData subfolders
            // overwrite each other.
            transferred &= CopyFile(configFile, newFilePath, true);
        }

        // Runs only after every mod and config was copied, so neither is lost in the cleanup.
        if (transferred)
            DeleteOldMelonLoaderInstallation(gamePath);
    }

    /// <summary>
    /// DeleteDirectory throws on failure, so one folder that cannot be removed stops the remaining
    /// deletions and the exception reaches the caller.
    /// </summary>
    public static void DeleteOldMelonLoaderInstallation(string gamePath)
    {
        // Clean up MelonLoader installation.
        var melonLoaderDirectory = Path.Combine(gamePath, "MelonLoader");
        DeleteDirectory(melonLoaderDirectory);
        var modsDirectory = Path.Combine(gamePath, "Mods");
        DeleteDirectory(modsDirectory);
        var userDataDirectory = Path.Combine(gamePath, "UserData");
        DeleteDirectory(userDataDirectory);
        var userLibsDirectory = Path.Combine(gamePath, "UserLibs");
        DeleteDirectory(userLibsDirectory);
        var pluginsDirectory = Path.Combine(gamePath, "Plugins");
        DeleteDirectory(pluginsDirectory);
    }
    
    /// <summary>
    /// ModsPath/Foo.dll becomes ModsPath/Foo/Foo.dll, and the loose file is deleted only after its
    /// copy succeeded. ModsPath must exist, which Init ensures.
    /// </summary>
    public static void ProcessOldModManagerFiles()
    {
        var modFiles = Directory.GetFiles(AppConstants.ModsPath, "*.dll", SearchOption.TopDirectoryOnly);

        if (modFiles.Length == 0) return;

        foreach (var modFile in modFiles)
        {
            if (ProcessModFile(modFile))
                DeleteFile(modFile);
        }
    }
    
    public static void DisableFileWatcher()
    {
        if (_watcher != null)
            _watcher.EnableRaisingEvents = false;
    }

    /// <summary>
    /// Subfolders are watched too. All four event kinds forward the same way, a rename reports the
    /// new path, and one edit can raise several Changed events.
    /// </summary>
    private static void StartFileWatcher()
    {
        _watcher = new FileSystemWatcher(AppConstants.ModsPath)
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes |
                           NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
            EnableRaisingEvents = true,
            IncludeSubdirectories = true,
            Filter = "*.*"
        };

        _watcher.Changed += (sender, args) => { ModsFolderChanged?.Invoke(sender, args.FullPath); };
        _watcher.Created += (sender, args) => { ModsFolderChanged?.Invoke(sender, args.FullPath); };
        _watcher.Deleted += (sender, args) => { ModsFolderChanged?.Invoke(sender, args.FullPath); };
        _watcher.Renamed += (sender, args) => { ModsFolderChanged?.Invoke(sender, args.FullPath); };
    }
    
    private static void ExtractModLoader()
    {
        try
        {
            // If this folder exists, the call only deletes it and returns, so extraction is not
            // considered on that run.
            var cpp2ILOut = Path.Combine(AppConstants.MelonLoaderPath, "Dependencies", "Il2CppAssemblyGenerator",
                "Cpp2IL", "cpp2il_out");
            
            if (Directory.Exists(cpp2ILOut))
            {
                Directory.Delete(cpp2ILOut, true);
                return;
            }

            // If custom modloader already exists, we do nothing.
            if (Directory.Exists(AppConstants.MelonLoaderPath)) return;

            // Get ModLoader embedded archive resource.
            var resourceStream = _assembly?.GetManifestResourceStream("IdleSlayerModManager.App.Assets.ModLoader.zip");
            
            // Like any failure in this block, this is caught and logged below, so Init still goes
            // on to start the watcher.
            if (resourceStream == null)
                throw new Exception("Unable to retrieve modloader archive from embedded resources.");

            using (resourceStream)
            using (var archive = new ZipArchive(resourceStream))
            {
                // Folders are created for each entry. Names ending in a separator are folder
                // entries and write no file, and existing files are replaced.
                foreach (var entry in archive.Entries)
                {
                    var outputPath = Path.Combine(AppConstants.ModLoaderPath, entry.FullName);
                    var directoryPath = Path.GetDirectoryName(outputPath);

                    if (!string.IsNullOrEmpty(directoryPath))
                        Directory.CreateDirectory(directoryPath);

                    if (!entry.FullName.EndsWith("/") && !entry.FullName.EndsWith("\\"))
                        entry.ExtractToFile(outputPath, true);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    
    private static bool ProcessModFile(string path, bool overwrite = true)
    {
        // Convert path to compatible format.
        var filePath = new Uri(path).LocalPath;
        
        try
        {
            var fileName = Path.GetFileName(filePath);
            var modDirName = Path.GetFileNameWithoutExtension(fileName);
            
            // Create mod subdirectory.
            var modDirectory = Path.Combine(AppConstants.ModsPath, modDirName);
            if (!Directory.Exists(modDirectory))
                Directory.CreateDirectory(modDirectory);
            
            var newFilePath = Path.Combine(modDirectory, fileName);
            var manifestPath = Path.Combine(modDirectory, "manifest.json");
            
            // Check if mod already exists.
            if (File.Exists(newFilePath) && !overwrite)
                return false;
            
            // If a manifest already exists, we can delete it. 
            if (File.Exists(manifestPath) && overwrite)
                DeleteFile(manifestPath);

            // Only overwrite if we are allowing it.
            return CopyFile(filePath, newFilePath, overwrite);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error processing mod file: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Unpacks into a random temp folder and names the mod after the first dll that GetFiles
    /// returns. It then copies the whole tree into ModsPath/&lt;name&gt;, keeping relative paths,
    /// so Bar/Bar.dll in the archive lands at ModsPath/Bar/Bar/Bar.dll. The result holds that one
    /// name on success and is empty otherwise.
    /// </summary>
    private static List<string> ProcessZipFile(string zipPath, bool overwrite = true)
    {
        List<string> extractedMods = new List<string>();

        // Convert path to compatible format.
        zipPath = new Uri(zipPath).LocalPath;

        // Create a temporary extraction directory.
        var tempExtractDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(tempExtractDir);

        try
        {
            ZipFile.ExtractToDirectory(zipPath, tempExtractDir);

            var allDlls = Directory.GetFiles(tempExtractDir, "*.dll", SearchOption.AllDirectories);

            // Skip if there's no mod files found.
            if (allDlls.Length == 0)
                return extractedMods;

            // For now we just assume the first file is the main mod.
            var modName = Path.GetFileNameWithoutExtension(allDlls[0]);

            // Create mod subdirectory.
            var modDirectory = Path.Combine(AppConstants.ModsPath, modName);

            // With overwrite true, the archive is merged into an existing folder, and files not in
            // the archive stay.
            if (!Directory.Exists(modDirectory))
                Directory.CreateDirectory(modDirectory);
            else if (!overwrite)
                return extractedMods;

            var allFiles = Directory.GetFiles(tempExtractDir, "*.*", SearchOption.AllDirectories);
            var destinationManifestPath = Path.Combine(modDirectory, "manifest.json");

            // If a manifest already exists, we can delete it. 
            if (File.Exists(destinationManifestPath) && overwrite)
                DeleteFile(destinationManifestPath);

            foreach (var file in allFiles)
            {
                var relativePath = Path.GetRelativePath(tempExtractDir, file);
                var destinationPath = Path.Combine(modDirectory, relativePath);

                // Create subdirectories if needed
                var destinationDir = Path.GetDirectoryName(destinationPath);
                if (!Directory.Exists(destinationDir))
                    Directory.CreateDirectory(destinationDir);

                // Files already copied stay in place, and the mod is left out of the result.
                if (!CopyFile(file, destinationPath, overwrite))
                    return extractedMods;
            }

            extractedMods.Add(modName);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error processing zip file: {ex.Message}");
        }
        finally
        {
            // Clean up temp directory.
            try
            {
                // The finally block also runs after the early returns, so the temp folder is
                // removed on every way out of the try.
                Directory.Delete(tempExtractDir, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error cleaning up temp directory: {ex.Message}");
            }
        }

        return extractedMods;
    }
}
