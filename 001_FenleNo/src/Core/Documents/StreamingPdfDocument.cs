using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;

namespace FenleNo.Core.Documents
{
    /// <summary>
    /// One open PDF over the shared block cache. PDFium is called from a single
    /// thread at a time (its native library is not reentrant); every native call
    /// runs under one process-wide gate.
    /// </summary>
    public sealed partial class StreamingPdfDocument : IDisposable
    {
        /// <summary>
        /// Document is null both when opening failed and when the file was refused; TooLarge is
        /// true only for the refusal, so a caller can tell the two apart.
        /// </summary>
        public sealed record OpenResult(StreamingPdfDocument? Document, bool TooLarge);

        /// <summary>
        /// Pixels are BGRA, four bytes per pixel, rows packed with no padding: Width * 4 bytes per
        /// row, Height rows.
        /// </summary>
        public sealed record RenderedPage(byte[] Pixels, int Width, int Height);

        /// <summary>
        /// Links narrower or shorter than this fraction of the page are dropped. On a
        /// 600-pixel-wide view that is about 1.2 pixels.
        /// </summary>
        private const double DiscardSpan = 0.002;

        private readonly IntPtr _document;
        private readonly PdfBlockCache? _cache;
        /// <summary>
        /// Pins the cache for the read callback. It is freed only in Dispose, after the document is
        /// closed, so PDFium never reads through a stale handle.
        /// </summary>
        private readonly GCHandle _cacheHandle;
        private IReadOnlyList<PdfBookmarkInfo>? _outline;
        private bool _disposed;

        public int PageCount { get; }

        private StreamingPdfDocument(
            IntPtr document, int pageCount, PdfBlockCache? cache, GCHandle cacheHandle)
        {
            _document = document;
            PageCount = pageCount;
            _cache = cache;
            _cacheHandle = cacheHandle;
        }

        public static async Task<OpenResult> OpenRemoteAsync(string url)
        {
            if (!Pdfium.Available)
            {
                return new OpenResult(null, false);
            }
            var cache = await Task.Run(() => PdfBlockCache.TryOpen(url));
            if (cache == null)
            {
                return new OpenResult(null, false);
            }
            // The reader's API is 32-bit (unsigned) and PDFium links cross-reference
            // tables with 32-bit offsets — a larger file cannot be indexed at all.
            // Refuse it up front.
            if (cache.Length > uint.MaxValue)
            {
                // Cancel the cache so it does no more reading for a document that will never open.
                cache.Cancel();
                return new OpenResult(null, true);
            }
            var document = await Task.Run(() => OpenOverCache(cache));
            return new OpenResult(document, false);
        }

        /// <summary>
        /// Native callback. A throw inside native code is undefined behaviour, so
        /// every failure becomes a zero return.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = [typeof(CallConvCdecl)])]
        private static unsafe int ReadBlock(IntPtr param, uint position, byte* buffer, uint size)
        {
            try
            {
                // The handle's target can be gone or of another type; either way, report a failed
                // read rather than throw into native code.
                if (GCHandle.FromIntPtr(param).Target is not PdfBlockCache cache)
                {
                    return 0;
                }
                // checked() turns a size above int.MaxValue into an exception, and the catch turns
                // that into 0 instead of a negative span length.
                var count = checked((int)size);
                // PDFium treats 1 as success, so a short read must count as failure rather than
                // hand over a half-filled buffer.
                return cache.Read(new Span<byte>(buffer, count), position) == count ? 1 : 0;
            }
            catch
            {
                return 0;
            }
        }

        public static async Task<StreamingPdfDocument?> OpenLocalAsync(string path)
        {
            if (!Pdfium.Available)
            {
                return null;
            }
            return await Task.Run(() =>
            {
                using (Pdfium.Gate.EnterScope())
                {
                    var document = Pdfium.FPDF_LoadDocument(path, IntPtr.Zero);
                    if (Pdfium.IsNull(document))
                    {
                        return null;
                    }
                    var pageCount = Pdfium.FPDF_GetPageCount(document);
                    // A document with no pages has nothing to show, so it is closed here and never
                    // wrapped.
                    if (pageCount <= 0)
                    {
                        Pdfium.FPDF_CloseDocument(document);
                        return null;
                    }
                    return new StreamingPdfDocument(document, pageCount, null, default);
                }
            });
        }

