/*
 * Checks two pieces of transfer-page state that make no backend calls of their own. One is a
 * download row's Progress as the cached share of its file size. The other is TransfersViewModel
 * following AppState.TransferCounts again after Detach and Attach.
 */
using FenleNo.Core.Models;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class TransferRowsTests
{
    [Theory]
    [InlineData(250, 1000, 25.0)]
    [InlineData(0, 0, 0.0)]
    public void ADownloadRowShowsTheCachedShareOfItsFile(long buffered, long size, double percent)
    {
        var row = new DownloadTask { FileSize = size, BufferUsed = buffered };

        Assert.Equal(percent, row.Progress);
    }

    [Fact]
    public void TheCardsFollowTheCountsAgainWhenThePageComesBack()
    {
        var vm = new TransfersViewModel();
        // Detach then Attach stands for the page leaving and coming back; the handler is added
        // afterwards so only the count change is recorded.
        vm.Detach();
        vm.Attach();
        var changed = new List<string?>();
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        ShellSession.State.TransferCounts = new TransferCounts { CopyCount = 3 };

        Assert.Equal(3, vm.CopyCount);
        Assert.Contains(nameof(TransfersViewModel.CopyStateText), changed);
        vm.Detach();
    }
}
