/*
 * Shows the movies and series that match one genre, studio or tag value, split into numbered pages
 * whose items are fetched from the server in chunks of at most 100 as the grid nears its end.
 * Navigation supplies the server, filter kind and value. A reload clears the list and fetches from
 * the current page's offset. Scrolling then appends more chunks until the page's capacity is
 * reached or the server returns a short batch. Sort changes, pager clicks, page-size changes and
 * refresh notifications all go through ReloadAsync, which replaces the shared cancellation source
 * so that only the newest request updates items, counts and pagers.
 */
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.Collections.ObjectModel;

namespace FenleNo.Pages;

/// <summary>
/// 按流派/工作室/标签筛选影片的上下页网格。
/// </summary>
public sealed partial class MediaFilteredLibraryPage : Page, IMediaServerPage
{
    /// <summary>
    /// Set only in OnNavigatedTo; while it is null, the refresh and item-invoke handlers return
    /// early.
    /// </summary>
    public MediaServer? Server { get; private set; }

    private readonly MediaClientSession _session;
    private readonly ObservableCollection<MediaItemViewModel> _items = [];

    /// <summary>
    /// Resolved from the session for Server; while it is null every reload and fetch returns
    /// immediately, and navigation shows the not-connected error instead.
    /// </summary>
    private EmbyJellyfinClient? _client;
    private MediaFilterKind _kind;
    /// <summary>
    /// The single value sent as the genre, studio or tag filter, depending on _kind; it also fills
    /// the page title.
    /// </summary>
    private string _value = "";
    private LibrarySort _sort = LibrarySort.Title;
    private bool _ascending = true;

    // 只留一页 + 一段预读窗口。
    private int _page;
    /// <summary>
    /// Taken from the server's TotalRecordCount on each fetch; it drives the toolbar count, the
    /// page count and the current page's capacity.
    /// </summary>
    private int _totalCount;
    /// <summary>
    /// Blocks a second append fetch while one is still running, since NearEnd can fire repeatedly.
    /// </summary>
    private bool _loadingMore;
    /// <summary>
    /// Set when a batch comes back shorter than requested, which stops further appends until the
    /// next reload clears it.
    /// </summary>
    private bool _pageExhausted;
    /// <summary>
    /// Replaced by every reload; appends reuse its token, so a reload or unload cancels them as
    /// well.
    /// </summary>
    private System.Threading.CancellationTokenSource? _cts;

