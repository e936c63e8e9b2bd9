namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// Decimates sample-interleaved MSB-first DSD to little-endian PCM with a windowed-sinc
/// low-pass FIR, evaluated a DSD byte at a time through per-position lookup tables.
/// </summary>
public sealed class DsdToPcmDecoder
{
    private readonly int _channels;
    private readonly int _pcmBytes;
    private readonly int _stepBytes;     // DSD bytes per channel per PCM sample
    private readonly int _tapBytes;      // filter length in DSD bytes
    private readonly double[][] _table;  // [byte position in the filter][byte value]
    private readonly byte[][] _history;  // last _tapBytes bytes per channel
    private readonly byte[] _carry;
    private int _carried;
    private long _filled;                // bytes per channel seen, for warm-up

    public DsdToPcmDecoder(int dsdRate, int pcmRate, int channels, int pcmBits)
    {
        if (pcmRate <= 0 || dsdRate % pcmRate != 0 || dsdRate / pcmRate % 8 != 0)
            throw new ArgumentException($"{dsdRate} Hz does not divide into whole DSD bytes at {pcmRate} Hz");
        _channels = channels;
        _pcmBytes = pcmBits / 8;
        _stepBytes = dsdRate / pcmRate / 8;
        _tapBytes = Math.Max(8, _stepBytes * 8);
        _table = BuildTable(_tapBytes * 8, (double)pcmRate / dsdRate);
        _history = Enumerable.Range(0, channels).Select(_ => new byte[_tapBytes]).ToArray();
        _carry = new byte[InputChunkAlignment];
    }

    /// <summary>Input is consumed in whole PCM samples across all channels.</summary>
    public int InputChunkAlignment => _channels * _stepBytes;

    private static double[][] BuildTable(int taps, double cutoffFraction)
    {
        // Low-pass at 0.45 of the output rate, Blackman window, unity gain at DC.
        var fc = 0.45 * cutoffFraction;
        var coef = new double[taps];
        var sum = 0.0;
        for (var n = 0; n < taps; n++)
        {
            var x = n - (taps - 1) / 2.0;
            var sinc = x == 0 ? 2 * fc : Math.Sin(2 * Math.PI * fc * x) / (Math.PI * x);
            var w = 0.42 - 0.5 * Math.Cos(2 * Math.PI * n / (taps - 1)) + 0.08 * Math.Cos(4 * Math.PI * n / (taps - 1));
            coef[n] = sinc * w;
            sum += coef[n];
        }
        var table = new double[taps / 8][];
        for (var p = 0; p < table.Length; p++)
        {
            table[p] = new double[256];
            for (var v = 0; v < 256; v++)
            {
                var acc = 0.0;
                for (var bit = 0; bit < 8; bit++)
                    acc += coef[p * 8 + bit] / sum * (((v >> (7 - bit)) & 1) == 1 ? 1 : -1);
                table[p][v] = acc;
            }
        }
        return table;
    }

    /// <summary>
    /// Decodes as many whole PCM samples as the input (plus what was carried) holds. A partial
    /// chunk is carried to the next call unless <paramref name="dstuffPadded"/> says the tail is
    /// padding. With <paramref name="discardWarmUp"/>, samples produced before the filter has
    /// seen a full window are dropped.
    /// </summary>
    public byte[] Decode(ReadOnlySpan<byte> input, bool dstuffPadded, bool discardWarmUp)
    {
        var align = InputChunkAlignment;
        var total = _carried + input.Length;
        var chunks = total / align;
        var output = new List<byte>(chunks * _channels * _pcmBytes);
        var max = (1L << (_pcmBytes * 8 - 1)) - 1;
        var chunk = new byte[align];
        var fromInput = 0;
        for (var c = 0; c < chunks; c++)
        {
            // Assemble one chunk from the carried bytes, then from the input.
            var k = 0;
            for (; k < _carried; k++) chunk[k] = _carry[k];
            _carried = 0;
            for (; k < align; k++) chunk[k] = input[fromInput++];

            for (var ch = 0; ch < _channels; ch++)
            {
                var h = _history[ch];
                Array.Copy(h, _stepBytes, h, 0, _tapBytes - _stepBytes);
                for (var s = 0; s < _stepBytes; s++) h[_tapBytes - _stepBytes + s] = chunk[s * _channels + ch];
            }
            _filled += _stepBytes;
            if (discardWarmUp && _filled < _tapBytes) continue;

            for (var ch = 0; ch < _channels; ch++)
            {
                var h = _history[ch];
                var acc = 0.0;
                for (var p = 0; p < _tapBytes; p++) acc += _table[p][h[p]];
                var v = (long)Math.Clamp(Math.Round(acc * max), -max - 1, max);
                for (var b = 0; b < _pcmBytes; b++) output.Add((byte)(v >> (8 * b)));
            }
        }
        if (!dstuffPadded)
        {
            var rest = input[fromInput..];
            rest.CopyTo(_carry.AsSpan(_carried));
            _carried += rest.Length;
        }
        return output.ToArray();
    }

    /// <summary>
    /// The highest candidate PCM rate that divides the DSD rate into whole DSD bytes, or the
    /// highest candidate when none does.
    /// </summary>
    public static int RecommendPcmRate(int dsdRate, IEnumerable<int> candidates)
    {
        var list = candidates.Where(r => r > 0).ToList();
        var exact = list.Where(r => dsdRate % r == 0 && dsdRate / r % 8 == 0).ToList();
        return exact.Count > 0 ? exact.Max() : list.DefaultIfEmpty(0).Max();
    }
}
