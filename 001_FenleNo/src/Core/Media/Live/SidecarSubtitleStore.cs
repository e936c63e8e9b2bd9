using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// Generated subtitles kept between runs: a cache entry per video (the cues, the stretches of the
/// timeline they cover, and the validation token of the options they were made with), and the
/// rendering of cues as SRT or ASS for the sidecar file and the live track.
/// </summary>
public static class SidecarSubtitleStore
{
    public static string CacheRoot { get; } = Path.Combine(BackendService.WorkingDirectory, "live-subtitles");

    /// <summary>The options a cached caption was made with, read back from its validation token.</summary>
    public sealed record KeptSettings(string? Spoken, string? Target, LiveSourceMode SourceMode, long SubtitleIndex, bool HasContent);

    /// <summary>One video's cached run.</summary>
    public sealed class CacheEntry
    {
        public string Token { get; set; } = "";
        public List<SubtitleCue> Cues { get; set; } = [];
        /// <summary>Stretches of the timeline already generated, merged, in seconds.</summary>
        public List<double[]> Covered { get; set; } = [];
        public bool Complete { get; set; }
        /// <summary>The timing key and offset the cues' times were stamped with.</summary>
        public string TimingKey { get; set; } = "";
        public double? TimingOffset { get; set; }
    }

    public static bool HasCachedResult(string cacheKey) => Read(cacheKey) is { Cues.Count: > 0 };

    /// <summary>
    /// The options of the cached caption: the token's <c>src=</c> and <c>dst=</c> parts and its
    /// last part, the source key ("audio:1", "sub:3", "ocr:5", "extsub:name").
    /// </summary>
    public static KeptSettings? PeekSettings(string cacheKey)
    {
        if (Read(cacheKey) is not { } entry) return null;
        var parts = entry.Token.Split('|');
        string? Part(string prefix) => parts.FirstOrDefault(p => p.StartsWith(prefix, StringComparison.Ordinal))?[prefix.Length..];
        var sourceKey = parts.Length > 0 ? parts[^1] : "";
        var mode = sourceKey.StartsWith("audio:", StringComparison.Ordinal) ? LiveSourceMode.Audio
            : sourceKey.Contains(':') ? LiveSourceMode.Subtitle : LiveSourceMode.Auto;
        long index = -1;
        if (sourceKey.StartsWith("sub:", StringComparison.Ordinal) || sourceKey.StartsWith("ocr:", StringComparison.Ordinal))
            long.TryParse(sourceKey[4..], NumberStyles.Integer, CultureInfo.InvariantCulture, out index);
        return new KeptSettings(Part("src="), Part("dst="), mode, index, entry.Cues.Count > 0);
    }

    /// <summary>
    /// The cached run for these options, its cues moved by any change of the timing offset since
    /// they were stamped; null when nothing is cached or the options differ.
    /// </summary>
    public static CacheEntry? Load(string cacheKey, string validationToken, string timingKey, double timingOffset)
    {
        if (Read(cacheKey) is not { } entry || entry.Token != validationToken) return null;
        if (LiveTiming.CacheShift(entry.TimingKey, entry.TimingOffset, timingKey, timingOffset) is { } shift)
        {
            entry.Cues = entry.Cues.Select(c => c with { Start = Math.Max(0, c.Start - shift), End = Math.Max(0, c.End - shift) }).ToList();
            entry.TimingOffset = timingOffset;
        }
        return entry;
    }

    public static void Save(string cacheKey, CacheEntry entry)
    {
        try
        {
            Directory.CreateDirectory(CacheRoot);
            File.WriteAllText(PathFor(cacheKey), JsonSerializer.Serialize(entry));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            MediaLog.Write($"[live] cache write failed: {ex.Message}");
        }
    }

