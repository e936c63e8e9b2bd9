/*
 * Uploads local files and folders to a remote store in the background, with one observable queue
 * entry per file. A folder is walked into per-file entries, and each remote subfolder is created
 * before its contents are queued. Each admitted file gets a cancellation source in `_running` and
 * a background run that waits for one of three semaphore slots, then streams 1 MiB chunks through
 * create, write and close calls on the gRPC client. Changes to the item list and to items go
 * through `Post`, so they run on the synchronization context captured at construction. After each
 * change, `NotifyChanged` recomputes the aggregate counters.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using FenleNo.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenleNo.Core.Services;

/// <summary>
/// Background upload manager: every upload gets a visible
/// <see cref="TransferQueueItem"/>, runs concurrently up to a cap, and can be
/// cancelled.
/// </summary>
public sealed partial class UploadQueueService : ObservableObject
{
    /// <summary>
    /// Both the read size per chunk and the FileStream buffer size; one chunk is sent per write
    /// call.
    /// </summary>
    private const int ChunkSize = 1024 * 1024;
    private const int MaxConcurrent = 3;
    /// <summary>
    /// Minimum gap between progress posts, so fast uploads don't flood the UI thread with updates.
    /// </summary>
    private const int ProgressIntervalMs = 150;

    private readonly GrpcClientService _grpc;
    private readonly SemaphoreSlim _slots = new(MaxConcurrent, MaxConcurrent);
    /// <summary>
    /// Keyed by item Id; an entry exists only from admission in `Enqueue` until `RunAsync`
    /// finishes, so `Cancel` on a finished or failed item does nothing.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _running = new();

    public UploadQueueService(GrpcClientService grpc)
    {
        _grpc = grpc;
        // Captured from the constructing thread; construct on the UI thread, or set this property
        // later, or `Post` runs actions inline on worker threads.
        SyncContext = SynchronizationContext.Current;
    }

    public ObservableCollection<TransferQueueItem> Items { get; } = [];
    public event EventHandler? Changed;

    [ObservableProperty]
    private int _activeCount;

    [ObservableProperty]
    private double _totalBytesPerSecond;

    public SynchronizationContext? SyncContext { get; set; }

    /// <summary>
    /// Queues synchronously; the returned task is already complete and does not track the upload.
    /// </summary>
    public Task EnqueueFileAsync(string localPath, string remoteFolder)
    {
        Enqueue(localPath, remoteFolder);
        return Task.CompletedTask;
    }

    /// <summary>Splits a folder upload into per-file items (each with its own
    /// progress), creating the remote folder tree up front. Links are resolved
    /// and recursion is cycle-guarded.</summary>
    public async Task EnqueueFolderAsync(string localFolder, string remoteFolder)
    {
        // Trailing separators are trimmed first, so a path like `C:\Photos\` still yields the name
        // `Photos`; an empty name queues nothing.
        var name = Path.GetFileName(localFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        if (string.IsNullOrEmpty(name)) return;

        await EnsureRemoteFolderAsync(remoteFolder, name);
        // The walk runs on a pool thread; the visited set compares case-insensitively so
        // differently cased paths to one folder count once.
        await Task.Run(() => WalkAsync(localFolder, CombineRemote(remoteFolder, name), new HashSet<string>(StringComparer.OrdinalIgnoreCase)));
    }

    private async Task WalkAsync(string localDir, string remoteDir, HashSet<string> visited)
    {
        string canonical;
        // Comparing canonical link targets stops symlink or junction loops: a folder reached a
        // second time is skipped.
        try { canonical = Path.GetFullPath(ResolveLink(localDir)); }
        catch (Exception ex) { App.LogException(ex); return; }
        if (!visited.Add(canonical)) return;

        var entries = new List<FileSystemInfo>();
        try { entries.AddRange(new DirectoryInfo(localDir).EnumerateFileSystemInfos()); }
        catch (Exception ex) { App.LogException(ex); return; }

        foreach (var entry in entries)
        {
            // Hidden or system entries are skipped, and so are entries whose attributes can't be
            // read.
            if (IsHidden(entry)) continue;
            var resolved = ResolveLink(entry.FullName);
            if (Directory.Exists(resolved))
            {
                await EnsureRemoteFolderAsync(remoteDir, entry.Name);
                await WalkAsync(resolved, CombineRemote(remoteDir, entry.Name), visited);
            }
            else if (File.Exists(resolved))
            {
                // The link path, not its target, is queued; `Enqueue` resolves it again to find
                // the bytes to read.
                Enqueue(entry.FullName, remoteDir);
            }
        }
    }

    /// <summary>
    /// Items whose source can't be stat'ed are added already failed, get no cancellation source and
    /// never start a run.
    /// </summary>
    private void Enqueue(string localPath, string remoteFolder)
    {
        var name = Path.GetFileName(localPath);
        var item = new TransferQueueItem
        {
            Direction = TransferDirection.Upload,
            Name = name,
            LocalPath = localPath,
            RemotePath = CombineRemote(remoteFolder, name),
        };

        var source = ResolveLink(localPath);
        try
        {
            var info = new FileInfo(source);
            if (!info.Exists) throw new FileNotFoundException(null, source);
            item.TotalBytes = info.Length;
        }
        catch (Exception ex)
        {
            // Missing file or folder gets a localized message; any other error shows its own
            // message.
            item.MarkFailed(ex is FileNotFoundException or DirectoryNotFoundException
                ? Loc.T("Upload_FileNotFound")
                : ex.Message);
            Post(() => { Items.Add(item); NotifyChanged(); });
            return;
        }

        var cts = new CancellationTokenSource();
        // Registered before the run starts so `Cancel` can reach the item while it is still queued
        // for a slot.
        _running[item.Id] = cts;
        Post(() =>
        {
            Items.Add(item);
            NotifyChanged();
        });

        // Fire-and-forget; all failures are caught inside `RunAsync` and reported on the item.
        _ = Task.Run(() => RunAsync(item, source, remoteFolder, cts));
    }

    public void Cancel(string id)
    {
        if (_running.TryGetValue(id, out var cts)) TryCancel(cts);
    }

    public void CancelAll()
    {
        foreach (var cts in _running.Values) TryCancel(cts);
    }

    public void Remove(string id)
    {
        Post(() =>
        {
            var item = Items.FirstOrDefault(i => i.Id == id);
            // Queued or running items can't be removed; cancel them first.
            if (item is null || item.IsActive) return;
            Items.Remove(item);
            NotifyChanged();
        });
    }

    public void ClearCompleted()
    {
        Post(() =>
        {
            foreach (var item in Items.Where(i => !i.IsActive).ToList()) Items.Remove(item);
            NotifyChanged();
        });
    }

    private async Task RunAsync(TransferQueueItem item, string sourcePath, string remoteFolder, CancellationTokenSource cts)
    {
        var ct = cts.Token;
        bool admitted = false;
        try
        {
            // A cancel while waiting here throws before `admitted` is set, so no slot is released
            // that was never taken.
            await _slots.WaitAsync(ct);
            admitted = true;
            await UploadAsync(item, sourcePath, remoteFolder, ct);
        }
        catch (OperationCanceledException)
        {
            Post(item.MarkCancelled);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            Post(() => item.MarkFailed(ex.Message));
        }
        finally
        {
            if (admitted) _slots.Release();
            _running.TryRemove(item.Id, out _);
            // Disposal can race with `Cancel`/`CancelAll`, which is why `TryCancel` swallows
            // ObjectDisposedException.
            cts.Dispose();
            Post(NotifyChanged);
        }
    }

    private async Task UploadAsync(TransferQueueItem item, string sourcePath, string remoteFolder, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        Post(() =>
        {
            item.MarkRunning();
            NotifyChanged();
        });

        // A failed create ends the upload with the returned error; nothing was opened, so no close
        // is needed.
        var (created, createError, handle) =
            await _grpc.CreateFileAsync(remoteFolder, item.Name, ct);
        if (!created)
        {
            Post(() => item.MarkFailed(createError));
            return;
        }

        // The pooled array may be longer than 1 MiB; reads are capped to `ChunkSize` via the slice
        // below.
        var buffer = ArrayPool<byte>.Shared.Rent(ChunkSize);
        bool closed = false;
        try
        {
            await using var stream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, ChunkSize, FileOptions.SequentialScan | FileOptions.Asynchronous);
            ulong offset = 0;
            long lastReport = 0;
            int read;
            while ((read = await stream.ReadAsync(buffer.AsMemory(0, ChunkSize), ct)) > 0)
            {
                // The offset is the running byte count, e.g. for a 2.5 MiB file the writes go at
                // 0, 1048576 and 2097152.
                var (ok, writeError) = await _grpc.WriteToFileStreamAsync(handle, offset, buffer, read, ct);
                if (!ok)
                {
                    Post(() => item.MarkFailed(writeError));
                    return;
                }
                offset += (ulong)read;
                var sent = (long)offset;
                var now = Environment.TickCount64;
                // The final chunk always reports, e.g. `sent` 2621440 ≥ `TotalBytes` 2621440, so
                // the bar reaches 100% even inside the 150 ms window.
                if (now - lastReport >= ProgressIntervalMs || sent >= item.TotalBytes)
                {
                    lastReport = now;
                    Post(() =>
                    {
                        item.ReportProgress(sent);
                        NotifyChanged();
                    });
                }
            }

            // Closing ignores the token so a late cancel can't leave the remote handle open.
            var (closeOk, closeError) = await _grpc.CloseFileAsync(handle, CancellationToken.None);
            // Set before checking the result so the `finally` block doesn't close the handle a
            // second time.
            closed = true;
            if (!closeOk)
            {
                Post(() => item.MarkFailed(closeError));
                return;
            }
            Post(() =>
            {
                item.MarkCompleted();
                NotifyChanged();
            });
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
            // Reached on cancel, read error or write failure; a close error here is only logged so
            // the original exception still propagates.
            if (!closed)
            {
                try { await _grpc.CloseFileAsync(handle, CancellationToken.None); }
                catch (Exception ex) { App.LogException(ex); }
            }
        }
    }

    /// <summary>
    /// Errors are logged and swallowed, so a failed folder creation doesn't stop the walk; files
    /// inside are still queued.
    /// </summary>
    private async Task EnsureRemoteFolderAsync(string parent, string name)
    {
        try { await _grpc.CreateFolderAsync(parent, name); }
        catch (Exception ex) { App.LogException(ex); }
    }

    /// <summary>
    /// Enumerates `Items`, so it must run on the sync context; the speed sum counts only Running
    /// items.
    /// </summary>
    private void NotifyChanged()
    {
        ActiveCount = Items.Count(i => i.State is TransferState.Queued or TransferState.Running);
        TotalBytesPerSecond = Items
            .Where(i => i.State == TransferState.Running)
            .Sum(i => i.BytesPerSecond);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Post(Action action)
    {
        var ctx = SyncContext;
        // Inline when there is no context or we are already on it; otherwise the action is queued
        // asynchronously.
        if (ctx == null || ctx == SynchronizationContext.Current) action();
        else ctx.Post(_ => action(), null);
    }

    private static void TryCancel(CancellationTokenSource cts)
    {
        try { cts.Cancel(); }
        catch (ObjectDisposedException) { }
    }

    private static bool IsHidden(FileSystemInfo entry)
    {
        // Unreadable attributes count as hidden so the walk skips that entry.
        try { return (entry.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0; }
        catch { return true; }
    }

    /// <summary>
    /// Returns the final link target, or the path unchanged when it isn't a link or resolution
    /// throws.
    /// </summary>
    private static string ResolveLink(string path)
    {
        try
        {
            FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
            return info.ResolveLinkTarget(returnFinalTarget: true)?.FullName ?? path;
        }
        catch { return path; }
    }

    /// <summary>
    /// `/docs/` and `a.txt` give `/docs/a.txt`; a root `/` trims to empty and gives `/a.txt`.
    /// </summary>
    private static string CombineRemote(string folder, string name)
        => folder.TrimEnd('/') + "/" + name;
}
