/*
 * Checks that InputMapper turns Avalonia keys into Unity KeyCode values: both names of the
 * backquote key, the digit row, the keypad, function keys and letters map across, while the arrow
 * keys and F20 give KeyCode.None.
 */
using Avalonia.Input;
using IdleSlayerModManager.Domain.Enums;
using IdleSlayerModManager.Domain.Helpers;

namespace IdleSlayerModManager.Tests;

public class InputMapperTests
{
    [Fact]
    public void GetUnityKeyCode_GivesTheUnityKeyName()
    {
        Assert.Equal(KeyCode.BackQuote, InputMapper.GetUnityKeyCode(Key.OemTilde));
        Assert.Equal(KeyCode.BackQuote, InputMapper.GetUnityKeyCode(Key.Oem3));
        Assert.Equal(KeyCode.Alpha5, InputMapper.GetUnityKeyCode(Key.D5));
        Assert.Equal(KeyCode.Keypad7, InputMapper.GetUnityKeyCode(Key.NumPad7));
        Assert.Equal(KeyCode.F5, InputMapper.GetUnityKeyCode(Key.F5));
        Assert.Equal(KeyCode.Q, InputMapper.GetUnityKeyCode(Key.Q));
        Assert.Equal(KeyCode.None, InputMapper.GetUnityKeyCode(Key.Up));
        Assert.Equal(KeyCode.None, InputMapper.GetUnityKeyCode(Key.F20));
    }
}
