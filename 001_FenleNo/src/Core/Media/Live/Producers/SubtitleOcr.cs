using System.Text;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Services;
using Windows.Globalization;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;

namespace FenleNo.Core.Media.Live.Producers;

/// <summary>
/// Reads burned-in (hardsub) captions with the platform's own recognizer - Windows ships the model in the box, so
/// there is nothing to download and nothing is sent anywhere. A J-pop video mostly carries its words in the picture,
/// which was invisible to every engine before this.
///
/// <para>
/// The recognizer wants dark glyphs on a clean light surface, so each picture is thresholded first: a caption is
/// bright text with a dark line around it, and keeping white on dark made the reader drop every word of it into a
/// single word.
/// </para>
/// </summary>
internal static class SubtitleOcr
{
    /// <summary>Anything at or below this is the background; the antialiased edge of a glyph still has to come through.</summary>
    private const int BackgroundLuma = 24;

    /// <summary>The glyph threshold is a share of the brightest pixel, never below this floor.</summary>
    private const int GlyphLumaFloor = 60;
    /// <summary>
    /// A 200-peak caption gives a threshold of 90; a 120-peak one gives 54, which the floor lifts
    /// to 60.
    /// </summary>
    private const double GlyphShare = 0.45;

    /// <summary>Quiet margin around the glyphs. Without it the recognizer is handed text that touches the very edge of its picture and reports "no words".</summary>
    private const int Padding = 24;

    /// <summary>
    /// Below this a straight blow-up starts to smear the glyphs into one grey blob, and the recognizer answers with a
    /// single word. Twice is the most a short caption gets; anything already this tall is left at 1:1.
    /// </summary>
    private const int MinTextHeight = 40;

    /// <summary>Are there any OCR languages on this machine at all? Querying enumerates installed packs, so asking once is enough.</summary>
    public static bool IsAvailable => Languages.Value.Count > 0;

    /// <summary>
    /// The recognizer for a subtitle written in <paramref name="languageHint"/> - a source-languages code like
    /// <c>zh-Hans</c>. Windows reads one script per engine, so a Chinese caption has to go to a Chinese recognizer or
    /// it comes back as nothing at all: asking the ENGLISH recognizer about Chinese does not give a poor score, it
    /// gives empty text. A language the machine has no pack for is substituted and the problem says so.
    /// </summary>
    public static Engine? Create(string? languageHint, out string? problem)
    {
        problem = null;
        var installed = Languages.Value;
        if (installed.Count == 0) { problem = Loc.T("Live_ProblemOcrUnavailable"); return null; }

        // An unknown or null hint becomes the empty string, which Match rejects, so the UI culture
        // is tried next without raising a problem.
        var wanted = LiveLanguages.MTranCode(languageHint) ?? "";
        var language = Match(installed, wanted);
        if (language is null)
        {
            // With no pack for the subtitle or the UI culture, the first installed pack answers,
            // so a language is always chosen once any pack exists.
            language = Match(installed, CultureInfo.CurrentUICulture.Name) ?? installed[0];
            // The substitution is reported only when a language was actually asked for; an empty
            // hint falls back silently.
            if (wanted.Length > 0) problem = string.Format(CultureInfo.CurrentCulture, Loc.T("Live_ProblemOcrNoLanguage"),
                LiveLanguages.DisplayName(languageHint), language.DisplayName);
        }

        OcrEngine? engine;
        // TryCreateFromLanguage can return null as well as throw, so both outcomes end at the same
        // null check below.
        try { engine = OcrEngine.TryCreateFromLanguage(language); }
        catch (Exception ex)
        {
            MediaLog.Write($"[live] OCR engine for {language.LanguageTag} failed: {ex.Message}");
            engine = null;
        }
        if (engine is null) { problem = Loc.T("Live_ProblemOcrUnavailable"); return null; }

        // The log line tells a substituted pack apart from the subtitle's own by whether a problem
        // was set.
        MediaLog.Write($"[live] OCR in {language.LanguageTag} for a '{languageHint}' subtitle" + (problem is not null ? " (no pack for the subtitle's own language)" : ""));
        return new Engine(engine, language.LanguageTag);
    }

