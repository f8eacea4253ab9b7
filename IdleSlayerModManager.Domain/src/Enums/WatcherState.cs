namespace IdleSlayerModManager.Domain.Enums;

/// <summary>
/// The game's state as raised by GameListener and GameWatcherServer.
/// </summary>
public enum WatcherState
{
    Idle,
    Running,
    Stopped
}
