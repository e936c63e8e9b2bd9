// Stand-in for Win2D's Microsoft.Graphics.Canvas (CanvasDevice, CanvasDrawingSession), which NuGet
// does not serve here. Only the members the book reader calls. It draws nothing: a session keeps
// what it was asked to draw, so the calls stay honest, but no renderer is rebuilt.
using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasDevice
    {
        private static readonly CanvasDevice Shared = new();

        public static CanvasDevice GetSharedDevice() => Shared;
    }

    public sealed class CanvasDrawingSession : IDisposable
    {
        internal CanvasDrawingSession(Rect bounds) => Bounds = bounds;

        /// <summary>The region this session draws into.</summary>
        public Rect Bounds { get; }

        public Color? Cleared { get; private set; }

        public List<(CanvasTextLayout Layout, Vector2 Origin, Color Color)> Texts { get; } = [];

        public void Clear(Color color) => Cleared = color;

        public void DrawTextLayout(CanvasTextLayout layout, Vector2 origin, Color color) => Texts.Add((layout, origin, color));

        /// <summary>A layer clips later drawing to <paramref name="clip"/> until it is disposed.</summary>
        public CanvasActiveLayer CreateLayer(float opacity, Rect clip) => new();

        public void Dispose()
        {
        }
    }

    public sealed class CanvasActiveLayer : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
