using FenleNo.Core.MediaClient;
using FenleNo.Stubs.MediaServer;
using Xunit;

namespace FenleNo.Tests.MediaLibrary;

/// <summary>Series, filters and extras through the media client, against the stand-in server.</summary>
public class MediaBrowseTests
{
    private static StubLibrary Library() => new()
    {
        Users = { new StubUser { Id = "u1", Name = "anna", Password = "secret" } },
        Items =
        {
            new StubItem { Id = "lib", Name = "Shows", Type = "CollectionFolder", CollectionType = "tvshows" },
            new StubItem { Id = "s", Name = "Tides", Type = "Series", ParentId = "lib" },
            new StubItem { Id = "s2", Name = "Season 2", Type = "Season", ParentId = "s", IndexNumber = 2 },
            new StubItem { Id = "s1", Name = "Season 1", Type = "Season", ParentId = "s", IndexNumber = 1 },
            new StubItem { Id = "e3", Name = "Ebb", Type = "Episode", ParentId = "s2", IndexNumber = 1, Container = "mkv" },
            new StubItem { Id = "e2", Name = "Swell", Type = "Episode", ParentId = "s1", IndexNumber = 2, Container = "mkv" },
            new StubItem { Id = "e1", Name = "Calm", Type = "Episode", ParentId = "s1", IndexNumber = 1, Container = "mkv" },
            new StubItem { Id = "song", Name = "Tides theme", Type = "Audio", Container = "mp3", ExtraOf = "s", ExtraType = "ThemeSong", Content = [7, 8, 9] },
            new StubItem { Id = "movies", Name = "Movies", Type = "CollectionFolder", CollectionType = "movies" },
            new StubItem { Id = "m1", Name = "Harbor", ParentId = "movies", ProductionYear = 1999, Genres = { "Drama" }, Studios = { "North" }, Container = "mkv" },
            new StubItem { Id = "m2", Name = "Summit", ParentId = "movies", ProductionYear = 2004, Genres = { "Action", "Drama" }, Studios = { "South" }, Container = "mkv" },
            new StubItem { Id = "t1", Name = "Harbor trailer", ExtraOf = "m1", ExtraType = "Trailer", Container = "mp4" },
            new StubItem { Id = "p2", Name = "Harbor part 2", ExtraOf = "m1", ExtraType = "Part", Container = "mkv" },
        },
    };

    private static async Task<EmbyJellyfinClient> SignedInAsync(StubMediaServer server)
    {
        var client = EmbyJellyfinClient.Create(server.BaseUrl, MediaServerKind.Jellyfin)!;
        await client.AuthenticateAsync("anna", "secret");
        return client;
    }

    // A series lists its seasons in order and a season's episodes; once an episode is played the
    // next one is up (with its season and series, as the detail page reads them), and only this series'
    // started episode is the one to resume.
    [Fact]
    public async Task ASeriesListsSeasonsEpisodesAndWhatIsUpNext()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        Assert.Equal(["Season 1", "Season 2"], (await client.SeasonsAsync("s")).Select(s => s.Name));
        Assert.Equal(["e1", "e2"], (await client.EpisodesAsync("s", "s1")).Select(e => e.Id));
        Assert.Empty(await client.NextUpAsync(12));

        await client.SetPlayedAsync("e1", true);
        var next = Assert.Single(await client.NextUpAsync(12));
        Assert.Equal(("e2", "s", "s1", 1), (next.Id, next.SeriesId, next.SeasonId, next.ParentIndexNumber));
        Assert.Equal(["e2", "e3"], (await client.EpisodesAsync("s", startItemId: "e2")).Select(e => e.Id));

        Assert.Null(await client.LastResumedEpisodeAsync("s"));
        await client.ReportPlaybackStoppedAsync("e3", 50_000_000, "e3", null, null, -1);
        await client.ReportPlaybackStoppedAsync("m1", 50_000_000, "m1", null, null, -1);
        Assert.Equal("e3", (await client.LastResumedEpisodeAsync("s"))?.Id);
    }

    // A library's filter dialog offers its genres and years; a genre or studio chip lists the titles
    // that carry it.
    [Fact]
    public async Task FilterValuesAndTheGenreAndStudioListsComeFromTheLibrary()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        var options = await client.ItemFiltersAsync("movies", "Movie");
        Assert.Equal(["Action", "Drama"], options.Genres);
        Assert.Equal([1999, 2004], options.Years);

        async Task<IEnumerable<string?>> Listed(string[]? genres, string[]? studios) =>
            ((await client.ItemsAsync(includeItemTypes: "Movie,Series", recursive: true, sortBy: "SortName",
                genres: genres, studios: studios)).Items ?? []).Select(i => i.Name);
        Assert.Equal(["Harbor", "Summit"], await Listed(["Drama"], null));
        Assert.Equal(["Summit"], await Listed(null, ["South"]));
    }

    // A film's trailer and second part; an episode without a theme song of its own inherits its
    // series' one, whose audio stream serves the song.
    [Fact]
    public async Task TrailersPartsAndTheSeriesThemeSong()
    {
        await using var server = await StubMediaServer.StartAsync(Library());
        var client = await SignedInAsync(server);

        Assert.Equal(["t1"], (await client.LocalTrailersAsync("m1")).Select(i => i.Id));
        Assert.Equal(["p2"], (await client.AdditionalPartsAsync("m1")).Select(i => i.Id));

        var song = Assert.Single(await client.ThemeSongsAsync("e2"));
        using var http = new HttpClient();
        var format = song.MediaSources![0].Container!;
        Assert.Equal([7, 8, 9], await http.GetByteArrayAsync(client.DirectAudioStreamUrl(song.Id, format)));
    }
}
