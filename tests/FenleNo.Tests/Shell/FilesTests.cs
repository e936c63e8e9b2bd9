/*
 * Lists a folder holding a subfolder and three files to check that the folder comes first and the
 * files follow by name. It then narrows the listing with the Images filter and goes back to the
 * root, leaving forward history. Static checks of MatchesFilter pair file names with kind filters
 * and show that a folder passes the Audio filter.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesTests(BackendFixture backend)
{
    [Fact]
    public async Task AFolderIsListedFoldersFirstAndFilteredByKind()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-files-1");
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, "pw-files-1");
        ShellSession.Grpc.SetToken(token);
        var folder = "f" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", folder);
        var path = "/" + folder;
        await ShellSession.Grpc.CreateFolderAsync(path, "zeta");
        foreach (var name in new[] { "b.mp4", "a.jpg", "c.txt" })
            await ShellSession.Grpc.CreateAndWriteFileAsync(path, name, [1, 2, 3]);
        var vm = new FilesViewModel();

        await vm.NavigateToPathAsync(path);
        // The files were created as b.mp4, a.jpg, c.txt but are listed folder first, then by name.
        Assert.Equal(["zeta", "a.jpg", "b.mp4", "c.txt"], vm.FilteredFiles.Select(f => f.Name));

        vm.SetFileFilter(FileTypeFilter.Images);
        // The folder stays listed under the Images filter, beside a.jpg.
        Assert.Equal(["zeta", "a.jpg"], vm.FilteredFiles.Select(f => f.Name));

        // The only navigation was into the folder, so going back lands on /, where the view model
        // started.
        await vm.GoBackAsync();
        Assert.Equal("/", vm.CurrentPath);
        Assert.True(vm.CanGoForward);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Theory]
    [InlineData("a.jpg", FileTypeFilter.Images, true)]
    [InlineData("a.jpg", FileTypeFilter.Videos, false)]
    [InlineData("a.pdf", FileTypeFilter.Documents, true)]
    [InlineData("a.epub", FileTypeFilter.Documents, true)]
    [InlineData("a.zip", FileTypeFilter.Archives, true)]
    [InlineData("a.flac", FileTypeFilter.Audio, true)]
    [InlineData("a.txt", FileTypeFilter.All, true)]
    public void TheKindFilterKeepsItsKind(string name, FileTypeFilter filter, bool shown)
    {
        Assert.Equal(shown, FilesViewModel.MatchesFilter(new FileItem { Name = name }, filter));
    }

    [Fact]
    public void FoldersPassEveryKindFilter()
    {
        Assert.True(FilesViewModel.MatchesFilter(new FileItem { Name = "x.jpg", IsDirectory = true }, FileTypeFilter.Audio));
    }
}
