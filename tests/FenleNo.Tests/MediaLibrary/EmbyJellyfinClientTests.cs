using FenleNo.Core.MediaClient;
using FenleNo.Stubs.MediaServer;
using Xunit;

namespace FenleNo.Tests.MediaLibrary;

/// <summary>The media client against the loopback stand-in server, over a library each test builds.</summary>
public class EmbyJellyfinClientTests
{
    private static StubLibrary Library() => new()
    {
        Users = { new StubUser { Id = "u1", Name = "anna", Password = "secret" } },
        People = { new StubPerson { Id = "p1", Name = "Ada Lane" }, new StubPerson { Id = "p2", Name = "Bo Reyes" } },
        Items =
        {
            new StubItem { Id = "lib", Name = "Movies", Type = "CollectionFolder", CollectionType = "movies", Locations = { "/media/movies" } },
            new StubItem { Id = "m1", Name = "Harbor Lights", ParentId = "lib", Path = "/media/movies/Harbor Lights.mkv", Container = "mkv", PersonIds = { "p1" }, Images = { ["Primary"] = [1, 2, 3] } },
            new StubItem { Id = "m2", Name = "Cold Summit", ParentId = "lib", Path = "/media/movies/Cold Summit.mp4", Container = "mp4", PersonIds = { "p2" } },
            new StubItem { Id = "m3", Name = "After Harbor", ParentId = "lib", Path = "/media/movies/After Harbor.strm", Container = "strm" },
        },
    };

    private static async Task<EmbyJellyfinClient> SignedInAsync(StubMediaServer server)
    {
        var client = EmbyJellyfinClient.Create(server.BaseUrl, MediaServerKind.Unknown)!;
        await client.AuthenticateAsync("anna", "secret");
        return client;
    }

    // The address is probed (kind detected from the product name), a wrong password is refused
    // and the right one signs the client in as the user.
    [Fact]
    public async Task AddServerSignsInWithThePasswordAndRefusesAWrongOne()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = EmbyJellyfinClient.Create(server.BaseUrl.Replace("http://", ""), MediaServerKind.Unknown)!;

        var info = await client.FetchPublicInfoAsync();
        Assert.Equal("Stub", info.ServerName);
        Assert.Equal(MediaServerKind.Jellyfin, client.Kind);

        await Assert.ThrowsAnyAsync<Exception>(() => client.AuthenticateAsync("anna", "wrong"));
        Assert.Null(client.Token);

