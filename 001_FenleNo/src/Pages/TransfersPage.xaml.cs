/*
 * Code-behind for a transfers page that turns clicks on upload, copy-task, AI subtitle and
 * local-download rows into calls on the page's ViewModel, looking up rows by the string key or id
 * stored in each button's Tag. Row selection flows both ways: checkbox clicks edit a list's
 * SelectedItems directly, while PushSelectionToLists rebuilds both lists from the view model's
 * selected key sets. Cancel and remove actions go through ConfirmAsync, which pauses the view
 * model's auto-refresh while its dialog is open. The subtitle toolbar is redrawn from the subtitle
 * manager's state by RefreshSubtitleToolbar, and the error expanders keep their open state in the
 * view model.
 */
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
namespace FenleNo.Pages;
public sealed partial class TransfersPage : Page
{
    private void RowCheck_Click(object sender, RoutedEventArgs e)
    {
        // The row's DataContext is the task object itself, so the checkbox toggles that object's
        // membership in the list's SelectedItems.
        if (sender is not CheckBox check || check.DataContext is not { } item) return;
        // Each item type has its own list; any other kind of item is ignored.
        var list = item is UploadTask ? UploadList : item is CopyTask ? CopyList : null;
        if (list is null) return;
        if (list.SelectedItems.Contains(item)) list.SelectedItems.Remove(item);
        else list.SelectedItems.Add(item);
    }

    private void PushSelectionToLists()
    {
        // Raised only while SelectedItems are rewritten from the key sets, and cleared in the
        // finally block even if a sync throws.
        _syncingSelection = true;
        try
        {
            // Filtering the live collections by key picks up the current task objects, so
            // selection survives a refresh that replaced the row objects.
            SyncList(UploadList, ViewModel.Uploads.Where(u => ViewModel.SelectedUploadKeys.Contains(u.Key)));
            SyncList(CopyList, ViewModel.CopyTasks.Where(t => ViewModel.SelectedCopyTaskKeys.Contains(t.Key)));
        }
        finally { _syncingSelection = false; }
    }

    /// <summary>Selects exactly the given items in a multi-select list.</summary>
    private static void SyncList<T>(ListViewBase list, IEnumerable<T> selected)
    {
        // A HashSet collapses duplicates, and an empty selection clears the list. For example,
        // with A, B, C selected and keep = {B}, the reverse loop removes C at index 2, keeps B,
        // then removes A at index 0.
        var keep = selected.Cast<object>().ToHashSet();
        // Walking backwards means a RemoveAt never shifts an index that is still to be checked.
        for (int i = list.SelectedItems.Count - 1; i >= 0; i--)
        {
            if (!keep.Contains(list.SelectedItems[i])) list.SelectedItems.RemoveAt(i);
        }
        // Only missing items are added, so items already selected are not re-added.
        foreach (var item in keep)
        {
            if (!list.SelectedItems.Contains(item)) list.SelectedItems.Add(item);
        }
    }

    private void ErrorExpander_Loaded(object sender, RoutedEventArgs e)
    {
        // The Tag holds the copy task id. Reading the stored state on Loaded restores an expander
        // when its row is recreated.
        if (sender is Expander expander && expander.Tag is string id)
            expander.IsExpanded = ViewModel.AreCopyTaskErrorsExpanded(id);
    }

    private void ErrorExpander_Expanding(Expander sender, ExpanderExpandingEventArgs args)
    {
        // Expanding and Collapsed write the state back under the same id that Loaded reads.
        if (sender.Tag is string id) ViewModel.SetCopyTaskErrorsExpanded(id, true);
    }

    private void ErrorExpander_Collapsed(Expander sender, ExpanderCollapsedEventArgs args)
    {
        if (sender.Tag is string id) ViewModel.SetCopyTaskErrorsExpanded(id, false);
    }

