/*
 * Exercises TransfersViewModel against upload tasks on the backend, each opened with
 * CreateFileAsync and closed with CloseFileAsync at the end. The tests cover counting and tab
 * choice, filtering by name and status, pausing and resuming a row, and keeping selections across
 * a reload. They also cover skipping polls while SuppressAutoRefresh is set, the pager's five-page
 * window and a one-shot tab hint in AppState. Each file name carries a fresh GUID used as the
 * filter, so uploads left by other tests on the shared backend stay out of the list.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class TransfersTests(BackendFixture backend)
{
    [Fact]
    public async Task AnUploadUnderWayIsCountedAndOpensTheUploadsTab()
    {
        ShellSession.Connect(backend);
        // The count is read beforehand rather than assumed zero, since other tests may hold
        // uploads open on the same backend; the still-open handle is what raises it by one.
        var before = (await ShellSession.Grpc.GetAllTasksCountAsync()).UploadCount;
        var (created, error, handle) = await ShellSession.Grpc.CreateFileAsync("/", $"up{Guid.NewGuid():N}.bin");
        Assert.True(created, error);
        var vm = new TransfersViewModel();

        await vm.LoadCommand.ExecuteAsync(null);
        vm.ResolveInitialTab();

        Assert.Equal(before + 1, vm.UploadCount);
        Assert.False(vm.UploadIsIdle);
        Assert.Equal(TransfersViewModel.UploadTab, vm.SelectedTab);
        await ShellSession.Grpc.CloseFileAsync(handle);
    }

    [Fact]
    public async Task AnUploadIsListedByItsKeyAndPausedFromItsRow()
    {
        ShellSession.Connect(backend);
        var name = $"up{Guid.NewGuid():N}.bin";
        var (created, error, handle) = await ShellSession.Grpc.CreateFileAsync("/", name);
        Assert.True(created, error);
        var vm = new TransfersViewModel { UploadFilter = name };

        await vm.ApplyUploadFilterAsync();
        var row = Assert.Single(vm.Uploads);
        // The row's Key is expected to equal the handle that CreateFileAsync returned.
        Assert.Equal(handle, row.Key);
        Assert.False(row.IsPaused);
        await vm.PauseUploadCommand.ExecuteAsync(row);

        Assert.True(Assert.Single(vm.Uploads).IsPaused);
        await vm.ResumeUploadCommand.ExecuteAsync(vm.Uploads[0]);
        Assert.False(vm.Uploads[0].IsPaused);
        await ShellSession.Grpc.CloseFileAsync(handle);
    }

    [Fact]
    public async Task ARefreshKeepsTheSelectionOfRowsStillListedAndDropsTheRest()
    {
        ShellSession.Connect(backend);
        var tag = Guid.NewGuid().ToString("N");
        var (_, _, kept) = await ShellSession.Grpc.CreateFileAsync("/", $"a{tag}.bin");
        var (_, _, gone) = await ShellSession.Grpc.CreateFileAsync("/", $"b{tag}.bin");
        var vm = new TransfersViewModel { UploadFilter = tag };
        await vm.ApplyUploadFilterAsync();
        // Select-all marks both uploads before one of them is closed.
        vm.ToggleSelectAllUploadsCommand.Execute(null);
        var keptRow = vm.Uploads.Single(u => u.Key == kept);

        await ShellSession.Grpc.CloseFileAsync(gone);
        // After gone's handle is closed the reload lists only kept: the test expects the same row
        // object, still selected, with gone's key dropped from SelectedUploadKeys.
        await vm.LoadCommand.ExecuteAsync(null);

        Assert.Equal(new[] { kept }, vm.SelectedUploadKeys);
        Assert.Same(keptRow, Assert.Single(vm.Uploads));
        Assert.True(keptRow.IsSelected);
        await ShellSession.Grpc.CloseFileAsync(kept);
    }

    [Fact]
    public async Task TheStatusFilterListsOnlyUploadsInThatState()
    {
        ShellSession.Connect(backend);
        var tag = Guid.NewGuid().ToString("N");
        var (_, _, paused) = await ShellSession.Grpc.CreateFileAsync("/", $"a{tag}.bin");
        var (_, _, running) = await ShellSession.Grpc.CreateFileAsync("/", $"b{tag}.bin");
        await ShellSession.Grpc.PauseUploadsAsync([paused]);
        var vm = new TransfersViewModel { UploadFilter = tag };
        await vm.ApplyUploadFilterAsync();

        // One of the two uploads was paused through PauseUploadsAsync, so filtering by Pause
        // leaves only it, and the active filter count of 2 matches the name and status filters now
        // set.
        await vm.SetStatusFilterAsync(UploadStatus.Pause);

        Assert.Equal(paused, Assert.Single(vm.Uploads).Key);
        Assert.Equal(2, vm.UploadActiveFilterCount);
        await ShellSession.Grpc.CloseFileAsync(paused);
        await ShellSession.Grpc.CloseFileAsync(running);
    }

    [Fact]
    public async Task APollIsSkippedWhileAConfirmationIsOpen()
    {
        ShellSession.Connect(backend);
        var tag = Guid.NewGuid().ToString("N");
        var vm = new TransfersViewModel { UploadFilter = tag };
        await vm.ApplyUploadFilterAsync();
        // The file is created after the first filter pass, so it can reach the list only through a
        // later refresh.
        var (_, _, handle) = await ShellSession.Grpc.CreateFileAsync("/", $"a{tag}.bin");

        vm.SuppressAutoRefresh = true;
        // With SuppressAutoRefresh set, the background refresh leaves the list empty; once it is
        // cleared, the same call picks up the new upload.
        await vm.RefreshInBackgroundAsync();
        Assert.Empty(vm.Uploads);
        vm.SuppressAutoRefresh = false;
        await vm.RefreshInBackgroundAsync();
        Assert.Single(vm.Uploads);
        await ShellSession.Grpc.CloseFileAsync(handle);
    }

    [Theory]
    [InlineData(1, 400, new[] { 1, 2, 3, 4, 5 })]
    [InlineData(4, 400, new[] { 2, 3, 4, 5, 6 })]
    [InlineData(8, 400, new[] { 4, 5, 6, 7, 8 })]
    [InlineData(1, 40, new[] { 1 })]
    [InlineData(1, 0, new[] { 1 })]
    public void ThePagerShowsFivePagesAroundTheCurrentOne(int page, int total, int[] window)
    {
        // 50 rows a page: 400 rows make 8 pages.
        var vm = new TransfersViewModel { UploadItemsPerPage = 50, UploadTotal = total, UploadPage = page };

        // The window centres on the current page where it can: page 4 of 8 gives 2 to 6, while it
        // runs 1 to 5 at the start and 4 to 8 at the end; 40 rows or none make one page, so the
        // window is just 1.
        Assert.Equal(window, vm.UploadPageWindow);
    }

    [Fact]
    public void APendingTabHintWinsOnceAndIsUsedUp()
    {
        var state = ShellSession.State;
        // The hint is the plain string "Upload"; after ResolveInitialTab picks the upload tab it
        // is reset to empty, so it takes effect once.
        state.TransfersInitialTab = "Upload";
        var vm = new TransfersViewModel();

        vm.ResolveInitialTab();

        Assert.Equal(TransfersViewModel.UploadTab, vm.SelectedTab);
        Assert.Equal("", state.TransfersInitialTab);
    }
}
