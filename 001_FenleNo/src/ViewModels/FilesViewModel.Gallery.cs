using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;

namespace FenleNo.ViewModels;

/// <summary>
/// The gallery view: FilteredFiles shown one page of <see cref="FilesViewModel.GalleryPageSize"/>
/// items at a time, with page cards (previous at the head, next at the tail), the page-jump list
/// and the thumbnail size.
/// </summary>
public partial class FilesViewModel
{
    /// <summary>The page shown, 0-based.</summary>
    public int GalleryPage { get; private set; }

    public int GalleryPageCount => Math.Max(1, (FilteredFiles.Count + GalleryPageSize - 1) / GalleryPageSize);

    public bool HasGalleryPagination => GalleryPageCount > 1;
    public bool HasPrevGalleryPage => GalleryPage > 0;
    public bool HasNextGalleryPage => GalleryPage < GalleryPageCount - 1;

    public string GalleryPageLabel =>
        string.Format(Loc.T("Files_Gallery_PageOfTotal"), GalleryPage + 1, GalleryPageCount);

    /// <summary>What the gallery lists: the page's files between its page cards.</summary>
    public ObservableCollection<object> GalleryPageItems { get; } = new();

    /// <summary>One entry per page for the page-jump list: its number and the items it holds.</summary>
    public IEnumerable<GalleryPageEntry> GalleryPageEntries =>
        Enumerable.Range(0, GalleryPageCount).Select(page => new GalleryPageEntry(
            page,
            (page + 1).ToString(),
            $"{page * GalleryPageSize + 1}–{Math.Min((page + 1) * GalleryPageSize, FilteredFiles.Count)}",
            page == GalleryPage));

    /// <summary>The page holding a file (0 when it is not listed).</summary>
    public int GalleryPageOf(FileItem file) => Math.Max(0, FilteredFiles.IndexOf(file)) / GalleryPageSize;

    public void GoToGalleryPage(int page)
    {
        GalleryPage = Math.Clamp(page, 0, GalleryPageCount - 1);
        RefreshGalleryPage();
    }

    public void NextGalleryPage() => GoToGalleryPage(GalleryPage + 1);

    public void PreviousGalleryPage() => GoToGalleryPage(GalleryPage - 1);

    /// <summary>Refills the page after the listing, filter or sort changed (the page kept where it still exists).</summary>
    private void RefreshGalleryPage()
    {
        GalleryPage = Math.Clamp(GalleryPage, 0, GalleryPageCount - 1);
        GalleryPageItems.Clear();
        if (HasPrevGalleryPage)
            GalleryPageItems.Add(new GalleryPageCard(GalleryPage - 1, GalleryPage, GalleryPageCount, IsNext: false));
        foreach (var file in FilteredFiles.Skip(GalleryPage * GalleryPageSize).Take(GalleryPageSize))
            GalleryPageItems.Add(file);
        if (HasNextGalleryPage)
            GalleryPageItems.Add(new GalleryPageCard(GalleryPage + 1, GalleryPage, GalleryPageCount, IsNext: true));
        OnPropertyChanged(nameof(GalleryPage));
        OnPropertyChanged(nameof(HasGalleryPagination));
        OnPropertyChanged(nameof(HasPrevGalleryPage));
        OnPropertyChanged(nameof(HasNextGalleryPage));
        OnPropertyChanged(nameof(GalleryPageLabel));
    }

    // ---------- thumbnail size ----------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GalleryColumnWidthValue))]
    private GalleryImageSize _gallerySize = GalleryImageSize.Medium;

    /// <summary>The gallery panel's column width for the size step.</summary>
    public double GalleryColumnWidthValue => GallerySize switch
    {
        GalleryImageSize.Small => 140,
        GalleryImageSize.Large => 280,
        GalleryImageSize.ExtraLarge => 400,
        _ => 200,
    };

    public void SetGallerySize(GalleryImageSize size) =>
        GallerySize = Enum.IsDefined(size) ? size : GalleryImageSize.Medium;

    // ---------- selection by click ----------

    /// <summary>
    /// A tap on a gallery tile, as a list view takes it: Ctrl toggles the tile, Shift selects the
    /// run from the last clicked tile, a plain tap selects the tile alone.
    /// </summary>
    public void HandleGalleryClick(FileItem file, bool ctrl, bool shift)
    {
        FocusedFile = file;
        if (shift && LastClickedFile is { } anchor && FilteredFiles.IndexOf(anchor) is var from and >= 0)
        {
            int to = FilteredFiles.IndexOf(file);
            var run = FilteredFiles.Skip(Math.Min(from, to)).Take(Math.Abs(to - from) + 1).ToList();
            SyncSelection(ctrl ? SelectedFiles.Union(run) : run);
            LastClickedFile = anchor;
            return;
        }
        if (ctrl)
        {
            var selection = SelectedFiles.ToList();
            if (!selection.Remove(file))
                selection.Add(file);
            SyncSelection(selection);
        }
        else
        {
            SyncSelection([file]);
        }
        LastClickedFile = file;
    }
}
