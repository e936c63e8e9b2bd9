/*
 * Opens a source in a separate paused HeadlessMpv with no audio output, waits for the file to
 * load, then reads its duration and track list into a Result. Inspect returns null on every
 * failure: load command rejected, end or shutdown before load, the 60-second limit, cancellation,
 * or any exception. Callers therefore get either a full Result or nothing. The instance is
 * disposed when Inspect returns.
 */
using System.Threading;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live.Producers;

/// <summary>
/// Pre-start probe: loads the source in a throwaway offline mpv and reports
/// duration + stream layout.
/// </summary>
internal static class MediaProbe
{
    /// <summary>
    /// The ids are mpv track ids. When HasAudio is false, AudioTrackId holds 0, not -1.
    /// </summary>
    public sealed class Result
    {
        public double Duration { get; init; }
        public bool HasAudio { get; init; }
        public int AudioTrackId { get; init; }
        public string? AudioLanguage { get; init; }
        /// <summary>First text-format subtitle, -1 if none.</summary>
        public int TextSubtitleTrackId { get; init; } = -1;
        public string? TextSubtitleLanguage { get; init; }
        /// <summary>First bitmap-only subtitle, -1 if none.</summary>
        public int BitmapSubtitleTrackId { get; init; } = -1;
        public string? BitmapSubtitleLanguage { get; init; }
    }

    /// <summary>
    /// Subtitle codec names, matched case-insensitively, that mark a track as image-based. Any
    /// other subtitle codec, including an empty or unreadable one, counts as text.
    /// </summary>
    private static readonly HashSet<string> BitmapCodecs = new(StringComparer.OrdinalIgnoreCase)
    {
        "hdmv_pgs_subtitle", "pgs", "dvd_subtitle", "dvdsub", "vobsub", "dvb_subtitle", "xsub"
    };

    public static Result? Inspect(string url, CancellationToken ct = default)
    {
        try
        {
            var options = HeadlessMpv.BaseOptions();
            // The null untimed audio output avoids opening a device, and pause stops playback from
            // running ahead. keep-open keeps the file from ending. sub-auto off means only the
            // source's own tracks appear in track-list.
            options.AddRange(new[]
            {
                new KeyValuePair<string, string>("ao", "null"),
                new KeyValuePair<string, string>("ao-null-untimed", "yes"),
                new KeyValuePair<string, string>("pause", "yes"),
                new KeyValuePair<string, string>("keep-open", "always"),
                new KeyValuePair<string, string>("sub-auto", "no"),
            });

            using var mpv = new HeadlessMpv(options);
            if (!mpv.LoadFile(url)) return null;

            // Each Pump waits at most 0.2 s, so cancellation or the deadline is noticed within
            // about that time.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            bool loaded = false;
            while (!ct.IsCancellationRequested && DateTime.UtcNow < deadline)
            {
                var ev = mpv.Pump(0.2, out _);
                if (ev == HeadlessMpv.Pumped.FileLoaded) { loaded = true; break; }
                if (ev == HeadlessMpv.Pumped.EndOfFile || ev == HeadlessMpv.Pumped.Shutdown) return null;
            }
            if (!loaded) return null;

            double duration = mpv.GetDouble("duration");
            int count = (int)mpv.GetInt("track-list/count");

            int audioId = -1;
            string? audioLang = null;
            int textSubId = -1;
            string? textSubLang = null;
            int bitmapSubId = -1;
            string? bitmapSubLang = null;
            // The first track of each kind, in list order, wins. Later tracks of the same kind are
            // ignored.
            for (int i = 0; i < count; i++)
            {
                string? type = mpv.GetString($"track-list/{i}/type");
                int id = (int)mpv.GetInt($"track-list/{i}/id", -1);
                // Tracks whose id cannot be read are skipped rather than recorded as -1.
                if (id < 0) continue;

                switch (type)
                {
                    case "audio":
                        if (audioId < 0) { audioId = id; audioLang = mpv.GetString($"track-list/{i}/lang"); }
                        break;
                    case "sub":
                    {
                        string codec = mpv.GetString($"track-list/{i}/codec") ?? "";
                        if (BitmapCodecs.Contains(codec))
                        {
                            if (bitmapSubId < 0) { bitmapSubId = id; bitmapSubLang = mpv.GetString($"track-list/{i}/lang"); }
                        }
                        else if (textSubId < 0)
                        {
                            textSubId = id; textSubLang = mpv.GetString($"track-list/{i}/lang");
                        }
                        break;
                    }
                }
            }

            // F0 rounds the duration to whole seconds, for the log only.
            MediaLog.Write($"[live] probe dur={duration:F0}s audio={audioId} sub={textSubId} bitmap-sub={bitmapSubId}");
            return new Result
            {
                Duration = duration,
                HasAudio = audioId >= 0,
                AudioTrackId = Math.Max(0, audioId),
                AudioLanguage = audioLang,
                TextSubtitleTrackId = textSubId,
                TextSubtitleLanguage = textSubLang,
                BitmapSubtitleTrackId = bitmapSubId,
                BitmapSubtitleLanguage = bitmapSubLang,
            };
        }
        catch (Exception ex)
        {
            MediaLog.Write("[live] probe failed: " + ex.Message);
            return null;
        }
    }
}
