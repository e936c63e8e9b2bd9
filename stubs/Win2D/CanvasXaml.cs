// Stand-in for Win2D's Microsoft.Graphics.Canvas.UI.Xaml (CanvasControl, CanvasVirtualControl and
// their event arguments), which NuGet does not serve here. Only the members the book reader calls:
// the controls raise their draw events with a stand-in session when invalidated; nothing is rendered.
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas.UI.Xaml
{
    public sealed class CanvasDrawEventArgs(CanvasDrawingSession session)
    {
        public CanvasDrawingSession DrawingSession { get; } = session;
    }

    public sealed class CanvasRegionsInvalidatedEventArgs(Rect[] regions, Rect visible)
    {
        public Rect[] InvalidatedRegions { get; } = regions;
        public Rect VisibleRegion { get; } = visible;
    }

    public sealed partial class CanvasControl : UserControl
    {
        public Color ClearColor { get; set; }

        public Size Size => new(ActualWidth, ActualHeight);

        public event TypedEventHandler<CanvasControl, CanvasDrawEventArgs>? Draw;

        /// <summary>
        /// Win2D queues a redraw; this stub raises Draw at once, before returning.
        /// </summary>
        public void Invalidate()
        {
            using var session = new CanvasDrawingSession(new Rect(0, 0, ActualWidth, ActualHeight));
            session.Clear(ClearColor);
            Draw?.Invoke(this, new CanvasDrawEventArgs(session));
        }

        public void RemoveFromVisualTree()
        {
            (Parent as Panel)?.Children.Remove(this);
        }
    }

    public sealed partial class CanvasVirtualControl : UserControl
    {
        public Color ClearColor { get; set; }

        public event TypedEventHandler<CanvasVirtualControl, CanvasRegionsInvalidatedEventArgs>? RegionsInvalidated;

        public CanvasDrawingSession CreateDrawingSession(Rect region) => new(region);

        /// <summary>
        /// Raised at once for the whole control, where Win2D raises it later with only the regions
        /// needing redraw.
        /// </summary>
        public void Invalidate()
        {
            var all = new Rect(0, 0, Width, Height);
            RegionsInvalidated?.Invoke(this, new CanvasRegionsInvalidatedEventArgs([all], all));
        }

        public void RemoveFromVisualTree()
        {
            (Parent as Panel)?.Children.Remove(this);
        }
    }
}
