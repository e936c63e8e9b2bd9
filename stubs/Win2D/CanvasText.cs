// Stand-in for Win2D's Microsoft.Graphics.Canvas.Text (CanvasTextFormat, CanvasTextLayout and their
// enums), which NuGet does not serve here. Only the members the book reader calls. The layout does
// simple real work for vertical text: every character advances one font size down its column, a
// column ends at the layout's height or at a line break, and a column is as wide as its largest font
// size times the line spacing. It does not shape glyphs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Windows.UI;
using Windows.UI.Text;

namespace Microsoft.Graphics.Canvas.Text
{
    public enum CanvasTextDirection
    {
        LeftToRightThenTopToBottom,
        RightToLeftThenTopToBottom,
        LeftToRightThenBottomToTop,
        RightToLeftThenBottomToTop,
        TopToBottomThenLeftToRight,
        BottomToTopThenLeftToRight,
        TopToBottomThenRightToLeft,
        BottomToTopThenRightToLeft,
    }

    public enum CanvasWordWrapping { Wrap, NoWrap, EmergencyBreak, WholeWord, Character }

    public enum CanvasHorizontalAlignment { Left, Right, Center, Justified }

    public enum CanvasLineSpacingMode { Default, Uniform, Proportional }

    public enum CanvasVerticalGlyphOrientation { Default, Stacked }

    public sealed class CanvasTextFormat : IDisposable
    {
        public string FontFamily { get; set; } = "Segoe UI";
        public float FontSize { get; set; } = 20;
        public CanvasTextDirection Direction { get; set; }
        public CanvasWordWrapping WordWrapping { get; set; }
        public CanvasHorizontalAlignment HorizontalAlignment { get; set; }
        public CanvasLineSpacingMode LineSpacingMode { get; set; }
        public float LineSpacing { get; set; } = 1;
        public float LineSpacingBaseline { get; set; } = 1;
        public CanvasVerticalGlyphOrientation VerticalGlyphOrientation { get; set; }
        public string LocaleName { get; set; } = "";

        public void Dispose()
        {
        }
    }

    public struct CanvasLineMetrics
    {
        public int CharacterCount { get; set; }
        public float Height { get; set; }
    }

    public struct CanvasTextLayoutRegion
    {
        public int CharacterIndex { get; set; }
        public int CharacterCount { get; set; }
    }

    public sealed class CanvasTextLayout : IDisposable
    {
        private readonly string _text;
        private readonly CanvasTextFormat _format;
        private readonly float _width;
        private readonly float _height;
        private readonly float[] _sizes;
        private CanvasLineMetrics[]? _lines;

        public CanvasTextLayout(CanvasDevice device, string text, CanvasTextFormat format, float requestedWidth, float requestedHeight)
        {
            _text = text;
            _format = format;
            _width = requestedWidth;
            _height = requestedHeight;
            _sizes = Enumerable.Repeat(format.FontSize, text.Length).ToArray();
        }

        public void SetFontSize(int start, int length, float size)
        {
            for (int i = Math.Max(0, start); i < Math.Min(_sizes.Length, start + length); i++)
                _sizes[i] = size;
            _lines = null;
        }

        // Weight, style, decorations, family and colour change no advance here.
        public void SetFontWeight(int start, int length, FontWeight weight) { }
        public void SetFontStyle(int start, int length, FontStyle style) { }
        public void SetUnderline(int start, int length, bool on) { }
        public void SetStrikethrough(int start, int length, bool on) { }
        public void SetFontFamily(int start, int length, string family) { }
        public void SetColor(int start, int length, Color color) { }

        /// <summary>One entry per column, in reading order.</summary>
        public CanvasLineMetrics[] LineMetrics => _lines ??= Columns();

        private CanvasLineMetrics[] Columns()
        {
            var lines = new List<CanvasLineMetrics>();
            int start = 0;
            float down = 0, widest = 0;
            for (int i = 0; i < _text.Length; i++)
            {
                bool fits = down + _sizes[i] <= _height || i == start;
                if (!fits)
                {
                    lines.Add(new() { CharacterCount = i - start, Height = widest * _format.LineSpacing });
                    start = i;
                    down = 0;
                    widest = 0;
                }
                down += _sizes[i];
                widest = Math.Max(widest, _sizes[i]);
                if (_text[i] == '\n')
                {
                    lines.Add(new() { CharacterCount = i + 1 - start, Height = widest * _format.LineSpacing });
                    start = i + 1;
                    down = 0;
                    widest = 0;
                }
            }
            if (start < _text.Length || lines.Count == 0)
                lines.Add(new() { CharacterCount = _text.Length - start, Height = Math.Max(widest, _format.FontSize) * _format.LineSpacing });
            return [.. lines];
        }

        /// <summary>The character under a point of the layout box, columns set from the leading edge.</summary>
        public bool HitTest(Vector2 point, out CanvasTextLayoutRegion region)
        {
            // Win2D fills the region with the character nearest the point even when it returns
            // false; this stub leaves it default, index 0 and count 0, whenever it returns false.
            region = default;
            // Only TopToBottomThenRightToLeft counts columns from the right edge here; every other
            // direction, horizontal ones included, is measured from the left, unlike Win2D, which
            // hit-tests each direction as it lays it out.
            bool rightToLeft = _format.Direction == CanvasTextDirection.TopToBottomThenRightToLeft;
            float across = rightToLeft ? _width - point.X : point.X;
            if (across < 0 || point.Y < 0 || point.Y > _height)
                return false;
            int first = 0;
            foreach (var line in LineMetrics)
            {
                if (across < line.Height)
                {
                    float down = 0;
                    for (int i = first; i < first + line.CharacterCount; i++)
                    {
                        down += _sizes[i];
                        if (point.Y < down)
                        {
                            region = new() { CharacterIndex = i, CharacterCount = 1 };
                            return true;
                        }
                    }
                    return false;
                }
                across -= line.Height;
                first += line.CharacterCount;
            }
            return false;
        }

        public void Dispose()
        {
        }
    }
}
