/*
 * Tracks the game over a named pipe: waits for a client, reports Running on connection, then reads
 * newline-terminated messages, reporting Stopped when the stream ends or a "game_exit" message
 * arrives. Each cycle builds a fresh server stream, tears it down in CleanupServer and waits two
 * seconds before listening again, until Stop clears both flags. ForceCleanupAllPipes runs at
 * startup and after pipe I/O errors to free the pipe name.
 */
using System.IO.Pipes;
using IdleSlayerModManager.Domain.Enums;

namespace IdleSlayerModManager.Domain.IO;

[Obsolete("Use GameListener instead")]
public class GameWatcherServer
{
  private NamedPipeServerStream? _pipeServer;
  private StreamReader? _reader;
  private bool _isRunning = true;
  private bool _shouldListen = true;
  private const string PipeName = "ISMMWatcher";
  private const int MaxPipeInstances = 1;
  private const int CleanupRetryDelay = 100;
  private const int MaxCleanupAttempts = 5;

  public event EventHandler<WatcherState>? OnStateChanged;

  public async Task StartListening()
  {
    await Task.Delay(1000);

    // Only one server instance is allowed, so the name is cleared before the first server is
    // created.
    await ForceCleanupAllPipes();

    while (_shouldListen)
    {
      try
      {
        try
        {
          CleanupServer();

          _pipeServer = new NamedPipeServerStream(
            PipeName,
            PipeDirection.InOut,
            MaxPipeInstances,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous
          );

          // If no client connects within 30 seconds the wait is cancelled, the
          // OperationCanceledException handler reports Stopped and the loop retries.
          using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
          await _pipeServer.WaitForConnectionAsync(cts.Token);

          _reader = new StreamReader(_pipeServer);
          OnStateChanged?.Invoke(this, WatcherState.Running);  // Emit Running state once connected

          while (_isRunning && _pipeServer.IsConnected)  // Continue listening until disconnected
          {
            var message = await _reader.ReadLineAsync();
            // A null line means the client closed its end.
            if (message == null)
            {
              OnStateChanged?.Invoke(this, WatcherState.Stopped);
              break;
            }
            HandleMessage(message);
          }
        }
        catch (OperationCanceledException)
        {
          Console.WriteLine("Connection attempt timed out");
          OnStateChanged?.Invoke(this, WatcherState.Stopped);
        }
        catch (IOException e)
        {
          Console.WriteLine($"Pipe error: {e.Message}");
          // I/O errors raise no state change; the name is cleared and the loop backs off before
          // retrying.
          await ForceCleanupAllPipes();
          await Task.Delay(2000);
        }
        catch (Exception e)
        {
          Console.WriteLine($"Error: {e.Message}");
          OnStateChanged?.Invoke(this, WatcherState.Stopped);
          await Task.Delay(1000);
        }
      }
      finally
      {
        CleanupServer();
      }

      if (_shouldListen)
        await Task.Delay(2000);
    }
  }

  /// <summary>
  /// Makes up to five attempts to clear the pipe name: connecting as a client lets any lingering
  /// server finish, and once a new server can be created, then disposed at once, the name is free
  /// and the loop stops.
  /// </summary>
  private static async Task ForceCleanupAllPipes()
  {
    var attempt = 0;
    while (attempt < MaxCleanupAttempts)
    {
      try
      {
        await using var existingPipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
        using var cts = new CancellationTokenSource(CleanupRetryDelay);
        await existingPipe.ConnectAsync(cts.Token);
        existingPipe.Close();
      }
      catch (TimeoutException)
      {
        break;
      }
      catch (Exception)
      {
        // ignored
      }

      await Task.Delay(CleanupRetryDelay);

      try
      {
        await using var server = new NamedPipeServerStream(
          PipeName,
          PipeDirection.InOut,
          MaxPipeInstances,
          PipeTransmissionMode.Byte,
          PipeOptions.Asynchronous
        );
        break;
      }
      catch
      {
        await Task.Delay(CleanupRetryDelay);
      }

      attempt++;
    }
  }

  /// <summary>
  /// Disposes the reader before the pipe and nulls each field so the next call skips them; errors
  /// are logged, not thrown.
  /// </summary>
  private void CleanupServer()
  {
    try
    {
      if (_reader != null)
      {
        _reader.Dispose();
        _reader = null;
      }

      if (_pipeServer == null)
        return;

      if (_pipeServer.IsConnected)
        try
        {
          _pipeServer.Disconnect();
        }
        catch (Exception e)
        {
          Console.WriteLine($"Pipe disconnect error: {e.Message}");
        }

      _pipeServer.Dispose();
      _pipeServer = null;
    }
    catch (Exception e)
    {
      Console.WriteLine($"Cleanup error: {e.Message}");
    }
  }

  /// <summary>
  /// Only "game_exit" changes state; "ping" and any other text are ignored.
  /// </summary>
  private void HandleMessage(string message)
  {
    switch (message)
    {
      case "ping":
        break;

      case "game_exit":
        OnStateChanged?.Invoke(this, WatcherState.Stopped);
        break;
    }
  }

  public void Stop()
  {
    _isRunning = false;
    _shouldListen = false;
    CleanupServer();
  }
}
