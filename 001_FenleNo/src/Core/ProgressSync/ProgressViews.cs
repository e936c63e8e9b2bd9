namespace FenleNo.Core.ProgressSync;

/// <summary>
/// Cache-backed reads for the file-list indicators: summaries keyed on the store's revision
/// counter, so a long list costs dictionary lookups rather than a store query per cell.
/// Summaries rebuild only when the revision moves.
/// </summary>
public static class ProgressViews
{
    static readonly object Gate = new();
    /// <summary>
    /// Starting at -1 forces a build on first use, assuming the store revision never equals -1.
    /// </summary>
    static long _revision = -1;
    static Dictionary<string, ProgressStore.VideoSummary> _summaries = new(StringComparer.Ordinal);
    static long _bookRevision = -1;
    static IReadOnlyDictionary<string, double> _books = new Dictionary<string, double>(StringComparer.Ordinal);

    static Dictionary<string, ProgressStore.VideoSummary> Summaries()
    {
        lock (Gate)
        {
            long rev = ProgressStore.Revision;
            // The cached dictionary is returned as is, outside the lock; readers share the same
            // instance until the next rebuild replaces it.
            if (rev != _revision) { _summaries = ProgressStore.VideoSummaries(); _revision = rev; }
            return _summaries;
        }
    }

    /// <summary>
    /// Fraction played (0..1), or null when there's nothing to show. A played flag without a
    /// position counts as complete.
    /// </summary>
    public static double? ResumeFraction(string path)
    {
        string? key = SyncNames.ItemKey(path);
        if (key is null || !Summaries().TryGetValue(key, out var s)) return null;
        // With both position and duration known, the ratio is clamped to 0..1; e.g. 90,000 ms of
        // 120,000 ms gives 0.75.
        if (s.PositionMs is long ms && s.DurationMs > 0) return Math.Clamp((double)ms / s.DurationMs, 0, 1);
        // A played flag without a usable position counts as fully watched.
        return s.Played ? 1 : null;
    }

    public static bool IsWatched(string path)
    {
        string? key = SyncNames.ItemKey(path);
        return key is not null && Summaries().TryGetValue(key, out var s) && s.Played;
    }

    /// <summary>
    /// Offset into the current page (0..1), or null when this pdf has none. Cached the same way
    /// as the video summaries.
    /// </summary>
    public static double? BookFraction(string path)
    {
        string? key = SyncNames.ItemKey(path);
        if (key is null) return null;
        IReadOnlyDictionary<string, double> books;
        lock (Gate)
        {
            long rev = ProgressStore.Revision;
            // Books track their own revision, so a video lookup never rebuilds the book cache or
            // the reverse.
            if (rev != _bookRevision) { _books = ProgressStore.BookFractions(); _bookRevision = rev; }
            books = _books;
        }
        return books.TryGetValue(key, out double offset) ? offset : null;
    }
}
