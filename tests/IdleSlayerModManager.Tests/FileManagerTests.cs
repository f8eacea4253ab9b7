/*
 * Tests FileManager's static file handling against a temporary data folder: extracting the
 * embedded mod loader and watching the mods folder, importing dropped .dll and .zip files, and
 * moving mods and configs out of an old MelonLoader layout in the game folder or out of an older
 * manager layout. Several cases lock a file with FileShare.None so that its copy fails, and then
 * check that the source is kept.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using IdleSlayerModManager.Domain.Constants;
using IdleSlayerModManager.Domain.Managers;

namespace IdleSlayerModManager.Tests;

public class FileManagerTests : DataFolderTest
{
    /// <summary>
    /// The embedded zip that Init extracts; its content is expected to start with "PK", the zip
    /// signature.
    /// </summary>
    private const string ModLoaderResource = "IdleSlayerModManager.App.Assets.ModLoader.zip";

    [Fact]
    public void Init_ExtractsTheModLoader_AndWatchesTheModsFolder()
    {
        var changes = new ConcurrentQueue<string>();
        EventHandler<string> onChange = (_, path) => changes.Enqueue(path);
        // The event is static, so the handler is removed in finally to keep it from outliving this
        // test.
        FileManager.ModsFolderChanged += onChange;
        try
        {
            FileManager.Init(typeof(FileManagerTests).Assembly);

            Assert.True(File.Exists(Path.Combine(AppConstants.ModLoaderPath, "version.dll")));
            Assert.True(File.Exists(Path.Combine(AppConstants.MelonLoaderPath, "net6", "MelonLoader.dll")));
            Assert.StartsWith("PK", FileManager.GetEmbeddedResourceContent(ModLoaderResource));
            // A missing resource gives a message string instead of throwing.
            Assert.Equal("Resource not found: Missing.txt", FileManager.GetEmbeddedResourceContent("Missing.txt"));

            var added = Path.Combine(AppConstants.ModsPath, "Added.dll");
            File.WriteAllText(added, "");
            // Watcher events come on another thread, hence the ConcurrentQueue and polling for up
            // to five seconds.
            Assert.True(SpinWait.SpinUntil(() => changes.Contains(added), 5000));

            // After DisableFileWatcher, a new file is given half a second and must raise no event.
            FileManager.DisableFileWatcher();
            var ignored = Path.Combine(AppConstants.ModsPath, "Ignored.dll");
            File.WriteAllText(ignored, "");
            Thread.Sleep(500);
            Assert.DoesNotContain(ignored, changes);
        }
        finally
        {
            FileManager.ModsFolderChanged -= onChange;
        }
    }

    [Fact]
    public void Init_ExtractsOnlyOnce_AndClearsCpp2ILOutput()
    {
        var assembly = typeof(FileManagerTests).Assembly;
        FileManager.Init(assembly);
        var entryDll = Path.Combine(AppConstants.ModLoaderPath, "version.dll");
        // The entry dll is deleted after the first extraction: the next Init still removes the
        // cpp2il_out folder, and the one after that must not bring version.dll back.
        File.Delete(entryDll);
        var cpp2ILOut = Path.Combine(AppConstants.MelonLoaderPath, "Dependencies", "Il2CppAssemblyGenerator", "Cpp2IL", "cpp2il_out");
        Directory.CreateDirectory(cpp2ILOut);

        FileManager.Init(assembly);
        Assert.False(Directory.Exists(cpp2ILOut));
        FileManager.Init(assembly);
        Assert.False(File.Exists(entryDll));
    }

    [Fact]
    public void ProcessDroppedFiles_ImportsDllAndZipMods_AndSkipsOtherFiles()
    {
        var dll = CreateFile("drop/Foo.dll");
        // The old manifest in the Foo folder is expected to be deleted when Foo.dll is imported
        // into that folder.
        var oldManifest = CreateFile("ImSMM/Mods/Foo/manifest.json", "{}");
        var text = CreateFile("drop/notes.txt");
        CreateFile("zip/lib/Bar.dll");
        CreateFile("zip/manifest.json", """{ "name": "Bar" }""");
        var zip = Path.Combine(Root, "drop", "Bar.zip");
        ZipFile.CreateFromDirectory(Path.Combine(Root, "zip"), zip);

        Assert.True(FileManager.IsValidModFile(zip));
        Assert.False(FileManager.IsValidModFile(text));
        // Foo.dll goes into a folder named after the file, the zip is extracted into Bar with its
        // inner layout kept, and notes.txt is skipped, so exactly two folders result.
        FileManager.ProcessDroppedFiles([dll, zip, text]);

        Assert.True(File.Exists(Path.Combine(AppConstants.ModsPath, "Foo", "Foo.dll")));
        Assert.False(File.Exists(oldManifest));
        Assert.True(File.Exists(Path.Combine(AppConstants.ModsPath, "Bar", "lib", "Bar.dll")));
        Assert.Equal("""{ "name": "Bar" }""", File.ReadAllText(Path.Combine(AppConstants.ModsPath, "Bar", "manifest.json")));
        Assert.Equal(["Bar", "Foo"], Directory.GetDirectories(AppConstants.ModsPath).Select(Path.GetFileName).Order());
    }

    [Fact]
    public void TransferOldMelonLoaderInstallation_ImportsModsAndConfigs_ThenRemovesTheOldLayout()
    {
        var game = Path.Combine(Root, "game");
        CreateFile("game/MelonLoader/MelonLoader.dll");
        CreateFile("game/Mods/Old.dll");
        // NoSyncGameLoad and AntiSplashScreen are not imported, so only Old gets a folder, and the
        // whole old layout is removed from the game folder.
        CreateFile("game/Mods/NoSyncGameLoad.dll");
        CreateFile("game/Mods/AntiSplashScreen.dll");
        CreateFile("game/UserData/Old.cfg");

        FileManager.TransferOldMelonLoaderInstallation(game);

        Assert.Equal(["Old"], Directory.GetDirectories(AppConstants.ModsPath).Select(Path.GetFileName));
        Assert.True(File.Exists(Path.Combine(AppConstants.ModsPath, "Old", "Old.dll")));
        Assert.True(File.Exists(Path.Combine(AppConstants.ModConfigPath, "Old.cfg")));
        Assert.Empty(Directory.GetFileSystemEntries(game));
    }

    [Fact]
    public void TransferOldMelonLoaderInstallation_WithoutUserData_KeepsTheOldLayout()
    {
        var game = Path.Combine(Root, "game");
        CreateFile("game/MelonLoader/MelonLoader.dll");
        CreateFile("game/Mods/Old.dll");

        // Without a UserData folder the mod is still imported, but the old MelonLoader and Mods
        // folders are left in place.
        FileManager.TransferOldMelonLoaderInstallation(game);

        Assert.True(File.Exists(Path.Combine(AppConstants.ModsPath, "Old", "Old.dll")));
        Assert.True(Directory.Exists(Path.Combine(game, "MelonLoader")));
        Assert.True(File.Exists(Path.Combine(game, "Mods", "Old.dll")));
    }

    [Fact]
    public void TransferOldMelonLoaderInstallation_WhenAModFailsToCopy_KeepsTheOldLayout()
    {
        var game = Path.Combine(Root, "game");
        CreateFile("game/MelonLoader/MelonLoader.dll");
        var old = CreateFile("game/Mods/Old.dll");
        CreateFile("game/UserData/Old.cfg");

        // While Old.dll is locked its copy fails, and the old file is kept.
        using (File.Open(old, FileMode.Open, FileAccess.Read, FileShare.None))
            FileManager.TransferOldMelonLoaderInstallation(game);

        Assert.True(File.Exists(old));
    }

    [Fact]
    public void ProcessOldModManagerFiles_MovesALooseDllIntoItsOwnFolder_AndKeepsOneThatFailsToCopy()
    {
        var loose = CreateFile("ImSMM/Mods/Loose.dll");
        var locked = CreateFile("ImSMM/Mods/Locked.dll");

        // The loose dll moves into a folder of its own name, and the locked one stays where it is.
        using (File.Open(locked, FileMode.Open, FileAccess.Read, FileShare.None))
            FileManager.ProcessOldModManagerFiles();

        Assert.False(File.Exists(loose));
        Assert.True(File.Exists(Path.Combine(AppConstants.ModsPath, "Loose", "Loose.dll")));
        Assert.True(File.Exists(locked));
    }
}
