/*
 * Checks AppUpdateService against a release feed served from a local HttpListener, with the feed
 * URL stored in a SettingsStore under update.feedUrl. An interactive check must report an update
 * and pick the asset built for the running process architecture. It takes that asset from the
 * newest release allowed by IncludePrereleases.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Shell;

public class UpdateCheckTests
{
    // About's "Check now" reads the release feed and offers the newest installer built for this machine;
    // pre-releases count only when the user includes them.
    [Fact]
    public async Task TheCheckOffersTheNewestInstallerForThisMachine()
    {
        // The asset suffix follows the running process, so the same expectations hold on Arm64 and
        // x64 machines.
        var arch = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture
            == System.Runtime.InteropServices.Architecture.Arm64 ? "arm64" : "x64";
        // v9 is a pre-release and v8 a release with notes, so the chosen asset flips with
        // IncludePrereleases; v8's "other" asset is passed over though its version number is
        // higher.
        var feed = $$"""
            [{"tag_name":"v9","prerelease":true,"assets":[{"name":"FenleNo2-9.0.0-900-windows-{{arch}}.exe","browser_download_url":"http://127.0.0.1/9.exe"}]},
             {"tag_name":"v8","prerelease":false,"body":"notes","assets":[
               {"name":"FenleNo2-8.0.0-800-windows-{{arch}}.exe","browser_download_url":"http://127.0.0.1/8.exe"},
               {"name":"FenleNo2-8.5.0-850-windows-other.exe","browser_download_url":"http://127.0.0.1/x.exe"}]}]
            """;
        using var listener = Serve(feed, out var url);
        var store = new SettingsStore();
        store.Set("update.feedUrl", url);
        var updates = new AppUpdateService(store) { IncludePrereleases = false };

        Assert.Equal(AppUpdateCheckResult.UpdateAvailable, await updates.CheckInteractiveAsync());
        Assert.Equal("FenleNo2-8.0.0-800-windows-" + arch + ".exe", updates.AvailableUpdate!.AssetName);
        Assert.Equal("notes", updates.AvailableUpdate.Notes);

        updates.IncludePrereleases = true;
        await updates.CheckInteractiveAsync();
        // Build 900 identifies v9's asset rather than v8's 800.
        Assert.Equal(900, updates.AvailableUpdate!.Version.Build);
        updates.IncludePrereleases = false;
    }

    /// <summary>Answers every request on a free loopback port with the feed.</summary>
    private static HttpListener Serve(string feed, out string url)
    {
        // Binding to port 0 lets the system pick a free loopback port, which is read and the probe
        // disposed so the HttpListener prefix can use it.
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/releases/";
        }
        var listener = new HttpListener { Prefixes = { url } };
        listener.Start();
        // The background loop answers each request, whatever its path, with the same UTF-8 feed
        // bytes and closes the response so the client sees the body end.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var body = Encoding.UTF8.GetBytes(feed);
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        return listener;
    }
}
