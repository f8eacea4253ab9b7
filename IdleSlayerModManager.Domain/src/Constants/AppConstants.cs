/*
 * Holds paths and settings shared across the app. The data paths hang off BaseDirectory, resolved
 * under the current directory, and ResetDataPaths can rebuild them.
 */
namespace IdleSlayerModManager.Domain.Constants;

public static class AppConstants
{
    /// <summary>
    /// Static initializers run in textual order, so this must stay above the paths that are built
    /// from it.
    /// </summary>
    public static string BaseDirectory = "./ImSMM";
    public static string ModLoaderPath = Path.Combine(Directory.GetCurrentDirectory(), "ModLoader");
    public static string ModsPath = Path.Combine(Directory.GetCurrentDirectory(), BaseDirectory, "Mods");
    public static string MelonLoaderPath = Path.Combine(ModLoaderPath, "MelonLoader");
    public static string ModConfigPath = Path.Combine(Directory.GetCurrentDirectory(), BaseDirectory, "Config");
    public static string PipeName = "idlemodmanager";
    public static string UpdateDataUrl = "https://news.example/ISMM-News/main/ismm-data.json";
    public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), BaseDirectory, "config.json");

    public static void ResetDataPaths(string? basePath)
    {
        // A null basePath concatenates as empty, which gives the default "./ImSMM". ModLoaderPath
        // and MelonLoaderPath are not rebuilt here.
        BaseDirectory = basePath + "./ImSMM";
        ModsPath = Path.Combine(Directory.GetCurrentDirectory(), BaseDirectory, "Mods");
        ModConfigPath = Path.Combine(Directory.GetCurrentDirectory(), BaseDirectory, "Config");
        ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), BaseDirectory, "config.json");
    }
}
