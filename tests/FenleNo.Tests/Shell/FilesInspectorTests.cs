using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesInspectorTests(BackendFixture backend)
{
    /// <summary>
    /// A listed folder has detail properties, so the inspector reads its totals; its own
    /// disk-cache rule, saved as the rule dialog's Save does, is listed until its Remove drops it.
    /// </summary>
    [Fact]
    public async Task AFolderShowsItsTotalsAndKeepsItsDiskCacheRuleUntilRemoved()
    {
        ShellSession.Connect(backend);
        var root = "/i" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", root[1..]);
        await ShellSession.Grpc.CreateFolderAsync(root, "sub");
        await ShellSession.Grpc.CreateAndWriteFileAsync(root, "a.bin", [1, 2, 3]);
        await ShellSession.Grpc.CreateAndWriteFileAsync(root + "/sub", "b.bin", [4]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync("/");

        Assert.True(Assert.Single(vm.FilteredFiles, f => f.Path == root).HasDetailProperties);
        var stats = await ShellSession.Grpc.GetFileDetailPropertiesAsync(root);
        Assert.Equal((2L, 1L, 4L), (stats!.TotalFileCount, stats.TotalFolderCount, stats.TotalSize));

        var (saved, error) = await ShellSession.Grpc.SetFolderDiskCacheRuleAsync(new DiskCacheFolderRule { Path = root, Enabled = true });
        Assert.True(saved, error);
        Assert.True(Assert.Single(await ShellSession.Grpc.ListDiskCacheFolderRulesAsync(), r => r.Path == root).Enabled);
        Assert.True((await ShellSession.Grpc.RemoveFolderDiskCacheAsync(root)).Success);
        Assert.DoesNotContain(await ShellSession.Grpc.ListDiskCacheFolderRulesAsync(), r => r.Path == root);
    }

    /// <summary>Get info shows the file asked about until the selection changes; the inspector then follows the selection.</summary>
    [Fact]
    public void GetInfoShowsItsFileUntilTheSelectionChanges()
    {
        ShellSession.Connect(backend);
        var vm = new FilesViewModel();
        FileItem a = new() { Name = "a", Path = "/a" }, b = new() { Name = "b", Path = "/b" };

        vm.InspectedFile = b;
        Assert.Equal([b], vm.InspectorSelection);
        vm.SyncSelection([a]);
        Assert.Equal([a], vm.InspectorSelection);
    }
}
