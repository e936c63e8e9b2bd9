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
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace FenleNo.Documents;

public sealed partial class BookReaderWindow
{
    /// <summary>
    /// A chunk holds the bytes from First up to End; the last chunk of a section also takes any
    /// offset past End, and an empty chunk (First == End) takes any offset from First on.
    /// </summary>
    private static bool Holds(Chunk chunk, ulong byteOffset) =>
        byteOffset >= chunk.First && (byteOffset < chunk.End || chunk.Last || chunk.First == chunk.End);

    // Chunk cache: eight entries, least recently used out first, and a chunk already being fetched is
    // shared rather than requested twice.
    private bool IsCached(int sec, ulong byteOffset) =>
        _chunks.Values.Any(c => c.Sec == sec && Holds(c, byteOffset));

    /// <summary>
    /// A hit moves the key to the back of _chunkOrder, which is the eviction order.
    /// </summary>
    private Task<Chunk> LoadChunkAsync(int sec, ulong byteOffset)
    {
        foreach (var ((cs, first), chunk) in _chunks)
        {
            if (cs == sec && Holds(chunk, byteOffset))
            {
                _chunkOrder.Remove((cs, first));
                _chunkOrder.Add((cs, first));
                return Task.FromResult(chunk);
            }
        }
        // In-flight loads are keyed by the byte asked for, so two requests for different bytes of
        // one chunk can still fetch it twice.
        if (_chunkLoads.TryGetValue((sec, byteOffset), out var loading))
            return loading;                               // a prefetch is already bringing it in
        var task = FetchChunkAsync(sec, byteOffset);
        // A task already finished is not registered, since its finally has run and would never
        // remove it.
        if (!task.IsCompleted)
            _chunkLoads[(sec, byteOffset)] = task;
        return task;
    }

    // Cached under the chunk's own start rather than the byte that was asked for, so any later request
    // inside the chunk finds it. A book closed meanwhile caches nothing.
    private async Task<Chunk> FetchChunkAsync(int sec, ulong byteOffset)
    {
        // Throws at once when no client is open, before any request is made.
        var client = _client ?? throw new BookException(ErrorKind.Closed, "the book was closed");
        try
        {
            var chunk = await client.ChunkAsync(sec, byteOffset);
            // A reply for a client that was replaced meanwhile is returned to the caller but not
            // cached.
            if (ReferenceEquals(client, _client))
            {
                var key = ((int)chunk.Sec, chunk.First);
                _chunks[key] = chunk;
                _chunkOrder.Remove(key);
                _chunkOrder.Add(key);
                // Holds the cache at eight chunks, evicting from the front of _chunkOrder.
                while (_chunkOrder.Count > ChunkCacheSize)
                {
                    _chunks.Remove(_chunkOrder[0]);
                    _chunkOrder.RemoveAt(0);
                }
            }
            return chunk;
        }
        finally
        {
            // Only the current client's bookkeeping is touched; a new book's map is left alone.
            if (ReferenceEquals(client, _client))
                _chunkLoads.Remove((sec, byteOffset));
        }
    }

    private async void Prefetch((int Sec, ulong Byte)? place)
    {
        // Nothing is fetched when there is no next place or the chunk is already held.
        if (place is not { } p || IsCached(p.Sec, p.Byte))
            return;
        try
        {
            await LoadChunkAsync(p.Sec, p.Byte);
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException) { }
        catch (Exception ex) { App.LogException(ex); }
    }

    private int NextLinear(int sec)
    {
        if (_book is null)
            return -1;
        for (var s = sec + 1; s < _book.Sections.Count; s++)
        {
            if (_book.Sections[s].Linear)
                return s;
        }
        return -1;
    }

    private int PreviousLinear(int sec)
    {
        if (_book is null)
            return -1;
        // Math.Min lets a start past the end search from the last section.
        for (var s = Math.Min(sec, _book.Sections.Count) - 1; s >= 0; s--)
        {
            if (_book.Sections[s].Linear)
                return s;
        }
        return -1;
    }

