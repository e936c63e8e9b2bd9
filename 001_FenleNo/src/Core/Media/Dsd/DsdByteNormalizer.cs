namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// Brings DSD bytes into the one layout the output stages take: sample-interleaved (one byte per
/// channel in turn) and MSB-first (the earliest bit in the top position).
/// </summary>
public static class DsdByteNormalizer
{
    private static readonly byte[] Reversed = BuildReversed();

    private static byte[] BuildReversed()
    {
        var table = new byte[256];
        for (var v = 0; v < 256; v++)
        {
            var r = 0;
            for (var bit = 0; bit < 8; bit++)
                if ((v & (1 << bit)) != 0) r |= 0x80 >> bit;
            table[v] = (byte)r;
        }
        return table;
    }

    /// <summary>The byte with its bit order reversed (LSB-first ↔ MSB-first).</summary>
    public static byte ReverseBits(byte value) => Reversed[value];

    /// <summary>Reverses the bit order of every byte in place.</summary>
    public static void ReverseBits(Span<byte> data)
    {
        for (var i = 0; i < data.Length; i++) data[i] = Reversed[data[i]];
    }

    /// <summary>
    /// DSF block layout (per block group, <paramref name="blockSize"/> bytes of channel 0, then
    /// of channel 1, …) to sample-interleaved bytes. A trailing partial group is left out.
    /// </summary>
    public static byte[] BlockToSampleInterleaved(ReadOnlySpan<byte> blocks, int channels, int blockSize)
    {
        var group = channels * blockSize;
        var output = new byte[blocks.Length / group * group];
        for (var g = 0; g < output.Length; g += group)
            for (var ch = 0; ch < channels; ch++)
            {
                var src = blocks.Slice(g + ch * blockSize, blockSize);
                for (var i = 0; i < blockSize; i++) output[g + i * channels + ch] = src[i];
            }
        return output;
    }

    /// <summary>Interleaves DSF blocks and, for LSB-first data, reverses each byte.</summary>
    public static byte[] PrepareForDac(ReadOnlySpan<byte> blocks, int channels, int blockSize, bool lsbFirst)
    {
        var output = BlockToSampleInterleaved(blocks, channels, blockSize);
        if (lsbFirst) ReverseBits(output);
        return output;
    }
}
