namespace FenleNo.Core.Documents;

// The e-reader's appearance settings, expressed in plain language. Each
// enum is one of the reader's quick controls; the setting behind a value
// -- a style, a margin, a theme -- is chosen elsewhere.

public enum BookFontChoice
{
    /// <summary>
    /// Book is the default value of this enum, ahead of the named font families.
    /// </summary>
    Book,
    Serif,
    Sans,
}

public enum BookMarginChoice
{
    Small,
    Medium,
    Large,
}

/// <summary>
/// Auto is the first member and therefore the default value of this enum.
/// </summary>
public enum BookThemeChoice
{
    Auto,
    White,
    Sepia,
    Dark,
    Black,
}

/// <summary>
/// AsInBook is the default value, keeping the book's own direction unless Horizontal is chosen.
/// </summary>
public enum BookVerticalChoice
{
    AsInBook,
    Horizontal,
}

/// <summary>
/// Which kind of transient text the reader is showing -- a notice, not the
/// document.
/// </summary>
public enum ReaderTextKind
{
    /// <summary>
    /// Loading is the default value, so an unset notice kind reads as loading.
    /// </summary>
    Loading,
    Recognizing,
    Ready,
    Failed,
    /// <summary>The page has no text to give and asking again will not change that.</summary>
    Unavailable,
}
