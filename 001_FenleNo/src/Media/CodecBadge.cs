using FenleNo.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace FenleNo.Media;

/// <summary>One pill in the playing-file info row (HDR, 4K, codec). It shows
/// just the facts that inform the transcode/direct-play decision, taken from
/// the file itself.</summary>
/// <param name="Text">Pill text (e.g. "HDR10", "4K", "AV1", "TrueHD").</param>
/// <param name="Style">Which color treatment to paint.</param>
public sealed record CodecBadge(string Text, CodecBadgeStyle Style);

/// <summary>Color treatment for a <see cref="CodecBadge"/> pill.</summary>
public enum CodecBadgeStyle
{
    Hdr10,
    Hdr10Plus,
    Hlg,
    DolbyVision,
    Resolution,
    Codec,
    DirectStream,
}

/// <summary>Builds the info-row badges for the current file from state
/// <see cref="PlayerEngine"/> already holds — zero extra mpv work, the
/// properties were resolved when the file was (re)opened.</summary>
internal static class PlayerCodecBadges
{
    /// <summary>
    /// Each step in Build adds at most one badge, and the list is built in priority order, so any
    /// trim below removes pills from the end.
    /// </summary>
    private const int MaxBadges = 5;

    public static List<CodecBadge> Build(PlayerEngine engine)
    {
        List<CodecBadge> badges = new();

        // This is added first, so it is always kept when the list is trimmed to MaxBadges.
        if (engine.Source?.IsDirectStream == true)
        {
            // Original bytes, no transcode. Without the badge the user can't
            // tell a stream is playing "as the file is".
            badges.Add(new CodecBadge(Loc.T("Media_BadgeDirect"), CodecBadgeStyle.DirectStream));
        }

        if (!string.IsNullOrEmpty(engine.HdrFormat))
        {
            // Only exact "HLG" and "HDR10+", and a case-sensitive "DOLBY VISION" prefix, get their
            // own colors. Any other non-empty format, known or not, is painted as HDR10 but keeps
            // its own text.
            badges.Add(new CodecBadge(engine.HdrFormat, engine.HdrFormat switch
            {
                "HLG" => CodecBadgeStyle.Hlg,
                "HDR10+" => CodecBadgeStyle.Hdr10Plus,
                _ when engine.HdrFormat.StartsWith("DOLBY VISION", StringComparison.Ordinal)
                    => CodecBadgeStyle.DolbyVision,
                _ => CodecBadgeStyle.Hdr10,
            }));
        }

        // The thresholds test pixel area, not width, so a letterboxed frame can miss them.
        // 3840×2160 = 8,294,400 px gets 4K, but 3840×1600 = 6,144,000 gets nothing. 7680×4320 =
        // 33,177,600 gets 8K. A zero dimension gives no badge.
        long pixels = engine.VideoWidth * engine.VideoHeight;
        if (pixels >= 28000000L) // 8K: at least 28M px
            badges.Add(new CodecBadge("8K", CodecBadgeStyle.Resolution));
        else if (pixels >= 7500000L) // 4K: at least 7.5M px
            badges.Add(new CodecBadge("4K", CodecBadgeStyle.Resolution));

        string? videoLabel = VideoCodecLabel(engine.VideoCodec);
        if (videoLabel is not null)
            badges.Add(new CodecBadge(videoLabel, CodecBadgeStyle.Codec));

        string? audioLabel = AudioCodecLabel(engine);
        if (audioLabel is not null)
            badges.Add(new CodecBadge(audioLabel, CodecBadgeStyle.Codec));

        // Trimming keeps the head of the list, so the audio pill is dropped first, then the video
        // codec.
        return badges.Count <= MaxBadges ? badges : badges.GetRange(0, MaxBadges);
    }

    /// <summary>
    /// Tests run on the normalized name in this order, so "h.265" and "H-265" both reach the H265
    /// check. A null or empty codec yields no pill.
    /// </summary>
    private static string? VideoCodecLabel(string codec)
    {
        string n = Normalize(codec);
        return n switch
        {
            _ when n.Contains("HEVC") || n.Contains("H265") => "HEVC",
            _ when n.Contains("AV1") => "AV1",
            _ when n.Contains("VVC") || n.Contains("H266") => "VVC",
            _ when n.Contains("VP9") => "VP9",
            _ when n.Contains("AVS3") => "AVS3",
            // H.264/MPEG-2 are what nearly everything is, so pilling them adds
            // noise, not information.
            _ => null,
        };
    }

