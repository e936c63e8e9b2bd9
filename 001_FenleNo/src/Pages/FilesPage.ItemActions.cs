using System.Text.Json;
using FenleNo.Core;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Core;

namespace FenleNo.Pages;

/// <summary>File browser content area: toolbar, sort, view toggle, list/grid, selection, details panel.</summary>
public sealed partial class FilesPage : Page
{
    // ---------------------------------------------------------------
    // Drag & drop (files and folders)
    // ---------------------------------------------------------------

    private void Content_DragLeave(object sender, DragEventArgs e) => DropOverlay.Visibility = Visibility.Collapsed;

    private async void Content_Drop(object sender, DragEventArgs e)
    {
        DropOverlay.Visibility = Visibility.Collapsed;
        if (!CanAcceptDrop(e)) return;
        // The deferral keeps the drag data valid across the awaits. finally completes it even when
        // reading items or queuing throws.
        var deferral = e.GetDeferral();
        try
        {
            var items = await e.DataView.GetStorageItemsAsync();
            await UploadDroppedAsync(items, ViewModel.CurrentPath);
        }
        finally { deferral.Complete(); }
    }

    private void Row_DragOver(object sender, DragEventArgs e)
    {
        // Non-folder rows leave the event unhandled so the page-level handling applies.
        if (sender is not FrameworkElement fe || fe.DataContext is not FileItem folder || !folder.IsDirectory) return;
        if (!CanAcceptDrop(e)) return;
        e.AcceptedOperation = DataPackageOperation.Copy;
        e.DragUIOverride.Caption = string.Format(Loc.T("Files_DropIntoFolder"), folder.Name);
        e.DragUIOverride.IsCaptionVisible = true;
        // A folder row takes over the drop, so the page-wide overlay is hidden. e.Handled stops
        // the page's own drag handling from showing it again.
        DropOverlay.Visibility = Visibility.Collapsed; // the row highlight covers this target
        e.Handled = true;
    }

    private async void Row_Drop(object sender, DragEventArgs e)
    {
        DropOverlay.Visibility = Visibility.Collapsed;
        if (sender is not FrameworkElement fe || fe.DataContext is not FileItem folder || !folder.IsDirectory
            || !CanAcceptDrop(e))
            return;
        var deferral = e.GetDeferral();
        try
        {
            var items = await e.DataView.GetStorageItemsAsync();
            await UploadDroppedAsync(items, folder.Path);
        }
        finally { deferral.Complete(); }
    }

    private bool CanAcceptDrop(DragEventArgs e) =>
        ViewModel.CanModifyCurrentFolder && e.DataView.Contains(StandardDataFormats.StorageItems);

    private async Task UploadDroppedAsync(IReadOnlyList<IStorageItem> items, string destination)
    {
        if (items.Count == 0) return;
        var uploads = App.Services.GetRequiredService<UploadQueueService>();
        var queued = 0;
        foreach (var item in items)
        {
            // Items that are neither a StorageFolder nor a StorageFile are skipped and not
            // counted.
            if (item is StorageFolder folder)
            {
                await uploads.EnqueueFolderAsync(folder.Path, destination);
                queued++;
            }
            else if (item is StorageFile file)
            {
                await uploads.EnqueueFileAsync(file.Path, destination);
                queued++;
            }
        }
        // The toast counts top-level dropped items, not the files inside dropped folders.
        if (queued > 0) ViewModel.SetSuccess(string.Format(Loc.T("Files_Toast_UploadQueued"), queued));
    }

