namespace FenleNo.Core.Media;

/// <summary>
/// What the lyric window is showing, so the kind travels with the lyric
/// text instead of being re-derived from the text's contents.
/// </summary>
public enum LyricsActiveKind
{
    /// <summary>No overlay — ordinary text or an idle gap.</summary>
    None,

    /// <summary>A lyric line.</summary>
    Line,

    /// <summary>An instrumental gap.</summary>
    Gap,
}

/// <summary>
/// How narrowly a lyrics document applies: to one file or to the track.
/// </summary>
public enum LyricsScope
{
    /// <summary>
    /// File is the default value, so an unset scope is the narrower one.
    /// </summary>
    File,
    Track,
}
