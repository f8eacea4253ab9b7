/*
 * Tests ModManager's listing of mod folders and its saving of the disabled list, and GameManager's
 * deployment of enabled mods into the game folder, all under the temporary data folder, with the
 * mods folder created up front. PrepareAndLaunchGameAsync is called with launchGame false, so only
 * the file work runs.
 */
using System.Collections.ObjectModel;
using Avalonia.Headless.XUnit;
using IdleSlayerModManager.Domain.Constants;
using IdleSlayerModManager.Domain.Managers;
using IdleSlayerModManager.Domain.Models;
using IdleSlayerModManager.InfoPlugin;

namespace IdleSlayerModManager.Tests;

public class ModManagerTests : DataFolderTest
{
    public ModManagerTests()
    {
        Directory.CreateDirectory(AppConstants.ModsPath);
    }

    /// <summary>
    /// Each call loads the config anew from ConfigPath, so a second instance reads what the first
    /// one saved.
    /// </summary>
    private ConfigManager NewConfig() => new(AppConstants.ConfigPath, typeof(ModManagerTests).Assembly);

    [AvaloniaFact]
    public async Task PopulateModList_ListsModsByManifestOrMelonInfo_AndMarksDisabledOnes()
    {
        CreateFile("ImSMM/Mods/Listed/Listed.dll");
        CreateFile("ImSMM/Mods/Listed/manifest.json", """{ "name": "Listed Mod", "version": "2.0.0", "author": "Someone" }""");
        // A folder without a dll is expected to produce no entry.
        CreateFile("ImSMM/Mods/Empty/readme.txt");
        var infoFolder = Path.Combine(AppConstants.ModsPath, "Info");
        Directory.CreateDirectory(infoFolder);
        // The info plugin's dll has no manifest, so its name, version and author are expected from
        // its MelonInfo attribute, and a manifest.json is then written next to it.
        File.Copy(typeof(Plugin).Assembly.Location, Path.Combine(infoFolder, "IdleSlayerModManager.InfoPlugin.dll"));
        var config = NewConfig();
        // Mods are disabled by folder name, here "Listed", not by the manifest name "Listed Mod".
        config.Current.DisabledMods.Add("Listed");

        var mods = new ObservableCollection<ModInfo>();
        await new ModManager(config).PopulateModList(mods);

        Assert.Equal(
            [("Info", "ISMM.InfoPlugin", "1.0.0", "Example Author", true), ("Listed", "Listed Mod", "2.0.0", "Someone", false)],
            mods.Select(m => (Path.GetFileName(m.ModPath), m.Manifest.Name, m.Manifest.Version, m.Manifest.Author, m.IsEnabled)).Order());
        Assert.True(File.Exists(Path.Combine(infoFolder, "manifest.json")));
    }

    [Fact]
    public void UpdateDeployedModList_SavesTheDisabledFolders_AntiSplashScreenAlwaysAmongThem()
    {
        var config = NewConfig();
        // "On" was disabled but is now enabled, so it must drop out: the list is rebuilt from
        // IsEnabled and holds folder names. Splash is enabled yet saved as disabled because of its
        // Anti Splash Screen manifest name.
        config.Current.DisabledMods.Add("On");
        ObservableCollection<ModInfo> mods =
        [
            new() { ModPath = "/mods/On", Manifest = new ModManifest { Name = "On" }, IsEnabled = true },
            new() { ModPath = "/mods/Off", Manifest = new ModManifest { Name = "Off" } },
            new() { ModPath = "/mods/Splash", Manifest = new ModManifest { Name = "Anti Splash Screen" }, IsEnabled = true }
        ];

        new ModManager(config).UpdateDeployedModList(mods);

        Assert.Equal(["Off", "Splash"], NewConfig().Current.DisabledMods);
    }

    [Fact]
    public async Task PrepareAndLaunchGameAsync_DeploysTheEntryDllAndOnlyEnabledMods()
    {
        FileManager.Init(typeof(ModManagerTests).Assembly);
        var game = Path.Combine(Root, "game");
        Directory.CreateDirectory(game);
        // A leftover dll in the deployed mods folder is expected to be removed, leaving only the
        // enabled mod's On.dll.
        var stale = CreateFile("ModLoader/Mods/Stale.dll");
        var config = NewConfig();
        config.Current.GamePath = game;
        ObservableCollection<ModInfo> mods =
        [
            new() { ModPath = Path.GetDirectoryName(CreateFile("ImSMM/Mods/On/On.dll"))!, IsEnabled = true },
            new() { ModPath = Path.GetDirectoryName(CreateFile("ImSMM/Mods/Off/Off.dll"))! }
        ];

        Assert.True(await new GameManager(config).PrepareAndLaunchGameAsync(mods, launchGame: false));

        // The mod loader's entry dll, version.dll, is copied into the game folder.
        Assert.True(File.Exists(Path.Combine(game, "version.dll")));
        Assert.Equal(["On.dll"], Directory.GetFiles(Path.GetDirectoryName(stale)!).Select(Path.GetFileName));

        // A mod that fails to copy fails the deployment.
        using (File.Open(Path.Combine(mods[0].ModPath, "On.dll"), FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.False(await new GameManager(config).PrepareAndLaunchGameAsync(mods, launchGame: false));
    }

    [Fact]
    public async Task PrepareAndLaunchGameAsync_WithoutTheEntryDll_CopiesNothing()
    {
        var game = Path.Combine(Root, "game");
        Directory.CreateDirectory(game);
        var config = NewConfig();
        config.Current.GamePath = game;

        // Without Init no mod loader is extracted, so there is no entry dll: the call returns
        // false and the game folder stays empty.
        Assert.False(await new GameManager(config).PrepareAndLaunchGameAsync([], launchGame: false));
        Assert.Empty(Directory.GetFileSystemEntries(game));
    }
}