    /// <summary>
    /// A book with no linear section still yields section 0.
    /// </summary>
    private int FirstLinear() => _book is null ? 0 : Math.Max(0, NextLinear(-1));
    private int LastLinear() => _book is null ? 0 : Math.Max(0, PreviousLinear(_book.Sections.Count));

    private (int Sec, ulong Byte)? NextChunkStart(Chunk chunk)
    {
        // A chunk that is not last and not empty continues at its End inside the same section.
        if (!chunk.Last && chunk.End > chunk.First)
            return ((int)chunk.Sec, chunk.End);           // the server split this section across chunks
        var section = NextLinear((int)chunk.Sec);
        return section < 0 ? null : (section, 0UL);
    }

    private (int Sec, ulong Byte)? PreviousChunkEnd(Chunk chunk)
    {
        // Within a split section the chunk before ends one byte before this one starts -- unless stepping
        // back already came back to this same chunk, which _chunkFloor records.
        if (chunk.First > 0 && _chunkFloor.GetValueOrDefault((int)chunk.Sec) < chunk.First)
            return ((int)chunk.Sec, chunk.First - 1);
        var section = PreviousLinear((int)chunk.Sec);
        if (section < 0 || _book is null)
            return null;
        var length = _book.Sections[section].Length;
        // The last byte of the previous linear section; an empty section gives 0.
        return (section, length > 0 ? length - 1 : 0);
    }

    private bool IsVerticalChunk(Chunk chunk) =>
        !_verticalUnavailable && _prefs.Vertical == BookVerticalChoice.AsInBook
        && chunk.WritingMode != WritingMode.HorizontalTb;

    // Reading-bar heights as measured, kept within a sensible range so an unmeasured bar still gets
    // a representative height.
    private double TopInset => Math.Clamp(_topBarHeight, 44, 72);
    private double BottomInset => Math.Clamp(_bottomBarHeight, 48, 72);

    // Only a visible bar is measured, and the top bar not while a status notice sits in it, so the
    // notice is not taken for the bar's height.
    private void MeasureBars()
    {
        // A zero height means the bar is not laid out yet; the last measured value is kept.
        if (TopBar.Visibility == Visibility.Visible && _syncNotice is null && TopBar.ActualHeight > 0)
            _topBarHeight = TopBar.ActualHeight;
        if (BottomBar.Visibility == Visibility.Visible && BottomBar.ActualHeight > 0)
            _bottomBarHeight = BottomBar.ActualHeight;
    }

    private bool IsLandscape => PageArea.ActualWidth > PageArea.ActualHeight;
    // Scrolling is one long document, so there is no pagination to pair pages over: "continuous"
    // forces the single-page layout the option was named for.
    private bool TwoPagesAllowed =>
        _dualPage && !_continuous && IsLandscape && PageArea.ActualWidth >= 600;
    private bool BookIsVertical => _book is not null && _book.WritingMode != WritingMode.HorizontalTb
        && _prefs.Vertical == BookVerticalChoice.AsInBook && !_verticalUnavailable;

