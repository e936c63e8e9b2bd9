using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Books.Proto;
using FenleNo.Core.Documents;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.UI;

namespace FenleNo.Documents;

public sealed partial class BookReaderWindow
{
    // A fixed-layout book in continuous mode is ONE column: every page stacked, so scrolling is what
    // turns pages. The place is the page at the middle of the viewport and how far down it that lies.
    private (int Page, double? Fraction)? FixedColumnPlace()
    {
        var column = _column;
        if (column is null || column.RowCount <= 0)
            return null;
        // The middle of the viewport, not its top, decides the page, so a page counts as current
        // once it fills most of the screen.
        var center = FixedScroller.VerticalOffset + FixedScroller.ViewportHeight / 2;
        var row = column.RowAt(center);
        // Fraction is how far down the row the middle lies, clamped to 0..1; Math.Max(1, ...)
        // keeps a zero-height slot from dividing by zero. A slot 1000 high with the middle 250
        // below its top gives 0.25.
        var fraction = Math.Clamp((center - column.Tops[row]) / Math.Max(1, column.SlotHeight(row)), 0, 1);
        return (row, fraction);
    }

    private void ScrollColumnTo(int page, double? fraction)
    {
        var column = _column;
        if (column is null || column.RowCount <= 0)
        {
            // Only the latest request is kept; a second jump before the column exists replaces the
            // first.
            _pendingColumnJump = (page, fraction);        // measured when the column is built
            return;
        }
        // An out-of-range page lands on the first or last row rather than failing.
        var row = Math.Clamp(page, 0, column.RowCount - 1);
        // With a fraction the same point is brought back to the middle of the viewport, the
        // inverse of FixedColumnPlace.
        var wanted = fraction is { } f
            ? column.Tops[row] + f * column.SlotHeight(row) - FixedScroller.ViewportHeight / 2
            : column.Tops[row];                           // a bare page number puts the page's top at the top
        // A negative offset is clamped to 0 so the first page never asks to scroll above the top.
        FixedScroller.ChangeView(null, Math.Max(0, wanted), null, true);
    }

    // Buttons and the page-step keys move one whole page.
    private Task StepColumnPageAsync(int direction)
    {
        NoteUserScroll();
        // The page read from the scroll position wins over _fixedPage, which may lag behind a
        // scroll still settling.
        var current = FixedColumnPlace()?.Page ?? _fixedPage;
        var next = current + direction;
        // Stepping past either end does nothing; there is no wrap-around.
        if (next < 0 || next >= FixedPageCount)
            return Task.CompletedTask;
        _fixedPage = next;
        // A page no taller than half the viewport is centred, the point FixedColumnPlace reads the
        // current page from; a taller one keeps its top at the top.
        var centred = _column is { } column && next < column.RowCount
            && column.SlotHeight(next) * 2 <= FixedScroller.ViewportHeight;
        ScrollColumnTo(next, centred ? 0.5 : null);
        return Task.CompletedTask;
    }

    // Only pages near the viewport get a stage; the ones already built are moved and resized to the
    // column's current geometry.
    private void UpdateColumnPages()
    {
        var column = _column;
        if (column is null || column.RowCount <= 0)
            return;
        var top = FixedScroller.VerticalOffset;
        var viewport = FixedScroller.ViewportHeight;
        // Half a screen above and one and a half below, so the page being scrolled towards is filled
        // before it arrives.
        var first = top - viewport / 2;
        var last = top + viewport * 1.5;
        var wanted = new Dictionary<int, PdfPageRect>();
        // Starts at the row holding the top of the range and stops at the first row whose top lies
        // below its end.
        for (var row = column.RowAt(Math.Max(0, first));
             row < column.RowCount && column.Tops[row] <= last;
             row++)
        {
            // A row can hold more than one page rect, so pages are keyed by page number, not by
            // row.
            foreach (var page in column.PageRects(row))
                wanted[page.Page] = page;
        }
        // A page that left the range gives its whole stage back: the canvas is how a decoded page is kept,
        // and without this the column's pixel store grows for as long as the book is open.
        foreach (var page in _columnPages.Keys.Where(p => !wanted.ContainsKey(p)).ToList())
        {
            FixedCanvas.Children.Remove(_columnPages[page]);
            _columnPages.Remove(page);
        }
        foreach (var (page, rect) in wanted)
        {
            if (!_columnPages.TryGetValue(page, out var host))
            {
                host = new Grid { Background = new SolidColorBrush(_palette.Background) };
                _columnPages[page] = host;
                FixedCanvas.Children.Add(host);
                Canvas.SetLeft(host, rect.X);
                Canvas.SetTop(host, rect.Y);
                host.Width = rect.Width;
                host.Height = rect.Height;
                // Not awaited: the fill checks on return that this same host is still the page's
                // stage.
                _ = FillColumnPageAsync(page, host);      // staleness-checked
            }
            else
            {
                Canvas.SetLeft(host, rect.X);
                Canvas.SetTop(host, rect.Y);
                host.Width = rect.Width;
                host.Height = rect.Height;
            }
        }
    }