        /// <summary>
        /// Stops reading. PDFium may still hold the document for a moment (a render
        /// in flight once the lock is free, read-ahead workers mid-fetch), so the
        /// native document is NOT closed here — it is closed only in Dispose, and
        /// every later native call guards on _disposed. Closing it here could race
        /// a concurrent read and crash the whole process.
        /// </summary>
        public void Cancel()
        {
            _cache?.Cancel();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // Set before taking the gate so that code already waiting for it sees the flag once
            // inside and does not touch the closed document.
            _disposed = true;
            Cancel();
            using (Pdfium.Gate.EnterScope())
            {
                Pdfium.FPDF_CloseDocument(_document);
            }
            // Local documents pass a default handle, which is not allocated, so only remote ones
            // are freed.
            if (_cacheHandle.IsAllocated)
            {
                _cacheHandle.Free();
            }
        }

        /// <summary>Width/height ratio of a page.</summary>
        public double PageAspect(int index)
        {
            // Cheap check outside the gate; it is repeated inside because Dispose may run while
            // this call waits.
            if (_disposed || index < 0 || index >= PageCount)
            {
                // 1 means a square fallback, used whenever the page cannot be measured.
                return 1;
            }
            using (Pdfium.Gate.EnterScope())
            {
                if (_disposed)
                {
                    return 1;
                }
                var page = Pdfium.FPDF_LoadPage(_document, index);
                if (Pdfium.IsNull(page))
                {
                    return 1;
                }
                try
                {
                    var width = Pdfium.FPDF_GetPageWidthF(page);
                    var height = Pdfium.FPDF_GetPageHeightF(page);
                    // A zero or negative height would give a division by zero or a negative ratio,
                    // so the square fallback is used.
                    return height > 0 ? width / height : 1;
                }
                finally
                {
                    Pdfium.FPDF_ClosePage(page);
                }
            }
        }

        public Task<RenderedPage?> RenderPageAsync(int index, double targetWidthPixels)
        {
            return Task.Run(() => RenderPage(index, targetWidthPixels));
        }

        private unsafe RenderedPage? RenderPage(int index, double targetWidthPixels)
        {
            if (_disposed || index < 0 || index >= PageCount)
            {
                return null;
            }
            using (Pdfium.Gate.EnterScope())
            {
                if (_disposed)
                {
                    return null;
                }
                var page = Pdfium.FPDF_LoadPage(_document, index);
                if (Pdfium.IsNull(page))
                {
                    return null;
                }
                try
                {
                    var widthPt = Pdfium.FPDF_GetPageWidthF(page);
                    var heightPt = Pdfium.FPDF_GetPageHeightF(page);
                    if (widthPt <= 0 || heightPt <= 0)
                    {
                        return null;
                    }
                    // Width is at least 1 pixel and height keeps the page ratio. For example, a
                    // 612×792 pt page at 800 px wide gives round(800*792/612) = 1035 px high.
                    var pixelWidth = Math.Max(1, (int)Math.Round(targetWidthPixels));
                    var pixelHeight = Math.Max(1, (int)Math.Round(pixelWidth * heightPt / widthPt));
                    var stride = pixelWidth * 4;
                    // The multiply is done in long so a large stride times height is computed
                    // without int overflow.
                    var pixels = new byte[(long)stride * pixelHeight];
                    // The array is pinned so PDFium can draw straight into it. The bitmap must be
                    // destroyed before the fixed block ends.
                    fixed (byte* scan = pixels)
                    {
                        var bitmap = Pdfium.FPDFBitmap_CreateEx(
                            pixelWidth, pixelHeight, Pdfium.FPDFBitmap_BGRA, (IntPtr)scan, stride);
                        if (Pdfium.IsNull(bitmap))
                        {
                            return null;
                        }
                        try
                        {
                            // Fill with opaque white first; without it, pages with no background
                            // would show as transparent.
                            Pdfium.FPDFBitmap_FillRect(
                                bitmap, 0, 0, pixelWidth, pixelHeight, 0xFFFFFFFF);
                            Pdfium.FPDF_RenderPageBitmap(
                                bitmap, page, 0, 0, pixelWidth, pixelHeight, 0,
                                Pdfium.FPDF_ANNOT);
                        }
                        finally
                        {
                            Pdfium.FPDFBitmap_Destroy(bitmap);
                        }
                    }
                    return new RenderedPage(pixels, pixelWidth, pixelHeight);
                }
                catch
                {
                    // Any failure during the render gives no page instead of an exception on the
                    // render task.
                    return null;
                }
                finally
                {
                    Pdfium.FPDF_ClosePage(page);
                }
            }
        }