    private PageGeometry Geometry(bool vertical)
    {
        MeasureBars();
        var width = Math.Max(240, PageArea.ActualWidth);
        var height = Math.Max(240, PageArea.ActualHeight);
        var baseSize = BaseFontSize();
        var (side, verticalMargin) = _prefs.Margins switch
        {
            BookMarginChoice.Small => (16.0, 6.0),
            BookMarginChoice.Large => (80.0, 28.0),
            _ => (44.0, 16.0)
        };
        // Each side is capped at 8% of the width. At 500 wide a Large margin of 80 becomes 40.
        side = Math.Min(side, width * 0.08);              // never more than 16% of the width in total
        var top = TopInset + verticalMargin;
        var bottom = BottomInset + verticalMargin;
        var areaWidth = Math.Max(160, width - 2 * side);
        var areaHeight = Math.Max(160, height - top - bottom);
        var gap = Math.Max(24, baseSize * 2);
        var twoUp = TwoPagesAllowed;
        // Vertical text may take the whole width; horizontal lines are kept to a readable measure.
        var perPage = vertical ? double.MaxValue : Math.Max(420, 36 * baseSize);
        // Two-up splits the area less the gap in half, each page at least 80 and no wider than the
        // measure.
        var contentWidth = twoUp ? Math.Max(80, Math.Min((areaWidth - gap) / 2, perPage)) : Math.Min(areaWidth, perPage);
        var spreadWidth = twoUp ? contentWidth * 2 + gap : contentWidth;
        // Rounded so the spread starts on a whole pixel and text is not blurred.
        var originX = Math.Round((width - spreadWidth) / 2);
        Rect horizontalBox(double left) => new(left, top, contentWidth, areaHeight);
        var firstBox = horizontalBox(originX);
        var secondBox = horizontalBox(originX + contentWidth + gap);
        var firstAlone = horizontalBox(Math.Round((width - contentWidth) / 2));
        // In a book whose pages turn left the first page of the spread sits in the right-hand box.
        var (first, second) = PagesTurnLeft ? (secondBox, firstBox) : (firstBox, secondBox);
        return new PageGeometry(new BookTypesetting
        {
            BaseSize = baseSize,
            LineSpacing = _prefs.LineSpacing,
            Font = _prefs.Font,
            BookStyles = _prefs.BookStyles,
            Palette = _palette,
            ContentWidth = contentWidth,
            ContentHeight = areaHeight,
            Lang = _book?.Metadata?.Language ?? ""
        }, twoUp, first, second, firstAlone);
    }

    private PageGeometry EnsureGeometry() => _geometry ??= Geometry(BookIsVertical);

    // Cached per chunk, least recently used out first, so stepping back over a chunk boundary keeps the
    // pagination that was just computed.
    private BookChunkLayout LayoutFor(Chunk chunk)
    {
        foreach (var existing in _layouts)
        {
            if (existing.Chunk.Sec == chunk.Sec && existing.Chunk.First == chunk.First)
            {
                Touch(existing);
                return existing;
            }
        }
        var geometry = EnsureGeometry();
        BookChunkLayout? layout = null;
        if (IsVerticalChunk(chunk))
        {
            try
            {
                // The flag is true for every vertical mode except VerticalLr, so right-to-left
                // columns are the default.
                layout = VerticalChunkLayout.Build(chunk, geometry.Type, PageCanvas,
                    chunk.WritingMode != WritingMode.VerticalLr,
                    i => OnLink(chunk, i));
            }
            catch (Exception ex)
            {
                App.LogException(ex);                     // from here on the horizontal layout is used
                // Set once and never cleared here, so one failure switches vertical layout off for
                // the rest of the session.
                _verticalUnavailable = true;
            }
        }
        layout ??= RichTextChunkLayout.Build(chunk, geometry.Type, PageCanvas,
            (i, _) => OnLink(chunk, i), chunk.Direction == Direction.Rtl);
        // A new layout starts hidden; only ShowSpread puts its pages on screen.
        layout.Hide();
        _layouts.Add(layout);
        return layout;
    }

    private void Touch(BookChunkLayout layout)
    {
        _layouts.Remove(layout);
        _layouts.Add(layout);
    }

    // Besides the layouts on screen only the two most recently used are kept; the rest are released.
    private void TrimLayouts()
    {
        var kept = 0;
        for (var i = _layouts.Count - 1; i >= 0; i--)
        {
            var layout = _layouts[i];
            // Layouts on screen are skipped and do not count towards the two kept.
            if (_first is { } f && ReferenceEquals(f.Layout, layout))
                continue;
            if (_second is { } s && ReferenceEquals(s.Layout, layout))
                continue;
            // Walks from most to least recent, so the two newest off-screen layouts survive.
            if (kept++ >= 2)
            {
                layout.Dispose();
                _layouts.RemoveAt(i);
            }
        }
    }

