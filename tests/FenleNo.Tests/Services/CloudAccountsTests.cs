using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Services;

[Collection("Backend")]
public class CloudAccountsTests(BackendFixture backend)
{
    // A folder of this machine added as a cloud lists its files under its root in the Files view, with its
    // disk's space, until it is removed; removing it leaves the folder itself alone. A file is no folder to add.
    [Fact]
    public async Task ALocalFolderAddedAsACloudListsItsFilesUntilItIsRemoved()
    {
        ShellSession.Connect(backend);
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"cloud{Guid.NewGuid():N}"));
        folder.CreateSubdirectory("sub");
        var file = Path.Combine(folder.FullName, "a.txt");
        File.WriteAllText(file, "a");
        Assert.False((await ShellSession.Grpc.AddLocalFolderAsync(file)).Success);
        var (added, error) = await ShellSession.Grpc.AddLocalFolderAsync(folder.FullName);
        Assert.True(added, error);
        var clouds = new CloudAccountsViewModel();
        var files = new FilesViewModel();

        await clouds.LoadAsync();
        var cloud = Assert.Single(clouds.CloudApis, c => c.Path == "/" + folder.Name);
        Assert.True(cloud.TotalSpace > 0);
        await files.NavigateToPathAsync(cloud.Path);
        Assert.Equal(["sub", "a.txt"], files.FilteredFiles.Select(f => f.Name));
        Assert.Equal(cloud.Path + "/a.txt", files.FilteredFiles[1].Path);

        await clouds.RemoveAsync(cloud, permanent: false);
        Assert.DoesNotContain(clouds.CloudApis, c => c.Path == cloud.Path);
        await files.NavigateToPathAsync("/");
        Assert.DoesNotContain(files.FilteredFiles, f => f.Name == folder.Name);
        Assert.True(File.Exists(file));
        folder.Delete(true);
    }
}
