using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesOperationsTests(BackendFixture backend)
{
    /// <summary>
    /// A folder made in the folder shown is listed, renamed and deleted there; a name already
    /// taken is refused with the engine's message.
    /// </summary>
    [Fact]
    public async Task ANewFolderIsListedRenamedAndDeleted()
    {
        ShellSession.Connect(backend);
        var root = "/n" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(root);

        Assert.True(await vm.CreateFolderAsync("new"));
        Assert.False(await vm.CreateFolderAsync("new"));
        Assert.True(vm.HasError);
        Assert.True(await vm.RenameAsync(Assert.Single(vm.FilteredFiles), "renamed"));
        var renamed = Assert.Single(vm.FilteredFiles);
        Assert.Equal("renamed", renamed.Name);
        var (deleted, error) = await vm.DeleteFileAsync(renamed, permanent: false);

        Assert.True(deleted, error);
        Assert.Empty(vm.FilteredFiles);
        await vm.RefreshAsync();
        Assert.Empty(vm.FilteredFiles);
    }

    /// <summary>A local folder handed to the upload (the picker's or a drop's) arrives in the folder shown with its tree.</summary>
    [Fact]
    public async Task AnUploadedFolderArrivesWithItsTree()
    {
        ShellSession.Connect(backend);
        var root = "/u" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        var local = Directory.CreateTempSubdirectory("fenleno-up-").FullName;
        Directory.CreateDirectory(Path.Combine(local, "sub"));
        File.WriteAllBytes(Path.Combine(local, "sub", "a.bin"), [1, 2, 3]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(root);

        await vm.EnqueueUploadAsync([local]);

        var sub = $"{root}/{Path.GetFileName(local)}/sub";
        for (var i = 0; i < 100 && await ShellSession.Grpc.FindFileByPathAsync(sub + "/a.bin") is not { Size: 3 }; i++)
            await Task.Delay(100);
        await vm.NavigateToPathAsync(sub);
        Assert.Equal(3, Assert.Single(vm.FilteredFiles).Size);
        Directory.Delete(local, true);
    }

    /// <summary>The shared link of a file is an address that serves the file.</summary>
    [Fact]
    public async Task AFilesSharedLinkServesIt()
    {
        ShellSession.Connect(backend);
        var root = "/l" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(root, "a.bin", [5, 6, 7]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(root);

        var link = await vm.CreateDownloadLinkAsync(Assert.Single(vm.FilteredFiles));

        using var http = new HttpClient();
        Assert.Equal([5, 6, 7], await http.GetByteArrayAsync(link));
    }
}
