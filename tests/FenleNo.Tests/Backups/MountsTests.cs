/*
 * Walks one mount through MountsViewModel in order: add, a refused re-add of the same mount with
 * its message mirrored in StatusMessage, mount, update to a new path and read-only, then unmount
 * and remove. A randomly named source folder is created first, so the mount points at an existing
 * folder and runs don't collide.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Backups;

/// <summary>The mounts page's add, mount, edit and remove through MountsViewModel, as MountsPage calls it.</summary>
[Collection("Backend")]
public class MountsTests(BackendFixture backend)
{
    [Fact]
    public async Task AMountIsAddedMountedMovedAndRemovedAndATakenPathIsRefused()
    {
        ShellSession.Connect(backend);
        var folder = "m" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", folder);
        var vm = new MountsViewModel();
        var mount = new MountPoint { MountPath = $"/mnt/{folder}", SourcePath = "/" + folder, Name = folder };

        Assert.True((await vm.AddMountAsync(mount)).Success);
        var (taken, message) = await vm.AddMountAsync(mount);
        Assert.False(taken);
        Assert.Equal(message, vm.StatusMessage);

        await vm.MountCommand.ExecuteAsync(Assert.Single(vm.MountPoints, m => m.MountPath == mount.MountPath));
        Assert.True(Assert.Single(vm.MountPoints, m => m.MountPath == mount.MountPath).IsMounted);
        // AddEditMountDialog hands back the edited mount and the path it opened with.
        var edited = new MountPoint { MountPath = $"/mnt/{folder}-2", SourcePath = "/" + folder, Name = folder, ReadOnly = true };
        // The old mount path is passed separately because the edited object already carries the
        // new path.
        Assert.True((await vm.UpdateMountAsync(mount.MountPath, edited)).Success);
        var moved = Assert.Single(vm.MountPoints, m => m.SourcePath == "/" + folder);
        // The mount is found by its source path since its mount path changed, and it stays mounted
        // across the move.
        Assert.Equal((edited.MountPath, true, true), (moved.MountPath, moved.ReadOnly, moved.IsMounted));

        await vm.UnmountCommand.ExecuteAsync(moved);
        Assert.True((await vm.RemoveMountAsync(moved)).Success);
        Assert.DoesNotContain(vm.MountPoints, m => m.SourcePath == "/" + folder);
    }
}
