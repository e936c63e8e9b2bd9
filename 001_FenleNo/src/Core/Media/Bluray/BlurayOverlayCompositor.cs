using System.Threading;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Blu-ray plane compositor.
///
/// libbluray delivers two independent ARGB planes: the PG subtitle (plane 0)
/// and the IG interactive menu (plane 1). This keeps both buffers and publishes
/// a single composited Argb frame, with the menu plane drawn over the subtitle
/// plane. When only one plane covers the whole canvas it is copied through
/// directly instead of being blended.
/// </summary>
internal sealed class BlurayOverlayCompositor
{
    /// <summary>One overlay plane.</summary>
    private sealed class Plane
    {
        /// <summary>
        /// Width and Height describe Pixels as a row-major buffer of Width*Height entries. A closed
        /// plane is 0x0 with an empty buffer.
        /// </summary>
        public int Width, Height;
        public bool Visible;
        public uint[] Pixels = System.Array.Empty<uint>();
    }

    // [0] = PG subtitle (back), [1] = IG interactive menu (front).
    private readonly Plane[] _planes = { new Plane(), new Plane() };

    /// <summary>
    /// Bumps whenever the interactive-menu plane gains, loses or changes visible
    /// content — a draw that changes its pixels, a clear, a hide or a close.
    /// A consumer treats this as a change counter for the menu content.
    /// </summary>
    private int _igContentGeneration;
    /// <summary>
    /// Volatile read so a consumer on another thread sees the latest increment without a lock. Only
    /// a change in the value matters, not the value itself.
    /// </summary>
    public int IgContentGeneration => Volatile.Read(ref _igContentGeneration);

    private void NoteIgContentChanged() => Interlocked.Increment(ref _igContentGeneration);

    /// <summary>Raised with every published composite frame.</summary>
    public event Action<BlurayOverlayFrame>? FrameReady;

    // Current encoding of the plane pixels.
    private BlurayOverlayColorSpace _space = BlurayOverlayColorSpace.Sdr;
    private readonly BlurayOverlayColorEncoder _color = new();
    // Volatile: written on the caller's thread, consumed on this one.
    private int _pendingSpace = (int)BlurayOverlayColorSpace.Sdr;

    /// <summary>Requests a new output color space. Takes effect on the next message.</summary>
    public void SetVideoColorSpace(BlurayOverlayColorSpace space) =>
        Volatile.Write(ref _pendingSpace, (int)space);

    /// <summary>
    /// Re-encodes the pixels already held by the planes into the newly requested
    /// color space, so every frame built afterwards uses a single encoding.
    /// Planes without a buffer are skipped.
    /// </summary>
    private void ApplyPendingSpace()
    {
        var target = (BlurayOverlayColorSpace)Volatile.Read(ref _pendingSpace);
        if (target == _space) return;

        // Conversion happens in place from the old encoding to the new one, so the old value must
        // be captured before _space is overwritten.
        var from = _space;
        _space = target;

        foreach (var plane in _planes)
        {
            if (plane.Pixels.Length == 0) continue;
            _color.Convert(plane.Pixels, from, target);
        }
    }