    public MediaFilteredLibraryPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        Items.ItemsSource = _items;
        EmptyText.Text = Loc.T("Media_LibraryEmpty");
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(MoreRing, Loc.T("Media_LibraryLoadingMore"));
        // 刷新通知订阅。
        MediaNav.RefreshRequested += OnRefreshRequested;
        // 页大小。
        MediaClientPrefs.LibraryPageSizeChanged += OnPageSizeChanged;
        // Detaches from the shared notifications and cancels any fetch in flight when the page
        // leaves the tree.
        Unloaded += (_, _) =>
        {
            MediaNav.RefreshRequested -= OnRefreshRequested;
            MediaClientPrefs.LibraryPageSizeChanged -= OnPageSizeChanged;
            _cts?.Cancel();
        };
    }

    /// <summary>
    /// LoadMoreAsync's own guards drop calls that arrive while a chunk is loading or the page is
    /// full.
    /// </summary>
    private async void Items_NearEnd(object? sender, EventArgs e) => await LoadMoreAsync();

    /// <summary>全局页大小改变：回第 1 页重载。</summary>
    private void OnPageSizeChanged(object? sender, EventArgs e) =>
        DispatcherQueue?.TryEnqueue(async () => { _page = 0; await ReloadAsync(); });

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter type leaves the page as it was.
        if (e.Parameter is not MediaFilterArg arg) return;
        Server = arg.Server;
        _kind = arg.Kind;
        _value = arg.Value;
        // Any kind other than Genre or Studio uses the tag title.
        var key = _kind switch
        {
            MediaFilterKind.Genre => "Media_FilteredByGenre",
            MediaFilterKind.Studio => "Media_FilteredByStudio",
            _ => "Media_FilteredByTag",
        };
        var title = string.Format(Loc.T(key), _value);
        MediaNav.SetTitle(title);
        Items.ListName = title;
        Toolbar.SetViewMode(LibraryViewMode.Poster);
        Items.ViewMode = LibraryViewMode.Poster;
        Toolbar.SetFilter(false, 0);
        ApplyToolbar();

        _client = _session.Client(Server);
        if (_client is null)
        {
            ShowError(Loc.T("Media_ErrorNotConnected"));
            return;
        }
        await ReloadAsync();
    }

    private void ApplyToolbar()
    {
        Toolbar.SetCount(_totalCount);
        Toolbar.SetSort(_sort, _ascending);
    }

    // ---------- 分页加载 ----------

    private static int PageSize => MediaClientPrefs.LibraryPageSize;
    private int PageStart => LibraryPaging.PageStart(PageSize, _page);
    private int PageCapacity => LibraryPaging.Capacity(PageSize, PageStart, _totalCount);
    /// <summary>
    /// Example: a capacity of 250 with 200 items loaded and no short batch gives true, so scrolling
    /// fetches again.
    /// </summary>
    private bool HasMoreInPage => !_pageExhausted && _items.Count < PageCapacity;
    private int TotalPages => LibraryPaging.PageCount(PageSize, _totalCount);

    /// <summary>总数、排序、筛选有一个变了就整体重载：清空，从当前页的 offset 起拿一段。</summary>
    private async Task ReloadAsync()
    {
        if (_client is null) return;
        // Cancelling first makes an older request discard its result at the cancellation check
        // instead of overwriting the new one.
        _cts?.Cancel();
        _cts = new System.Threading.CancellationTokenSource();
        var ct = _cts.Token;

        // The loading ring replaces the grid only when nothing is shown yet; otherwise the old
        // items stay visible until the new batch replaces them.
        if (_items.Count == 0) ShowLoading();
        _loadingMore = false;
        _pageExhausted = false;
        await FetchChunkAsync(replacing: true, ct);
    }

    /// <summary>拖到底再拿下一段。</summary>
    private async Task LoadMoreAsync()
    {
        // Requires that a reload has created _cts; before the first reload, appends do nothing.
        if (_loadingMore || !HasMoreInPage || _cts is not { } cts) return;
        _loadingMore = true;
        MoreRing.Visibility = Visibility.Visible;
        try { await FetchChunkAsync(replacing: false, cts.Token); }
        finally
        {
            _loadingMore = false;
            MoreRing.Visibility = Visibility.Collapsed;
        }
    }

    private async Task FetchChunkAsync(bool replacing, System.Threading.CancellationToken ct)
    {
        var client = _client;
        if (client is null) return;
        var start = replacing ? 0 : _items.Count;
        // Appends request only what still fits in the page, e.g. capacity 250 with 200 loaded asks
        // for 50, and none once it is full.
        var want = replacing ? 100 : Math.Min(100, Math.Max(0, PageCapacity - start));
        if (want <= 0) return;
        try
        {
            var res = await client.ItemsAsync(
                userId: null,
                includeItemTypes: "Movie,Series",
                recursive: true,
                sortBy: _sort.SortBy(),
                sortOrder: _ascending ? "Ascending" : "Descending",
                startIndex: PageStart + start,
                limit: want,
                parentId: null,
                genres: _kind == MediaFilterKind.Genre ? [_value] : null,
                studios: _kind == MediaFilterKind.Studio ? [_value] : null,
                tags: _kind == MediaFilterKind.Tag ? [_value] : null,
                ct: ct);
            // A superseded request drops its result here without touching the list or counts.
            if (ct.IsCancellationRequested) return;

            // Missing Items counts as an empty batch; a missing total falls back to the batch
            // size.
            var batch = res.Items ?? [];
            _totalCount = res.TotalRecordCount ?? batch.Count;
            if (batch.Count < want) _pageExhausted = true;

            // 这一页取空（如条目已被删除）时回到第 1 页。
            if (replacing && batch.Count == 0 && _totalCount > 0 && _page > 0)
            {
                _page = 0;
                await ReloadAsync();
                return;
            }
            if (replacing) _items.Clear();
            // When appending, IDs already in the grid are skipped, so overlapping offsets do not
            // duplicate items.
            var existing = new HashSet<string>();
            if (!replacing) foreach (var x in _items) existing.Add(x.Id);
            foreach (var it in batch)
            {
                if (!replacing && !existing.Add(it.Id)) continue;
                _items.Add(MediaItemViewModel.From(it, client));
            }

            // The toolbar count and pagers are refreshed after every batch because _totalCount may
            // have changed.
            ApplyToolbar();
            ApplyPagers();
            if (_items.Count == 0) ShowEmpty(); else ShowGrid();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { ShowError(ex.Message); }
    }

    // 任何详情页的写入点设脏之后，订阅页在回来时重新拉取。
    private void OnRefreshRequested(object? sender, string serverId)
    {
        // Notifications are ignored unless MediaNav.RefreshApplies matches their server ID against
        // this page's server.
        if (Server is null || !MediaNav.RefreshApplies(serverId, Server.Id)) return;
        // The reload is queued on the page's dispatcher so it runs on the UI thread.
        DispatcherQueue.TryEnqueue(async () => await ReloadAsync());
    }

    private void Toolbar_ViewModeChanged(object? sender, LibraryViewMode mode) => Items.ViewMode = mode;

    private async void Toolbar_SortInvoked(object? sender, EventArgs e)
    {
        // Only the current sort carries a direction glyph, chosen by _ascending.
        var options = LibrarySortExtensions.All.Select(sort => new MediaSelectionOption
        {
            Label = sort.Label(),
            IsChecked = sort == _sort,
            TrailingGlyph = sort == _sort ? (_ascending ? "\uE74A" : "\uE74B") : "",
        }).ToList();
        var picked = await MediaSelectionDialog.PickAsync(
            XamlRoot, Loc.T("Media_LibrarySort"), options, Array.IndexOf(LibrarySortExtensions.All, _sort));
        // A null result leaves the sort unchanged.
        if (picked is not { } i) return;
        var sort = LibrarySortExtensions.All[i];
        // Picking the current sort again flips its direction; a different sort starts in its own
        // default direction.
        if (sort == _sort) _ascending = !_ascending;
        else { _sort = sort; _ascending = sort.DefaultAscending(); }
        // Any sort change returns to the first page, since page offsets no longer match the new
        // order.
        _page = 0;
        ApplyToolbar();
        await ReloadAsync();
        Items.ScrollToTop();
    }

    private async void Pager_PageRequested(object? sender, int page)
    {
        // A requested page beyond the last one is clamped to the last page.
        _page = Math.Clamp(page, 0, TotalPages - 1);
        await ReloadAsync();
        Items.ScrollToTop();
    }

    private async void Pager_JumpRequested(object? sender, EventArgs e)
    {
        var total = TotalPages;
        // Labels are 1-based while the dialog index and _page are 0-based, so picking "page 3"
        // returns index 2, which goes to the page handler.
        var options = Enumerable.Range(1, total).Select(n => new MediaSelectionOption
        {
            Label = string.Format(Loc.T("Media_LibraryPage"), n, total),
            IsChecked = n == _page + 1,
        }).ToList();
        var picked = await MediaSelectionDialog.PickAsync(XamlRoot, Loc.T("Media_LibraryJump"), options, _page);
        if (picked is { } i) Pager_PageRequested(sender!, i);
    }

    private void ApplyPagers()
    {
        // Both pagers are hidden when there is at most one page.
        var multi = TotalPages > 1;
        TopPager.Visibility = multi ? Visibility.Visible : Visibility.Collapsed;
        BottomPager.Visibility = multi ? Visibility.Visible : Visibility.Collapsed;
        if (multi) { TopPager.Set(_page, TotalPages); BottomPager.Set(_page, TotalPages); }
    }

    private async void Items_ItemInvoked(object? sender, MediaItemViewModel item)
    {
        if (Server is not { } server) return;
        await MediaRouter.OpenItemAsync(server, item.Item, _session);
    }

    // ---------- 状态切换 ----------

    private void ShowLoading() => SetState(true, false, false, null);
    private void ShowGrid() => SetState(false, true, false, null);
    private void ShowEmpty() => SetState(false, false, true, null);
    private void ShowError(string message) => SetState(false, false, false, message);

    /// <summary>
    /// Each Show helper passes one flag or a message. The item grid, loading ring, empty text and
    /// error text are toggled together, so only the requested state stays visible.
    /// </summary>
    private void SetState(bool loading, bool grid, bool empty, string? error)
    {
        LoadingRing.IsActive = loading;
        LoadingRing.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        Items.Visibility = grid ? Visibility.Visible : Visibility.Collapsed;
        EmptyText.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        // The append ring belongs to the grid and is hidden along with it.
        if (!grid) MoreRing.Visibility = Visibility.Collapsed;
        ErrorText.Visibility = error is null ? Visibility.Collapsed : Visibility.Visible;
        if (error is not null) ErrorText.Text = error;
    }
}
