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
/// Settings in tabs: general and start-up, the account with its plan (membership), transfers,
/// security, devices, audio output, file types, system status, performance and about.
/// AppState.SettingsInitialTab ("Account", "Transfers"...) picks the tab it opens on.
/// </summary>
public sealed partial class SettingsPage : Page
{
    public SettingsViewModel ViewModel { get; } = new();

    public AudioSettingsViewModel Audio { get; } = new();

    public SystemIntegrationViewModel Integration { get; } = new();

    private readonly AppState _appState = App.Services.GetRequiredService<AppState>();

    public SettingsPage()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The hint is one-shot: read and cleared.
        var initialTab = _appState.SettingsInitialTab;
        _appState.SettingsInitialTab = "";
        if (Tabs.Items.OfType<PivotItem>().FirstOrDefault(t => t.Tag as string == initialTab) is { } tab)
            Tabs.SelectedItem = tab;

        await ViewModel.LoadCommand.ExecuteAsync(null);
        await ViewModel.Load2FAStatusAsync();
        await ViewModel.Membership.LoadCommand.ExecuteAsync(null);
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        Audio.Dispose();
    }

    /// <summary>Opens the cloud's offline-download task list for the folder shown on the Files page.</summary>
    public async void ShowOfflineDownloads()
    {
        Tabs.SelectedItem = AccountTab;
        var path = string.IsNullOrEmpty(_appState.FilesVisiblePath) ? "/" : _appState.FilesVisiblePath;
        await new OfflineDownloadManagerDialog(XamlRoot, path).ShowAsync();
    }

    // The pages inside tabs load when their tab is first shown.
    private void Tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (Tabs.SelectedItem == SecurityTab && SecurityFrame.Content is null)
            SecurityFrame.Navigate(typeof(SecurityPage));
        else if (Tabs.SelectedItem == DevicesTab && DevicesFrame.Content is null)
            DevicesFrame.Navigate(typeof(DevicesPage));
        else if (Tabs.SelectedItem == StatusTab && StatusFrame.Content is null)
            StatusFrame.Navigate(typeof(SystemStatusPage));
        else if (Tabs.SelectedItem == PerformanceTab && PerformanceFrame.Content is null)
            PerformanceFrame.Navigate(typeof(PerformancePage));
        else if (Tabs.SelectedItem == AboutTab && AboutFrame.Content is null)
            AboutFrame.Navigate(typeof(AboutPage));
        else if (Tabs.SelectedItem == IntegrationTab)
            Integration.Refresh();
    }

    private void PlanList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PlanList.SelectedItem is FenleNoPlan plan)
            ViewModel.Membership.SelectPlan(plan);
    }

    private async void Join_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.Membership.JoinAsync();
        // A plan that needs paying opens the payment page in the browser.
        if (ViewModel.Membership.BuildAlipayUri() is { } uri && await Windows.System.Launcher.LaunchUriAsync(uri))
            ViewModel.Membership.MarkAlipayLaunched();
    }

    private async void PaymentDone_Click(object sender, RoutedEventArgs e)
        => await ViewModel.Membership.PaymentCompletedAsync();

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.Membership.CheckActivationAsync();
        if (ViewModel.Membership.ActivationPreview is not null && await ViewModel.Membership.ActivatePlanAsync())
            await ViewModel.ReloadAccountAsync();
    }

    private void OfflineDownloads_Click(object sender, RoutedEventArgs e) => ShowOfflineDownloads();
}