    /// <summary>Context menu (right-click / Apps key) for a file or folder.</summary>
    private MenuFlyout BuildContextMenu(FileItem file)
    {
        var items = new List<MenuFlyoutItemBase>
        {
            MenuItem("FileBrowser_Open", file.IsDirectory ? "\uE8B7" : "\uE8A5", () => _ = OpenAsync(file)),
            new MenuFlyoutSeparator()
        };
        // Archive files also open as a virtual folder of their contents.
        if (ArchiveFolderHelper.CanOpenAsFolder(file))
            items.Add(MenuItem("Archive_OpenAsFolder", "\uE7B8", () => _ = OpenArchiveAsFolderAsync(file)));
        // Archive-folder rows get their settings and a remove entry.
        if (file.IsArchiveFolder)
        {
            items.Add(MenuItem("Archive_FolderSettings", "\uE713", () => _ = ShowArchiveFolderSettingsAsync(file.Path)));
            items.Add(MenuItem("Archive_RemoveFolder", "\uE74D", () => _ = RemoveArchiveFolderAsync(file.Path)));
        }
        if (!file.IsDirectory)
            items.Add(MenuItem("Files_Action_Download", "\uE896", () => _ = DownloadAsync(BatchOrSelf(file))));
        // Copy a direct streaming URL for external players.
        if (!file.IsDirectory)
            items.Add(MenuItem("Files_Action_CopyStreamUrl", "\uE71B", () => _ = CopyStreamUrlAsync(file)));
        // Throughput test for this file
        if (!file.IsDirectory)
            items.Add(MenuItem("Files_Action_SpeedTest", "\uEC4A", () => _ = ShowSpeedTestAsync(file)));
        if (!file.IsDirectory && (file.IsVideo || file.IsDiscImage))
        {
            // The label and the action are fixed when the menu is built. The click applies the
            // opposite of that state to every batch target.
            var watched = Core.ProgressSync.ProgressViews.IsWatched(file.Path);
            items.Add(MenuItem(watched ? "Progress_MarkUnwatched" : "Progress_MarkWatched",
                               watched ? "\uED1A" : "\uE890",
                               () => SetWatched(BatchOrSelf(file), !watched)));
        }
        if (CanGenerateAiSubtitles(file))
        {
            items.Add(new MenuFlyoutSeparator());
            items.Add(MenuItem("Live_GenerateSubtitles", "\uED1E", () => _ = GenerateAiSubtitlesAsync(BatchOrSelf(file))));
        }

        items.Add(new MenuFlyoutSeparator());
        if (!file.ReadOnly)
            items.Add(MenuItem("FileBrowser_Rename", "\uE8AC", () => _ = RenameFileAsync(file)));
        // Root-level items can be neither moved nor deleted. A read-only item cannot be renamed or
        // deleted, but can still be moved or copied.
        if (!file.IsRootLevelItem)
            items.Add(MenuItem("FileBrowser_MoveCopyTo", "\uE8DE",
                               () => _ = ResolveTransferConflictAsync(BatchOrSelf(file))));

        items.Add(new MenuFlyoutSeparator());
        // Cloud roots aren't real folders — the "delete" affordances mean "disconnect".
        if (file.IsCloudRoot)
            items.Add(DestructiveItem("Common_Remove", "\uE738",
                                      () => _ = DeleteAsync(new[] { file }, preferPermanent: false)));
        else if (!file.IsRootLevelItem && !file.ReadOnly)
            items.Add(DestructiveItem("FileBrowser_Delete", "\uE74D",
                                      () => _ = DeleteAsync(BatchOrSelf(file), preferPermanent: false)));

        items.Add(new MenuFlyoutSeparator());
        items.Add(MenuItem("Files_Action_Select", "\uE73E", () =>
        {
            // Selection mode is turned on before selecting so the single selection registers as a
            // mode selection.
            ViewModel.IsSelectionMode = true;
            SelectOnly(file);
        }));
        items.Add(MenuItem("FileBrowser_GetInfo", "\uE946",
                           () => { ViewModel.InspectedFile = file; ViewModel.ShowInspector = true; }));

        var menu = new MenuFlyout();
        // Collapse runs last because every conditional block may add nothing, which would leave
        // separators adjacent or at the ends.
        foreach (var item in Collapse(items)) menu.Items.Add(item);
        return menu;
    }

