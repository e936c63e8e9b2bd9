using System.Buffers.Binary;
using FenleNo.Core.Media.Asio;
using FenleNo.Core.Media.Dsd;
using Xunit;

namespace FenleNo.Tests.Audio;

public class DsdTests
{
    /// <summary>A DSF with three 4096-byte blocks per channel, MSB-first, and its bytes sample-interleaved.</summary>
    internal static (MemoryStream Dsf, byte[] Interleaved) BuildDsf(int channels, int blocks = 3)
    {
        var interleaved = new byte[blocks * 4096 * channels];
        var payload = new byte[interleaved.Length];
        for (var b = 0; b < blocks; b++)
            for (var i = 0; i < 4096; i++)
                for (var ch = 0; ch < channels; ch++)
                {
                    var v = (byte)(ch * 37 + i * 5 + b * 11);
                    payload[(b * channels + ch) * 4096 + i] = v;
                    interleaved[(b * 4096 + i) * channels + ch] = v;
                }
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write("DSD "u8); w.Write(28L); w.Write(92L + payload.Length); w.Write(0L);
        w.Write("fmt "u8); w.Write(52L); w.Write(1); w.Write(0); w.Write(channels == 2 ? 2 : 7); w.Write(channels);
        w.Write(2_822_400); w.Write(8); w.Write((long)blocks * 4096 * 8); w.Write(4096); w.Write(0);
        w.Write("data"u8); w.Write(12L + payload.Length); w.Write(payload);
        s.Position = 0;
        return (s, interleaved);
    }

    [Fact]
    public void DopFramesCarryEarlierByteHighUnderAlternatingMarkers()
    {
        var encoder = new DopEncoder(2);
        byte[] input = [0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0];
        var output = new byte[encoder.OutputSize32(input.Length)];

        Assert.Equal(16, encoder.Encode32(input, output, false));
        Assert.Equal(new byte[] { 0x00, 0x56, 0x12, 0x05, 0x00, 0x78, 0x34, 0x05 }, output[..8]);
        Assert.Equal(0xFA, output[11]);
        encoder.Reset();
        encoder.Encode32(input, output, false);
        Assert.Equal(0x05, output[3]);

        var silence = new byte[8];
        DopEncoder.EncodeSilence32(silence, channels: 1, groups: 2);
        Assert.Equal(new byte[] { 0, 0x69, 0x69, 0x05, 0, 0x69, 0x69, 0xFA }, silence);
    }

    [Fact]
    public void DsfBlocksInterleaveAndLsbFirstDataIsReversed()
    {
        var block = new byte[8192];
        Array.Fill(block, (byte)0xAA, 0, 4096);
        Array.Fill(block, (byte)0x01, 4096, 4096);
        var dac = DsdByteNormalizer.PrepareForDac(block, 2, 4096, lsbFirst: true);
        Assert.Equal(new byte[] { 0x55, 0x80, 0x55, 0x80 }, dac[..4]);
    }

    [Theory]
    [InlineData(2)]
    [InlineData(6)]
    public void DopWaveStreamCarriesEveryDsdByteAndEndsOnMarkerB(int channels)
    {
        var (dsf, expected) = BuildDsf(channels);
        using var dop = new DopWaveStream(DsfDsdSource.TryOpen(dsf, ownsStream: true)!, 32);
        var bytes = new MemoryStream();
        dop.CopyTo(bytes);
        var all = bytes.ToArray();

        Assert.Equal(176_400, dop.SampleRate);
        Assert.Equal("data"u8.ToArray(), all[60..64]);
        var audio = all.AsSpan(68);
        var frames = audio.Length / (4 * channels);
        Assert.Equal(expected.Length / (2 * channels), frames);
        for (var f = 0; f < frames; f++)
            for (var ch = 0; ch < channels; ch++)
            {
                var at = (f * channels + ch) * 4;
                Assert.Equal((f & 1) == 0 ? 0x05 : 0xFA, audio[at + 3]);
                Assert.Equal(expected[f * 2 * channels + ch], audio[at + 2]);
                Assert.Equal(expected[f * 2 * channels + channels + ch], audio[at + 1]);
            }
        Assert.Equal(0xFA, all[^1]);
    }

