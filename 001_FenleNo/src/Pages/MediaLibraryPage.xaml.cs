using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FenleNo.Pages;

/// <summary>Paged library browser over Emby/Jellyfin's <c>Items</c>
/// endpoint. Each page loads in chunks of up to 100 items as the scroll
/// nears the end of what is loaded. Displayed as a Grid, List or
/// Gallery; sort, filters, layout and page are remembered per
/// library.</summary>
public sealed partial class MediaLibraryPage : Page, IMediaServerPage
{
    public MediaServer? Server { get; private set; }

    private readonly MediaClientSession _session;
    /// <summary>
    /// The list control is bound to this collection once, in the constructor. Reloads clear and
    /// refill it rather than replacing it.
    /// </summary>
    private readonly ObservableCollection<MediaItemViewModel> _items = [];
    private EmbyJellyfinClient? _client;
    private BaseItemDto? _library;

    // Views: sort field and direction; the toolbar's Grid/List/Gallery
    // switch; and the folder view — entered from a folder tree, with the
    // folders button as the escape.
    private LibrarySort _sort = LibrarySort.Title;
    private bool _ascending = true;
    private LibraryViewMode _viewMode = LibraryViewMode.Poster;
    private bool _folderView;
    private FolderTree? _folderTree;
    // The library's active filters and the values offered for them: a
    // preview first, the full set when the dialog asks for all.
    private LibraryFilterState _filters = new();
    private List<string> _genres = [], _tags = [], _ratings = [];
    private List<int> _years = [];
    private bool _previewLoaded, _fullLoaded;
    private const int PreviewLimit = 200;

    // The current page (PageSize rows, a server-side slice) loads in
    // chunks as the user scrolls; sort, filter and view changes reset
    // to page 1.
    private int _page;
    private int _totalCount;
    private bool _loadingMore, _pageExhausted;
    private CancellationTokenSource? _cts;

