using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.System;
using Windows.UI.Core;
using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.ViewModels;
using GalleryImageSize = FenleNo.ViewModels.GalleryImageSize;
using Loc = FenleNo.Core.Services.Loc;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.Pages;

public sealed partial class FilesPage : Page
{
#if false // duplicate: the offline download into the current folder stands in FilesPage.Dialogs.cs (OnOfflineDownload: OfflineDownloadDialog)
    private async void OfflineDownload_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.ActionTarget is { } folder && await ViewModel.StartOfflineDownloadAsync(folder))
        {
            ViewModel.ShowInfo(Loc.T("State_OfflineDownloadStarted"));
        }
    }
#endif

    private async void SharedLink_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.ActionTarget is not { } file)
        {
            return;
        }

        var url = await ViewModel.CreateDownloadLinkAsync(file);
        if (url is null)
        {
            ViewModel.ShowError(Loc.T("State_SaveFailed"));
            return;
        }

        FileActionHelper.CopyToClipboard(url);
        ViewModel.ShowInfo(Loc.T("State_SharedLinkCopied"));
        // The link is copied before the browser opens, so it stays on the clipboard even if
        // opening the browser fails.
        await FenleNo.Core.Services.FileActionHelper.OpenInBrowserAsync(url);
    }

    private async void ManageOfflineDownloads_Click(object sender, RoutedEventArgs e)
    {
        // The returned page is unused; the call only has to finish before the settings page is
        // opened.
        _ = await App.EnsurePageAsync(PageKind.Credentials);

        if (App.CurrentWindow is not MainWindow window)
        {
            return;
        }

        window.NavigateToSettings();
        // Gives navigation a moment to set CurrentContent; if the settings page is not in place
        // yet, the offline list is just not shown.
        await Task.Delay(50);

        if (Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<NavigationService>(App.Services).CurrentContent is SettingsPage settingsPage)
        {
            settingsPage.ShowOfflineDownloads();
        }
    }

    private async void Search_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.ActionTarget is not { } folder)
        {
            return;
        }

        var search = await SearchForDialog.CreateAsync(App.CloudService);
        if (ContentDialogLifecycle.IsDisallowed(XamlRoot))
        {
            return;
        }

        var main = App.CurrentWindow as MainWindow;
        // Runs from inside the search dialog when it meets a locked folder; returns true only
        // after the unlock succeeded and the view model has reloaded.
        search.UnlockHandler = async () =>
        {
            if (ContentDialogLifecycle.IsDisallowed(XamlRoot))
            {
                return false;
            }

            // Only one content dialog can be shown at a time, so a second one is refused while
            // another is open.
            var dialogs = main?.Dialogs;
            if (dialogs is null || dialogs.IsOpen)
            {
                return false;
            }

            var unlock = await dialogs.ShowUnlockPasswordAsync(folder.Name);
            if (ContentDialogLifecycle.IsDisallowed(XamlRoot))
            {
                return false;
            }

            if (!unlock.Unlocked)
            {
                // When the unlock fails, Path carries the message to show; an empty or blank one
                // means the user cancelled, so nothing is reported.
                if (!string.IsNullOrWhiteSpace(unlock.Path))
                {
                    ViewModel.ShowError(unlock.Path);
                }
                return false;
            }

            await ViewModel.AfterUnlockAsync(folder.Path);
            return true;
        };

        await ViewModel.ShowDialogAsync(search);

        // The dialog can outlive the page's XamlRoot; once dialogs are disallowed, opening a
        // result would act on a torn-down page.
        if (ContentDialogLifecycle.IsDisallowed(XamlRoot))
        {
            return;
        }

        if (search.SelectedItem is { } item)
        {
            await ViewModel.OpenSearchResultAsync(item);
        }
    }

    private async void DownloadSelection_Click(object sender, RoutedEventArgs e)
    {
        // Copies the selection first, since downloading, moving or deleting can change
        // SelectedFiles while the call is still running.
        await DownloadAsync([.. ViewModel.SelectedFiles]);
    }

    private async void MoveCopySelection_Click(object sender, RoutedEventArgs e)
    {
        await ResolveTransferConflictAsync([.. ViewModel.SelectedFiles]);
    }

    private async void RenameSelection_Click(object sender, RoutedEventArgs e)
    {
        // Rename works on exactly one item; an empty or multiple selection is ignored.
        if (ViewModel.SelectedFiles.Count != 1)
        {
            return;
        }

        await RenameFileAsync(ViewModel.SelectedFiles[0]);
    }

    private async void DeleteSelection_Click(object sender, RoutedEventArgs e)
    {
        await DeleteAsync([.. ViewModel.SelectedFiles], preferPermanent: false);
    }

    private void SelectionActions_Click(object sender, RoutedEventArgs e)
    {
        // The context menu of the selection: its actions apply to every selected item (BatchOrSelf).
        if (ViewModel.SelectedFiles.FirstOrDefault() is { } file)
        {
            BuildContextMenu(file).ShowAt((FrameworkElement)sender);
        }
    }

    private void ListMode_Checked(object sender, RoutedEventArgs e) => SwitchViewMode(FileViewMode.List);

    private void GridMode_Checked(object sender, RoutedEventArgs e) => SwitchViewMode(FileViewMode.Grid);

    private void GalleryMode_Checked(object sender, RoutedEventArgs e) => SwitchViewMode(FileViewMode.Gallery);

    private void ColumnMode_Checked(object sender, RoutedEventArgs e) => SwitchViewMode(FileViewMode.Column);

    /// Switches the view mode and reveals the current action target in the new layout.
    private void SwitchViewMode(FileViewMode mode)
    {
        // Captured before SetViewMode, which may change or clear the selection the target comes
        // from.
        var target = ViewModel.ActionTarget;
        ViewModel.SetViewMode(mode);

        if (mode == FileViewMode.Column)
        {
            // Column mode rebuilds its own path and selects the target by name; "" selects
            // nothing. The task is not awaited so the toggle returns at once.
            _ = Columns.NavigateToAsync(ViewModel.CurrentPath, target?.Name ?? "");
            return;
        }

        if (target is null)
        {
            return;
        }

        // Gallery shows one page at a time, so the page holding the target is opened first;
        // otherwise it could not be revealed.
        ViewModel.GoToGalleryPage(ViewModel.GalleryPageOf(target));
        RevealItem(target);
    }

    private void GallerySizeSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // The slider value is a double; rounding maps it to the nearest GalleryImageSize member,
        // so 1.6 becomes 2.
        ViewModel.SetGallerySize((GalleryImageSize)Math.Round(e.NewValue));
    }

    /// A thumbnail has opened. Re-measure the gallery panel once per queue cycle.
    private void GalleryThumb_ImageOpened(object sender, RoutedEventArgs e)
    {
        if (_galleryRemeasureQueued)
        {
            return;
        }

        _galleryRemeasureQueued = true;
        DispatcherQueue?.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
        {
            // Cleared before measuring so a thumbnail opening during or after this pass can queue
            // the next one.
            _galleryRemeasureQueued = false;
            GalleryPanel?.InvalidateMeasure();
        });
    }

    /// Passes the Ctrl and Shift state on with the tapped item.
    private void GalleryItem_Tapped(object sender, TappedRoutedEventArgs e)
    {
        var file = ResolveItem(e.OriginalSource);
        if (file is null)
        {
            ViewModel.ClearSelection();
            return;
        }

        // The modifiers are read at tap time so Ctrl toggles and Shift extends the selection, as a
        // list view does.
        ViewModel.HandleGalleryClick(file, IsDown(VirtualKey.Control), IsDown(VirtualKey.Shift));
        // Marked handled so the background handler does not also treat this tap as a deselect.
        e.Handled = true;
    }

    private async void GalleryPlay_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: FileItem file })
        {
            await OpenAsync(file);
        }
    }

    /// Background tap: deselect. Taps on an item or on the page-card strip are
    /// ignored so paging doesn't trigger a deselect.
    private void GalleryBackground_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (ResolveItem(e.OriginalSource) is not null)
        {
            return;
        }

        if (e.OriginalSource is DependencyObject source && IsPageCardHit(source))
        {
            return;
        }

        ViewModel.ClearSelection();
    }

    private static bool IsPageCardHit(DependencyObject element)
    {
        while (element is not null)
        {
            // Walks up from the hit element because the tap usually lands on a child inside the
            // card's template.
            if (element is FrameworkElement { DataContext: GalleryPageCard })
            {
                return true;
            }

            element = VisualTreeHelper.GetParent(element);
        }

        return false;
    }

    private void GalleryPrevPage_Click(object sender, RoutedEventArgs e) => TurnPage(next: false);

    private void GalleryNextPage_Click(object sender, RoutedEventArgs e) => TurnPage(next: true);

    private void GalleryPageCard_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: GalleryPageCard card })
        {
            return;
        }

        ViewModel.GoToGalleryPage(card.TargetPage);
        ScrollGalleryToTop();
    }

    private void TurnPage(bool next)
    {
        if (next)
        {
            ViewModel.NextGalleryPage();
        }
        else
        {
            ViewModel.PreviousGalleryPage();
        }

        ScrollGalleryToTop();
    }

    private void ScrollGalleryToTop()
    {
        GalleryScroller.ChangeView(null, 0, null, disableAnimation: true);
    }

    /// Rebuilds the page-jump flyout each time it opens so it lists label + range and
    /// marks the current page.
    private void GalleryPageFlyout_Opening(object? sender, object e)
    {
        // Items are rebuilt on every open so the checked entry follows the current page and the
        // list follows the current page count.
        GalleryPageFlyout.Items.Clear();
        foreach (var entry in ViewModel.GalleryPageEntries)
        {
            var item = new ToggleMenuFlyoutItem
            {
                Text = entry.Label + "    " + entry.Range,
                IsChecked = entry.IsCurrent
            };
            AutomationProperties.SetName(item, entry.Label + ", " + entry.Range);
            // Copied into a local so each item's click handler keeps its own page number.
            var target = entry.Page;
            item.Click += (_, _) =>
            {
                ViewModel.GoToGalleryPage(target);
                ScrollGalleryToTop();
            };
            GalleryPageFlyout.Items.Add(item);
        }
    }

    /// Requests the preview image for a media tile as it loads; tiles without a
    /// preview source that need one get a generated thumbnail requested instead.
    private void MediaTile_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: FileItem file })
        {
            // A non-empty preview URL takes precedence; the generated thumbnail is only asked for
            // when there is none.
            if (file.PreviewSourceUrl.Length > 0)
            {
                App.Services.GetRequiredService<PreviewImageLoader>().Request(file);
            }
            else if (file.NeedsGeneratedThumbnail)
            {
                App.Services.GetRequiredService<VideoThumbnailService>().Request(file);
            }
        }
    }

    private async void Columns_FileOpened(object? sender, MillerColumnsView.FileOpenedEventArgs e)
        => await OpenAsync(e.File, e.Siblings);

    private void Columns_SelectionChanged(object? sender, FileItem? file)
    {
        if (file is null)
        {
            ViewModel.ClearSelection();
        }
        else
        {
            ViewModel.SelectSingle(file);
        }
    }

    private async Task<string?> Columns_ResolveFolder(FileItem folder)
    {
        if (!ViewModel.ShouldPromptUnlock(folder))
        {
            return folder.Path;
        }

        // A null result means the prompt itself could not run; the column stays put.
        if (await PromptUnlockEncryptedFolderAsync(folder) is not { } unlock)
        {
            return null;
        }
        // On a failed unlock, Path is returned unchanged as the resolved value for the columns
        // view.
        if (!unlock.Unlocked)
        {
            return unlock.Path;
        }

        // Reloads the parent folder so its listing shows the folder as unlocked. A top-level path
        // such as "/Photos" has the slash at 0 and yields "", the root.
        var lastSlash = folder.Path.LastIndexOf('/');
        await ViewModel.AfterUnlockAsync(lastSlash > 0 ? folder.Path[..lastSlash] : "");

        // Rebuild the columns down to the unlocked folder.
        await Columns.NavigateToAsync(unlock.Path, "");
        // An empty string tells the columns view not to navigate again, since NavigateToAsync
        // above has already rebuilt it.
        return "";
    }

    private void FilterAll_Checked(object sender, RoutedEventArgs e) => ViewModel.SetFileFilter(FileTypeFilter.All);

    private void FilterImages_Checked(object sender, RoutedEventArgs e) => ViewModel.SetFileFilter(FileTypeFilter.Images);

    private void FilterVideos_Checked(object sender, RoutedEventArgs e) => ViewModel.SetFileFilter(FileTypeFilter.Videos);

    private void FilterAudio_Checked(object sender, RoutedEventArgs e) => ViewModel.SetFileFilter(FileTypeFilter.Audio);

    private void FilterDocuments_Checked(object sender, RoutedEventArgs e) => ViewModel.SetFileFilter(FileTypeFilter.Documents);

    private void FilterArchives_Checked(object sender, RoutedEventArgs e) => ViewModel.SetFileFilter(FileTypeFilter.Archives);

    private void ClearFilter_Click(object sender, RoutedEventArgs e) => ViewModel.ClearFilterText();

    private void SortName_Click(object sender, RoutedEventArgs e) => ViewModel.SortOption = FileSortOption.Name;

    private void SortDate_Click(object sender, RoutedEventArgs e) => ViewModel.SortOption = FileSortOption.Date;

    private void SortSize_Click(object sender, RoutedEventArgs e) => ViewModel.SortOption = FileSortOption.Size;

    private void SortType_Click(object sender, RoutedEventArgs e) => ViewModel.SortOption = FileSortOption.Type;

    private void SortAscending_Click(object sender, RoutedEventArgs e) => ViewModel.SetSortOrder(FileSortOrder.Ascending);

    private void SortDescending_Click(object sender, RoutedEventArgs e) => ViewModel.SetSortOrder(FileSortOrder.Descending);

    private void SortByName_Click(object sender, RoutedEventArgs e) => ViewModel.SetSortOption(FileSortOption.Name);

    private void SortByType_Click(object sender, RoutedEventArgs e) => ViewModel.SetSortOption(FileSortOption.Type);

    private void SortBySize_Click(object sender, RoutedEventArgs e) => ViewModel.SetSortOption(FileSortOption.Size);

    private void SortByDate_Click(object sender, RoutedEventArgs e) => ViewModel.SetSortOption(FileSortOption.Date);

    /// Collapses the per-filter text labels once the chip row is narrower
    /// than 900 pixels.
    private void ChipsBar_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Below 900 pixels wide only the icons are shown; the labels come back once the row is 900
        // or wider.
        var labels = e.NewSize.Width < 900 ? Visibility.Collapsed : Visibility.Visible;
        FilterAllLabel.Visibility = labels;
        FilterImagesLabel.Visibility = labels;
        FilterVideosLabel.Visibility = labels;
        FilterAudioLabel.Visibility = labels;
        FilterDocumentsLabel.Visibility = labels;
        FilterArchivesLabel.Visibility = labels;
    }

    private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Set while the page pushes the view model's selection back into the list; syncing that
        // change back would feed the restore into itself.
        if (_restoringSelection)
        {
            return;
        }

        ViewModel.SyncSelection(FileList.SelectedItems.OfType<FileItem>());
    }

    private void FileGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_restoringSelection)
        {
            return;
        }

        ViewModel.SyncSelection(FileGrid.SelectedItems.OfType<FileItem>());
    }

    private async void FileName_Click(object sender, RoutedEventArgs e)
    {
        // Click each file to open it; hovering only highlights text without opening.
        if (sender is FrameworkElement { DataContext: FileItem file })
        {
            await OpenAsync(file);
        }
    }

    private void FileName_PointerEntered(object sender, PointerRoutedEventArgs e)
        => PaintName(sender, "CDBrandBrush");

    private void FileName_PointerExited(object sender, PointerRoutedEventArgs e)
        => PaintName(sender, "CDOnSurfaceBrush");

    /// Paints the file-name button's inner TextBlock with the given
    /// application brush.
    private static void PaintName(object sender, string brushKey)
    {
        if (sender is Button { Content: TextBlock text })
        {
            text.Foreground = (Brush)Application.Current.Resources[brushKey];
        }
    }

    private async void Items_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        var file = ResolveItem(e.OriginalSource);
        if (file is not null)
        {
            await OpenAsync(file);
        }
    }

    private void Items_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (ResolveItem(e.OriginalSource) is not null)
        {
            return;
        }

        ClearListSelection();

        ViewModel.ClearSelection();
    }

    private void Items_ContextRequested(UIElement sender, ContextRequestedEventArgs args)
    {
        if (sender is not ListViewBase list)
        {
            return;
        }

        var file = ResolveItem(args.OriginalSource);
        if (file is null)
        {
            return;
        }

        var menu = BuildContextMenu(file);
        // Pointer-invoked menus open at the pointer. Keyboard-invoked ones have no position, so
        // they open at the item's container, or at the list if the item has no realized container.
        if (args.TryGetPosition(list, out var point))
        {
            menu.ShowAt(list, new FlyoutShowOptions { Position = point });
        }
        else if (list.ContainerFromItem(file) is FrameworkElement container)
        {
            menu.ShowAt(container);
        }
        else
        {
            menu.ShowAt(list);
        }

        args.Handled = true;
    }

    private async void Items_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Typing into the filter box or another text field must not trigger open, preview or
        // jump-to-file.
        if (IsTextInputFocused())
        {
            return;
        }

        var ctrl = IsDown(VirtualKey.Control);
        var alt = IsDown(VirtualKey.Menu);

        switch (e.Key)
        {
            case VirtualKey.Enter when !ctrl && !alt:
                e.Handled = true;
                if (ViewModel.ActionTarget is { } openTarget)
                {
                    await OpenAsync(openTarget);
                }

                return;

            case VirtualKey.Space when !ctrl && !alt:
                e.Handled = true;
                ViewModel.ToggleInspector();
                return;

            // Escape only clears a pending type-ahead; with an empty buffer it falls through to
            // the Escape accelerator.
            case VirtualKey.Escape when _typeBuffer.Length > 0:
                e.Handled = true;
                ResetTypeBuffer();
                return;
        }

        // Ctrl and Alt combinations are left to the keyboard accelerators and never added to the
        // type-ahead.
        if (ctrl || alt)
        {
            return;
        }

        if (MapTypeChar(e.Key) is { } typed)
        {
            e.Handled = true;
            TypeToJump(typed);
        }
    }

    private void TypeToJump(char character)
    {
        // Type-ahead matches the whole prefix typed so far, e.g. "re" finds "Report.pdf" after
        // "r". Restarting the timer lets the buffer run until the user pauses.
        _typeBuffer +=character;
        _typeBufferTimer?.Stop();
        _typeBufferTimer?.Start();

        // The first match in the current filtered and sorted order is taken; with no match the
        // selection stays where it is.
        var match = ViewModel.FilteredFiles.FirstOrDefault(
            f => f.Name.StartsWith(_typeBuffer, StringComparison.OrdinalIgnoreCase));

        if (match is not null)
        {
            RevealFile(match);
        }
    }

    private void RevealFile(FileItem file)
    {
        var index = ViewModel.FilteredFiles.IndexOf(file);
        if (index < 0)
        {
            return;
        }

        var list = ActiveList;

        ViewModel.LastClickedFile = file;
        // The inspector is cleared so it does not keep showing a file other than the one just
        // jumped to.
        ViewModel.InspectedFile = null;
        list.SelectedIndex = index;

        list.ScrollIntoView(file);
        // Forces the container to be realized so ContainerFromIndex finds it and focus can move to
        // it.
        list.UpdateLayout();

        (list.ContainerFromIndex(index) as SelectorItem)?.Focus(FocusState.Programmatic);
        ViewModel.FocusedFile = file;
    }

    private void ResetTypeBuffer()
    {
        _typeBuffer = "";
        _typeBufferTimer?.Stop();
    }

    private void Back_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        // Navigation tasks are not awaited, so the accelerator returns at once.
        ViewModel.GoBackAsync();
    }

    private void Forward_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        ViewModel.GoForwardAsync();
    }

    private void Up_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        ViewModel.GoUpAsync();
    }

    private void Root_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        ViewModel.GoToRootAsync();
    }

    private void Refresh_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        ViewModel.RefreshAsync();
    }

    private void Search_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Left unhandled at the root so the key stays free for other handlers.
        if (!ViewModel.CanGoUp)
        {
            return;
        }

        args.Handled = true;
        Search_Click(this, new RoutedEventArgs());
    }

    private void FocusFilter_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        FilterBox.Focus(FocusState.Keyboard);
        FilterBox.SelectAll();
    }

    private void ToggleInspector_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        ViewModel.ToggleInspector();
    }

    private void ListMode_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        SwitchViewMode(FileViewMode.List);
    }

    private void GridMode_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        SwitchViewMode(FileViewMode.Grid);
    }

    private void NewFolder_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Left unhandled where the current folder can't be modified, so no folder dialog opens
        // there.
        if (!ViewModel.CanModifyCurrentFolder)
        {
            return;
        }

        args.Handled = true;
        OnNewFolder(this, new RoutedEventArgs());
    }

    private void DeselectAll_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        args.Handled = true;
        ClearListSelection();
        ViewModel.ClearSelection();
    }

    private void Rename_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Typing in a text field or acting inside a dialog or flyout keeps the key for that
        // control.
        if (IsTextInputFocused() || IsOverlayOpen())
        {
            return;
        }

        if (ViewModel.ActionTarget is not { } target)
        {
            return;
        }

        args.Handled = true;
        _ = RenameFileAsync(target);
    }

    private void Delete_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (IsTextInputFocused() || IsOverlayOpen())
        {
            return;
        }

        if (ViewModel.SelectedFiles.Count == 0)
        {
            return;
        }

        args.Handled = true;
        _ = DeleteAsync([.. ViewModel.SelectedFiles], preferPermanent: false);
    }

    private void DeletePermanent_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (IsTextInputFocused() || IsOverlayOpen())
        {
            return;
        }

        if (ViewModel.SelectedFiles.Count == 0)
        {
            return;
        }

        args.Handled = true;
        _ = DeleteAsync([.. ViewModel.SelectedFiles], preferPermanent: true);
    }

    private void Escape_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (IsTextInputFocused() || IsOverlayOpen())
        {
            return;
        }

        // With nothing selected and selection mode off, Escape is passed on to other handlers.
        if (!ViewModel.IsSelectionMode && ViewModel.SelectedFiles.Count == 0)
        {
            return;
        }

        args.Handled = true;
        // The list's own selection is cleared before the view model's, as on a background tap.
        ClearListSelection();
        ViewModel.ClearSelection();
    }

    private void Content_DragOver(object sender, DragEventArgs e)
    {
        if (!CanAcceptDrop(e))
        {
            return;
        }

        // Drops are accepted only as copies, which the caption presents as an upload.
        e.AcceptedOperation = DataPackageOperation.Copy;
        e.DragUIOverride.Caption = Loc.T("Files_DropToUpload");
        e.DragUIOverride.IsCaptionVisible = true;
        DropOverlay.Visibility = Visibility.Visible;
    }
}