    /// <summary>
    /// Cleans a flyout item list so conditionally-built menus never show back-to-back
    /// dividers or a dangling divider at either end.
    /// </summary>
    private static List<MenuFlyoutItemBase> Collapse(List<MenuFlyoutItemBase> items)
    {
        var clean = new List<MenuFlyoutItemBase>(items.Count);
        foreach (var item in items)
        {
            // A separator is dropped when nothing precedes it or the previous kept item is already
            // a separator. For example Open, sep, sep, Rename, sep becomes Open, sep, Rename after
            // the trailing pass.
            if (item is MenuFlyoutSeparator && (clean.Count == 0 || clean[^1] is MenuFlyoutSeparator))
                continue;
            clean.Add(item);
        }
        while (clean.Count > 0 && clean[^1] is MenuFlyoutSeparator) clean.RemoveAt(clean.Count - 1);
        return clean;
    }

    private static MenuFlyoutItem MenuItem(string labelKey, string glyph, Action action)
    {
        var item = new MenuFlyoutItem
        {
            Text = Loc.T(labelKey),
            Icon = new FontIcon { Glyph = glyph }
        };
        // The accessible name repeats the localized label so screen readers read the same text.
        AutomationProperties.SetName(item, Loc.T(labelKey));
        item.Click += (_, _) => action();
        return item;
    }

    /// <summary>Menu item that runs a destructive action, shown in the accent red.</summary>
    private static MenuFlyoutItem DestructiveItem(string labelKey, string glyph, Action action)
    {
        var item = MenuItem(labelKey, glyph, action);
        item.Foreground = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["CDAccentRedBrush"];
        return item;
    }

    private static void SetWatched(IReadOnlyList<FileItem> files, bool watched)
    {
        // Batch targets are filtered again because the selection can include folders or non-media
        // files.
        foreach (var file in files)
            if (!file.IsDirectory && (file.IsVideo || file.IsDiscImage))
                Core.ProgressSync.ProgressStore.SetWatched(file.Path, watched);
    }

    /// <summary>The current selection when the row being acted on is part of it (a batch), else just that row.</summary>
    private IReadOnlyList<FileItem> BatchOrSelf(FileItem file) => ViewModel.BatchTargets(file);

