using System;
using System.Runtime.CompilerServices;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Converts overlay pixels between SDR (sRGB, BT.709) and PQ (BT.2020)
/// output. Each direction keeps a small hash cache, so a colour that has
/// been converted once is not computed again.
/// </summary>
internal sealed class BlurayOverlayColorEncoder
{
    /// <summary>
    /// Slot keeps 13 hash bits (the shift by 19), which exactly fits 8192 slots, so changing the
    /// size means changing that shift as well.
    /// </summary>
    private const int CacheSlots = 8192;
    /// <summary>
    /// Keys hold rgb + 1, so a zeroed slot reads as empty and black (0) is stored as key 1.
    /// </summary>
    private readonly uint[] _toPqKeys = new uint[CacheSlots];
    private readonly uint[] _toPqValues = new uint[CacheSlots];
    private readonly uint[] _toSdrKeys = new uint[CacheSlots];
    private readonly uint[] _toSdrValues = new uint[CacheSlots];

    // Rows of a menu repeat their colours: the last conversion is
    // remembered, so a run of one colour skips the cache lookup.
    private uint _lastRgb = 0xFFFFFFFFu;
    /// <summary>
    /// _lastRgb starts at 0xFFFFFFFF, which no 24-bit colour equals, so the first call always
    /// computes and fills this.
    /// </summary>
    private uint _lastPq;

    // SMPTE ST 2084 (PQ) constants; SDR reference white sits at 203 nits,
    // i.e. 0.0203 of the PQ range.
    private const double M1 = 2610.0 / 16384.0, M2 = 2523.0 / 4096.0 * 128.0;
    private const double C1 = 3424.0 / 4096.0;
    private const double C2 = 2413.0 / 4096.0 * 32.0, C3 = 2392.0 / 4096.0 * 32.0;
    private const double ReferenceWhite = 0.020300;

    private static readonly double[] SrgbToLinear = BuildSrgbToLinear();

    /// <summary>
    /// Converts one straight pixel to the output space. Alpha is untouched
    /// and returned with the converted colour; for any space other than PQ
    /// the pixel is returned as it is.
    /// </summary>
    public uint Encode(uint pixel, BlurayOverlayColorSpace space)
    {
        return space == BlurayOverlayColorSpace.Pq ? ToPq(pixel) : pixel;
    }

    /// <summary>
    /// Converts pixels in place between two spaces.
    /// </summary>
    public void Convert(Span<uint> pixels, BlurayOverlayColorSpace from, BlurayOverlayColorSpace to)
    {
        if (from == to) return;
        for (var i = 0; i < pixels.Length; i++)
        {
            var pixel = pixels[i];
            if ((pixel & 0xFF000000u) == 0) continue; // transparent stays transparent
            pixels[i] = to == BlurayOverlayColorSpace.Pq
                ? ToPq(pixel)
                : ToSdr(pixel);
        }
    }

    // RGB to PQ: colour primaries change (709 to 2020), transfer changes
    // (gamma to PQ).
    private uint ToPq(uint pixel)
    {
        var rgb = pixel & 0x00FFFFFFu;
        if (rgb == _lastRgb) // same colour as the last pixel
            return (pixel & 0xFF000000u) | _lastPq;
        var slot = Slot(rgb);
        // One colour per slot: a colliding colour overwrites it, and the evicted colour is
        // recomputed on its next use.
        if (_toPqKeys[slot] != rgb + 1u)
        {
            _toPqValues[slot] = ComputeToPq(rgb);
            _toPqKeys[slot] = rgb + 1u;
        }
        // ToSdr never updates this pair, so the run shortcut applies only to the PQ direction.
        _lastRgb = rgb;
        _lastPq = _toPqValues[slot];
        return (pixel & 0xFF000000u) | _lastPq;
    }

    // PQ to SDR: the inverse of ToPq.
    private uint ToSdr(uint pixel)
    {
        var rgb = pixel & 0x00FFFFFFu;
        var slot = Slot(rgb);
        if (_toSdrKeys[slot] != rgb + 1u)
        {
            _toSdrValues[slot] = ComputeToSdr(rgb);
            _toSdrKeys[slot] = rgb + 1u;
        }
        return (pixel & 0xFF000000u) | _toSdrValues[slot];
    }

    private static int Slot(uint rgb) => (int)((rgb * 2654435761u) >> 19) & (CacheSlots - 1);

    private static uint ComputeToPq(uint rgb)
    {
        var r = SrgbToLinear[(rgb >> 16) & 0xFF];
        var g = SrgbToLinear[(rgb >> 8) & 0xFF];
        var b = SrgbToLinear[rgb & 0xFF];
        // BT.709 to BT.2020 primaries (ITU-R BT.2087-0 matrix m_1)
        var r2 = 0.627404 * r + 0.329282 * g + 0.0433136 * b;
        var g2 = 0.069097 * r + 0.919540 * g + 0.0113612 * b;
        var b2 = 0.0163916 * r + 0.0880132 * g + 0.895595 * b;
        // Each matrix row sums to 1, so greys stay grey and white stays 1.0 in every channel
        // before PQ.
        return Pq(r2) << 16 | Pq(g2) << 8 | Pq(b2);
    }

    private static uint ComputeToSdr(uint rgb)
    {
        var r = PqInverse((rgb >> 16 & 0xFF) / 255.0);
        var g = PqInverse((rgb >> 8 & 0xFF) / 255.0);
        var b = PqInverse((rgb & 0xFF) / 255.0);
        // BT.2020 to BT.709 primaries (inverse of the matrix above)
        var r2 = 1.660491 * r - 0.5876411 * g - 0.0728499 * b;
        var g2 = -0.1245505 * r + 1.1328999 * g - 0.0083494 * b;
        var b2 = -0.0181508 * r - 0.1005789 * g + 1.1187297 * b;
        return Srgb(r2) << 16 | Srgb(g2) << 8 | Srgb(b2);
    }

    private static uint Pq(double linear)
    {
        // Example: white is linear 1.0, scales to 0.0203, and encodes as code 148 of 255. Input
        // above about 49 times reference white clamps to the PQ maximum.
        var l = Math.Pow(Math.Clamp(linear * ReferenceWhite, 0, 1), M1);
        var code = Math.Pow((C1 + C2 * l) / (1 + C3 * l), M2) * 255.0;
        return (uint)Math.Clamp(Math.Round(code), 0, 255);
    }

    private static double PqInverse(double code)
    {
        var l = Math.Pow(Math.Max(code, 0), 1.0 / M2);
        var linear = Math.Pow(Math.Max(l - C1, 0) / Math.Max(C2 - C3 * l, 1e-6), 1.0 / M1);
        // Codes above 148 come back above 1.0, and Srgb clamps them to 255, so PQ highlights
        // saturate in SDR.
        return linear / ReferenceWhite;
    }

    private static uint Srgb(double linear)
    {
        var c = Math.Clamp(linear, 0, 1);
        var value = c <= 0.0031308 ? c * 12.92 : 1.055 * Math.Pow(c, 1.0 / 2.4) - 0.055;
        return (uint)Math.Clamp(Math.Round(value * 255.0), 0, 255);
    }

    private static double[] BuildSrgbToLinear()
    {
        var table = new double[256];
        for (var i = 0; i < 256; i++)
        {
            var v = i / 255.0;
            table[i] = v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }
        return table;
    }
}
