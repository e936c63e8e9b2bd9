namespace FenleNo.Core.Media;

/// <summary>One entry of an M3U playlist: where it points and what #EXTINF says of it.</summary>
public sealed record M3uEntry(string Location, string? Title, string? Artist);

/// <summary>
/// An .m3u/.m3u8 playlist, read as text: plain and extended (#EXTM3U,
/// #EXTINF, #PLAYLIST) forms.
/// </summary>
public sealed class M3uPlaylist
{
    public IReadOnlyList<M3uEntry> Entries { get; }

    /// <summary>The #PLAYLIST: name, when the file gives one.</summary>
    public string? Title { get; }

    private M3uPlaylist(IReadOnlyList<M3uEntry> entries, string? title)
    {
        Entries = entries;
        Title = title;
    }

    public static bool IsPlaylistFile(string name) =>
        name.EndsWith(".m3u", StringComparison.OrdinalIgnoreCase) ||
        name.EndsWith(".m3u8", StringComparison.OrdinalIgnoreCase);

    /// <summary>The playlist, or null when the text holds no entry.</summary>
    public static M3uPlaylist? Parse(string text)
    {
        var entries = new List<M3uEntry>();
        string? title = null, pendingTitle = null, pendingArtist = null;
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim().TrimStart('\uFEFF');
            if (line.Length == 0) continue;

            if (line.StartsWith('#'))
            {
                if (line.StartsWith("#PLAYLIST:", StringComparison.OrdinalIgnoreCase))
                {
                    title = line["#PLAYLIST:".Length..].Trim();
                }
                else if (line.StartsWith("#EXTINF:", StringComparison.OrdinalIgnoreCase))
                {
                    // #EXTINF:<seconds> [attributes],<Artist> - <Title>
                    var comma = line.IndexOf(',');
                    var display = comma < 0 ? "" : line[(comma + 1)..].Trim();
                    var dash = display.IndexOf(" - ", StringComparison.Ordinal);
                    pendingArtist = dash > 0 ? display[..dash].Trim() : null;
                    pendingTitle = dash > 0 ? display[(dash + 3)..].Trim() : display;
                    if (pendingTitle.Length == 0) pendingTitle = null;
                }
                continue;
            }

            entries.Add(new M3uEntry(line, pendingTitle, pendingArtist));
            pendingTitle = pendingArtist = null;
        }
        return entries.Count == 0 ? null : new M3uPlaylist(entries, title);
    }
}
