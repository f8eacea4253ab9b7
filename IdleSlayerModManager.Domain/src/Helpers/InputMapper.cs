/*
 * Translates an Avalonia Key into the project's KeyCode enum by trying, in order, an explicit name
 * table, the digit-row pattern, the numpad pattern and finally a same-name enum parse, and returns
 * KeyCode.None when nothing matches. Every step works on the key's ToString() name, not its
 * numeric value.
 */
using Avalonia.Input;
using IdleSlayerModManager.Domain.Enums;
using System.Text.RegularExpressions;

namespace IdleSlayerModManager.Domain.Helpers;

public static class InputMapper
{
  /// <summary>
  /// Several names map to one KeyCode, so Oem1 and OemSemicolon both give Semicolon and either
  /// spelling from ToString() resolves the same way.
  /// </summary>
  private static readonly Dictionary<string, KeyCode> _specialCases = new()
  {
      { "Oem1", KeyCode.Semicolon },
      { "Oem2", KeyCode.Slash },
      { "Oem3", KeyCode.BackQuote },
      { "Oem4", KeyCode.LeftBracket },
      { "Oem5", KeyCode.Backslash },
      { "Oem6", KeyCode.RightBracket },
      { "Oem7", KeyCode.Quote },
      { "Oem8", KeyCode.BackQuote },
      { "Oem102", KeyCode.Backslash },
      { "OemPipe", KeyCode.Backslash },
      { "OemComma", KeyCode.Comma },
      { "OemPeriod", KeyCode.Period },
      { "OemMinus", KeyCode.Minus },
      { "OemPlus", KeyCode.Equals },
      { "Back", KeyCode.Backspace },
      { "Return", KeyCode.Return },
      { "Escape", KeyCode.Escape },
      { "Space", KeyCode.Space },
      { "LeftCtrl", KeyCode.LeftControl },
      { "RightCtrl", KeyCode.RightControl },
      { "LeftShift", KeyCode.LeftShift },
      { "RightShift", KeyCode.RightShift },
      { "LeftAlt", KeyCode.LeftAlt },
      { "RightAlt", KeyCode.RightAlt },
      { "OemBackslash", KeyCode.Backslash },
      { "OemOpenBrackets", KeyCode.LeftBracket },
      { "OemCloseBrackets", KeyCode.RightBracket },
      { "OemQuotes", KeyCode.Quote },
      { "OemSemicolon", KeyCode.Semicolon },
      { "OemQuestion", KeyCode.Slash },
      { "OemTilde", KeyCode.BackQuote },
      { "Apps", KeyCode.Menu },
      { "PrintScreen", KeyCode.Print },
      { "Scroll", KeyCode.ScrollLock },
      { "Insert", KeyCode.Insert },
      { "Delete", KeyCode.Delete },
  };

  /// <summary>
  /// Exactly one digit must follow the prefix, so "D5" captures "5" while names like "Down" do not
  /// match.
  /// </summary>
  private static readonly Regex DigitRegex = new(@"^D(\d)$", RegexOptions.Compiled);
  private static readonly Regex NumpadRegex = new(@"^NumPad(\d)$", RegexOptions.Compiled);

  public static KeyCode GetUnityKeyCode(Key avaloniaKey)
  {
    var keyName = avaloniaKey.ToString();

    if (_specialCases.TryGetValue(keyName, out var specialCase))
      return specialCase;

    // Digit-row keys are named D0 to D9, so D5 is rebuilt as "Alpha5" before parsing.
    var digitMatch = DigitRegex.Match(keyName);
    if (digitMatch.Success && Enum.TryParse($"Alpha{digitMatch.Groups[1].Value}", out KeyCode numberKey))
      return numberKey;

    // NumPad7 likewise becomes "Keypad7".
    var numpadMatch = NumpadRegex.Match(keyName);
    if (numpadMatch.Success && Enum.TryParse($"Keypad{numpadMatch.Groups[1].Value}", out KeyCode numpadResult))
      return numpadResult;

    // Remaining keys such as A or F1 convert only if KeyCode has a member with exactly that name,
    // since this parse is case-sensitive.
    return Enum.TryParse(keyName, out KeyCode result) ? result : KeyCode.None;
  }
}
