/*
 * The first test opens a search result for a file. It checks that the view model navigates to the
 * file's folder, selects the file and raises RevealRequested with it. The second test creates an
 * encrypted folder inside a fresh folder, then name-searches from the root and expects one result
 * marked locked.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesSearchTests(BackendFixture backend)
{
    [Fact]
    public async Task AFileFoundOpensItsFolderWithTheFileSelectedAndRevealed()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-search-1");
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, "pw-search-1");
        ShellSession.Grpc.SetToken(token);
        var path = "/s" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", path[1..]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(path, "a.txt", [1]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(path, "b.txt", [1]);
        var vm = new FilesViewModel();
        // Set by the RevealRequested handler, so the test can check that the event fired with the
        // opened file.
        FileItem? revealed = null;
        vm.RevealRequested += (_, f) => revealed = f;

        // The FileItem carries only a name and a full path, and the folder to open comes from that
        // path.
        await vm.OpenSearchResultAsync(new FileItem { Name = "b.txt", Path = path + "/b.txt" });

        Assert.Equal(path, vm.CurrentPath);
        Assert.Equal("b.txt", Assert.Single(vm.SelectedFiles).Name);
        Assert.Equal("b.txt", revealed?.Name);
        await ShellSession.Grpc.LogoutAsync();
    }

    /// <summary>
    /// The search dialog's name search (the SearchFiles stream) looks under the whole drive and
    /// gives a locked encrypted folder as locked, so the dialog asks to unlock it before opening it.
    /// </summary>
    [Fact]
    public async Task ANameSearchFindsALockedFolderAsLocked()
    {
        ShellSession.Connect(backend);
        var tag = Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", "s" + tag);
        var (created, error) = await ShellSession.Grpc.CreateEncryptedFolderAsync("/s" + tag, "vault" + tag, "pw", "", false);
        Assert.True(created, error);

        var found = new List<FileItem>();
        // The tag in the search text matches only this run's vault, so Single can hold even with
        // other data on the shared backend.
        await foreach (var file in ShellSession.Grpc.SearchFilesAsync("/", "vault" + tag))
            found.Add(file);

        Assert.True(Assert.Single(found).IsLocked);
    }
}
