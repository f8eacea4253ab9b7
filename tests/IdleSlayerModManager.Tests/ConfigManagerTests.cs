/*
 * Tests ConfigManager's two jobs: the app's JSON settings, created on first use with the calling
 * assembly's version and then reloaded from disk, and a mod's TOML config, read into ConfigSetting
 * rows and written back in the same shape.
 */
using IdleSlayerModManager.Domain.Managers;

namespace IdleSlayerModManager.Tests;

public class ConfigManagerTests : DataFolderTest
{
    [Fact]
    public void AppConfig_IsCreatedWithCallerVersion_ThenLoadedAndSaved()
    {
        var path = Path.Combine(Root, "config.json");
        var assembly = typeof(ConfigManagerTests).Assembly;

        var created = new ConfigManager(path, assembly);
        // The file does not exist yet, so it is created with the test assembly's version, 1.0.0,
        // as last_version.
        Assert.Contains("\"last_version\": \"1.0.0\"", File.ReadAllText(path));

        created.Current.GamePath = "/games/Idle Slayer";
        created.UpdateAndSaveAppConfig(created.Current);
        Assert.Equal("/games/Idle Slayer", new ConfigManager(path, assembly).Current.GamePath);

        // A last_version already in the file is kept as loaded rather than replaced by the
        // assembly's version.
        File.WriteAllText(path, """{ "last_version": "0.9.0" }""");
        Assert.Equal("0.9.0", new ConfigManager(path, assembly).Current.LastVersion);
    }

    [Fact]
    public void ModConfigFile_IsReadAsSettings_AndChangesAreWrittenBack()
    {
        var path = CreateFile("Mod.cfg", """
            [General]
            # Turns the mod on.
            # Needs a restart.
            Enabled = true
            Count = 3

            [Display]
            Scale = 0.5
            "Window Title" = "Idle Slayer"
            """);

        var settings = ConfigManager.LoadConfigFile(path);

        // The boolean reads back as "True", which bool.Parse accepts when writing; both comment
        // lines become description entries in order, and the quoted key and string value lose
        // their quotes.
        Assert.Equal(
            [
                ("General", "Enabled", "True", typeof(bool), "Turns the mod on.|Needs a restart."),
                ("General", "Count", "3", typeof(long), ""),
                ("Display", "Scale", "0.5", typeof(double), ""),
                ("Display", "Window Title", "Idle Slayer", typeof(string), "")
            ],
            settings.Select(Describe));

        // Changing Count to "7" checks the round trip: every category, name, type and description
        // must survive the rewrite.
        settings[1].Value = "7";
        ConfigManager.SaveConfigFile(path, settings);

        Assert.Equal(settings.Select(Describe), ConfigManager.LoadConfigFile(path).Select(Describe));
        Assert.Equal("7", ConfigManager.LoadConfigFile(path)[1].Value);
    }

    private static (string, string, string, Type, string) Describe(Domain.Models.ConfigSetting setting) =>
        (setting.Category, setting.Name, setting.Value, setting.ValueType, string.Join("|", setting.Description));
}