    private async Task OpenAsync(FileItem file, IReadOnlyList<FileItem>? siblings = null)
    {
        // Only non-directories go to the media launcher. Every directory, including archive
        // folders, reaches the unlock check and navigation below.
        if (!file.IsDirectory) // archive folders are directories and must navigate
        {
            if (!MediaLauncher.CanOpen(file))
            {
                ViewModel.SetSuccess(Loc.T("Common_NotYetAvailable"));
                return;
            }
            // The file is recorded as recent only after CanOpen passes, and before the launch
            // result is known.
            App.Services.GetRequiredService<RecentFilesStore>().Record(file);
            var error = await App.Services.GetRequiredService<MediaLauncher>()
                .OpenAsync(file, siblings ?? ViewModel.FilteredFiles.ToList());
            if (error is not null) ViewModel.SetError(error);
            return;
        }

        // A locked encrypted folder asks for its password first, then navigates to the
        // resolved path, refreshing first when the unlock changed the folder.
        if (ViewModel.ShouldPromptUnlock(file))
        {
            var result = await PromptUnlockEncryptedFolderAsync(file);
            if (result is not { } unlock) return;
            // Unlocked means the folder changed, so the listing is reloaded before navigation.
            // Otherwise the path is navigated to directly.
            if (unlock.Unlocked)
                await ViewModel.AfterUnlockAsync(ViewModel.CurrentPath);
            await ViewModel.NavigateToPathAsync(unlock.Path);
            return;
        }
        await ViewModel.NavigateToFolderAsync(file);
    }

#if false // duplicate: the unlock prompt stands in FilesPage.Dialogs.cs (PromptUnlockEncryptedFolderAsync: UnlockEncryptedFolderDialog, which keeps asking after a wrong password; a folder inside an archive opens at its own path)
    /// <summary>
    /// Shows the folder password prompt. Returns null if cancelled. On a failed access
    /// check it shows the error and lets the user retry. `Path` is the folder to
    /// navigate to; `Unlocked` means a refresh is needed first.
    /// </summary>
    private async Task<UnlockOutcome?> PromptUnlockAsync(FileItem folder)
    {
        // Each pass writes a fresh password file and deletes it before the next prompt. The loop
        // ends only by returning: null on cancel from either dialog, or an outcome once the access
        // check completes with no error.
        while (true)
        {
            var (password, useKeyfile, confirmed) = await EncryptDialogs.PromptPasswordAsync(
                XamlRoot, Loc.T("Encrypt_DialogTitle_Unlock"),
                string.Format(Loc.T("Encrypt_DialogMessage_Unlock"), folder.Name),
                primaryLabel: Loc.T("Encrypt_PrimaryUnlock"));
            if (!confirmed) return null;

            // Password in a temp file, mirroring the context menu's password hand-off.
            var passwordFile = EncryptDialogs.WritePasswordFile(password);
            try
            {
                var response = await App.Services.GetRequiredService<GrpcClientService>()
                    .TestPasswordAsync(folder.Path, passwordFile, useKeyfile);
                // A response that is not Complete, like an exception, falls through to the
                // wrong-password dialog rather than showing an error and reprompting.
                if (response.Complete)
                {
                    if (!string.IsNullOrEmpty(response.ErrorMessage))
                    {
                        ViewModel.SetError(response.ErrorMessage);
                        // continue skips the wrong-password dialog and goes straight back to the
                        // password prompt, after the finally block has removed this pass's file.
                        continue; // retry
                    }

                    // Here Unlocked is always true, because the archive root has already been
                    // refreshed. The caller then refreshes the current path as well before
                    // navigating.
                    if (ViewModel.IsArchiveActive)
                    {
                        // An archive folder's children are resolved relative to the
                        // archive root, not relative to `folder.Path`.
                        await ViewModel.AfterUnlockAsync(ViewModel.ArchiveLastPath);
                        return new UnlockOutcome(folder.Path, Unlocked: true);
                    }

                    // The original path keeps resolving; the caller just navigates to it.
                    return new UnlockOutcome(folder.Path, Unlocked: response.Changed);
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                // Connection trouble — fall through to the retry/cancel prompt.
            }
            finally
            {
                // Deletion runs in finally so the password file is removed on every path out of
                // the try, including the continue for a retry and the early returns. A failed
                // delete is only logged, so cleanup never hides the unlock result.
                try { File.Delete(passwordFile); } catch (Exception ex) { App.DebugLog(ex.Message); System.Diagnostics.Debug.WriteLine(ex); } // best-effort temp cleanup
            }

            var retry = await EncryptDialogs.ShowMessageAsync(
                XamlRoot, Loc.T("Encrypt_DialogTitle_WrongPassword"), Loc.T("Encrypt_DialogMessage_WrongPassword"),
                default, Loc.T("Encrypt_PrimaryRetry"), Loc.T("Common_Cancel"));
            if (retry != ContentDialogResult.Primary) return null;
        }
    }
#endif

#if false // duplicate: renaming stands in FilesPage.Dialogs.cs (RenameFileAsync: RenameDialog)
    /// <summary>Rename via the host folder's editable name field, committed on Enter/Tab/focus-loss
    /// (no modal dialog).</summary>
    private async Task RenameAsync(FileItem file)
    {
        var ok = await ViewModel.RenameItemAsync(file);
        ViewModel.SetSuccess(Loc.T(ok ? "Toast_Renamed" : "Toast_RenameFailed"));
    }
#endif

    private async Task DeleteAsync(IReadOnlyList<FileItem> files, bool preferPermanent)
    {
        int removed = 0, failed = 0;
        var firstError = new List<string>();
        foreach (var file in files)
        {
            var result = await ViewModel.DeleteFileAsync(file, preferPermanent);
            // Delete is synchronous upstream: Success means it actually happened.
            if (result.Success)
            {
                removed++;
                continue;
            }
            // Archive folders: route to RemoveArchiveFolder regardless of content semantics.
            if (file.IsArchiveFolder)
            {
                await RemoveArchiveFolderAsync(file.Path);
                continue;
            }
            failed++;
            // Only the first failure's message is kept, and a null message is stored as empty. The
            // summary still counts every failure.
            if (firstError.Count == 0) firstError.Add(result.Message ?? "");
        }
        if (removed > 0)
        {
            // The singular toast needs exactly one target that was removed. One success out of
            // several targets still uses the count form.
            ViewModel.SetSuccess(removed == 1 && files.Count == 1
                                 ? Loc.T("Toast_Deleted")
                                 : string.Format(Loc.T(preferPermanent ? "Toast_DeletedPermanentlyCount" : "Toast_MovedToTrashCount"), removed));
        }
        if (failed > 0)
        {
            var msg = string.Format(Loc.T("Files_Toast_BulkDeleteSummary"), failed)
                      + (firstError.Count > 0 ? " — " + firstError[0] : "");
            ViewModel.SetError(msg);
        }
    }

#if false // duplicate: moving and copying stand in FilesPage.Dialogs.cs (ResolveTransferConflictAsync: the cloud FolderPickerDialog, conflict policy)
    private async Task MoveCopyAsync(IReadOnlyList<FileItem> files)
    {
        var picker = new FolderPicker();
        ThemeService.ApplyTo(picker);
        picker.SuggestedStartLocation = PickerLocationId.ComputerFolder;
        WindowHelper.InitWithWindow(picker);
        var folder = await picker.PickSingleFolderAsync();
        if (folder is null) return;
        // The picked Windows path is converted to a cloud path before moving or copying.
        var destination = WindowsPathToCloud(folder.Path);

        int ok = 0;
        foreach (var file in files)
        {
            var success = await ViewModel.MoveCopyItemAsync(file, destination);
            if (success) ok++;
        }
        // One success out of several is reported as done. The folder is reloaded either way.
        ViewModel.SetSuccess(ok > 0 ? Loc.T("Toast_Done") : Loc.T("Toast_MoveCopyFailed"));
        await ViewModel.LoadCurrentFolderAsync();
    }
#endif

    private async Task DownloadAsync(IReadOnlyList<FileItem> files)
    {
        var settings = App.Services.GetRequiredService<AppSettingsService>().Current;
        string? destination = null;
        // The saved directory is used only when prompting is off and the folder still exists.
        // Otherwise the picker is shown even if a directory is set.
        if (!settings.PromptForDownloadDirectory && !string.IsNullOrWhiteSpace(settings.DownloadDirectory)
            && Directory.Exists(settings.DownloadDirectory))
        {
            destination = settings.DownloadDirectory;
        }

        if (destination is null)
        {
            var picker = new FolderPicker();
            picker.SuggestedStartLocation = PickerLocationId.Downloads;
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WindowHandle);
            var folder = await picker.PickSingleFolderAsync();
            // Cancelling the picker ends the download before any item is enqueued.
            if (folder is null) return;
            destination = folder.Path;

            // Choosing a folder with AlwaysUseDownloadDirectory set saves it and turns off
            // prompting, so later downloads skip the picker.
            if (settings.AlwaysUseDownloadDirectory && !string.IsNullOrWhiteSpace(folder.Path))
            {
                settings.DownloadDirectory = folder.Path;
                settings.PromptForDownloadDirectory = false;
                App.Services.GetRequiredService<AppSettingsService>().Save();
            }
        }

        var downloads = App.Services.GetRequiredService<DownloadQueueService>();
        var grpc = App.Services.GetRequiredService<GrpcClientService>();

        int enqueued = 0, failed = 0;
        var firstError = new List<string>();
        foreach (var file in files)
        {
            if (file.IsDirectory)
            {
                // Enumerate descendant files and enqueue each, flattening the subtree
                // into the destination. Directories themselves are skipped.
                try
                {
                    // Files found under the folder count one each toward enqueued, so a single
                    // folder can raise the toast count by many.
                    await foreach (var entry in grpc.EnumerateFolder(file.Path))
                    {
                        // Entries with a nonzero ErrorCode are skipped without counting as
                        // failures. Only an exception from the enumeration counts, and it counts
                        // once per folder, however many files were already enqueued.
                        if (entry.ErrorCode != 0) continue; // mid-stream error marker, not a file
                        await downloads.EnqueueAsync(entry.File, destination);
                        enqueued++;
                    }
                }
                catch (Exception ex)
                {
                    App.DebugLog($"DownloadAsync: {file.Path} enumeration failed (ignored): {ex.Message}");
                    failed++;
                    if (firstError.Count == 0) firstError.Add(ex.Message);
                }
                continue;
            }

            try
            {
                await downloads.EnqueueAsync(file, destination);
                enqueued++;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                failed++;
                if (firstError.Count == 0) firstError.Add(ex.Message);
            }
        }

        if (enqueued > 0)
        {
            ViewModel.SetSuccess(string.Format(Loc.T("Files_Toast_DownloadsQueued"), enqueued));
        }
        if (failed > 0)
        {
            var msg = string.Format(Loc.T("Files_Toast_BulkDownloadSummary"), failed)
                      + (firstError.Count > 0 ? " — " + firstError[0] : "");
            ViewModel.SetError(msg);
        }
    }