    public void Apply(in BlurayOverlayMessage message)
    {
        // Before the plane is touched, so no published frame mixes color spaces.
        ApplyPendingSpace();

        // Any plane index above 1 is treated as the menu plane.
        var plane = _planes[message.Plane > 1 ? 1 : message.Plane];

        if (MediaLog.IsEnabled)
            MediaLog.Write($"[bluray] compositor {message.Op} plane={message.Plane} {message.W}x{message.H}@{message.X},{message.Y} "
                + $"px={message.Pixels?.Length ?? 0} alloc={plane.Pixels.Length}");

        switch (message.Op)
        {
            case BlurayOverlayOp.Init:
                plane.Width = message.W;
                plane.Height = message.H;
                // At least one entry even for a 0x0 init. An empty buffer means "no INIT received"
                // to Draw, Publish and ApplyPendingSpace.
                plane.Pixels = new uint[Math.Max(1, message.W * message.H)];
                plane.Visible = true;
                // The canvas takes the larger plane width and the larger height separately. For
                // example, 1920x1080 and 720x1280 give 1920x1280.
                EnsureComposite();
                break;

            case BlurayOverlayOp.Close:
                plane.Pixels = System.Array.Empty<uint>();
                plane.Width = plane.Height = 0;
                plane.Visible = false;
                if (plane == _planes[1]) NoteIgContentChanged();
                // Forced so a frame without the closed plane goes out even when no Flush follows.
                // With both planes closed, this sends an empty 0x0 frame.
                Publish(true);
                break;

            case BlurayOverlayOp.Clear:
                // Buffer and size are kept. The cleared content reaches the consumer only at the
                // next publish.
                System.Array.Clear(plane.Pixels);
                plane.Visible = true;
                if (plane == _planes[1]) NoteIgContentChanged();
                break;

            // Clears only the given rectangle of the plane.
            case BlurayOverlayOp.Wipe:
                // Wipe leaves Visible as it was.
                ClearRegion(plane, message.X, message.Y, message.W, message.H);
                if (plane == _planes[1]) NoteIgContentChanged();
                break;

            case BlurayOverlayOp.Draw:
                Draw(plane, message);
                // Set even when Draw returned early, so a draw lying fully outside the plane still
                // marks it visible.
                plane.Visible = true;
                break;

            // must force an immediate blank publish.
            case BlurayOverlayOp.Hide:
                plane.Visible = false;
                if (plane == _planes[1]) NoteIgContentChanged();
                Publish(true);
                break;

            case BlurayOverlayOp.Flush:
                // Unforced, so a Flush with no canvas sends no frame at all.
                Publish(false);
                break;
        }
    }

    private void Draw(Plane plane, in BlurayOverlayMessage message)
    {
        var pixels = message.Pixels;
        if (plane.Pixels.Length == 0 || pixels is null)
        {
            if (MediaLog.IsEnabled)
                MediaLog.Write("[bluray] compositor dropped a draw — " +
                    (plane.Pixels.Length == 0
                        ? $"plane {message.Plane} has no buffer, its INIT never landed"
                        : "the message carried no pixels"));
            return;
        }

        int dx = message.X, dy = message.Y;
        // Negative offsets drop the whole draw; ClearRegion clips them instead.
        if (dx < 0 || dy < 0) return;
        // Clips to the right and bottom edges. For example, a 100-wide draw at x=1880 on a
        // 1920-wide plane copies 40 columns per row.
        int w = Math.Min(message.W, plane.Width - dx);
        int h = Math.Min(message.H, plane.Height - dy);
        if (w <= 0 || h <= 0) return;

        // A draw that changes the menu plane's visible content bumps the
        // generation.
        bool menuPlane = plane == _planes[1];
        bool changed = false;

        for (int row = 0; row < h; row++)
        {
            // Source rows stay message.W apart even when the copy is clipped narrower.
            var src = pixels.AsSpan(row * message.W, w);
            var dst = plane.Pixels.AsSpan((dy + row) * plane.Width + dx, w);

            // ARGB pixels are copied as they are. Other spaces are encoded pixel by pixel, because
            // the planes already hold that encoding.
            if (_space == BlurayOverlayColorSpace.Sdr)
            {
                // Only the menu plane needs the compare, and only until the first
                // differing row has been found.
                if (menuPlane && !changed && !src.SequenceEqual(dst)) changed = true;
                src.CopyTo(dst);
                continue;
            }

            // Straight alpha. Fully transparent pixels are taken over unchanged;
            // only pixels with alpha != 0 are encoded.
            for (int i = 0; i < w; i++)
            {
                uint argb = src[i];
                uint encoded = (argb & 0xFF000000) == 0 ? argb : _color.Encode(argb, _space);
                // Set for either plane, but only the menu plane acts on it.
                if (encoded != dst[i]) changed = true;
                dst[i] = encoded;
            }
        }

        if (menuPlane && changed) NoteIgContentChanged();
    }

