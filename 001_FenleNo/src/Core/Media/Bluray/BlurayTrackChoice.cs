namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// What the user has picked: the audio and subtitle tracks, plus whether
/// subtitles are visible (false = hide subs).
/// </summary>
public sealed record BlurayTrackChoice(int Audio, int Subtitle, bool SubtitlesVisible);
