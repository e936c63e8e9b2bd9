namespace FenleNo.Core.Media.Dsd;

/// <summary>Repacks sample-interleaved DSD for native (ASIO) DSD output.</summary>
public static class NativeDsdPacker
{
    /// <summary>Splits interleaved bytes into one plane per channel. Returns bytes per channel.</summary>
    public static int ToPlanar(ReadOnlySpan<byte> interleaved, Memory<byte>[] planes)
    {
        var channels = planes.Length;
        var perChannel = interleaved.Length / channels;
        foreach (var plane in planes) perChannel = Math.Min(perChannel, plane.Length);
        for (var ch = 0; ch < channels; ch++)
        {
            var dst = planes[ch].Span;
            for (var i = 0; i < perChannel; i++) dst[i] = interleaved[i * channels + ch];
        }
        return perChannel;
    }

    /// <summary>
    /// Packs four consecutive bytes of one channel into each 32-bit word, earliest byte first
    /// (U32 big-endian), channels word-interleaved. With <paramref name="msbFirst"/> each byte's
    /// bits are reversed on the way. Returns bytes written.
    /// </summary>
    public static int ToU32(ReadOnlySpan<byte> interleaved, Span<byte> output, int channels, bool msbFirst)
    {
        var words = Math.Min(interleaved.Length / (4 * channels), output.Length / (4 * channels));
        var o = 0;
        for (var w = 0; w < words; w++)
            for (var ch = 0; ch < channels; ch++)
                for (var k = 0; k < 4; k++)
                {
                    var b = interleaved[(w * 4 + k) * channels + ch];
                    output[o++] = msbFirst ? DsdByteNormalizer.ReverseBits(b) : b;
                }
        return o;
    }
}
