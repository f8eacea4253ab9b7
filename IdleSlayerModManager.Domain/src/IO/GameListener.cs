/*
 * Polls every two seconds for a process named "Idle Slayer" and raises OnStateChanged only on
 * transitions: Running when it appears, and Stopped followed a second later by Idle when it
 * disappears. Stop ends the loop after the current delay.
 */
using System.Diagnostics;
using IdleSlayerModManager.Domain.Enums;

namespace IdleSlayerModManager.Domain.IO;

public class GameListener
{
  private bool _shouldListen = true;

  public event EventHandler<WatcherState>? OnStateChanged;

  public async Task StartListening()
  {
    var wasRunning = false;
    while (_shouldListen)
    {
      if (Process.GetProcessesByName("Idle Slayer").Length > 0)
      {
        if (!wasRunning)
        {
          OnStateChanged?.Invoke(this, WatcherState.Running);
          wasRunning = true;
        }
      }
      else if (wasRunning)
      {
        OnStateChanged?.Invoke(this, WatcherState.Stopped);
        wasRunning = false;
        await Task.Delay(1000);
        OnStateChanged?.Invoke(this, WatcherState.Idle);
      }
      await Task.Delay(2000);
    }
  }

  public void Stop()
  {
    _shouldListen = false;
  }
}
