using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

/// <summary>
/// Adds or edits a backup: its source and destination folders, whether it runs and watches for
/// changes, two-way sync where the server has it, and excluded paths where the server filters by
/// path. The job as edited is <see cref="Result"/>, read after the primary button.
/// </summary>
public sealed partial class AddEditBackupDialog : ContentDialog
{
    /// <summary>The job's sync mode for a one-way backup and for a two-way sync.</summary>
    private const int OneWay = 0, TwoWay = 1;

    private readonly BackupJob _job;

    public AddEditBackupDialog(XamlRoot xamlRoot, BackupJob? existing = null)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        Title = Loc.T(existing != null ? "Backup_Edit" : "Backup_Add");
        PrimaryButtonText = Loc.T(existing != null ? "Common_Save" : "Common_Add");
        CloseButtonText = Loc.T("Common_Cancel");

        // An edit keeps every setting this dialog does not show.
        _job = existing ?? new BackupJob { IsEnabled = true };
        SourcePathBox.Text = _job.SourcePath;
        // The source identifies the job, so an edit cannot change it.
        SourcePathBox.IsEnabled = existing == null;
        DestinationPathBox.Text = _job.Destinations.FirstOrDefault()?.Path ?? "";
        EnabledSwitch.IsOn = _job.IsEnabled;
        WatchSwitch.IsOn = _job.WatchForChanges;
        TwoWayCheck.IsChecked = _job.SyncMode == TwoWay;
        ExcludedPathsBox.Text = string.Join(Environment.NewLine, _job.FileRules.Where(IsExcludedPath).Select(r => r.Value));
        ApplyTwoWay();
        Validate(this, new RoutedEventArgs());
    }

    /// <summary>Shows the two-way choice; a server without two-way sync gets one-way backups only.</summary>
    public bool ServerSupportsTwoWay
    {
        set
        {
            TwoWayRow.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            if (!value) TwoWayCheck.IsChecked = false;
            ApplyTwoWay();
        }
    }

    /// <summary>Shows the excluded paths; a server without path rules keeps the job's rules as they are.</summary>
    public bool ServerSupportsPathRules
    {
        set => ExcludedPathsBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>A new two-way sync whose first pass the user wants to preview before it is enabled.</summary>
    public bool WantsPreview => IsTwoWay && PreviewCheck.Visibility == Visibility.Visible && PreviewCheck.IsChecked == true;

    private bool IsTwoWay => TwoWayRow.Visibility == Visibility.Visible && TwoWayCheck.IsChecked == true;

    public BackupJob Result
    {
        get
        {
            _job.SourcePath = SourcePathBox.Text.Trim();
            var destination = DestinationPathBox.Text.Trim();
            if (_job.Destinations.Count == 0)
                _job.Destinations.Add(new BackupJobDestination { Path = destination });
            else
                _job.Destinations[0].Path = destination;
            _job.IsEnabled = EnabledSwitch.IsOn;
            _job.WatchForChanges = WatchSwitch.IsOn;
            _job.SyncMode = IsTwoWay ? TwoWay : OneWay;
            if (ExcludedPathsBox.Visibility == Visibility.Visible)
            {
                _job.FileRules.RemoveAll(IsExcludedPath);
                foreach (var line in ExcludedPathsBox.Text.Split('\r', '\n'))
                {
                    if (line.Trim().Length == 0) continue;
                    _job.FileRules.Add(new BackupFileRule
                    {
                        Kind = BackupRuleKind.RelativePaths,
                        Value = line.Trim(),
                        IsBlackList = true,
                        ApplyToFolder = true,
                        ApplyToFile = true,
                    });
                }
            }
            return _job;
        }
    }

    private static bool IsExcludedPath(BackupFileRule rule) => rule.Kind == BackupRuleKind.RelativePaths && rule.IsBlackList;

    private void TwoWay_Click(object sender, RoutedEventArgs e) => ApplyTwoWay();

    /// <summary>The preview is offered only when a two-way sync is being set up, not for one already running.</summary>
    private void ApplyTwoWay()
        => PreviewCheck.Visibility = TwoWayCheck.IsChecked == true && !_job.TwoWayBootstrapped
            ? Visibility.Visible
            : Visibility.Collapsed;

    private void Validate(object sender, RoutedEventArgs e)
        => IsPrimaryButtonEnabled = SourcePathBox.Text.Trim().Length > 0 && DestinationPathBox.Text.Trim().Length > 0;
}
