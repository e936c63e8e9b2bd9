/*
 * Builds short display strings for a media item's video and audio details and for its external
 * provider links. Each helper maps one raw value, such as pixel size, video range, codec name,
 * frame rate, bit rate or sample rate, to a label. A helper returns null when there is nothing
 * meaningful to show. VideoSummary combines the resolution, HDR and codec labels into one line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FenleNo.Core.MediaClient;

// Drop the unknown field instead of labelling it "Unknown".
public static class MediaVideoLabels
{
    // Smaller side governs orientation too, so a portrait 2160x3840 clip reads as 4K.
    public static string? Resolution(int width, int height)
    {
        // Thresholds are checked from largest to smallest and the first match wins. For example,
        // 1920x800 has a long side of 1920 and gives FHD, while 0x0 falls through to the long-side
        // check and gives null.
        var longSide = Math.Max(width, height);
        var shortSide = Math.Min(width, height);

        if (longSide >= 7680 || shortSide >= 4320) return "8K";
        if (longSide >= 3840 || shortSide >= 2160) return "4K";
        if (longSide >= 2560 || shortSide >= 1440) return "QHD";
        if (longSide >= 1920 || shortSide >= 1080) return "FHD";
        if (longSide >= 1280 || shortSide >= 720) return "HD";
        if (longSide <= 0) return null;
        return "SD";
    }

    // HLG is matched before generic "hdr".
    public static string? Hdr(string? range)
    {
        var value = (range ?? "").ToLowerInvariant();
        if (value.Length == 0) return null;

        // Order matters because these are substring tests: "hdr10+" also contains "hdr10", so
        // HDR10+ must be tested first.
        if (value.Contains("dovi") || value.Contains("dolby")) return "Dolby Vision";
        if (value.Contains("hdr10+") || value.Contains("hdr10plus")) return "HDR10+";
        if (value.Contains("hdr10")) return "HDR10";
        if (value.Contains("hlg")) return "HLG";
        if (value.Contains("hdr")) return "HDR";
        return null;
    }

    public static string? Codec(string? codec)
    {
        var value = (codec ?? "").ToLowerInvariant();
        if (value.Length == 0) return null;

        // Codecs not listed fall through upper-cased, so "prores" is shown as "PRORES".
        return value switch
        {
            "hevc" or "h265" or "x265" => "HEVC",
            "h264" or "x264" or "avc" => "H.264",
            "av1" => "AV1",
            "vp9" => "VP9",
            "vp8" => "VP8",
            "vc-1" or "vc1" => "VC-1",
            "mpeg2video" or "mpeg2" => "MPEG-2",
            "mpeg4" => "MPEG-4",
            _ => value.ToUpperInvariant()
        };
    }

    // Joined with " · ".
    public static string? VideoSummary(MediaStreamInfo? stream)
    {
        if (stream is null) return null;

        var parts = new List<string>();
        // Resolution is added only when both dimensions are positive. HDR and codec are added
        // independently, so a stream with only a codec still yields a one-part summary.
        if (stream.Width is { } width && width > 0 &&
            stream.Height is { } height && height > 0 &&
            Resolution(width, height) is { } resolution)
        {
            parts.Add(resolution);
        }
        if (Hdr(stream.VideoRange) is { } hdr) parts.Add(hdr);
        if (Codec(stream.Codec) is { } codec) parts.Add(codec);

        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }

    // AverageFrameRate wins over RealFrameRate when present.
    public static string? FrameRate(MediaStreamInfo stream)
    {
        var rate = stream.AverageFrameRate ?? stream.RealFrameRate;
        if (rate is not > 0) return null;
        var value = rate.Value;
        // Uses three decimals in the current culture: 23.976 gives "23.976 fps", with a comma
        // separator under some locales.
        return string.Create(CultureInfo.CurrentCulture, $"{value:0.000} fps");
    }

    public static string? BitRate(MediaStreamInfo stream)
    {
        if (stream.BitRate is not > 0) return null;
        var value = stream.BitRate.Value;
        // Below one million the kbps form is used, so 850,000 gives "850 kbps", while 12,400,000
        // gives "12.4 Mbps".
        return value < 1_000_000
            ? $"{value / 1000} kbps"
            : string.Create(CultureInfo.CurrentCulture, $"{value / 1_000_000.0:0.0} Mbps");
    }

    public static string? SampleRate(MediaStreamInfo stream)
    {
        return stream.SampleRate is > 0 ? $"{stream.SampleRate} Hz" : null;
    }

    // One row per provider the server actually returned an id for; absent keys are omitted rather
    // than rendered as dead links. TMDB's path segment depends on the item kind.
    public static List<(string Label, string Uri)> ProviderLinks(
        Dictionary<string, string>? ids,
        string itemType)
    {
        var result = new List<(string, string)>();
        if (ids is null || ids.Count == 0) return result;

        // Keys match case-insensitively. A missing key yields the default pair, whose null Value
        // fails the length pattern, so absent and empty ids both give null.
        string? Pick(string key) => ids.FirstOrDefault(kv =>
            string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)).Value is { Length: > 0 } v
                ? v
                : null;

        if (Pick("Imdb") is { } imdb) result.Add(("IMDb", $"https://www.imdb.com/title/{imdb}/"));
        if (Pick("Tmdb") is { } tmdb)
        {
            // Only the exact item types Series, Season and Episode map to the tv path; every other
            // type, including unknown ones, uses movie.
            var kind = itemType is "Series" or "Season" or "Episode" ? "tv" : "movie";
            result.Add(("TheMovieDB", $"https://www.themoviedb.org/{kind}/{tmdb}"));
        }
        if (Pick("Tvdb") is { } tvdb) result.Add(("TheTVDB", $"https://thetvdb.com/?id={tvdb}&tab=series"));
        if (Pick("Trakt") is { } trakt) result.Add(("Trakt", $"https://trakt.tv/movies/{trakt}"));
        return result;
    }
}
