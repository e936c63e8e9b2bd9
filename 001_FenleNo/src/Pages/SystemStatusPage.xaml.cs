using System.ComponentModel;
using FenleNo.Core.Models;
using FenleNo.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace FenleNo.Pages;

/// <summary>The engine's state: CPU, memory, speeds, caches; open file handles; online devices.</summary>
public sealed partial class SystemStatusPage : Page
{
    public SystemStatusViewModel ViewModel { get; } = new();

    public SystemStatusPage()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        ViewModel.PropertyChanged += OnViewModelChanged;
        await ViewModel.LoadCommand.ExecuteAsync(null);
        ShowOverview();
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        ViewModel.PropertyChanged -= OnViewModelChanged;
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(SystemStatusViewModel.RunInfo) or nameof(SystemStatusViewModel.DiskCache))
            ShowOverview();
    }

    private void ShowOverview()
    {
        if (ViewModel.RunInfo is { } info)
        {
            CpuText.Text = $"CPU {info.CpuUsage:0.0}%";
            MemoryText.Text = $"Memory {ByteFormatter.Format(info.MemoryUsageKb * 1024)} ({info.MemoryUsagePercent:0}%)";
            SpeedText.Text = $"↓ {ByteFormatter.Format(info.DownloadSpeed)}/s   ↑ {ByteFormatter.Format(info.UploadSpeed)}/s";
            CountsText.Text = $"Handles {info.FileHandleCount}   Dir cache {info.DirCacheCount}   Temp files {info.TempFileCount}";
        }
        DiskCacheText.Text = ViewModel.DiskCache is { } cache
            ? $"Disk cache {ByteFormatter.Format((long)cache.TotalBytes)} / {ByteFormatter.Format((long)cache.MaxBytes)}, {cache.EntryCount} entries"
            : "";
    }
}
