/*
 * Assigns each metadata field a glyph constant and the resource key of a theme brush, so related
 * fields share one colour. Style holds the whole table. Glyph and Brush each read one half of its
 * result, and Brush then looks the key up in the running application's resources. Any field not
 * listed falls back to the Info glyph with the slate brush. ExifRow bundles a field with its label
 * and value for one row.
 */
using FenleNo.Core.Models;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Core.Services;

/// <summary>
/// Maps each <see cref="ExifField"/> to a Segoe MDL2 glyph and a theme brush, so the dashboard
/// scans as distinct clusters instead of a wall of identically coloured rows.
/// </summary>
public static class ExifIconCatalog
{
    // Segoe MDL2 glyphs used as the per-row icon.
    private const string Page = "\uE7C3";
    private const string Disk = "\uEE94";
    /// <summary>
    /// Shared by FileModified and DateTaken, so both date rows show the same icon and the slate
    /// colour.
    /// </summary>
    private const string Calendar = "\uE787";
    private const string Folder = "\uE8B7";
    private const string Ruler = "\uECC6";
    private const string Tiles = "\uE8A9";
    private const string Palette = "\uE790";
    private const string Molecule = "\uEC26";
    private const string Layers = "\uE81E";
    private const string Rotate = "\uE7AD";
    private const string Camera = "\uE722";
    private const string Lens = "\uECCB";
    private const string Target = "\uF272";
    private const string Iris = "\uE93C";
    private const string Stopwatch = "\uE916";
    private const string Sliders = "\uE9E9";
    private const string Sun = "\uE706";
    private const string Bolt = "\uE945";
    private const string HalfCircle = "\uE7A1";
    private const string Gauge = "\uEAD6";
    private const string History = "\uEC92";
    private const string Setting = "\uE713";
    private const string Contact = "\uE77B";
    private const string Info = "\uE946";
    private const string MapPin = "\uE707";
    private const string Elevation = "\uE9D2";

    /// <summary>Glyph and theme brush key for a field.</summary>
    public static (string Glyph, string BrushKey) Style(ExifField field) => field switch
    {
        ExifField.Filename => (Page, "CDAccentBlueBrush"),
        ExifField.FileSize => (Disk, "CDAccentTealBrush"),
        ExifField.FileModified => (Calendar, "CDAccentSlateBrush"),
        ExifField.FilePath => (Folder, "CDAccentSlateBrush"),

        ExifField.Dimensions => (Ruler, "CDAccentTealBrush"),
        ExifField.Resolution => (Tiles, "CDAccentTealBrush"),
        ExifField.Orientation => (Rotate, "CDAccentTealBrush"),

        ExifField.ColorModel => (Palette, "CDAccentPurpleBrush"),
        ExifField.ColorProfile => (Molecule, "CDAccentPurpleBrush"),
        ExifField.BitDepth => (Layers, "CDAccentPurpleBrush"),

        ExifField.CameraMake or ExifField.CameraModel => (Camera, "CDAccentCyanBrush"),
        ExifField.LensMake or ExifField.LensModel => (Lens, "CDAccentCyanBrush"),

        ExifField.FocalLength or ExifField.FocalLength35 => (Target, "CDAccentOrangeBrush"),
        ExifField.Aperture => (Iris, "CDAccentOrangeBrush"),
        ExifField.ShutterSpeed => (Stopwatch, "CDAccentOrangeBrush"),
        ExifField.ExposureBias => (Sliders, "CDAccentOrangeBrush"),
        ExifField.Iso => (Sun, "CDAccentOrangeBrush"),

        ExifField.Flash => (Bolt, "CDAccentAmberBrush"),
        ExifField.WhiteBalance => (HalfCircle, "CDAccentBlueBrush"),
        ExifField.MeteringMode => (Gauge, "CDAccentBlueBrush"),

        ExifField.DateTaken => (Calendar, "CDAccentSlateBrush"),
        ExifField.DateDigitized => (History, "CDAccentSlateBrush"),
        ExifField.Software => (Setting, "CDAccentSlateBrush"),
        ExifField.Artist => (Contact, "CDAccentSlateBrush"),
        ExifField.Copyright => (Info, "CDAccentSlateBrush"),

        ExifField.GpsCoordinates => (MapPin, "CDAccentGreenBrush"),
        ExifField.Altitude => (Elevation, "CDAccentGreenBrush"),

        _ => (Info, "CDAccentSlateBrush"),
    };

    /// <summary>Theme brush for a field.</summary>
    public static Brush Brush(ExifField field)
    {
        // Runs the Style switch and keeps only the key. For example, ExifField.Aperture gives
        // (Iris, "CDAccentOrangeBrush"), so the key is "CDAccentOrangeBrush".
        var key = Style(field).BrushKey;
        // The key is looked up at call time in Application.Current.Resources, so this only works
        // inside a running XAML application whose resources define the key. The result is cast to
        // Brush.
        return (Brush)Microsoft.UI.Xaml.Application.Current.Resources[key];
    }

    /// <summary>Segoe MDL2 glyph for a field.</summary>
    public static string Glyph(ExifField field) => Style(field).Glyph;
}

/// <summary>One rendered row of the metadata dashboard.</summary>
public readonly record struct ExifRow(ExifField Field, string Label, string Value);
