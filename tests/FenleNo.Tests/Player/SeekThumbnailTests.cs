using FenleNo.Core.Services;
using Xunit;

namespace FenleNo.Tests.Player;

/// <summary>J60 seek previews: SeekThumbnailService's background mpv (Debian's libmpv2, its image output)
/// captures the frame of the slot asked for into the preview cache.</summary>
public class SeekThumbnailTests
{
    [Fact]
    public async Task The_first_preview_asked_for_is_captured_at_its_slot()
    {
        string[] Captured() => Directory.Exists(SeekThumbnailService.CacheRoot)
            ? Directory.GetFiles(SeekThumbnailService.CacheRoot, "*.jpg", SearchOption.AllDirectories) : [];
        var before = Captured();
        using var thumbs = new SeekThumbnailService(null!);
        thumbs.Open("av://lavfi:testsrc=duration=60:size=320x180:rate=10", Guid.NewGuid().ToString("N"), 60);

        // The picture itself is a WinUI BitmapImage, which can't be made here; the frame is on disk first.
        await thumbs.RequestAsync(30, CancellationToken.None);

        var frame = Assert.Single(Captured().Except(before));
        Assert.Equal("30000ms.jpg", Path.GetFileName(frame));
        Assert.Equal([0xFF, 0xD8], File.ReadAllBytes(frame)[..2]);
    }
}