    private static string? AudioCodecLabel(PlayerEngine engine)
    {
        // The selected track's codec takes precedence over the engine-wide one. With no matching
        // track the channel count is 0, so the fallback can still yield TRUEHD or DTS-HD but never
        // ATMOS.
        AudioTrackInfo? track = engine.AudioTracks.FirstOrDefault(t => t.Id == engine.SelectedAudioId);
        string n = Normalize(track?.Codec ?? engine.AudioCodec);
        long channels = track?.Channels ?? 0;

        return n switch
        {
            // TrueHD carrying Atmos is advertised by its channel count — the
            // wording an AVR display uses. At 6 channels or fewer it's plain lossless.
            _ when n.Contains("TRUEHD") || n.Contains("MLP") => channels > 6 ? "ATMOS" : "TRUEHD",
            // Dolby Digital Plus with more than 5.1 is almost always Atmos
            // (JOC), which mpv doesn't name separately from the track codec.
            _ when n.Contains("EAC3") && channels > 6 => "ATMOS",
            _ when n.Contains("DTSHDMA") || n.Contains("DTSHD") || n.Contains("DTSX") => "DTS-HD",
            // Stereo/ordinary tracks aren't worth a pill.
            _ => null,
        };
    }

    /// <summary>Strips separators so "dts-hd-ma" and "DTSHDMA" match alike.</summary>
    private static string Normalize(string raw)
        => (raw ?? "").ToUpperInvariant().Replace(" ", "").Replace("-", "").Replace("_", "")
            .Replace(".", "");

    public static Border CreatePill(CodecBadge badge)
    {
        (Brush bg, Brush fg, Brush? border) = Palette(badge.Style);
        // A null border brush means zero thickness, so only the default (Codec) style draws an
        // outline.
        return new Border
        {
            Padding = new Thickness(8, 2, 8, 3),
            CornerRadius = new CornerRadius(5),
            Background = bg,
            BorderThickness = new Thickness(border is null ? 0 : 1),
            BorderBrush = border,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = badge.Text,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = fg,
            },
        };
    }

    /// <summary>Rebuilds <paramref name="row"/>, hiding it when there are no
    /// badges.</summary>
    public static void Render(Panel row, IReadOnlyList<CodecBadge> badges)
    {
        // Clearing first makes a re-render replace the pills rather than append to them. An empty
        // list also leaves the row with an empty accessible name.
        row.Children.Clear();
        foreach (CodecBadge badge in badges)
            row.Children.Add(CreatePill(badge));
        row.Visibility = badges.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // One accessible name for the whole row — without it Narrator reads
        // the decorative pills one label at a time with no shared context
        AutomationProperties.SetName(row, string.Join(", ", badges.Select(b => b.Text)));
    }

    private static (Brush Background, Brush Foreground, Brush? Border) Palette(CodecBadgeStyle style)
    {
        static Windows.UI.Color Rgb(byte r, byte g, byte b) => Windows.UI.Color.FromArgb(255, r, g, b);
        static SolidColorBrush Solid(Windows.UI.Color color) => new(color);
        static LinearGradientBrush Ramp(Windows.UI.Color start, Windows.UI.Color end) => new()
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 0),
            GradientStops =
            {
                new GradientStop { Color = start, Offset = 0 },
                new GradientStop { Color = end, Offset = 1 },
            },
        };

        SolidColorBrush white = Solid(Colors.White);
        // Codec and any other unlisted style use the default: white at alpha 26 (about 10%) with a
        // white border at alpha 89 (about 35%).
        return style switch
        {
            CodecBadgeStyle.Hdr10 => (Solid(Rgb(251, 191, 36)), Solid(Rgb(31, 19, 0)), null),
            CodecBadgeStyle.Hdr10Plus => (Solid(Rgb(245, 158, 11)), Solid(Rgb(31, 19, 0)), null),
            CodecBadgeStyle.Hlg => (Solid(Rgb(132, 204, 22)), Solid(Rgb(10, 23, 0)), null),
            // Blue-to-purple left-right gradient
            CodecBadgeStyle.DolbyVision => (Ramp(Rgb(0, 70, 173), Rgb(123, 44, 191)), white, null),
            // Dark blue text on a white ground
            CodecBadgeStyle.Resolution => (white, Solid(Rgb(28, 73, 102)), null),
            // Emerald: this badge means "the original file, zero transcoding"
            CodecBadgeStyle.DirectStream => (Solid(Rgb(4, 120, 87)), white, null),
            _ => (Solid(Windows.UI.Color.FromArgb(26, 255, 255, 255)), white, Solid(Windows.UI.Color.FromArgb(89, 255, 255, 255))),
        };
    }
}
