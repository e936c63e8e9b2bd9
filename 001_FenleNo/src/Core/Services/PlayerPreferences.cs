/*
 * Holds the media player's settings as static properties over a SettingsStore supplied by
 * Initialize; without a store, the setting getters return their defaults and setters store
 * nothing. Resume points are saved per cloud path as one delimited string, which LoadResume and
 * LoadResumeFraction parse back. Preferred audio and subtitle tracks live only in memory, and only
 * while OnPlaylistScope has set a playlist of two or more items; switching to a different playlist
 * clears them. Subtitle outline, shadow, lift and the global audio delay are clamped on both read
 * and write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FenleNo.Core.Media;

namespace FenleNo.Core.Services;

public static class PlayerPreferences
{
    private static SettingsStore? _store;
    /// <summary>
    /// Each resume entry's key is this prefix followed by the cloud path.
    /// </summary>
    private const string ResumePrefix = "player.resume:";

    public const string SubtitleOff = "\0off";

    /// <summary>
    /// Non-null only while a playlist of two or more items is in scope; it gates the two in-memory
    /// track preferences below.
    /// </summary>
    private static IReadOnlyList<string>? _playlistScopeKey;
    private static string _preferredSubtitleMem = "";
    private static string _preferredAudioMem = "";

    public const double MaxSubtitleTextOutline = 5d;
    public const double DefaultSubtitleTextOutline = 3d;

    public const double MaxSubtitleTextShadow = 4d;
    public const double DefaultSubtitleTextShadow = 0d;

    public const double SubtitleOverVideoPadding = 5d;
    /// <summary>
    /// Bounds for SubtitleLift, applied on both read and write.
    /// </summary>
    public const double MinSubtitleLift = -60d;
    public const double MaxSubtitleLift = 60d;

    /// <summary>
    /// Preset sizes in bytes, from 100 MiB to 2 GiB.
    /// </summary>
    public static readonly long[] CacheSizeOptions =
    {
        100L * 1024 * 1024,
        250L * 1024 * 1024,
        500L * 1024 * 1024,
        1024L * 1024 * 1024,
        2L * 1024 * 1024 * 1024,
    };

    public static void Initialize(SettingsStore store) => _store = store;

    public static bool RememberPlaybackPosition
    {
        get => _store?.GetBool("player.rememberPosition", true) ?? true;
        set => _store?.Set("player.rememberPosition", value);
    }

    public static event Action<string>? ResumeChanged;

    public static void SaveResume(string cloudPath, double seconds, double duration, string audioKey, string subtitleKey)
    {
        // With no store or an empty path, nothing is saved and ResumeChanged does not fire.
        if (_store is null || cloudPath.Length == 0)
            return;

        // Positions under 15 s, or within the last 30 s of a known duration, clear the entry:
        // duration 600 with seconds 580 (over 570) clears it, while duration 0 skips the end
        // check.
        if (seconds < 15 || (duration > 0 && seconds > duration - 30))
        {
            // An empty value is what both loaders treat as no entry.
            _store.Set(ResumePrefix + cloudPath, "");
            ResumeChanged?.Invoke(cloudPath);
            return;
        }

        // The fields are seconds, audio key, subtitle key and duration, joined by U+241F; "R" with
        // the invariant culture writes doubles with '.' regardless of locale, so they parse back
        // exactly.
        _store.Set(ResumePrefix + cloudPath,
            string.Join('\u241F', seconds.ToString("R", CultureInfo.InvariantCulture),
                audioKey, subtitleKey, duration.ToString("R", CultureInfo.InvariantCulture)));
        ResumeChanged?.Invoke(cloudPath);
    }

    public static (double Seconds, string AudioKey, string SubtitleKey)? LoadResume(string cloudPath)
    {
        string raw = _store?.Get(ResumePrefix + cloudPath, "") ?? "";
        if (raw.Length == 0)
            return null;

        var parts = raw.Split('\u241F');
        // Needs at least three fields and a parsable first field, otherwise null; the fourth
        // field, duration, is not used here.
        if (parts.Length < 3 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double sec))
            return null;
        return (sec, parts[1], parts[2]);
    }

    public static double? LoadResumeFraction(string cloudPath)
    {
        string raw = _store?.Get(ResumePrefix + cloudPath, "") ?? "";
        if (raw.Length == 0)
            return null;

        var parts = raw.Split('\u241F');
        // Needs the fourth field and a positive duration; e.g. 900 s of 3600 s gives 0.25, and a
        // position past the duration is capped at 1.
        return parts.Length >= 4
            && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double sec)
            && double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double dur)
            && dur > 0
                ? Math.Clamp(sec / dur, 0, 1)
                : null;
    }

    public static bool KeepTrackAcrossPlaylist
    {
        get => _store?.GetBool("player.keepTrackAcrossPlaylist", true) ?? true;
        set => _store?.Set("player.keepTrackAcrossPlaylist", value);
    }

    public static SubtitleAutoLoad SubtitleAutoLoad
    {
        // Case-insensitive parse; an empty or unknown value falls back to Fuzzy.
        get => Enum.TryParse(_store?.Get("player.subtitleAutoLoad", ""), true, out SubtitleAutoLoad v) ? v : SubtitleAutoLoad.Fuzzy;
        set => _store?.Set("player.subtitleAutoLoad", value.ToString());
    }

    public static DefaultSubtitleChoice DefaultSubtitle
    {
        // FromKey receives the raw stored text, which is null when no store is set.
        get => DefaultSubtitleChoice.FromKey(_store?.Get("player.defaultSubtitle", ""));
        set => _store?.Set("player.defaultSubtitle", value.Key);
    }

    public static bool HasPlaylistScope => _playlistScopeKey is { };

    /// <summary>
    /// A list of one item or none counts as no playlist. A different scope, compared item by item,
    /// clears both remembered tracks; equal content keeps them.
    /// </summary>
    public static void OnPlaylistScope(IReadOnlyList<string> items)
    {
        IReadOnlyList<string>? scope = items.Count > 1 ? items : null;
        if (ScopeEquals(scope, _playlistScopeKey)) return;
        _playlistScopeKey = scope;
        _preferredSubtitleMem = "";
        _preferredAudioMem = "";
    }

    private static bool ScopeEquals(IReadOnlyList<string>? a, IReadOnlyList<string>? b)
    {
        // The reference check also covers two nulls; otherwise the counts and then each item are
        // compared ordinally, so order matters.
        if (ReferenceEquals(a, b)) return true;
        if (a is null || b is null || a.Count != b.Count) return false;
        for (int i = 0; i < a.Count; i++)
            if (!string.Equals(a[i], b[i], StringComparison.Ordinal)) return false;
        return true;
    }

    public static string PreferredSubtitle
    {
        // Outside a playlist scope the getter returns "" and the setter discards the value, so a
        // track choice carries over only within one playlist.
        get => _playlistScopeKey is not null ? _preferredSubtitleMem : "";
        set { if (_playlistScopeKey is not null) _preferredSubtitleMem = value; }
    }

    public static string PreferredAudio
    {
        get => _playlistScopeKey is not null ? _preferredAudioMem : "";
        set { if (_playlistScopeKey is not null) _preferredAudioMem = value; }
    }

    public static double SubtitleFontScale
    {
        get => _store?.GetDouble("player.subtitleFontScale", 1.0) ?? 1.0;
        set => _store?.Set("player.subtitleFontScale", value);
    }

    public static double SubtitleAssScale
    {
        get => _store?.GetDouble("player.subtitleAssScale", 1.0) ?? 1.0;
        set => _store?.Set("player.subtitleAssScale", value);
    }

    public static bool SubtitleTextBold
    {
        get => _store?.GetBool("player.subtitleTextBold", false) ?? false;
        set => _store?.Set("player.subtitleTextBold", value);
    }

    public static double SubtitleTextOutline
    {
        // Clamped to 0..5 when both read and written, so a stored 9 reads back as 5.
        get => Math.Clamp(_store?.GetDouble("player.subtitleTextOutline", DefaultSubtitleTextOutline)
            ?? DefaultSubtitleTextOutline, 0, MaxSubtitleTextOutline);
        set => _store?.Set("player.subtitleTextOutline", Math.Clamp(value, 0, MaxSubtitleTextOutline));
    }

    public static double SubtitleTextShadow
    {
        get => Math.Clamp(_store?.GetDouble("player.subtitleTextShadow", DefaultSubtitleTextShadow)
            ?? DefaultSubtitleTextShadow, 0, MaxSubtitleTextShadow);
        set => _store?.Set("player.subtitleTextShadow", Math.Clamp(value, 0, MaxSubtitleTextShadow));
    }

    public static double SubtitleLift
    {
        // For example, -80 is stored and read as -60.
        get => Math.Clamp(_store?.GetDouble("player.subtitleLift", 0.0) ?? 0.0, MinSubtitleLift, MaxSubtitleLift);
        set => _store?.Set("player.subtitleLift", Math.Clamp(value, MinSubtitleLift, MaxSubtitleLift));
    }

    public static bool SubtitleBelowVideo
    {
        get => _store?.GetBool("player.subtitleBelowVideo", true) ?? true;
        set => _store?.Set("player.subtitleBelowVideo", value);
    }

    public static event Action? GlobalAudioDelayChanged;

    public static int GlobalAudioDelayMs
    {
        // Clamped to -1000..1000 ms both ways; the setter raises GlobalAudioDelayChanged every
        // time, even when no store is set.
        get => Math.Clamp(_store?.GetInt("player.globalAudioDelayMs", 0) ?? 0, -1000, 1000);
        set { _store?.Set("player.globalAudioDelayMs", Math.Clamp(value, -1000, 1000)); GlobalAudioDelayChanged?.Invoke(); }
    }

    public static bool HardwareDecoding
    {
        get => _store?.GetBool("player.hardwareDecoding", true) ?? true;
        set => _store?.Set("player.hardwareDecoding", value);
    }

    public static event Action? DeinterlaceChanged;

    public static bool Deinterlace
    {
        get => _store?.GetBool("player.deinterlace", true) ?? true;
        // Raises DeinterlaceChanged on every set, even when no store is set.
        set { _store?.Set("player.deinterlace", value); DeinterlaceChanged?.Invoke(); }
    }

    public static bool DolbyVisionEnhancementLayer
    {
        get => _store?.GetBool("player.dvEnhancementLayer", true) ?? true;
        set => _store?.Set("player.dvEnhancementLayer", value);
    }

    public static bool MatchDisplayHdr
    {
        get => _store?.GetBool("player.matchDisplayHdr", true) ?? true;
        set => _store?.Set("player.matchDisplayHdr", value);
    }

    public static bool MatchDisplayRate
    {
        get => _store?.GetBool("player.matchDisplayRate", true) ?? true;
        set => _store?.Set("player.matchDisplayRate", value);
    }

    public static bool SeekPreviewThumbnails
    {
        get => _store?.GetBool("player.seekPreviewThumbnails", true) ?? true;
        set => _store?.Set("player.seekPreviewThumbnails", value);
    }

    public static bool ShowLyrics
    {
        get => _store?.GetBool("player.showLyrics", true) ?? true;
        set => _store?.Set("player.showLyrics", value);
    }

    public static long SeekThumbnailCacheMaxBytes
    {
        // A missing, unparsable or non-positive value falls back to 500 MiB.
        get => long.TryParse(_store?.Get("player.seekThumbnailCacheMax", ""), out long v) && v > 0
            ? v
            : 500L * 1024 * 1024;
        set => _store?.Set("player.seekThumbnailCacheMax", value.ToString());
    }

    /// <summary>
    /// Accepted interval values in seconds; 0 is also the fallback.
    /// </summary>
    public static readonly int[] SeekThumbnailIntervalOptions = { 0, 5, 10, 20, 30, 60 };

    public static int SeekThumbnailIntervalSeconds
    {
        get
        {
            int v = _store?.GetInt("player.seekThumbnailInterval", 0) ?? 0;
            // Only values in SeekThumbnailIntervalOptions are accepted on read, so a stored 15
            // reads as 0; the setter stores any value.
            return Array.IndexOf(SeekThumbnailIntervalOptions, v) >= 0 ? v : 0;
        }
        set => _store?.Set("player.seekThumbnailInterval", value);
    }
}
