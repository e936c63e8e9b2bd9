using FenleNo.Core.Documents;
using FenleNo.Core.Services;

namespace FenleNo.Documents;

/// <summary>
/// The e-reader's settings, kept in the local settings store: the appearance choices for every book
/// and, per book path, the page modes last used (continuous, dual page, cover on its own).
/// </summary>
internal sealed class BookReaderPrefs(SettingsStore settings)
{
    private const string Prefix = "book_reader.";

    /// <summary>The line spacings offered, as multiples of the font size.</summary>
    public static readonly double[] LineSpacings = [1.2, 1.4, 1.6, 1.8, 2.0];

    /// <summary>The font scales offered, in percent of the system text size.</summary>
    public static readonly int[] ScaleSteps = [70, 80, 90, 100, 110, 120, 135, 150, 175, 200];

    public int Scale
    {
        get => settings.GetInt(Prefix + "scale", 100);
        set => settings.Set(Prefix + "scale", value);
    }

    public double LineSpacing
    {
        get => settings.GetDouble(Prefix + "line_spacing", 1.6);
        set => settings.Set(Prefix + "line_spacing", value);
    }

    public BookMarginChoice Margins
    {
        get => (BookMarginChoice)settings.GetInt(Prefix + "margins", (int)BookMarginChoice.Medium);
        set => settings.Set(Prefix + "margins", (int)value);
    }

    public BookFontChoice Font
    {
        get => (BookFontChoice)settings.GetInt(Prefix + "font", (int)BookFontChoice.Book);
        set => settings.Set(Prefix + "font", (int)value);
    }

    public BookThemeChoice Theme
    {
        get => (BookThemeChoice)settings.GetInt(Prefix + "theme", (int)BookThemeChoice.Auto);
        set => settings.Set(Prefix + "theme", (int)value);
    }

    public BookVerticalChoice Vertical
    {
        get => (BookVerticalChoice)settings.GetInt(Prefix + "vertical", (int)BookVerticalChoice.AsInBook);
        set => settings.Set(Prefix + "vertical", (int)value);
    }

    /// <summary>Whether the book's own fonts, sizes and colours are used.</summary>
    public bool BookStyles
    {
        get => settings.GetBool(Prefix + "book_styles", true);
        set => settings.Set(Prefix + "book_styles", value);
    }

    public bool LoadContinuous(string path) => settings.GetBool(Prefix + "continuous:" + path);
    public void SaveContinuous(string path, bool on) => settings.Set(Prefix + "continuous:" + path, on);

    public bool LoadDualPage(string path) => settings.GetBool(Prefix + "dual_page:" + path);
    public void SaveDualPage(string path, bool on) => settings.Set(Prefix + "dual_page:" + path, on);

    public bool LoadCoverSeparate(string path) => settings.GetBool(Prefix + "cover_separate:" + path, true);
    public void SaveCoverSeparate(string path, bool on) => settings.Set(Prefix + "cover_separate:" + path, on);
}
