using System;
using System.Globalization;
using System.Runtime.InteropServices;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Bluray;

namespace FenleNo.Media;

/// <summary>
/// Shows a Blu-ray menu's composited plane over the video through mpv's <c>overlay-add</c>,
/// scaled onto the picture, and maps pointer positions back into the disc's plane.
/// </summary>
internal sealed class BlurayOverlayPresenter : IDisposable
{
    private const string OverlayId = "0";

    private readonly MpvPlayer _mpv;
    private readonly object _gate = new();

    // mpv reads the pixels from this memory until the overlay is replaced or removed.
    private nint _buffer;
    private bool _shown;

    public BlurayOverlayPresenter(MpvPlayer mpv) => _mpv = mpv;

    /// <summary>Shows the frame over the picture; an empty frame clears the plane.</summary>
    public void Present(BlurayOverlayFrame frame)
    {
        if (frame.Empty || frame.Width <= 0 || frame.Height <= 0 || frame.Pixels.Length < frame.Width * frame.Height)
        {
            Hide();
            return;
        }
        if (VideoRect() is not { } rect) return;
        lock (_gate)
        {
            // A new block for each frame: the old one is freed only after mpv took the new one.
            var next = Marshal.AllocHGlobal(frame.Width * frame.Height * 4);
            CopyPremultiplied(frame.Pixels, next, frame.Width * frame.Height);
            bool ok = _mpv.Command("overlay-add", OverlayId,
                Num(rect.X), Num(rect.Y), "&" + Num(next), "0", "bgra",
                Num(frame.Width), Num(frame.Height), Num(frame.Width * 4),
                Num(rect.Width), Num(rect.Height));
            if (!ok)
            {
                Marshal.FreeHGlobal(next);
                return;
            }
            Free();
            _buffer = next;
            _shown = true;
        }
    }

    /// <summary>Removes the plane from the picture.</summary>
    public void Hide()
    {
        lock (_gate)
        {
            if (!_shown) return;
            _mpv.Command("overlay-remove", OverlayId);
            _shown = false;
            Free();
        }
    }

    /// <summary>
    /// The disc-plane point under an OSD-pixel position, or null when the position lies outside
    /// the picture or the plane has no size yet.
    /// </summary>
    public (int X, int Y)? ToDiscSpace(double x, double y, int planeWidth, int planeHeight)
    {
        if (planeWidth <= 0 || planeHeight <= 0 || VideoRect() is not { } rect) return null;
        double u = (x - rect.X) / rect.Width;
        double v = (y - rect.Y) / rect.Height;
        if (u < 0 || v < 0 || u >= 1 || v >= 1) return null;
        return ((int)(u * planeWidth), (int)(v * planeHeight));
    }

    public void Dispose() => Hide();

    /// <summary>The picture's rectangle inside mpv's OSD, from <c>osd-dimensions</c>.</summary>
    private (int X, int Y, int Width, int Height)? VideoRect()
    {
        long w = _mpv.GetInt("osd-dimensions/w"), h = _mpv.GetInt("osd-dimensions/h");
        long ml = _mpv.GetInt("osd-dimensions/ml"), mt = _mpv.GetInt("osd-dimensions/mt");
        long mr = _mpv.GetInt("osd-dimensions/mr"), mb = _mpv.GetInt("osd-dimensions/mb");
        long width = w - ml - mr, height = h - mt - mb;
        return width > 0 && height > 0 ? ((int)ml, (int)mt, (int)width, (int)height) : null;
    }

    /// <summary>The frame holds straight-alpha ARGB; mpv's bgra overlay wants premultiplied.</summary>
    private static unsafe void CopyPremultiplied(uint[] source, nint target, int count)
    {
        var dst = (uint*)target;
        for (int i = 0; i < count; i++)
        {
            uint p = source[i];
            uint a = p >> 24;
            if (a == 255) { dst[i] = p; continue; }
            uint r = ((p >> 16) & 0xFF) * a / 255, g = ((p >> 8) & 0xFF) * a / 255, b = (p & 0xFF) * a / 255;
            dst[i] = (a << 24) | (r << 16) | (g << 8) | b;
        }
    }

    private void Free()
    {
        if (_buffer == 0) return;
        Marshal.FreeHGlobal(_buffer);
        _buffer = 0;
    }

    private static string Num(long value) => value.ToString(CultureInfo.InvariantCulture);
}
