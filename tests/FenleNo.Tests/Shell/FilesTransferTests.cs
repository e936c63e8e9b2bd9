/*
 * Checks through the app's own FilesViewModel that moving a file into a subfolder reports success
 * with no conflict. It also checks that the move relists the folder it started in and puts the
 * file in the destination. The test signs a fresh account in by token, builds a uniquely named
 * folder holding dest and a.txt, navigates there and moves the file.
 */
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesTransferTests(BackendFixture backend)
{
    [Fact]
    public async Task AMoveTakesTheFilesIntoTheFolderAndRelistsTheCurrentOne()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-transfer-1");
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, "pw-transfer-1");
        ShellSession.Grpc.SetToken(token);
        // Eight hex characters of a GUID give each run its own top folder on the shared backend,
        // and path[1..] drops the leading slash to get the bare name created under "/".
        var path = "/t" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", path[1..]);
        await ShellSession.Grpc.CreateFolderAsync(path, "dest");
        await ShellSession.Grpc.CreateAndWriteFileAsync(path, "a.txt", [1]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(path);

        var (success, error, conflict) = await vm.TransferAsync(
            vm.FilteredFiles.Where(f => f.Name == "a.txt").ToList(), path + "/dest", move: true);

        Assert.True(success, error);
        Assert.False(conflict);
        // This listing is checked before any navigation, so it shows that TransferAsync relisted
        // the source folder itself: only dest remains there.
        Assert.Equal(["dest"], vm.FilteredFiles.Select(f => f.Name));
        await vm.NavigateToPathAsync(path + "/dest");
        Assert.Equal(["a.txt"], vm.FilteredFiles.Select(f => f.Name));
        await ShellSession.Grpc.LogoutAsync();
    }
}
