/*
 * DiscProbe.IdentifyLocal classifies a local path by marker bytes in an image file, or by a BDMV
 * folder. The tests write zero-filled .iso files into a temporary folder, each with one marker at
 * a chosen offset.
 */
using System.Text;
using FenleNo.Core.Media;
using Xunit;

namespace FenleNo.Tests.Player;

public class DiscProbeTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("disc-probe-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Image(int length, int at, byte[] marker)
    {
        var data = new byte[length];
        marker.CopyTo(data, at);
        var path = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".iso");
        File.WriteAllBytes(path, data);
        return path;
    }

    [Fact]
    public void SacdImageIsKnownByItsTocMagic() =>
        Assert.Equal(MediaSourceKind.SacdIso, DiscProbe.IdentifyLocal(Image(1_100_000, 1_044_480, "SACDMTOC"u8.ToArray())));

    /// <summary>
    /// The name is written at offset 40000 of a 64 KiB image in UTF-16 little-endian, UTF-16
    /// big-endian or ASCII. A name other than BDMV or VIDEO_TS leaves the image a plain video.
    /// </summary>
    [Theory]
    [InlineData("BDMV", "utf-16", MediaSourceKind.BlurayDisc)]
    [InlineData("BDMV", "ascii", MediaSourceKind.BlurayDisc)]
    [InlineData("VIDEO_TS", "utf-16be", MediaSourceKind.DvdDisc)]
    [InlineData("MOVIE", "ascii", MediaSourceKind.Video)]
    public void DiscStructureNamedInTheFileSystemDecidesTheKind(string name, string encoding, MediaSourceKind expected) =>
        Assert.Equal(expected, DiscProbe.IdentifyLocal(Image(64 * 1024, 40_000, Encoding.GetEncoding(encoding).GetBytes(name))));

    [Fact]
    public void FolderWithBdmvIsABlurayAndAMissingPathPlaysAsVideo()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "Film", "BDMV"));
        Assert.Equal(MediaSourceKind.BlurayDisc, DiscProbe.IdentifyLocal(Path.Combine(_dir, "Film")));
        // A missing path gives Video rather than an error.
        Assert.Equal(MediaSourceKind.Video, DiscProbe.IdentifyLocal(Path.Combine(_dir, "none.iso")));
    }
}
