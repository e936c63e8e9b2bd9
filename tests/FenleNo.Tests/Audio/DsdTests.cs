/*
 * Checks the DSD side of audio output on small inputs: DoP packing, DSF detection, DSD-to-PCM rate
 * choice and level, DoP rate names, and the machine field of an ASIO driver's PE header. BuildDsf
 * also feeds the DoP probe in DsdSelfTestTests.
 */
using System.Buffers.Binary;
using FenleNo.Core.Media.Asio;
using FenleNo.Core.Media.Dsd;
using Xunit;

namespace FenleNo.Tests.Audio;

public class DsdTests
{
    /// <summary>A DSF with 4096-byte blocks per channel, MSB-first.</summary>
    internal static MemoryStream BuildDsf(int channels, int blocks = 3)
    {
        var payload = new byte[blocks * 4096 * channels];
        // 4096 × 5 is a multiple of 256, so i * 5 alone would repeat every block; adding 37 per
        // block index keeps the blocks distinct.
        for (var i = 0; i < payload.Length; i++) payload[i] = (byte)(i * 5 + i / 4096 * 37);
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write("DSD "u8); w.Write(28L); w.Write(92L + payload.Length); w.Write(0L);
        w.Write("fmt "u8); w.Write(52L); w.Write(1); w.Write(0); w.Write(channels == 2 ? 2 : 7); w.Write(channels);
        w.Write(2_822_400); w.Write(8); w.Write((long)blocks * 4096 * 8); w.Write(4096); w.Write(0);
        w.Write("data"u8); w.Write(12L + payload.Length); w.Write(payload);
        s.Position = 0;
        return s;
    }

    [Fact]
    public void DopFramesCarryEarlierByteHighUnderAlternatingMarkers()
    {
        var encoder = new DopEncoder(2);
        byte[] input = [0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0];
        var output = new byte[encoder.OutputSize32(input.Length)];

        Assert.Equal(16, encoder.Encode32(input, output, false));
        // The input is interleaved by byte, so channel 0 gets 0x12 and 0x56. Each little-endian
        // word holds a zero byte, the later byte, the earlier byte, then the marker. The next
        // frame carries 0xFA, and Reset starts again at 0x05.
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
    public void NotADsfIsRefused()
        => Assert.Null(DsfDsdSource.TryOpen(new MemoryStream(new byte[200]), ownsStream: true));

    [Fact]
    public void AllOnesDecodesNearPositiveFullScale()
    {
        var decoder = new DsdToPcmDecoder(2_822_400, 176_400, channels: 2, pcmBits: 24);
        // Alignment 4 × 512 is 2048 bytes, 1024 per channel or 8192 one-bit samples; at the 16:1
        // rate ratio that gives 512 frames of two 3-byte samples, 3072 bytes.
        var ones = new byte[decoder.InputChunkAlignment * 512];
        Array.Fill(ones, (byte)0xFF);
        decoder.Decode(ones, false, true);
        var pcm = decoder.Decode(ones, false, true);

        Assert.Equal(4, decoder.InputChunkAlignment);
        Assert.Equal(512 * 2 * 3, pcm.Length);
        // The three little-endian bytes are rebuilt with the top one sign-extended; more than
        // 8,000,000 is near the 24-bit maximum of 8,388,607.
        Assert.True((pcm[0] | pcm[1] << 8 | (sbyte)pcm[2] << 16) > 8_000_000);
    }

    [Fact]
    public void PcmRateIsTheHighestExactDivisor()
    {
        // 2,822,400 divides by 176,400 exactly (16) but not by 48,000 or 192,000, so 176,400 is
        // chosen and a decoder at 48,000 is refused.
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
            // A minimal PE: "MZ" at the start, the signature's offset 0x80 stored at 0x3C, and
            // machine 0x8664 right after the signature, which reads as x64.
            BinaryPrimitives.WriteInt32LittleEndian(pe.AsSpan(0x3C), 0x80);
            "PE\0\0"u8.CopyTo(pe.AsSpan(0x80));
            BinaryPrimitives.WriteUInt16LittleEndian(pe.AsSpan(0x84), 0x8664);
            Assert.Equal(AsioDllMachine.X64, AsioPortableExecutable.SniffMachine(new MemoryStream(pe)));
        }
        finally { File.Delete(path); }
    }
}
