using FenleNo.Core.Media;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Stubs.MediaServer;
using FenleNo.Tests.Backend;
using FenleNoSrv.Protos;
using Google.Protobuf;
using Grpc.Core;
using Xunit;

namespace FenleNo.Tests.MediaLibrary;

/// <summary>Direct streaming: server paths mapped to FenleNo paths play from the local backend; the rules are tested and auto-configured.</summary>
[Collection("Backend")]
public class DirectStreamTests(BackendFixture fx)
{
    private Metadata Auth => new() { { "authorization", "Bearer " + fx.Token } };

    // With direct streaming on, the server's path is mapped through the rule to the file in
    // FenleNo and played from the local backend; a path no rule maps plays from the server.
    [Fact]
    public async Task AMappedServerPathPlaysFromTheLocalBackend()
    {
        var folder = "/ds" + Guid.NewGuid().ToString("N")[..8];
        await Upload(folder, "Harbor.mkv", [1, 2, 3]);
        await using var stub = await StubMediaServer.StartAsync(new StubLibrary());
        var client = EmbyJellyfinClient.Create(stub.BaseUrl, MediaServerKind.Jellyfin, "t", "u1")!;
        var server = new MediaServer
        {
            BaseUrl = stub.BaseUrl, DirectStreamEnabled = true,
            PathMappings = [new PathMappingRule { RemotePrefix = "/media/movies/", LocalPrefix = folder }],
        };
        var grpc = Grpc();
        var resolver = new MediaSourceResolver(grpc, fx.Backend);
        var item = new BaseItemDto { Id = "m1" };

        var mapped = await DirectStreamResolver.ResolveVideoUrlAsync(server, client, grpc, resolver, item,
            new MediaSourceInfo { Id = "m1", Path = "/media/movies/Harbor.mkv", Container = "mkv" }, null);
        var unmapped = await DirectStreamResolver.ResolveVideoUrlAsync(server, client, grpc, resolver, item,
            new MediaSourceInfo { Id = "m1", Path = "/media/shows/Harbor.mkv", Container = "mkv" }, null);

        Assert.Equal(DirectStreamSource.DirectLocal, mapped.Source);
        Assert.Equal(folder + "/Harbor.mkv", mapped.LocalPath);
        Assert.Contains($":{fx.Backend.EffectiveHttpPort}/", mapped.Url);
        Assert.Equal(DirectStreamSource.ServerFallback, unmapped.Source);
        Assert.StartsWith(stub.BaseUrl, unmapped.Url);
    }

    // Testing a rule maps a path the server reports under its remote prefix and looks the
    // result up in FenleNo: found, missing, or no server path under the prefix.
    [Fact]
    public async Task TestingARuleChecksAServerPathMappedIntoFenleNo()
    {
        var folder = "/mt" + Guid.NewGuid().ToString("N")[..8];
        await Upload(folder, "Harbor.mkv", [1]);
        var library = new StubLibrary
        {
            Users = { new StubUser { Id = "u1", Name = "anna", Password = "secret" } },
            Items = { new StubItem { Id = "m1", Name = "Harbor", Type = "Movie", Path = "/media/movies/Harbor.mkv" } },
        };
        await using var stub = await StubMediaServer.StartAsync(library);
        var client = EmbyJellyfinClient.Create(stub.BaseUrl, MediaServerKind.Jellyfin)!;
        await client.AuthenticateAsync("anna", "secret");
        var grpc = Grpc();

        Task<MappingTester.Outcome> Test(string remote, string local) =>
            MappingTester.TestAsync(new PathMappingRule { RemotePrefix = remote, LocalPrefix = local }, client, grpc);

        var found = await Test("/media/movies", folder);
        Assert.Equal((MappingTester.OutcomeKind.Verified, folder + "/Harbor.mkv"), (found.Kind, found.LocalPath));
        Assert.Equal(MappingTester.OutcomeKind.LocalMissing, (await Test("/media/movies", folder + "x")).Kind);
        Assert.Equal(MappingTester.OutcomeKind.NoMatchingRemote, (await Test("/media/shows", folder)).Kind);
    }

