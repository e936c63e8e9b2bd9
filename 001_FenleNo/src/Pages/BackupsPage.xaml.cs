using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Dialogs;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>
/// Backups and two-way syncs: list, add and edit (with a dry run of a new two-way sync), enable
/// or disable, run now, remove, sync issues, and the backup engine's resource limits.
/// </summary>
public sealed partial class BackupsPage : Page
{
    private readonly GrpcClientService _grpc = App.Services.GetRequiredService<GrpcClientService>();

    public BackupsViewModel ViewModel { get; } = new();

    public BackupsPage()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void Add_Click(object sender, RoutedEventArgs e) => await AddOrEditAsync(null);

    private async void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedBackup is { } job)
            await AddOrEditAsync(job);
    }

    /// <summary>
    /// Opens the backup dialog with the features the server has; a new two-way sync the user
    /// wants previewed goes through the dry run first, and cancelling that saves nothing.
    /// </summary>
    private async Task AddOrEditAsync(BackupJob? existing)
    {
        var (twoWay, pathRules) = await _grpc.GetBackupFeaturesAsync();
        var dialog = new AddEditBackupDialog(XamlRoot, existing)
        {
            ServerSupportsTwoWay = twoWay,
            ServerSupportsPathRules = pathRules,
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
            return;

        var job = dialog.Result;
        if (dialog.WantsPreview)
        {
            var preview = new TwoWayPreviewDialog(XamlRoot, _grpc, job, isAdd: existing == null);
            if (await preview.ShowAsync() == ContentDialogResult.None)
                return;
            job = preview.Result;
        }

        if (existing == null)
            await ViewModel.AddBackupAsync(job);
        else
            await ViewModel.UpdateBackupAsync(job);
    }

    private async void SyncIssues_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedBackup is not { } job)
            return;
        await new SyncIssuesDialog(XamlRoot, _grpc, job).ShowAsync();
        // Resolving issues changes the job's counts and state.
        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private async void ResourceLimits_Click(object sender, RoutedEventArgs e)
    {
        var settings = await _grpc.GetSystemSettingsAsync();
        if (settings == null)
        {
            ViewModel.StatusMessage = Loc.T("Common_UnknownError");
            return;
        }
        var dialog = new BackupResourceLimitsDialog(XamlRoot, settings)
        {
            ServerSupportsTwoWay = await _grpc.SupportsTwoWayBackupAsync(),
        };
        dialog.PrimaryButtonText = Loc.T("Common_Save");
        dialog.CloseButtonText = Loc.T("Common_Cancel");
        if (await dialog.ShowAsync() == ContentDialogResult.Primary && !await _grpc.SetSystemSettingsAsync(dialog.Result))
            ViewModel.StatusMessage = Loc.T("Settings_SaveFailed");
    }

    private async void Enabled_Toggled(object sender, RoutedEventArgs e)
    {
        // The switch shows the job's state as loaded; only a change by the user reaches the service.
        if (sender is ToggleSwitch { Tag: BackupJob job } toggle && toggle.IsOn != job.IsEnabled)
            await ViewModel.ToggleEnabledCommand.ExecuteAsync(job);
    }

    private async void RunNow_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: BackupJob job })
            await ViewModel.RunNowCommand.ExecuteAsync(job);
    }

    private async void Remove_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: BackupJob job })
            await ViewModel.RemoveCommand.ExecuteAsync(job);
    }
}
