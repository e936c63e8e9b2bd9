/*
 * Lays every item of a vertically typeset chunk side by side in one strip: text flows are drawn by
 * the layout onto a virtual Win2D canvas, and pictures sit as Image controls on an overlay canvas
 * above. The constructor gives each item a start along the reading direction from the running sum
 * of widths, and Physical mirrors those starts when the layout reads right to left. PositionOf and
 * PlaceAt convert between chunk places and strip positions using each flow's line starts and
 * per-line advances. SetView records the window in view, and Visible derives from it the shown
 * characters and alt text that feed the accessible name and the link menu.
 */
using FenleNo.Books.Proto;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.System;
using Windows.UI;

namespace FenleNo.Documents;

// One vertical piece of a chunk: its items laid out side by side in reading progression.

/// <summary>Every item of a vertically laid out chunk, side by side.</summary>
internal sealed class VerticalStripPiece : Grid
{
    private readonly VerticalChunkLayout _layout;
    private readonly CanvasVirtualControl _canvas;
    private readonly Action<int> _onLink;
    private readonly Color _background;
    /// <summary>
    /// Items in layout order with their starts; a negative Flow marks a picture item identified by
    /// ImagePage. Example: widths 120, 300 and 80 give starts 0, 120 and 420 and a StripWidth of
    /// 500.
    /// </summary>
    private readonly List<(VerticalChunkLayout.StripItem Item, double Start)> _items = [];
    /// <summary>
    /// The window in view, in strip coordinates, clamped by SetView to the range 0 to StripWidth.
    /// </summary>
    private double _viewFrom;
    private double _viewTo;
    private string _visibleText = "";

    public VerticalStripPiece(VerticalChunkLayout layout, double height, Action<int> onLink)
    {
        _layout = layout;
        _onLink = onLink;
        _background = layout.Type.Palette.Background;
        var total = 0.0;
        foreach (var item in layout.StripItems())
        {
            _items.Add((item, total));
            total += item.Width;
        }
        // At least 1, so an empty chunk still gets a nonzero width.
        StripWidth = Math.Max(1, total);
        Width = StripWidth;
        Height = height;
        Background = new SolidColorBrush(_background);
        // The strip is LTR on screen: physical positions are computed here, so the XAML
        // flow direction must not flip them.
        FlowDirection = Microsoft.UI.Xaml.FlowDirection.LeftToRight;
        _canvas = new CanvasVirtualControl { ClearColor = _background, Width = StripWidth, Height = height };
        _canvas.RegionsInvalidated += OnRegionsInvalidated;
        AutomationProperties.SetAccessibilityView(_canvas, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);
        Children.Add(_canvas);
        // Pictures sit on a canvas above the text.
        var pictures = new Canvas { Width = StripWidth, Height = height, IsHitTestVisible = false };
        foreach (var (item, start) in _items)
        {
            if (item.Flow >= 0)
                continue;
            // A picture whose slot is missing is skipped and gets no overlay image.
            var slot = layout.ImageOf(item.ImagePage);
            if (slot == null)
                continue;
            var left = Physical(start, item.Width).Left;
            var image = slot.Control;
            image.Width = slot.Width;
            image.Height = slot.Height;
            image.Stretch = Stretch.Uniform;
            // Centered across its item span and vertically in the strip, but never above the top.
            // Example: a 200 wide item at left 700 holding a 150 wide, 500 high picture in a 400
            // high strip gives left 725 and top 0.
            Microsoft.UI.Xaml.Controls.Canvas.SetLeft(image, left + (item.Width - slot.Width) / 2);
            Microsoft.UI.Xaml.Controls.Canvas.SetTop(image, Math.Max(0, (height - slot.Height) / 2));
            pictures.Children.Add(image);
        }
        // Added after the text canvas so it draws above it; with hit testing off, taps pass
        // through to the strip's Tapped handler.
        Children.Add(pictures);
        IsTabStop = true;
        UseSystemFocusVisuals = true;
        Tapped += OnTapped;
        KeyDown += OnKeyDown;
    }

    public VerticalChunkLayout Layout => _layout;
    public Chunk Chunk => _layout.Chunk;

    /// <summary>The strip's width on screen.</summary>
    public double StripWidth { get; }

    /// <summary>The page text currently in view, for the screen reader.</summary>
    public string VisibleText => _visibleText;

    // A strip coordinate is the flow's distance from its reading start; the physical
    // position mirrors it when the run runs right to left.
    private (double Left, double Right) Physical(double start, double width)
        => _layout.RightToLeft ? (StripWidth - start - width, StripWidth - start) : (start, start + width);

