using FenleNo.Core.Media.Live;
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
        // The pickers whose options the code holds: index i is All[i] and TargetRates[i - 1]
        // (0 = automatic).
        EvictionCombo.ItemsSource = EvictionStrategyNames.Labels().ToList();
        TargetRateCombo.ItemsSource = AudioSettingsViewModel.TargetRates
            .Select(r => $"{r / 1000.0:0.#} kHz").Prepend("Automatic").ToList();
        ProgressSyncPanel.OpenPlans = () => Tabs.SelectedItem = AccountTab;
        Loc.I.LanguageChanged += OnLanguageChanged;
        Unloaded += (_, _) => Loc.I.LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>A language picked on the General tab re-reads every text the tabs' view models give.</summary>
    private void OnLanguageChanged(object? sender, EventArgs e) => DispatcherQueue?.TryEnqueue(() =>
    {
        ViewModel.RefreshLocalizedText();
        ViewModel.Relocalize();
        Audio.RefreshLocalizedText();
        Integration.RefreshLocalizedText();
    });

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
        await LoadCachesAndLogsAsync();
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
        else if (Tabs.SelectedItem == GeneralTab)
            ProgressSyncPanel.OnShown();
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

    // -------- Caches, logs, webhooks, AI subtitles (General and Transfers tabs) --------

    /// <summary>The sizes and lists the backend and the local caches report; a vacuum already
    /// running is followed to its end.</summary>
    private async Task LoadCachesAndLogsAsync()
    {
        await ViewModel.LoadDirCacheDbSizeAsync();
        if (ViewModel.IsVacuuming)
            _ = ViewModel.CheckVacuumProgressCommand.ExecuteAsync(null);
        await ViewModel.LoadDiskCacheAsync();
        await ViewModel.RefreshCacheSizeAsync();
        await ViewModel.RefreshPreviewCacheUsageAsync();
        await ViewModel.RefreshSeekThumbnailUsageAsync();
        await ViewModel.LoadLogFilesAsync();
    }

    private async void DiskCacheLocation_Click(object sender, RoutedEventArgs e)
        => await ViewModel.SaveDiskCacheLocationAsync();

    private async void DiskCacheMax_ValueChanged(NumberBox sender, NumberBoxValueChangedEventArgs args)
        => await ViewModel.SaveDiskCacheMaxAsync(args.NewValue);

    private async void EditDiskCacheFolder_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: DiskCacheFolderRule rule }) return;
        var dialog = new DiskCacheFolderDialog(XamlRoot, rule);
        var result = await dialog.ShowAsync();
        // The dialog's remove button hides it, so a removal closes with no button result.
        if (dialog.RemoveRequested)
            await ViewModel.RemoveDiskCacheFolderAsync(rule.Path);
        else if (result == ContentDialogResult.Primary)
            await ViewModel.SaveDiskCacheFolderAsync(dialog.Result);
    }

    private void RemoveBlacklistProcess_Click(object sender, RoutedEventArgs e)
        => ViewModel.RemoveBlacklistProcessCommand.Execute((sender as FrameworkElement)?.Tag as string);

    private void RemoveIgnoredExtension_Click(object sender, RoutedEventArgs e)
        => ViewModel.RemoveIgnoredExtensionCommand.Execute((sender as FrameworkElement)?.Tag as string);

    private void OpenLogFile_Click(object sender, RoutedEventArgs e)
    {
        // A log is a machine-local text file: it opens in the app's own text reader.
        if (sender is FrameworkElement { Tag: LogFileInfo file })
            App.Services.GetRequiredService<FenleNo.Media.MediaLauncher>().OpenLocalText(file.LocalPath);
    }

    private async void AddWebhook_Click(object sender, RoutedEventArgs e) => await ShowWebhookDialogAsync(null);

    private async void EditWebhook_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: WebhookConfig config })
            await ShowWebhookDialogAsync(config);
    }

    /// <summary>Add (no rule) or edit; the dialog saves through the view model and stays open on
    /// a refused save.</summary>
    private async Task ShowWebhookDialogAsync(WebhookConfig? existing)
        => await new WebhookDialog(XamlRoot, existing, ViewModel.WebhookTemplate,
            async (config, isEdit) => await ViewModel.SaveWebhookAsync(config, isEdit)).ShowAsync();

    private async void RemoveWebhook_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: WebhookConfig config })
            await ViewModel.RemoveWebhookCommand.ExecuteAsync(config);
    }

    /// <summary>The AI subtitle settings are the wizard's, opened here to edit them.</summary>
    private async void AiSubtitleSettings_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new AiSubtitleWizardDialog(App.Services.GetRequiredService<LiveTranslationSettings>(),
            Array.Empty<(long, string)>(), AiWizardMode.QueueEdit) { XamlRoot = XamlRoot };
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            dialog.Persist();
    }

    /// <summary>Runs both probes of <see cref="LiveTranslationSelfTest"/> on the saved settings.</summary>
    private async void AiSelfTest_Click(object sender, RoutedEventArgs e)
    {
        var settings = App.Services.GetRequiredService<LiveTranslationSettings>();
        AiSelfTestButton.IsEnabled = false;
        AiSelfTestRing.IsActive = true;
        try
        {
            Show(AiTranscribeResult, await LiveTranslationSelfTest.RunTranscribeAsync(settings, CancellationToken.None));
            Show(AiTranslateResult, await LiveTranslationSelfTest.RunTranslateAsync(settings, CancellationToken.None));
        }
        finally
        {
            AiSelfTestRing.IsActive = false;
            AiSelfTestButton.IsEnabled = true;
        }

        static void Show(InfoBar bar, (bool Ok, string Message) result)
        {
            bar.Severity = result.Ok ? InfoBarSeverity.Success : InfoBarSeverity.Error;
            bar.Message = result.Message;
            bar.IsOpen = true;
        }
    }
}