    /// <summary>Composite canvas sized to the larger of the two planes.</summary>
    private int _width;
    private int _height;
    private uint[] _composite = System.Array.Empty<uint>();

    // _igVisible: the menu plane took part in the last publish and held at least
    // one pixel with alpha != 0. _igScanVisible collects that during the publish.
    private bool _igVisible, _igScanVisible;

    /// <summary>Drops both planes and the composite canvas.</summary>
    public void Reset() { _planes[0].Pixels = _planes[1].Pixels = System.Array.Empty<uint>(); _planes[0].Width = _planes[0].Height = _planes[1].Width = _planes[1].Height = 0; _planes[0].Visible = _planes[1].Visible = false; _width = _height = 0; _composite = System.Array.Empty<uint>(); _igVisible = false; }

    private void EnsureComposite()
    {
        int w = Math.Max(_planes[0].Width, _planes[1].Width);
        int h = Math.Max(_planes[0].Height, _planes[1].Height);
        // Reallocates only on a size change or when there is no buffer yet. Clearing is left to
        // the publish paths.
        if (w == _width && h == _height && _composite.Length != 0) return;
        _width = w;
        _height = h;
        _composite = new uint[Math.Max(1, w * h)];
    }

    private void Publish(bool force)
    {
        EnsureComposite();
        BeginIgScan();
        if (_width <= 0 || _height <= 0)
        {
            CommitIgVisibility(false);
            // Empty frames carry a 0x0 size and an empty array.
            if (force) FrameReady?.Invoke(Frame(System.Array.Empty<uint>(), 0, 0, empty: true));
            return;
        }
        var only = SingleVisiblePlane();
        bool empty, igActive;
        // The copy path indexes source and canvas identically with no row stride, so the plane
        // must match the canvas size exactly.
        if (only is not null && only.Width == _width && only.Height == _height)
        {
            // A single plane covering the whole canvas is copied straight into the
            // composite; for the menu plane the copy also scans for visible pixels.
            bool ig = only == _planes[1];          // [1] = IG = interactive-menu plane
            empty = !Only(only, ig);
            CommitIgVisibility(ig);
        }
        else
        {
            // The blend path starts from a transparent canvas because Blend leaves fully
            // transparent source pixels untouched.
            System.Array.Clear(_composite);
            empty = true;
            igActive = false;
            for (int i = 0; i < _planes.Length;
 i++)
            {
                var plane = _planes[i];
                if (!plane.Visible || plane.Pixels.Length == 0) continue;
                // The menu plane counts as present only when it is visible and has a buffer.
                // Whether it shows anything comes from the scan inside Blend.
                igActive |= i == 1;                // this plane is the interactive (menu) plane
                // Planes blend in index order, so the menu plane lands over the subtitle plane.
                empty &= !Blend(plane, i == 1);
            }
            CommitIgVisibility(igActive);
        }
        FrameReady?.Invoke(Frame(_composite, _width, _height, empty));
    }

    private BlurayOverlayFrame Frame(uint[] pixels, int width, int height, bool empty) =>
        new BlurayOverlayFrame(pixels, width, height, empty, _igVisible, _igContentGeneration);

    /// <summary>Reset before a publish pass; the menu plane scan below sets it.</summary>
    private void BeginIgScan() { _igScanVisible = false; }

    /// <summary>igVisible = menu plane present AND it holds at least one visible pixel.</summary>
    private void CommitIgVisibility(bool planePresent) { _igVisible = planePresent && _igScanVisible; }

    private Plane? SingleVisiblePlane()
    {
        Plane? found = null;
        foreach (var plane in _planes)
        {
            if (!plane.Visible || plane.Pixels.Length == 0) continue;
            if (found is not null) return null; // more than one plane: blend instead
            found = plane;
        }
        return found;
    }