    // Auto-configuration reads the plugin's mounted folders and merges them into the rules: the
    // rule for the same server folder is updated and enabled, a new folder adds a rule, an unmounted
    // one adds none, and the user's other rules stay.
    [Fact]
    public async Task AutoConfigurationMergesThePluginsMountedFolders()
    {
        var library = new StubLibrary
        {
            Users = { new StubUser { Id = "u1", Name = "anna", Password = "secret" } },
            PluginMounts = [("/mnt/cloud", "/Alice", true), ("/mnt/music", "/Music", true), ("/mnt/off", "/Off", false)],
        };
        await using var stub = await StubMediaServer.StartAsync(library);
        var client = EmbyJellyfinClient.Create(stub.BaseUrl, MediaServerKind.Jellyfin)!;
        await client.AuthenticateAsync("anna", "secret");
        PathMappingRule[] existing =
        [
            new() { RemotePrefix = "/mnt/cloud/", LocalPrefix = "/old", Enabled = false },
            new() { RemotePrefix = "/other", LocalPrefix = "/x" },
        ];

        var outcome = await FenleNoPluginClient.AutoConfigureAsync(client, existing, Grpc());

        var configured = Assert.IsType<PluginAutoConfig.Configured>(outcome);
        Assert.Equal((1, 1), (configured.Added, configured.Updated));
        Assert.Equal(["/mnt/cloud/=/Alice:True", "/other=/x:True", "/mnt/music=/Music:True"],
            configured.Rules.Select(r => $"{r.RemotePrefix}={r.LocalPrefix}:{r.Enabled}"));
    }

    // The longest enabled rule whose prefix ends on a segment boundary maps the path.
    [Theory]
    [InlineData("/media/movies/A.mkv", "/films/A.mkv")]
    [InlineData("/media/movies/4k/A.mkv", "/uhd/A.mkv")]
    [InlineData("/media/movies2/A.mkv", null)]
    [InlineData("/media/shows/A.mkv", null)]
    public void TheLongestEnabledRuleMapsThePath(string path, string? expected)
    {
        PathMappingRule[] rules =
        [
            new() { RemotePrefix = "/media/movies", LocalPrefix = "/films/" },
            new() { RemotePrefix = "/media/movies/4k", LocalPrefix = "/uhd" },
            new() { RemotePrefix = "/media/shows", LocalPrefix = "/tv", Enabled = false },
        ];
        Assert.Equal(expected, DirectStreamResolver.ApplyMappings(rules, path));
    }

    // Auto-configuration splits a library path under its deepest mount at the cloud folder: the
    // server folder a rule maps, the part probed under a local cloud, and the local suffix.
    [Theory]
    [InlineData("/mnt/cloud/Alice/Movies", "/mnt/cloud/Alice|Alice|/Movies|")]
    [InlineData("/mnt/a/Movies", "/mnt/a|Alice|/Movies|")]
    [InlineData("/mnt/a/media/Movies", "/mnt/a/media|Alice|/Media/Movies|/Media")]
    [InlineData("/srv/Movies", null)]
    public void ALibraryPathSplitsAtItsCloudFolder(string library, string? expected)
    {
        FenleNoPluginMapping[] mounts =
        [
            new() { ServerPrefix = "/mnt/cloud", CloudPath = "/", IsMounted = true },
            new() { ServerPrefix = "/mnt/a", CloudPath = "/Alice", IsMounted = true },
            new() { ServerPrefix = "/mnt/a/media", CloudPath = "/Alice/Media", IsMounted = true },
        ];
        var split = FenleNoPluginMapper.SplitLibraryPath(library, mounts);
        Assert.Equal(expected, split is null ? null : $"{split.ServerFolderPath}|{split.CloudFolder}|{split.Remainder}|{split.LocalSuffix}");
    }

    private GrpcClientService Grpc()
    {
        var grpc = new GrpcClientService();
        grpc.Connect($"http://localhost:{fx.Backend.EffectiveHttpPort}");
        grpc.SetToken(fx.Token);
        return grpc;
    }

    private async Task Upload(string folder, string name, byte[] bytes)
    {
        Assert.True((await fx.Grpc.CreateFolderAsync(new CreateFolderRequest { ParentPath = "/", FolderName = folder[1..] }, Auth)).Result.Success);
        var handle = (await fx.Grpc.CreateFileAsync(new CreateFileRequest { ParentPath = folder, FileName = name }, Auth)).FileHandle;
        using (var write = fx.Grpc.WriteToFileStream(Auth))
        {
            await write.RequestStream.WriteAsync(new WriteFileRequest
            {
                FileHandle = handle, StartPos = 0, Length = (ulong)bytes.Length, Buffer = ByteString.CopyFrom(bytes),
            });
            await write.RequestStream.CompleteAsync();
            await write.ResponseAsync;
        }
        await fx.Grpc.CloseFileAsync(new CloseFileRequest { FileHandle = handle }, Auth);
    }
}