    public MediaLibraryPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        Items.ItemsSource = _items;
        ApplyLocalization();
        Loc.I.LanguageChanged += OnLanguageChanged;
        MediaNav.RefreshRequested += OnRefreshRequested;
        MediaNav.ItemDeleted += OnItemDeleted;
        MediaClientPrefs.LibraryPageSizeChanged += OnPageSizeChanged;
        // The handlers are on static events and would keep the page alive after it leaves the
        // screen. The in-flight fetch is cancelled too.
        Unloaded += (_, _) =>
        {
            Loc.I.LanguageChanged -= OnLanguageChanged;
            MediaNav.RefreshRequested -= OnRefreshRequested;
            MediaNav.ItemDeleted -= OnItemDeleted;
            MediaClientPrefs.LibraryPageSizeChanged -= OnPageSizeChanged;
            _cts?.Cancel();
        };
    }

    private void ApplyLocalization()
    {
        EmptyText.Text = Loc.T("Media_LibraryEmpty");
        AutomationProperties.SetName(MoreRing, Loc.T("Media_LibraryLoadingMore"));
    }

    private async void Items_NearEnd(object? sender, EventArgs e) => await LoadMoreAsync();

    /// <summary>
    /// The change notice is marshalled onto this page's dispatcher before it touches UI state.
    /// </summary>
    private void OnPageSizeChanged(object? sender, EventArgs e) => DispatcherQueue?.TryEnqueue(
        async () =>
        {
            // Page numbers depend on the page size, so a size change starts again at the first
            // page.
            _page = 0;
            SavePrefs();
            await ReloadAsync();
        });

    private void OnLanguageChanged(object? sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(() =>
        {
            ApplyLocalization();
            ApplyToolbar();
        });

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        if (e.Parameter is not MediaLibraryArg arg) return;
        Server = arg.Server;
        _library = arg.Library;
        MediaNav.SetTitle(_library.Name ?? "");
        if (LibraryPrefsStore.Load(Server.Id, _library.Id) is { } prefs)
        {
            (_sort, _ascending, _viewMode) = (prefs.Sort, prefs.Ascending, prefs.ViewMode);
            _filters = prefs.Filters;
            _folderView = prefs.FolderView;     // a page revisited resumes the folder view
            // A saved page number only points to the same rows under the page size it was saved
            // with. Otherwise the page starts over at the first one.
            _page = prefs.PageSize == PageSize ? prefs.LastPage : 0;
        }
        // Entered from a folder tree: the root library and depth ride the
        // nav argument so the escape can walk the back stack.
        _folderTree = arg.FolderTree;
        // Arriving from a folder tree forces the folder view, whatever the saved prefs say.
        if (_folderTree is not null) _folderView = true;
        Items.ListName = _library.Name ?? "";
        Toolbar.SetViewMode(_viewMode);
        Items.ViewMode = _viewMode;
        ApplyToolbar();
        _client = _session.Client(Server);
        // Without a connected client there is nothing to load, so the error stays shown and no
        // reload runs.
        if (_client is null) { ShowError(Loc.T("Media_ErrorNotConnected")); return; }
        await ReloadAsync();
    }

    private void SavePrefs()
    {
        if (Server is null || _library is null) return;
        LibraryPrefsStore.Save(
            new LibraryViewPrefs { Sort = _sort, Ascending = _ascending, ViewMode = _viewMode,
                Filters = _filters, LastPage = _page, PageSize = PageSize, FolderView = _folderView },
            Server.Id, _library.Id);
    }

    private void ApplyToolbar()
    {
        Toolbar.SetCount(_totalCount);
        Toolbar.SetFolders(true, _folderView);
        Toolbar.SetSort(_sort, _ascending);
        Toolbar.SetFilter(true, _filters.ActiveCount);
    }

    /// <summary>Items per page, tied to
    /// <see cref="MediaClientPrefs.LibraryPageSize"/>, which notifies on
    /// change.</summary>
    private static int PageSize => MediaClientPrefs.LibraryPageSize;
    private int PageStart => LibraryPaging.PageStart(PageSize, _page);    // 0-based global row of the first loaded item
    private int PageCapacity => LibraryPaging.Capacity(PageSize, PageStart, _totalCount);
    private bool HasMoreInPage => !_pageExhausted && _items.Count < PageCapacity;
    private int TotalPages => LibraryPaging.PageCount(PageSize, _totalCount);

    private async Task ReloadAsync()
    {
        if (_client is null || _library is null) return;
        // Cancelling the previous source makes any fetch still in flight return at its
        // cancellation checks, so its response never lands on top of the new one.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        // The spinner replaces the list only when nothing is shown. A reload over existing items
        // keeps them visible until the new chunk replaces them.
        if (_items.Count == 0) ShowLoading();
        // A fresh page starts with no chunk in progress and more rows expected.
        _loadingMore = false; _pageExhausted = false;
        await FetchChunkAsync(replacing: true, ct);
    }

    private async Task LoadMoreAsync()
    {
        // Guards against overlapping NearEnd events. It does nothing before the first reload has
        // created a token source.
        if (_loadingMore || !HasMoreInPage || _cts is null) return;
        _loadingMore = true;
        MoreRing.Visibility = Visibility.Visible;
        try { await FetchChunkAsync(replacing: false, _cts.Token); }
        finally
        {
            _loadingMore = false;
            MoreRing.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>Fetches the next chunk (up to 100 items) of the current
    /// page; <paramref name="replacing"/> starts the page over. Every
    /// chunk asks the server for the next slice of the current page.</summary>
    private async Task FetchChunkAsync(bool replacing, CancellationToken ct)
    {
        if (_client is null || _library is null) return;
        var skip = replacing ? 0 : _items.Count;
        // A new page always asks for 100. Later chunks ask for what is left of the page, at most
        // 100: with a capacity of 250 and 200 already loaded, 100 are skipped and 50 are
        // requested.
        var want = replacing ? 100 : Math.Min(100, Math.Max(0, PageCapacity - skip));
        if (want <= 0) return;
        try
        {
            var primary = _ascending ? "Ascending" : "Descending";
            // Folder view prefixes the sort with IsFolder (always
            // ascending); every segment of the chosen field takes the
            // chosen direction.
            var segments = _sort.SortBy().Split(',').Length;
            // With the folder view on, the orders line up with "IsFolder," plus the sort field. If
            // SortBy() yields "SortName,ProductionYear" and the order is descending, the result is
            // "Ascending,Descending,Descending".
            var orders = string.Join(",", Enumerable.Repeat(primary, segments).Prepend("Ascending"));
            var result = await _client.ItemsAsync(_library.Id,
                _folderView ? null : _library.LibraryIncludeItemTypes,
                recursive: !_folderView,
                sortBy: _folderView ? "IsFolder," + _sort.SortBy() : _sort.SortBy(),
                sortOrder: _folderView ? orders : primary,
                startIndex: PageStart + skip, limit: want,
                filters: _filters.FilterTokens,
                years: _filters.Years.Count > 0 ? _filters.Years : null,
                genres: _filters.Genres.Count > 0 ? _filters.Genres : null,
                tags: _filters.Tags.Count > 0 ? _filters.Tags : null,
                ratings: _filters.Ratings.Count > 0 ? _filters.Ratings : null,
                videoTypes: _filters.VideoTypes.Count > 0 ? _filters.VideoTypes : null,
                hasSubtitles: _filters.HasSubtitles ? true : null,
                isHd: _filters.IsHd ? true : null,
                is4K: _filters.Is4K ? true : null, ct: ct);
            // Checked after every await so a superseded request cannot change the count, the items
            // or the visible state.
            if (ct.IsCancellationRequested) return;
            var batch = result.Items ?? [];
            // Folder view fills in the user data for the batch.
            if (_folderView) batch = await _client.WithUserDataAsync(batch, ct);
            if (ct.IsCancellationRequested) return;
            // When the server leaves the total out, the batch size stands in for it.
            _totalCount = result.TotalRecordCount ?? batch.Count;
            // A chunk shorter than asked means the server has nothing more in this slice, so later
            // NearEnd events stop fetching for this page.
            if (batch.Count < want) _pageExhausted = true;
            // Only taken for pages after the first. Reloading page 0 cannot land here again, so
            // the retry happens at most once.
            if (replacing && batch.Count == 0 && _totalCount > 0 && _page > 0)
            {
                // Deleted out from under the saved spot: fall back to page 1.
                _page = 0;
                SavePrefs();
                await ReloadAsync();
                return;
            }
            if (replacing) _items.Clear();
            // Chunks are separate requests. If the server's order shifts between them, a slice can
            // repeat items already shown, so appended items are kept only when their Id is new.
            var known = new HashSet<string>();
            if (!replacing) foreach (var existing in _items) known.Add(existing.Id);
            foreach (var dto in batch)
                if (replacing || known.Add(dto.Id))
                    _items.Add(MediaItemViewModel.From(dto, _client));
            // Total may have changed; refresh the count and pagers
            ApplyToolbar();
            // Pagers are refreshed after every chunk because the total may have changed.
            ApplyPagers();
            if (_items.Count == 0) ShowEmpty();
            else ShowGrid();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { ShowError(ex.Message); }
    }

    /// <summary>Preview (first <see cref="PreviewLimit"/>) options on
    /// first load; the full universe for the dialog button.</summary>
    private async Task LoadFilterOptionsAsync(bool full)
    {
        // A full load also marks the preview as loaded, so the smaller request is never made after
        // it.
        if (_client is null || _library is null || (full ? _fullLoaded : _previewLoaded)) return;
        try
        {
            var options = await _client.ItemFiltersAsync(_library.Id,
                _library.LibraryIncludeItemTypes, limit: full ? 100_000 : PreviewLimit);
            // The lists are refilled in place so an open dialog holding them sees the new values.
            var genres = options.Genres ?? [];
            var tags = options.Tags ?? [];
            var ratings = options.OfficialRatings ?? [];
            // Years are offered newest first.
            var years = (options.Years ?? []).OrderByDescending(y => y).ToList();
            _genres.Clear(); _genres.AddRange(genres);
            _tags.Clear(); _tags.AddRange(tags);
            _ratings.Clear(); _ratings.AddRange(ratings);
            _years.Clear(); _years.AddRange(years);
            _previewLoaded = true;
            if (full) _fullLoaded = true;
        }
        catch (Exception ex) { App.LogException(ex); }
    }

    private void OnRefreshRequested(object? sender, string serverId)
    {
        if (Server is null || !MediaNav.RefreshApplies(serverId, Server.Id)) return;
        DispatcherQueue.TryEnqueue(async () => await ReloadAsync());
    }

    private void OnItemDeleted(object? sender, MediaItemDeleted e)
    {
        if (Server is null || e.ServerId != Server.Id) return;
        DispatcherQueue.TryEnqueue(() =>
        {
            for (var i = _items.Count - 1; i >= 0; i--)
                if (_items[i].Id == e.ItemId) _items.RemoveAt(i);
            // _totalCount is not reduced on delete. The empty state is shown only when the removed
            // item was the last one the server reported.
            if (_items.Count == 0 && _totalCount <= 1) ShowEmpty();
        });
    }

    private void Toolbar_ViewModeChanged(object? sender, LibraryViewMode mode)
    {
        _viewMode = mode;
        Items.ViewMode = mode;
        SavePrefs();
    }

    private async void Toolbar_SortInvoked(object? sender, EventArgs e)
    {
        var options = LibrarySortExtensions.All.Select(sort => new MediaSelectionOption
        {
            Label = sort.Label(),
            IsChecked = sort == _sort,
            TrailingGlyph = sort == _sort ? (_ascending ? "\uE74A" : "\uE74B") : "",
        }).ToList();
        var index = await MediaSelectionDialog.PickAsync(XamlRoot,
            Loc.T("Media_LibrarySort"), options, Array.IndexOf(LibrarySortExtensions.All, _sort));
        if (index is not { } chosen) return;
        var sort = LibrarySortExtensions.All[chosen];
        // Picking the active sort again flips its direction. A different sort starts from that
        // field's own default direction.
        if (sort == _sort) _ascending = !_ascending;
        else { _sort = sort; _ascending = sort.DefaultAscending(); }
        _page = 0;
        SavePrefs();
        ApplyToolbar();
        await ReloadAsync();
        Items.ScrollToTop();
    }

    private async void Toolbar_FoldersInvoked(object? sender, EventArgs e)
    {
        // A library entered from the tree: the escape pops the folder
        // view itself and walks the back stack to where the tree was left.
        if (_folderTree is { } tree && Server is { } server)
        {
            // The folder view flag is cleared on the tree's root library, so that library opens
            // normally after the back navigation. This path never toggles _folderView here.
            LibraryPrefsStore.ExitFolderView(server.Id, tree.RootLibraryId);
            MediaNav.GoBack(tree.Depth);
            return;
        }
        _folderView = !_folderView;
        _page = 0;
        SavePrefs();
        ApplyToolbar();
        await ReloadAsync();
        Items.ScrollToTop();
    }

    private async void Toolbar_FilterInvoked(object? sender, EventArgs e)
    {
        await LoadFilterOptionsAsync(full: false);
        var dialog = new MediaFilterDialog(XamlRoot, _filters, _genres, _tags, _ratings, _years,
            requestAllOptions: () => LoadFilterOptionsAsync(full: true));
        await dialog.ShowAsync();
        if (dialog.Result is not { } filters) return;
        _filters = filters;
        _page = 0;
        SavePrefs();
        ApplyToolbar();
        await ReloadAsync();
        Items.ScrollToTop();
    }

    /// <summary>A numbered page chosen in either pager row (jump button
    /// or a digit).</summary>
    private async void Pager_PageRequested(object? sender, int page)
    {
        // Keeps a requested page within the pages the current total allows.
        _page = Math.Clamp(page, 0, TotalPages - 1);
        SavePrefs();
        await ReloadAsync();
        Items.ScrollToTop();
    }

    /// <summary>The jump button: a list of every page, current one
    /// checked; picking one lands like a digit.</summary>
    private async void Pager_JumpRequested(object? sender, EventArgs e)
    {
        var total = TotalPages;
        var options = Enumerable.Range(1, total).Select(n => new MediaSelectionOption
        {
            Label = string.Format(Loc.T("Media_LibraryPage"), n, total),
            IsChecked = n == _page + 1,
        }).ToList();
        var index = await MediaSelectionDialog.PickAsync(XamlRoot,
            Loc.T("Media_LibraryJump"), options, _page);
        if (index is { } chosen)
            Pager_PageRequested(sender, chosen);
    }

    /// <summary>Both pager rows show only when there is more than one
    /// page.</summary>
    private void ApplyPagers()
    {
        // Both pagers show or hide together. They are only updated while visible, so a hidden
        // pager may keep stale numbers until it shows again.
        var visible = TotalPages > 1;
        TopPager.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        BottomPager.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        if (!visible) return;
        TopPager.Set(_page, TotalPages);
        BottomPager.Set(_page, TotalPages);
    }

    private async void Items_ItemInvoked(object? sender, MediaItemViewModel item)
    {
        var server = Server;
        if (server is null) return;
        // In folder view, opened items carry the tree's root library and
        // one level more depth, so the escape walks back to where the
        // tree was entered.
        var tree = _folderView && _library is { } library
            ? new FolderTree(_folderTree?.RootLibraryId ?? library.Id, (_folderTree?.Depth ?? 0) + 1)
            : null;
        await MediaRouter.OpenItemAsync(server, item.Item, _session, tree);
    }

    private void ShowLoading() => SetState(loading: true, grid: false, empty: false, null);
    private void ShowGrid() => SetState(loading: false, grid: true, empty: false, null);
    private void ShowEmpty() => SetState(loading: false, grid: false, empty: true, null);
    private void ShowError(string message) => SetState(loading: false, grid: false, empty: false, message);

    private void SetState(bool loading, bool grid, bool empty, string? error)
    {
        LoadingRing.IsActive = loading;
        LoadingRing.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        Items.Visibility = grid ? Visibility.Visible : Visibility.Collapsed;
        EmptyText.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        // The load-more ring belongs to the list, so it hides whenever the list is not the visible
        // state.
        if (!grid) MoreRing.Visibility = Visibility.Collapsed;
        ErrorText.Visibility = error is null ? Visibility.Collapsed : Visibility.Visible;
        if (error is not null) ErrorText.Text = error;
    }
}
