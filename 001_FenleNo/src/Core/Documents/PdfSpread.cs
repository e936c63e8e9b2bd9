using System;
using System.Collections.Generic;
using System.Linq;
using FenleNo.Core.Services;

namespace FenleNo.Core.Documents;

/// <summary>
/// One detected link rectangle. Coordinates are fractions (0–1) of the
/// page width/height, origin top-left.
/// </summary>
public readonly record struct PdfLinkInfo(
    double Left,
    double Top,
    double Right,
    double Bottom,
    int? DestinationPage,
    string? Uri);

/// <summary>One row of the document outline.</summary>
public sealed record PdfBookmarkInfo(string Title, int PageIndex, int Level);

/// <summary>
/// Which pages share a screen in spread (dual-page) layout. With
/// cover-separate the first page stands alone — a book's front matter
/// reads best as its own viewport; with it off (cover-together) every
/// spread is a physical page pair, for printed sheets.
/// </summary>
public static class PdfSpread
{
    public static int FirstPage(int spread, bool twoUp, bool coverSeparate)
    {
        if (!twoUp)
        {
            return spread;
        }
        if (coverSeparate)
        {
            // Cover-separate puts spread 0 at page 0 and spread s at page 2s-1, so spread 2 holds
            // pages 3 and 4.
            return spread <= 0 ? 0 : 2 * spread - 1;
        }
        return spread * 2;
    }

    public static int SpreadOfPage(int page, bool twoUp, bool coverSeparate)
    {
        if (!twoUp)
        {
            return page;
        }
        if (coverSeparate)
        {
            // Inverse of FirstPage: pages 3 and 4 both give (page + 1) / 2 = 2.
            return page <= 0 ? 0 : (page + 1) / 2;
        }
        return page / 2;
    }

    /// <summary>
    /// Count is the last page's spread plus one: five pages make [0], [1,2], [3,4] with
    /// cover-separate, or [0,1], [2,3], [4] without.
    /// </summary>
    public static int SpreadCount(int pageCount, bool twoUp, bool coverSeparate) =>
        pageCount <= 0 ? 0 : SpreadOfPage(pageCount - 1, twoUp, coverSeparate) + 1;

    public static int PagesInSpread(int spread, bool twoUp, bool coverSeparate)
    {
        if (!twoUp)
        {
            return 1;
        }
        if (coverSeparate && spread <= 0)
        {
            return 1;
        }
        // Always 2 in two-up, even for a final spread with one page, so callers must drop pages at
        // or past the page count.
        return 2;
    }
}

/// <summary>One page's rectangle in continuous mode, in layout-width units.</summary>
public readonly record struct PdfPageRect(int Page, double X, double Y, double Width, double Height);

/// <summary>
/// The height bookkeeping for continuous scroll: every spread stacks
/// down one continuous surface, its pages laid out side by side in a
/// row that spans the layout width. The pages of a row share one
/// height, each taking a share of the width in proportion to its own
/// aspect. Aspect and fallback are width/height ratios per page, unit-free.
/// </summary>
public sealed class PdfContinuousLayout
{
    private readonly Func<int, double?> _aspect;
    private readonly double _fallback;

    public PdfContinuousLayout(
        double width,
        double gap,
        bool twoUp,
        bool coverSeparate,
        int pageCount,
        Func<int, double?> aspect,
        double fallbackAspect)
    {
        Width = Math.Max(1.0, width);
        Gap = gap;
        TwoUp = twoUp;
        CoverSeparate = coverSeparate;
        PageCount = Math.Max(0, pageCount);
        _aspect = aspect;
        // A floor above zero keeps every height, which divides by an aspect, finite.
        _fallback = Math.Max(0.05, fallbackAspect);
        RowCount = PdfSpread.SpreadCount(PageCount, twoUp, coverSeparate);
        // One extra entry holds the running total, so SlotHeight(row) works for the last row too.
        Tops = new double[RowCount + 1];
        var y = 0.0;
        for (var row = 0; row < RowCount; row++)
        {
            Tops[row] = y;
            // Each slot carries its trailing gap; TotalHeight takes the final one back off.
            y += RowHeight(row) + gap;
        }
        Tops[RowCount] = y;
    }

    public double Width { get; }

    public double Gap { get; }

    public bool TwoUp { get; }

    public bool CoverSeparate { get; }

    public int PageCount { get; }

    public int RowCount { get; }

    /// <summary>Row tops plus a trailing total height.</summary>
    public double[] Tops { get; }

    /// <summary>
    /// With no pages this is max(0, -Gap), which is 0.
    /// </summary>
    public double TotalHeight => Math.Max(0, Tops[RowCount] - Gap);

    /// <summary>The row's full virtual height, gaps included.</summary>
    public double SlotHeight(int row) => Tops[row + 1] - Tops[row];

