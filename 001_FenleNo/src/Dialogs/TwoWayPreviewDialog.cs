/*
 * Runs a service-side dry run of a two-way sync for the given job and polls it once a second. Each
 * poll redraws per-mirror counts, sample paths and, when needed, a deletion-mirroring choice,
 * until the service reports the run has stopped. The Loaded handler starts RunAsync, and each poll
 * stores the snapshot in _preview and _running, which UpdateButtons reads to gate the buttons.
 * Both the primary and secondary clicks write the deletion choice into the job exposed as Result.
 * Closing cancels local work and asks the service to drop the preview if it is still running.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FenleNo.Dialogs;

/// <summary>
/// The dry run behind a two-way job's preview gate: what the sync would do, listed per
/// mirror, shown before anything is touched.
/// </summary>
public sealed class TwoWayPreviewDialog : ContentDialog
{
    private readonly GrpcClientService _grpc;
    private readonly BackupJob _job;
    private readonly bool _isAdd;
    /// <summary>
    /// Shared by the start call, the poll delay and every poll; cancelling it on close makes the
    /// loop in RunAsync exit through OperationCanceledException.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap };
    private readonly StackPanel _lines = new() { Spacing = 4 };
    private readonly StackPanel _samples = new() { Spacing = 2, Visibility = Visibility.Collapsed };
    private readonly RadioButtons _deletionChoice = new() { Visibility = Visibility.Collapsed };
    private readonly TextBlock _deletionHelp = new()
    {
        TextWrapping = TextWrapping.Wrap,
        Visibility = Visibility.Collapsed,
        FontSize = 12,
    };

    /// <summary>
    /// Set only after the service accepts the start, so before that point CancelPreviewAsync has
    /// nothing to cancel.
    /// </summary>
    private string? _previewId;
    private BackupSyncPreviewInfo? _preview;
    /// <summary>
    /// Starts true because the preview is launched on load. It is cleared when the start fails or a
    /// poll reports the run finished, and after that closing no longer sends a remote cancel.
    /// </summary>
    private bool _running = true;

    /// <summary>The job as the user wants it on exit (deletion choice applied).</summary>
    public BackupJob Result => _job;

    public TwoWayPreviewDialog(XamlRoot xamlRoot, GrpcClientService grpc, BackupJob job, bool isAdd)
    {
        _grpc = grpc;
        _job = job;
        _isAdd = isAdd;
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;

        Title = Loc.T("Backup_Preview_Title");
        PrimaryButtonText = Loc.T("Backup_Preview_Enable");
        SecondaryButtonText = Loc.T("Backup_Preview_Skip");
        CloseButtonText = Loc.T("Common_Cancel");
        DefaultButton = ContentDialogButton.Primary;
        // Stays off until UpdateButtons sees a finished, non-failed preview.
        IsPrimaryButtonEnabled = false;

        _status.Text = Loc.T("Backup_Preview_Running");
        AutomationProperties.SetLiveSetting(_status, AutomationLiveSetting.Polite);
        AutomationProperties.SetName(_deletionChoice, Loc.T("Backup_Preview_DeletionChoice"));
        _deletionChoice.Header = Loc.T("Backup_Preview_DeletionChoice");
        _deletionChoice.Items.Add(new RadioButton { Content = Loc.T("Backup_Preview_DeletionsOff") });
        _deletionChoice.Items.Add(new RadioButton { Content = Loc.T("Backup_Preview_DeletionsOn") });
        // Picking an option can be the last condition blocking the primary button, so the buttons
        // are re-evaluated on every change.
        _deletionChoice.SelectionChanged += (_, _) => UpdateButtons();

        Content = new ScrollViewer
        {
            Content = new StackPanel
            {
                Spacing = 8,
                Children = { _status, _lines, _samples, _deletionHelp, _deletionChoice },
            },
            MaxHeight = 480,
        };

        PrimaryButtonClick += (_, _) => ApplyChoice();
        SecondaryButtonClick += (_, _) => ApplyChoice();
        // Closing fires for every button, not only Cancel. The remote cancel is discarded rather
        // than awaited, so it does not hold up the close.
        Closing += (_, _) =>
        {
            _cts.Cancel();
            _ = CancelPreviewAsync();
        };
        Loaded += async (_, _) => await RunAsync();
    }

    private void ApplyChoice()
    {
        // If the choice was never shown or nothing was picked, the job's existing flag is kept.
        // Index 1 is the second radio button added in the constructor, the one that turns
        // deletions on.
        if (_deletionChoice.Visibility == Visibility.Visible && _deletionChoice.SelectedIndex >= 0)
            _job.SyncDeletionsTwoWay = _deletionChoice.SelectedIndex == 1;
    }

    /// <summary>Ask the service to stop comparing, if it is still working on our behalf.</summary>
    private async Task CancelPreviewAsync()
    {
        if (_previewId is { } previewId && _running)
            await _grpc.BackupCancelTwoWayPreviewAsync(previewId);
    }

    private void UpdateButtons()
    {
        // Example: a run that has finished without failing, with the choice visible but
        // unselected, keeps the primary button disabled until the user picks an option. The
        // secondary button is enabled only while the run is still going or after it fails.
        var choiceMade = _deletionChoice.Visibility != Visibility.Visible || _deletionChoice.SelectedIndex >= 0;
        IsPrimaryButtonEnabled = !_running && _preview is { State: not 2 } && choiceMade;
        IsSecondaryButtonEnabled = _running || _preview?.State == 2;
    }

    private async Task RunAsync()
    {
        // The second value carries the preview id on success and the error text on failure.
        var (ok, idOrError) = await _grpc.BackupStartTwoWayPreviewAsync(_job, _isAdd, _cts.Token);
        if (!ok)
        {
            _running = false;
            _status.Text = string.Format(Loc.T("Backup_Preview_Failed"), idOrError);
            UpdateButtons();
            return;
        }

        _previewId = idOrError;
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                // The delay comes before each poll, so the first snapshot is requested about one
                // second after start. A null result is skipped and the loop waits again.
                await Task.Delay(1000, _cts.Token);
                var result = await _grpc.BackupGetTwoWayPreviewAsync(_previewId, _cts.Token);
                if (result is null) continue;
                _preview = result;
                _running = result.IsRunning;
                Render(result);
                UpdateButtons();
                if (!result.IsRunning) break;
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Clears and rebuilds the lines and samples on every call, so each poll's snapshot fully
    /// replaces the previous one.
    /// </summary>
    private void Render(BackupSyncPreviewInfo p)
    {
        var folders = string.Format(Loc.T("Backup_Preview_Folders"), p.DirsListed);
        // States other than 0, 2 and 3 show only the folder count.
        _status.Text = p.State switch
        {
            0 => Loc.T("Backup_Preview_Running") + " · " + folders,
            2 => string.Format(Loc.T("Backup_Preview_Failed"), p.Error),
            3 => Loc.T("Backup_Preview_Cancelled"),
            _ => folders,
        };

        _lines.Children.Clear();
        foreach (var replica in p.Replicas)
        {
            // A replica that refuses to take part shows only its reason and none of its counts.
            if (replica.RefusalReason is { } reason)
            {
                AddLine(string.Format(Loc.T("Backup_Preview_CannotTakePart"), replica.Name, reason),
                    "CDAccentRedBrush");
                continue;
            }
            // Counts of zero add no line. Comparison counts (missing, differ, unverified, same)
            // appear only for mirrors, while the source shows just its only-here and would-delete
            // counts.
            if (replica.OnlyHere > 0)
                AddLine(replica.IsSource
                        ? string.Format(Loc.T("Backup_Preview_OnlyHereSource"), replica.OnlyHere)
                        : string.Format(Loc.T("Backup_Preview_OnlyHere"), replica.OnlyHere, replica.Name),
                    "CDAccentBlueBrush");
            if (!replica.IsSource && replica.MissingHere > 0)
                AddLine(string.Format(Loc.T("Backup_Preview_MissingHere"), replica.MissingHere, replica.Name),
                    "CDAccentBlueBrush");
            if (!replica.IsSource && replica.Differ > 0)
                AddLine(string.Format(Loc.T("Backup_Preview_Differ"), replica.Differ),
                    "CDAccentAmberBrush");
            if (!replica.IsSource && replica.Unverified > 0)
                AddLine(string.Format(Loc.T("Backup_Preview_Unverified"), replica.Unverified),
                    "CDOnSurfaceVariantBrush");
            if (!replica.IsSource && replica.Same > 0)
                AddLine(string.Format(Loc.T("Backup_Preview_Same"), replica.Same),
                    "CDAccentGreenBrush");
            if (replica.WouldDelete > 0)
                AddLine(string.Format(Loc.T("Backup_Preview_WouldDelete"), replica.WouldDelete),
                    "CDAccentRedBrush");
        }
        if (p.WouldHold)
            AddLine(string.Format(Loc.T("Backup_Preview_WouldHold"), p.HoldReason),
                "CDAccentAmberBrush");

        _samples.Children.Clear();
        if (p.Samples.Count > 0)
        {
            _samples.Visibility = Visibility.Visible;
            _samples.Children.Add(new TextBlock
            {
                Text = Loc.T("Backup_Preview_Samples"),
                FontWeight = FontWeights.SemiBold,
                FontSize = 12,
            });
            foreach (var (relPath, mirrorName) in p.Samples)
            {
                // An empty mirror name means the source. Otherwise the last path segment is shown,
                // for example "backups/photos/" trims to "backups/photos" and shows "photos". If
                // that segment comes out empty, the full name is used.
                var where = mirrorName.Length == 0
                    ? Loc.T("Backup_Replica_Source")
                    : (Path.GetFileName(mirrorName.TrimEnd('/')) is { Length: > 0 } n ? n : mirrorName);
                _samples.Children.Add(new TextBlock
                {
                    Text = relPath + " — " + where,
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                });
            }
        }

        // These controls are only ever made visible here, so once shown they stay shown in later
        // renders.
        if (p.DeletionMirroringChanges)
        {
            _deletionHelp.Text = string.Format(Loc.T("Backup_Preview_DeletionChoiceHelp"), p.DeletionMirroringDetail);
            _deletionHelp.Visibility = Visibility.Visible;
            _deletionChoice.Visibility = Visibility.Visible;
        }
    }

    private void AddLine(string text, string brushKey)
    {
        var line = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
        // A missing key, or a resource that is not a Brush, leaves the default foreground.
        if (Application.Current.Resources.TryGetValue(brushKey, out var brush) &&
            brush is Microsoft.UI.Xaml.Media.Brush resolved)
            line.Foreground = resolved;
        _lines.Children.Add(line);
    }
}