        /// <summary>
        /// The document's bookmarks as a flat, navigable list. The first access
        /// reads the index, whose reads fetch blocks while running under the
        /// process-wide PDFium gate — a full synchronous drain — so the list is
        /// cached: the gate then does not serialise every flyout open behind a
        /// network fetch.
        /// </summary>
        public IReadOnlyList<PdfBookmarkInfo> Outline()
        {
            // Once built, the list is reused; it is never rebuilt, even after Dispose.
            if (_outline != null)
            {
                return _outline;
            }
            var items = new List<PdfBookmarkInfo>();
            // Each bookmark is read once; a node met again ends its chain.
            var visited = new HashSet<IntPtr>();
            // These limits guard against deep or cyclic bookmark trees: recursion stops at depth
            // 32, and each sibling chain stops at 10,000 entries.
            const int MAX_DEPTH = 32;
            const int MAX_ITEMS = 10000;

            void Walk(IntPtr node, int level, List<PdfBookmarkInfo> into)
            {
                if (level > MAX_DEPTH)
                {
                    return;
                }
                for (var steps = 0; !Pdfium.IsNull(node) && steps < MAX_ITEMS && !_disposed; steps++)
                {
                    // Copied to a new local each pass so the lambdas capture this node and not the
                    // loop variable that changes.
                    var current = node;
                    if (!visited.Add(current))
                    {
                        break;
                    }
                    var title = Guarded(() => Pdfium.Utf16(
                        (buffer, length) => Pdfium.FPDFBookmark_GetTitle(current, buffer, length)), "")!.Trim();
                    var pageIndex = BookmarkPage(current);
                    // Bookmarks with no resolvable page point to page 0 rather than being dropped.
                    into.Add(new PdfBookmarkInfo(title, Math.Max(0, pageIndex), level));
                    // Each native step takes the gate on its own, so Dispose can run between
                    // steps; _disposed ends the loop.
                    Walk(Guarded(() => Pdfium.FPDFBookmark_GetFirstChild(_document, current)), level + 1, into);
                    node = Guarded(() => Pdfium.FPDFBookmark_GetNextSibling(_document, current));
                }
            }

            // A null parent asks PDFium for the top-level bookmarks.
            Walk(Guarded(() => Pdfium.FPDFBookmark_GetFirstChild(_document, IntPtr.Zero)), 0, items);
            return _outline = items;
        }

        private int BookmarkPage(IntPtr bookmark)
        {
            return Guarded(() =>
            {
                var dest = Pdfium.FPDFBookmark_GetDest(_document, bookmark);
                if (!Pdfium.IsNull(dest))
                {
                    // A direct destination wins; an action is used only when there is none.
                    return Pdfium.FPDFDest_GetDestPageIndex(_document, dest);
                }
                var action = Pdfium.FPDFBookmark_GetAction(bookmark);
                if (Pdfium.IsNull(action) || Pdfium.FPDFAction_GetType(action) != Pdfium.PDFACTION_GOTO)
                {
                    return -1;
                }
                var actionDest = Pdfium.FPDFAction_GetDest(_document, action);
                return Pdfium.IsNull(actionDest) ? -1 : Pdfium.FPDFDest_GetDestPageIndex(_document, actionDest);
            }, -1);
        }