    /// <summary>
    /// The installed pack for the language called for. For a script-split language the script has to match as well,
    /// so a traditional Chinese caption goes to the traditional pack when there is one.
    /// </summary>
    private static Windows.Globalization.Language? Match(IReadOnlyList<Windows.Globalization.Language> installed, string wanted)
    {
        var language = LiveLanguages.Base(wanted);
        if (language.Length == 0) return null;
        // Only the base language is compared here, so "zh-Hant" and "zh-Hans" both land among the
        // zh candidates; the script is decided below.
        var candidates = installed.Where(l => LiveLanguages.Base(l.LanguageTag).Equals(language, StringComparison.OrdinalIgnoreCase)).ToList();
        if (candidates.Count == 0) return null;
        // "zh-Hant" must not land on the simplified pack: for a script-split language the script is the whole point
        if (wanted.Contains("Hant", StringComparison.OrdinalIgnoreCase)) return candidates.FirstOrDefault(l => l.LanguageTag.Contains("Hant", StringComparison.OrdinalIgnoreCase)) ?? candidates[0];
        if (wanted.Contains("Hans", StringComparison.OrdinalIgnoreCase)) return candidates.FirstOrDefault(l => l.LanguageTag.Contains("Hans", StringComparison.OrdinalIgnoreCase)) ?? candidates[0];
        // A wanted tag with no script part takes whichever matching pack comes first in the
        // installed order.
        return candidates[0];
    }

    /// <summary>
    /// Cuts the picture down to its text and turns it into black-on-white, which is the shape the recognizer reads
    /// these reliably. Four bytes a pixel in, BGRA out - the format the recognizer takes. Returns null when there are
    /// no glyphs to read.
    /// </summary>
    public static Picture? Crop(byte[] bgr0, int width, int height, int stride)
    {
        // Left and top start past the far edge and right and bottom start at -1, so the first
        // glyph pixel sets all four.
        var left = width; var right = -1; var top = height; var bottom = -1;
        var glyphPixels = 0;
        var peak = 0;
        for (var y = 0; y < height; y++)
        {
            // The row offset uses the stride, not width * 4, so padded source rows are stepped
            // over correctly.
            var row = y * stride;
            for (var x = 0; x < width; x++)
            {
                var luma = Luma(bgr0, row + x * 4);
                // GATE on the brightness, not on being "notably brighter than the background" - the caption is
                // translucent white over the picture, so its band is pale yellow and barely clears that bar
                if (luma > BackgroundLuma)
                {
                    glyphPixels++;
                    if (luma > peak) peak = luma;
                    if (x < left) left = x;
                    if (x > right) right = x;
                    if (y < top) top = y;
                    if (y > bottom) bottom = y;
                }
            }
        }
        // a drop-shadowed caption has only a handful of glyph pixels, so the bar is a fixed count
        if (glyphPixels < 30) return null;

        // the threshold follows the caption's own peak, so a dim caption is not lost to a fixed bar
        var threshold = Math.Max(GlyphLumaFloor, (int)(peak * GlyphShare));

        // Padding is clamped to the frame, so a caption touching an edge gets a narrower margin on
        // that side only.
        left = Math.Max(0, left - Padding);
        var topPadded = Math.Max(0, top - Padding);
        right = Math.Min(width - 1, right + Padding);
        var bottomPadded = Math.Min(height - 1, bottom + Padding);

        int w = right - left + 1, h = bottomPadded - topPadded + 1;
        // The text height comes from the unpadded bounds, so the padding never decides whether the
        // crop is doubled.
        var textH = bottom - top + 1;
        // A 30-pixel caption is below 40 and is doubled to 60; a 40-pixel one stays at 1:1.
        var scale = textH < MinTextHeight ? 2 : 1;
        int outW = w * scale, outH = h * scale;

        var pixels = new byte[outW * outH * 4];
        var strokePixels = 0;
        for (var y = 0; y < outH; y++)
        {
            // Integer division by the scale repeats each source row and column, a
            // nearest-neighbour blow-up with no blending.
            var src = ((topPadded + y / scale) * stride);
            var dst = y * outW * 4;
            for (var x = 0; x < outW; x++)
            {
                var stroke = Luma(bgr0, src + ((left + x / scale) * 4)) >= threshold;
                if (stroke) strokePixels++;
                // Glyphs at or above the threshold turn black and everything else white, which is
                // the polarity the recognizer wants.
                var ink = stroke ? (byte)0 : (byte)255;
                var p = dst + x * 4;
                // Alpha is written as 255 even though the bitmap is created with alpha ignored.
                pixels[p] = ink; pixels[p + 1] = ink; pixels[p + 2] = ink; pixels[p + 3] = 255;
            }
        }
        return new Picture(pixels, outW, outH, strokePixels, peak);
    }

