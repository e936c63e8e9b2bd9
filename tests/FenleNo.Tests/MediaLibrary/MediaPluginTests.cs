using FenleNo.Core.Media;
using FenleNo.Core.MediaClient;
using FenleNo.Stubs.MediaServer;
using FenleNo.Tests.Backend;
using Xunit;

namespace FenleNo.Tests.MediaLibrary;

/// <summary>The server's FenleNo plugin against a local folder added to FenleNo as a cloud, and the server's own
/// stream as the fallback.</summary>
[Collection("Backend")]
public class MediaPluginTests(BackendFixture fx)
{
    private static StubLibrary Library(params StubItem[] items)
    {
        var library = new StubLibrary
        {
            Users = { new StubUser { Id = "u1", Name = "anna", Password = "secret" } },
            PluginMounts = [("/mnt/cloud", "/", true)],
        };
        library.Items.AddRange(items);
        return library;
    }

    private static async Task<EmbyJellyfinClient> SignedInAsync(StubMediaServer server)
    {
        var client = EmbyJellyfinClient.Create(server.BaseUrl, MediaServerKind.Jellyfin)!;
        await client.AuthenticateAsync("anna", "secret");
        return client;
    }

    /// <summary>A local folder added as a cloud, holding the given files; its name is the cloud's folder in FenleNo.</summary>
    private async Task<DirectoryInfo> LocalCloudAsync(params string[] files)
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"mc{Guid.NewGuid():N}"[..12]));
        foreach (var file in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder.FullName, file))!);
            File.WriteAllBytes(Path.Combine(folder.FullName, file), [1, 2, 3]);
        }
        var (added, error) = await fx.Client.AddLocalFolderAsync(folder.FullName);
        Assert.True(added, error);
        return folder;
    }

    private async Task RemoveAsync(DirectoryInfo folder)
    {
        await fx.Client.RemoveCloudApiAsync("localfolder", folder.FullName, false);
        folder.Delete(true);
    }

    // Auto-configuration finds the server's library folder under a FenleNo cloud of this machine (the
    // server mounts the whole drive, with the cloud's folder named otherwise there) and maps that cloud's
    // folder on the server to the local cloud.
    [Fact]
    public async Task AutoConfigurationMapsTheLibraryToTheLocalCloudHoldingIt()
    {
        var folder = await LocalCloudAsync("Movies/Harbor.mkv");
        try
        {
            await using var server = await StubMediaServer.StartAsync(Library(
                new StubItem { Id = "lib", Name = "Movies", Type = "CollectionFolder", CollectionType = "movies", Locations = { "/mnt/cloud/Alice/Movies" } }));

            var outcome = await FenleNoPluginClient.AutoConfigureAsync(await SignedInAsync(server), [], fx.Client);

            var configured = Assert.IsType<PluginAutoConfig.Configured>(outcome);
            var rule = Assert.Single(configured.Rules);
            Assert.Equal(("/mnt/cloud/Alice", "/" + folder.Name), (rule.RemotePrefix, rule.LocalPrefix));
        }
        finally { await RemoveAsync(folder); }
    }

    // With direct streaming on and no rule of its own, a server path is resolved by the plugin to the
    // file in FenleNo, played from the local backend, and the plugin is told it plays directly.
    [Fact]
    public async Task ThePluginResolvesAServerPathThatNoRuleMaps()
    {
        var folder = await LocalCloudAsync("Harbor.mkv");
        try
        {
            var serverPath = $"/mnt/cloud/{folder.Name}/Harbor.mkv";
            var library = Library(new StubItem { Id = "m1", Name = "Harbor", Path = serverPath, Container = "mkv" });
            await using var stub = await StubMediaServer.StartAsync(library);
            var client = await SignedInAsync(stub);
            var server = new MediaServer { BaseUrl = stub.BaseUrl, DirectStreamEnabled = true };

            var played = await DirectStreamResolver.ResolveVideoUrlAsync(server, client, fx.Client,
                new MediaSourceResolver(fx.Client, fx.Backend), new BaseItemDto { Id = "m1" },
                new MediaSourceInfo { Id = "m1", Path = serverPath, Container = "mkv" }, null);

            Assert.Equal((DirectStreamSource.DirectLocal, $"/{folder.Name}/Harbor.mkv"), (played.Source, played.LocalPath));
            Assert.Contains(serverPath, library.DirectPlayback);
        }
        finally { await RemoveAsync(folder); }
    }

    // Played through the server, a .strm pointer streams as a disc image when the server's stream of it
    // reads as one (the ISO 9660 mark at sector 16), else as itself.
    [Fact]
    public async Task AStrmThatStreamsADiscImagePlaysAsAnIso()
    {
        var iso = new byte[34_000];
        "CD001"u8.CopyTo(iso.AsSpan(32_769));
        await using var stub = await StubMediaServer.StartAsync(Library(
            new StubItem { Id = "d", Path = "/media/Disc.strm", Container = "strm", Content = iso },
            new StubItem { Id = "v", Path = "/media/Clip.strm", Container = "strm", Content = new byte[34_000] }));
        var client = await SignedInAsync(stub);
        var server = new MediaServer { BaseUrl = stub.BaseUrl };

        async Task<string> Url(string id) => (await DirectStreamResolver.ResolveVideoUrlAsync(server, client, fx.Client,
            new MediaSourceResolver(fx.Client, fx.Backend), new BaseItemDto { Id = id },
            new MediaSourceInfo { Id = id, Path = $"/media/{id}.strm", Container = "strm" }, null)).Url;

        Assert.Contains("/Videos/d/stream.iso?", await Url("d"));
        Assert.Contains("/Videos/v/stream.strm?", await Url("v"));
    }
}
