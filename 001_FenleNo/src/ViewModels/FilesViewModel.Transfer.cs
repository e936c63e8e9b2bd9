using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

public partial class FilesViewModel
{
    /// <summary>
    /// Moves or copies files into a folder; a name collision comes back as Conflict (not an error)
    /// so the page can ask for a policy and call again with it. The folder is reloaded after a
    /// transfer that went through.
    /// </summary>
    public async Task<(bool Success, string? Error, bool Conflict)> TransferAsync(
        IReadOnlyList<FileItem> files, string destFolder, bool move,
        int? policyOverride = null, bool recursive = true)
    {
        var paths = files.Select(f => f.Path).ToList();
        var (success, error, conflict) = move
            ? await _grpc.MoveFileAsync(paths, destFolder, policyOverride, recursive)
            : await _grpc.CopyFileAsync(paths, destFolder, policyOverride, recursive);
        if (conflict) return (false, error, true);
        if (success) await LoadCurrentFolderAsync();
        else SetError(error);
        return (success, success ? null : error, false);
    }

    /// <summary>Creates an encrypted folder in the current folder and relists it; a refusal shows as the error.</summary>
    public async Task<bool> CreateEncryptedFolderAsync(string name, string password, string hint, bool rememberPassword)
    {
        var (ok, error) = await _grpc.CreateEncryptedFolderAsync(CurrentPath, name, password, hint, rememberPassword);
        if (!ok)
        {
            SetError(error);
            return false;
        }
        await LoadCurrentFolderAsync();
        return true;
    }

    /// <summary>The selection when the row acted on is part of it (a batch), else just that row.</summary>
    public IReadOnlyList<FileItem> BatchTargets(FileItem file) =>
        SelectedFiles.Contains(file) ? SelectedFiles.ToList() : [file];

    public bool CanSelectAll => FilteredFiles.Count > 0;

    /// <summary>Re-reads the texts that follow the UI language.</summary>
    public void RefreshLocalizedText()
    {
        OnPropertyChanged(nameof(SummaryText));
        OnPropertyChanged(nameof(SelectionCountText));
        OnPropertyChanged(nameof(GalleryPageLabel));
        OnPropertyChanged(nameof(AvailableText));
        OnPropertyChanged(nameof(StatusText));
    }

    /// <summary>Queues local files and folders for upload into the current folder.</summary>
    public async Task EnqueueUploadAsync(IEnumerable<string> localPaths)
    {
        var uploads = App.Services.GetRequiredService<UploadQueueService>();
        foreach (var path in localPaths)
        {
            if (Directory.Exists(path)) await uploads.EnqueueFolderAsync(path, CurrentPath);
            else await uploads.EnqueueFileAsync(path, CurrentPath);
        }
    }

    /// <summary>Hands the links to the engine's offline download into the current folder (one link a line).</summary>
    public async Task AddOfflineDownloadsAsync(IReadOnlyList<string> urls)
    {
        var (ok, error) = await _grpc.AddOfflineFileAsync(CurrentPath, string.Join("\n", urls));
        if (!ok) SetError(error);
    }
}
