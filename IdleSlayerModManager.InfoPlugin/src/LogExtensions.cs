/*
 * Extension methods give a MelonLoader logger instance two colour-coded message calls, both routed
 * through MsgPastel: indian red for errors and light sky blue for info.
 */
using MelonLoader;
using MelonLoader.Logging;

namespace IdleSlayerModManager.InfoPlugin
{
    public static class LogExtensions
    {
        public static void LogError(this MelonLogger.Instance instance, string message)
        {
            instance.MsgPastel(ColorARGB.IndianRed, message);
        }

        public static void LogInfo(this MelonLogger.Instance instance, string message)
        {
            instance.MsgPastel(ColorARGB.LightSkyBlue, message);
        }
    }
}