        /// <summary>
        /// Runs a native call under the gate. Every public method checks _disposed
        /// at entry, but Dispose can close the document while that method is
        /// blocked waiting for the gate — re-checking inside the lock keeps this
        /// document's handles off a closed (and possibly freed) PDFium document.
        /// </summary>
        private T? Guarded<T>(Func<T?> call, T? fallback = default)
        {
            using (Pdfium.Gate.EnterScope())
            {
                // The call runs only while the document is still open; otherwise the fallback is
                // returned.
                return _disposed ? fallback : call();
            }
        }

        /// <summary>
        /// Hyperlink annotations on a page, as fractional 0–1 corners in the drawn
        /// page space (crop box, /Rotate applied, top-left origin). Each link points
        /// either to a page of this document or to an external URI.
        /// </summary>
        public IReadOnlyList<PdfLinkInfo> PageLinks(int index)
        {
            if (_disposed || index < 0 || index >= PageCount)
            {
                return Array.Empty<PdfLinkInfo>();
            }
            using (Pdfium.Gate.EnterScope())
            {
                if (_disposed)
                {
                    return Array.Empty<PdfLinkInfo>();
                }
                var page = Pdfium.FPDF_LoadPage(_document, index);
                if (Pdfium.IsNull(page))
                {
                    return Array.Empty<PdfLinkInfo>();
                }
                try
                {
                    var (bounds, rotation) = PageBox(page);
                    // A page with no usable box cannot give fractional corners, so it yields no
                    // links.
                    if (bounds.Width <= 0 || bounds.Height <= 0)
                    {
                        return Array.Empty<PdfLinkInfo>();
                    }
                    var links = new List<PdfLinkInfo>();
                    var start = 0;
                    // FPDFLink_Enumerate advances start itself; a link with no rect is skipped,
                    // not treated as the end.
                    while (Pdfium.FPDFLink_Enumerate(page, ref start, out var link))
                    {
                        if (Pdfium.IsNull(link) || !Pdfium.FPDFLink_GetAnnotRect(link, out var rect))
                        {
                            continue;
                        }
                        var (pageIndex, uri) = LinkTarget(link);
                        if (pageIndex is null && uri is null)
                        {
                            continue;
                        }
                        // Annotation rects may list their corners in either order; they are put in
                        // order before mapping.
                        var rawLeft = Math.Min(rect.Left, rect.Right);
                        var rawBottom = Math.Min(rect.Top, rect.Bottom);
                        var rawRight = Math.Max(rect.Left, rect.Right);
                        var rawTop = Math.Max(rect.Top, rect.Bottom);
                        var corners = Normalize(
                            (rawLeft, rawBottom, rawRight, rawTop), bounds, rotation);
                        if (corners is var (left, top, right, bottom))
                        {
                            links.Add(new PdfLinkInfo(left, top, right, bottom, pageIndex, uri));
                        }
                    }
                    return links;
                }
                finally
                {
                    Pdfium.FPDF_ClosePage(page);
                }
            }
        }

        /// <summary>
        /// Where a link points: a page inside this document, or an external URI.
        /// Destinations and go-to actions resolve to a page index; URI actions are
        /// returned verbatim.
        /// </summary>
        private (int? Page, string? Uri) LinkTarget(IntPtr link)
        {
            var dest = Pdfium.FPDFLink_GetDest(_document, link);
            if (!Pdfium.IsNull(dest))
            {
                var page = Pdfium.FPDFDest_GetDestPageIndex(_document, dest);
                // A negative index means the destination did not resolve, so the action is tried
                // next.
                if (page >= 0)
                {
                    return (page, null);
                }
            }
            var action = Pdfium.FPDFLink_GetAction(link);
            if (Pdfium.IsNull(action))
            {
                return (null, null);
            }
            switch (Pdfium.FPDFAction_GetType(action))
            {
                case Pdfium.PDFACTION_GOTO:
                    var actionDest = Pdfium.FPDFAction_GetDest(_document, action);
                    if (!Pdfium.IsNull(actionDest))
                    {
                        var page = Pdfium.FPDFDest_GetDestPageIndex(_document, actionDest);
                        if (page >= 0)
                        {
                            return (page, null);
                        }
                    }
                    break;
                case Pdfium.PDFACTION_URI:
                    var path = Pdfium.Ascii(
                        (buffer, length) => Pdfium.FPDFAction_GetURIPath(_document, action, buffer, length));
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        return (null, path);
                    }
                    break;
            }
            return (null, null);
        }