    private async Task FillColumnPageAsync(int page, Grid host)
    {
        var chunk = await FixedChunkAsync(page);
        // A render finishing after the window closed, after a mode change or after the host was
        // replaced is dropped.
        if (_closed || _mode != ViewMode.FixedColumn || !_columnPages.TryGetValue(page, out var live)
            || !ReferenceEquals(live, host))              // the column was rebuilt while this page rendered
            return;
        // The aspect is learnt before filling, so a page that differs from the guess queues a
        // column rebuild.
        LearnAspect(page, chunk);
        FillFixedSlot(host, chunk, page, host.Width, host.Height, _fixedSeq);
    }

    // A page's known aspect is kept, and a column built on the fallback guess is remeasured once
    // a page that does not match arrives; the rebuild only happens when the guess was actually wrong.
    private void LearnAspect(int page, Chunk chunk)
    {
        // A chunk with no known aspect, or a page already measured, changes nothing.
        if (KnownAspect(chunk) is not { } known || _aspects.ContainsKey(page))
            return;
        // Read before the new aspect is stored, since that store may itself change the fallback.
        var fallback = ColumnFallbackAspect;
        _aspects[page] = known;
        // Within 0.001 of the guess the geometry is already right; a rebuild already queued covers
        // this page too.
        if (Math.Abs(known - fallback) <= 0.001 || _columnRefreshQueued)
            return;
        _columnRefreshQueued = true;
        // Low priority lets a burst of pages be measured before the single rebuild runs.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            if (!_closed && _mode == ViewMode.FixedColumn)
                RefreshFixedColumn();
        });
    }

    // The pages around the reader's row are measured before the reader reaches them, so the column's
    // geometry is settled ahead of the scroll.
    private async void PrefetchColumnAspects()
    {
        var column = _column;
        if (column is null || column.RowCount <= 0)
            return;
        var row = column.RowAt(FixedScroller.VerticalOffset + FixedScroller.ViewportHeight / 2);
        // Runs only when the middle row changes, so a scroll inside one page starts no new
        // fetches.
        if (row == _columnAspectRow)
            return;
        _columnAspectRow = row;
        // Three pages back and six ahead, clamped to the column, favouring the reading direction.
        for (var page = Math.Max(0, row - 3); page <= Math.Min(column.RowCount - 1, row + 6); page++)
        {
            if (_aspects.ContainsKey(page))
                continue;
            var chunk = await FixedChunkAsync(page);
            // Each await may outlive the column's mode or the window; the loop stops rather than
            // measuring for a view that is gone.
            if (_closed || _mode != ViewMode.FixedColumn)
                return;
            LearnAspect(page, chunk);
        }
    }

    private void FixedScroller_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
    {
        if (_mode != ViewMode.FixedColumn || _column is null)
            return;
        // Pages are staged during the gesture too, so fast scrolling does not show empty slots.
        UpdateColumnPages();                              // do not wait for the gesture to end
        var place = FixedColumnPlace();
        if (place is { } p)
            _fixedPage = p.Page;
        // Position display and aspect prefetch wait for the scroll to settle.
        if (e.IsIntermediate)
            return;
        if (ReaderIsScrolling)
            MarkMoved();
        UpdatePlaceDisplay();
        PrefetchColumnAspects();
    }

    private void FixedScroller_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Rotation or window resize changes the fit, so the whole geometry is recomputed.
        if (_mode == ViewMode.FixedColumn)
            RefreshFixedColumn();
    }

    // Everything the column holds belongs to one build of it. A render still in flight for an old build
    // finds its stage (_columnPages.TryGetValue) gone and throws away the result.
    private void ClearFixedColumn()
    {
        // Bumping the generation marks the old build as gone for anything still referring to it.
        _columnGeneration++;
        _column = null;
        _columnPages.Clear();
        FixedCanvas.Children.Clear();
        _pendingColumnJump = null;
        _columnAspectRow = -1;
        // Reset so the next build can queue its own remeasure.
        _columnRefreshQueued = false;
    }
}
