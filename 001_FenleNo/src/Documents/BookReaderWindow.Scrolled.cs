/*
 * Shows a book in scrolled mode as a vertical stack of chunk pieces, each a RichTextBlock, inside
 * ScrollHost, and maps horizontal strip offsets to reading positions for right-to-left strips.
 * ShowScrolled clears the stack and lays out the landing piece. After layout it scrolls to the
 * saved place, and ExtendScrollAsync then loads neighbouring chunks while an edge is near the
 * view. DropFarPieces and UpdateScrolledImages keep pieces and loaded images to a band around the
 * view. _scrollGeneration is raised by each ClearScrolled, so queued callbacks and in-flight loads
 * from an earlier stack stop after their awaits. Pointer and manipulation events feed
 * ReaderIsScrolling, which separates user scrolls from programmatic ones, and ResolveTocAsync
 * fills the contents panels on its own client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Books.Proto;
using FenleNo.Core;
using FenleNo.Core.Documents;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace FenleNo.Documents;

public sealed partial class BookReaderWindow
{
    async Task ResolveTocAsync(CancellationToken ct)
    {
        // Returns at once when no book is open or every contents and page-list entry is already
        // resolved; All is true on an empty list, so two empty lists also skip the request.
        if (_book == null || (_toc.All(t => t.Resolved) && _pageList.All(t => t.Resolved))) return;
        BookClient? frozen = null;
        try
        {
            // The contents request runs on its own BookClient opened on the same source, not on
            // _client, which the reading view goes on using meanwhile.
            frozen = new BookClient();
            _tocClient = frozen;
            // A missing _file opens with an empty name and a size of zero.
            await frozen.OpenAsync(_openPath, _openUrl, _file?.Name ?? "",
                                   _file?.Size ?? 0, ct);
            Toc toc = await frozen.TocAsync(ct);
            // Close/reopen swaps _tocClient behind our back; only the client
            // this call owns may commit into the shell.
            if (ct.IsCancellationRequested || _closed || _book == null ||
                !ReferenceEquals(frozen, _tocClient)) return;
            // Both lists are replaced whole, never merged, so a second call starts from the
            // freshly returned contents.
            _toc = toc.Toc_.ToList();
            _pageList = toc.PageList.ToList();
            RefreshContents();
            // UpdatePlaceDisplay runs with _ready forced false, and the finally restores the
            // earlier value even if the update throws.
            bool wasReady = _ready;
            _ready = false;
            try { UpdatePlaceDisplay(); }
            finally { _ready = wasReady; }
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException) { }
        catch (Exception ex)
        {
            // The book itself is open; only the panels stay as they were.
            App.LogException(ex);
        }
        finally
        {
            // Clear the field only if a reopen has not replaced it; our own
            // client is always disposed.
            if (ReferenceEquals(_tocClient, frozen)) _tocClient = null;
            frozen?.Dispose();
        }
    }

    // -------------------------------------------------------------- scrolled

    /// <summary>True while the user is scrolling: pointer down, a direct
    /// manipulation, or a scroll input shortly before.</summary>
    private bool ReaderIsScrolling =>
        _scrollPointerDown || _directManipulation ||
        (Environment.TickCount64 - _userScrollAt) < 1500;
    /// <summary>
    /// Stamps the time in milliseconds; ReaderIsScrolling treats anything within the following 1500
    /// ms as a user scroll.
    /// </summary>
    void NoteUserScroll() => _userScrollAt = Environment.TickCount64;

    /// <summary>
    /// Hooks all three scrollers the same way, so ReaderIsScrolling holds whichever view mode is
    /// active.
    /// </summary>
    void WireScrolling()
    {
        foreach (var sv in new[] { ScrollHost, FixedScroller, StripScroller })
        {
            // The true argument asks for handled events too; the ScrollViewer marks wheel and
            // pointer events handled itself, and without it these handlers would not run.
            sv.AddHandler(UIElement.PointerWheelChangedEvent,
                new PointerEventHandler((_, _) => NoteUserScroll()), true);
            sv.AddHandler(UIElement.PointerPressedEvent,
                new PointerEventHandler((_, _) =>
                {
                    _scrollPointerDown = true;
                    NoteUserScroll();
                }), true);
            sv.AddHandler(UIElement.PointerReleasedEvent,
                new PointerEventHandler((_, _) =>
                {
                    _scrollPointerDown = false;
                    NoteUserScroll();
                }), true);
            // Losing capture also clears the pointer flag; otherwise a release that never arrives
            // would keep ReaderIsScrolling true.
            sv.AddHandler(UIElement.PointerCaptureLostEvent,
                new PointerEventHandler((_, _) =>
                {
                    _scrollPointerDown = false;
                    NoteUserScroll();
                }), true);
            sv.DirectManipulationStarted += (_, _) =>
            {
                _directManipulation = true;
                NoteUserScroll();
            };
            sv.DirectManipulationCompleted += (_, _) =>
            {
                _directManipulation = false;
                NoteUserScroll();
            };
        }
        StripStack.PointerWheelChanged += StripStack_PointerWheelChanged;
    }

    private void UpdateScrollMargin()
    {
        // The scrolled stack adds 12 px beyond both insets as padding, while the fixed scroller is
        // only inset and the strip honours just the bottom inset.
        ScrollStack.Padding = new Thickness(0, TopInset + 12, 0, BottomInset + 12);
        FixedScroller.Margin = new Thickness(0, TopInset, 0, BottomInset);
        StripScroller.Margin = new Thickness(0, 0, 0, BottomInset);
    }

    /// <summary>Typesetting for scrolled mode: the page width less the
    /// chosen margins, capped at a readable column width.</summary>
    private BookTypesetting ScrollTypesetting()
    {
        // Type settings come from Geometry(false); only the content width and height are worked
        // out here, with floors of 240 px for the page width and 160 px for the content height.
        var g = Geometry(false);
        double w = Math.Max(240, PageArea.ActualWidth);
        double margin = _prefs.Margins switch
        {
            BookMarginChoice.Small => 16,
            BookMarginChoice.Large => 80,
            _ => 44,
        };
        // Each side margin is capped at 8% of the width, then 16 px is taken off. Example: width
        // 1000, default margin 44, base size 18 gives inner 1000-88-16 = 896 and a cap of max(420,
        // 648) = 648, so the column is 648. Width 300 with Large gives a margin of min(80, 24) =
        // 24 and a column of 236.
        double inner = w - 2 * Math.Min(margin, w * 0.08) - 16;
        double column = Math.Min(Math.Max(160, inner), Math.Max(420, 36 * g.Type.BaseSize));
        return new BookTypesetting
        {
            BaseSize = g.Type.BaseSize,
            LineSpacing = g.Type.LineSpacing,
            Font = g.Type.Font,
            BookStyles = g.Type.BookStyles,
            Palette = g.Type.Palette,
            ContentWidth = column,
            ContentHeight = Math.Max(160, PageArea.ActualHeight - TopInset - BottomInset),
            Lang = g.Type.Lang
        };
    }

    /// <summary>Landing view (initial load / rebuild). atEnd shows the
    /// chunk's final lines near the view bottom.</summary>
    private void ShowScrolled(Chunk chunk, ChunkPlace? place, bool atEnd = false)
    {
        // ClearScrolled raises _scrollGeneration first, so the generation captured next belongs to
        // this stack alone.
        ClearScrolled();
        _scrollType = ScrollTypesetting();
        int generation = _scrollGeneration;
        ScrollPiece piece = BuildPiece(chunk);
        _pieces.Add(piece);
        ScrollStack.Children.Add(piece.Block);
        SetBusy(false);
        // The callback runs at low priority after the block is in the tree; UpdateLayout then
        // measures it so PieceTop and LineTop return real positions. A rebuild, a mode change or a
        // closed window before then drops the callback.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            if (_closed || _mode != ViewMode.Scrolled || generation != _scrollGeneration ||
                !_pieces.Contains(piece)) return;
            ScrollStack.UpdateLayout();
            ScrollToPlace(piece, place, atEnd);
            UpdatePlaceDisplay();
            // Started without awaiting; ExtendScrollAsync catches its own errors and guards
            // against reentry.
            ExtendScrollAsync();
        });
    }

    private ScrollPiece BuildPiece(Chunk chunk)
    {
        // Uses the typesetting fixed by ShowScrolled, so later pieces match the landing piece
        // until the next rebuild.
        BookTypesetting type = _scrollType ?? ScrollTypesetting();
        var builder = new BookFlowBuilder(chunk, type,
            (i, _) => OnLink(chunk, i));
        // Only the first flow returned by Build(true) is used, and link activations are routed to
        // OnLink together with this chunk.
        BookFlow flow = builder.Build(true)[0];
        var block = new RichTextBlock
        {
            Width = type.ContentWidth,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            IsTextSelectionEnabled = false,
            IsTextScaleFactorEnabled = false,
            FontSize = type.BaseSize,
            Foreground = type.TextBrush,
            FlowDirection = chunk.Direction == Direction.Rtl
                ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            TextReadingOrder = TextReadingOrder.DetectFromContent,
            Margin = new Thickness(0, 0, 0, type.BaseSize * 2)
        };
        foreach (var p in flow.Paragraphs) block.Blocks.Add(p);
        // ReadOffsets runs only once all paragraphs are in the block.
        flow.ReadOffsets();
        return new ScrollPiece { Chunk = chunk, Block = block, Flow = flow };
    }

    /// <summary>Target offset kept until the view settles, so reads right
    /// after ChangeView see where the view is going.</summary>
    private double? _pendingOffset;
    /// <summary>
    /// A set _pendingOffset wins over the live offset until a settled ViewChanged or ClearScrolled
    /// clears it.
    /// </summary>
    private double CurrentOffset => _pendingOffset ?? ScrollHost.VerticalOffset;
    void ScrollTo(double offset)
    {
        // Negative targets are clamped to 0; the jump has no animation, so the view settles on
        // exactly this offset.
        _pendingOffset = Math.Max(0, offset);
        ScrollHost.ChangeView(null, _pendingOffset, null, disableAnimation: true);
    }

    private double PieceTop(ScrollPiece piece)
    {
        try
        {
            // The piece's top in ScrollStack coordinates; a failed transform yields 0.
            var t = piece.Block.TransformToVisual(ScrollStack)
                              .TransformPoint(new Windows.Foundation.Point(0, 0));
            return t.Y;
        }
        catch { return 0; }
    }
    /// <summary>
    /// The space a piece takes in the stack, including its bottom margin, and the amount that
    /// prepending or removing it shifts everything below.
    /// </summary>
    private static double PieceHeight(ScrollPiece piece) =>
        piece.Block.ActualHeight + piece.Block.Margin.Bottom;

    /// <summary>Scroll so the place (place == null → piece top) sits just
    /// under the top inset; atEnd brings the piece's end near the view
    /// bottom.</summary>
    private void ScrollToPlace(ScrollPiece piece, ChunkPlace? place, bool atEnd)
    {
        double top = PieceTop(piece);
        double offset;
        if (atEnd)
        {
            // Brings the piece's end to 85% of the viewport height. Example: piece top 0, height
            // 5000, viewport 800 gives 5000 - 680 = 4320 before the inset is taken off.
            offset = top + piece.Block.ActualHeight - ScrollHost.ViewportHeight * 0.85;
        }
        else if (place is { } p &&
                 piece.Flow.OffsetOf(p.Block, p.Run, p.Offset) is { } charOffset &&
                 LineTop(piece.Block, charOffset) is { } lineTop)
        {
            // This branch needs both a character offset for the place and a measurable line; if
            // either is missing it falls back to the piece top.
            offset = top + lineTop;
        }
        else offset = top;
        // TopInset + 8 is taken off so the target line shows just below the top inset; ScrollTo
        // clamps anything below zero.
        ScrollTo(offset - TopInset - 8);
    }

    /// <summary>Top, relative to the block, of the line containing a
    /// character offset; null when not measurable yet.</summary>
    private static double? LineTop(RichTextBlock block, int offset)
    {
        try
        {
            TextPointer start = block.ContentStart;
            // The place's offset is absolute, so ContentStart's own offset is subtracted before
            // moving forward from the start.
            TextPointer pointer =
                start.GetPositionAtOffset(offset - start.Offset,
                                          LogicalDirection.Forward);
            if (pointer == null) return null;
            Windows.Foundation.Rect r = pointer.GetCharacterRect(LogicalDirection.Forward);
            // When the character sits inside a child element, its rect is in that element's
            // coordinates and is transformed into the block's.
            if (pointer.VisualParent is UIElement banner && banner != block)
                return banner.TransformToVisual(block)
                    .TransformPoint(new Windows.Foundation.Point(r.X, r.Y)).Y;
            return r.Y;
        }
        catch { return null; }
    }
    // ----------------------------------------------------------- place

    /// <summary>The piece and place at the top of the visible text.</summary>
    private (ScrollPiece Piece, ChunkPlace Place)? ScrollPlace()
    {
        if (_pieces.Count == 0) return null;
        // Probes 4 px below the top inset at the current or pending offset, matching the 8 px
        // slack that ScrollToPlace leaves.
        double probe = CurrentOffset + TopInset + 4;
        foreach (var piece in _pieces)
        {
            double top = PieceTop(piece);
            double height = piece.Block.ActualHeight;
            // Uses ActualHeight without the margin, so a probe in the gap below a piece falls
            // through to the next piece's spacer branch.
            if (probe > top + height) continue;       // fully above
            int offset;
            if (probe >= top)
            {
                try
                {
                    // Hit-tests 2 px in from the edge where lines start: the left for
                    // left-to-right text, the right for right-to-left.
                    double edgeX = piece.Block.FlowDirection == FlowDirection.RightToLeft
                        ? Math.Max(0, piece.Block.ActualWidth - 2) : 2;
                    offset = piece.Block.GetPositionFromPoint(
                        new Windows.Foundation.Point(edgeX, probe - top))?.Offset
                             ?? 0;
                }
                catch { offset = 0; }
            }
            else offset = int.MinValue + 1;            // spacer above content
            // int.MinValue + 1 asks PlaceAt for the lowest offset; if PlaceAt returns null, the
            // place falls back to FirstBlock with run -1 and offset 0.
            var pl = piece.Flow.PlaceAt(offset, piece.Chunk) ?? (piece.Flow.FirstBlock, -1, 0);
            return (piece, new ChunkPlace(pl.Item1, pl.Item2, pl.Item3));
        }
        // The probe is below every piece, so the place is the end of the last piece; the block
        // index is clamped to 0 for a chunk with no blocks.
        var last = _pieces[^1];
        var lp = last.Flow.PlaceAt(int.MaxValue, last.Chunk) ?? (Math.Max(0, last.Chunk.Blocks.Count - 1), -1, 0);
        return (last, new ChunkPlace(lp.Item1, lp.Item2, lp.Item3));
    }

    private void ScrollHost_ViewChanged(object? sender, ScrollViewerViewChangedEventArgs e)
    {
        // A settled view updates the place and image visibility; only a
        // user scroll marks the place as moved.
        if (_mode != ViewMode.Scrolled || _pieces.Count == 0) return;
        // Intermediate events only extend the stack; a settled view also drops the pending offset,
        // and MarkMoved fires only for user scrolls, never for ScrollTo jumps.
        if (!e.IsIntermediate)
        {
            _pendingOffset = null;
            if (ReaderIsScrolling) MarkMoved();
            UpdatePlaceDisplay();
            UpdateScrolledImages();
        }
        ExtendScrollAsync();
    }

    /// <summary>Wheel/key scrolling by whole screens in the current mode.</summary>
    Task ScrollByScreensAsync(int screens)
    {
        NoteUserScroll();
        switch (_mode)
        {
            case ViewMode.Scrolled:
                {
                    // A screen step leaves 24 px of overlap inside the insets, with a floor of 80.
                    // Example: viewport 900, insets 40 and 30 gives 806 per screen.
                    double step = Math.Max(80, ScrollHost.ViewportHeight - TopInset - BottomInset - 24);
                    // The animated ChangeView sets no _pendingOffset, but its base is
                    // CurrentOffset, so it continues from a pending jump that has not settled yet.
                    ScrollHost.ChangeView(null, CurrentOffset + screens * step, null, disableAnimation: false);
                    break;
                }
            case ViewMode.FixedColumn:
                FixedScroller.ChangeView(null, FixedScroller.VerticalOffset + screens * FixedScroller.ViewportHeight * 0.9, null, disableAnimation: false);
                break;
            case ViewMode.Strip:
                StripScrollBy(screens * StripScroller.ViewportWidth * 0.9);
                break;
        }
        // Every branch is synchronous, so the returned task is already complete.
        return Task.CompletedTask;
    }

    /// <summary>Granular scroll: a fraction of the viewport.</summary>
    Task ScrollByFractionAsync(double fraction)
    {
        NoteUserScroll();
        switch (_mode)
        {
            case ViewMode.Scrolled:
                ScrollHost.ChangeView(null, CurrentOffset + fraction * ScrollHost.ViewportHeight, null, disableAnimation: false);
                break;
            case ViewMode.FixedColumn:
                FixedScroller.ChangeView(null, FixedScroller.VerticalOffset + fraction * FixedScroller.ViewportHeight, null, disableAnimation: false);
                break;
            case ViewMode.Strip:
                StripScrollBy(fraction * StripScroller.ViewportWidth);
                break;
        }
        return Task.CompletedTask;
    }

    private async Task ExtendScrollAsync()
    {
        // _extending stops a ViewChanged raised during an await from starting a second pass over
        // _pieces.
        if (_extending || _pieces.Count == 0 || _book == null) return;
        _extending = true;
        int generation = _scrollGeneration;
        try
        {
            // Each pass adds at most one piece; keep adding while an edge is
            // within 1.5 screens of the view.
            int added = 0;
            while (added < MaxPieces)
            {
                ScrollHost.UpdateLayout();
                double view = Math.Max(1, ScrollHost.ViewportHeight);
                double offset = CurrentOffset;
                // Space between the view's bottom and the end of the content, while backAhead is
                // space above the view. Loading forward wins; the backward branch runs only when
                // forward needs nothing or there is no next chunk.
                double forwardAhead = ScrollHost.ExtentHeight - view - offset;
                double backAhead = offset;
                if (forwardAhead < view * 1.5 && NextChunkStart(_pieces[^1].Chunk) is { } next)
                {
                    var c = await LoadChunkAsync(next.Item1, next.Item2);
                    // After each await a close, mode change or rebuild ends the pass; the finally
                    // still clears _extending, but pruning and image updates are skipped.
                    if (_closed || _mode != ViewMode.Scrolled || generation != _scrollGeneration || _pieces.Count == 0) return;
                    // A forward chunk already in the stack (same Sec and First) ends the pass.
                    if (_pieces.Any(p => p.Chunk.Sec == c.Sec && p.Chunk.First == c.First)) break;
                    ScrollPiece piece = BuildPiece(c);
                    _pieces.Add(piece);
                    ScrollStack.Children.Add(piece.Block);
                    added++;
                    continue;
                }
                if (backAhead >= view * 1.5) break;
                if (PreviousChunkEnd(_pieces[0].Chunk) is not { } prev) break;
                var (psec, pfirst) = prev;
                var loaded = await LoadChunkAsync(psec, pfirst);
                if (_closed || _mode != ViewMode.Scrolled || generation != _scrollGeneration || _pieces.Count == 0) return;
                if (_pieces.Any(p => p.Chunk.Sec == loaded.Sec && p.Chunk.First == loaded.First))
                {
                    // A previous chunk already in the stack records its First in _chunkFloor for
                    // that section; the step still counts against MaxPieces.
                    _chunkFloor[(int)loaded.Sec] = loaded.First;
                }
                else
                {
                    ScrollPiece prepend = BuildPiece(loaded);
                    double beforeOffset = CurrentOffset;
                    _pieces.Insert(0, prepend);
                    ScrollStack.Children.Insert(0, prepend.Block);
                    ScrollStack.UpdateLayout();
                    // Prepending pushes the content down by the new piece's height, so the offset
                    // moves by the same amount and the view keeps its text. Example: offset 300
                    // with a 2000 px piece becomes 2300.
                    ScrollTo(beforeOffset + PieceHeight(prepend));
                }
                added++;
            }
            // Runs once the loop stops adding, so pieces loaded in this pass are pruned together.
            DropFarPieces();
            UpdateScrolledImages();
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException) { }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            _extending = false;
        }
    }

    /// <summary>Memory bound during long reads: keep a band around the view.
    /// Removal compensates offset so the visible position stays.</summary>
    private void DropFarPieces()
    {
        // A single piece is always kept; the first < last and last > first guards below also never
        // leave fewer than one.
        if (_pieces.Count <= 1) return;
        ScrollStack.UpdateLayout();
        double view = Math.Max(1, ScrollHost.ViewportHeight);
        double offset = CurrentOffset;
        // Each entry is a piece's top and its bottom including margin, measured after UpdateLayout
        // so the values are current.
        var tops = _pieces.Select(p =>
        {
            double top = PieceTop(p);
            return (top, top + PieceHeight(p));
        }).ToList();
        // Keep three screens above and four below the view, and at most
        // MaxPieces pieces, dropping the farther edge first.
        int first = 0, last = _pieces.Count - 1;
        while (first < last && tops[first].Item2 < offset - view * 3) first++;
        while (last > first && tops[last].Item1 > offset + view * 4) last--;
        // When over MaxPieces, compares the gap above the view with the gap below it and drops
        // from the side whose outermost piece is farther.
        while (last - first + 1 > MaxPieces)
        {
            if (offset - tops[first].Item2 > tops[last].Item1 - (offset + view))
                first++;
            else
                last--;
        }
        if (first == 0 && last == _pieces.Count - 1) return;
        // Height removed above the view, margins included, taken from piece tops before anything
        // is removed.
        double trimmedAbove = first > 0 ? tops[first].Item1 - tops[0].Item1 : 0;
        // The tail is removed before the head, so removals at the end leave the indices below
        // first unchanged.
        for (int i = _pieces.Count - 1; i > last; i--) RemovePiece(i);
        for (int i = first - 1; i >= 0; i--) RemovePiece(i);
        // The view jumps back by the removed height so the same text stays on screen. Example:
        // offset 5000 with 3000 px removed above gives 2000.
        if (trimmedAbove > 0) ScrollTo(offset - trimmedAbove);
    }

    private void RemovePiece(int index)
    {
        ScrollPiece piece = _pieces[index];
        _pieces.RemoveAt(index);
        ScrollStack.Children.Remove(piece.Block);
        foreach (var slot in piece.Flow.Images)
        {
            // Clearing Requested makes a LoadScrolledImage still in flight throw its result away,
            // since it also checks that its piece is still in _pieces.
            slot.Requested = false;
            slot.Control.Source = null;
        }
    }

    /// <summary>Images within a screen of the view load; those more than
    /// three screens away are released, and at most MaxPieces stay loaded
    /// (the farthest go first).</summary>
    private void UpdateScrolledImages()
    {
        if (_pieces.Count == 0 || _client == null) return;
        double view = Math.Max(1, ScrollHost.ViewportHeight);
        // The view band in stack coordinates, based on the pending offset when there is one.
        double top = CurrentOffset, bottom = top + view;
        var candidates = new List<(BookImageSlot Slot, double Distance)>();
        foreach (var piece in _pieces)
            foreach (var slot in piece.Flow.Images)
            {
                double y;
                try
                {
                    y = slot.Control.TransformToVisual(ScrollStack)
                                    .TransformPoint(new Windows.Foundation.Point(0, 0)).Y;
                }
                catch { continue; }
                // Distance is 0 for an image overlapping the view, otherwise the gap to the nearer
                // edge of the view.
                double distance = y + slot.Height < top ? top - (y + slot.Height)
                                 : y > bottom ? y - bottom : 0;
                // Images within one screen load; those beyond three screens are released; those in
                // between keep their state.
                if (distance <= view) { if (!slot.Requested) LoadScrolledImage(piece, slot); }
                else if (distance > view * 3 && slot.Requested)
                {
                    slot.Requested = false;
                    slot.Control.Source = null;
                }
                if (slot.Requested) candidates.Add((slot, distance));
            }
        // Each requested slot, including those LoadScrolledImage has just marked, is ranked by
        // distance, and the farthest are released until at most MaxPieces remain. Example: 10
        // requested with MaxPieces 6 releases the 4 farthest.
        foreach (var (slot, _) in candidates.OrderByDescending(c => c.Distance)
                                            .Take(Math.Max(0, candidates.Count - MaxPieces)))
        {
            slot.Requested = false;
            slot.Control.Source = null;
        }
    }

    /// <summary>
    /// Runs as async void with every failure caught inside. Requested is set before the first
    /// await, so later image passes do not request the same slot again while it loads.
    /// </summary>
    private async void LoadScrolledImage(ScrollPiece piece, BookImageSlot slot)
    {
        var client = _client;
        if (client == null) return;
        slot.Requested = true;
        // Decoding targets the slot width in physical pixels: a 300 px slot at scale 1.5 decodes
        // at 450.
        double raster = RootGrid.XamlRoot?.RasterizationScale ?? 1;
        try
        {
            var r = await client.ResourceAsync(slot.Id, CancellationToken.None);
            // The result is dropped if the window closed, the piece was removed, or the slot was
            // released during the await.
            if (_closed || !_pieces.Contains(piece) || !slot.Requested) return;
            var decoded = await BookImages.DecodeAsync(r, slot.Width * raster);
            if (_closed || !_pieces.Contains(piece) || !slot.Requested) return;
            slot.Control.Source = decoded;
        }
        catch (BookException ex) when (ex.IsCancelled) { slot.Requested = false; }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }

    /// <summary>Rebuild the current pieces at the current place, e.g. after
    /// a resize. With onlyIfGeometryChanged it is skipped while the column
    /// width is unchanged.</summary>
    private void RelayoutScrolled(bool onlyIfGeometryChanged)
    {
        if (_pieces.Count == 0) return;
        var newType = ScrollTypesetting();
        // Only ContentWidth is compared, with a 0.5 px tolerance; it already follows the page
        // width, margins and base size.
        if (onlyIfGeometryChanged && _scrollType is { } old &&
            Math.Abs(newType.ContentWidth - old.ContentWidth) < 0.5)
            return;
        if (ScrollPlace() is not (var piece, var place)) return;
        // The rebuild keeps only the chunk at the current place; ExtendScrollAsync loads the
        // neighbouring chunks again afterwards.
        ShowScrolled(piece.Chunk, place);
    }

    private void ClearScrolled()
    {
        // Raising the generation makes queued ShowScrolled callbacks and running ExtendScrollAsync
        // passes bail after their next await.
        _scrollGeneration++;
        _pendingOffset = null;
        foreach (var piece in _pieces)
            foreach (var slot in piece.Flow.Images)
            {
                // Images are released before the pieces are dropped, so loads in flight discard
                // their results.
                slot.Requested = false;
                slot.Control.Source = null;
            }
        _pieces.Clear();
        ScrollStack.Children.Clear();
    }

    // ------------------------------------------------ vertical strip

    /// <summary>Horizontal offset of the strip, or the pending target while
    /// a ChangeView settles.</summary>
    private double StripOffset => _stripPendingOffset
        ?? StripScroller.HorizontalOffset;
    /// <summary>
    /// Sum of every strip piece's width, recomputed on each access.
    /// </summary>
    private double StripTotal => _strip.Sum(p => p.StripWidth);
    /// <summary>Total width of the strip pieces before the given one.</summary>
    private double StripReadingStart(VerticalStripPiece piece)
    {
        // A piece missing from _strip yields the full strip width.
        double before = 0;
        foreach (var p in _strip)
        {
            if (ReferenceEquals(p, piece)) break;
            before += p.StripWidth;
        }
        return before;
    }
    /// <summary>Physical→reading: RTL strips are read from the right end,
    /// so reading advances by decreasing physical offset.</summary>
    private double StripViewReading => _stripRtl
        ? Math.Max(0, StripTotal - (StripOffset + StripScroller.ViewportWidth))
        : Math.Max(0, StripOffset);

    private void StripScrollTo(double offset)
    {
        _stripPendingOffset = Math.Max(0, offset);
        StripScroller.ChangeView(_stripPendingOffset, null, null, disableAnimation: true);
    }
    /// <summary>
    /// Inverse of StripViewReading. Example: total 10000, viewport 1000, reading 7000 on a
    /// right-to-left strip gives physical offset 2000; StripScrollTo clamps negatives.
    /// </summary>
    private void StripScrollToReading(double reading) =>
        StripScrollTo(_stripRtl ? StripTotal - reading - StripScroller.ViewportWidth : reading);
    /// <summary>Wheel/keys move in reading direction: RTL strips advance by
    /// subtracting physical offset.</summary>
    private void StripScrollBy(double reading)
    {
        NoteUserScroll();
        // A positive reading step moves left on a right-to-left strip; the animated ChangeView
        // leaves _stripPendingOffset untouched.
        double physical = StripOffset + (_stripRtl ? -reading : reading);
        StripScroller.ChangeView(Math.Max(0, physical), null, null, disableAnimation: false);
    }

    /// <summary>One chunk laid out vertically for the strip; null (and
    /// vertical layout marked unavailable) when the layout fails.</summary>
    private VerticalStripPiece? BuildStripPiece(Chunk chunk)
    {
        // The strip geometry from Geometry(true) is computed once and cached in _stripGeometry for
        // all later strip pieces.
        PageGeometry geometry = _stripGeometry ??= Geometry(true);
        try
        {
            return new VerticalStripPiece(
                VerticalChunkLayout.Build(chunk, geometry.Type, null, _stripRtl, i => OnLink(chunk, i)),
                geometry.Type.ContentHeight,
                i => OnLink(chunk, i));
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            // A layout failure marks vertical layout unavailable and returns null instead of
            // throwing.
            _verticalUnavailable = true;
            return null;
        }
    }
}