    /// <summary>The row containing a scroll position, clamped into range.</summary>
    public int RowAt(double y)
    {
        if (RowCount <= 0)
        {
            return 0;
        }
        int low = 0, high = RowCount - 1;
        while (low < high)
        {
            // Upper midpoint: with low = mid the range still shrinks, so the loop ends. It finds
            // the last row whose top is at or above y; y above the first top gives row 0, y past
            // the end gives the last row.
            var mid = (low + high + 1) / 2;
            if (Tops[mid] <= y)
            {
                low = mid;
            }
            else
            {
                high = mid - 1;
            }
        }
        return low;
    }

    /// <summary>
    /// Each page's rect in layout-width units, aspect preserved;
    /// empty for an unknown row.
    /// </summary>
    public IReadOnlyList<PdfPageRect> PageRects(int row)
    {
        if (row < 0 || row >= RowCount)
        {
            return System.Array.Empty<PdfPageRect>();
        }
        var first = PdfSpread.FirstPage(row, TwoUp, CoverSeparate);
        var size = PdfSpread.PagesInSpread(row, TwoUp, CoverSeparate);
        var pages = Enumerable.Range(first, size).Where(p => p >= 0 && p < PageCount).ToList();
        if (pages.Count == 0)
        {
            return System.Array.Empty<PdfPageRect>();
        }
        // One half in a two-up row (the final spread of an odd-length
        // document): it keeps half the width and sits centred.
        if (TwoUp && pages.Count == 1)
        {
            // Half width matches the Width / 2 that RowHeight uses for this case, so the page
            // fills its slot height.
            var side = Width / 2.0;
            var aspect = Aspect(pages[0]);
            return new[] { new PdfPageRect(pages[0], (Width - side) / 2, Tops[row], side, side / aspect) };
        }
        // Shared row height: the pages of a row are as tall as the
        // layout width divided by the sum of their aspects, and each
        // takes the width its own aspect gives at that height.
        var aspects = pages.Select(Aspect).ToList();
        // For example, width 1000 with aspects 0.75 and 0.75 gives a row 666.67 high, and each
        // page is 500 wide.
        var rowHeight = Width / aspects.Sum();
        var left = 0.0;
        var result = new List<PdfPageRect>(pages.Count);
        for (var i = 0; i < pages.Count; i++)
        {
            var len = rowHeight * aspects[i];
            result.Add(new PdfPageRect(pages[i], left, Tops[row], len, rowHeight));
            left += len;
        }
        return result;
    }

    private double Aspect(int page) => Math.Max(0.05, _aspect(page) ?? _fallback);

    /// <summary>
    /// A spread's height in the layout's own units: the width is the
    /// fixed layout width, so the height is set by the sum of its
    /// pages' width/height aspects.
    /// </summary>
    private double RowHeight(int row)
    {
        var first = PdfSpread.FirstPage(row, TwoUp, CoverSeparate);
        var size = PdfSpread.PagesInSpread(row, TwoUp, CoverSeparate);
        var sumAspect = 0.0;
        var count = 0;
        for (var page = first; page < first + size; page++)
        {
            if (page >= 0 && page < PageCount)
            {
                sumAspect += Aspect(page);
                count++;
            }
        }
        if (count == 0)
        {
            return 0;
        }
        // Must agree with PageRects, or page rects overrun or underfill their slots.
        return (TwoUp && count == 1 ? Width / 2.0 : Width) / sumAspect;
    }
}

/// <summary>
/// Hit-testing a click against the link rects a page exposes: first undo
/// the aspect-fit centring the slot applies to the image, then test
/// containment in the page's normalised coordinates.
/// </summary>
public static class PdfLinkHit
{
    /// <param name="x">Click position across, in the same space as the slot bounds.</param>
    /// <param name="y">Click position down, in the same space as the slot bounds.</param>
    /// <param name="slotLeft">Slot bounds.</param>
    /// <param name="aspect">The page image's width / height aspect.</param>
    /// <param name="links">Link rects per <see cref="PdfLinkInfo"/>.</param>
    public static PdfLinkInfo? Hit(
        double x,
        double y,
        double slotLeft,
        double slotTop,
        double slotRight,
        double slotBottom,
        double aspect,
        IReadOnlyList<PdfLinkInfo> links)
    {
        var slotW = slotRight - slotLeft;
        var slotH = slotBottom - slotTop;
        if (slotW <= 0 || slotH <= 0 || aspect <= 0)
        {
            return null;
        }
        double imageW, imageH;
        // Slot wider than the image means height-limited: a 200x100 slot at aspect 0.5 shows a
        // 50x100 image starting 75 in.
        if (slotW / slotH > aspect)
        {
            imageH = slotH;
            imageW = slotH * aspect;
        }
        else
        {
            imageW = slotW;
            imageH = slotW / aspect;
        }
        var imageLeft = slotLeft + (slotW - imageW) / 2;
        var imageTop = slotTop + (slotH - imageH) / 2;
        // Clicks in the letterbox bands around the image hit nothing.
        if (x < imageLeft || x > imageLeft + imageW || y < imageTop || y > imageTop + imageH)
        {
            return null;
        }
        var nx = (x - imageLeft) / imageW;
        var ny = (y - imageTop) / imageH;
        foreach (var link in links)
        {
            // Edges are inclusive and the first matching link in list order wins where rects
            // overlap.
            if (nx >= link.Left && nx <= link.Right && ny >= link.Top && ny <= link.Bottom)
            {
                return link;
            }
        }
        return null;
    }
}

