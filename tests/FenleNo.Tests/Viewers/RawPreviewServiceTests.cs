using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Viewers;

public class RawPreviewServiceTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"raw-{Guid.NewGuid():N}.dng");
    private readonly FileItem _file;
    private readonly RawPreviewService _service = new(new GrpcClientService(), new BackendService());
    private string? _cached;

    public RawPreviewServiceTests() => _file = new FileItem { Id = Guid.NewGuid().ToString("N"), Path = "/p/a.dng", LocalPath = _path };

    public void Dispose()
    {
        File.Delete(_path);
        if (_cached != null) File.Delete(_cached);
    }

    // A little-endian TIFF whose IFD0 names an embedded baseline JPEG of 40x30 (and a Make).
    private static byte[] Raw()
    {
        byte[] jpeg =
        [
            0xFF, 0xD8,
            0xFF, 0xC0, 0, 17, 8, 0, 30, 0, 40, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0,
            0xFF, 0xDA, 0, 12, 3, 1, 0, 2, 0x11, 3, 0x11, 0, 63, 0,
            .. Enumerable.Repeat((byte)0x5A, 600),
            0xFF, 0xD9,
        ];
        var b = new List<byte> { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 3, 0 };
        void Entry(ushort tag, ushort type, uint count, uint value)
        {
            b.AddRange(BitConverter.GetBytes(tag));
            b.AddRange(BitConverter.GetBytes(type));
            b.AddRange(BitConverter.GetBytes(count));
            b.AddRange(BitConverter.GetBytes(value));
        }
        Entry(0x010F, 2, 4, BitConverter.ToUInt32("Cam\0"u8));
        Entry(0x0201, 4, 1, 8 + 2 + 3 * 12 + 4);
        Entry(0x0202, 4, 1, (uint)jpeg.Length);
        b.AddRange([0, 0, 0, 0]);
        b.AddRange(jpeg);
        return [.. b];
    }

    // A local RAW's preview is read from the file itself, cached as a JPEG, and its
    // metadata is then the head of that cached preview.
    [Fact]
    public async Task LocalRawPreviewIsCachedAndServesTheMetadata()
    {
        File.WriteAllBytes(_path, Raw());

        _cached = await _service.FullImagePathAsync(_file, CancellationToken.None);

        Assert.NotNull(_cached);
        Assert.EndsWith(".raw.jpg", _cached);
        var jpeg = File.ReadAllBytes(_cached);
        Assert.Equal([0xFF, 0xD8, 0xFF, 0xE1], jpeg[..4]);
        File.Delete(_path);
        Assert.Equal(_cached, await _service.FullImagePathAsync(_file, CancellationToken.None));
        Assert.Equal(jpeg, await _service.MetadataAsync(_file, CancellationToken.None));
    }

    // Before any preview is cached, the metadata is extracted from the RAW without writing the cache.
    [Fact]
    public async Task MetadataOfAnUncachedRawLeavesNoCacheFile()
    {
        File.WriteAllBytes(_path, Raw());
        var dir = Path.Combine(BackendService.WorkingDirectory, "video-thumbs");
        int Cached() => Directory.Exists(dir) ? Directory.GetFiles(dir, "*.raw.jpg").Length : 0;
        var before = Cached();

        var head = await _service.MetadataAsync(_file, CancellationToken.None);

        Assert.Equal([0xFF, 0xD8, 0xFF, 0xE1], head![..4]);
        Assert.Equal(before, Cached());
    }

    // A file that is no RAW gives no preview (null, the viewer's fallback) and no cache entry.
    [Fact]
    public async Task FileThatIsNoRawGivesNoPreview()
    {
        File.WriteAllBytes(_path, [.. Enumerable.Repeat((byte)'x', 100)]);

        Assert.Null(await _service.FullImagePathAsync(_file, CancellationToken.None));
        Assert.Null(await _service.MetadataAsync(_file, CancellationToken.None));
    }
}