        /// <summary>
        /// The page's visible area — the crop box, falling back to the media box —
        /// and its sanitised /Rotate. Annotation rects and bookmark destinations are
        /// both in the unrotated space these boxes describe.
        /// </summary>
        private static (Rect Bounds, int Rotation) PageBox(IntPtr page)
        {
            // An empty or inverted crop box is handled like a missing one, and the media box is
            // used instead.
            if (!Pdfium.FPDFPage_GetCropBox(page, out var left, out var bottom, out var right, out var top)
                || right - left <= 0 || top - bottom <= 0)
            {
                if (!Pdfium.FPDFPage_GetMediaBox(page, out left, out bottom, out right, out top))
                {
                    // An empty Rect makes callers treat the page as having no area.
                    return (new Rect(), 0);
                }
            }
            var bounds = new Rect(
                Math.Min(left, right), Math.Min(bottom, top),
                Math.Abs(right - left), Math.Abs(top - bottom));
            // The rotation is reduced to quarter turns; a negative value is wrapped too. For
            // example, -1 gives (-1 % 4 + 4) % 4 = 3, so 270.
            var rotation = (Pdfium.FPDFPage_GetRotation(page) % 4 + 4) % 4 * 90;
            return (bounds, rotation);
        }

        /// <summary>
        /// Maps a PDF-space rect to fractional 0–1 corners in the drawing space the
        /// document view uses: the cropped page drawn at the /Rotate angle (top-left
        /// origin, y down). At 0° the drawn space is exactly the crop box.
        /// </summary>
        private static (double Left, double Top, double Right, double Bottom)? Normalize(
            (double Left, double Bottom, double Right, double Top) rect, Rect crop, int rotation)
        {
            if (crop.Width <= 0 || crop.Height <= 0)
            {
                return null;
            }
            // Coordinates become fractions of the crop box with y pointing up; a link that spills
            // outside the box is clamped below.
            var nx1 = (rect.Left - crop.X) / crop.Width;
            var nx2 = (rect.Right - crop.X) / crop.Width;
            var nyTop = (rect.Top - crop.Y) / crop.Height;
            var nyBottom = (rect.Bottom - crop.Y) / crop.Height;

            (double X, double Y) Rotate(double x, double y)
            {
                switch (rotation)
                {
                    case 90:
                        return (y, x);
                    case 180:
                        return (1 - x, y);
                    case 270:
                        return (1 - y, 1 - x);
                    default:
                        // At 0°, y is flipped because PDF space has its origin at the bottom left
                        // while the view uses the top left.
                        return (x, 1 - y);
                }
            }

            // Two opposite corners are enough; their min and max rebuild the rotated rectangle.
            var a1 = Rotate(nx1, nyTop);
            var a2 = Rotate(nx2, nyBottom);
            var left = Clamp01(Math.Min(a1.X, a2.X));
            var right = Clamp01(Math.Max(a1.X, a2.X));
            var top = Clamp01(Math.Min(a1.Y, a2.Y));
            var bottom = Clamp01(Math.Max(a1.Y, a2.Y));
            // Links clamped down to a sliver or to nothing are dropped.
            if (right - left < DiscardSpan || bottom - top < DiscardSpan)
            {
                return null;
            }
            return (left, top, right, bottom);
        }

        private static double Clamp01(double value)
        {
            return Math.Clamp(value, 0, 1);
        }
    }
}
