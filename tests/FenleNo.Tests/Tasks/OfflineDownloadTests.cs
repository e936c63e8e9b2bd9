using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Tasks;

[Collection("Backend")]
public class OfflineDownloadTests(BackendFixture backend)
{
    // A link on this machine (the backend's own download address) added as an offline download is
    // fetched into the folder shown, and its task ends finished.
    [Fact]
    public async Task ALinkOnThisMachineLandsInTheFolder()
    {
        ShellSession.Connect(backend);
        var root = "/o" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        await ShellSession.Grpc.CreateFolderAsync(root, "into");
        await ShellSession.Grpc.CreateAndWriteFileAsync(root, "movie.bin", [7, 8, 9, 10]);
        var url = backend.Backend.ResolveHttpUrl(await ShellSession.Grpc.GetDownloadUrlPathAsync(root + "/movie.bin"));
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(root + "/into");

        await vm.AddOfflineDownloadsAsync([url]);

        Assert.False(vm.HasError, vm.ErrorMessage);
        for (var i = 0; i < 100 && (await ShellSession.Grpc.ListOfflineFilesByPathAsync(root + "/into")).Single().Status != "Finished"; i++)
            await Task.Delay(100);
        await vm.RefreshAsync();
        Assert.Equal(4, Assert.Single(vm.FilteredFiles, f => f.Name == "movie.bin").Size);
    }
}
