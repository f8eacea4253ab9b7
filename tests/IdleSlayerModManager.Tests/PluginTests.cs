/*
 * Tests the info plugin's startup log, which reads the manager's settings file under
 * XDG_DATA_HOME, and the plugin's coloured log extensions, capturing console output for both.
 */
using IdleSlayerModManager.Domain.Managers;
using IdleSlayerModManager.InfoPlugin;
using MelonLoader;

namespace IdleSlayerModManager.Tests;

public class PluginTests : DataFolderTest
{
    [Fact]
    public void OnPreInitialization_LogsTheManagerVersion_FromTheManagerSettings()
    {
        var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        // XDG_DATA_HOME is pointed at Root so the settings path lies in the temporary folder; the
        // old value is restored in finally.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        try
        {
            // With no settings file the plugin logs nothing.
            Assert.Empty(CaptureConsole(() => new Plugin().OnPreInitialization()));

            var settings = Path.Combine(Root, "IdleSlayerModManager", "ImSMM", "config.json");
            Directory.CreateDirectory(Path.GetDirectoryName(settings)!);
            new ConfigManager(settings, typeof(PluginTests).Assembly);
            Assert.Contains("[ISMM.InfoPlugin] Idle Slayer Mod Manager Version: 1.0.0", CaptureConsole(() => new Plugin().OnPreInitialization()));

            File.WriteAllText(settings, "not json");
            // An unreadable settings file is logged as an exception whose text contains
            // JsonException.
            Assert.Contains("JsonException", CaptureConsole(() => new Plugin().OnPreInitialization()));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }
    }

    [Fact]
    public void LogExtensions_PrintInTheirColours()
    {
        var output = CaptureConsole(() =>
        {
            Melon<Plugin>.Logger.LogError("failed");
            Melon<Plugin>.Logger.LogInfo("done");
        });

        // LogError prints in IndianRed (205, 92, 92) and LogInfo in LightSkyBlue (135, 206, 250),
        // each line tagged with the melon name.
        Assert.Equal(
            ["\u001b[38;2;205;92;92m[ISMM.InfoPlugin] failed\u001b[0m", "\u001b[38;2;135;206;250m[ISMM.InfoPlugin] done\u001b[0m"],
            output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }

    private static string CaptureConsole(Action action)
    {
        var output = new StringWriter();
        // The previous writer is restored even if the action throws.
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return output.ToString();
    }
}
