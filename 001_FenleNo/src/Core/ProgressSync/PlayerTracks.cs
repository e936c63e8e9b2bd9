using System.IO;

namespace FenleNo.Core.ProgressSync;

/// <summary>
/// One track as the player lists it.
/// </summary>
/// <param name="Id">The player's own track id.</param>
/// <param name="IsExternal">A sidecar subtitle file rather than one in the container.</param>
/// <param name="ExternalFilename">The file a sidecar is loaded from.</param>
/// <param name="DemuxerId">The PID in a transport stream.</param>
public readonly record struct PlayerTrack(
    long Id,
    bool IsExternal,
    string Language,
    string Codec,
    long Channels,
    string Title,
    bool IsForced,
    long DemuxerId,
    string ExternalFilename);

/// <summary>
/// Converts between the player's track listing and TrackRef, in both directions.
/// </summary>
public static class PlayerTracks
{
    /// <summary>
    /// The transport-stream container extensions, the only files whose demuxer_id is taken
    /// as a PID.
    /// </summary>
    private static readonly HashSet<string> TransportStreamExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".ts", ".m2ts", ".mts", ".m2t", ".tp", ".trp",
    };

    /// <summary>
    /// Describe player tracks in the TrackRef form. The index numbers the embedded tracks
    /// only; an external track carries none and is matched by its name instead.
    /// </summary>
    public static List<TrackRef> Describe(IReadOnlyList<PlayerTrack> tracks, bool transportStream)
    {
        // The list is sized to the input, since every track gets exactly one entry.
        var refs = new List<TrackRef>(tracks.Count);
        // Only embedded tracks are counted, so a sidecar placed among them shifts nothing. For
        // embedded, sidecar, embedded the indexes are 0, null, 1.
        var embeddedIndex = 0;
        foreach (var track in tracks)
        {
            refs.Add(track.IsExternal
                ? new TrackRef(
                    N: null,
                    Lang: Blank(track.Language),
                    Codec: Blank(track.Codec),
                    Ch: null,
                    Title: Blank(track.Title),
                    Forced: track.IsForced,
                    Pid: null,
                    File: ExternalName(track.ExternalFilename, track.Title))
                : new TrackRef(
                    N: embeddedIndex++,
                    Lang: Blank(track.Language),
                    Codec: Blank(track.Codec),
                    Ch: track.Channels > 0 ? (int)track.Channels : null,
                    Title: Blank(track.Title),
                    Forced: track.IsForced,
                    Pid: transportStream && track.DemuxerId is > 0 and <= int.MaxValue ? (int)track.DemuxerId : null,
                    File: null));
        }
        return refs;
    }

    /// <summary>
    /// The name a sidecar subtitle is matched by, since it carries neither an index nor a PID.
    ///
    /// A title that looks like a file name is taken as it is; otherwise the last part of the
    /// filename, or of a URL's unescaped path, is used, and the title as a last resort.
    /// </summary>
    public static string? ExternalName(string? filename, string? title)
    {
        // A title such as "movie.en.srt" has an extension and wins over the filename.
        if (!string.IsNullOrWhiteSpace(title) && Path.HasExtension(title))
        {
            // A title that looks like a file name is taken as the name.
            return title;
        }
        if (!string.IsNullOrWhiteSpace(filename))
        {
            // A sidecar loaded by a non-file URL is reduced to its unescaped path.
            var path = filename;
            // Plain paths, file URIs and strings that are not absolute URIs are kept as given.
            if (Uri.TryCreate(path, UriKind.Absolute, out var url) && !url.IsFile)
            {
                path = Uri.UnescapeDataString(url.AbsolutePath);
            }
            // With no separator LastIndexOfAny gives -1, so the slice starts at 0 and keeps the
            // whole string. A trailing separator leaves an empty name.
            var name = path[(path.LastIndexOfAny(['/', '\\']) + 1)..];
            // An empty name falls through to the title.
            if (name.Length > 0)
            {
                return name;
            }
        }
        return string.IsNullOrWhiteSpace(title) ? null : title;
    }

    /// <summary>
    /// Whether a path is a transport stream, matched on the extension alone.
    /// </summary>
    public static bool IsTransportStream(string? path) =>
        !string.IsNullOrEmpty(path) && TransportStreamExtensions.Contains(Path.GetExtension(path));

    /// <summary>
    /// The player's id of the track to select: the own id where the listing still holds it,
    /// otherwise the track the reference matches in the described listing, if any.
    /// </summary>
    public static long? Find(int ownId, TrackRef? reference, IReadOnlyList<PlayerTrack> tracks, bool transportStream)
    {
        // A negative own id skips the lookup and goes straight to the reference.
        if (ownId >= 0)
        {
            foreach (var track in tracks)
            {
                if (track.Id == ownId)
                {
                    return track.Id;
                }
            }
        }
        if (reference is null)
        {
            return null;
        }
        // Describe yields one reference per track in the same order, so the index it matches is
        // also a position in tracks.
        return TrackMatcher.Match(reference, Describe(tracks, transportStream)) is { } index
            ? tracks[index].Id
            : null;
    }

    /// <summary>
    /// Whitespace-only text is treated as absent, so it never takes part in matching.
    /// </summary>
    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s;
}