        var auth = await client.AuthenticateAsync("anna", "secret");
        Assert.Equal("u1", auth.User?.Id);
        Assert.False(string.IsNullOrEmpty(auth.AccessToken));
        Assert.Single(await client.UserViewsAsync());
    }

    // Quick Connect signs in once the code is approved by a signed-in session, not before.
    [Fact]
    public async Task QuickConnectSignsInAfterTheCodeIsApproved()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = EmbyJellyfinClient.Create(server.BaseUrl, MediaServerKind.Unknown)!;
        await client.FetchPublicInfoAsync();
        Assert.True(await client.QuickConnectEnabledAsync());

        var started = await client.QuickConnectInitiateAsync();
        Assert.False(await client.QuickConnectApprovedAsync(started.Secret!));
        var approver = await SignedInAsync(server);
        using var http = new HttpClient();
        using var approve = new HttpRequestMessage(HttpMethod.Post, server.BaseUrl + "QuickConnect/Authorize?Code=" + started.Code);
        approve.Headers.Add("X-Emby-Token", approver.Token);
        (await http.SendAsync(approve)).EnsureSuccessStatusCode();

        Assert.True(await client.QuickConnectApprovedAsync(started.Secret!));
        var auth = await client.AuthenticateWithQuickConnectAsync(started.Secret!);
        Assert.Equal("u1", auth.User?.Id);
        Assert.Single(await client.UserViewsAsync());
    }

    // Libraries, then a library's items sorted and paged, with the total for the pager.
    [Fact]
    public async Task ListsLibrariesAndTheirItemsByPage()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        var library = Assert.Single(await client.UserViewsAsync());
        Assert.Equal("Movie", library.LibraryIncludeItemTypes);
        var page = await client.ItemsAsync(library.Id, library.LibraryIncludeItemTypes, recursive: true,
            sortBy: "SortName", sortOrder: "Ascending", startIndex: 1, limit: 1);

        Assert.Equal(3, page.TotalRecordCount);
        Assert.Equal(["Cold Summit"], page.Items!.Select(i => i.Name));
    }

    // An image URL built from the item's tag serves the item's image.
    [Fact]
    public async Task ImageUrlServesTheItemsImage()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        var item = await client.ItemDetailAsync("m1");
        using var http = new HttpClient();
        Assert.Equal([1, 2, 3], await http.GetByteArrayAsync(client.ImageUrl(item.Id, "Primary", item.PrimaryImageTag, 400)));
    }

    // Search finds items and people by part of the name.
    [Fact]
    public async Task SearchFindsItemsAndPeople()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        Assert.Equal(["After Harbor", "Harbor Lights"], (await client.SearchAsync("harbor", 50)).Select(i => i.Name).Order());
        Assert.Equal(["Bo Reyes"], (await client.SearchPeopleAsync("reyes", 20)).Select(p => p.Name));
    }

    // A favorite item or person is listed until it is unmarked; a played item is in the history.
    [Fact]
    public async Task FavoritesAndHistoryFollowTheMarks()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        await client.SetFavoriteAsync("m2", true);
        await client.SetFavoriteAsync("p1", true);
        await client.SetPlayedAsync("m1", true);
        Assert.Equal(["m2"], (await client.FavoritesAsync(null, 300)).Select(i => i.Id));
        Assert.Equal(["p1"], (await client.FavoritePeopleAsync(100)).Select(p => p.Id));
        Assert.Equal(["m1"], (await client.HistoryAsync(60)).Select(i => i.Id));

        await client.SetFavoriteAsync("m2", false);
        Assert.Empty(await client.FavoritesAsync(null, 300));
        Assert.Equal(["m1"], (await client.PersonItemsAsync("p1", "SortName", "Ascending")).Select(i => i.Id));
    }

    // PlaybackInfo is asked for a playable source, but a .strm pointer keeps the item's own
    // sources, since a probe would open the pointer as media.
    [Fact]
    public async Task PlaybackInfoSkipsTheProbeForStrmPointers()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        var video = await client.PlaybackInfoSkippingStrmProbeAsync(await client.ItemDetailAsync("m1"));
        var pointer = await client.PlaybackInfoSkippingStrmProbeAsync(await client.ItemDetailAsync("m3"));

        Assert.NotNull(video.PlaySessionId);
        Assert.Equal("mkv", Assert.Single(video.MediaSources!).StreamExtension);
        Assert.Null(pointer.PlaySessionId);
        Assert.Equal("strm", Assert.Single(pointer.MediaSources!).StreamExtension);
    }

    // Playback reports carry the position, which the server then offers to resume from.
    [Fact]
    public async Task PlaybackReportsSetTheResumePoint()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        var info = await client.PlaybackInfoAsync("m2");
        await client.ReportPlaybackStartAsync("m2", 0, "m2", info.PlaySessionId, null, -1);
        await client.ReportPlaybackStoppedAsync("m2", 90_000_000, "m2", info.PlaySessionId, null, -1);

        var resumed = Assert.Single(await client.ResumeItemsAsync(12));
        Assert.Equal(("m2", 9_000), (resumed.Id, resumed.ResumePositionMs));
    }

    // The library folders and sample item paths a path mapping is built and tested against.
    [Fact]
    public async Task LibraryAndItemPathsComeFromTheServer()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        Assert.Equal(["/media/movies"], await client.LibraryPathsAsync());
        Assert.Contains("/media/movies/Cold Summit.mp4", await client.SampleItemPathsAsync(200));
    }

    [Theory]
    [InlineData("nas.local:8096", "http://nas.local:8096/")]
    [InlineData(" https://media.example/jf/ ", "https://media.example/jf/")]
    [InlineData("ftp://nas.local", null)]
    [InlineData("", null)]
    public void AddressesAreNormalized(string address, string? expected)
        => Assert.Equal(expected, EmbyJellyfinClient.NormalizedUrl(address)?.ToString());
}