    private void RefreshSubtitleToolbar()
    {
        var manager = ViewModel.Subtitles;
        // One button serves both pause and resume, so its text, icon and accessible name follow
        // IsPaused.
        SubtitlePauseText.Text = Loc.T(manager.IsPaused ? "Transfer_AiResume" : "Transfer_AiPause");
        SubtitlePauseIcon.Glyph = manager.IsPaused ? "\uE768" : "\uE769";
        // While paused the button stays enabled even with no active jobs, so the queue can still
        // be resumed.
        SubtitlePauseButton.IsEnabled = manager.ActiveCount > 0 || manager.IsPaused;
        AutomationProperties.SetName(SubtitlePauseButton, SubtitlePauseText.Text);
        SubtitlePriorityText.Text = Loc.T(manager.LowPriority ? "Transfer_AiPriorityLow" : "Transfer_AiPriorityNormal");
        SubtitlePriorityIcon.Glyph = manager.LowPriority ? "\uEC48" : "\uEC4A";
        AutomationProperties.SetName(SubtitlePriorityButton, Loc.T("Transfer_AiPriorityToggle"));
        SubtitleCancelAllButton.Content = Loc.T("Transfer_AiCancelAll");
        SubtitleCancelAllButton.IsEnabled = manager.ActiveCount > 0;
        AutomationProperties.SetName(SubtitleCancelAllButton, Loc.T("Transfer_AiCancelAll"));
        SubtitleClearFinishedButton.Content = Loc.T("Transfer_AiClearFinished");
        SubtitleClearFinishedButton.IsEnabled = manager.HasFinished;
        AutomationProperties.SetName(SubtitleClearFinishedButton, Loc.T("Transfer_AiClearFinished"));
        SubtitleSettingsText.Text = Loc.T("Live_EditSettingsTitle");
        // Settings edit the queue of running jobs, so the button is hidden when ActiveCount is
        // zero.
        SubtitleSettingsButton.Visibility = manager.ActiveCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        AutomationProperties.SetName(SubtitleSettingsButton, Loc.T("Live_EditSettingsTitle"));
    }