    // The outer edge where lines begin: the left edge of the strip when the run reads
    // left to right, the right edge when it runs right to left.
    private double LeadingEdge(double start) => _layout.RightToLeft ? StripWidth - start : start;

    // "Before" along the strip's direction of progress as a scalar position.
    private double ReadingDistance(double x) => _layout.RightToLeft ? StripWidth - x : x;

    /// <summary>
    /// Each invalidated region gets its own session; only text items whose physical span touches
    /// the region are drawn, each from its leading edge, so a right-to-left run starts its lines at
    /// the item's right edge.
    /// </summary>
    private void OnRegionsInvalidated(CanvasVirtualControl sender, CanvasRegionsInvalidatedEventArgs args)
    {
        foreach (var region in args.InvalidatedRegions)
        {
            using var session = sender.CreateDrawingSession(region);
            session.Clear(_background);
            foreach (var (item, start) in _items)
            {
                if (item.Flow < 0)
                    continue;
                var (itemLeft, itemRight) = Physical(start, item.Width);
                if (itemRight < region.Left || itemLeft > region.Right)
                    continue;
                _layout.DrawFlow(item.Flow, session, (float)LeadingEdge(start));
            }
        }
    }

    // The line of a strip-local position, by its distance from the plane the lines advance on.
    private (int Index, int LineStart) LineAt(int flow, double within)
    {
        var starts = _layout.LineStartsOf(flow);
        var advances = _layout.AdvancesOf(flow);
        var before = 0.0;
        for (var i = 0; i < starts.Length; i++)
        {
            before += advances[i];
            if (within < before)
                return (i, starts[i]);
        }
        return starts.Length > 0 ? (starts.Length - 1, starts[^1]) : (0, 0);
    }

    /// <summary>The strip position of a place: its line's plane, else the nearest one's.</summary>
    public double PositionOf(ChunkPlace place)
    {
        // A place whose block is a picture matches that picture item first.
        foreach (var (item, start) in _items)
        {
            if (item.Flow < 0 && _layout.ImageBlockOf(item.ImagePage) == place.Block)
                return start;
        }
        // For text, line i holds characters from starts[i] up to starts[i+1], and the result is
        // the item start plus the advances of the earlier lines; a character past the last start
        // lands in the last line.
        if (_layout.CharacterOf(place) is (var flowIndex, var character))
        {
            foreach (var (item, start) in _items)
            {
                if (item.Flow != flowIndex)
                    continue;
                var starts = _layout.LineStartsOf(flowIndex);
                var advances = _layout.AdvancesOf(flowIndex);
                var before = 0.0;
                for (var i = 0; i < starts.Length; i++)
                {
                    var end = i + 1 < starts.Length ? starts[i + 1] : int.MaxValue;
                    if (character < end)
                        return start + before;
                    before += advances[i];
                }
                // Reached only when the flow has no lines.
                return start;
            }
        }
        // A place found neither way falls back to the first picture after its block, and then to
        // the strip's last position.
        foreach (var (item, start) in _items)
        {
            if (item.Flow < 0 && _layout.ImageBlockOf(item.ImagePage) > place.Block)
                return start;
        }
        return Math.Max(0, StripWidth - 1);
    }

    /// <summary>The place behind a strip position: its line's nearest boundary.</summary>
    public ChunkPlace PlaceAt(double position)
    {
        // An empty strip maps every position to block 0.
        if (_items.Count == 0)
            return new ChunkPlace(0, -1, 0);
        // Defaults to the last item, so a position at or past the strip's end lands there;
        // otherwise the first item whose end lies past the position is taken.
        var (item, start) = _items[^1];
        foreach (var entry in _items)
        {
            if (position < entry.Start + entry.Item.Width)
            {
                (item, start) = entry;
                break;
            }
        }
        // A picture item maps to its block with -1, clamped to block 0.
        if (item.Flow < 0)
            return new ChunkPlace(Math.Max(0, _layout.ImageBlockOf(item.ImagePage)), -1, 0);
        // Text snaps to the first character of the line under the position.
        var (_, lineStart) = LineAt(item.Flow, position - start);
        return _layout.PlaceOfCharacter(item.Flow, lineStart);
    }

    /// <summary>The pictures with their strip spans.</summary>
    public IEnumerable<(BookImageSlot Slot, double Start, double End)> Pictures()
    {
        foreach (var (item, start) in _items)
        {
            if (item.Flow < 0 && _layout.ImageOf(item.ImagePage) is { } slot)
                yield return (slot, start, start + item.Width);
        }
    }