    /// <summary>
    /// Integer luma weighted 299/587/114 out of 1000 on the R, G and B bytes; pure white gives 255.
    /// </summary>
    private static int Luma(byte[] bgr0, int offset)
        => (bgr0[offset + 2] * 299 + bgr0[offset + 1] * 587 + bgr0[offset] * 114) / 1000;

    private static readonly Lazy<IReadOnlyList<Windows.Globalization.Language>> Languages = new(() =>
    {
        // The list is copied once and kept for the process, so installing a pack later is not seen
        // until restart.
        try { return [.. OcrEngine.AvailableRecognizerLanguages]; }
        catch (Exception ex)
        {
            MediaLog.Write($"[live] OCR languages unavailable: {ex.Message}");
            return [];
        }
    });

    /// <summary>A recognizer that is known to answer.</summary>
    public sealed class Engine
    {
        private readonly OcrEngine _engine;

        /// <summary>The language tag the pack was opened in (<c>zh-Hans</c>, <c>zh-Hant</c>, <c>ja-JP</c>).</summary>
        public string LanguageTag { get; }

        internal Engine(OcrEngine engine, string languageTag)
        {
            _engine = engine;
            LanguageTag = languageTag;
        }

        /// <summary>The text as the recognizer reads it, lines joined with newlines. Empty when there is nothing there.</summary>
        public string Recognize(byte[] bgra, int width, int height)
        {
            // Where the recognizer finds nothing on a caption, it is read again with a known word drawn beside it.
            var normal = Read(bgra, width, height, 0, int.MaxValue);
            // A first reading with any words is returned as it is; the anchor retries run only on
            // an empty result.
            if (normal.Count > 0) return string.Join('\n', normal);

            var anchor = Anchor.For(LanguageTag);
            var votes = new Dictionary<string, int>();
            var order = new List<string>();

            // Each layout reads the frame once; the reading most of them agree on wins.
            foreach (var (bothSides, gapShare) in Anchor.Layouts)
            {
                var framed = anchor.Frame(bgra, width, height, bothSides, gapShare);
                // Frame depends only on the caption, not the layout, so a null on the first layout
                // would be null on every one.
                if (framed is null) return "";  // no caption in the picture
                var framedWords = string.Join('\n', Read(framed.Pixels, framed.Width, framed.Height, framed.Left, framed.Right));
                if (framedWords.Length == 0) continue;
                // The order list keeps first-seen order, so a tie is broken in favour of the
                // earliest layout that produced that reading.
                if (!votes.ContainsKey(framedWords)) order.Add(framedWords);
                votes[framedWords] = votes.GetValueOrDefault(framedWords) + 1;
            }
            if (order.Count == 0) return "";

            // Without a majority the first reading with the most votes answers.
            var most = votes.Values.Max();
            return order.First(text => votes[text] == most);
        }

        private List<string> Read(byte[] bgra, int width, int height, int fromX, int toX)
        {
            var lines = new List<string>();
            try
            {
                using var bitmap = SoftwareBitmap.CreateCopyFromBuffer(bgra.AsBuffer(), BitmapPixelFormat.Bgra8, width, height, BitmapAlphaMode.Ignore);
                // The call blocks on the async recognizer; the caller's thread waits for the whole
                // recognition.
                var result = _engine.RecognizeAsync(bitmap).AsTask().GetAwaiter().GetResult();
                foreach (var line in result.Lines)
                {
                    // A line holds the caption plus whatever the recognizer read off the anchor beside it. A word
                    // counts as the caption only when its own centre falls between the caption's edges.
                    var text = JoinWords(line.Words.Where(w => { var x = w.BoundingRect.X + w.BoundingRect.Width / 2d; return x >= fromX && x < toX; }).Select(w => w.Text)).Trim();
                    if (text.Length > 0) lines.Add(text);
                }
            }
            catch (Exception ex) { MediaLog.Write($"[live] OCR failed on a {width}x{height} picture: {ex.Message}"); }
            return lines;
        }