    [Fact]
    public void DopSeekLandsOnAnEvenFrameAndRestartsOnMarkerA()
    {
        var (dsf, expected) = BuildDsf(2, 4);
        using var dop = new DopWaveStream(DsfDsdSource.TryOpen(dsf, ownsStream: true)!, 32);

        var landed = dop.Seek(40_071, SeekOrigin.Begin);
        var after = new byte[8];
        dop.ReadExactly(after);

        Assert.Equal(0, (landed - 68) % 16);
        var frame = (int)(landed - 68) / 8;
        Assert.Equal(new byte[] { 0, expected[frame * 4 + 2], expected[frame * 4], 0x05 }, after[..4]);
    }

    [Fact]
    public void NotADsfIsRefused()
        => Assert.Null(DsfDsdSource.TryOpen(new MemoryStream(new byte[200]), ownsStream: true));

    [Fact]
    public void AllOnesDecodesNearPositiveFullScale()
    {
        var decoder = new DsdToPcmDecoder(2_822_400, 176_400, channels: 2, pcmBits: 24);
        var ones = new byte[decoder.InputChunkAlignment * 512];
        Array.Fill(ones, (byte)0xFF);
        decoder.Decode(ones, false, true);
        var pcm = decoder.Decode(ones, false, true);

        Assert.Equal(4, decoder.InputChunkAlignment);
        Assert.Equal(512 * 2 * 3, pcm.Length);
        Assert.True((pcm[0] | pcm[1] << 8 | (sbyte)pcm[2] << 16) > 8_000_000);
    }

    [Fact]
    public void PcmRateIsTheHighestExactDivisor()
    {
        Assert.Equal(176_400, DsdToPcmDecoder.RecommendPcmRate(2_822_400, [48_000, 176_400, 192_000]));
        Assert.Throws<ArgumentException>(() => new DsdToPcmDecoder(2_822_400, 48_000, 2, 24));
    }

    [Theory]
    [InlineData(DsdRate.Dsd64, 176_400, "DSD64")]
    [InlineData(DsdRate.Dsd256, 705_600, "DSD256")]
    public void DopRatesAndNames(DsdRate rate, int dopRate, string name)
    {
        Assert.Equal(dopRate, DsdFormat.DopRate(rate));
        Assert.Equal(rate, DsdFormat.FromDopRate(dopRate));
        Assert.Equal(name, DsdFormat.DisplayName(rate));
    }

    [Fact]
    public void NativePackingSplitsAndPacksPerChannel()
    {
        byte[] stereo = [1, 2, 3, 4, 5, 6, 7, 8];
        var planes = new Memory<byte>[] { new byte[4], new byte[4] };
        Assert.Equal(4, NativeDsdPacker.ToPlanar(stereo, planes));
        Assert.Equal(new byte[] { 2, 4, 6, 8 }, planes[1].ToArray());

        var words = new byte[8];
        NativeDsdPacker.ToU32(stereo, words, channels: 2, msbFirst: false);
        Assert.Equal(new byte[] { 1, 3, 5, 7, 2, 4, 6, 8 }, words);
    }

    [Fact]
    public void AsioPeHeaderOfANonPeFileIsUnknown()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "not a DLL");
            using var s = File.OpenRead(path);
            Assert.Equal(AsioDllMachine.Unknown, AsioPortableExecutable.SniffMachine(s));

            var pe = new byte[0x100];
            pe[0] = (byte)'M'; pe[1] = (byte)'Z';
            BinaryPrimitives.WriteInt32LittleEndian(pe.AsSpan(0x3C), 0x80);
            "PE\0\0"u8.CopyTo(pe.AsSpan(0x80));
            BinaryPrimitives.WriteUInt16LittleEndian(pe.AsSpan(0x84), 0x8664);
            Assert.Equal(AsioDllMachine.X64, AsioPortableExecutable.SniffMachine(new MemoryStream(pe)));
        }
        finally { File.Delete(path); }
    }
}
