/*
 * Checks BatchTargets. With a and b selected, acting on a targets both, while acting on the
 * unselected c targets only c.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesBatchTests(BackendFixture backend)
{
    [Fact]
    public void AnActionOnASelectedRowTakesTheWholeSelectionAndOnAnOtherRowJustThatRow()
    {
        ShellSession.Connect(backend);
        var vm = new FilesViewModel();
        FileItem a = new() { Name = "a", Path = "/a" }, b = new() { Name = "b", Path = "/b" }, c = new() { Name = "c", Path = "/c" };
        // SyncSelection sets the selection straight from these rows, so no listing is needed.
        vm.SyncSelection([a, b]);

        Assert.Equal([a, b], vm.BatchTargets(a));
        Assert.Equal([c], vm.BatchTargets(c));
    }
}
