using FenleNo.Books.Proto;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using BookThemeChoice = FenleNo.Core.Documents.BookThemeChoice;
using BookFontChoice = FenleNo.Core.Documents.BookFontChoice;

namespace FenleNo.Documents;

/// <summary>The reader's typesetting settings: base size, line spacing, font choice, palette
/// and page area, plus the font stacks, run sizes, weights, colours and image sizes derived
/// from them.</summary>
internal sealed class BookTypesetting
{
    public required double BaseSize { get; init; }
    /// <summary>Line spacing as a multiple of the base size.</summary>
    public required double LineSpacing { get; init; }
    public required BookFontChoice Font { get; init; }
    /// <summary>When false, the book's own run sizes and colours are ignored.</summary>
    public required bool BookStyles { get; init; }
    public required BookPalette Palette { get; init; }
    public required double ContentWidth { get; init; }
    public required double ContentHeight { get; init; }

    public string Lang { get; init; } = "";

    // Brushes and font families are cached so identical ones are shared.
    private readonly Dictionary<Color, SolidColorBrush> _brushes = new();
    /// <summary>
    /// Keys are whole comma lists compared ordinally, so the same faces in another order make a
    /// separate family.
    /// </summary>
    private readonly Dictionary<string, FontFamily> _families = new(StringComparer.Ordinal);

    /// <summary>
    /// These brushes are built on first use from Palette and never rebuilt.
    /// </summary>
    private SolidColorBrush? _text, _link, _muted;
    public SolidColorBrush TextBrush => _text ??= new SolidColorBrush(Palette.Text);
    public SolidColorBrush LinkBrush => _link ??= new SolidColorBrush(Palette.Link);
    public SolidColorBrush MutedBrush => _muted ??= new SolidColorBrush(Palette.Muted);

    public SolidColorBrush Brush(Color color)
    {
        if (!_brushes.TryGetValue(color, out var brush))
        {
            brush = new SolidColorBrush(color);
            _brushes[color] = brush;
        }
        return brush;
    }

    /// <summary>One FontFamily per name list, created on first use.</summary>
    public FontFamily Family(string names)
    {
        if (!_families.TryGetValue(names, out var f))
        {
            f = new FontFamily(names);
            _families[names] = f;
        }
        return f;
    }

    /// <summary>
    /// The comma list is a font-fallback chain. Preformatted and monospace text always gets
    /// the mono stack; a chosen serif or sans font overrides the book's font class, and
    /// otherwise the font class picks the stack.
    /// </summary>
    public string FamilyNames(RunStyle? style, string lang, bool preformatted)
    {
        var fc = style?.FontClass ?? FontClass.Unspecified;
        // Code keeps its monospace stack whatever serif or sans font the reader chose.
        if (preformatted || fc == FontClass.Monospace) return Mono(lang);
        return Font switch
        {
            BookFontChoice.Serif => Serif(lang),
            BookFontChoice.Sans => Sans(lang),
            _ => fc switch
            {
                FontClass.Sans => Sans(lang),
                FontClass.Cursive => "KaiTi, STKaiti, " + Serif(lang),
                FontClass.Fantasy => "FangSong, STFangsong, " + Serif(lang),
                _ => Serif(lang),
            },
        };
    }

    /// <summary>A single CJK face for vertical text, chosen by language and by whether the
    /// font choice or the book's font class asks for sans.</summary>
    public string VerticalFamily(RunStyle? style, string lang)
    {
        var fc = style?.FontClass ?? FontClass.Unspecified;
        // Sans applies when the reader picked sans, or picked nothing and the book asks for sans.
        bool sans = Font == BookFontChoice.Sans || (Font == BookFontChoice.Book && fc == FontClass.Sans);
        if (IsJapanese(lang)) return sans ? "Yu Gothic" : "Yu Mincho";
        if (IsTraditional(lang)) return sans ? "Microsoft JhengHei" : "PMingLiU";
        // Cursive and fantasy faces are only used for non-Japanese, non-Traditional text.
        if (Font == BookFontChoice.Book && fc == FontClass.Cursive) return "KaiTi";
        if (Font == BookFontChoice.Book && fc == FontClass.Fantasy) return "FangSong";
        return sans ? "Microsoft YaHei" : "SimSun";
    }

    // Fallback chains lead with the Latin face, followed by the CJK faces for Japanese,
    // Traditional Chinese or (by default) Simplified Chinese.
    private static string Serif(string lang) => IsJapanese(lang) ? "Georgia, Yu Mincho, MS Mincho"
        : IsTraditional(lang) ? "Georgia, PMingLiU, Microsoft JhengHei"
        : "Georgia, SimSun, Microsoft YaHei";

