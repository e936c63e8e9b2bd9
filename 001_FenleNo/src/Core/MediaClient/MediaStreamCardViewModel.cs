using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// One typed metadata row inside the media-source sheet. Values stay inert text.
/// </summary>
public sealed record MediaStreamRow(string Key, string Value);

/// <summary>
/// One stream card in the media-source sheet. A video stream lists its codec, profile,
/// level, resolution, aspect, frame rate, bit rate, range, primaries, bit depth and pixel
/// format; an audio stream its title, language, codec, layout, channels, bit rate, sample
/// rate and bit depth; a subtitle stream its title, language, codec and forced/external
/// flags.
/// <para>
/// Built into bindable typed value rows (key/value pairs) and a type label/glyph. A "field"
/// with no value is omitted entirely rather than rendered empty.
/// </para>
/// </summary>
public sealed class MediaStreamCardViewModel
{
    /// <summary>"Video"/"Audio"/"Subtitle" — shown as the card's heading.</summary>
    public required string TypeLabel { get; init; }

    /// <summary>Segoe Fluent Icons glyph for the card's type (video/audio/subtitle).</summary>
    public required string Glyph { get; init; }

    /// <summary>Typed key/value rows for this stream.</summary>
    public required List<MediaStreamRow> Rows { get; init; }

    /// <summary>
    /// A screen-reader name for the whole card: every typed row as one comma-joined
    /// string.
    /// </summary>
    public string AutomationName =>
        $"{TypeLabel}: {string.Join(", ", Rows.Select(r => $"{r.Key} {r.Value}"))}";

    public static MediaStreamCardViewModel From(MediaStreamInfo stream)
    {
        var rows = new List<MediaStreamRow>();
        // DisplayTitle is preferred over Title; only the audio and subtitle cards use it.
        var displayTitle = stream.DisplayTitle ?? stream.Title;

        // Type is matched case-sensitively, and any value other than "Video" or "Audio", including
        // null, is built as a subtitle card.
        switch (stream.Type)
        {
            case "Video":
                Add("Media_StreamCodec", MediaVideoLabels.Codec(stream.Codec));
                Add("Media_StreamProfile", stream.Profile);
                // A zero or negative level is omitted, and the int cast drops any fractional part.
                if (stream.Level is { } level and > 0)
                    Add("Media_StreamLevel", ((int)level).ToString());
                // Both sides must be positive; 1920 and 1080 render as "1920×1080".
                if (stream.Width is { } width and > 0 && stream.Height is { } height and > 0)
                    Add("Media_StreamResolution", $"{width}×{height}");
                Add("Media_StreamAspect", stream.AspectRatio);
                Add("Media_StreamFrameRate", MediaVideoLabels.FrameRate(stream));
                Add("Media_StreamBitRate", MediaVideoLabels.BitRate(stream));
                Add("Media_StreamRange", stream.VideoRange);
                Add("Media_StreamPrimaries", stream.ColorPrimaries);
                // Any present depth is shown, including 0; only null is omitted.
                if (stream.BitDepth is { } depth) Add("Media_StreamBitDepth", $"{depth}-bit");
                Add("Media_StreamPixelFormat", stream.PixelFormat);
                break;
            case "Audio":
                Add("Media_StreamTitle", displayTitle);
                Add("Media_StreamLanguage", stream.Language);
                // ToUpperInvariant gives "AAC" from "aac" in every culture.
                Add("Media_StreamCodec", stream.Codec?.ToUpperInvariant());
                Add("Media_StreamLayout", stream.ChannelLayout);
                if (stream.Channels is { } channels) Add("Media_StreamChannels", $"{channels} ch");
                Add("Media_StreamBitRate", MediaVideoLabels.BitRate(stream));
                Add("Media_StreamSampleRate", MediaVideoLabels.SampleRate(stream));
                if (stream.BitDepth is { } audioDepth) Add("Media_StreamBitDepth", $"{audioDepth}-bit");
                break;
            default: // "Subtitle" — the shared subset plus its forced/external flags
                Add("Media_StreamTitle", displayTitle);
                Add("Media_StreamLanguage", stream.Language);
                Add("Media_StreamCodec", stream.Codec?.ToUpperInvariant());
                // Only true adds a row; false and null are both omitted.
                if (stream.IsForced == true) Add("Media_StreamForced", Loc.T("Common_Yes"));
                if (stream.IsExternal == true) Add("Media_StreamExternal", Loc.T("Common_Yes"));
                break;
        }

        // The default flag applies to every stream type and always comes last.
        if (stream.IsDefault == true) Add("Media_StreamDefault", Loc.T("Common_Yes"));

        // The label and glyph follow the same fallback as the switch: anything not video or audio
        // counts as a subtitle.
        return new MediaStreamCardViewModel
        {
            TypeLabel = stream.Type switch
            {
                "Video" => Loc.T("Media_StreamVideo"),
                "Audio" => Loc.T("Media_StreamAudio"),
                _ => Loc.T("Media_StreamSubtitle"),
            },
            Glyph = stream.Type switch { "Video" => "\uE8B2", "Audio" => "\uE8D6", _ => "\uED1E" },
            Rows = rows,
        };

        void Add(string key, string? value)
        {
            // Null or empty values produce no row, and the key is localized when the row is
            // created.
            if (value is { Length: > 0 })
                rows.Add(new MediaStreamRow(Loc.T(key), value));
        }
    }
}
