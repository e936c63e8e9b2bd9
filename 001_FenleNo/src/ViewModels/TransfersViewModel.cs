/*
 * The view model behind the Transfers page. It polls the engine through GrpcClientService and
 * merges each poll into bound collections in place, so rows, bindings and selection survive a
 * refresh. RefreshAllAsync fetches the per-queue counts into AppState first, then loads uploads,
 * copy tasks and downloads. The cards read the counts back through AppState's change notice, which
 * Attach and Detach turn on and off. Uploads are paged and filtered by the engine, while copy
 * tasks and downloads come back whole. Each action calls the engine and, if it reports success,
 * reloads the list it touched and prunes the selection key sets to the rows still shown.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

/// <summary>
/// The Transfers page's queues: the engine's uploads (paged, filtered, paused, resumed,
/// cancelled one by one, by selection or all at once), its copy and move tasks, and its running
/// downloads. Tabs follow the page's cards: 0 copy, 1 downloads, 2 uploads, 3 AI subtitles.
/// </summary>
public partial class TransfersViewModel : ObservableObject
{
    /// <summary>
    /// SelectedTab holds one of these; SelectTab and ResolveInitialTab map the tags "Copy",
    /// "Upload" and "Subtitle" onto them, and any other tag maps to DownloadTab.
    /// </summary>
    public const int CopyTab = 0;
    public const int DownloadTab = 1;
    public const int UploadTab = 2;
    public const int SubtitleTab = 3;

    /// <summary>Auto-refresh periods in seconds; 0 turns it off.</summary>
    public static readonly int[] RefreshIntervalOptions = [0, 1, 2, 5, 10, 30];

    /// <summary>
    /// Choices offered for UploadItemsPerPage through SetPageSizeAsync; the starting size of 50 is
    /// one of them.
    /// </summary>
    public static readonly int[] PageSizeOptions = [20, 50, 100, 200];

    /// <summary>
    /// Settings key for the auto-refresh period. The constructor reads it with a default of 2
    /// seconds, and OnRefreshIntervalChanged writes every later change back.
    /// </summary>
    private const string RefreshIntervalKey = "transfers.refreshInterval";
    /// <summary>
    /// Width of the page-number strip in UploadPageWindow; integer halving (5 / 2 = 2) puts the
    /// current page in the middle where there is room.
    /// </summary>
    private const int PageWindowSize = 5;

    private readonly GrpcClientService _grpc;
    private readonly AppState _appState;
    private readonly SettingsStore _store;
    /// <summary>
    /// Keyed by string rather than held on the row, so an open error list stays open after Merge
    /// adds or replaces rows with the same key.
    /// </summary>
    private readonly HashSet<string> _expandedCopyErrors = [];

    // Set once the user picks a tab, so loading data no longer moves the page to a busy queue.
    private bool _tabChosenByUser;
    /// <summary>
    /// True only inside ResolveInitialTab, so OnSelectedTabChanged can tell the tab changes it
    /// makes from a user's pick.
    /// </summary>
    private bool _resolvingTab;

    public TransfersViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _appState = App.Services.GetRequiredService<AppState>();
        _store = App.Services.GetRequiredService<SettingsStore>();
        // Sets the backing field, not the property, so OnRefreshIntervalChanged doesn't run: the
        // loaded value isn't written back and RefreshIntervalChanged isn't raised.
        _refreshInterval = _store.GetInt(RefreshIntervalKey, 2);
        // Every count property reads AppState.TransferCounts, so this handler is what makes the
        // cards follow a poll.
        _appState.PropertyChanged += OnAppStateChanged;
        // The downloads empty state also depends on the local queue, which changes between polls,
        // so its notice is raised here as well.
        LocalDownloads.Changed += (_, _) => OnPropertyChanged(nameof(ShowDownloadsEmptyState));
    }

    /// <summary>
    /// Holds only the current page of uploads; Merge updates it in place by each row's Key.
    /// </summary>
    public ObservableCollection<UploadTask> Uploads { get; } = new();

    public ObservableCollection<CopyTask> CopyTasks { get; } = new();

    /// <summary>
    /// Merged by FilePath rather than Key, so a download row is matched across polls by its path.
    /// </summary>
    public ObservableCollection<DownloadTask> Downloads { get; } = new();

    /// <summary>Downloads to this machine (the Files page's "download"), as the queue runs them.</summary>
    public DownloadQueueService LocalDownloads { get; } = App.Services.GetRequiredService<DownloadQueueService>();

    /// <summary>Keys of the selected uploads; the page fills it from its list's selection.</summary>
    public HashSet<string> SelectedUploadKeys { get; } = [];

    /// <summary>Keys of the selected copy tasks.</summary>
    public HashSet<string> SelectedCopyTaskKeys { get; } = [];

    /// <summary>Raised after a refresh replaced rows, so the page selects the kept keys again.</summary>
    public event EventHandler? SelectionRestoreNeeded;

    /// <summary>Raised when the auto-refresh period changes.</summary>
    public event EventHandler? RefreshIntervalChanged;

    /// <summary>Set while a confirmation is open, so a poll doesn't reshuffle the rows under it.</summary>
    public bool SuppressAutoRefresh { get; set; }

    /// <summary>
    /// True for the length of LoadAsync; RefreshInBackgroundAsync skips its poll while it is set.
    /// </summary>
    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// Starts on downloads until ResolveInitialTab or the user picks another tab.
    /// </summary>
    [ObservableProperty]
    private int _selectedTab = DownloadTab;

    /// <summary>
    /// Any change made outside ResolveInitialTab counts as the user's pick, including one from
    /// SelectTab. After that, later resolves stop moving the page to a busy queue.
    /// </summary>
    partial void OnSelectedTabChanged(int value)
    {
        if (!_resolvingTab)
            _tabChosenByUser = true;
    }

    // ---------- counts and cards ----------

    public int CopyCount => _appState.TransferCounts.CopyCount;
    /// <summary>
    /// These counts have no storage of their own; NotifyCounts raises their names when AppState
    /// replaces TransferCounts.
    /// </summary>
    public int DownloadCount => _appState.TransferCounts.DownloadCount;
    public int UploadCount => _appState.TransferCounts.UploadCount;

    /// <summary>The AI subtitle queue's length, counted by the part that holds the queue.</summary>
    public int SubtitleCount
    {
        get
        {
            // If no part implemented CountSubtitles, the call would be removed and the count would
            // stay 0. Here the subtitle part fills it with the manager's ActiveCount.
            int count = 0;
            CountSubtitles(ref count);
            return count;
        }
    }

    partial void CountSubtitles(ref int count);

    /// <summary>
    /// The Idle, StateText and CountText properties are derived from the counts and are raised
    /// together with them.
    /// </summary>
    public bool CopyIsIdle => CopyCount == 0;
    public bool DownloadIsIdle => DownloadCount == 0;
    public bool UploadIsIdle => UploadCount == 0;
    public bool SubtitleIsIdle => SubtitleCount == 0;

    public string CopyStateText => StateText(CopyCount);
    public string DownloadStateText => StateText(DownloadCount);
    public string UploadStateText => StateText(UploadCount);
    public string SubtitleStateText => StateText(SubtitleCount);

    public string CopyCountText => CopyCount.ToString();
    public string DownloadCountText => DownloadCount.ToString();
    public string UploadCountText => UploadCount.ToString();
    public string SubtitleCountText => SubtitleCount.ToString();

    /// <summary>
    /// A count of 0 gives the idle text; a count of 3 formats Transfer_StateActive with 3.
    /// </summary>
    private static string StateText(int count)
        => count == 0 ? Loc.T("Transfer_StateIdle") : string.Format(Loc.T("Transfer_StateActive"), count);

    /// <summary>
    /// Shows a zero speed until the first download poll sets the engine's formatted global speed.
    /// </summary>
    [ObservableProperty]
    private string _downloadSpeed = ByteFormatter.FormatSpeed(0);

    [ObservableProperty]
    private string _uploadSpeed = ByteFormatter.FormatSpeed(0);

    /// <summary>
    /// These labels are raised again by OnDownloadSpeedChanged and OnUploadSpeedChanged whenever a
    /// speed changes.
    /// </summary>
    public string DownloadSpeedLabel => string.Format(Loc.T("Transfer_DownloadSpeedLabel"), DownloadSpeed);
    public string UploadSpeedLabel => string.Format(Loc.T("Transfer_UploadSpeedLabel"), UploadSpeed);

    private void OnAppStateChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a replaced TransferCounts matters here. The subtitle names aren't in NotifyCounts;
        // NotifySubtitleCounts raises them.
        if (e.PropertyName == nameof(AppState.TransferCounts))
            NotifyCounts();
    }

    private void NotifyCounts()
    {
        // Each name is a computed property with no change notice of its own, so all of them must
        // be listed for the cards to update.
        foreach (var name in new[]
                 {
                     nameof(CopyCount), nameof(DownloadCount), nameof(UploadCount),
                     nameof(CopyIsIdle), nameof(DownloadIsIdle), nameof(UploadIsIdle),
                     nameof(CopyStateText), nameof(DownloadStateText), nameof(UploadStateText),
                     nameof(CopyCountText), nameof(DownloadCountText), nameof(UploadCountText),
                 })
            OnPropertyChanged(name);
    }

    [RelayCommand]
    private void SelectTab(string? tag)
    {
        // A null tag, "Download" or any unknown tag selects the downloads tab.
        SelectedTab = tag switch
        {
            "Copy" => CopyTab,
            "Upload" => UploadTab,
            "Subtitle" => SubtitleTab,
            _ => DownloadTab,
        };
    }

    /// <summary>
    /// Picks the tab the page opens on: a pending hint (AppState.TransfersInitialTab, read once)
    /// wins; otherwise, until the user picks one, the first busy queue in card order.
    /// </summary>
    public void ResolveInitialTab()
    {
        _resolvingTab = true;
        try
        {
            // The hint is cleared before it is applied, so a later resolve falls through to the
            // other rules.
            var hint = _appState.TransfersInitialTab;
            if (!string.IsNullOrEmpty(hint))
            {
                _appState.TransfersInitialTab = "";
                SelectedTab = hint switch
                {
                    "Upload" => UploadTab,
                    "Copy" => CopyTab,
                    "Subtitle" => SubtitleTab,
                    _ => DownloadTab,
                };
                // A hinted tab counts as a user's choice, so later resolves leave it in place.
                _tabChosenByUser = true;
                return;
            }
            if (_tabChosenByUser)
                return;

            // This checks the queues in card order. With copy idle and two downloads running, the
            // downloads tab opens; with all four idle, the tab is left unchanged.
            if (!CopyIsIdle) SelectedTab = CopyTab;
            else if (!DownloadIsIdle) SelectedTab = DownloadTab;
            else if (!UploadIsIdle) SelectedTab = UploadTab;
            else if (!SubtitleIsIdle) SelectedTab = SubtitleTab;
        }
        finally
        {
            // Cleared in finally so that a throw inside the resolve can't leave later tab changes
            // treated as automatic.
            _resolvingTab = false;
        }
    }

    // ---------- refresh ----------

    [ObservableProperty]
    private int _refreshInterval;

    /// <summary>
    /// Each change is saved and announced, so the page can restart its timer; a period of 0
    /// switches polling off.
    /// </summary>
    partial void OnRefreshIntervalChanged(int value)
    {
        _store.Set(RefreshIntervalKey, value);
        OnPropertyChanged(nameof(RefreshIntervalText));
        RefreshIntervalChanged?.Invoke(this, EventArgs.Empty);
    }

    public string RefreshIntervalText => RefreshIntervalLabel(RefreshInterval);

    /// <summary>
    /// 0 or any negative value gives the "off" text; 5 formats Transfer_RefreshEvery with 5.
    /// </summary>
    public static string RefreshIntervalLabel(int seconds)
        => seconds <= 0 ? Loc.T("Transfer_RefreshOff") : string.Format(Loc.T("Transfer_RefreshEvery"), seconds);

    [RelayCommand]
    public async Task LoadAsync()
    {
        // IsBusy makes background polls skip while this load runs. It is reset in finally, and an
        // exception from the refresh still reaches the caller.
        IsBusy = true;
        try
        {
            await RefreshAllAsync();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>A poll: skipped while a confirmation is open or a load runs.</summary>
    public async Task RefreshInBackgroundAsync()
    {
        // This skips rather than waits, so a poll that overlaps a user's load or an open
        // confirmation is dropped, not queued.
        if (SuppressAutoRefresh || IsBusy)
            return;
        await RefreshAllAsync();
    }

    private async Task RefreshAllAsync()
    {
        // The counts go first so the cards update through OnAppStateChanged. The three lists then
        // load one after another, and a throw at any step stops the steps after it.
        _appState.TransferCounts = await _grpc.GetAllTasksCountAsync();
        await LoadUploadsAsync();
        await LoadCopyTasksAsync();
        await LoadDownloadsAsync();
    }

    /// <summary>Re-reads every text after a language change.</summary>
    public void RefreshLocalizedText() => OnPropertyChanged(string.Empty);

    /// <summary>The page is gone: stop following the shared state.</summary>
    public void Detach() => _appState.PropertyChanged -= OnAppStateChanged;

    /// <summary>
    /// A page is shown again: follow the shared state once more (this view model outlives the pages
    /// that detach it).
    /// </summary>
    public void Attach()
    {
        // Removing the handler first means repeated Attach calls leave exactly one subscription;
        // removing a handler that isn't subscribed does nothing.
        _appState.PropertyChanged -= OnAppStateChanged;
        _appState.PropertyChanged += OnAppStateChanged;
    }

    /// <summary>
    /// Puts a fresh poll's rows into a bound list: rows with a kept key take the new values in place
    /// (so selection and bindings stay), the others are added or removed, in the poll's order.
    /// </summary>
    private static void Merge<T>(ObservableCollection<T> rows, IReadOnlyList<T> fresh, Func<T, string> key)
        where T : IRefreshableRow<T>
    {
        // TryAdd keeps the first row for each key, so when the bound list holds two rows with the
        // same key, only the first can be reused.
        var existing = new Dictionary<string, T>();
        foreach (var row in rows)
            existing.TryAdd(key(row), row);
        // The removal loop runs backwards so the indexes still to be visited don't shift as rows
        // go.
        var freshKeys = fresh.Select(key).ToHashSet();
        for (int i = rows.Count - 1; i >= 0; i--)
        {
            if (!freshKeys.Contains(key(rows[i])))
                rows.RemoveAt(i);
        }
        // With rows [A,B,C] and a poll of [C',A',D], B is removed, giving [A,C]. At i=0, C takes
        // C' and moves from 1 to 0. At i=1, A is already in place. At i=2, D is new and is
        // inserted, giving [C,A,D].
        for (int i = 0; i < fresh.Count; i++)
        {
            // A key seen twice in one poll keeps its row only once.
            var row = existing.Remove(key(fresh[i]), out var kept) ? kept : fresh[i];
            // Only a reused row copies the new values; a row that is new in this poll is inserted
            // as it came.
            if (!ReferenceEquals(row, fresh[i]))
                row.ApplyFrom(fresh[i]);
            int at = rows.IndexOf(row);
            if (at < 0)
                rows.Insert(i, row);
            else if (at != i)
                rows.Move(at, i);
        }
        // Rows left past the poll's length are stale doubles of a repeated key.
        while (rows.Count > fresh.Count)
            rows.RemoveAt(rows.Count - 1);
    }

    // ---------- uploads ----------

    [ObservableProperty]
    private int _uploadPage = 1;

    /// <summary>
    /// Changed only through SetPageSizeAsync, which also returns to the first page.
    /// </summary>
    [ObservableProperty]
    private int _uploadItemsPerPage = 50;

    [ObservableProperty]
    private string _uploadFilter = "";

    /// <summary>
    /// Null means no status filter. The other two filters follow the same rule, and each non-null
    /// one adds one to UploadActiveFilterCount.
    /// </summary>
    [ObservableProperty]
    private UploadStatus? _uploadStatusFilter;

    [ObservableProperty]
    private UploadOperatorType? _uploadOperatorFilter;

    /// <summary>
    /// The engine's count across all pages under the applied filters, not the number of rows shown.
    /// </summary>
    [ObservableProperty]
    private int _uploadTotal;

    [ObservableProperty]
    private double _uploadOverallProgress;

    [ObservableProperty]
    private string _uploadBytesSummary = "";

    // The filter text the last load used; typing alone doesn't count until applied.
    private string _appliedUploadFilter = "";

    /// <summary>
    /// Ceiling division: 101 uploads at 50 per page give (101 + 49) / 50 = 3 pages. A total of 0
    /// gives 0, which Max lifts to 1, so there is always at least one page.
    /// </summary>
    public int UploadPageCount => Math.Max(1, (UploadTotal + UploadItemsPerPage - 1) / UploadItemsPerPage);

    /// <summary>Up to five page numbers around the current page.</summary>
    public IReadOnlyList<int> UploadPageWindow
    {
        get
        {
            // On page 7 of 8, first = max(1, min(5, 4)) = 4 and last = min(8, 8) = 8, showing 4 to
            // 8. On page 1 of 2, first is clamped up to 1 and last = 2.
            int first = Math.Max(1, Math.Min(UploadPage - PageWindowSize / 2, UploadPageCount - PageWindowSize + 1));
            int last = Math.Min(UploadPageCount, first + PageWindowSize - 1);
            return Enumerable.Range(first, last - first + 1).ToList();
        }
    }

    public bool CanGoBackAPage => UploadPage > 1;
    public bool CanGoForwardAPage => UploadPage < UploadPageCount;
    public bool ShowUploadPagination => UploadPageCount > 1;
    public bool HasNoUploads => Uploads.Count == 0;
    public bool HasUploadProgress => UploadOverallProgress > 0;

    /// <summary>
    /// Counts the applied text rather than the typed text, so the badge changes only once a filter
    /// is applied.
    /// </summary>
    public int UploadActiveFilterCount =>
        (_appliedUploadFilter.Length > 0 ? 1 : 0) + (UploadStatusFilter is null ? 0 : 1) + (UploadOperatorFilter is null ? 0 : 1);

    public bool UploadHasActiveFilters => UploadActiveFilterCount > 0;

    /// <summary>
    /// ClearFiltersLabel and UploadFilterCountText produce the same text from the same count.
    /// </summary>
    public string ClearFiltersLabel => string.Format(Loc.T("Transfer_ActiveFiltersCount"), UploadActiveFilterCount);
    public string UploadFilterCountText => string.Format(Loc.T("Transfer_ActiveFiltersCount"), UploadActiveFilterCount);
    public string UploadStatusFilterText => UploadStatusFilter is { } s ? s.DisplayName() : Loc.T("Common_All");
    public string UploadOperatorFilterText => UploadOperatorFilter is { } o ? UploadStatusInfo.DisplayName(o) : Loc.T("Common_All");
    public string UploadHeaderText => $"{Loc.T("Transfer_Uploads")} ({UploadTotal})";

    public string UploadShowingRangeText
    {
        get
        {
            if (UploadTotal == 0)
                return "";
            // On page 3 with 50 per page, 20 rows shown and 120 in total, from = 101 and to =
            // min(120, 120), giving "101-120 / 120".
            int from = (UploadPage - 1) * UploadItemsPerPage + 1;
            int to = Math.Min(UploadTotal, from + Uploads.Count - 1);
            return $"{from}-{to} / {UploadTotal}";
        }
    }

    /// <summary>
    /// Called after every upload load, since the paging, filter and header texts all depend on
    /// values that the load has just changed.
    /// </summary>
    private void NotifyUploadPaging()
    {
        foreach (var name in new[]
                 {
                     nameof(UploadPageCount), nameof(UploadPageWindow), nameof(CanGoBackAPage),
                     nameof(CanGoForwardAPage), nameof(ShowUploadPagination), nameof(HasNoUploads),
                     nameof(UploadShowingRangeText), nameof(UploadHeaderText), nameof(HasUploadProgress),
                     nameof(UploadActiveFilterCount), nameof(UploadHasActiveFilters), nameof(ClearFiltersLabel),
                     nameof(UploadFilterCountText), nameof(UploadStatusFilterText), nameof(UploadOperatorFilterText),
                 })
            OnPropertyChanged(name);
    }

    /// <summary>
    /// The filter text sent is the one saved by ApplyUploadFilterAsync, not whatever is in the box
    /// at the time.
    /// </summary>
    private async Task LoadUploadsAsync()
    {
        // The engine counts pages from 0.
        var result = await _grpc.GetUploadListAsync(UploadPage - 1, UploadItemsPerPage, _appliedUploadFilter,
            UploadStatusFilter, UploadOperatorFilter);
        Merge(Uploads, result.Files, u => u.Key);
        UploadTotal = result.TotalCount;
        UploadOverallProgress = result.OverallProgress;
        UploadBytesSummary = result.BytesSummary;
        UploadSpeed = result.GlobalSpeedFormatted;

        // Keys of rows that left the page drop out of the selection.
        SelectedUploadKeys.IntersectWith(Uploads.Select(u => u.Key));
        // Rows copy their flag from the pruned key set, so a reused row and a new row end up
        // marked the same way.
        foreach (var upload in Uploads)
            upload.IsSelected = SelectedUploadKeys.Contains(upload.Key);
        NotifyUploadPaging();
        NotifyUploadSelectionChanged();
        SelectionRestoreNeeded?.Invoke(this, EventArgs.Empty);

        // A page past the end (after removals or a narrower filter) moves back to the last one.
        if (UploadPage > UploadPageCount)
        {
            // If the total falls from 120 to 40 while on page 3 at 50 per page, the page count
            // becomes 1, so the page moves to 1 and reloads. It repeats only if the total shrinks
            // again between calls.
            UploadPage = UploadPageCount;
            await LoadUploadsAsync();
        }
    }

    [RelayCommand]
    private async Task GoToPageAsync(int page)
    {
        // Clamping keeps the previous and next commands in range: going back from page 1 asks for
        // 0, which lands on 1 and still reloads.
        UploadPage = Math.Clamp(page, 1, UploadPageCount);
        await LoadUploadsAsync();
    }

    [RelayCommand]
    private Task FirstPageAsync() => GoToPageAsync(1);

    [RelayCommand]
    private Task PreviousPageAsync() => GoToPageAsync(UploadPage - 1);

    [RelayCommand]
    private Task NextPageAsync() => GoToPageAsync(UploadPage + 1);

    [RelayCommand]
    private Task LastPageAsync() => GoToPageAsync(UploadPageCount);

    [RelayCommand]
    private async Task SetPageSizeAsync(int size)
    {
        // Resetting to page 1 keeps the page within the new page count and keeps the shown range
        // starting from the first upload.
        UploadItemsPerPage = size;
        UploadPage = 1;
        await LoadUploadsAsync();
    }

    /// <summary>Applies the typed filter text from the first page.</summary>
    public async Task ApplyUploadFilterAsync()
    {
        // Trimmed here, so an entry of only spaces counts as no filter in the badge.
        _appliedUploadFilter = UploadFilter.Trim();
        UploadPage = 1;
        await LoadUploadsAsync();
    }

    public async Task SetStatusFilterAsync(UploadStatus? status)
    {
        // Each filter change starts again from page 1, since the old page may not exist under the
        // new filter.
        UploadStatusFilter = status;
        UploadPage = 1;
        await LoadUploadsAsync();
    }

    public async Task SetOperatorFilterAsync(UploadOperatorType? type)
    {
        UploadOperatorFilter = type;
        UploadPage = 1;
        await LoadUploadsAsync();
    }

    [RelayCommand]
    private async Task ClearFiltersAsync()
    {
        // Clears both the typed text and the applied text, so the box and the badge agree after
        // the reload.
        UploadFilter = "";
        _appliedUploadFilter = "";
        UploadStatusFilter = null;
        UploadOperatorFilter = null;
        UploadPage = 1;
        await LoadUploadsAsync();
    }

    // ---------- upload actions ----------

    public bool HasUploadSelection => SelectedUploadKeys.Count > 0;
    public string UploadSelectionText => string.Format(Loc.T("Common_SelectedCount"), SelectedUploadKeys.Count);
    /// <summary>
    /// "Deselect all" shows only when every row on the page is selected; an empty page shows
    /// "Select all".
    /// </summary>
    public string UploadSelectAllText => Loc.T(Uploads.Count > 0 && Uploads.All(u => SelectedUploadKeys.Contains(u.Key)) ? "Common_DeselectAll" : "Common_SelectAll");

    public void NotifyUploadSelectionChanged()
    {
        OnPropertyChanged(nameof(HasUploadSelection));
        OnPropertyChanged(nameof(UploadSelectionText));
        OnPropertyChanged(nameof(UploadSelectAllText));
    }

    [RelayCommand]
    private void ToggleSelectAllUploads()
    {
        // On an empty page, All is true, so the toggle clears the set instead of adding anything.
        if (Uploads.All(u => SelectedUploadKeys.Contains(u.Key)))
            SelectedUploadKeys.Clear();
        else
            SelectedUploadKeys.UnionWith(Uploads.Select(u => u.Key));
        foreach (var upload in Uploads)
            upload.IsSelected = SelectedUploadKeys.Contains(upload.Key);
        NotifyUploadSelectionChanged();
        SelectionRestoreNeeded?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private async Task PauseUploadAsync(UploadTask? upload)
    {
        // The list reloads only when the engine reports success; a failed call leaves the rows as
        // they were.
        if (upload is not null && await _grpc.PauseUploadsAsync([upload.Key]))
            await LoadUploadsAsync();
    }

    [RelayCommand]
    private async Task ResumeUploadAsync(UploadTask? upload)
    {
        if (upload is not null && await _grpc.ResumeUploadsAsync([upload.Key]))
            await LoadUploadsAsync();
    }

    public async Task CancelUploadAsync(UploadTask upload)
    {
        if (await _grpc.CancelUploadsAsync([upload.Key]))
            await LoadUploadsAsync();
    }

    [RelayCommand]
    private async Task PauseSelectedUploadsAsync()
    {
        if (await _grpc.PauseUploadsAsync([.. SelectedUploadKeys]))
            await LoadUploadsAsync();
    }

    [RelayCommand]
    private async Task ResumeSelectedUploadsAsync()
    {
        if (await _grpc.ResumeUploadsAsync([.. SelectedUploadKeys]))
            await LoadUploadsAsync();
    }

    public async Task CancelSelectedUploadsAsync()
    {
        if (await _grpc.CancelUploadsAsync([.. SelectedUploadKeys]))
        {
            // The set is cleared before the reload so cancelled keys aren't carried into the new
            // selection.
            SelectedUploadKeys.Clear();
            await LoadUploadsAsync();
        }
    }

    [RelayCommand]
    private async Task PauseAllUploadsAsync()
    {
        // The outcome of the all-uploads call is ignored; the reload runs either way and shows the
        // engine's real state.
        await RunQuietlyAsync(_grpc.PauseAllUploadsAsync);
        await LoadUploadsAsync();
    }

    [RelayCommand]
    private async Task ResumeAllUploadsAsync()
    {
        await RunQuietlyAsync(_grpc.ResumeAllUploadsAsync);
        await LoadUploadsAsync();
    }

    public async Task CancelAllUploadsAsync()
    {
        await RunQuietlyAsync(_grpc.CancelAllUploadsAsync);
        SelectedUploadKeys.Clear();
        await LoadUploadsAsync();
    }

    /// <summary>The all-task calls throw on a failed call; the list reload then shows the state.</summary>
    private static async Task RunQuietlyAsync(Func<Task> call)
    {
        try { await call(); }
        catch (Exception ex) { App.LogException(ex); }
    }

    // ---------- copy tasks ----------

    public bool HasNoCopyTasks => CopyTasks.Count == 0;
    /// <summary>
    /// A task counts as completed here whenever it isn't active, whatever the reason it stopped.
    /// </summary>
    public bool HasCompletedCopyTasks => CopyTasks.Any(t => !t.IsActive);
    public bool HasCopySelection => SelectedCopyTaskKeys.Count > 0;
    public bool HasSelectedPausedCopyTasks => SelectedCopyTasks.Any(t => t.IsPaused);
    /// <summary>
    /// Running means active and not paused; a paused task is also active, which is why both flags
    /// are checked.
    /// </summary>
    public bool HasSelectedRunningCopyTasks => SelectedCopyTasks.Any(t => t.IsActive && !t.IsPaused);
    public string CopySelectionText => string.Format(Loc.T("Common_SelectedCount"), SelectedCopyTaskKeys.Count);
    public string CopySelectAllText => Loc.T(CopyTasks.Count > 0 && CopyTasks.All(t => SelectedCopyTaskKeys.Contains(t.Key)) ? "Common_DeselectAll" : "Common_SelectAll");

    /// <summary>
    /// Evaluated anew on each use, so it always reflects the current rows and keys.
    /// </summary>
    private IEnumerable<CopyTask> SelectedCopyTasks => CopyTasks.Where(t => SelectedCopyTaskKeys.Contains(t.Key));

    public void NotifyCopySelectionChanged()
    {
        OnPropertyChanged(nameof(HasCopySelection));
        OnPropertyChanged(nameof(HasSelectedPausedCopyTasks));
        OnPropertyChanged(nameof(HasSelectedRunningCopyTasks));
        OnPropertyChanged(nameof(CopySelectionText));
        OnPropertyChanged(nameof(CopySelectAllText));
    }

    private async Task LoadCopyTasksAsync()
    {
        var tasks = await _grpc.GetCopyTasksAsync();
        // Copy tasks aren't paged; the whole list is merged by Key and the selection is pruned to
        // it.
        Merge(CopyTasks, tasks, t => t.Key);
        SelectedCopyTaskKeys.IntersectWith(CopyTasks.Select(t => t.Key));
        foreach (var task in CopyTasks)
            task.IsSelected = SelectedCopyTaskKeys.Contains(task.Key);
        OnPropertyChanged(nameof(HasNoCopyTasks));
        OnPropertyChanged(nameof(HasCompletedCopyTasks));
        NotifyCopySelectionChanged();
        SelectionRestoreNeeded?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void ToggleSelectAllCopyTasks()
    {
        if (CopyTasks.All(t => SelectedCopyTaskKeys.Contains(t.Key)))
            SelectedCopyTaskKeys.Clear();
        else
            SelectedCopyTaskKeys.UnionWith(CopyTasks.Select(t => t.Key));
        foreach (var task in CopyTasks)
            task.IsSelected = SelectedCopyTaskKeys.Contains(task.Key);
        NotifyCopySelectionChanged();
        SelectionRestoreNeeded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Pauses a running task, resumes a paused one.</summary>
    [RelayCommand]
    private async Task ToggleCopyTaskAsync(CopyTask? task)
    {
        // Sending !IsPaused asks the engine to pause a running task and resume a paused one.
        if (task is not null && await _grpc.PauseCopyTaskAsync(task.SourcePath, task.DestPath, !task.IsPaused))
            await LoadCopyTasksAsync();
    }

    [RelayCommand]
    private async Task RestartCopyTaskAsync(CopyTask? task)
    {
        if (task is not null && await _grpc.RestartCopyTaskAsync(task.SourcePath, task.DestPath))
            await LoadCopyTasksAsync();
    }

    public async Task CancelCopyTaskAsync(CopyTask task)
    {
        if (await _grpc.CancelCopyTaskAsync(task.SourcePath, task.DestPath))
            await LoadCopyTasksAsync();
    }

    public async Task RemoveCopyTaskAsync(CopyTask task)
    {
        if (await _grpc.RemoveCopyTasksAsync([task.Key]))
            await LoadCopyTasksAsync();
    }

    public async Task RemoveSelectedCopyTasksAsync()
    {
        if (await _grpc.RemoveCopyTasksAsync([.. SelectedCopyTaskKeys]))
        {
            SelectedCopyTaskKeys.Clear();
            await LoadCopyTasksAsync();
        }
    }

    public async Task RemoveAllCopyTasksAsync()
    {
        if (await _grpc.RemoveAllCopyTasksAsync())
        {
            SelectedCopyTaskKeys.Clear();
            await LoadCopyTasksAsync();
        }
    }

    [RelayCommand]
    private async Task PauseSelectedCopyTasksAsync()
    {
        if (await _grpc.PauseCopyTasksAsync([.. SelectedCopyTaskKeys], pause: true))
            await LoadCopyTasksAsync();
    }

    [RelayCommand]
    private async Task ResumeSelectedCopyTasksAsync()
    {
        if (await _grpc.ResumeCopyTasksAsync([.. SelectedCopyTaskKeys]))
            await LoadCopyTasksAsync();
    }

    [RelayCommand]
    private async Task RestartSelectedCopyTasksAsync()
    {
        // The tasks are copied into a list first, so the loop doesn't enumerate CopyTasks across
        // awaits while a poll may be merging it. Each restart's result is ignored, and one reload
        // follows.
        foreach (var task in SelectedCopyTasks.ToList())
            await _grpc.RestartCopyTaskAsync(task.SourcePath, task.DestPath);
        await LoadCopyTasksAsync();
    }

    [RelayCommand]
    private async Task PauseAllCopyTasksAsync()
    {
        if (await _grpc.PauseAllCopyTasksAsync(pause: true))
            await LoadCopyTasksAsync();
    }

    [RelayCommand]
    private async Task ResumeAllCopyTasksAsync()
    {
        // Resuming everything uses the same engine call as pausing, with pause set to false.
        if (await _grpc.PauseAllCopyTasksAsync(pause: false))
            await LoadCopyTasksAsync();
    }

    [RelayCommand]
    private async Task RestartAllCopyTasksAsync()
    {
        // Only tasks that are no longer active are restarted; running and paused tasks are
        // skipped.
        foreach (var task in CopyTasks.Where(t => !t.IsActive).ToList())
            await _grpc.RestartCopyTaskAsync(task.SourcePath, task.DestPath);
        await LoadCopyTasksAsync();
    }

    [RelayCommand]
    private async Task ClearCompletedCopyTasksAsync()
    {
        if (await _grpc.RemoveCompletedCopyTasksAsync())
            await LoadCopyTasksAsync();
    }

    /// <summary>Whether a copy task's error list is open; kept here because rows are rebuilt.</summary>
    public bool AreCopyTaskErrorsExpanded(string key) => _expandedCopyErrors.Contains(key);

    /// <summary>
    /// Adding a key that is already there, or removing one that is absent, changes nothing, so
    /// repeated toggles are harmless.
    /// </summary>
    public void SetCopyTaskErrorsExpanded(string key, bool expanded)
    {
        if (expanded) _expandedCopyErrors.Add(key);
        else _expandedCopyErrors.Remove(key);
    }

    // ---------- downloads ----------

    /// <summary>The tab lists the engine's downloads and the local ones; empty only when both are.</summary>
    public bool ShowDownloadsEmptyState => Downloads.Count == 0 && LocalDownloads.IsEmpty;

    private async Task LoadDownloadsAsync()
    {
        var result = await _grpc.GetDownloadListAsync();
        // Downloads aren't paged; the download speed shown on the page comes from this same reply.
        Merge(Downloads, result.Files, d => d.FilePath);
        DownloadSpeed = result.GlobalSpeedFormatted;
        OnPropertyChanged(nameof(ShowDownloadsEmptyState));
    }

    /// <summary>
    /// The speed labels depend on these fields, so each change raises the matching label.
    /// </summary>
    partial void OnDownloadSpeedChanged(string value) => OnPropertyChanged(nameof(DownloadSpeedLabel));

    partial void OnUploadSpeedChanged(string value) => OnPropertyChanged(nameof(UploadSpeedLabel));
}
