/*
 * Sets up the test assembly: a headless Avalonia application for [AvaloniaFact] tests, and a base
 * class that gives each test a fresh temporary folder as AppConstants' data root and deletes it
 * afterwards.
 */
using Avalonia;
using Avalonia.Headless;
using IdleSlayerModManager.Domain.Constants;
using IdleSlayerModManager.Domain.Managers;
using IdleSlayerModManager.Tests;

[assembly: AvaloniaTestApplication(typeof(TestSetup))]
// FileManager and AppConstants are static: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IdleSlayerModManager.Tests;

public static class TestSetup
{
    /// <summary>
    /// Drawing is done by Skia rather than the headless renderer, so bitmaps are really rendered
    /// and can be saved.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Application>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

/// <summary>
/// Points every AppConstants path at a temporary folder of the test's own.
/// </summary>
public abstract class DataFolderTest : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("ismm-").FullName;

    protected DataFolderTest()
    {
        // The mod loader paths are set separately after ResetDataPaths, also under Root.
        AppConstants.ResetDataPaths(Root + "/");
        AppConstants.ModLoaderPath = Path.Combine(Root, "ModLoader");
        AppConstants.MelonLoaderPath = Path.Combine(AppConstants.ModLoaderPath, "MelonLoader");
    }

    protected string CreateFile(string relativePath, string content = "")
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        return path;
    }

    public void Dispose()
    {
        // The static watcher is disabled first, so no watcher from this test is left on the folder
        // being deleted.
        FileManager.DisableFileWatcher();
        Directory.Delete(Root, true);
    }
}