    /// <summary>Drops the cached cues; <paramref name="forgetSettings"/> drops the whole entry, options and all.</summary>
    public static void ClearCache(string cacheKey, bool forgetSettings)
    {
        if (forgetSettings)
        {
            try { File.Delete(PathFor(cacheKey)); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            return;
        }
        if (Read(cacheKey) is { } entry)
        {
            entry.Cues = [];
            entry.Covered = [];
            entry.Complete = false;
            Save(cacheKey, entry);
        }
    }

    /// <summary>The sidecar's file name: "Film.en.srt", named so players pick it up with its language.</summary>
    public static string FileName(SidecarConfig config) =>
        $"{config.BaseName}.{config.TargetLanguage}.{(config.Format == LiveOutputFormat.Ass ? "ass" : "srt")}";

    /// <summary>The sidecar's content (UTF-8), with the model credit as a first cue when there is one.</summary>
    public static byte[] Render(IReadOnlyList<SubtitleCue> cues, SidecarConfig config)
    {
        var all = cues.OrderBy(c => c.Start).ToList();
        if (config.ModelCredit is { Length: > 0 } credit)
            all.Insert(0, new SubtitleCue(config.CreditStart, config.CreditStart + 5, credit, ""));
        var sb = new StringBuilder();
        if (config.Format == LiveOutputFormat.Ass)
        {
            sb.Append(AssHeader(config.DualLanguage, true));
            foreach (var c in all)
            {
                sb.Append("Dialogue: 0,").Append(AssTimestamp(c.Start)).Append(',').Append(AssTimestamp(c.End));
                if (config.DualLanguage && c.Source.Length > 0)
                    sb.Append(",Target,,0,0,0,,{\\rTarget}").Append(EscapeAss(c.Text)).Append("\\N{\\rSpoken}").Append(EscapeAss(c.Source));
                else
                    sb.Append(config.DualLanguage ? ",Target,,0,0,0,," : ",Default,,0,0,0,,").Append(EscapeAss(c.Text));
                sb.Append('\n');
            }
        }
        else
        {
            for (int i = 0; i < all.Count; i++)
            {
                sb.Append(i + 1).Append('\n')
                  .Append(SrtTimestamp(all[i].Start)).Append(" --> ").Append(SrtTimestamp(all[i].End)).Append('\n')
                  .Append(all[i].Text.Replace("\r", "")).Append("\n\n");
            }
        }
        return new UTF8Encoding(false).GetBytes(sb.ToString());
    }

    /// <summary>The [Script Info], styles and [Events] header; dual adds the Target and Spoken styles.</summary>
    /// <param name="sidecar">For a saved file rather than the live track: the script is titled.</param>
    public static string AssHeader(bool dual, bool sidecar)
    {
        var sb = new StringBuilder("[Script Info]\n");
        if (sidecar) sb.Append("Title: FenleNo AI subtitles\n");
        sb.Append("ScriptType: v4.00+\nPlayResX: 1920\nPlayResY: 1080\nWrapStyle: 0\nScaledBorderAndShadow: yes\n\n")
          .Append("[V4+ Styles]\n")
          .Append("Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding\n")
          .Append("Style: Default,Arial,64,&H00FFFFFF,&H000000FF,&H00000000,&H80000000,0,0,0,0,100,100,0,0,1,3,1,2,60,60,50,1\n");
        if (dual)
        {
            sb.Append("Style: Target,Arial,64,&H00FFFFFF,&H000000FF,&H00000000,&H80000000,0,0,0,0,100,100,0,0,1,3,1,2,60,60,50,1\n")
              .Append("Style: Spoken,Arial,44,&H00C8C8C8,&H000000FF,&H00000000,&H80000000,0,0,0,0,100,100,0,0,1,2,1,2,60,60,50,1\n");
        }
        sb.Append("\n[Events]\nFormat: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text\n");
        return sb.ToString();
    }

    /// <summary>ASS time, H:MM:SS.cc.</summary>
    public static string AssTimestamp(double seconds)
    {
        var cs = (long)Math.Round(Math.Max(0, seconds) * 100);
        return string.Create(CultureInfo.InvariantCulture, $"{cs / 360000}:{cs / 6000 % 60:00}:{cs / 100 % 60:00}.{cs % 100:00}");
    }

    /// <summary>Text made safe for an ASS Dialogue line: braces can't open override blocks, line breaks become \N.</summary>
    public static string EscapeAss(string text) =>
        text.Replace("\r", "").Replace("{", "\\{").Replace("}", "\\}").Replace("\n", "\\N");

    private static string SrtTimestamp(double seconds)
    {
        var ms = (long)Math.Round(Math.Max(0, seconds) * 1000);
        return string.Create(CultureInfo.InvariantCulture, $"{ms / 3600000:00}:{ms / 60000 % 60:00}:{ms / 1000 % 60:00},{ms % 1000:000}");
    }

    private static CacheEntry? Read(string cacheKey)
    {
        try
        {
            var path = PathFor(cacheKey);
            return File.Exists(path) ? JsonSerializer.Deserialize<CacheEntry>(File.ReadAllText(path)) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    private static string PathFor(string cacheKey) =>
        Path.Combine(CacheRoot, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(cacheKey)))[..32] + ".json");
}