    /// <summary>
    /// Fast single-plane path: overwrite _composite from the plane; fully
    /// transparent pixels become 0, opaque ones are copied and the rest are
    /// blended over transparent. Returns whether any pixel has alpha != 0.
    /// For the menu plane, flips _igScanVisible on the first pixel with alpha != 0.
    /// </summary>
    private bool Only(Plane plane, bool ig)
    {
        var src = plane.Pixels;
        var dst = _composite;
        int n = Math.Min(src.Length, dst.Length);
        bool any = false;
        for (int i = 0; i < n; i++)
        {
            uint s = src[i];
            if (ig && (s & 0xFF000000) != 0) _igScanVisible = true; // non-transparent IG pixel => real menu content
            uint a = s >> 24;
            // Writes 0 rather than skipping, because this path overwrites the canvas without
            // clearing it first.
            if (a == 0) { dst[i] = 0; continue; }
            any = true;
            // a == 0xFF is the common case; skip the blend.
            dst[i] = a == 0xFF ? s : Over(s, 0, a);
        }
        return any;
    }

    /// <summary>Straight-alpha src-over of a plane onto the composite canvas.</summary>
    private bool Blend(Plane plane, bool ig)
    {
        bool any = false;
        int w = Math.Min(plane.Width, _width);
        int h = Math.Min(plane.Height, _height);
        for (int y = 0; y < h; y++)
        {
            // Each buffer is indexed with its own width, so a plane smaller than the canvas sits
            // at the top-left corner.
            int s0 = y * plane.Width, d0 = y * _width;
            for (int x = 0; x < w; x++)
            {
                uint s = plane.Pixels[s0 + x];
                if (ig && (s & 0xFF000000) != 0) _igScanVisible = true; // non-transparent IG pixel => real content
                uint a = s >> 24;
                if (a == 0) continue; // dst untouched
                any = true;
                uint d = _composite[d0 + x];
                // a == 0xFF is the common case; skip the blend.
                _composite[d0 + x] = a == 0xFF ? s : Over(s, d, a);
            }
        }
        return any;
    }

    /// <summary>Straight-alpha src-over dst; the resulting alpha is clamped to 255.</summary>
    private static uint Over(uint src, uint dst, uint alpha)
    {
        // Example: alpha 128 over an opaque dst gives inv=127 and ao = 128 + 255*127/255 = 255.
        // Over a fully transparent dst, ao = 128.
        uint inv = 0xFF - alpha, da = dst >> 24;
        uint dw = da * inv / 255;
        uint ao = alpha + dw;
        if (ao == 0) return 0;
        uint r = ((src >> 16 & 0xFF) * alpha + (dst >> 16 & 0xFF) * dw) / ao;
        uint g = ((src >> 8 & 0xFF) * alpha + (dst >> 8 & 0xFF) * dw) / ao;
        uint b = ((src & 0xFF) * alpha + (dst & 0xFF) * dw) / ao;
        return (Math.Min(ao, 0xFF) << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>Zeroes the [x,y,x+w,y+h) sub-rect of a plane's buffer.</summary>
    private static void ClearRegion(Plane plane, int x, int y, int w, int h)
    {
        if (plane.Pixels.Length == 0) return;
        // A negative origin shrinks the rectangle. For example, x=-10, w=30 becomes x=0, w=20.
        if (x < 0) { w += x; x = 0; }
        if (y < 0) { h += y; y = 0; }
        w = Math.Min(w, plane.Width - x);
        h = Math.Min(h, plane.Height - y);
        if (w <= 0 || h <= 0) return;
        // One Clear per row, since the rectangle is not contiguous in the row-major buffer.
        for (int row = 0; row < h; row++)
            System.Array.Clear(plane.Pixels, (y + row) * plane.Width + x, w);
    }
}