    /// <summary>Renames a file to the first free "name (n).ext" beside it.</summary>
    private static bool TryMoveAside(string path)
    {
        var directory = Path.GetDirectoryName(path) ?? "";
        var name = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);
        for (var n = 1; n < 1000; n++)
        {
            var candidate = Path.Combine(directory, $"{name} ({n}){extension}");
            if (File.Exists(candidate)) continue;
            try
            {
                File.Move(path, candidate);
                return true;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Copy a direct streaming URL for the file to the clipboard: the backend's direct
    /// URL when it provides one, else a loopback URL on the local HTTP port.
    /// </summary>
    private async Task CopyStreamUrlAsync(FileItem file)
    {
        var grpc = App.Services.GetRequiredService<GrpcClientService>();
        var backend = App.Services.GetRequiredService<BackendService>();
        var info = await grpc.GetDownloadUrlInfoAsync(file.Path, default, true, false, false);
        if (info is null)
        {
            ViewModel.SetError(string.Format(Loc.T("FileOps_GetUrlFailed"), file.Name));
            return;
        }
        string url;
        // An empty DirectUrl means the backend gave none, so a loopback URL on the local HTTP port
        // is built from the template instead.
        if (info.DirectUrl.Length > 0)
        {
            url = info.DirectUrl;
        }
        else
        {
            var host = $"127.0.0.1:{backend.EffectiveHttpPort}";
            var path = info.UrlPathTemplate
                .Replace("{SCHEME}", "http")
                .Replace("{HOST}", host);
            // Template may already include scheme; otherwise default to http://.
            url = path.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                  ? path
                  : "http://" + host + path;
        }
        var data = new DataPackage();
        data.SetText(url);
        Clipboard.SetContent(data);
        ViewModel.SetSuccess(Loc.T("Files_Toast_StreamUrlCopied"));
    }

    /// <summary>
    /// Measure TCP throughput to this file's upstream, shown in a dialog.
    /// </summary>
    private async Task ShowSpeedTestAsync(FileItem file)
    {
        // The dialog finds the file's upstream and runs the measurement itself.
        var dlg = new SpeedTestDialog(XamlRoot, App.Services.GetRequiredService<GrpcClientService>(),
            App.Services.GetRequiredService<BackendService>(), file);
        _ = await dlg.ShowAsync();
    }

    // ---------------------------------------------------------------
    // Details panel
    // ---------------------------------------------------------------

    private void Inspector_CloseRequested(object? sender, EventArgs e) => ViewModel.ShowInspector = false;
    private async void Inspector_OpenRequested(object? sender, FileItem file) => await OpenAsync(file);
    private async void Inspector_RenameRequested(object? sender, FileItem file) => await RenameFileAsync(file);
    private async void Inspector_OpenAsFolderRequested(object? sender, FileItem file) => await OpenArchiveAsFolderAsync(file);
    private async void Inspector_MoveCopyRequested(object? sender, IReadOnlyList<FileItem> files) => await ResolveTransferConflictAsync(files);
    private async void Inspector_DeleteRequested(object? sender, IReadOnlyList<FileItem> files) => await DeleteAsync(files, preferPermanent: false);
    private async void Inspector_NavigateToPathRequested(object? sender, string path) => await ViewModel.NavigateToPathAsync(path);
    private async void Inspector_FolderChanged(object? sender, EventArgs e) => await ViewModel.AfterUnlockAsync(ViewModel.CurrentPath);

    /// <summary>Single-selects one item in the active list so its details show in the panel.</summary>
    private void SelectOnly(FileItem file)
    {
        var list = ActiveList;
        list.SelectedItems.Clear();
        list.SelectedItems.Add(file);
    }

    /// <summary>Clears both lists' selections while guarding against feedback loops.</summary>
    private void ClearListSelection()
    {
        // The flag lets selection-changed handlers ignore changes made in code. finally clears it
        // even if clearing throws.
        _restoringSelection = true;
        try
        {
            FileList.SelectedItems.Clear();
            FileGrid.SelectedItems.Clear();
        }
        finally
        {
            _restoringSelection = false;
        }
    }

    // Select-all / deselect-all: explicit buttons, plus the ctrl+A accelerator.
    private void SelectAll_Click(object sender, RoutedEventArgs e) => SelectAllFiles();

    private void SelectAll_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Ctrl+A is left to text boxes and open popups, and is marked handled only when select-all
        // actually runs.
        if (IsTextInputFocused() || IsOverlayOpen()) return;
        if (!ViewModel.CanSelectAll) return;
        args.Handled = true;
        SelectAllFiles();
    }

    private void SelectAllFiles()
    {
        ViewModel.SelectAllFiles();
        // The view model is updated first, then both the list and the grid mirror it under the
        // guard flag.
        _restoringSelection = true;
        try
        {
            FileList.SelectAll();
            FileGrid.SelectAll();
        }
        finally
        {
            _restoringSelection = false;
        }
    }

    private void DeselectAll_Click(object sender, RoutedEventArgs e)
    {
        // The view selections are cleared under the guard before the view model is cleared.
        ClearListSelection();
        ViewModel.DeselectAllFiles();
    }

    /// <summary>Resolves the FileItem for a click inside a list item or grid cell.</summary>
    private static FileItem? ResolveItem(object? source)
    {
        // The walk goes up from the click source. A container's FileItem content wins, otherwise
        // the first FileItem DataContext found. It returns null outside any item.
        for (var el = source as DependencyObject; el is not null; el = VisualTreeHelper.GetParent(el))
        {
            if (el is SelectorItem si && si.Content is FileItem fromItem)
                return fromItem;
            if (el is FrameworkElement fe && fe.DataContext is FileItem fromData)
                return fromData;
        }
        return null;
    }

    private bool IsTextInputFocused()
    {
        var owner = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(XamlRoot);
        return owner is TextBox or AutoSuggestBox or RichEditBox or PasswordBox or NumberBox;
    }

    private bool IsOverlayOpen() =>
        VisualTreeHelper.GetOpenPopupsForXamlRoot(XamlRoot).Count > 0;

    private static bool IsDown(VirtualKey key) =>
        InputKeyboardSource.GetKeyStateForCurrentThread(key).HasFlag(CoreVirtualKeyStates.Down);

    private static char? MapTypeChar(VirtualKey key)
    {
        // Letters map to lower case and both digit rows map to '0' to '9'. Any other key returns
        // null.
        if (key >= VirtualKey.A && key <= VirtualKey.Z) return (char)('a' + (key - VirtualKey.A));
        if (key >= VirtualKey.Number0 && key <= VirtualKey.Number9) return (char)('0' + (key - VirtualKey.Number0));
        if (key >= VirtualKey.NumberPad0 && key <= VirtualKey.NumberPad9) return (char)('0' + (key - VirtualKey.NumberPad0));
        if (key == (VirtualKey)0xBE) return '.'; // VK_OEM_PERIOD
        if (key == (VirtualKey)0xBD) return '-'; // VK_OEM_MINUS
        return null;
    }
}
