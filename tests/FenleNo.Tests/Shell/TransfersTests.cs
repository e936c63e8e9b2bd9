using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class TransfersTests
{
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

        Assert.Equal(window, vm.UploadPageWindow);
    }

    [Fact]
    public void APendingTabHintWinsOnceAndIsUsedUp()
    {
        var state = ShellSession.State;
        state.TransfersInitialTab = "Upload";
        var vm = new TransfersViewModel();

        vm.ResolveInitialTab();

        Assert.Equal(TransfersViewModel.UploadTab, vm.SelectedTab);
        Assert.Equal("", state.TransfersInitialTab);
    }
}
