/*
 * Shows the engine's status as a set of cards. Navigation subscribes to the view model's changes
 * and runs its load, then fills the cards from RunInfo and DiskCache. Each later change to either
 * property fills them again. Sampling runs from Loaded to Unloaded, and the Live button can stop
 * or restart it; the change subscription lasts from OnNavigatedTo to OnNavigatedFrom.
 */
using System.ComponentModel;
using FenleNo.Core.Models;
using FenleNo.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>
/// The engine's state: CPU, memory, speeds, caches, sampled every second while the page is shown;
/// open file handles; online devices.
/// </summary>
public sealed partial class SystemStatusPage : Page
{
    public SystemStatusViewModel ViewModel { get; } = new();

    public SystemStatusPage()
    {
        InitializeComponent();
        // The page sits in a Settings tab whose frame is never navigated away from, so sampling
        // follows the page onto and off the screen.
        Loaded += (_, _) => _ = ViewModel.StartPollingAsync();
        Unloaded += (_, _) => ViewModel.StopPollingCommand.Execute(null);
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // The handler is subscribed before the load, so a RunInfo or DiskCache set during loading
        // already redraws the cards. OnNavigatedFrom removes it, so each navigation adds exactly
        // one handler.
        ViewModel.PropertyChanged += OnViewModelChanged;
        await ViewModel.LoadCommand.ExecuteAsync(null);
        ShowOverview();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        ViewModel.PropertyChanged -= OnViewModelChanged;
    }

    private void Live_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsPolling)
            ViewModel.StopPollingCommand.Execute(null);
        else
            _ = ViewModel.StartPollingAsync();
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other view-model properties, such as the polling state, leave the cards untouched.
        if (e.PropertyName is nameof(SystemStatusViewModel.RunInfo) or nameof(SystemStatusViewModel.DiskCache))
            ShowOverview();
    }

    private void ShowOverview()
    {
        if (ViewModel.RunInfo is { } info)
        {
            // CPU usage is a percentage, so 37.5 shows as "37.5" and fills the card to 0.375.
            CpuCard.Value = $"{info.CpuUsage:0.0}";
            CpuCard.Fraction = info.CpuUsage / 100;
            // Memory arrives in kilobytes and is scaled to bytes for the formatter, so 2048 KB
            // becomes 2,097,152 bytes.
            MemoryCard.Value = ByteFormatter.Format(info.MemoryUsageKb * 1024);
            MemoryCard.Sub = $"{info.MemoryUsagePercent:0}%";
            MemoryCard.Fraction = info.MemoryUsagePercent / 100;
            DownloadCard.Value = ByteFormatter.FormatSpeed(info.DownloadSpeed);
            UploadCard.Value = ByteFormatter.FormatSpeed(info.UploadSpeed);
            HandlesCard.Value = $"{info.FileHandleCount}";
            HandlesCard.Sub = $"Dir cache {info.DirCacheCount}   Temp files {info.TempFileCount}";
        }
        if (ViewModel.DiskCache is { } cache)
        {
            DiskCacheCard.Value = ByteFormatter.Format((long)cache.TotalBytes);
            DiskCacheCard.Sub = cache.HasLimit
                ? $"of {ByteFormatter.Format((long)cache.MaxBytes)}, {cache.EntryCount} entries"
                : $"{cache.EntryCount} entries";
            // Without a limit the fraction is null; with one, 512 MB used of 2048 MB gives 0.25.
            DiskCacheCard.Fraction = cache.HasLimit ? (double)cache.TotalBytes / cache.MaxBytes : null;
        }
    }
}