    private void SubtitlePause_Click(object sender, RoutedEventArgs e) => ViewModel.Subtitles.TogglePause();
    private void SubtitlePriority_Click(object sender, RoutedEventArgs e) => ViewModel.Subtitles.SetLowPriority(!ViewModel.Subtitles.LowPriority);
    private void SubtitleCancelAll_Click(object sender, RoutedEventArgs e) => ViewModel.Subtitles.CancelAll();
    private void SubtitleClearFinished_Click(object sender, RoutedEventArgs e) => ViewModel.Subtitles.ClearFinished();
    private async void SubtitleSettings_Click(object sender, RoutedEventArgs e)
    {
        // The queue's settings are the AI wizard's, opened to edit them; the active jobs restart
        // with what it saved.
        var dialog = new AiSubtitleWizardDialog(App.Services.GetRequiredService<LiveTranslationSettings>(),
            Array.Empty<(long, string)>(), AiWizardMode.QueueEdit) { XamlRoot = XamlRoot };
        // The wizard opens with an empty item list in QueueEdit mode. Settings are saved, and
        // active jobs restarted, only when the primary button is chosen.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            dialog.Persist();
            ViewModel.Subtitles.RestartActive();
        }
        // Runs whatever the dialog result, so the toolbar reflects any state change made while the
        // dialog was open.
        RefreshSubtitleToolbar();
    }

    private void SubtitleRowAction_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string id }) return;
        // A stale id whose task is gone is ignored.
        var task = ViewModel.Subtitles.Tasks.FirstOrDefault(t => t.Id == id);
        if (task is null) return;
        // The same row button retries a failed job and cancels any job in another status.
        if (task.Status == SubtitleTaskStatus.Failed) ViewModel.Subtitles.Retry(id);
        else ViewModel.Subtitles.Cancel(id);
    }

    private void LocalDownloadCancel_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string id })
            ViewModel.LocalDownloads.Cancel(id);
    }

    private void LocalDownloadCancelAll_Click(object sender, RoutedEventArgs e)
        => ViewModel.LocalDownloads.CancelAll();

    private void LocalDownloadClearCompleted_Click(object sender, RoutedEventArgs e)
        => ViewModel.LocalDownloads.ClearCompleted();

    private async void ToggleUpload_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string key }) return;
        var upload = ViewModel.Uploads.FirstOrDefault(u => u.Key == key);
        if (upload is null) return;
        // The upload's IsPaused flag chooses between the resume and pause commands.
        if (upload.IsPaused) await ViewModel.ResumeUploadCommand.ExecuteAsync(upload);
        else await ViewModel.PauseUploadCommand.ExecuteAsync(upload);
    }

    private async void ToggleCopy_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string key }) return;
        // Unlike the upload toggle, the choice between pausing and resuming is left to the
        // command.
        await ViewModel.ToggleCopyTaskCommand.ExecuteAsync(ViewModel.CopyTasks.FirstOrDefault(t => t.Key == key));
    }

    private async void RestartCopy_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string key }) return;
        await ViewModel.RestartCopyTaskCommand.ExecuteAsync(ViewModel.CopyTasks.FirstOrDefault(t => t.Key == key));
    }

    private async void CancelUpload_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string key }) return;
        var upload = ViewModel.Uploads.FirstOrDefault(u => u.Key == key);
        // The lookup runs before the dialog, so a missing upload never prompts.
        if (upload is not null && await ConfirmAsync("Transfer_ConfirmCancelUpload", "Transfer_CancelUpload"))
            await ViewModel.CancelUploadAsync(upload);
    }

    private async void CancelSelectedUploads_Click(object sender, RoutedEventArgs e)
    {
        // The bulk actions act on the view model's own selection, not on the clicked row.
        if (await ConfirmAsync("Transfer_ConfirmCancelSelectedUploads", "Transfer_CancelSelected"))
            await ViewModel.CancelSelectedUploadsAsync();
    }

    private async void CancelAllUploads_Click(object sender, RoutedEventArgs e)
    {
        if (await ConfirmAsync("Transfer_ConfirmCancelAllUploads", "Transfer_CancelAll"))
            await ViewModel.CancelAllUploadsAsync();
    }

    private async void CancelCopy_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string key }) return;
        var task = ViewModel.CopyTasks.FirstOrDefault(t => t.Key == key);
        if (task is null) return;
        // An active task is cancelled, while a finished or stopped one is removed from the list,
        // each with its own confirmation text.
        if (task.IsActive)
        {
            if (await ConfirmAsync("Transfer_ConfirmCancelTask", "Transfer_CancelTask"))
                await ViewModel.CancelCopyTaskAsync(task);
        }
        else if (await ConfirmAsync("Transfer_ConfirmRemoveTask", "Transfer_Remove"))
        {
            await ViewModel.RemoveCopyTaskAsync(task);
        }
    }

    private async void RemoveSelectedCopy_Click(object sender, RoutedEventArgs e)
    {
        if (await ConfirmAsync("Transfer_ConfirmRemoveSelectedTasks", "Transfer_Remove"))
            await ViewModel.RemoveSelectedCopyTasksAsync();
    }

    private async void RemoveAllCopy_Click(object sender, RoutedEventArgs e)
    {
        if (await ConfirmAsync("Transfer_ConfirmRemoveAllTasks", "Transfer_Remove"))
            await ViewModel.RemoveAllCopyTasksAsync();
    }
    /// <summary>
    /// Returns true only when the primary (confirm) button is chosen. Closing or dismissing the
    /// dialog counts as declining.
    /// </summary>
    private async Task<bool> ConfirmAsync(string messageKey, string confirmKey)
    {
        // DefaultButton is Close, so pressing Enter declines rather than confirms the destructive
        // action.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot, Title = Loc.T("Dialog_ConfirmTitle"),
            Content = new StackPanel { Spacing = 8, Children = {
                new FontIcon { Glyph = "\uE7BA", Foreground = new SolidColorBrush(GetDangerColor()), HorizontalAlignment = HorizontalAlignment.Left, FontSize = 26 },
                new TextBlock { Text = Loc.T(messageKey), TextWrapping = TextWrapping.Wrap }
            } },
            PrimaryButtonText = Loc.T(confirmKey), CloseButtonText = Loc.T("Dialog_Close"), DefaultButton = ContentDialogButton.Close
        };
        // Overrides the dialog's max width resource for this one dialog.
        dialog.Resources["ContentDialogMaxWidth"] = 430.0;
        // Polls leave the rows alone while the user decides.
        ViewModel.SuppressAutoRefresh = true;
        // The finally block turns auto-refresh back on even if ShowAsync throws.
        try { return await dialog.ShowAsync() == ContentDialogResult.Primary; }
        finally { ViewModel.SuppressAutoRefresh = false; }
    }
}
