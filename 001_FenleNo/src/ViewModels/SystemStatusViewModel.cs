using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

/// <summary>
/// Backing view model for the Settings "System Status" section. Owns the 1s polling loop
/// and the 2-minute rolling history seeded with real samples.
/// </summary>
public partial class SystemStatusViewModel : ObservableObject
{
    private readonly GrpcClientService _grpc;
    private CancellationTokenSource _pollCts = new();

    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan HistoryWindow = TimeSpan.FromMinutes(2);

    public ObservableCollection<OpenFileHandle> OpenHandles { get; } = new();
    public ObservableCollection<OnlineDevice> OnlineDevices { get; } = new();
    public ObservableCollection<PerformanceHistoryPoint> History { get; } = new();

    [ObservableProperty]
    private RunInfo? _runInfo;

    [ObservableProperty]
    private DiskCacheStats? _diskCache;

    [ObservableProperty]
    private bool _isPolling;

    // Which inner tab is selected: 0=Performance Trends, 1=Open Files, 2=Online Devices.
    // Handles and device data are fetched lazily when the tab is selected.
    [ObservableProperty]
    private int _selectedTab;

    public SystemStatusViewModel()
    {
        // The gRPC client comes from the app's service container and must be registered there.
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        RunInfo = await _grpc.GetRunningInfoAsync();
        DiskCache = await _grpc.GetFileBufferDiskCacheStatsAsync();

        // Seed history with the initial sample
        if (RunInfo != null) AppendHistory(RunInfo);

        await LoadTabDataAsync();
    }

    [RelayCommand]
    public async Task StartPollingAsync()
    {
        // Whichever source is current is cancelled before being replaced, so a pending delay of an
        // earlier loop ends.
        _pollCts.Cancel();
        _pollCts = new CancellationTokenSource();

        IsPolling = true;
        try
        {
            while (!_pollCts.IsCancellationRequested)
            {
                var info = await _grpc.GetRunningInfoAsync(_pollCts.Token);
                RunInfo = info;
                // A null sample still clears RunInfo but adds no history point.
                if (info != null) AppendHistory(info);

                DiskCache = await _grpc.GetFileBufferDiskCacheStatsAsync(_pollCts.Token);

                // The wait starts after both calls return, so one cycle takes 1s plus the time of
                // both calls.
                await Task.Delay(PollInterval, _pollCts.Token);
            }
        }
        catch (OperationCanceledException) { /* normal shutdown */ }
        finally
        {
            // IsPolling is cleared even when a call throws something other than cancellation.
            IsPolling = false;
        }
    }

    [RelayCommand]
    public void StopPolling() => _pollCts.Cancel();

    [RelayCommand]
    public void ClearHistory() => History.Clear();

    private void AppendHistory(RunInfo info)
    {
        History.Add(new PerformanceHistoryPoint(
            DateTime.Now,
            info.CpuUsage,
            info.MemoryUsagePercent,
            info.DownloadSpeed,
            info.UploadSpeed));

        // Trim points older than the 2-minute window
        var cutoff = DateTime.Now - HistoryWindow;
        // Points are added in time order, so trimming from the front stops at the first point
        // inside the window. At 1s polling, about 120 points remain.
        while (History.Count > 0 && History[0].Timestamp < cutoff)
            History.RemoveAt(0);
    }

    [RelayCommand]
    private async Task RefreshTabAsync() => await LoadTabDataAsync();

    partial void OnSelectedTabChanged(int value)
    {
        // Fire-and-forget: a failed fetch must not leave SelectedTab un-updated.
        _ = LoadTabDataAsync();
    }

    private async Task LoadTabDataAsync()
    {
        // Tab 0 fetches nothing here. Its data comes from LoadAsync and polling.
        switch (SelectedTab)
        {
            case 1:
                var handles = await _grpc.GetOpenFileHandlesAsync();
                // The list is cleared only after the fetch returns, so a failed fetch leaves the
                // previous rows.
                OpenHandles.Clear();
                foreach (var h in handles) OpenHandles.Add(h);
                break;
            case 2:
                var devices = await _grpc.GetOnlineDevicesAsync();
                OnlineDevices.Clear();
                foreach (var d in devices) OnlineDevices.Add(d);
                break;
        }
    }
}

/// <summary>One sample of the engine's load for the performance chart (speeds in bytes/s).</summary>
public sealed record PerformanceHistoryPoint(
    DateTime Timestamp,
    double CpuUsage,
    double MemoryUsagePercent,
    long DownloadSpeed,
    long UploadSpeed);
