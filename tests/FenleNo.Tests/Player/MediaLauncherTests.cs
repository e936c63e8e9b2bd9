using FenleNo.Core.Models;
using FenleNo.Media;
using Xunit;

namespace FenleNo.Tests.Player;

public class MediaLauncherTests
{
    // Video, audio, pictures, PDF, text and books each have a window; a disc image (ISO, a Blu-ray
    // folder's index) goes to the player whatever kind its extension gives; the rest open nowhere.
    [Theory]
    [InlineData("/films/Clip.mkv", true)]
    [InlineData("/music/Song.flac", true)]
    [InlineData("/photos/Shot.cr3", true)]
    [InlineData("/docs/Manual.pdf", true)]
    [InlineData("/docs/Notes.txt", true)]
    [InlineData("/books/Novel.epub", true)]
    [InlineData("/discs/Movie.iso", true)]
    [InlineData("/discs/Movie/BDMV/index.bdmv", true)]
    [InlineData("/docs/Sheet.xlsx", false)]
    [InlineData("/backup/All.zip", false)]
    public void Opens_only_what_a_window_shows(string path, bool expected)
    {
        var file = new FileItem { Name = path[(path.LastIndexOf('/') + 1)..], Path = path };

        Assert.Equal(expected, MediaLauncher.CanOpen(file));
    }

    [Fact]
    public void A_folder_is_never_opened()
    {
        Assert.False(MediaLauncher.CanOpen(new FileItem { Name = "Clip.mkv", Path = "/films/Clip.mkv", IsDirectory = true }));
    }
}
