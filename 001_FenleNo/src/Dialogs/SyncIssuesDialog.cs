/*
 * Shows the two-way sync issues of one backup job, fetched over gRPC by the job's source path, and
 * offers buttons on each issue that call the resolve RPC and then rebuild the list. Every action
 * writes its result into one shared message line and then calls ReloadAsync, so the rows always
 * reflect the server's current state. Applying held deletions and resetting the state file each
 * hide this dialog, show a separate confirmation dialog and then reopen this one, because WinUI
 * allows only one open ContentDialog at a time.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

/// <summary>
/// Zeigt die Issues eines Zwei-Wege-Abgleichs (BackupGetSyncIssues) und lässt sie beheben:
/// zurückgehaltene Löschungen übernehmen oder Dateien wiederherstellen, zurückgehaltene
/// Änderungen annehmen oder von der Quelle wiederherstellen, Issues verwerfen und die
/// Zustandsdatei zurücksetzen.
/// </summary>
public sealed class SyncIssuesDialog : ContentDialog
{
    // BackupIssueAction wie im Proto (BackupResolveSyncIssue).
    private const int ActionDismiss = 0;
    private const int ActionApplyHeldDeletions = 1;
    private const int ActionRestoreHeldFiles = 2;
    /// <summary>
    /// These values are passed unchanged as the action argument of BackupResolveSyncIssueAsync, so
    /// they must stay numerically equal to the service's enum.
    /// </summary>
    private const int ActionAcceptHeldChanges = 6;
    private const int ActionRestoreFromHub = 7;

    private readonly GrpcClientService _grpc;
    private readonly BackupJob _job;
    /// <summary>
    /// Cleared and refilled on every reload; holds one row per issue or a single placeholder text.
    /// </summary>
    private readonly StackPanel _list = new StackPanel { Spacing = 8 };
    /// <summary>
    /// Set by ResolveAsync and ResetIndexAsync and not cleared by ReloadAsync, so the last result
    /// stays visible after the rows are rebuilt.
    /// </summary>
    private readonly TextBlock _message = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };

    public SyncIssuesDialog(XamlRoot xamlRoot, GrpcClientService grpc, BackupJob job)
    {
        _grpc = grpc;
        _job = job;

        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        Title = Loc.T("Backup_TwoWay_Issues");
        CloseButtonText = Loc.T("Common_Close");
        SecondaryButtonText = Loc.T("Backup_TwoWay_ResetIndex");
        // Close is the default so that pressing Enter never starts the destructive reset.
        DefaultButton = ContentDialogButton.Close;

        // Die Liste ist dynamisch – Bestätigungsmeldung als Live-Region ankündigen.
        AutomationProperties.SetLiveSetting(_message, AutomationLiveSetting.Polite);
        AutomationProperties.SetName(_list, Loc.T("Backup_TwoWay_Issues"));
        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(new TextBlock { Text = job.SourcePath, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis });
        content.Children.Add(_list);
        content.Children.Add(_message);
        content.Children.Add(new TextBlock
        {
            Text = Loc.T("Backup_TwoWay_ResetIndexHelp"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
        });

        Content = new ScrollViewer { Content = content, MaxHeight = 480, MinWidth = 420 };

        // Zustandsdatei zurücksetzen ist destruktiv → nachfragen.
        SecondaryButtonClick += async (_, args) =>
        {
            // The deferral keeps the button click pending until the awaited reset flow has
            // finished.
            var deferral = args.GetDeferral();
            try
            {
                // Cancelling stops the secondary button from closing the dialog; ResetIndexAsync
                // hides and reopens it itself.
                args.Cancel = true;
                await ResetIndexAsync();
            }
            finally
            {
                deferral.Complete();
            }
        };

        // The list is filled once the dialog has loaded; later refreshes come from ResolveAsync
        // and ResetIndexAsync.
        Loaded += async (_, _) => await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        var issues = await _grpc.BackupGetSyncIssuesAsync(_job.SourcePath);
        // Clearing happens only after the RPC returns, so the old rows stay on screen while the
        // request runs.
        _list.Children.Clear();

        if (issues.Count == 0)
        {
            _list.Children.Add(new TextBlock { Text = Loc.T("Backup_TwoWay_NoIssues") });
            return;
        }

        foreach (var issue in issues)
        {
            _list.Children.Add(BuildRow(issue));
        }
    }

    private UIElement BuildRow(BackupSyncIssueInfo issue)
    {
        var row = new StackPanel { Spacing = 2 };
        row.Children.Add(new TextBlock { Text = issue.KindText, FontWeight = FontWeights.SemiBold });
        // An issue with an empty relative path gets no path line.
        if (issue.RelativePath.Length > 0)
        {
            row.Children.Add(new TextBlock { Text = issue.RelativePath, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis });
        }

        row.Children.Add(new TextBlock { Text = issue.ReplicaName, FontSize = 12 });
        row.Children.Add(new TextBlock { Text = issue.Detail, FontSize = 12, TextWrapping = TextWrapping.Wrap });

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // The two flags are checked separately. An issue with both flags gets four action buttons
        // plus Dismiss, and an issue with neither flag gets only Dismiss.
        if (issue.IsHeldDeletes)
        {
            // Only this action goes through a confirmation dialog. All the others resolve
            // immediately with confirmed set to false.
            actions.Children.Add(MakeButton(
                string.Format(Loc.T("Backup_TwoWay_ApplyDeletionsCount"), issue.AffectedCount),
                () => ApplyDeletionsAsync(issue)));
            actions.Children.Add(MakeButton(Loc.T("Backup_TwoWay_RestoreFiles"),
                () => ResolveAsync(issue, ActionRestoreHeldFiles, false)));
        }

        if (issue.IsHeldChanges)
        {
            actions.Children.Add(MakeButton(Loc.T("Backup_TwoWay_AcceptChanges"),
                () => ResolveAsync(issue, ActionAcceptHeldChanges, false)));
            actions.Children.Add(MakeButton(Loc.T("Backup_TwoWay_RestoreFromSource"),
                () => ResolveAsync(issue, ActionRestoreFromHub, false)));
        }

        actions.Children.Add(MakeButton(Loc.T("Backup_TwoWay_Dismiss"), () => ResolveAsync(issue, ActionDismiss, false)));
        row.Children.Add(actions);
        return row;
    }

    private static Button MakeButton(string text, Func<Task> action)
    {
        var button = new Button { Content = text };
        // The automation name is set to the visible text, so screen readers announce the same
        // label.
        AutomationProperties.SetName(button, text);
        // The action is awaited, so its reload finishes within the click handler.
        button.Click += async (_, _) => await action();
        return button;
    }

    private async Task ApplyDeletionsAsync(BackupSyncIssueInfo issue)
    {
        var body = new StackPanel { Spacing = 8 };
        body.Children.Add(new TextBlock
        {
            Text = string.Format(Loc.T("Backup_TwoWay_ApplyDeletionsText"), issue.AffectedCount, issue.ReplicaName, issue.DeleteRuleText),
            TextWrapping = TextWrapping.Wrap,
        });

        if (issue.AffectedPaths.Count > 0)
        {
            // Vor der Bestätigung die betroffenen Pfade scrollbar zeigen (höchstens 50).
            var paths = new StackPanel { Spacing = 1 };
            paths.Children.Add(new TextBlock { Text = Loc.T("Backup_TwoWay_AffectedPaths"), FontSize = 12, FontWeight = FontWeights.SemiBold });
            var shown = 0;
            foreach (var path in issue.AffectedPaths)
            {
                // The post-increment compares the count before adding. With 60 paths, paths 0 to
                // 49 are added, then at the 51st path shown is 50, so "…" is added and the loop
                // stops. With exactly 50 paths no ellipsis appears.
                if (shown++ >= 50)
                {
                    paths.Children.Add(new TextBlock { Text = "…", FontSize = 12 });
                    break;
                }

                paths.Children.Add(new TextBlock { Text = path, FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis });
            }

            body.Children.Add(new ScrollViewer { Content = paths, MaxHeight = 200 });
        }

        var confirmBox = new CheckBox { Content = Loc.T("Backup_TwoWay_ApplyDeletionsConfirm") };
        body.Children.Add(confirmBox);

        var confirm = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ThemeService.Effective,
            Title = Loc.T("Backup_TwoWay_ApplyDeletions"),
            Content = body,
            PrimaryButtonText = Loc.T("Backup_TwoWay_ApplyDeletions"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Close,
            IsPrimaryButtonEnabled = false,
        };
        // The primary button is enabled only while the box is checked, so the deletion needs an
        // explicit opt-in.
        confirmBox.Checked += (_, _) => confirm.IsPrimaryButtonEnabled = true;
        confirmBox.Unchecked += (_, _) => confirm.IsPrimaryButtonEnabled = false;

        // This dialog must be hidden first, because the confirmation dialog cannot open while it
        // is still showing.
        Hide();
        if (await confirm.ShowAsync() != ContentDialogResult.Primary)
        {
            // ShowAsync is not awaited because its task completes only when this dialog closes
            // again.
            _ = ShowAsync();
            return;
        }

        // Only this path sends confirmed as true, and only after the user has ticked the checkbox
        // and pressed the primary button.
        await ResolveAsync(issue, ActionApplyHeldDeletions, true);
        _ = ShowAsync();
    }

    private async Task ResolveAsync(BackupSyncIssueInfo issue, int action, bool confirmed)
    {
        var (success, message) = await _grpc.BackupResolveSyncIssueAsync(_job.SourcePath, issue.Id, action, confirmed);
        // On failure the message comes from the service, and on success a localized text is shown.
        // The list is reloaded in both cases.
        _message.Text = success ? Loc.T("Backup_TwoWay_IssueResolved") : message;
        await ReloadAsync();
    }

    private async Task ResetIndexAsync()
    {
        var confirm = new ContentDialog
        {
            XamlRoot = XamlRoot,
            RequestedTheme = ThemeService.Effective,
            Title = Loc.T("Backup_TwoWay_ResetIndex"),
            Content = Loc.T("Backup_TwoWay_ResetIndexConfirm"),
            PrimaryButtonText = Loc.T("Backup_TwoWay_ResetIndex"),
            CloseButtonText = Loc.T("Common_Cancel"),
            DefaultButton = ContentDialogButton.Close,
        };
        Hide();
        // On cancel no request is sent, but the dialog is still reopened and reloaded below.
        if (await confirm.ShowAsync() == ContentDialogResult.Primary)
        {
            var (success, message) = await _grpc.BackupResetSyncIndexAsync(_job.SourcePath);
            _message.Text = success ? Loc.T("Backup_TwoWay_IndexReset") : message;
        }

        // The dialog is reopened before the reload, so the rebuilt list shows the state after the
        // reset.
        _ = ShowAsync();
        await ReloadAsync();
    }
}
