using FenleNo.Core.Documents;
using Windows.UI;

namespace FenleNo.Documents;

/// <summary>One book theme's colours: page background, body text, links, and whether the
/// theme is dark.</summary>
internal sealed record BookPalette(Color Background, Color Text, Color Link, bool IsDark)
{
    public static readonly BookPalette White = new(Rgb(0xFFFFFF), Rgb(0x1C1C1E), Rgb(0x0B57D0), false);
    public static readonly BookPalette Sepia = new(Rgb(0xF4ECD8), Rgb(0x4A3B2C), Rgb(0x7A3E00), false);
    public static readonly BookPalette Dark = new(Rgb(0x1E1E20), Rgb(0xD8D8DC), Rgb(0x8AB4F8), true);
    public static readonly BookPalette Black = new(Rgb(0x000000), Rgb(0xC8C8C8), Rgb(0x8AB4F8), true);

    /// <summary>The palette for a theme choice; the system choice follows the app's
    /// light/dark setting.</summary>
    public static BookPalette For(BookThemeChoice choice, bool appIsDark) => choice switch
    {
        BookThemeChoice.White => White,
        BookThemeChoice.Sepia => Sepia,
        BookThemeChoice.Dark => Dark,
        BookThemeChoice.Black => Black,
        _ => appIsDark ? Dark : White,
    };

    /// <summary>For secondary text: the text colour at partial intensity.</summary>
    public Color Muted => Mix(Text, Background, 0.45);

    /// <summary>Validates a publisher colour: translucent colours are blended over the
    /// background, and colours too close to the background are rejected (null) so the
    /// default applies.</summary>
    public Color? Readable(uint argb)
    {
        // A zero value means the publisher gave no colour, so the theme default applies.
        if (argb == 0) return null;
        var alpha = (byte)(argb >> 24);
        if (alpha == 0) return null;
        var color = Color.FromArgb(255, (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        // A translucent colour is flattened onto the page; alpha 128 mixes in about 50%
        // background.
        if (alpha < 255) color = Mix(color, Background, 1 - alpha / 255.0);
        // A ratio of 3 or more counts as readable; white on black gives (1.05)/(0.05) = 21.
        return Contrast(color, Background) >= 3 ? color : null;
    }

    public static double Contrast(Color a, Color b)
    {
        double La = Luminance(a), Lb = Luminance(b);
        // The 0.05 offsets keep the ratio finite when one colour is pure black.
        return (Math.Max(La, Lb) + 0.05) / (Math.Min(La, Lb) + 0.05);
    }

    private static double Luminance(Color c)
    {
        static double Channel(byte v)
        {
            double s = v / 255.0;
            // Converts an sRGB channel to linear light before weighting; low values follow the
            // linear segment.
            return s <= 0.03928 ? s / 12.92 : Math.Pow((s + 0.055) / 1.055, 2.4);
        }
        return 0.2126 * Channel(c.R) + 0.7152 * Channel(c.G) + 0.0722 * Channel(c.B);
    }

    /// <summary>
    /// Amount 0 gives a, 1 gives b; Muted uses 0.45, so text keeps 55% of its intensity.
    /// </summary>
    private static Color Mix(Color a, Color b, double amount) => Color.FromArgb(255,
        (byte)Math.Round(a.R + (b.R - a.R) * amount),
        (byte)Math.Round(a.G + (b.G - a.G) * amount),
        (byte)Math.Round(a.B + (b.B - a.B) * amount));

    /// <summary>
    /// Theme colours are written as 0xRRGGBB and are always fully opaque.
    /// </summary>
    private static Color Rgb(uint rgb) => Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
}
