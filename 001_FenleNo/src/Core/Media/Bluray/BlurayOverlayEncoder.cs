using System;
using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Interprets libbluray's overlay callbacks and produces the neutral
/// <see cref="BlurayOverlayMessage"/> stream.
///
/// HDMV overlays arrive as a palette plus RLE runs of
/// {color-index, run-length} pairs and are decoded here into pixels;
/// palette index 255 is reserved for transparency. BD-J overlays arrive
/// as ARGB32 surfaces and are copied out as they are.
/// </summary>
internal sealed class BlurayOverlayEncoder
{
    private uint[] _rleScratch = Array.Empty<uint>();
    private uint[] _argbScratch = Array.Empty<uint>();
    /// <summary>
    /// Starts empty, so the first Draw of either kind is logged. After that, every switch between
    /// HDMV and BD-J logs again, not just the first one.
    /// </summary>
    private string _announced = "";

    public event Action<BlurayOverlayMessage>? Message;

    /// <summary>
    /// NULL frees everything: both planes are closed, then one flush
    /// erases whichever was visible.
    /// </summary>
    public void Handle(nint overlayPtr)
    {
        if (overlayPtr == IntPtr.Zero)
        {
            // Both planes are closed before the single Flush, which names plane 0 only.
            Emit(new BlurayOverlayMessage(0, BlurayOverlayOp.Close, 0, 0, 0, 0, null));
            Emit(new BlurayOverlayMessage(1, BlurayOverlayOp.Close, 0, 0, 0, 0, null));
            Emit(new BlurayOverlayMessage(0, BlurayOverlayOp.Flush, 0, 0, 0, 0, null));
            return;
        }

        var overlay = Marshal.PtrToStructure<BlurayNative.BD_OVERLAY>(overlayPtr);
        // Any plane past 1 is treated as plane 1.
        var plane = overlay.Plane > 1 ? (byte)1 : overlay.Plane;
        switch ((BlurayNative.OverlayCmd)overlay.Cmd)
        {
            case BlurayNative.OverlayCmd.Init:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Init, 0, 0, overlay.W, overlay.H, null));
                break;
            case BlurayNative.OverlayCmd.Close:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Close, 0, 0, 0, 0, null));
                break;
            case BlurayNative.OverlayCmd.Clear:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Clear, 0, 0, 0, 0, null));
                break;
            case BlurayNative.OverlayCmd.Wipe:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Wipe, (short)overlay.X, (short)overlay.Y, overlay.W, overlay.H, null));
                break;
            case BlurayNative.OverlayCmd.Draw:
                Announce("HDMV");
                EmitDecoded(plane, overlay);
                break;
            case BlurayNative.OverlayCmd.Hide:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Hide, 0, 0, 0, 0, null));
                break;
            case BlurayNative.OverlayCmd.Flush:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Flush, 0, 0, 0, 0, null));
                break;
        }
    }

    /// <summary>
    /// The BD-J path: a region arrives as ARGB32. The pixels are copied out
    /// inside the call — the library's surface is only guaranteed for the
    /// duration of the callback — and de-strided into one contiguous buffer.
    /// </summary>
    public unsafe void HandleArgb(nint overlayPtr)
    {
        if (overlayPtr == IntPtr.Zero)
        {
            Emit(new BlurayOverlayMessage(0, BlurayOverlayOp.Close, 0, 0, 0, 0, null));
            Emit(new BlurayOverlayMessage(1, BlurayOverlayOp.Close, 0, 0, 0, 0, null));
            Emit(new BlurayOverlayMessage(0, BlurayOverlayOp.Flush, 0, 0, 0, 0, null));
            return;
        }

        var overlay = Marshal.PtrToStructure<BlurayNative.BD_ARGB_OVERLAY>(overlayPtr);
        var plane = overlay.Plane > 1 ? (byte)1 : overlay.Plane;
        if (MediaLog.IsEnabled)
            MediaLog.Write($"[bluray] argb cmd={(BlurayNative.ArgbOverlayCmd)overlay.Cmd} plane={overlay.Plane} {overlay.W}x{overlay.H}@{overlay.X},{overlay.Y} stride={overlay.Stride}");
        switch ((BlurayNative.ArgbOverlayCmd)overlay.Cmd)
        {
            case BlurayNative.ArgbOverlayCmd.Init:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Init, 0, 0, overlay.W, overlay.H, null));
                break;
            case BlurayNative.ArgbOverlayCmd.Close:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Close, 0, 0, 0, 0, null));
                break;
            case BlurayNative.ArgbOverlayCmd.Draw:
                // A Draw with no pixels or an empty size emits nothing, not even an empty Draw.
                if (overlay.Argb != IntPtr.Zero && overlay.W > 0 && overlay.H > 0)
                {
                    Announce("BD-J");
                    // Stride counts pixels, not bytes, because it is added to a uint*. Zero or
                    // negative falls back to tightly packed rows.
                    var srcStride = overlay.Stride > 0 ? overlay.Stride : overlay.W;
                    // The message carries this shared array: the next BD-J Draw overwrites it, and
                    // it may be longer than W*H. Subscribers copy what they keep.
                    var pixels = Scratch(ref _argbScratch, overlay.W * overlay.H);
                    for (var y = 0; y < overlay.H; y++)
                    {
                        // The long product keeps y * stride from overflowing int.
                        var src = (uint*)overlay.Argb + (long)y * srcStride;
                        new ReadOnlySpan<uint>(src, overlay.W).CopyTo(pixels.AsSpan(y * overlay.W, overlay.W));
                    }
                    Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Draw, (short)overlay.X, (short)overlay.Y, overlay.W, overlay.H, pixels));
                }
                break;
            case BlurayNative.ArgbOverlayCmd.Flush:
                Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Flush, 0, 0, 0, 0, null));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Subscribers run synchronously before the handler returns, so the scratch arrays are intact
    /// while they run.
    /// </summary>
    private void Emit(in BlurayOverlayMessage message) => Message?.Invoke(message);

    private void Announce(string kind)
    {
        if (_announced == kind) return;
        _announced = kind;
        MediaLog.Write($"[bluray] this disc draws its menus with {kind} graphics");
    }

    private static uint[] Scratch(ref uint[] buffer, int pixels)
    {
        if (buffer.Length < pixels) buffer = new uint[pixels];
        return buffer;
    }

    private unsafe void EmitDecoded(byte plane, BlurayNative.BD_OVERLAY overlay)
    {
        if (overlay.Img == IntPtr.Zero || overlay.Palette == IntPtr.Zero)
            return;
        if (overlay.W <= 0 || overlay.H <= 0)
            return;

        // The palette as the library gave it: 256 entries, each with its
        // own T as alpha; index 255 is the reserved transparent index.
        Span<uint> lut = stackalloc uint[256];
        BuildPalette((BlurayNative.BD_PG_PALETTE_ENTRY*)overlay.Palette, lut);

        // A reused scratch buffer, grown only when a larger region arrives.
        var rgba = Scratch(ref _rleScratch, overlay.W * overlay.H);
        // The buffer still holds the previous draw, and pixels that no run reaches must read as
        // transparent 0.
        Array.Clear(rgba, 0, overlay.W * overlay.H);

        var rle = (BlurayNative.BD_PG_RLE_ELEM*)overlay.Img;
        var total = overlay.W * overlay.H;
        var written = 0;
        // Upper bound on elements we will read: a full image of all
        // zero-length runs plus slack. Prevents a malformed stream from
        // looping forever; never reached by a valid one.
        var maxElems = total + overlay.H + 16;
        // Example: 720x480 gives total 345600, so at most 346096 elements are read.
        while (written < total && maxElems-- > 0)
        {
            if (rle->Len == 0)
            {
                // Run to end of line — pixels stay transparent.
                var col = written % overlay.W;
                // At column 0 the previous run already ended the row, so the marker advances
                // nothing. Example: W 720 and written 1000 give column 280, which jumps to 1440.
                if (col != 0)
                    written += overlay.W - col;
                rle++;
                continue;
            }

            // The mask keeps the index inside the 256-entry table.
            var color = lut[rle->Color & 0xFF];
            // Clamped so that a run past the image end stops at the last pixel.
            var run = Math.Min(rle->Len, total - written);
            while (run > 0)
            {
                // A run longer than the rest of the row carries on at the start of the next row.
                var rowRoom = overlay.W - written % overlay.W;
                var chunk = Math.Min(rowRoom, run);
                rgba.AsSpan(written, chunk).Fill(color);
                written += chunk;
                run -= chunk;
            }

            rle++;
        }

        // rgba is the shared scratch buffer: the next HDMV Draw overwrites it, and it can be
        // longer than W*H.
        Emit(new BlurayOverlayMessage(plane, BlurayOverlayOp.Draw, (short)overlay.X, (short)overlay.Y, overlay.W, overlay.H, rgba));
    }

    // YCbCr in the Rec.601 TV range, 16-235, chroma 16-240, alpha 0-255.
    // Range conversion is subtract-and-scale in fixed point, rounded.
    private static unsafe void BuildPalette(BlurayNative.BD_PG_PALETTE_ENTRY* palette, Span<uint> lut)
    {
        for (var i = 0; i < 256; ++i)
        {
            // Index 255 is transparent black, whatever the palette stores there.
            if (i == 255)
            {
                lut[i] = 0;
                continue;
            }

            var entry = palette[i];
            var y = entry.Y - 16;
            var cb = entry.Cb - 128;
            var cr = entry.Cr - 128;
            // 298/256 stretches luma from 219 steps to 255, and the +128 rounds. Example: Y 235
            // with neutral chroma gives (298*219+128)>>8 = 255, and Y 16 gives 0.
            var r = Clamp(((298 * y) + (409 * cr) + 128) >> 8);
            var g = Clamp(((298 * y) - (100 * cb) - (208 * cr) + 128) >> 8);
            var b = Clamp(((298 * y) + (516 * cb) + 128) >> 8);
            // T becomes straight alpha; the colour channels are not premultiplied.
            lut[i] = ((uint)entry.T << 24) | ((uint)r << 16) | ((uint)g << 8) | (uint)b;
        }
    }

    private static int Clamp(int value) => value < 0 ? 0 : value > 255 ? 255 : value;
}
