/*
 * Lists mount points from the gRPC client service and runs mount, unmount, add, update and remove
 * requests through it. Each successful request reloads the whole list and both capability flags
 * through LoadAsync. A failed request leaves the list as it is and shows the service's message in
 * StatusMessage. IsEmpty is computed rather than generated, so it is re-announced from two places:
 * the collection's change event and the IsBusy change hook.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;

namespace FenleNo.ViewModels;

public partial class MountsViewModel : ObservableObject
{
    private readonly GrpcClientService _grpc;

    public ObservableCollection<MountPoint> MountPoints { get; } = [];

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private MountPoint? _selectedMount;
    [ObservableProperty] private bool _hasDriveLetters;
    [ObservableProperty] private bool _canMountBoth;
    [ObservableProperty] private string _statusMessage = "";

    public MountsViewModel()
    {
        // Resolved from App.Services, so the container must be built before this view model is
        // constructed.
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        // IsEmpty depends on the count, and it has no generated notification, so every add, remove
        // or clear re-announces it.
        MountPoints.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEmpty));
    }

    partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(IsEmpty));

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // All three calls start before any await, so they run concurrently. Reading .Result
            // after WhenAll cannot block.
            var mountsTask = _grpc.GetMountPointsAsync();
            var driveLettersTask = _grpc.HasDriveLettersAsync();
            var mountBothTask = _grpc.CanMountBothLocalAndCloudAsync();

            // If any call throws, WhenAll rethrows. The list and flags then keep their old values,
            // and the finally block still clears IsBusy.
            await Task.WhenAll(mountsTask, driveLettersTask, mountBothTask);

            // Clearing and refilling keeps the same collection instance that views are bound to.
            MountPoints.Clear();
            foreach (var mp in mountsTask.Result)
                MountPoints.Add(mp);

            HasDriveLetters = driveLettersTask.Result;
            CanMountBoth = mountBothTask.Result;
        }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// While a load is running with zero items, this is false, so an empty-state view does not
    /// flash before the results arrive.
    /// </summary>
    public bool IsEmpty => !IsBusy && MountPoints.Count == 0;

    [RelayCommand]
    private async Task MountAsync(MountPoint? mp)
    {
        // A command fired with no parameter is ignored.
        if (mp is null) return;
        var (ok, message) = await _grpc.MountAsync(mp.MountPath);
        if (ok) await LoadAsync();
        else StatusMessage = message;
    }

    [RelayCommand]
    private async Task UnmountAsync(MountPoint? mp)
    {
        if (mp is null) return;
        var (ok, message) = await _grpc.UnmountAsync(mp.MountPath);
        if (ok) await LoadAsync();
        else StatusMessage = message;
    }

    public async Task<(bool Success, string Message)> AddMountAsync(MountPoint mount)
    {
        var (ok, message) = await _grpc.AddMountPointAsync(mount);
        if (ok) await LoadAsync();
        else StatusMessage = message;
        // Returns the service's tuple unchanged, so the caller can show the message as well.
        return (ok, message);
    }

    public async Task<(bool Success, string Message)> UpdateMountAsync(string originalPath, MountPoint mount)
    {
        var (ok, message) = await _grpc.UpdateMountPointAsync(originalPath, mount);
        if (ok) await LoadAsync();
        else StatusMessage = message;
        return (ok, message);
    }

    public async Task<(bool Success, string Message)> RemoveMountAsync(MountPoint mount)
    {
        // Removal is keyed by MountPath alone.
        var (ok, message) = await _grpc.RemoveMountPointAsync(mount.MountPath);
        if (ok) await LoadAsync();
        else StatusMessage = message;
        return (ok, message);
    }
}
