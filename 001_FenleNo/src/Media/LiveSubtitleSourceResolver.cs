using FenleNo.Core.Media.Live;

namespace FenleNo.Media;

/// <summary>Chooses the source a first-version live captioning run will read.</summary>
public static class LiveSubtitleSourceResolver
{
    /// <summary>Formats with pixel patterns rather than text — reachable only through OCR.</summary>
    private static readonly HashSet<string> BitmapCodecs = new(StringComparer.OrdinalIgnoreCase)
    {
        "hdmv_pgs_subtitle", "pgs", "dvd_subtitle", "dvdsub", "vobsub", "dvb_subtitle", "xsub"
    };

    /// <summary>
    /// Codec names compare ignoring case.
    /// </summary>
    public static bool IsBitmap(SubtitleTrackInfo track) => BitmapCodecs.Contains(track.Codec);

    public static SubtitleTrackInfo? Resolve(
        LiveSourceMode mode,
        long explicitTrackId,
        IEnumerable<SubtitleTrackInfo> tracks,
        long generatedTrackId,
        string? spokenHint,
        bool allowBitmap = false)
    {
        // The run's own earlier output never counts as a source. Bitmap tracks are excluded
        // unless the helper that can read them is installed.
        var all = tracks.Where(t => t.Id != generatedTrackId && (allowBitmap || !IsBitmap(t))).ToList();
        switch (mode)
        {
            // Null tells the caller to read the audio.
            case LiveSourceMode.Audio:
                return null;
            // A negative id means automatic. An explicit id that is absent or filtered out falls
            // back to the automatic pick.
            case LiveSourceMode.Subtitle when explicitTrackId >= 0:
                return all.FirstOrDefault(t => t.Id == explicitTrackId) ?? AutoPick(all, spokenHint);
            default:
                return AutoPick(all, spokenHint);
        }
    }

    private static SubtitleTrackInfo? AutoPick(List<SubtitleTrackInfo> tracks, string? spokenHint)
    {
        // Text outranks bitmap.
        return PickAmong(tracks.Where(t => !IsBitmap(t)).ToList(), spokenHint)
            ?? PickAmong(tracks.Where(IsBitmap).ToList(), spokenHint);
    }

    private static SubtitleTrackInfo? PickAmong(List<SubtitleTrackInfo> tracks, string? spokenHint)
    {
        if (tracks.Count == 0)
            return null;
        if (!string.IsNullOrEmpty(spokenHint))
        {
            // Languages compare by LiveLanguages.Base, ignoring case; an empty base skips
            // matching.
            var want = LiveLanguages.Base(spokenHint);
            if (want.Length > 0)
            {
                var match = tracks.FirstOrDefault(
                    t => LiveLanguages.Base(t.Language).Equals(want, StringComparison.OrdinalIgnoreCase));
                if (match is not null)
                    return match;
            }
        }
        // With no hint or no language match, the first track in the player's order wins.
        return tracks[0];
    }
}