    private void DisposeLayouts()
    {
        foreach (var layout in _layouts)
            layout.Dispose();
        _layouts.Clear();
        _first = null;
        _second = null;
    }

    private void ClearPaged()
    {
        DisposeLayouts();
        _anchor = null;
        _geometry = null;
        PageCanvas.Children.Clear();
    }

    private bool IsCover(PageRef page) => _coverSeparate && page.Page == 0
                                        && PreviousChunkEnd(page.Layout.Chunk) is null;

    private void ShowSpread(PageRef first, PageRef? second = null, ChunkPlace? anchor = null)
    {
        var geometry = EnsureGeometry();
        _first = first;
        _second = second;
        Touch(first.Layout);
        if (second is { } pinned)
            Touch(pinned.Layout);
        // Every layout gets Show, and those not in the spread get an empty list, which takes their
        // earlier pages down.
        foreach (var layout in _layouts)
        {
            var pages = new List<(int Page, Rect Box)>();
            if (ReferenceEquals(layout, first.Layout))
                pages.Add((first.Page, second is null ? geometry.Alone : geometry.First));
            if (second is { } s && ReferenceEquals(layout, s.Layout))
                pages.Add((s.Page, geometry.Second));
            layout.Show(pages);
        }
        _anchor = anchor ?? first.Layout.PlaceOfPage(first.Page);
        TrimLayouts();
        LoadImagesNear();
        UpdatePlaceDisplay();
        UpdateLayoutToggles();
        SetBusy(false);
        var shown = second ?? first;
        // Within three pages of the chunk's end the next chunk is fetched ahead.
        if (shown.Page + 3 >= shown.Layout.PageCount)
            Prefetch(NextChunkStart(shown.Layout.Chunk));
    }

    // The next page as a reference, loading chunks on demand. Layouts are keyed by chunk, not by window,
    // so stepping across a chunk reuses the pagination already computed when the spread backs over it.
    private async Task<PageRef?> StepAsync(PageRef page, int direction, int seq)
    {
        if (direction > 0 && page.Page + 1 < page.Layout.PageCount)
            return new PageRef(page.Layout, page.Page + 1);
        if (direction < 0 && page.Page > 0)
            return new PageRef(page.Layout, page.Page - 1);
        (int Sec, ulong Byte)? place = direction > 0 ? NextChunkStart(page.Layout.Chunk) : PreviousChunkEnd(page.Layout.Chunk);
        if (place is not { } p)
            return null;
        foreach (var layout in _layouts)
        {
            // A layout already built for the target chunk is reused, keeping its pagination.
            if (layout.Chunk.Sec == p.Sec && Holds(layout.Chunk, p.Byte) && layout.PageCount > 0)
                return new PageRef(layout, direction > 0 ? 0 : layout.PageCount - 1);
        }
        // The busy indicator is shown only when a network fetch will happen.
        if (!IsCached(p.Sec, p.Byte))
            SetBusy(true);
        var chunk = await LoadChunkAsync(p.Sec, p.Byte);
        // A newer navigation, a mode change or closing discards this step.
        if (_closed || seq != _navSeq || _mode != ViewMode.Paged)
            return null;
        // The server can answer with the chunk already shown; stepping on from it would repeat
        // pages.
        if (chunk.Sec == page.Layout.Chunk.Sec && chunk.First == page.Layout.Chunk.First)
        {
            // The same chunk came back: take the adjacent section instead. Stepping back records the
            // floor first so the chunk is not stepped back into again.
            (int Sec, ulong Byte)? next = null;
            if (direction < 0)
            {
                _chunkFloor[(int)chunk.Sec] = chunk.First;
                next = PreviousChunkEnd(chunk);
            }
            else
            {
                var section = NextLinear((int)chunk.Sec);
                if (section >= 0)
                    next = (section, 0);
            }
            if (next is not { } n)
                return null;
            chunk = await LoadChunkAsync(n.Sec, n.Byte);
            if (_closed || seq != _navSeq || _mode != ViewMode.Paged)
                return null;
        }
        var neighbor = LayoutFor(chunk);
        // A chunk that lays out to no pages ends the step.
        return neighbor.PageCount == 0 ? null : new PageRef(neighbor, direction > 0 ? 0 : neighbor.PageCount - 1);
    }

