using FenleNo.Core.Services;

namespace FenleNo.Media;

// Stream descriptions used by the player UI.

/// <summary>An audio stream.</summary>
public sealed class AudioTrackInfo
{
    /// <summary>
    /// This id is matched against the engine's selected audio id when choosing the badge codec.
    /// DemuxerId is a separate numbering.
    /// </summary>
    public required long Id { get; init; }
    /// <summary>The demuxer's own track number; -1 when unknown.</summary>
    public long DemuxerId { get; init; } = -1;
    public string Codec { get; init; } = "";
    public long Channels { get; init; }
    public string? Layout { get; init; }

    public string? Language { get; init; }

    public string? Title { get; init; }

    public long SampleRate { get; init; }
    public long Bitrate { get; init; }
    public bool Selected { get; set; }

    /// <summary>Whether the codec is a bit-perfect one.</summary>
    public bool IsLossless
    {
        get
        {
            // These are exact lowercase names, not substrings. "dtshd_ma" qualifies, plain "dts"
            // or "pcm_f32le" do not, and the empty default is false.
            return Codec.ToLowerInvariant() is "flac" or "alac" or "truehd" or "mlp"
                or "tak" or "ape" or "dtshd_ma"
                or "pcm_s16le" or "pcm_s24le" or "pcm_s32le" or "pcm_bluray" or "pcm_dvd"
                or "wavpack";
        }
    }

    // Language is a bare three-letter code from the container; naming it is
    // the difference between "deu" and "German" in a 40-stream Bluray remux.
    // The channel count rides along because it's the actionable fact when
    // choosing between two same-language tracks, all-uppercase codec like the
    // file-info row.
    public string Display
    {
        get
        {
            // The order is language, title, codec, channels. Example: a language, no title, codec
            // "truehd" and 8 channels give the described language · TRUEHD · 7.1. With nothing
            // known the label falls back to "#" plus the id, so it is never empty.
            List<string> parts = [];
            if (!string.IsNullOrEmpty(Language))
                parts.Add(Core.Media.Live.LiveLanguages.DisplayName(Language));
            if (!string.IsNullOrEmpty(Title))
                parts.Add(Title);
            if (!string.IsNullOrEmpty(Codec))
                parts.Add(Codec.ToUpperInvariant());
            if (Channels > 0)
                parts.Add(ChannelLabel(Channels));
            return parts.Count > 0 ? string.Join(" · ", parts) : $"#{Id}";
        }
    }

    /// <summary>
    /// The label goes by count only and ignores Layout, so 6 channels always read 5.1 and a
    /// 3-channel track reads "3ch".
    /// </summary>
    private static string ChannelLabel(long channels) => channels switch
    {
        1 => "Mono",
        2 => "Stereo",
        6 => "5.1",
        7 => "6.1",
        8 => "7.1",
        _ => $"{channels}ch",
    };
}

/// <summary>A video track. <see cref="DolbyVisionProfile"/> is set when the
/// source carried Dolby Vision metadata.</summary>
public sealed class VideoTrackInfo
{
    public required long Id { get; init; }
    public string Codec { get; init; } = "";
    public string? Title { get; init; }

    public string? Language { get; init; }

    public long Width { get; init; }
    public long Height { get; init; }
    public bool Selected { get; set; }

    /// <summary>Dolby Vision profile; 0 when the track carries no DV
    /// signature.</summary>
    public long DolbyVisionProfile { get; init; }

    public string Display
    {
        get
        {
            // Title leads here, while audio and subtitles lead with language. The size is shown
            // only when both sides are positive.
            List<string> parts = [];
            if (!string.IsNullOrEmpty(Title))
                parts.Add(Title);
            if (!string.IsNullOrEmpty(Language))
                parts.Add(Core.Media.Live.LiveLanguages.DisplayName(Language));
            if (Width > 0 && Height > 0)
                parts.Add($"{Width}×{Height}");
            if (!string.IsNullOrEmpty(Codec))
                parts.Add(Codec.ToUpperInvariant());
            return parts.Count > 0 ? string.Join(" · ", parts) : $"#{Id}";
        }
    }
}

