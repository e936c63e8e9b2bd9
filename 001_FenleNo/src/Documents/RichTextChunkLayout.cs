using System;
using System.Collections.Generic;
using System.Linq;
using FenleNo.Books.Proto;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace FenleNo.Documents;

/// <summary>
/// A chunk laid out by RichTextBlock and RichTextBlockOverflow.
///
/// Each flow of the chunk starts in a RichTextBlock and continues in a chain of
/// RichTextBlockOverflow controls, one per page. Every page is a <see cref="BookPageFrame"/>
/// on the host canvas, measured once at the content size and moved to a column slot when it
/// is shown, or parked when it is not.
/// </summary>
sealed class RichTextChunkLayout : BookChunkLayout
{
    // Guards against an overflow chain that never stops asking for more pages.
    const int MaxPagesPerFlow = 4000;

    readonly Canvas _host;
    readonly List<BookFlow> _flows;
    readonly List<Page> _pages = [];

    RichTextChunkLayout(Chunk chunk, Canvas host, List<BookFlow> flows) : base(chunk)
    {
        _host = host;
        _flows = flows;
    }

    public override int PageCount => _pages.Count;

    protected override IEnumerable<BookImageSlot> Images
        => _flows.SelectMany(f => f.Images);

    public static RichTextChunkLayout Build(Chunk chunk, BookTypesetting type,
        Canvas host, Action<int, Hyperlink> onLink, bool rightToLeft)
    {
        // Flows are split at breaks; Paginate measures each one as it lays it out.
        List<BookFlow> flows = new BookFlowBuilder(chunk, type, onLink).Build(joinFlows: false);
        RichTextChunkLayout layout = new(chunk, host, flows);
        layout.Paginate(type, rightToLeft
            ? FlowDirection.RightToLeft : FlowDirection.LeftToRight);
        return layout;
    }

    BookPageFrame Frame(FrameworkElement page, Size size)
    {
        BookPageFrame frame = new() { Width = size.Width, Height = size.Height };
        frame.Children.Add(page);
        // A new frame stays parked until Show places it.
        Park(frame);
        _host.Children.Add(frame);
        return frame;
    }

    void Paginate(BookTypesetting type, FlowDirection direction)
    {
        Size size = new(type.ContentWidth, type.ContentHeight);
        // Each flow gets its own chain of pages, appended to the single page list in flow order.
        for (int i = 0; i < _flows.Count; i++)
        {
            BookFlow one = _flows[i];
            RichTextBlock first = new()
            {
                Width = size.Width,
                Height = size.Height,
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = false,
                IsTextScaleFactorEnabled = false,
                FontSize = type.BaseSize,
                Foreground = type.TextBrush,
                FlowDirection = direction,
                TextReadingOrder = TextReadingOrder.DetectFromContent,
                OpticalMarginAlignment = OpticalMarginAlignment.TrimSideBearings,
            };
            foreach (Paragraph paragraph in one.Paragraphs)
            {
                first.Blocks.Add(paragraph);
            }
            BookPageFrame firstFrame = Frame(first, size);

            first.Measure(size);
            // Read offsets only after the first block is measured, so its text pointers resolve.
            one.ReadOffsets();

            int firstPage = _pages.Count;
            _pages.Add(new Page(first, firstFrame, i, Offset(first.ContentStart)));
            FrameworkElement last = first;
            bool more = first.HasOverflowContent;
            // First pass only measures each new overflow, which is fast but may stop short.
            Extend(i, size, direction, ref last, more, settle: false);
            // A layout pass can reveal overflow that measuring alone did not.
            _host.UpdateLayout();
            // Check the chain's last page again after the full layout pass, and settle the rest
            // with one layout pass per page.
            more = HasMore(last);
            if (more)
            {
                Extend(i, size, direction, ref last, more, settle: true);
            }

            // The flow's end offset closes its last page.
            int flowEnd = Offset(first.ContentEnd);
            for (int k = firstPage + 1; k < _pages.Count; k++)
            {
                // Overflow starts are read again after layout, since the measured ones can move
                // once layout settles.
                _pages[k].Start = Offset(StartOf(_pages[k].Element));
            }
            for (int k = firstPage; k < _pages.Count; k++)
            {
                // A page ends where the next page of the same flow starts; the flow's last page
                // ends at the flow end.
                _pages[k].End = k + 1 < _pages.Count && _pages[k + 1].Flow == i
                    ? _pages[k + 1].Start : flowEnd;
            }
            foreach (BookLinkSlot link in one.Links)
            {
                link.Page = PageAtOffset(i, Offset(link.Anchor.ContentStart));
            }
            foreach (BookImageSlot image in one.Images)
            {
                image.Page = PageAtOffset(i, Offset(image.Container.ContentStart));
            }
        }
    }

