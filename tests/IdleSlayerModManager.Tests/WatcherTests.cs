/*
 * Tests the two ways of following the game: GameListener, which looks for a running process named
 * Idle Slayer, and the obsolete GameWatcherServer, which takes the state from a named pipe called
 * ISMMWatcher. Both raise OnStateChanged from other threads, so states are gathered in a
 * ConcurrentQueue and awaited by polling.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;
using IdleSlayerModManager.Domain.Enums;
using IdleSlayerModManager.Domain.IO;

namespace IdleSlayerModManager.Tests;

public class WatcherTests : DataFolderTest
{
    [Fact]
    public void GameListener_RaisesRunning_ThenStoppedAndIdleWhenTheGameEnds()
    {
        var states = new ConcurrentQueue<WatcherState>();
        var listener = new GameListener();
        listener.OnStateChanged += (_, state) => states.Enqueue(state);
        // Any process named "Idle Slayer" counts as the game: a copy of sleep under that name.
        var game = Path.Combine(Root, "Idle Slayer");
        // sleep with the argument 3 runs for three seconds, so the listener sees the game start
        // and then end.
        File.Copy("/bin/sleep", game);
        using var process = Process.Start(game, "3");

        _ = listener.StartListening();
        // Idle is the last state raised after the game ends; the wait allows up to 15 seconds.
        Assert.True(SpinWait.SpinUntil(() => states.Contains(WatcherState.Idle), 15000));
        listener.Stop();

        // The order must be exactly Running, Stopped, Idle, with no repeats.
        Assert.Equal([WatcherState.Running, WatcherState.Stopped, WatcherState.Idle], states);
    }

#pragma warning disable CS0618 // GameWatcherServer is obsolete, and still offered.
    [Fact]
    public async Task GameWatcherServer_RaisesRunningOnConnect_AndStoppedOnGameExit()
    {
        var states = new ConcurrentQueue<WatcherState>();
        var server = new GameWatcherServer();
        server.OnStateChanged += (_, state) => states.Enqueue(state);
        _ = server.StartListening();

        // The server first checks the name with a short-lived pipe of its own: connect until it
        // reports Running.
        var client = new NamedPipeClientStream(".", "ISMMWatcher", PipeDirection.InOut);
        // Each pass disposes the previous client, connects again and waits up to a second for
        // Running.
        while (!states.Contains(WatcherState.Running))
        {
            await client.DisposeAsync();
            client = new NamedPipeClientStream(".", "ISMMWatcher", PipeDirection.InOut);
            await client.ConnectAsync(10000);
            SpinWait.SpinUntil(() => states.Contains(WatcherState.Running), 1000);
        }

        var writer = new StreamWriter(client) { AutoFlush = true };
        // The "game_exit" line on the pipe is what makes the server raise Stopped.
        await writer.WriteLineAsync("game_exit");
        Assert.True(SpinWait.SpinUntil(() => states.Contains(WatcherState.Stopped), 5000));
        server.Stop();
        await writer.DisposeAsync();

        // Only the first two states are compared, since more may follow once Stop is called.
        Assert.Equal([WatcherState.Running, WatcherState.Stopped], states.Take(2));
    }
}
