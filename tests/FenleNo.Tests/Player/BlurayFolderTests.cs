/*
 * BlurayFolder finds a disc root from a file directly under BDMV. From a listing and one sample
 * download URL, it builds every listed file's URL by swapping the encoded path in that sample. The
 * folder survives Serialize and Parse with its entries and URLs intact.
 */
using FenleNo.Core.Media.Bluray;
using Xunit;

namespace FenleNo.Tests.Player;

public class BlurayFolderTests
{
    private const string Sample = "http://127.0.0.1:1/download?path=Movies%2FMy%20Film%2FBDMV%2Findex.bdmv&t=1";

    /// <summary>
    /// Entries are relative paths with a size, and -1 marks a folder.
    /// </summary>
    private static BlurayFolder Listed() => BlurayFolder.Create("/Movies/My Film", "/Movies/My Film/BDMV/index.bdmv", Sample,
    [
        // Listed breadth-first with folders, as the resolver lists the backend's folders.
        new("BDMV", -1), new("BDMV/index.bdmv", 120), new("BDMV/MovieObject.bdmv", 80),
        new("BDMV/PLAYLIST", -1), new("BDMV/CLIPINF", -1), new("BDMV/STREAM", -1),
        new("BDMV/PLAYLIST/00000.mpls", 300), new("BDMV/CLIPINF/00000.clpi", 200), new("BDMV/STREAM/00000.m2ts", 6144),
    ]);

    /// <summary>
    /// Only a file directly inside BDMV yields a root, and backslashes come back as forward
    /// slashes. A disc at the top gives "/". Deeper files, paths without BDMV and relative paths
    /// give null.
    /// </summary>
    [Theory]
    [InlineData("/Movies/My Film/BDMV/index.bdmv", "/Movies/My Film")]
    [InlineData("D:\\Discs\\Film\\BDMV\\MovieObject.bdmv", "D:/Discs/Film")]
    [InlineData("/BDMV/index.bdmv", "/")]
    [InlineData("/Movies/My Film/BDMV/PLAYLIST/00000.mpls", null)]
    [InlineData("/Movies/index.bdmv", null)]
    [InlineData("BDMV/index.bdmv", null)]
    public void DiscRootIsTheFolderAboveBdmv(string path, string? root) =>
        Assert.Equal(root, BlurayFolder.RootOf(path));

    [Fact]
    public void EveryFileOfTheDiscIsAddressedLikeTheSample()
    {
        var folder = Listed();

        Assert.Equal(Sample, folder.UrlFor("BDMV/index.bdmv"));
        // Backslashes in the relative path are accepted, and the new path is URL-encoded as in the
        // sample, with "/" as %2F.
        Assert.Equal("http://127.0.0.1:1/download?path=Movies%2FMy%20Film%2FBDMV%2FPLAYLIST%2F00000.mpls&t=1",
            folder.UrlFor("BDMV\\PLAYLIST\\00000.mpls"));
        // Children lists direct entries in listing order and returns null for a file.
        Assert.Equal(["index.bdmv", "MovieObject.bdmv", "PLAYLIST", "CLIPINF", "STREAM"], folder.Children("BDMV"));
        Assert.True(folder.Find("BDMV/CLIPINF")?.IsDirectory);
        Assert.Null(folder.Find("BDMV/BACKUP/index.bdmv"));
        Assert.Null(folder.Children("BDMV/index.bdmv"));
    }

    /// <summary>
    /// This sample URL carries no path to swap, so Create returns null.
    /// </summary>
    [Fact]
    public void SampleUrlThatDoesNotNameTheFileIsRefused() =>
        Assert.Null(BlurayFolder.Create("/Movies/My Film", "/Movies/My Film/BDMV/index.bdmv",
            "http://127.0.0.1:1/download?id=42", [new("BDMV/index.bdmv", 120)]));

    [Fact]
    public void FolderSurvivesTheTripToTheSidecar()
    {
        var folder = Listed();
        var copy = BlurayFolder.Parse(folder.Serialize());

        Assert.Equal(folder.Root, copy.Root);
        Assert.Equal(folder.Count, copy.Count);
        Assert.Equal(folder.UrlFor("BDMV/STREAM/00000.m2ts"), copy.UrlFor("BDMV/STREAM/00000.m2ts"));
        Assert.Equal(6144, copy.Find("BDMV/STREAM/00000.m2ts")?.Size);
    }
}
