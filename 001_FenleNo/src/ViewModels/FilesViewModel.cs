/*
 * Lists a folder of the engine and lets the user browse, filter, sort and select its entries. A
 * navigation call sets CurrentPath and then reloads, and the reload streams entries from
 * GetSubFilesAsync into Files. ApplyFilterAndSort then builds FilteredFiles, which the selection,
 * gallery and summary texts are drawn from. Loads share _loadCts so that only the newest one
 * updates the busy state, and PendingRevealName carries a name from the caller through the next
 * load. Changes raised by AppState.FileSystemChanged and successful file operations reload the
 * shown folder.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;

namespace FenleNo.ViewModels;

/// <summary>Which kinds of files the Files page shows.</summary>
public enum FileTypeFilter
{
    /// <summary>
    /// MatchesFilter's default arm returns true, so All lets every kind through.
    /// </summary>
    All,
    Images,
    Videos,
    Audio,
    Documents,
    Archives,
}

/// <summary>
/// Name adds no comparison of its own; ApplyFilterAndSort falls back to the name for every option
/// whenever the chosen key ties.
/// </summary>
public enum FileSortOption
{
    Name,
    Date,
    Size,
    Type,
}

/// <summary>
/// Descending negates the whole comparison except the folders-first rule, which is applied before
/// the negation.
/// </summary>
public enum FileSortOrder
{
    Ascending,
    Descending,
}

public enum FileViewMode
{
    List,
    Grid,
    Gallery,
    Column,
}

/// <summary>Thumbnail size steps of the gallery slider.</summary>
public enum GalleryImageSize
{
    Small,
    Medium,
    Large,
    ExtraLarge,
}

/// <summary>
/// The Files page's folder browser: lists a folder of the engine (GetSubFiles), keeps the
/// back/forward/up history, filters the listing by kind and by typed text, sorts it (folders
/// first), tracks the selection and runs the simple file operations.
/// </summary>
public partial class FilesViewModel : ObservableObject
{
    /// <summary>
    /// NavigateToPathAsync maps a null or empty path to this, and CanGoUp and the root visibilities
    /// compare CurrentPath against it.
    /// </summary>
    public const string RootPath = "/";

    /// <summary>Items per gallery page the settings offer.</summary>
    public static readonly int[] GalleryPageSizeOptions = [50, 100, 200, 500];

    private readonly GrpcClientService _grpc;
    private readonly AppState _appState;
    /// <summary>
    /// _back gets the old path on each navigation or forward step, and _forward gets it on each
    /// back step. A fresh navigation clears _forward, so forward history only survives pure
    /// back/forward moves.
    /// </summary>
    private readonly Stack<string> _back = new();
    private readonly Stack<string> _forward = new();
    /// <summary>
    /// Marks the newest load. Each load swaps in its own source and compares it in its finally
    /// block, so an older load finishing late cannot clear IsBusy.
    /// </summary>
    private CancellationTokenSource? _loadCts;

    public FilesViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _appState = App.Services.GetRequiredService<AppState>();
        // From this point a change reported by AppState can reload whatever folder is shown.
        _appState.FileSystemChanged += OnFileSystemChanged;
    }

    /// <summary>Every entry of the current folder, as listed.</summary>
    public ObservableCollection<FileItem> Files { get; } = new();

    /// <summary>The entries shown: <see cref="Files"/> filtered and sorted.</summary>
    public ObservableCollection<FileItem> FilteredFiles { get; } = new();

    /// <summary>
    /// SyncSelection and ClearSelection replace this collection wholesale. DeleteFileAsync removes
    /// single entries from it.
    /// </summary>
    public ObservableCollection<FileItem> SelectedFiles { get; } = new();

    /// <summary>Asks the page to bring an entry into view (after a reveal hint or a jump).</summary>
    public event EventHandler<FileItem>? RevealRequested;

    /// <summary>
    /// A change runs OnCurrentPathChanged, which refreshes the up/root flags and may clear the
    /// filter text.
    /// </summary>
    [ObservableProperty]
    private string _currentPath = RootPath;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string _errorMessage = "";

    public bool HasError => ErrorMessage.Length > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSuccessMessage))]
    private string _successMessage = "";

    public bool HasSuccessMessage => SuccessMessage.Length > 0;

    /// <summary>Name to reveal once the folder is listed; set from AppState.FilesRevealName.</summary>
    public string PendingRevealName { get; private set; } = "";

    /// <summary>
    /// Every selection change resets this to null, so an item being inspected is let go when the
    /// list's selection moves.
    /// </summary>
    [ObservableProperty] private FileItem? _inspectedFile;
    [ObservableProperty] private bool _showInspector;
    [ObservableProperty] private FileItem? _focusedFile;
    [ObservableProperty] private FileItem? _lastClickedFile;
    [ObservableProperty] private bool _isSelectionMode;

    public int GalleryPageSize { get; set; } = GallerySettings.DefaultPageSize;

    // ---------- navigation ----------

    public bool CanGoBack => _back.Count > 0;
    public bool CanGoForward => _forward.Count > 0;
    public bool CanGoUp => CurrentPath != RootPath;
    /// <summary>
    /// Both visibilities come from CanGoUp, so at "/" only the root view shows and elsewhere only
    /// the folder view shows.
    /// </summary>
    public Visibility AtRootVisibility => CanGoUp ? Visibility.Collapsed : Visibility.Visible;
    public Visibility NotAtRootVisibility => CanGoUp ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>The parent of a path: "/a/b" gives "/a", "/a" gives "/".</summary>
    public static string ParentOf(string path)
    {
        // Example: "/a/b/" trims to "/a/b", the last slash is at 2, and the result is "/a". For
        // "/a" the cut is at 0, and for "/" or "a" it is -1; both give the root.
        var trimmed = path.TrimEnd('/');
        int cut = trimmed.LastIndexOf('/');
        return cut <= 0 ? RootPath : trimmed[..cut];
    }

    /// <summary>
    /// Opens the Files page's start folder: a pending AppState.FilesInitialPath (read once, with
    /// the name to reveal in it) or the current folder.
    /// </summary>
    public async Task LoadFilesAsync()
    {
        // Clearing both AppState values before navigating means a later LoadFilesAsync will not
        // jump back to the same folder.
        var initial = _appState.FilesInitialPath;
        if (!string.IsNullOrEmpty(initial))
        {
            _appState.FilesInitialPath = "";
            PendingRevealName = _appState.FilesRevealName;
            _appState.FilesRevealName = "";
            await NavigateToPathAsync(initial);
            return;
        }
        await LoadCurrentFolderAsync();
    }

    public async Task NavigateToPathAsync(string path)
    {
        // A target equal to CurrentPath leaves the history alone but still reloads, so this also
        // serves as a refresh.
        var target = string.IsNullOrEmpty(path) ? RootPath : path;
        if (target != CurrentPath)
        {
            _back.Push(CurrentPath);
            _forward.Clear();
            CurrentPath = target;
        }
        await LoadCurrentFolderAsync();
    }

    public Task NavigateToFolderAsync(FileItem folder) => NavigateToPathAsync(folder.Path);

    public async Task GoBackAsync()
    {
        // With an empty history this does nothing, so it is safe to call when CanGoBack is false.
        if (_back.Count == 0) return;
        _forward.Push(CurrentPath);
        CurrentPath = _back.Pop();
        await LoadCurrentFolderAsync();
    }

    public async Task GoForwardAsync()
    {
        if (_forward.Count == 0) return;
        _back.Push(CurrentPath);
        CurrentPath = _forward.Pop();
        await LoadCurrentFolderAsync();
    }

    /// <summary>
    /// At the root there is no parent, so this returns a completed task without reloading.
    /// </summary>
    public Task GoUpAsync() => CanGoUp ? NavigateToPathAsync(ParentOf(CurrentPath)) : Task.CompletedTask;

    public Task GoToRootAsync() => NavigateToPathAsync(RootPath);

    [RelayCommand]
    public Task RefreshAsync() => LoadCurrentFolderAsync();

    partial void OnCurrentPathChanged(string value)
    {
        OnPropertyChanged(nameof(CanGoUp));
        OnPropertyChanged(nameof(AtRootVisibility));
        OnPropertyChanged(nameof(NotAtRootVisibility));
        OnPropertyChanged(nameof(HasCloudContext));
        // Unless StickyFilter is set, typed filter text is dropped on every folder change, and
        // that change re-runs ApplyFilterAndSort through OnFilterTextChanged.
        if (!StickyFilter)
            FilterText = "";
    }

    /// <summary>Lists the current folder; a newer load cancels an older one still streaming.</summary>
    public async Task LoadCurrentFolderAsync()
    {
        // Cancelling first makes an older stream stop. Its catch then sees its own token cancelled
        // and swallows the exception without touching Files or the error.
        _loadCts?.Cancel();
        var cts = new CancellationTokenSource();
        _loadCts = cts;
        IsBusy = true;
        ErrorMessage = "";
        try
        {
            // The whole stream is collected before Files is cleared, so a load cancelled midway
            // leaves the previous listing in place.
            var listed = new List<FileItem>();
            await foreach (var file in _grpc.GetSubFilesAsync(CurrentPath, cts.Token))
                listed.Add(file);

            Files.Clear();
            foreach (var file in listed)
                Files.Add(file);
            // The selection is cleared before filtering because the old selected items belong to
            // the previous listing.
            ClearSelection();
            ApplyFilterAndSort();

            await RefreshAvailableTextAsync(CurrentPath);

            // The hint is consumed even when no match is found. The search is in FilteredFiles, so
            // a name the kind or text filter hides is neither selected nor revealed.
            if (PendingRevealName.Length > 0)
            {
                var name = PendingRevealName;
                PendingRevealName = "";
                if (FilteredFiles.FirstOrDefault(f => f.Name == name) is { } match)
                {
                    SelectSingle(match);
                    RevealRequested?.Invoke(this, match);
                }
            }
        }
        // A newer load cancelled this one; gRPC reports that as an RpcException (Cancelled).
        catch (Exception) when (cts.IsCancellationRequested) { }
        catch (Exception ex)
        {
            // On failure the listing is emptied and the gRPC status detail is shown rather than
            // the exception text when the error is an RpcException.
            App.LogException(ex);
            Files.Clear();
            ApplyFilterAndSort();
            SetError(ex is Grpc.Core.RpcException rpc ? rpc.Status.Detail : ex.Message);
        }
        finally
        {
            // The navigation flags are raised on every path, including cancelled loads, because
            // the history stacks change before the load starts.
            if (_loadCts == cts)
                IsBusy = false;
            NotifyNavigation();
        }
    }

    private void NotifyNavigation()
    {
        OnPropertyChanged(nameof(CanGoBack));
        OnPropertyChanged(nameof(CanGoForward));
        OnPropertyChanged(nameof(CanGoUp));
    }

    /// <summary>
    /// Example: with CurrentPath "/a", a change at "/a/x.txt" matches through ParentOf and a change
    /// at "/a/" matches through trimming. A change at "/b/x.txt" is ignored. The reload is not
    /// awaited.
    /// </summary>
    private void OnFileSystemChanged(object? sender, string path)
    {
        // An unspecified path or a change in the shown folder reloads it.
        if (path.Length == 0 || path.TrimEnd('/') == CurrentPath.TrimEnd('/') || ParentOf(path) == CurrentPath)
            _ = LoadCurrentFolderAsync();
    }

    // ---------- filter and sort ----------

    [ObservableProperty]
    private FileTypeFilter _fileFilter = FileTypeFilter.All;

    [ObservableProperty]
    private string _filterText = "";

    [ObservableProperty]
    private FileSortOption _sortOption = FileSortOption.Name;

    [ObservableProperty]
    private FileSortOrder _sortOrder = FileSortOrder.Ascending;

    public bool HasFilterText => FilterText.Length > 0;
    public bool IsFilterAll => FileFilter == FileTypeFilter.All;
    public bool IsFilterImages => FileFilter == FileTypeFilter.Images;
    public bool IsFilterVideos => FileFilter == FileTypeFilter.Videos;
    public bool IsFilterAudio => FileFilter == FileTypeFilter.Audio;
    public bool IsFilterDocuments => FileFilter == FileTypeFilter.Documents;
    public bool IsFilterArchives => FileFilter == FileTypeFilter.Archives;

    public bool IsSortName => SortOption == FileSortOption.Name;
    public bool IsSortDate => SortOption == FileSortOption.Date;
    public bool IsSortSize => SortOption == FileSortOption.Size;
    public bool IsSortType => SortOption == FileSortOption.Type;
    public bool IsSortAscending => SortOrder == FileSortOrder.Ascending;
    public bool IsSortDescending => SortOrder == FileSortOrder.Descending;

    /// <summary>
    /// Only the column that is sorted on gets a glyph, one for ascending and another for
    /// descending; the other columns get an empty string.
    /// </summary>
    private string SortGlyph(FileSortOption option)
        => SortOption != option ? "" : IsSortAscending ? "\uE70E" : "\uE70D";

    public string NameSortGlyph => SortGlyph(FileSortOption.Name);
    public string DateSortGlyph => SortGlyph(FileSortOption.Date);
    public string SizeSortGlyph => SortGlyph(FileSortOption.Size);
    public string TypeSortGlyph => SortGlyph(FileSortOption.Type);

    public void SetFileFilter(FileTypeFilter filter) => FileFilter = filter;

    public void ClearFilterText() => FilterText = "";

    public void SetSortOption(FileSortOption option) => SortOption = option;

    public void SetSortOrder(FileSortOrder order) => SortOrder = order;

    partial void OnFileFilterChanged(FileTypeFilter value)
    {
        // All six flags are raised because any of them may have flipped, then the listing is
        // rebuilt for the new kind.
        foreach (var name in new[] { nameof(IsFilterAll), nameof(IsFilterImages), nameof(IsFilterVideos),
                                     nameof(IsFilterAudio), nameof(IsFilterDocuments), nameof(IsFilterArchives) })
            OnPropertyChanged(name);
        ApplyFilterAndSort();
    }

    partial void OnFilterTextChanged(string value)
    {
        OnPropertyChanged(nameof(HasFilterText));
        ApplyFilterAndSort();
    }

    partial void OnSortOptionChanged(FileSortOption value) => OnSortChanged();

    partial void OnSortOrderChanged(FileSortOrder value) => OnSortChanged();

    private void OnSortChanged()
    {
        // Every flag, glyph, column label and the sort label can change with either the key or the
        // order, so both handlers share this list.
        foreach (var name in new[] { nameof(IsSortName), nameof(IsSortDate), nameof(IsSortSize), nameof(IsSortType),
                                     nameof(IsSortAscending), nameof(IsSortDescending), nameof(NameSortGlyph),
                                     nameof(DateSortGlyph), nameof(SizeSortGlyph), nameof(TypeSortGlyph),
                                     nameof(NameColumnA11y), nameof(TypeColumnA11y), nameof(SizeColumnA11y),
                                     nameof(ModifiedColumnA11y), nameof(SortLabel) })
            OnPropertyChanged(name);
        ApplyFilterAndSort();
    }

    /// <summary>
    /// Whether a file passes the kind filter. Folders always pass, so the filter holds while
    /// browsing into them.
    /// </summary>
    public static bool MatchesFilter(FileItem file, FileTypeFilter filter) => file.IsDirectory || filter switch
    {
        FileTypeFilter.Images => file.Kind == FileKind.Image,
        FileTypeFilter.Videos => file.Kind == FileKind.Video,
        FileTypeFilter.Audio => file.Kind == FileKind.Audio,
        FileTypeFilter.Documents => file.Kind is FileKind.Document or FileKind.Pdf or FileKind.Text or FileKind.Book,
        FileTypeFilter.Archives => file.Kind == FileKind.Archive,
        _ => true,
    };

    private void ApplyFilterAndSort()
    {
        // The text is trimmed and matched as a culture-aware, case-insensitive substring of the
        // name. Whitespace-only text therefore filters nothing.
        var text = FilterText.Trim();
        IEnumerable<FileItem> shown = Files.Where(f => MatchesFilter(f, FileFilter)
            && (text.Length == 0 || f.Name.Contains(text, StringComparison.CurrentCultureIgnoreCase)));

        Comparison<FileItem> compare = SortOption switch
        {
            FileSortOption.Date => (a, b) => Nullable.Compare(a.ModifiedTime, b.ModifiedTime),
            FileSortOption.Size => (a, b) => a.Size.CompareTo(b.Size),
            FileSortOption.Type => (a, b) => string.Compare(a.Extension, b.Extension, StringComparison.OrdinalIgnoreCase),
            _ => (a, b) => 0,
        };
        // Files is never reordered; sorting works on a copy, and FilteredFiles is rebuilt from it.
        var sorted = shown.ToList();
        sorted.Sort((a, b) =>
        {
            // Folders come first whatever the order; ties fall back to the name.
            if (a.IsDirectory != b.IsDirectory) return a.IsDirectory ? -1 : 1;
            // Example: sorting by size descending with files of 10 and 20 bytes gives compare -1,
            // which is negated to 1, so the 20-byte file comes first. Equal sizes fall back to the
            // name, also reversed.
            int result = compare(a, b);
            if (result == 0) result = string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
            return IsSortDescending ? -result : result;
        });

        FilteredFiles.Clear();
        foreach (var file in sorted)
            FilteredFiles.Add(file);
        // The gallery page and listing state are refreshed after each rebuild because both read
        // FilteredFiles.
        RefreshGalleryPage();
        NotifyListingState();
    }

    /// <summary>A listed folder that shows nothing (an error shows instead of it).</summary>
    public bool IsEmpty => !IsBusy && !HasError && FilteredFiles.Count == 0;

    public string SummaryText => string.Format(Loc.T("Files_ItemCount"), FilteredFiles.Count);

    /// <summary>
    /// IsEmpty depends on IsBusy, so the busy flag turning off re-raises the empty state.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => NotifyEmptyState();

    // ---------- view mode ----------

    [ObservableProperty]
    private FileViewMode _viewMode = FileViewMode.List;

    public bool IsListMode => ViewMode == FileViewMode.List;
    public bool IsGridMode => ViewMode == FileViewMode.Grid;
    public bool IsGalleryMode => ViewMode == FileViewMode.Gallery;
    public bool IsColumnMode => ViewMode == FileViewMode.Column;

    public void SetViewMode(FileViewMode mode) => ViewMode = mode;

    partial void OnViewModeChanged(FileViewMode value)
    {
        OnPropertyChanged(nameof(IsListMode));
        OnPropertyChanged(nameof(IsGridMode));
        OnPropertyChanged(nameof(IsGalleryMode));
        OnPropertyChanged(nameof(IsColumnMode));
    }

    public void ToggleInspector() => ShowInspector = !ShowInspector;

    // ---------- selection ----------

    public bool HasSelection => SelectedFiles.Count > 0;
    public bool HasSingleSelection => SelectedFiles.Count == 1;
    public string SelectionCountText => string.Format(Loc.T("Common_SelectedCount"), SelectedFiles.Count);

    /// <summary>The item an action applies to: the single selection, else the focused item.</summary>
    public FileItem? ActionTarget => SelectedFiles.Count == 1 ? SelectedFiles[0] : SelectedFiles.Count == 0 ? FocusedFile : null;

    public void SelectSingle(FileItem file) => SyncSelection([file]);

    /// <summary>Takes the list's selection over; the inspector follows it again (a Get info file is let go).</summary>
    public void SyncSelection(IEnumerable<FileItem> files)
    {
        // The input is copied before the clear, so passing SelectedFiles itself or a view of it
        // still works.
        var list = files.ToList();
        SelectedFiles.Clear();
        foreach (var file in list)
            SelectedFiles.Add(file);
        // Only a single-item selection moves the click anchor; a multi-item sync keeps the
        // previous one.
        if (list.Count == 1)
            LastClickedFile = list[0];
        InspectedFile = null;
        NotifySelection();
    }

    public void ClearSelection()
    {
        SelectedFiles.Clear();
        // Unlike SyncSelection, clearing also leaves selection mode. This happens after each load,
        // so a new folder always starts outside it.
        IsSelectionMode = false;
        InspectedFile = null;
        NotifySelection();
    }

    public void SelectAllFiles() => SyncSelection(FilteredFiles);

    public void DeselectAllFiles() => ClearSelection();

    private void NotifySelection()
    {
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(HasSingleSelection));
        OnPropertyChanged(nameof(SelectionCountText));
        OnPropertyChanged(nameof(ActionTarget));
        OnPropertyChanged(nameof(CanDownloadSelection));
        OnPropertyChanged(nameof(StatusText));
        SyncInspectorSelection();
    }

    // ---------- messages ----------

    public void SetError(string message)
    {
        // Setting one message always clears the other, so at most one of HasError and
        // HasSuccessMessage is true.
        SuccessMessage = "";
        ErrorMessage = message;
    }

    public void ShowError(string message) => SetError(message);

    public void SetSuccess(string message)
    {
        ErrorMessage = "";
        SuccessMessage = message;
    }

    public void ShowInfo(string message) => SetSuccess(message);

    // ---------- operations ----------

    public async Task<bool> CreateFolderAsync(string name)
    {
        // On success the folder is reloaded rather than patched, so the new entry takes its place
        // through the normal sort.
        var (ok, error) = await _grpc.CreateFolderAsync(CurrentPath, name);
        if (!ok)
        {
            SetError(error);
            return false;
        }
        await LoadCurrentFolderAsync();
        return true;
    }

    public async Task<bool> RenameAsync(FileItem file, string newName)
    {
        var (ok, error) = await _grpc.RenameFileAsync(file.Path, newName);
        if (!ok)
        {
            SetError(error);
            return false;
        }
        await LoadCurrentFolderAsync();
        return true;
    }

    /// <summary>Deletes one entry (to the recycle bin, or for good); the listing drops it on success.</summary>
    public async Task<(bool Success, string? Message)> DeleteFileAsync(FileItem file, bool permanent)
    {
        // On success the entry is removed locally instead of relisting. On failure nothing is
        // shown here; the error goes back to the caller to report.
        var (ok, error) = await _grpc.DeleteFileAsync(file.Path, permanent);
        if (ok)
        {
            Files.Remove(file);
            SelectedFiles.Remove(file);
            ApplyFilterAndSort();
            NotifySelection();
        }
        return (ok, ok ? null : error);
    }
}
