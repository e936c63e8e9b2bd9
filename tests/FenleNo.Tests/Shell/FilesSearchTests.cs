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
        FileItem? revealed = null;
        vm.RevealRequested += (_, f) => revealed = f;

        await vm.OpenSearchResultAsync(new FileItem { Name = "b.txt", Path = path + "/b.txt" });

        Assert.Equal(path, vm.CurrentPath);
        Assert.Equal("b.txt", Assert.Single(vm.SelectedFiles).Name);
        Assert.Equal("b.txt", revealed?.Name);
        await ShellSession.Grpc.LogoutAsync();
    }
}
