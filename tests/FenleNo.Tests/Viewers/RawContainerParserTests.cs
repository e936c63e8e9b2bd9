using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Viewers;

public class RawContainerParserTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"raw-{Guid.NewGuid():N}.tif");

    public void Dispose() => File.Delete(_path);

    // A baseline JPEG skeleton: SOI, a 3-component SOF0 of 40x30, SOS, scan bytes (a preview
    // shorter than 512 bytes is not taken for one), EOI.
    private static readonly byte[] Jpeg =
    [
        0xFF, 0xD8,
        0xFF, 0xC0, 0, 17, 8, 0, 30, 0, 40, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0,
        0xFF, 0xDA, 0, 12, 3, 1, 0, 2, 0x11, 3, 0x11, 0, 63, 0,
        .. Enumerable.Repeat((byte)0x5A, 600),
        0xFF, 0xD9,
    ];

    // Little-endian TIFF: IFD0 with Make, JPEGInterchangeFormat and its length; the JPEG follows.
    private static byte[] Tiff()
    {
        var b = new List<byte> { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 3, 0 };
        int jpegAt = 8 + 2 + 3 * 12 + 4;
        void Entry(ushort tag, ushort type, uint count, uint value)
        {
            b.AddRange(BitConverter.GetBytes(tag));
            b.AddRange(BitConverter.GetBytes(type));
            b.AddRange(BitConverter.GetBytes(count));
            b.AddRange(BitConverter.GetBytes(value));
        }
        Entry(0x010F, 2, 4, BitConverter.ToUInt32("Cam\0"u8));
        Entry(0x0201, 4, 1, (uint)jpegAt);
        Entry(0x0202, 4, 1, (uint)Jpeg.Length);
        b.AddRange([0, 0, 0, 0]);
        b.AddRange(Jpeg);
        return [.. b];
    }

    private Task<RawPreviewImage> Extract(byte[] file)
    {
        File.WriteAllBytes(_path, file);
        return RawPreviewExtractor.ExtractAsync(new RawFileByteSource(_path), RawPreviewExtractor.Output.Full,
            (_, _, _) => Task.FromResult<byte[]>([]));
    }

    [Fact]
    public async Task PreviewNamedByIfd0IsFoundWithTheContainerTagsAttached()
    {
        var preview = await Extract(Tiff());

        Assert.Equal((40, 30), (preview.Width, preview.Height));
        // SOI, then the APP1 carrying the container's Make, then the camera's JPEG after its SOI.
        Assert.Equal([0xFF, 0xD8, 0xFF, 0xE1], preview.Data[..4]);
        Assert.Equal("Exif\0\0"u8.ToArray(), preview.Data[6..12]);
        Assert.Equal(Jpeg[2..], preview.Data[^(Jpeg.Length - 2)..]);
    }

    // An uncompressed 64x64 RGB strip whose BitsPerSample is one SHORT held inline.
    [Fact]
    public async Task RgbStripWithOneInlineBitsPerSampleIsEncoded()
    {
        var b = new List<byte> { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 8, 0 };
        foreach (var (tag, type, value) in new (ushort, ushort, uint)[] { (0x0100, 3, 64), (0x0101, 3, 64), (0x0102, 3, 8),
            (0x0103, 3, 1), (0x0106, 3, 2), (0x0111, 4, 8 + 2 + 8 * 12 + 4), (0x0115, 3, 3), (0x0117, 4, 64 * 64 * 3) })
            b.AddRange([.. BitConverter.GetBytes(tag), .. BitConverter.GetBytes(type), 1, 0, 0, 0, .. BitConverter.GetBytes(value)]);
        b.AddRange(new byte[4 + 64 * 64 * 3]);
        File.WriteAllBytes(_path, [.. b]);

        var preview = await RawPreviewExtractor.ExtractAsync(new RawFileByteSource(_path), RawPreviewExtractor.Output.Full,
            (_, _, _) => Task.FromResult(Jpeg));

        Assert.Equal((64, 64), (preview.Width, preview.Height));
    }

    [Theory]
    [InlineData(30)]  // cut inside IFD0
    [InlineData(70)]  // cut inside the preview, before its scan
    public async Task TruncatedContainerIsRejected(int length)
    {
        await Assert.ThrowsAsync<RawPreviewException>(() => Extract(Tiff()[..length]));
    }
}
