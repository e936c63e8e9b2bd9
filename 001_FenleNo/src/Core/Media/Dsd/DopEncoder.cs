namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// DSD over PCM (DoP 1.1): each PCM frame carries 16 DSD bits per channel under a marker byte
/// that alternates 0x05 / 0xFA from frame to frame.
/// </summary>
public sealed class DopEncoder(int channels)
{
    public const byte MarkerA = 0x05;
    public const byte MarkerB = 0xFA;

    /// <summary>DSD idle pattern: a bitstream that decodes to silence.</summary>
    public const byte Idle = 0x69;

    private bool _nextIsB;

    public int Channels { get; } = channels;

    /// <summary>Starts the next frame on marker A again.</summary>
    public void Reset() => _nextIsB = false;

    /// <summary>Output bytes for this much sample-interleaved DSD input, in 32-bit words.</summary>
    public int OutputSize32(int inputLength) => inputLength / (2 * Channels) * Channels * 4;

    /// <summary>Output bytes for this much input, in 24-bit words.</summary>
    public int OutputSize24(int inputLength) => inputLength / (2 * Channels) * Channels * 3;

    /// <summary>
    /// Encodes sample-interleaved MSB-first DSD into little-endian 32-bit words: a zero low byte,
    /// the later DSD byte, the earlier DSD byte, the marker. Returns bytes written.
    /// </summary>
    public int Encode32(ReadOnlySpan<byte> input, Span<byte> output, bool lsbFirst) => Encode(input, output, lsbFirst, 4);

    /// <summary>As <see cref="Encode32"/>, in packed 24-bit words (no zero byte).</summary>
    public int Encode24(ReadOnlySpan<byte> input, Span<byte> output, bool lsbFirst) => Encode(input, output, lsbFirst, 3);

    private int Encode(ReadOnlySpan<byte> input, Span<byte> output, bool lsbFirst, int word)
    {
        var frames = Math.Min(input.Length / (2 * Channels), output.Length / (word * Channels));
        var o = 0;
        for (var f = 0; f < frames; f++)
        {
            var marker = _nextIsB ? MarkerB : MarkerA;
            _nextIsB = !_nextIsB;
            var first = f * 2 * Channels;
            for (var ch = 0; ch < Channels; ch++)
            {
                var high = input[first + ch];
                var low = input[first + Channels + ch];
                if (lsbFirst)
                {
                    high = DsdByteNormalizer.ReverseBits(high);
                    low = DsdByteNormalizer.ReverseBits(low);
                }
                if (word == 4) output[o++] = 0;
                output[o++] = low;
                output[o++] = high;
                output[o++] = marker;
            }
        }
        return o;
    }

    /// <summary>DoP silence in 32-bit words: the idle pattern under alternating markers, from marker A.</summary>
    public static void EncodeSilence32(Span<byte> output, int channels, int groups)
    {
        var o = 0;
        for (var g = 0; g < groups; g++)
        {
            var marker = (g & 1) == 0 ? MarkerA : MarkerB;
            for (var ch = 0; ch < channels; ch++)
            {
                output[o++] = 0;
                output[o++] = Idle;
                output[o++] = Idle;
                output[o++] = marker;
            }
        }
    }
}
