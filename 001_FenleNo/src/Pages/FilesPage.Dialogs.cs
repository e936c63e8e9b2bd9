using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using FenleNo.Dialogs;

namespace FenleNo.Pages;

public sealed partial class FilesPage : Page
{
    private async Task ResolveTransferConflictAsync(
     IReadOnlyList<FenleNo.Core.Models.FileItem> files)
    {
        if (files.Count == 0) return;
        // The items being moved or copied are the picker's sources, and an empty current path
        // opens the picker at the root "/".
        var dlg = new FolderPickerDialog(Content.XamlRoot,
     Loc.T("FileBrowser_MoveCopyTo"),
     initialPath: ViewModel.CurrentPath.Length == 0 ? "/" : ViewModel.CurrentPath,
        mode: FolderPickerMode.Cloud,
     sourcePaths: files.Select(f => f.Path).ToList(), showDualButtons: true);
        await dlg.ShowAsync();
        if (string.IsNullOrEmpty(dlg.Result)) return;
        // Any picker action other than Move or Copy ends the operation without transferring
        // anything.
        if (dlg.Action != FolderPickerAction.Move && dlg.Action != FolderPickerAction.Copy) return;

        var move = dlg.Action == FolderPickerAction.Move;
        ConflictOperation op = move ? ConflictOperation.Moved : ConflictOperation.Copied;
        // Optimistically attempt with default policy; on conflict, show richer dialog.
        var (_, _, conflict) = await ViewModel.TransferAsync(files, dlg.Result, move);

        string? errMsg = null;
        // Repeats until the transfer stops conflicting or the user cancels; each retry reuses the
        // same files and destination with the newly chosen policy and recursion.
        while (conflict)
        {
            var conflictDlg = new ConflictResolutionDialog(Content.XamlRoot, op);
            // Shows the error from the previous retry, so a failed policy choice is explained
            // before the user picks again.
            if (errMsg != null) conflictDlg.ShowError(errMsg);
            await conflictDlg.ShowAsync();
            if (!conflictDlg.Confirmed) return;
            (_, errMsg, conflict) = await ViewModel.TransferAsync(files, dlg.Result, move,
            policyOverride: conflictDlg.PolicyValue, recursive: conflictDlg.Recursive);
        }
    }

    private async void OnNewFolder(object sender, RoutedEventArgs e)
    {
        var dlg = new NewFolderDialog(Content.XamlRoot, ViewModel.CurrentPath);
        if (await dlg.ShowAsync() != ContentDialogResult.Primary) return;
        var name = dlg.Result;
        if (string.IsNullOrEmpty(name)) return;
        await ViewModel.CreateFolderAsync(name);
    }

    private async void OnCreateEncryptedFolder(object sender, RoutedEventArgs e)
    {
        var dlg = new CreateEncryptedFolderDialog(Content.XamlRoot, ViewModel.CurrentPath);
        if (await dlg.ShowAsync() != ContentDialogResult.Primary) return;
        var (name, password, hint, remember) = dlg.Result;
        if (name.Length == 0) return;
        await ViewModel.CreateEncryptedFolderAsync(name, password, hint, remember);
    }

    /// <summary>
    /// Pop the encrypted-folder unlock prompt and translate its result.
    /// A null result means the user cancelled (caller should bail out silently).
    /// </summary>
    private async Task<UnlockOutcome?> PromptUnlockEncryptedFolderAsync(FenleNo.Core.Models.FileItem folder)
    {
        var dlg = new UnlockEncryptedFolderDialog(Content.XamlRoot, folder, ViewModel.PermanentUnlockPreference);
        var result = await dlg.ShowAsync();
        // The checkbox state is saved even when the dialog is cancelled, so the next prompt opens
        // with the last choice.
        ViewModel.PermanentUnlockPreference = dlg.PermanentUnlock;
        // A wrong password keeps the dialog open with its error, so the user retries there.
        return result switch
        {
            // An archive folder's children are resolved relative to the archive root, not to a
            // decrypted path, so a folder inside an archive opens at its own path.
            ContentDialogResult.Primary => new UnlockOutcome(
             dlg.DecryptedPath.Length > 0 && !folder.IsInArchiveFolder ? dlg.DecryptedPath : folder.Path, true),
           ContentDialogResult.Secondary => TryOpenAsPlainFolder(folder), // "Try without password"
           _ => null,
        };
    }

    /// <summary>"Try without password": the folder is opened as it stands, not unlocked, and its
    /// prompt is declined (SkipMarkingCancelled), so it is not asked for again.</summary>
    private UnlockOutcome? TryOpenAsPlainFolder(FenleNo.Core.Models.FileItem folder)
    {
        var prompt = new UnlockPromptScope(folder);
        return SkipMarkingCancelled(ref prompt);
    }

    private async void OnOfflineDownload(object sender, RoutedEventArgs e)
    {
        var dlg = new OfflineDownloadDialog(Content.XamlRoot, ViewModel.CurrentPath);
        if (await dlg.ShowAsync() != ContentDialogResult.Primary) return;
        if (dlg.Result.Length == 0) return;
        await ViewModel.AddOfflineDownloadsAsync(dlg.Result);
    }

    private async Task RenameFileAsync(FenleNo.Core.Models.FileItem file)
    {
        var dlg = new RenameDialog(Content.XamlRoot, file);
        if (await dlg.ShowAsync() != ContentDialogResult.Primary) return;
        var name = dlg.Result;
        if (string.IsNullOrEmpty(name)) return;
        await ViewModel.RenameAsync(file, name);
    }

    // ---- Drag & drop --------------------------------------------------------
    private async void OnDrop(object sender, DragEventArgs e)
    {
        if (sender is not FrameworkElement fe) return;
        // Only drops onto a directory item are accepted; other targets leave the event unhandled.
        if (fe.DataContext is not FenleNo.Core.Models.FileItem target || !target.IsDirectory) return;
        if (!CanAcceptDrop(e)) return;

        // The event is marked handled and the overlay is hidden before the first await, so the
        // drop is claimed while the handler is still running synchronously.
        e.Handled = true;
        DropOverlay.Visibility = Visibility.Collapsed;
        // The deferral keeps the drag data usable across the awaits and is always completed, even
        // when the upload throws.
        var deferral = e.GetDeferral();
        try
        {
            var items = await e.DataView.GetStorageItemsAsync();
            await UploadDroppedAsync(items, target.Path);
        }
        catch (Exception ex) { App.LogException(ex); }
        finally { deferral.Complete(); }
    }
}