    private static string Sans(string lang) => IsJapanese(lang) ? "Segoe UI, Yu Gothic UI, Meiryo"
        : IsTraditional(lang) ? "Segoe UI, Microsoft JhengHei"
        : "Segoe UI, Microsoft YaHei";

    private static string Mono(string lang) => IsJapanese(lang) ? "Consolas, MS Gothic"
        : IsTraditional(lang) ? "Consolas, MingLiU"
        : "Consolas, SimSun";

    /// <summary>
    /// The match is by prefix and ignores case, so "ja" and "JA-jp" both count as Japanese.
    /// </summary>
    public static bool IsJapanese(string lang) => lang.StartsWith("ja", StringComparison.OrdinalIgnoreCase);
    public static bool IsTraditional(string lang) =>
        lang.StartsWith("zh-hant", StringComparison.OrdinalIgnoreCase) ||
        lang.StartsWith("zh-tw", StringComparison.OrdinalIgnoreCase) ||
        lang.StartsWith("zh-hk", StringComparison.OrdinalIgnoreCase) ||
        lang.StartsWith("zh-mo", StringComparison.OrdinalIgnoreCase);

    /// <summary>A run's font size: with book styles on, the run's own relative size (clamped)
    /// wins; otherwise headings use their level's scale. With book styles off, subscripts and
    /// superscripts are shrunk to 0.8.
    /// </summary>
    public double RunSize(RunStyle? style, Block block)
    {
        // A run's own size wins only when it is positive; 3.0 is clamped to 2.6, and 0.4 to 0.6.
        double scale = BookStyles && style is not null && style.Size > 0
            ? Math.Clamp(style.Size, 0.6, 2.6)
            : block.Kind == BlockKind.Heading ? HeadingScale(block.Level) : 1;
        // With book styles on, the book's size is taken as given and not shrunk again.
        if (!BookStyles && style is { Baseline: Baseline.Sub or Baseline.Sup }) scale *= 0.8;
        return BaseSize * scale;
    }

    /// <summary>
    /// Level 1 is 1.5 times the base size; levels 4 and deeper, and level 0, share 1.05.
    /// </summary>
    private static double HeadingScale(uint level) => level switch { 1 => 1.5, 2 => 1.3, 3 => 1.15, _ => 1.05 };

    /// <summary>Maps a numeric weight to a font weight; a run without a weight is semibold in
    /// headings and normal elsewhere.</summary>
    public static Windows.UI.Text.FontWeight Weight(uint weight, bool heading) => weight switch
    {
        > 0 and <= 300 => FontWeights.Light,
        >= 700 => FontWeights.Bold,
        >= 600 => FontWeights.SemiBold,
        >= 500 => FontWeights.Medium,
        _ => heading ? FontWeights.SemiBold : FontWeights.Normal,
    };

    /// <summary>A run's publisher colour, validated by the palette; null when book styles are
    /// off or the run has no colour.</summary>
    public Color? RunColor(RunStyle? style) => BookStyles && style is { Color: not 0 } ? Palette.Readable(style.Color) : null;

    public (double Width, double Height) ImageSize(Image image, bool ownBlock, double lineSize)
    {
        // Ratio is height over width; 0 means the intrinsic size is unknown.
        double ratio = image.Width > 0 && image.Height > 0 ? (double)image.Height / image.Width : 0;
        double w = 0, h = 0;
        // Explicit CSS lengths win; the missing side follows the image's aspect ratio.
        if (image.WidthPercent > 0) w = ContentWidth * image.WidthPercent / 100;
        else if (image.WidthEm > 0) w = image.WidthEm * BaseSize;
        if (image.HeightPercent > 0) h = ContentHeight * image.HeightPercent / 100;
        else if (image.HeightEm > 0) h = image.HeightEm * BaseSize;
        // With no CSS size, use the intrinsic width, else the full page width for a block image,
        // else one line.
        if (w <= 0 && h <= 0) w = image.Width > 0 ? image.Width : ownBlock ? ContentWidth : lineSize;
        if (w <= 0) w = ratio > 0 ? h / ratio : h;
        // Without a ratio, a block image takes 3:4 height to width, for example 400 wide gives 300
        // high.
        if (h <= 0) h = ratio > 0 ? w * ratio : (ownBlock ? w * 0.75 : lineSize);
        // Fit into the page width and 90% of its height less one line, keeping the ratio.
        double hLimit = Math.Max(lineSize, ContentHeight * 0.9 - LineSpacing * BaseSize);
        // Scale never exceeds 1, so small images are not enlarged.
        double scale = Math.Min(1, Math.Min(ContentWidth / w, hLimit / h));
        // Each side stays at least 1 so the control never gets a zero size.
        return (Math.Max(1, w * scale), Math.Max(1, h * scale));
    }
}
