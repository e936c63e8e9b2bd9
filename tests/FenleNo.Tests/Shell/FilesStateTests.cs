/*
 * SignInWithFolderAsync registers a user, signs in with its token and makes an empty folder at the
 * root. The tests watch the view model's state through a listing. IsBusy rises and falls, and an
 * empty folder shows the no-files glyph. A missing path sets the error and not the empty state. A
 * filter that matches nothing shows the no-results glyph and survives navigation only while
 * StickyFilter is on.
 */
using FenleNo.Components;
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Shell;

/// <summary>The states the Files page's binder shows: busy while listing, empty, failed, filtered out.</summary>
[Collection("Backend")]
public class FilesStateTests(BackendFixture backend)
{
    private async Task<string> SignInWithFolderAsync(string password)
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync(password);
        var (_, token, _) = await ShellSession.Grpc.GetTokenAsync(user, password);
        ShellSession.Grpc.SetToken(token);
        var folder = "s" + Guid.NewGuid().ToString("N")[..8];
        await ShellSession.Grpc.CreateFolderAsync("/", folder);
        return "/" + folder;
    }

    [Fact]
    public async Task AnEmptyFolderIsBusyWhileListedThenShownEmpty()
    {
        var path = await SignInWithFolderAsync("pw-state-1");
        var vm = new FilesViewModel();
        var busy = new List<bool>();
        // Records each IsBusy change in order, so the assert sees one rise and one fall across the
        // listing.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(FilesViewModel.IsBusy)) busy.Add(vm.IsBusy); };

        await vm.NavigateToPathAsync(path);

        // Exactly two changes are expected, and any extra toggle during the listing fails this.
        Assert.Equal([true, false], busy);
        Assert.True(vm.IsEmpty);
        Assert.False(vm.HasError);
        Assert.Equal(CDEmptyState.Glyphs.NoFiles, vm.EmptyGlyph);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Fact]
    public async Task AMissingPathShowsItsErrorInsteadOfTheEmptyState()
    {
        await SignInWithFolderAsync("pw-state-2");
        var vm = new FilesViewModel();

        await vm.NavigateToPathAsync("/missing" + Guid.NewGuid().ToString("N")[..8]);

        Assert.True(vm.HasError);
        Assert.NotEqual("", vm.ErrorMessage);
        // A failed listing does not count as empty: IsEmpty stays false, so the page shows only
        // the error.
        Assert.False(vm.IsEmpty);
        Assert.False(vm.IsBusy);
        await ShellSession.Grpc.LogoutAsync();
    }

    [Fact]
    public async Task AFilterThatHidesEverythingSaysSoAndIsClearedByTheNextFolderUnlessSticky()
    {
        var path = await SignInWithFolderAsync("pw-state-3");
        await ShellSession.Grpc.CreateFolderAsync(path, "sub");
        await ShellSession.Grpc.CreateAndWriteFileAsync(path, "a.txt", [1]);
        var vm = new FilesViewModel();
        await vm.NavigateToPathAsync(path);

        vm.FilterText = "zzz";
        Assert.True(vm.IsEmpty);
        Assert.Equal(CDEmptyState.Glyphs.NoSearchResults, vm.EmptyGlyph);

        vm.StickyFilter = true;
        // With StickyFilter on, moving into sub keeps zzz as the filter.
        await vm.NavigateToPathAsync(path + "/sub");
        Assert.Equal("zzz", vm.FilterText);
        vm.StickyFilter = false;
        // Going back is a navigation too: with sticky off it clears the filter, and the parent
        // then lists sub before a.txt.
        await vm.GoBackAsync();
        Assert.Equal("", vm.FilterText);
        Assert.Equal(["sub", "a.txt"], vm.FilteredFiles.Select(f => f.Name));
        await ShellSession.Grpc.LogoutAsync();
    }
}
