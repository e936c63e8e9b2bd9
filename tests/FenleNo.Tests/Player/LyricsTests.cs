/*
 * Checks lyrics lookup against the test backend. A sidecar .lrc is chosen from the folder's
 * listing by the song's name, downloaded through its stream URL and parsed into timed lines. A
 * USLT frame is read from an MP3's ID3 tag through ranged HTTP reads. The helpers make a uniquely
 * named folder and turn a drive path into a stream URL through MediaSourceResolver.
 */
using System.Text;
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using FenleNo.Tests.Backend;
using Xunit;

namespace FenleNo.Tests.Player;

/// <summary>
/// Lyrics as PlayerWindow.LoadLyricsAsync finds them for a song in the drive: a sidecar among
/// the folder's files, or else the song's own tag read by ranges from its stream URL.
/// </summary>
[Collection("Backend")]
public class LyricsTests(BackendFixture fx)
{
    [Fact]
    public async Task The_songs_own_lrc_is_chosen_and_read_as_timed_lines()
    {
        var folder = await FolderAsync();
        // Two lyrics files share the folder, so Find has to match on the song's name "02 Song" and
        // cannot simply take the only file.
        await fx.Client.WriteWholeFileAsync(folder, "02 Song.lrc", Encoding.UTF8.GetBytes("[00:01.00]First\n[00:03.50]Second\n"));
        await fx.Client.WriteWholeFileAsync(folder, "01 Other.lrc", Encoding.UTF8.GetBytes("[00:01.00]Wrong\n"));
        var names = new List<string>();
        await foreach (var item in fx.Client.GetSubFilesAsync(folder))
            if (LyricsSidecar.IsLyricsFile(item.Name)) names.Add(item.Name);

        var match = LyricsSidecar.Find("02 Song.flac", names);
        var doc = LyricsParser.Parse(await DownloadAsync(folder + "/" + match!.FileName));

        Assert.Equal("02 Song.lrc", match.FileName);
        Assert.True(doc!.Synced);
        // A line without a time would show as -1; [00:03.50] is 3 s plus 50 hundredths, which is
        // 3500 ms.
        Assert.Equal([(1000, "First"), (3500, "Second")], doc.Lines.Select(l => (l.Time ?? -1, l.Text)));
    }

    [Fact]
    public async Task Lyrics_in_an_mp3s_tag_are_read_by_ranges_from_its_stream()
    {
        var folder = await FolderAsync();
        byte[] text = Encoding.ASCII.GetBytes("[00:02.00]Tagged line");
        // USLT body: encoding byte 0, the language "eng", an empty descriptor ended by 0, then the
        // 21 bytes of text, 26 bytes in all.
        byte[] body = [0, .. "eng"u8, 0, .. text];
        // Frame header: the id, four size bytes with only the lowest one set, then two flag bytes,
        // so the frame is 10 + 26 = 36 bytes.
        byte[] frame = [.. "USLT"u8, 0, 0, 0, (byte)body.Length, 0, 0, .. body];
        // ID3 version 3.0 without flags; the size uses only the last of four syncsafe bytes, which
        // works while the frame stays under 128 bytes.
        byte[] tag = [.. "ID3"u8, 3, 0, 0, 0, 0, 0, (byte)frame.Length, .. frame];
        await fx.Client.WriteWholeFileAsync(folder, "Song.mp3", [.. tag, 0xFF, 0xFB, 0x90, 0x00, .. new byte[400]]);

        using var http = new HttpClient();
        var found = EmbeddedLyrics.Find(new HttpRangedReader(http, await UrlAsync(folder + "/Song.mp3")));

        Assert.Equal((2000, "Tagged line"), (found!.Document.Lines.Single().Time, found.Document.Lines.Single().Text));
    }

    private async Task<string> FolderAsync()
    {
        var name = "lyrics" + Guid.NewGuid().ToString("N")[..8];
        Assert.True((await fx.Client.CreateFolderAsync("/", name)).Success);
        return "/" + name;
    }

    private async Task<string> UrlAsync(string path)
    {
        var info = await fx.Client.GetDownloadUrlInfoAsync(path);
        return new MediaSourceResolver(fx.Client, fx.Backend).ResolveStreamUrl(info!.UrlPathTemplate);
    }

    private async Task<byte[]> DownloadAsync(string path)
    {
        using var http = new HttpClient();
        return await http.GetByteArrayAsync(await UrlAsync(path));
    }
}
