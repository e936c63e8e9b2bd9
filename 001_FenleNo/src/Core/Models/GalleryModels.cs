namespace FenleNo.Core.Models;

/// <summary>One clickable "jump to page" card at the head of a gallery page.</summary>
public sealed record GalleryPageCard(
    int  TargetPage,
    int  CurrentPage,
    int  TotalPages,
    bool IsNext)
{
    /// <summary>The double-chevron font glyph for this card's direction.</summary>
    public string Glyph => IsNext ? "\uE76C\uE76C" : "\uE76B\uE76B";

    /// <summary>Card heading, e.g. "Next page".</summary>
    public string Title => Services.Loc.T(IsNext ? "Files_Gallery_NextPage" : "Files_Gallery_PreviousPage");

    /// <summary>Card secondary line naming the destination page, e.g. "Go to page 4".</summary>
    public string Destination =>
        string.Format(Services.Loc.T("Files_Gallery_GoToPage"), TargetPage + 1);

    /// <summary>"Page x of total" line.</summary>
    public string Position =>
        string.Format(Services.Loc.T("Files_Gallery_PageOfTotal"), CurrentPage + 1, TotalPages);

    /// <summary>Combined UIA name ("Next page, Go to page 4, Page 3 of 14").</summary>
    public string AutomationName => $"{Title}, {Destination}, {Position}";
}

/// <summary>One numbered button in the bottom pager.</summary>
public sealed record GalleryPageEntry(
    int    Page,
    string Label,
    string Range,
    bool   IsCurrent);
