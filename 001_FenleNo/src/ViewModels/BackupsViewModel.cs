/*
 * Keeps an observable list of backup jobs in step with the service reached through
 * GrpcClientService, and exposes commands that act on a single job. Each command that changes a
 * job calls the service and then either reloads the whole list through LoadAsync or, on failure,
 * shows the returned message in StatusMessage. IsEmpty is a computed property, so both collection
 * changes and IsBusy changes raise its notification.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

public partial class BackupsViewModel : ObservableObject
{
    private readonly GrpcClientService _grpc;

    public BackupsViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        // IsEmpty has no backing field, so bindings only see it change when this handler and
        // OnIsBusyChanged raise its notification.
        Backups.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEmpty));
    }

    [ObservableProperty]
    private bool _isBusy;

    partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(IsEmpty));

    public bool IsEmpty => !IsBusy && Backups.Count == 0;

    [ObservableProperty]
    private string _statusMessage = "";

    [ObservableProperty]
    private BackupJob? _selectedBackup;

    public ObservableCollection<BackupJob> Backups { get; } = new();

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        // The finally block resets IsBusy even when GetBackupsAsync throws, and the exception
        // still reaches the caller.
        try
        {
            var backups = await _grpc.GetBackupsAsync();
            // While Clear and the Add calls run, IsBusy is still true, so the notifications they
            // raise leave IsEmpty false and the empty state does not flash during a reload.
            Backups.Clear();
            foreach (var backup in backups)
                Backups.Add(backup);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task ToggleEnabledAsync(BackupJob? backup)
    {
        if (backup == null) return;

        // The negated current flag is sent, and on success the list is reloaded, so the view shows
        // the stored state rather than a local flip.
        var (ok, message) = await _grpc.SetBackupEnabledAsync(backup.Id, !backup.IsEnabled);
        if (ok)
            await LoadAsync();
        else
            StatusMessage = message;
    }

    [RelayCommand]
    private async Task RemoveAsync(BackupJob? backup)
    {
        if (backup == null) return;

        var (ok, message) = await _grpc.RemoveBackupAsync(backup.Id);
        // Removal updates the collection in place with no reload.
        if (ok)
            Backups.Remove(backup);
        else
            StatusMessage = message;
    }

    [RelayCommand]
    private async Task RunNowAsync(BackupJob? backup)
    {
        if (backup == null) return;

        var (ok, message) = await _grpc.BackupRestartWalkingThroughAsync(backup.SourcePath);
        if (ok)
            await LoadAsync();
        else
            StatusMessage = message;
    }

    /// <summary>
    /// The result is also returned so the caller can react to it, for example by keeping a form
    /// open when the add fails.
    /// </summary>
    public async Task<(bool Success, string Message)> AddBackupAsync(BackupJob job)
    {
        var (ok, message) = await _grpc.BackupAddAsync(job);
        if (ok)
            await LoadAsync();
        else
            StatusMessage = message;
        return (ok, message);
    }

    public async Task<(bool Success, string Message)> UpdateBackupAsync(BackupJob job)
    {
        var (ok, message) = await _grpc.BackupUpdateAsync(job);
        if (ok)
            await LoadAsync();
        else
            StatusMessage = message;
        return (ok, message);
    }
}
