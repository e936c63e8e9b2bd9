using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.Core.Services;

namespace FenleNo.ViewModels;

/// <summary>
/// What the Files page's binder (Pages/FilesPage.ViewModelBinding.cs) shows beside the listing: the status
/// and free-space texts, the empty state for the case at hand, the column and sort labels, the
/// sticky filter, the search-results banner and what the inspector shows.
/// </summary>
public partial class FilesViewModel
{
    /// <summary>"Loading…" while a folder is listed, else the selection's count (empty without one).</summary>
    public string StatusText => IsBusy ? Loc.T("Common_Loading") : HasSelection ? SelectionCountText : "";

    private SpaceInfo? _space;

    /// <summary>Free and total space where the current folder lies ("" when the engine gives none).</summary>
    public string AvailableText => _space is { TotalSpace: > 0 } space
        ? string.Format(Loc.T("Files_FreeOfTotal"), space.FreeFormatted, space.TotalFormatted)
        : "";

    private async Task RefreshAvailableTextAsync(string path)
    {
        _space = await _grpc.GetSpaceInfoAsync(path);
        OnPropertyChanged(nameof(AvailableText));
    }

    // ---------- empty state ----------

    private bool IsFilteredOut => Files.Count > 0;

    public string EmptyGlyph => IsFilteredOut ? CDEmptyState.Glyphs.NoSearchResults
        : CanGoUp ? CDEmptyState.Glyphs.NoFiles : CDEmptyState.Glyphs.NoCloudAccounts;

    public string EmptyTitle => Loc.T(IsFilteredOut ? "Files_EmptyFilterTitle"
        : CanGoUp ? "Files_EmptyFolderTitle" : "Files_EmptyRootTitle");

    public string EmptyDescription => Loc.T(IsFilteredOut ? "Files_EmptyFilterDescription"
        : CanGoUp ? "Files_EmptyFolderDescription" : "Files_EmptyRootDescription");

    private void NotifyEmptyState()
    {
        foreach (var name in new[] { nameof(IsEmpty), nameof(EmptyGlyph), nameof(EmptyTitle),
                                     nameof(EmptyDescription), nameof(StatusText) })
            OnPropertyChanged(name);
    }

    partial void OnErrorMessageChanged(string value) => NotifyEmptyState();

    // ---------- columns and sort ----------

    private string SortOrderText => Loc.T(IsSortAscending ? "Media_SortAscending" : "Media_SortDescending");

    /// <summary>A column header's accessible name: its label, and the order when the listing is sorted by it.</summary>
    private string ColumnA11y(FileSortOption option, string label) =>
        SortOption == option ? $"{label}, {SortOrderText}" : label;

    public string NameColumnA11y => ColumnA11y(FileSortOption.Name, Loc.T("Files_Name"));
    public string TypeColumnA11y => ColumnA11y(FileSortOption.Type, Loc.T("FileInfo_Type"));
    public string SizeColumnA11y => ColumnA11y(FileSortOption.Size, Loc.T("FileInfo_Size"));
    public string ModifiedColumnA11y => ColumnA11y(FileSortOption.Date, Loc.T("FileInfo_Modified"));

    /// <summary>The sort button's label: the key sorted by and the order.</summary>
    public string SortLabel => SortOption switch
    {
        FileSortOption.Date => Loc.T("FileInfo_Modified"),
        FileSortOption.Size => Loc.T("FileInfo_Size"),
        FileSortOption.Type => Loc.T("FileInfo_Type"),
        _ => Loc.T("Files_Name"),
    } + " · " + SortOrderText;

    // ---------- filter ----------

    /// <summary>Keeps the filter text when another folder opens; otherwise opening a folder clears it.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StickyFilterName))]
    private bool _stickyFilter;

    public string StickyFilterName => Loc.T(StickyFilter ? "Files_StickyFilterOn" : "Files_StickyFilterOff");

    // ---------- what may be done here ----------

    /// <summary>The listing is inside a cloud (the root lists the clouds themselves).</summary>
    public bool HasCloudContext => CanGoUp;

    /// <summary>The folder shown holds search results the engine placed in it.</summary>
    public bool IsServerSearchMode => Files.Any(f => f.IsSearchResult);

    public string SearchBannerText =>
        IsServerSearchMode ? string.Format(Loc.T("Files_SearchResultsIn"), CurrentPath) : "";

    /// <summary>Leaves the search results for the folder shown before them.</summary>
    [RelayCommand]
    private Task ClearServerSearchAsync() => CanGoBack ? GoBackAsync() : GoUpAsync();

    public bool CurrentFolderCanSearch => HasCloudContext && !IsServerSearchMode;

    /// <summary>Nothing is added into search results.</summary>
    public bool CanUseAddMenu => !IsServerSearchMode;

    /// <summary>A selection without a cloud itself in it downloads (folders with every file under them).</summary>
    public bool CanDownloadSelection => HasSelection && SelectedFiles.All(f => !f.IsCloudRoot);

    private void NotifyListingState()
    {
        foreach (var name in new[] { nameof(IsServerSearchMode), nameof(SearchBannerText), nameof(CurrentFolderCanSearch),
                                     nameof(CanUseAddMenu), nameof(CanSelectAll), nameof(SummaryText) })
            OnPropertyChanged(name);
        NotifyEmptyState();
    }

    // ---------- inspector ----------

    /// <summary>What the inspector shows: the file asked about (Get info), else the selection.</summary>
    public ObservableCollection<FileItem> InspectorSelection { get; } = new();

    partial void OnInspectedFileChanged(FileItem? value) => SyncInspectorSelection();

    private void SyncInspectorSelection()
    {
        var shown = InspectedFile is { } file ? [file] : SelectedFiles.ToList();
        if (shown.SequenceEqual(InspectorSelection)) return;
        InspectorSelection.Clear();
        foreach (var item in shown)
            InspectorSelection.Add(item);
    }
}
