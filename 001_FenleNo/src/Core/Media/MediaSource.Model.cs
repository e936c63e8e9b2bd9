using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Models;

namespace FenleNo.Core.Media;

/// <summary>
/// What the player opens: the stream (or local path) with its kind and title,
/// the queue it belongs to, and for a media-server item the track choices and
/// subtitles the server lists and the observer that reports progress back.
/// </summary>
public sealed class MediaSource
{
    /// <summary>Extensions, lower case without the dot, of files that may hold a disc image.</summary>
    public static readonly HashSet<string> DiscImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "iso", "img", "nrg", "mdf", "bin",
    };

    /// <summary>True for a path or URL whose file name has a disc-image extension.</summary>
    public static bool IsDiscImagePath(string? path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }
        var query = path.IndexOf('?');
        var bare = query < 0 ? path : path[..query];
        return DiscImageExtensions.Contains(Path.GetExtension(bare).TrimStart('.'));
    }

    /// <summary>The stream URL or local path the player loads.</summary>
    public string Url { get; set; } = "";

    public string Title { get; set; } = "";

    public MediaSourceKind Kind { get; set; }

    /// <summary>The drive path of the file; for a media-server item, its local path if any.</summary>
    public string CloudPath { get; set; } = "";

    /// <summary><see cref="Url"/> is a path on this machine rather than a stream.</summary>
    public bool IsLocalPath { get; set; }

    /// <summary>The shell handed the file over by its local path.</summary>
    public bool OpenedFromShell { get; set; }

    /// <summary>A Blu-ray folder read file by file through the backend; null otherwise.</summary>
    public BlurayFolder? DiscFolder { get; set; }

    /// <summary>The queue this source plays in, and its place there.</summary>
    public IReadOnlyList<FileItem> Siblings { get; set; } = [];

    public int SiblingIndex { get; set; }

    /// <summary>Row titles for the queue when a playlist or cue sheet named them.</summary>
    public IReadOnlyList<string> PlaylistTitles { get; set; } = [];

    public string? PlaylistName { get; set; }

    /// <summary>The cue sheet the source was opened from, when it plays bare.</summary>
    public CueSheet? Sheet { get; set; }

    /// <summary>The queue's entries are parts of one title rather than separate items.</summary>
    public bool QueueIsOneTitle { get; set; }

    // Media-server items.

    public bool IsDirectStream { get; set; }

    public int? InitialAudioStreamIndex { get; set; }

    public int? InitialSubtitleStreamIndex { get; set; }

    public int? ResumePositionMs { get; set; }

    /// <summary>The server's stream indices of the embedded audio tracks, in file order.</summary>
    public IReadOnlyList<int> AudioStreamIndices { get; set; } = [];

    /// <summary>The server's stream indices of the embedded subtitle tracks, in file order.</summary>
    public IReadOnlyList<int> SubtitleStreamIndices { get; set; } = [];

    public IReadOnlyList<ExternalSubtitle> ExternalSubtitles { get; set; } = [];

    public string? LogoUrl { get; set; }

    public IMediaPlaybackObserver? Observer { get; set; }

    /// <summary>Only a media-server item reports its playback to an observer.</summary>
    public bool IsMediaClient => Observer is not null;

    /// <summary>A Blu-ray or DVD, played through its disc structure.</summary>
    public bool IsDisc => Kind is MediaSourceKind.BlurayDisc or MediaSourceKind.DvdDisc;

    public bool IsAudioOnly => Kind is MediaSourceKind.Audio or MediaSourceKind.SacdIso;

    /// <summary>1-based position of <see cref="InitialAudioStreamIndex"/> among the embedded audio tracks.</summary>
    public int? InitialAudioOrdinal => OrdinalOf(InitialAudioStreamIndex, AudioStreamIndices);

    /// <summary>1-based position of <see cref="InitialSubtitleStreamIndex"/> among the embedded subtitle tracks.</summary>
    public int? InitialSubtitleOrdinal => OrdinalOf(InitialSubtitleStreamIndex, SubtitleStreamIndices);

    /// <summary>The server's index of the embedded audio track at a 1-based ordinal.</summary>
    public int? ServerAudioStreamIndex(int ordinal) => IndexAt(ordinal, AudioStreamIndices);

    /// <summary>The server's index of the embedded subtitle track at a 1-based ordinal.</summary>
    public int? ServerSubtitleStreamIndex(int ordinal) => IndexAt(ordinal, SubtitleStreamIndices);

    private static int? OrdinalOf(int? index, IReadOnlyList<int> indices)
    {
        if (index is not { } wanted)
        {
            return null;
        }
        for (var i = 0; i < indices.Count; i++)
        {
            if (indices[i] == wanted)
            {
                return i + 1;
            }
        }
        return null;
    }

    private static int? IndexAt(int ordinal, IReadOnlyList<int> indices) =>
        ordinal >= 1 && ordinal <= indices.Count ? indices[ordinal - 1] : null;
}

/// <summary>A subtitle file a media server lists for an item, with the server's stream index.</summary>
public sealed record ExternalSubtitle(string Url, string Name, int StreamIndex, string? Language);
