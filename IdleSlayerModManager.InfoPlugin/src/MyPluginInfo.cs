/*
 * Constants that name, version and credit the plugin; Plugin.cs passes three of them to the
 * assembly-level MelonInfo attribute.
 */
namespace IdleSlayerModManager.InfoPlugin
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "ISMM.InfoPlugin";
        public const string PLUGIN_NAME = "ISMM.InfoPlugin";
        public const string PLUGIN_VERSION = "1.0.0";
        public const string PLUGIN_AUTHOR = "Example Author";
    }
}