/// <summary>
/// What carries a document view past a sitting, per path: reading mode,
/// dual-page and cover layout, last page, zoom and scroll position. The
/// continuous mode last chosen anywhere is also the default for
/// documents never opened before.
/// </summary>
public sealed class PdfViewerPrefs
{
    private const string CoverPrefix = "pdf_viewer.cover_separate:";
    private const string DualPagePrefix = "pdf_viewer.dual_page:";
    private const string LastPagePrefix = "pdf_viewer.last_page:";
    private const string ZoomPrefix = "pdf_viewer.zoom:";
    private const string ContinuousPrefix = "pdf_viewer.continuous:";
    private const string ContinuousLastKey = "pdf_viewer.continuous_last";
    private const string ScrollPositionPrefix = "pdf_viewer.scroll_position:";
    private readonly SettingsStore _settings;

    public PdfViewerPrefs(SettingsStore settings)
    {
        _settings = settings;
    }

    /// <summary>The last reader mode used for this document.</summary>
    public bool LoadContinuous(string path) =>
        _settings.GetBool(
            ContinuousPrefix + path,
            _settings.GetBool(ContinuousLastKey, false));

    public void SaveContinuous(string path, bool value)
    {
        _settings.Set(ContinuousPrefix + path, value);
        // Writing both keys makes this choice the default for documents not yet opened.
        _settings.Set(ContinuousLastKey, value);
    }

    /// <summary>
    /// The saved viewport's fraction within the page, but only when the
    /// page still matches: page N at fraction f is page N + f, and that
    /// number survives mode changes and window resizes.
    /// </summary>
    public double? LoadScrollFraction(string path, int page)
    {
        var source = _settings.GetDouble(ScrollPositionPrefix + path, -1.0);
        // A negative value is the cleared marker written by SaveScrollPosition.
        if (source < 0 || (int)source != page)
        {
            // Saved for a long-gone page — the stored jump target wins.
            return null;
        }
        return source - Math.Floor(source);
    }

    /// <param name="fraction">
    /// The viewport's position within its page, for continuous mode;
    /// null clears the saved position.
    /// </param>
    public void SaveScrollPosition(string path, int page, double? fraction) =>
        _settings.Set(
            ScrollPositionPrefix + path,
            fraction is { } f
                ? Math.Max(0, page) + Math.Clamp(f, 0.0, 0.999)
                : -1.0);

    public bool LoadDualPage(string path) =>
        _settings.GetBool(DualPagePrefix + path, true);

    public void SaveDualPage(string path, bool value) =>
        _settings.Set(DualPagePrefix + path, value);

    public bool LoadCoverSeparate(string path) =>
        _settings.GetBool(CoverPrefix + path, true);

    public void SaveCoverSeparate(string path, bool value) =>
        _settings.Set(CoverPrefix + path, value);

    public int LoadLastPage(string path) => Math.Max(0, _settings.GetInt(LastPagePrefix + path, 0));

    /// <summary>
    /// Remember the page the doc opened to, so a reopen lands where
    /// the reader left off rather than at the cover.
    /// </summary>
    public void SaveLastPage(string path, int page) =>
        _settings.Set(LastPagePrefix + path, Math.Max(0, page));

    /// <summary>The last reading zoom for this document, as a factor.</summary>
    public double LoadZoom(string path)
    {
        // Stored as whole percent under one key — a missing key reads
        // as 0, which the zoom never is, so 0 doubles as absent.
        var saved = _settings.GetInt(ZoomPrefix + path, 0);
        // Values under 100 percent come back as 1.0.
        return saved > 0 ? Math.Clamp(saved / 100.0, 1.0, 5.0) : 1.0;
    }

    public void SaveZoom(string path, double zoom) =>
        _settings.Set(ZoomPrefix + path, (int)Math.Round(Math.Clamp(zoom, 1.0, 5.0) * 100.0));
}