        /// <summary>
        /// Joins recognized words with a space, except between two characters of scripts that write none (CJK,
        /// Hangul, Thai).
        /// </summary>
        private static string JoinWords(System.Collections.Generic.IEnumerable<string> words)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var word in words)
            {
                if (word.Length == 0) continue;
                // A space belongs between two words unless both sides of the seam are of a space-less script.
                if (sb.Length > 0 && (!IsSpaceless(sb[^1]) || !IsSpaceless(word[0]))) sb.Append(' ');
                sb.Append(word);
            }
            return sb.ToString();
        }

        private static bool IsSpaceless(char c)
            => c is >= '\u2E80' and <= '\u9FFF'   // CJK radicals, punctuation and the ideograph blocks
                or >= '\uF900' and <= '\uFAFF'     // compatibility ideographs
                or >= '\uFF00' and <= '\uFFEF'     // fullwidth forms
                or >= '\uAC00' and <= '\uD7AF'     // Hangul
                or >= '\u0E00' and <= '\u0E7F';    // Thai, which writes no spaces either
    }

    /// <summary>
    /// A known word drawn beside a caption the recognizer found nothing in: with something it reads reliably next to
    /// it, it reads the caption too. Only the words between the caption's own edges are kept, see <c>Read</c>.
    /// </summary>
    private sealed class Anchor
    {
        // One bit per pixel of the anchor's glyphs, row by row.
        private readonly byte[] _bits;
        public string Text { get; }
        public int Width { get; }
        public int Height { get; }

        private Anchor(string text, int width, int height, string packed)
        {
            Text = text;
            Width = width;
            Height = height;
            _bits = Convert.FromBase64String(packed);
        }

        private bool Set(int x, int y)
        {
            var pixel = (y * Width) + x;
            // Bits are packed least significant first within each byte, pixel index y * Width + x.
            return (_bits[pixel >> 3] & (1 << (pixel & 7))) != 0;
        }

        /// <summary>The Chinese anchor for a Chinese or Japanese track, the Latin one for everything else.</summary>
        public static Anchor For(string? languageTag)
        {
            var code = LiveLanguages.Base(languageTag);
            // Japanese uses the ideographic anchor too, since its captions share the CJK glyph
            // shapes.
            return code is "zh" or "ja" ? Ideographic.Value : Latin.Value;
        }

        /// <summary>
        /// Puts the anchor, scaled to the caption's glyph height, on the caption's left and with
        /// <paramref name="bothSides"/> on its right as well, on a white surface. Null when the picture holds no
        /// caption tall enough to read.
        /// </summary>
        public Framed? Frame(byte[] bgra, int width, int height, bool bothSides, double gapShare)
        {
            var top = height;
            var last = -1;
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    // Only the first byte is tested for zero, which holds for the black-on-white
                    // pictures Crop produces.
                    if (bgra[(y * width + x) * 4] == 0)
                    {
                        if (y < top) top = y;
                        last = y;
                        // The break ends the scan of a row at its first black pixel; only which
                        // rows hold ink matters here.
                        break;
                    }
                }
            if (last < 0) return null;
            var glyphHeight = last - top + 1;
            if (glyphHeight < 12) return null;   // too short to be a caption

            // The anchor is scaled so its full bitmap height equals the caption's glyph height: a
            // 61-row anchor beside a 30-row caption gets a scale of about 0.49.
            var scale = glyphHeight / (double)Height;
            var glyphWidth = Math.Max(1, (int)Math.Round(Width * scale));
            // The gap never drops below 8 pixels: with a 12-pixel glyph height and a 0.33 share it
            // would otherwise be 3.
            var gap = Math.Max(8, (int)(glyphHeight * gapShare));
            var margin = Padding;
            int frameWidth = margin + glyphWidth + gap + width + (bothSides ? gap + glyphWidth + margin : 0);
            int frameHeight = height;
            var pixels = new byte[frameWidth * frameHeight * 4];
            // The surface starts all white, so anything not drawn as anchor or caption is
            // background.
            System.Array.Fill(pixels, (byte)255);

            var atX = margin + glyphWidth + gap;
            DrawAnchor(pixels, frameWidth, margin, top, glyphHeight, glyphWidth, scale);
            if (bothSides) DrawAnchor(pixels, frameWidth, atX + width + gap, top, glyphHeight, glyphWidth, scale);
            // the caption itself, row by row
            for (var y = 0; y < height; y++)
                Buffer.BlockCopy(bgra, y * width * 4, pixels, ((y * frameWidth) + atX) * 4, width * 4);
            // The caption edges reach half a gap out on each side, so a word straddling the seam
            // counts only if its centre falls inside.
            return new Framed(pixels, frameWidth, frameHeight, atX - (gap / 2), atX + width + (gap / 2));
        }

        private void DrawAnchor(byte[] pixels, int stridePx, int atX, int top, int glyphHeight, int aw, double scale)
        {
            for (var y = 0; y < glyphHeight; y++)
            {
                // Clamping to the last bitmap row and column keeps rounding at the far edge from
                // reading past the bit array.
                var bitsY = Math.Min(Height - 1, (int)(y / scale));
                var row = (top + y) * stridePx + atX;
                for (var x = 0; x < aw; x++)
                {
                    var bitsX = Math.Min(Width - 1, (int)(x / scale));
                    if (!Set(bitsX, bitsY)) continue;
                    var p = (row + x) * 4;
                    pixels[p] = 0;
                    pixels[p + 1] = 0;
                    pixels[p + 2] = 0;
                }
            }
        }

        /// <summary>One side or both, and how far the anchor is pulled away from the caption.</summary>
        public static readonly (bool BothSides, double GapShare)[] Layouts =
            [(true, Capital), (true, HalfLine), (false, TwoLine), (false, HalfLine)];

        /// <summary>Half the glyph height between anchor and caption.</summary>
        private const double HalfLine = 0.5;

        /// <summary>A third of the glyph height between anchor and caption.</summary>
        private const double Capital = 0.33;

        /// <summary>Most of the glyph height between anchor and caption.</summary>
        private const double TwoLine = 0.8;

        /// <summary>The Chinese word 对话, for Chinese and Japanese captions.</summary>
        private static readonly Lazy<Anchor> Ideographic = new(static () => new(
            "对话", 126, 61, "AAAAAAAAHCAAAAAAAAAAAAAAAAAAAA8AEAAAAAAAAAAAAAAAAADDAA8AAAAAABwgAAAAAAAA8ADnAAAAAM//AAAAAAAADDAI8QAAj//v8wAAAAAAAA8ADPAM/+//7/AAAAAAAADDAA5wD//v/+9w7//vAAAQ4AAPMM//7/9gHO//4wAAHCAAjxDv/+cAAB/v/+AAAA8AAO8Y4RjgAADf7/8gAADDABDnAAAeIAAA/+//AAAA8AAY4wAAjwAAAAAA4wAADDAAHGAAAOMAAAAACPAAAA8AAA4AAAjwAAAAAA4+7//v8wAAAAAOMAAAAACHn+//7/AAAAAAjwAAAAAQ4f/v/+8wAAAAAOMAAAgAHGj/7//vAAAAABjgAAAHAB8O/+//4wAAAAAeIAAA4QDHAAAA8AAACP/v/+//6PAA8QAADDAAAA7/7//v/yxwDDAAAA8AAACP/+//7/8PMI8AAADDEO/x7//v/+/zjwDjAAAQ4BzveO//7//v8McY4AIAHCAf7xAAAOMAABDjHgDBAA8A3+cAABjgAAAY4McMcADDAP/hAAAeIAAAHGDxDjAA8AAcYAAAjwAAAB8sMI8QDDAAHwAAAOMAAACfjwDHAA8AAMcAAAjwAAAAx+MQ4wDDAADxAAAOMAAAAPvgGOEQ4AAMcAAAjwAAAAj/ABxgHCAADxAAAOMAAAAM9wAfIA8AAMcAABjgAAAAD/AAjwDDABDhGO//7/8AAI8wAOcA8AAcYB7v/+/zAADPAADzDDAAHwCf7//v8AAQ4wAM8A8AAMcA/+//7zAAHuEADjDDAADxCP/v/+8AAJ9gAAcQ4AAMcA4wAADDAAD/IABAHCAADxCPAAAQ4AAO/wAAAA8AAMcA4wAAHCAAj9cAAADDABDhGOAAAA8AEOPzAAAA8AAcYB4gAADDAB5o8QAADDAAHwCPAAAA8ADfDHAAAA8AAMcA4wAADDAA8w8wAADDAADxCPAAAA8ADnCPEAAQ4AAMcG4wAADDAM8Q5wAAHCAADxyPAAAQ4BjjEOMAAA8AAMfH4wAAHCAfYBjhAADDABDp+eAAAA8A7wAeIAAA8AAc734gAADDDPEABwAADjAAH++PAAAA8I8wAAAAAI8AAN/g/+//7zDvAAAAAxDjAAj/CP/v/+8Y4QAAAM//4AAP8Q7/7//jHiAAABDv/wAAzzCP/+//4AcAAAAc7/cAAOMA7//v/yAAAAAAH+9wABBgGOAAAA8AAAAAAN/nAAAEAB4gAADDAAAAAAAAAAAAAACPAAAA8A=="));

        /// <summary>The word "Text", for every other script.</summary>
        private static readonly Lazy<Anchor> Latin = new(static () => new(
            "Text", 115, 46, "H+//73AAAAAAAAAAAAAY7//v8wAAAAAAAAAAAADP/+//AAAAAAAAAAAAAA7/7//gAAAAAAAAAAAAAP/v/+cAAAAAAAAAAABAAADxAAAAAAAAAAAAAOMAAI8AAAAAAAAAAAAADxAAHGAAAAAAAAAAAAAI8AAA4wAAAAAAAAAAAADHAAAPEAAAAAAAAAAAAB4gAAjwAAAAAAAAAAAAEOEAAMcAAAAAAAAAAAAAjwAAHiAAABjjAAAAAAAMcAAQ4QAAEO/wCPAAH4//4wCPAAAA7/8AzwAcbP/vEAxwAACP/+Ec4ADj/+/wAOMAAA7wzxDHAI8f7/cAHwAACPEM8A5wDjAOMAAY4AAA5wDPAOMA8QDxAADHAACfABzgHiDHAI8AAA4wABxgAMcQ4R4AHGAAAPEAEOMADjAPGOAA4wAAjwAAjwAA8Qjx4wAPEAAcYAAMcAAfAI8PAAjwAADjAADjABjgGOxwAMcAAA8QAI8AAMcAx+EAHiAACPAAHO//7zAM9wAQ4QAAxwAA7//v8QDfIACPAAAeIAAP/+//AB7gAAxwABDhAAj/7/9gAOcAAOMAAI8AAMcAAAAAj3AAHwAADHAAHiAAAAAO8wAY4AAA4wAQ4QAAAAD+IADHAAAfAACPEAAAAMfjAA4wABjgAAjwAAAAHw8QAPEAAMcAAMcAAAAYYPEAjwAADjAAHmAAAADjnwAcYAAA8QAQ4wAAAI8Y4ADjAACPAAAPMAAADnCPAA8QABxgAAjzAAYA8QzwCPAAAOMAAJ8gHCDHAMcAzwAADxAAGOcY4R8gHmAc4CAI8AAAj//vGOAA5wDv8QDHAAAI/+8w5wAOMA7/AB4gAAAf73CPEADzAP9gAAAAAADPMAAAAAAAHOE="));

        /// <summary>
        /// The framed picture, BGRA, and the left and right edges of the caption within it: only words centred
        /// between them are read as the caption.
        /// </summary>
        public sealed record Framed(byte[] Pixels, int Width, int Height, int Left, int Right);
    }

    /// <summary>
    /// One cropped frame ready for the recognizer: the caption's glyphs in black on white. <see cref="Pixels"/> is BGRA.
    /// </summary>
    public sealed record Picture(byte[] Pixels, int Width, int Height, int GlyphPixels, int PeakLuma);
}