    /// <summary>Sets the window of the strip in view and announces its text when it changes.</summary>
    public void SetView(double from, double to)
    {
        _viewFrom = Math.Max(0, from);
        _viewTo = Math.Min(StripWidth, to);
        // Text items contribute the characters of their visible lines and pictures their alt text;
        // empty parts are dropped and the rest are joined by newlines.
        var text = string.Join("\n", Visible().Select(v => v.Flow < 0
            ? v.Art
            : _layout.TextOfCharacters(v.Flow, v.First, v.Last)).Where(t => t.Length > 0));
        // Unchanged text raises no event, so scrolling within the same lines announces nothing.
        if (text == _visibleText)
            return;
        var previous = _visibleText;
        _visibleText = text;
        if (FrameworkElementAutomationPeer.FromElement(this) is { } peer)
            peer.RaisePropertyChangedEvent(AutomationElementIdentifiers.NameProperty, previous, text);
    }

    private IEnumerable<(int Flow, int First, int Last, string Art)> Visible()
    {
        foreach (var (item, start) in _items)
        {
            // An item counts as visible when its span overlaps the window at all; spans that only
            // touch an edge are excluded.
            if (start + item.Width <= _viewFrom || start >= _viewTo)
                continue;
            if (item.Flow < 0)
            {
                var block = _layout.ImageBlockOf(item.ImagePage);
                var altText = block >= 0 && block < _layout.Chunk.Blocks.Count
                    ? _layout.Chunk.Blocks[block].Image?.Alt ?? "" : "";
                yield return (-1, 0, 0, altText);
                continue;
            }
            var (_, first) = LineAt(item.Flow, Math.Max(0, _viewFrom - start));
            // The far edge is pulled back half a unit and clamped to the item, so a window ending
            // exactly on a line boundary does not take in the next line.
            var (last, _) = LineAt(item.Flow, Math.Max(0, Math.Min(item.Width, _viewTo - start) - 0.5));
            var starts = _layout.LineStartsOf(item.Flow);
            // The third value is exclusive: the start of the line after the last visible one, or
            // the flow's text length when the last line is the final one.
            var end = last + 1 < starts.Length ? starts[last + 1] : _layout.TextLengthOf(item.Flow);
            yield return (item.Flow, first, end, "");
        }
    }

    private void OnTapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        var point = e.GetPosition(this);
        // The tap becomes a distance along the reading direction so it can be compared with item
        // starts in either direction.
        var distance = ReadingDistance(point.X);
        foreach (var (item, start) in _items)
        {
            if (item.Flow < 0 || distance < start || distance >= start + item.Width)
                continue;
            // Picture items never give a link, and the loop stops after the text item under the
            // tap whether or not a link was hit.
            if (_layout.CharacterAt(item.Flow, (float)LeadingEdge(start), point) is { } at
                && _layout.LinkAtCharacter(item.Flow, at) is { } target)
            {
                e.Handled = true;
                _onLink(target);
            }
            break;
        }
    }

    private void OnKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        var key = e.Key;
        if (key != VirtualKey.Enter && key != VirtualKey.Application)
            return;
        // Links come only from the characters of visible text lines, in item order.
        var links = Visible().Where(v => v.Flow >= 0)
            .SelectMany(v => _layout.LinksInCharacters(v.Flow, v.First, v.Last)).ToList();
        if (links.Count == 0)
            return;
        // Marked handled only when there is something to show, as in the page host.
        e.Handled = true;
        var menu = new MenuFlyout();
        foreach (var (text, link) in links)
        {
            var item = new MenuFlyoutItem { Text = text };
            item.Click += (_, _) => _onLink(link);
            menu.Items.Add(item);
        }
        menu.ShowAt(this);
    }

    public void Detach()
    {
        // Unlike the page host, this also disposes the layout, so the piece must not be used
        // afterwards.
        _canvas.RegionsInvalidated -= OnRegionsInvalidated;
        _canvas.RemoveFromVisualTree();
        _layout.Dispose();
    }

    protected override Microsoft.UI.Xaml.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        => new VerticalStripPeer(this);
}

internal sealed class VerticalStripPeer(VerticalStripPiece owner) : FrameworkElementAutomationPeer(owner)
{
    /// <summary>
    /// The accessible name is the text last computed by SetView, and the strip reports no children.
    /// </summary>
    protected override string GetNameCore() => ((VerticalStripPiece)Owner).VisibleText;
    protected override Microsoft.UI.Xaml.Automation.Peers.AutomationControlType GetAutomationControlTypeCore() => Microsoft.UI.Xaml.Automation.Peers.AutomationControlType.Document;
    protected override string GetClassNameCore() => "BookStrip";
    protected override string GetLocalizedControlTypeCore() => FenleNo.Core.Services.Loc.T("Book_PageControl");
    protected override IList<Microsoft.UI.Xaml.Automation.Peers.AutomationPeer> GetChildrenCore() => [];
}
