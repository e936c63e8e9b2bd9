/*
 * Renders the dashboard: a storage card, feature tiles, active downloads, system metrics and
 * recent files, all read from a DashboardViewModel and other services taken from the app's service
 * container. Navigating to the page attaches handlers for view-model, cloud-list, language,
 * recent-file and progress events. It then runs the load command, draws everything and starts a
 * five-second stats poll. Navigating away stops the timer and detaches the same handlers. Every
 * event handler queues its work on the page's DispatcherQueue and sends each change only to the
 * Update methods that show it. Taps write hints such as a start folder or settings tab into the
 * shared AppState before asking it to navigate.
 */
using FenleNo.Components;
using FenleNo.Core.Models;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using FenleNo.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace FenleNo.Pages;

public sealed partial class DashboardPage : Page
{
    /// <summary>
    /// Shared application state, used both to navigate and to pass hints to the page being opened.
    /// </summary>
    private readonly AppState _appState;
    private readonly RecentFilesStore _recentFiles = App.Services.GetRequiredService<RecentFilesStore>();
    /// <summary>
    /// Polls runtime stats every five seconds; it is started only after the first load and stopped
    /// on leaving the page.
    /// </summary>
    private readonly DispatcherTimer _statsTimer = new() { Interval = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// True between OnNavigatedTo and OnNavigatedFrom; checked after the awaited load so the timer
    /// is not started if the user left while loading.
    /// </summary>
    private bool _isActive;

    public DashboardViewModel ViewModel { get; } = App.Services.GetRequiredService<DashboardViewModel>();

    public DashboardPage()
    {
        InitializeComponent();
        _appState = App.Services.GetRequiredService<AppState>();
        _statsTimer.Tick += StatsTimer_Tick;
        // Fills the tiles from whatever the view model already holds, so they are not blank before
        // the first load completes.
        UpdateTiles();
    }

    protected override async void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        _isActive = true;
        // Each subscription here is undone in OnNavigatedFrom, so the page stops reacting to these
        // sources once it is off screen.
        ViewModel.PropertyChanged += OnViewModelChanged;
        ViewModel.CloudApis.CollectionChanged += OnCloudsChanged;
        Loc.I.LanguageChanged += OnLanguageChanged;
        _recentFiles.Entries.CollectionChanged += OnRecentFilesChanged;
        ProgressStore.Changed += OnProgressChanged;

        // The storage card shows its loading state only while the load command is awaited.
        HeroCard.IsLoading = true;
        await ViewModel.LoadCommand.ExecuteAsync(null);
        HeroCard.IsLoading = false;
        UpdateAll();
        UpdateRecentFiles();
        if (_isActive) _statsTimer.Start();
    }

    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        _isActive = false;
        // The timer is stopped first so no further ticks call RefreshStatsAsync after the page has
        // been left.
        _statsTimer.Stop();
        ViewModel.PropertyChanged -= OnViewModelChanged;
        ViewModel.CloudApis.CollectionChanged -= OnCloudsChanged;
        Loc.I.LanguageChanged -= OnLanguageChanged;
        _recentFiles.Entries.CollectionChanged -= OnRecentFilesChanged;
        ProgressStore.Changed -= OnProgressChanged;
    }

    // ---- Recent files -----------------------------------------------------

    private void OnProgressChanged() => DispatcherQueue.TryEnqueue(() =>
    {
        // Only the first five entries are refreshed, the same five that UpdateRecentFiles puts on
        // screen.
        foreach (var entry in _recentFiles.Entries.Take(5))
            entry.Display.RefreshResumeFraction();
    });

    /// <summary>
    /// The collection may change off the UI thread, so the rebuild is queued on the dispatcher.
    /// </summary>
    private void OnRecentFilesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
        DispatcherQueue.TryEnqueue(UpdateRecentFiles);

    private void UpdateRecentFiles()
    {
        // A new list is built on each call and assigned as ItemsSource, which replaces the shown
        // rows. With 7 entries the first 5 appear; with none, the list collapses and the empty
        // text shows.
        var entries = _recentFiles.Entries.Take(5).ToList();
        RecentFilesList.ItemsSource = entries;
        RecentFilesList.Visibility = entries.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        RecentFilesEmpty.Visibility = entries.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    private void RecentFileRow_Click(object sender, Microsoft.UI.Xaml.Controls.ItemClickEventArgs e)
    {
        // Clicks on anything other than a RecentFileEntry are ignored.
        if (e.ClickedItem is not RecentFileEntry entry) return;
        // Both hints are set before NavigateTo so the Files page can open the parent folder and
        // pick out this file.
        _appState.FilesInitialPath = entry.ParentPath;
        _appState.FilesRevealName = entry.Name;
        _appState.NavigateTo("Files");
    }

    // ---- Stats timer -------------------------------------------------------

    private async void StatsTimer_Tick(object? sender, object e)
    {
        // Refresh failures are logged and swallowed here, so one failed tick does not propagate
        // out of this async void handler and the timer keeps running.
        try
        {
            await ViewModel.RefreshStatsAsync();
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }

    // ---- Updates ------------------------------------------------------------

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Reapplies every localized label through UpdateAll; the recent-files list is not rebuilt
        // here.
        DispatcherQueue.TryEnqueue(UpdateAll);
    }

    private void OnCloudsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // The cloud list feeds both the storage slices and the Clouds tile count.
        DispatcherQueue.TryEnqueue(() => { UpdateHero(); UpdateTiles(); });
    }

    private void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Each property name maps to the smallest set of Update methods that display it; names not
        // listed cause no redraw.
        switch (e.PropertyName)
        {
            case nameof(DashboardViewModel.RunInfo):
                DispatcherQueue.TryEnqueue(UpdateSystemCard);
                break;
            case nameof(DashboardViewModel.TransferCounts):
                // TransferCounts drives both the Transfers tile and the badge in the
                // active-transfers section.
                DispatcherQueue.TryEnqueue(() => { UpdateTiles(); UpdateActiveTransfers(); });
                break;
            case nameof(DashboardViewModel.ActiveDownloads):
                DispatcherQueue.TryEnqueue(UpdateActiveTransfers);
                break;
            case nameof(DashboardViewModel.AccountStatus):
            case nameof(DashboardViewModel.CloudApis):
            case nameof(DashboardViewModel.StorageUsed):
            case nameof(DashboardViewModel.StorageTotal):
                DispatcherQueue.TryEnqueue(UpdateHero);
                break;
            case nameof(DashboardViewModel.ApiTokenCount):
            case nameof(DashboardViewModel.MountCount):
                DispatcherQueue.TryEnqueue(UpdateTiles);
                break;
            case nameof(DashboardViewModel.WebDavUserCount):
            case nameof(DashboardViewModel.WebDavEnabled):
            case nameof(DashboardViewModel.BackupCount):
                // These values appear both on tiles and on the system card, so both are redrawn.
                DispatcherQueue.TryEnqueue(() => { UpdateTiles(); UpdateSystemCard(); });
                break;
        }
    }

    /// <summary>
    /// Redraws every section except recent files, which have their own handler.
    /// </summary>
    private void UpdateAll()
    {
        UpdateHero();
        UpdateTiles();
        UpdateActiveTransfers();
        UpdateSystemCard();
    }

    // ---- Hero / storage -----------------------------------------------------

    private void UpdateHero()
    {
        var clouds = ViewModel.CloudApis.ToList();
        var used = ViewModel.StorageUsed;
        var total = ViewModel.StorageTotal;

        HeroCard.UsedLabel = FormatStorageBytes(used);
        // When the total is zero or negative, the quota shows a dash and the fraction is 0, so
        // there is no division. Example: 5 GiB used of 20 GiB gives a fraction of 0.25.
        HeroCard.QuotaLabel = total > 0
            ? string.Format(Loc.T("Dashboard_StorageOf"), FormatStorageBytes(total)) : "—";
        HeroCard.Fraction = total > 0 ? (double)used / total : 0;
        HeroCard.ExtraSubtitle = clouds.Count > 0
            ? string.Format(Loc.T("Dashboard_StorageAcross"), clouds.Count) : "";
        // With no account status, the badge text is empty and the lifetime flag is false.
        HeroCard.BadgeText = ViewModel.AccountStatus?.Plan ?? "";
        HeroCard.BadgeIsLifetime = ViewModel.AccountStatus?.IsLifetimePlan ?? false;

        // Only clouds with used space get a slice, ordered largest first. Each slice is labelled
        // with the nickname, or the cloud name when the nickname is empty, and coloured by
        // provider key.
        HeroCard.SetSlices(clouds
            .Where(c => c.UsedSpace > 0)
            .OrderByDescending(c => c.UsedSpace)
            .Select(c => new CDStorageSlice
            {
                ProviderKey = c.ProviderKey,
                DisplayName = string.IsNullOrEmpty(c.NickName) ? c.CloudName : c.NickName,
                SizeLabel = FormatStorageBytes(c.UsedSpace),
                Color = CloudProviderInfo.BrandColor(c.ProviderKey)
            })
            .ToList());
    }

    // ---- Service tiles ------------------------------------------------------

    private void UpdateTiles()
    {
        FilesTile.Subtitle = Loc.T("Dashboard_FilesDesc");

        int clouds = ViewModel.CloudApis.Count;
        CloudsTile.Count = clouds;
        CloudsTile.Subtitle = clouds > 0
            ? string.Format(Loc.T("Dashboard_TileXConnected"), clouds)
            : Loc.T("Dashboard_CloudsDesc");

        int mounts = ViewModel.MountCount;
        MountsTile.Count = mounts;
        MountsTile.Subtitle = mounts > 0
            ? string.Format(Loc.T("Dashboard_TileXMounted"), mounts)
            : Loc.T("Dashboard_MountsDesc");

        int backups = ViewModel.BackupCount;
        BackupsTile.Count = backups;
        // Zero or fewer shows the generic description; 1 picks the singular key and 3 the plural,
        // each formatted with the count.
        BackupsTile.Subtitle = backups <= 0 ? Loc.T("Dashboard_BackupsDesc")
            : string.Format(Loc.T(backups == 1 ? "Dashboard_TileXSchedule" : "Dashboard_TileXSchedules"), backups);

        int active = ViewModel.TransferCounts.TotalActive;
        TransfersTile.Count = active;
        TransfersTile.Subtitle = active > 0
            ? string.Format(Loc.T("Dashboard_TileXActive"), active)
            : Loc.T("Dashboard_TileIdle");

        int webUsers = ViewModel.WebDavUserCount;
        // When WebDAV is disabled the count is forced to 0 whatever the user total. The subtitle
        // checks disabled first, then enabled with no users, then the user count.
        WebDavTile.Count = ViewModel.WebDavEnabled ? webUsers : 0;
        WebDavTile.Subtitle = !ViewModel.WebDavEnabled ? Loc.T("Dashboard_Disabled")
            : webUsers <= 0 ? Loc.T("Dashboard_TileEnabled")
            : string.Format(Loc.T(webUsers == 1 ? "Dashboard_TileXUser" : "Dashboard_TileXUsers"), webUsers);

        int tokens = ViewModel.ApiTokenCount;
        ApiTokensTile.Count = tokens;
        ApiTokensTile.Subtitle = tokens <= 0 ? Loc.T("Dashboard_ApiTokensDesc")
            : string.Format(Loc.T(tokens == 1 ? "Dashboard_TileXToken" : "Dashboard_TileXTokens"), tokens);

        MediaTile.Subtitle = Loc.T("Dashboard_MediaClientDesc");
        SettingsTile.Subtitle = Loc.T("Dashboard_SettingsDesc");
    }

    // ---- Active transfers ----------------------------------------------------

    private void UpdateActiveTransfers()
    {
        int active = ViewModel.TransferCounts.TotalActive;
        TransfersBadge.Text = active.ToString();
        // The badge background is the brand colour at 18% opacity over the brand-coloured text.
        TransfersBadge.BackgroundColor = ThemeBrushTint("CDBrandBrush", 0.18);
        TransfersBadge.ForegroundColor = ThemeBrush("CDBrandBrush");
        TransfersBadge.Visibility = active > 0 ? Visibility.Visible : Visibility.Collapsed;

        var tasks = ViewModel.ActiveDownloads;
        NoTransfersText.Visibility = tasks.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        TransferRows.Visibility = tasks.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

        // Rows are cleared and rebuilt from the current downloads on each call rather than updated
        // in place.
        TransferRows.Children.Clear();
        foreach (var task in tasks)
            TransferRows.Children.Add(BuildTransferRow(task));
    }

    private FrameworkElement BuildTransferRow(DownloadTask task)
    {
        // An unknown size of 0 is treated as 1 to avoid dividing by zero, and the result is
        // clamped to 0..1. Example: 512 of 2048 bytes gives 0.25, so the bar value is 25.
        long total = Math.Max(1, task.FileSize);
        double fraction = Math.Clamp((double)task.DownloadedBytes / total, 0, 1);
        // A task with no speed and no bytes is shown as queued with a muted fill. A finished one
        // (fraction 1) is green; anything else in progress is orange.
        bool queued = task.Speed <= 0 && task.DownloadedBytes <= 0;
        string speedText = queued ? Loc.T("Dashboard_TransferQueued") : task.SpeedFormatted;
        string fillKey = queued ? "CDOnSurfaceVariantBrush"
            : (fraction >= 1 ? "CDAccentGreenBrush" : "CDAccentOrangeBrush");

        var header = new Grid();
        // The name takes the star column and the speed the auto column, so a long name is cut with
        // an ellipsis instead of pushing the speed out.
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var name = new TextBlock
        {
            Text = task.FileName,
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("CDOnSurfaceBrush"),
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.NoWrap
        };
        var speed = new TextBlock
        {
            Text = speedText,
            FontSize = 12,
            Margin = new Microsoft.UI.Xaml.Thickness(8, 0, 0, 0),
            Foreground = ThemeBrush(queued ? "CDOnSurfaceVariantBrush" : "CDOnSurfaceBrush")
        };
        Grid.SetColumn(speed, 1);
        header.Children.Add(name);
        header.Children.Add(speed);

        var bar = new ProgressBar
        {
            Minimum = 0,
            Maximum = 100,
            Value = fraction * 100,
            Height = 4,
            Foreground = ThemeBrush(fillKey),
            Background = ThemeBrush("CDSurfaceVariantBrush")
        };

        var row = new StackPanel { Spacing = 6, Children = { header, bar } };
        // Screen readers hear the file name followed by the speed or queued text.
        AutomationProperties.SetName(row, task.FileName + " " + speedText);
        return row;
    }

    // ---- System card ---------------------------------------------------------

    private void UpdateSystemCard()
    {
        var info = ViewModel.RunInfo;
        // With no RunInfo yet, the metric texts and bars keep their previous values, while the
        // WebDAV and backup parts below still update.
        if (info != null)
        {
            // CpuUsage is treated as a percentage: 37.5 becomes a 0.375 bar and the text "37.5%".
            double cpu = Math.Clamp(info.CpuUsage / 100.0, 0, 1);
            CpuValue.Text = $"{info.CpuUsage:F1}%";
            SetBar(CpuBarFill, CpuBarRest, cpu);
            AutomationProperties.SetName(CpuRow, Loc.T("Dashboard_MetricCpu") + " " + CpuValue.Text);

            // Memory usage is a ratio of kilobytes, 0 when the total is unknown. Example: 4194304
            // of 16777216 KB gives 0.25, shown as "25%".
            double mem = info.TotalMemoryKb > 0
                ? Math.Clamp((double)info.MemoryUsageKb / info.TotalMemoryKb, 0, 1) : 0;
            MemoryValue.Text = $"{mem * 100:F0}%";
            SetBar(MemoryBarFill, MemoryBarRest, mem);
            AutomationProperties.SetName(MemoryRow, Loc.T("Dashboard_MetricMemory") + " " + MemoryValue.Text);

            DownloadValue.Text = FormatSpeed(info.DownloadSpeed);
            UploadValue.Text = FormatSpeed(info.UploadSpeed);
            AutomationProperties.SetName(DownloadRow, Loc.T("Dashboard_MetricDownload") + " " + DownloadValue.Text);
            AutomationProperties.SetName(UploadRow, Loc.T("Dashboard_MetricUpload") + " " + UploadValue.Text);
        }

        WebDavValue.Text = ViewModel.WebDavEnabled ? Loc.T("Dashboard_SystemOnline") : Loc.T("Dashboard_SystemOffline");
        WebDavValue.Foreground = ThemeBrush(ViewModel.WebDavEnabled ? "CDAccentGreenBrush" : "CDOnSurfaceVariantBrush");
        AutomationProperties.SetName(WebDavRow, Loc.T("Dashboard_SystemWebDavMount") + " " + WebDavValue.Text);

        int backups = ViewModel.BackupCount;
        // The summary box is hidden at zero backups, but its text is still set so it is current
        // when shown.
        BackupSummaryBox.Visibility = backups > 0 ? Visibility.Visible : Visibility.Collapsed;
        BackupSummaryText.Text = string.Format(Loc.T("Dashboard_SystemBackupSummary"), backups);
    }

    private static void SetBar(ColumnDefinition fill, ColumnDefinition rest, double fraction)
    {
        // Fill and rest are star widths that always add up to 1. Example: 0.3 gives 0.3* filled
        // and 0.7* empty.
        double f = Math.Clamp(fraction, 0, 1);
        fill.Width = new GridLength(f, GridUnitType.Star);
        rest.Width = new GridLength(1 - f, GridUnitType.Star);
    }

    // ---- Events --------------------------------------------------------------

    private void Tile_Tapped(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // A tile's Tag holds the name of the page to open; tiles without a string Tag do nothing.
        if (sender is CDFeatureTile tile && tile.Tag is string page)
            _appState.NavigateTo(page);
    }

    private void Hero_Tapped(object sender, RoutedEventArgs e)
    {
        _appState.NavigateTo("Files");
    }

    private void Membership_Tapped(object sender, RoutedEventArgs e)
    {
        // The tab hint is set before navigating so Settings can open on the Account tab.
        _appState.SettingsInitialTab = "Account";
        _appState.NavigateTo("Settings");
    }

    private void Nav_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement f && f.Tag is string t)
            _appState.NavigateTo(t);
    }

    private void Search_Click(object sender, RoutedEventArgs e) =>
        _appState.NavigateTo("Files");

    private async void Refresh_Click(object sender, RoutedEventArgs e)
    {
        // Same load sequence as OnNavigatedTo, but it does not touch the timer or the recent-files
        // list.
        HeroCard.IsLoading = true;
        await ViewModel.LoadCommand.ExecuteAsync(null);
        HeroCard.IsLoading = false;
        UpdateAll();
    }

    // ---- Theme / formatting helpers -------------------------------------------

    private static Microsoft.UI.Xaml.Media.Brush ThemeBrush(string resourceKey) =>
        (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[resourceKey];

    private static Microsoft.UI.Xaml.Media.Brush ThemeBrushTint(string resourceKey, double opacity)
    {
        // Non-solid brushes are returned untinted. A solid one is copied into a new brush, so
        // changing its opacity leaves the shared resource as it is.
        if (ThemeBrush(resourceKey) is not Microsoft.UI.Xaml.Media.SolidColorBrush src) return ThemeBrush(resourceKey);
        var brush = new SolidColorBrush(src.Color);
        brush.Opacity = opacity;
        return brush;
    }

    private static string FormatStorageBytes(long bytes)
    {
        // Zero or negative sizes show a dash. Otherwise the value is divided by 1024 until it
        // drops below 1024 or reaches PB, with one decimal below 10. Example: 1536 gives "1.5 KB"
        // and 15728640 gives "15 MB".
        if (bytes <= 0) return "—";
        string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
        double value = bytes;
        int idx = 0;
        while (value >= 1024 && idx < units.Length - 1) { value /= 1024; idx++; }
        return value >= 10 ? $"{value:F0} {units[idx]}" : $"{value:F1} {units[idx]}";
    }

    private static string FormatSpeed(long bytesPerSecond)
    {
        // Same scaling as FormatStorageBytes but capped at GB/s, and it returns "0 B/s" for zero
        // or negative input. Example: 2621440 gives "2.5 MB/s".
        if (bytesPerSecond <= 0) return "0 B/s";
        string[] units = { "B/s", "KB/s", "MB/s", "GB/s" };
        double value = bytesPerSecond;
        int idx = 0;
        while (value >= 1024 && idx < units.Length - 1) { value /= 1024; idx++; }
        return value >= 10 ? $"{value:F0} {units[idx]}" : $"{value:F1} {units[idx]}";
    }
}
