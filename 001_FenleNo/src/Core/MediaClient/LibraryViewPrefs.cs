using System.Text.Json.Serialization;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

// Persisted view + paging state: sort/dir/page/page size/viewMode per library.
// Stored via SettingsStore under `mediaclient.libprefs.{server}.{library}`.

/// <summary>Per-library persisted prefs — sort, direction, composite filter
/// state, page, page size, view mode.</summary>
public sealed class LibraryViewPrefs
{
    [JsonPropertyName("sort")] public LibrarySort Sort { get; set; } = LibrarySort.Title;
    [JsonPropertyName("ascending")] public bool Ascending { get; set; } = true;
    [JsonPropertyName("filters")] public LibraryFilterState Filters { get; set; } = new();
    /// <summary>
    /// A stored value is not coerced here; pass it through LibraryPageSize.Sanitize before use.
    /// </summary>
    [JsonPropertyName("pageSize")] public int PageSize { get; set; } = LibraryPageSize.Default;
    [JsonPropertyName("viewMode")] public LibraryViewMode ViewMode { get; set; } = LibraryViewMode.Poster;
    [JsonPropertyName("lastPage")] public int LastPage { get; set; }
    /// <summary>Show the library grouped by folder (Jellyfin's Folders
    /// top-level view) instead of a flat query. Resume-persisted.</summary>
    [JsonPropertyName("folderView")] public bool FolderView { get; set; }
}

/// <summary>Page-size ladder from the library toolbar.</summary>
public static class LibraryPageSize
{
    /// <summary>Sentinel passed as Limit to fetch everything in one request.</summary>
    public const int Unlimited = int.MaxValue;
    public const int Default = 100;
    /// <summary>
    /// Unlimited stays last so the picker lists it after the numeric sizes.
    /// </summary>
    public static readonly int[] Options = { 50, 100, 200, 500, 1000, Unlimited };

    /// <summary>Coerce a raw stored value onto a valid ladder entry; any value
    /// not on the ladder falls back to the default.</summary>
    public static int Sanitize(int value) =>
        Array.IndexOf(Options, value) < 0 ? Default : value;

    /// <summary>Label for the toolbar's page-size picker: the unlimited
    /// sentinel renders as a localized word, not the raw int.</summary>
    public static string Label(int value) =>
        value == Unlimited ? Loc.T("Media_SettingsPageSizeUnlimited") : value.ToString();
}

/// <summary>Windowed list paging: the active pageSize maps onto a fixed
/// server window — the client owns page math. `pageSize == Unlimited` is the
/// full-materialization opt-in (single GET, page 0).</summary>
public static class LibraryPaging
{
    /// <summary>Fixed server window size.</summary>
    public const int ChunkSize = 100;
    /// <summary>
    /// Prefetch trigger, kept next to the fixed 100-row window.
    /// </summary>
    public const int PrefetchTrigger = 12;

    /// <summary>
    /// Unlimited always starts at row 0 whatever page is stored; otherwise page 2 with size 50
    /// starts at row 100.
    /// </summary>
    public static int PageStart(int pageSize, int page)
        => pageSize == int.MaxValue ? 0 : page * pageSize;

    /// <summary>How many rows a page retains client-side: the rows left from
    /// the page start to the end of the set, capped at pageSize (uncapped for
    /// the unlimited sentinel).</summary>
    public static int Capacity(int pageSize, int pageStart, int total)
    {
        // Clamped at 0 so a stale page beyond the end yields capacity 0, not a negative count.
        int remaining = Math.Max(0, total - pageStart);
        return pageSize == int.MaxValue
            ? remaining
            : Math.Min(pageSize, remaining);
    }

    /// <summary>
    /// Never below 1: an empty set or the unlimited sentinel still shows one page. Total 250 at
    /// size 100 gives 3.
    /// </summary>
    public static int PageCount(int pageSize, int total)
        => pageSize == int.MaxValue || pageSize <= 0
            ? 1
            : Math.Max(1, (int)Math.Ceiling(total / (double)pageSize));
}
