using IdleSlayerModManager.Domain.Managers;
using IdleSlayerModManager.InfoPlugin;
using MelonLoader;

namespace IdleSlayerModManager.Tests;

public class PluginTests : DataFolderTest
{
    [Fact]
    public void OnPreInitialization_LogsTheManagerVersion_FromTheManagerSettings()
    {
        var output = new StringWriter();
        var console = Console.Out;
        var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        Console.SetOut(output);
        try
        {
            new Plugin().OnPreInitialization();
            Assert.Empty(output.ToString());

            var settings = Path.Combine(Root, "IdleSlayerModManager", "ImSMM", "config.json");
            Directory.CreateDirectory(Path.GetDirectoryName(settings)!);
            new ConfigManager(settings, typeof(PluginTests).Assembly);
            new Plugin().OnPreInitialization();
            Assert.Contains("[ISMM.InfoPlugin] Idle Slayer Mod Manager Version: 1.0.0", output.ToString());

            File.WriteAllText(settings, "not json");
            new Plugin().OnPreInitialization();
            Assert.Contains("JsonException", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }
    }

    [Fact]
    public void LogExtensions_PrintInTheirColours()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Melon<Plugin>.Logger.LogError("failed");
            Melon<Plugin>.Logger.LogInfo("done");
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Equal(
            ["\u001b[38;2;205;92;92m[ISMM.InfoPlugin] failed\u001b[0m", "\u001b[38;2;135;206;250m[ISMM.InfoPlugin] done\u001b[0m"],
            output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }
}
