/*
 * A mod's manifest and folder. GameManager deploys the first top-level dll in ModPath only while
 * IsEnabled is true, and IsEnabled raises PropertyChanged only on an actual change.
 */
using System.ComponentModel;

namespace IdleSlayerModManager.Domain.Models;

public class ModInfo : INotifyPropertyChanged
{
    private bool _isEnabled;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value) return;
            _isEnabled = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        }
    }

    public ModManifest Manifest { get; init; } = new ();
    public string ModPath { get; init; } = string.Empty;
}
