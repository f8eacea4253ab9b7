// Does the manager app's part with the domain library, and no more.
// Usage: ModManagerExample <game folder> [mod .dll or .zip files...]
using System.Collections.ObjectModel;
using System.Reflection;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using IdleSlayerModManager.Domain.Constants;
using IdleSlayerModManager.Domain.Helpers;
using IdleSlayerModManager.Domain.Managers;
using IdleSlayerModManager.Domain.Models;

// With no arguments it prints the usage and returns exit code 1 before any folder, setting or UI
// is touched.
if (args.Length == 0)
{
    Console.WriteLine("Usage: ModManagerExample <game folder> [mod .dll or .zip files...]");
    return 1;
}

// Both paths are made absolute now, while the working directory is still the caller's, because it
// is changed to the manager's folder just below and relative paths would then resolve there.
var gamePath = Path.GetFullPath(args[0]);
var modFiles = args.Skip(1).Select(Path.GetFullPath).ToArray();

// The manager works in <LocalApplicationData>/IdleSlayerModManager, so every AppConstants path lies under it.
var workDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IdleSlayerModManager");
Directory.CreateDirectory(workDirectory);
Directory.SetCurrentDirectory(workDirectory);

// A non-empty ISMM_UPDATE_URL replaces AppConstants.UpdateDataUrl, so the update check can be
// pointed at another feed.
var updateUrl = Environment.GetEnvironmentVariable("ISMM_UPDATE_URL");
if (!string.IsNullOrEmpty(updateUrl))
    AppConstants.UpdateDataUrl = updateUrl;

// A headless Avalonia platform with Skia is set up but no app is started, so the banner images and
// the Dispatcher work without a window.
AppBuilder.Configure<Application>()
    .UseSkia()
    .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
    .SetupWithoutStarting();

// RunAsync is queued on the UI thread and MainLoop pumps it until done is cancelled; the finally
// block cancels on success and on failure, so the loop always ends, and any exception is printed
// and turns into exit code 1.
using var done = new CancellationTokenSource();
var exitCode = 0;
Dispatcher.UIThread.Post(async () =>
{
    try
    {
        await RunAsync();
    }
    catch (Exception ex)
    {
        Console.WriteLine(ex);
        exitCode = 1;
    }
    finally
    {
        done.Cancel();
    }
});
Dispatcher.UIThread.MainLoop(done.Token);
return exitCode;

async Task RunAsync()
{
    var assembly = Assembly.GetExecutingAssembly();
    // Init runs first with this assembly, since the later steps use the mod loader it extracts.
    FileManager.Init(assembly);

    var configManager = new ConfigManager(AppConstants.ConfigPath, assembly);
    configManager.Current.GamePath = gamePath;
    // The game path is saved before the managers are built from configManager, so they read it
    // from Current.
    configManager.UpdateAndSaveAppConfig(configManager.Current);

    // Old installations, dropped files and older manager files are all moved into the mods folder
    // before the list is built, so PopulateModList sees them.
    FileManager.TransferOldMelonLoaderInstallation(gamePath);
    FileManager.ProcessDroppedFiles(modFiles);
    FileManager.ProcessOldModManagerFiles();

    var mods = new ObservableCollection<ModInfo>();
    var modManager = new ModManager(configManager);
    await modManager.PopulateModList(mods);
    foreach (var mod in mods)
    {
        var banner = ModImageGenerator.GetModImage(mod.ModPath, mod.Manifest.Name);
        Console.WriteLine($"{mod.Manifest.Name} {mod.Manifest.Version} by {mod.Manifest.Author}, enabled: {mod.IsEnabled}, banner: {banner.Size}");
    }

    // The disabled folders are saved before launching, from the IsEnabled flags just listed.
    modManager.UpdateDeployedModList(mods);
    var launched = await new GameManager(configManager).PrepareAndLaunchGameAsync(mods);
    Console.WriteLine($"Game prepared and launched: {launched}");

    var (updateAvailable, downloadUrl) = await new NetworkManager(configManager).CheckForUpdatesAsync();
    Console.WriteLine($"Update available: {updateAvailable}, download: {downloadUrl}");
}