    void Extend(int flow, Size size, FlowDirection direction,
        ref FrameworkElement last, bool more, bool settle)
    {
        // Stops when the chain has no overflow left, or after MaxPagesPerFlow pages in this call.
        for (int guard = 0; more && guard++ < MaxPagesPerFlow;)
        {
            RichTextBlockOverflow overflow = new()
            {
                Width = size.Width,
                Height = size.Height,
                FlowDirection = direction,
            };
            // The new overflow is chained to the previous page before it is measured, so it
            // receives the remaining text.
            if (last is RichTextBlock source)
            {
                source.OverflowContentTarget = overflow;
            }
            else if (last is RichTextBlockOverflow chained)
            {
                chained.OverflowContentTarget = overflow;
            }
            BookPageFrame frame = Frame(overflow, size);
            // When settling, a full layout pass fills the new page; otherwise measuring it is enough.
            if (settle)
            {
                _host.UpdateLayout();
            }
            else
            {
                overflow.Measure(size);
            }
            // An overflow that starts no later than the previous page of this flow holds no
            // new text: unchain it and drop its frame.
            int atStart = Offset(overflow.ContentStart);
            // With a page limit of 4000, a chain that keeps returning the same start stops on the
            // first repeat, not at the guard.
            bool ghost = _pages.Count > 0
                && _pages[^1].Flow == flow
                && atStart <= _pages[^1].Start;
            if (ghost)
            {
                if (last is RichTextBlock source2)
                {
                    source2.OverflowContentTarget = null;
                }
                else if (last is RichTextBlockOverflow chained2)
                {
                    chained2.OverflowContentTarget = null;
                }
                frame.Children.Clear();
                _host.Children.Remove(frame);
                break;
            }
            _pages.Add(new Page(overflow, frame, flow, atStart));
            last = overflow;
            more = overflow.HasOverflowContent;
        }
    }

    static bool HasMore(FrameworkElement element) => element switch
    {
        RichTextBlock source => source.HasOverflowContent,
        RichTextBlockOverflow overflow => overflow.HasOverflowContent,
        _ => false,
    };

    static TextPointer? StartOf(FrameworkElement element) => element switch
    {
        RichTextBlock source => source.ContentStart,
        RichTextBlockOverflow overflow => overflow.ContentStart,
        _ => null,
    };

    static int Offset(TextPointer? pointer)
    {
        try
        {
            // A null pointer also gives zero.
            return pointer?.Offset ?? 0;
        }
        catch
        {
            // A pointer whose offset cannot be read counts as offset zero.
            return 0;
        }
    }

    /// <summary>The page within a flow that reaches a text offset.</summary>
    int PageAtOffset(int flow, int offset)
    {
        // Stays -1 until the first page of the flow is seen; that page is taken even when it
        // starts after the offset.
        int found = -1;
        for (int i = 0; i < _pages.Count; i++)
        {
            if (_pages[i].Flow != flow)
            {
                continue;
            }
            // Pages are in start order within a flow, so the last page starting at or before the
            // offset wins; for example, with starts 0, 900 and 1800, offset 1000 gives the second
            // page.
            if (found < 0 || _pages[i].Start <= offset)
            {
                found = i;
            }
            if (_pages[i].Start > offset)
            {
                break;
            }
        }
        // A flow with no pages gives page 0.
        return Math.Max(0, found);
    }

