/*
 * ListAsync signs in a fresh user, fills a new folder with one-byte files and opens it in a
 * FilesViewModel with GalleryPageSize 2. The tests check how the gallery splits the listing into
 * pages with previous and next cards. They also check that a page number past the end lands on the
 * last page and that a filter collapses the gallery to one page. Plain, shift and ctrl clicks must
 * select as a list does.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class FilesGalleryTests(BackendFixture backend)
{
    private async Task<FilesViewModel> ListAsync(string password, params string[] names)
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(password);
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, password);
        ShellSession.Grpc.SetToken(token);
        var path = "/g" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", path[1..]);
        foreach (var name in names)
            await ShellSession.Grpc.CreateAndWriteFileAsync(path, name, [1]);
        // A page size of 2 makes five files span three pages: 1–2, 3–4 and 5–5.
        var vm = new FilesViewModel { GalleryPageSize = 2 };
        await vm.NavigateToPathAsync(path);
        return vm;
    }

    [Fact]
    public async Task TheGalleryShowsOnePageOfTheListingBetweenItsPageCards()
    {
        var vm = await ListAsync("pw-gallery-1", "a.jpg", "b.jpg", "c.jpg", "d.jpg", "e.jpg");

        Assert.Equal(3, vm.GalleryPageCount);
        Assert.Equal(["a.jpg", "b.jpg", "next"], vm.GalleryPageItems.Select(Label));

        vm.NextGalleryPage();
        Assert.Equal(["previous", "c.jpg", "d.jpg", "next"], vm.GalleryPageItems.Select(Label));

        // There is no page 9. The gallery lands on the last page, which shows the previous card
        // and e.jpg.
        vm.GoToGalleryPage(9);
        Assert.Equal(["previous", "e.jpg"], vm.GalleryPageItems.Select(Label));
        Assert.False(vm.HasNextGalleryPage);
        // The ranges are 1-based and inclusive and use an en dash, so the last page reads 5–5.
        Assert.Equal(["1–2", "3–4", "5–5"], vm.GalleryPageEntries.Select(e => e.Range));

        // A filter that leaves one page takes the gallery back to it.
        vm.FilterText = "a";
        Assert.Equal(["a.jpg"], vm.GalleryPageItems.Select(Label));
        Assert.False(vm.HasGalleryPagination);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Fact]
    public async Task AGalleryClickSelectsAsAListDoes()
    {
        var vm = await ListAsync("pw-gallery-2", "a.jpg", "b.jpg", "c.jpg", "d.jpg");
        var files = vm.FilteredFiles.ToList();

        vm.HandleGalleryClick(files[1], ctrl: false, shift: false);
        // A shift-click from b to d selects the run b, c, d.
        vm.HandleGalleryClick(files[3], ctrl: false, shift: true);
        Assert.Equal(["b.jpg", "c.jpg", "d.jpg"], vm.SelectedFiles.Select(f => f.Name));

        // A ctrl-click on c drops it from the selection and leaves b and d.
        vm.HandleGalleryClick(files[2], ctrl: true, shift: false);
        Assert.Equal(["b.jpg", "d.jpg"], vm.SelectedFiles.Select(f => f.Name));
        // GalleryPageOf is 0-based: b at index 1 is on page 0, and d at index 3 is on page 1.
        Assert.Equal(0, vm.GalleryPageOf(files[1]));
        Assert.Equal(1, vm.GalleryPageOf(files[3]));
        await ShellSession.Grpc.LogoutAsync();
    }

    /// <summary>
    /// Maps gallery items to labels: page cards become next or previous, and every other item must
    /// be a FileItem.
    /// </summary>
    private static string Label(object item) =>
        item is GalleryPageCard card ? (card.IsNext ? "next" : "previous") : ((FileItem)item).Name;
}