    // Positions on a loaded chunk: with atEnd the LAST spread of that chunk is shown, so stepping back
    // into it continues without missing any text.
    private async Task ShowPagedAtAsync(Chunk chunk, ChunkPlace? place, bool atEnd, int seq)
    {
        var geometry = EnsureGeometry();
        var layout = LayoutFor(chunk);
        if (layout.PageCount == 0)
            return;
        var pageIndex = atEnd ? layout.PageCount - 1 : place is { } p ? layout.PageOf(p) : 0;
        var first = new PageRef(layout, pageIndex);
        PageRef? second = null;
        if (geometry.TwoUp)
        {
            if (atEnd)
            {
                var left = new PageRef(layout, pageIndex - 1);
                // The cover stays alone, so a restored last spread is never paired with it.
                if (pageIndex > 0 && !IsCover(first) && !IsCover(left))
                {
                    second = first;                       // the spread being restored: this page second
                    first = left;
                }
            }
            else if (!IsCover(first))
            {
                // Awaiting the second page can span a fetch; a newer navigation discards this
                // spread.
                second = await StepAsync(first, +1, seq);
                if (_closed || seq != _navSeq || _mode != ViewMode.Paged)
                    return;
            }
        }
        ShowSpread(first, second, atEnd ? null : place);
    }

    // Anything that changes the measure (a new font size, a window resize, a rotation) lays the pages out
    // again, pinned to the place being read so the same text comes up at the new geometry. When the
    // measure is unchanged only the boxes the pages sit in are updated.
    private async Task RelayoutPagedAsync(bool onlyIfGeometryChanged)
    {
        if (_first is not { } first)
            return;
        var geometry = Geometry(BookIsVertical);
        // Under half a pixel of change in either dimension counts as the same measure.
        if (onlyIfGeometryChanged && _geometry is { } old && old.TwoUp == geometry.TwoUp
            && Math.Abs(old.Type.ContentWidth - geometry.Type.ContentWidth) < 0.5
            && Math.Abs(old.Type.ContentHeight - geometry.Type.ContentHeight) < 0.5)
        {
            // Same measure, e.g. an orientation flip that kept the box: the layouts stand, only the
            // left/right pairing under them changes.
            _geometry = old with { First = geometry.First, Second = geometry.Second, Alone = geometry.Alone };
            ShowSpread(first, _second, _anchor);
            return;
        }
        // The anchor is taken before the layouts are disposed, since PlaceOfPage needs the live
        // layout.
        var place = _anchor ?? first.Layout.PlaceOfPage(first.Page);
        var chunk = first.Layout.Chunk;
        DisposeLayouts();
        _geometry = geometry;
        // A new sequence cancels any step still awaiting a chunk from the old layout.
        var seq = ++_navSeq;
        _navBusy = false;
        try
        {
            await ShowPagedAtAsync(chunk, place, false, seq);
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException)
        {
            // The facing page could not be fetched: the page being read is shown alone.
            if (!_closed && seq == _navSeq && _mode == ViewMode.Paged)
            {
                SetBusy(false);
                var layout = _layouts.FirstOrDefault(l => l.Chunk.Sec == chunk.Sec && l.Chunk.First == chunk.First);
                if (layout is { PageCount: > 0 })
                    ShowSpread(new PageRef(layout, place is { } p ? layout.PageOf(p) : 0), null, place);
            }
        }
    }
}
