/*
 * Checks M3U parsing, where a playlist yields a title and entries carrying artist and title, and
 * the path helpers that resolve entries against the playlist's folder in the drive.
 */
using FenleNo.Core.Media;
using Xunit;

namespace FenleNo.Tests.Player;

public class M3uPlaylistTests
{
    [Fact]
    public void ExtendedPlaylistGivesEntriesWithArtistAndTitle()
    {
        // The input has a BOM, CRLF line ends and a blank line. "Some Band - First Song" splits
        // into artist and title, "-1,Untitled" gives a title without an artist, and a bare line
        // has neither.
        var playlist = M3uPlaylist.Parse(
            "\uFEFF#EXTM3U\r\n#PLAYLIST:Road Trip\r\n#EXTINF:215,Some Band - First Song\r\nmusic/01.flac\r\n\r\n#EXTINF:-1,Untitled\r\n/abs/02.mp3\r\n03.ogg\r\n");

        Assert.NotNull(playlist);
        Assert.Equal("Road Trip", playlist.Title);
        Assert.Equal(
            [new M3uEntry("music/01.flac", "First Song", "Some Band"), new M3uEntry("/abs/02.mp3", "Untitled", null), new M3uEntry("03.ogg", null, null)],
            playlist.Entries);
    }

    [Fact]
    public void PlaylistWithoutEntriesIsUnreadable() =>
        Assert.Null(M3uPlaylist.Parse("#EXTM3U\n#EXTINF:1,Nothing\n"));

    /// <summary>
    /// Entries resolve from "/Music/Lists": backslashes become slashes, ".." climbs one folder and
    /// "./" stays put. Climbing past the root (three levels up from two) gives null, and so do a
    /// drive path and a URL.
    /// </summary>
    [Theory]
    [InlineData("a.mp3", "/Music/Lists/a.mp3")]
    [InlineData("..\\Albums\\b.flac", "/Music/Albums/b.flac")]
    [InlineData("./c.mp3", "/Music/Lists/c.mp3")]
    [InlineData("/Other/d.mp3", "/Other/d.mp3")]
    [InlineData("../../../e.mp3", null)]
    [InlineData("C:\\Music\\f.mp3", null)]
    [InlineData("http://host/g.mp3", null)]
    public void EntryIsResolvedAgainstThePlaylistFolder(string location, string? expected) =>
        Assert.Equal(expected, M3uPlaylistPaths.CandidatePath(location, M3uPlaylistPaths.FolderOf("/Music/Lists/list.m3u8")));

    [Theory]
    [InlineData("/list.m3u", "/")]
    [InlineData("/a/b/list.m3u", "/a/b")]
    public void FolderOfAPlaylist(string path, string folder) =>
        Assert.Equal(folder, M3uPlaylistPaths.FolderOf(path));

    [Fact]
    public void NameOfTakesTheLastSegmentOfEitherSlash() =>
        Assert.Equal("g.mp3", M3uPlaylistPaths.NameOf("C:\\Music\\g.mp3"));
}
