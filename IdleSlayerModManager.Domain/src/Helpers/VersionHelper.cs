using System.Reflection;

namespace IdleSlayerModManager.Domain.Helpers;

public static class VersionHelper
{
  /// <summary>
  /// The assembly's version as Major.Minor.Build, e.g. 1.2.0.0 gives "1.2.0".
  /// </summary>
  public static string GetFormattedVersion(Assembly assembly)
  {
    return assembly.GetName().Version!.ToString(3);
  }
}