    public override ChunkPlace PlaceOfPage(int page)
    {
        if (_pages.Count == 0)
        {
            // An empty layout maps every page to block 0 with no run.
            return new ChunkPlace(0, -1, 0);
        }
        // Out-of-range page numbers are clamped to the first or last page.
        Page one = _pages[Math.Clamp(page, 0, _pages.Count - 1)];
        BookFlow flow = _flows[one.Flow];
        if (flow.PlaceAt(one.Start, Chunk) is (int block, int run, int offset))
        {
            return new ChunkPlace(block, run, offset);
        }
        // When the start has no place, fall back to the flow's first block, kept within the
        // chunk's block range.
        return new ChunkPlace(Math.Min(flow.FirstBlock, Math.Max(0, Chunk.Blocks.Count - 1)),
            -1, 0);
    }

    public override int PageOf(ChunkPlace place)
    {
        if (_pages.Count == 0)
        {
            return 0;
        }
        for (int i = 0; i < _flows.Count; i++)
        {
            BookFlow flow = _flows[i];
            // Flows cover consecutive block ranges; a place before a flow's range lands on that
            // flow's first page.
            if (place.Block >= flow.EndBlock)
            {
                continue;
            }
            if (place.Block < flow.FirstBlock)
            {
                return FirstPageOf(i);
            }
            if (flow.OffsetOf(place.Block, place.Run, place.Offset) is int at)
            {
                return PageAtOffset(i, at);
            }
            // Inside the flow's range but not inside its content: go to the next flow's
            // first page, or this flow's last page if there is no next flow.
            return i + 1 < _flows.Count ? FirstPageOf(i + 1) : LastPageOf(i);
        }
        // A place past every flow maps to the last page.
        return _pages.Count - 1;
    }

    int FirstPageOf(int flow) => Math.Max(0, _pages.FindIndex(p => p.Flow == flow));
    int LastPageOf(int flow) => Math.Max(0, _pages.FindLastIndex(p => p.Flow == flow));

    public override void Show(IReadOnlyList<(int Page, Rect Viewport)> pages)
    {
        for (int i = 0; i < _pages.Count; i++)
        {
            BookPageFrame frame = _pages[i].Frame;
            bool onScreen = false;
            // A page listed more than once uses its first rect.
            foreach ((int at, Rect rect) in pages)
            {
                if (at != i)
                {
                    continue;
                }
                Canvas.SetLeft(frame, rect.X);
                Canvas.SetTop(frame, rect.Y);
                frame.Shown = true;
                onScreen = true;
                break;
            }
            if (!onScreen)
            {
                Park(frame);
            }
        }
        // A link is reachable by keyboard only from its own page: a hyperlink parked
        // off screen must not keep stealing Tab stops.
        foreach (BookFlow flow in _flows)
        {
            foreach (BookLinkSlot link in flow.Links)
            {
                link.TabStop = pages.Any(p => p.Page == link.Page);
            }
        }
    }

    /// <summary>
    /// Parking also sets Shown to false, which turns off hit testing and empties the page for
    /// accessibility clients.
    /// </summary>
    static void Park(BookPageFrame frame)
    {
        // The frame keeps its measured size through every off-screen move, so shuffling
        // pages between columns never reflows text.
        Canvas.SetLeft(frame, Parked);
        Canvas.SetTop(frame, 0);
        frame.Shown = false;
    }

    public override void Dispose()
    {
        foreach (Page page in _pages)
        {
            // The page element is removed from its frame before the frame leaves the canvas.
            page.Frame.Children.Clear();
            _host.Children.Remove(page.Frame);
        }
        foreach (BookImageSlot slot in _flows.SelectMany(f => f.Images))
        {
            // Clearing image sources releases the decoded images along with the pages.
            slot.Control.Source = null;
        }
        _pages.Clear();
    }

    sealed class Page
    {
        public Page(FrameworkElement element, BookPageFrame frame, int flow, int start)
        {
            Element = element;
            Frame = frame;
            Flow = flow;
            Start = start;
            // End equals Start until Paginate sets it once the whole flow is laid out.
            End = start;
        }

        public FrameworkElement Element { get; }
        public BookPageFrame Frame { get; }
        public int Flow { get; }
        public int Start { get; set; }
        public int End { get; set; }
    }
}