/// <summary>A subtitle stream.</summary>
public sealed class SubtitleTrackInfo
{
    public required long Id { get; init; }
    public string Codec { get; init; } = "";
    public long DemuxerId { get; init; } = -1;

    public string? Language { get; init; }

    public string? Title { get; init; }
    public bool IsExternal { get; init; }
    public string? ExternalFilename { get; init; }
    public bool IsForced { get; init; }
    public bool IsDefault { get; init; }
    public bool Selected { get; set; }

    /// <summary>
    /// This is a case-insensitive substring test, so "hdmv_pgs_subtitle" counts as bitmap.
    /// FormatName checks it before any text format.
    /// </summary>
    public bool IsBitmap => Codec.Contains("pgs", StringComparison.OrdinalIgnoreCase) ||
                            Codec.Contains("dvd_sub", StringComparison.OrdinalIgnoreCase) ||
                            Codec.Contains("dvdsub", StringComparison.OrdinalIgnoreCase) ||
                            Codec.Contains("dvb_sub", StringComparison.OrdinalIgnoreCase) ||
                            Codec.Contains("xsub", StringComparison.OrdinalIgnoreCase);

    public string Display
    {
        get
        {
            // A title beats the external filename. The codec is shown only when neither a language
            // nor a name is present, so a language-only track reads without its format; Detail
            // carries it.
            List<string> parts = [];
            if (!string.IsNullOrEmpty(Language))
                parts.Add(Core.Media.Live.LiveLanguages.DisplayName(Language));
            if (!string.IsNullOrEmpty(Title))
                parts.Add(Title);
            else if (IsExternal && !string.IsNullOrEmpty(ExternalFilename))
                parts.Add(Path.GetFileName(ExternalFilename));
            if (parts.Count == 0 && !string.IsNullOrEmpty(Codec))
                parts.Add(Codec.ToUpperInvariant());
            return parts.Count > 0 ? string.Join(" · ", parts) : $"#{Id}";
        }
    }

    /// <summary>Picker row's second line: the format plus the forced and
    /// default flags.</summary>
    public string Detail
    {
        get
        {
            // FormatName always comes first, so Detail is never empty; an unrecognized or empty
            // codec reads as Text.
            List<string> parts = [FormatName];
            if (IsForced)
                parts.Add("Forced");
            if (IsDefault)
                parts.Add("Default");
            return string.Join(" • ", parts);
        }
    }

    private string FormatName
    {
        get
        {
            if (IsBitmap)
                return "Bitmap";
            string c = Codec.ToUpperInvariant();
            // ASS/SSA is tested before SRT and VTT, and the first substring hit wins.
            if (c.Contains("ASS") || c.Contains("SSA"))
                return "ASS/SSA";
            if (c.Contains("SUBRIP") || c.Contains("SRT"))
                return "SRT";
            if (c.Contains("VTT"))
                return "VTT";
            return "Text";
        }
    }
}

/// <summary>A chapter marker on the timeline.</summary>
public sealed class ChapterInfo
{
    public required int Index { get; init; }
    public string? Title { get; init; }
    public double Start { get; init; }
    public string Display
    {
        get
        {
            // Index is zero-based but the label is one-based, so Index 0 reads "1.".
            if (!string.IsNullOrEmpty(Title))
                return $"{Index + 1}. {Title}  ·  {PlayerEngine.FormatTime(Start)}";
            return $"{Index + 1}. {PlayerEngine.FormatTime(Start)}";
        }
    }
}

/// <summary>A playlist entry — a media file in the playback queue, with its
/// display title when one is known.</summary>
public sealed class PlaylistEntryInfo
{
    public required int Index { get; init; }

    /// <summary>The media's path or URL, exactly as handed to <c>loadfile</c>.</summary>
    public string Filename { get; init; } = "";

    public string? Title { get; init; }

    public bool IsCurrent { get; set; }

    /// <summary>Picker-row text: the display title when there is one,
    /// otherwise the last segment of the filename with trailing slashes
    /// trimmed.</summary>
    public string Display => string.IsNullOrEmpty(Title)
        ? Path.GetFileName(Filename.TrimEnd('/', '\\'))
        : Title;
}
