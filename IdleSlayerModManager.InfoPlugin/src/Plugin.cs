/*
 * Reads the mod manager's last recorded version from a JSON config under the local application
 * data folder during MelonLoader pre-initialization, then logs it in pale blue. A missing file, a
 * missing field or a thrown exception only skips that log line.
 */
using MelonLoader;
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using IdleSlayerModManager.InfoPlugin;

[assembly: MelonInfo(typeof(Plugin), MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION, MyPluginInfo.PLUGIN_AUTHOR)]

namespace IdleSlayerModManager.InfoPlugin
{
    public class Plugin : MelonPlugin
    {
        private static readonly MelonLogger.Instance Logger = Melon<Plugin>.Logger;

        private class AppConfig
        {
            [JsonPropertyName("last_version")]
            public string LastVersion { get; set; }
        }

        public override void OnPreInitialization()
        {
            if (GetISMMVersion(out string version))
            {
                Logger.MsgPastel(MelonLoader.Logging.ColorARGB.AliceBlue, "Idle Slayer Mod Manager Version: "+version);
            }

        }

        private static bool GetISMMVersion(out string version)
        {
            // Set first because out parameters need a value on every path; the caller only reads
            // it on a true return.
            version = "0.0.0";

            try
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var configPath = Path.Combine(appData, "IdleSlayerModManager", "ImSMM", "config.json");

                if (!File.Exists(configPath))
                    return false;

                var json = File.ReadAllText(configPath);
                var config = JsonSerializer.Deserialize<AppConfig>(json);

                // Covers a literal JSON null, which deserializes to a null config, and a file that
                // lacks last_version.
                if(config?.LastVersion == null)
                    return false;

                version = config.LastVersion;

                return true;
            }
            catch (Exception ex)
            {
                // Unreadable files and malformed JSON land here and report false rather than
                // stopping plugin load.
                Logger.Error(ex);
                return false;
            }
        }

    }
}
