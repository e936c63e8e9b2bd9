using FenleNo.Core.Models;
using FenleNo.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>Backups and two-way syncs: list, enable or disable, run now, remove.</summary>
public sealed partial class BackupsPage : Page
{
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
