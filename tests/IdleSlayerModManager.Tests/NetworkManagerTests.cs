/*
 * Tests the update check against a small HTTP feed on the loopback address: the feed's JSON gives
 * the stable and beta latest versions and a download address, and the check compares the chosen
 * one with the config's last version. An unreachable or non-JSON feed reports no update and no
 * address.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using IdleSlayerModManager.Domain.Constants;
using IdleSlayerModManager.Domain.Managers;

namespace IdleSlayerModManager.Tests;

public class NetworkManagerTests : DataFolderTest
{
    [Fact]
    public async Task CheckForUpdatesAsync_ComparesTheFeedWithLastVersion()
    {
        using var feed = ServeFeed("""{ "latest_version": "1.1.0", "latest_version_beta": "1.0.0", "download_url": "http://127.0.0.1/ismm.zip" }""");
        var config = new ConfigManager(AppConstants.ConfigPath, typeof(NetworkManagerTests).Assembly);
        var network = new NetworkManager(config);

        // Last version is 1.0.0 from the test assembly, so stable 1.1.0 is newer and the feed's
        // address is returned.
        Assert.Equal((true, "http://127.0.0.1/ismm.zip"), await network.CheckForUpdatesAsync());

        config.Current.BetaChannel = true;
        // With BetaChannel set, the beta version 1.0.0 equals the last version, so there is no
        // update, yet the download address still comes back.
        Assert.Equal((false, "http://127.0.0.1/ismm.zip"), await network.CheckForUpdatesAsync());
    }

    [Fact]
    public async Task CheckForUpdatesAsync_WithNoFeedOrABadOne_ReportsNoUpdate()
    {
        var network = new NetworkManager(new ConfigManager(AppConstants.ConfigPath, typeof(NetworkManagerTests).Assembly));

        // A port that FreePort has just released has nothing listening on it, so the request
        // fails.
        AppConstants.UpdateDataUrl = $"http://127.0.0.1:{FreePort()}/ismm-data.json";
        Assert.Equal((false, null), await network.CheckForUpdatesAsync());

        using var feed = ServeFeed("<html>not json</html>");
        Assert.Equal((false, null), await network.CheckForUpdatesAsync());
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free port, which is released again when the probe stops.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Serves the body on 127.0.0.1 and points the update address at it.
    /// </summary>
    private static HttpListener ServeFeed(string body)
    {
        var port = FreePort();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // A background loop answers every request with the same body until the listener stops; the
        // caller disposes it at the end of the test.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
        AppConstants.UpdateDataUrl = $"http://127.0.0.1:{port}/ismm-data.json";
        return listener;
    }
}
