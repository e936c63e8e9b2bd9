/*
 * Accepts download requests, shows each one as a queue item in the UI, and runs each transfer on a
 * background task once it gets one of a fixed number of semaphore slots. A transfer asks the gRPC
 * service for a download path, has the backend turn it into an HTTP URL, streams the body into a
 * side file, and then moves that file onto the target path. Item state changes and the totals are
 * posted to the SynchronizationContext captured at construction. Each pending or running item's
 * cancellation source stays in a concurrent map, keyed by item id, until its task finishes.
 */
using System.Buffers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using FenleNo.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenleNo.Core.Services;

/// <summary>
/// Bounded background downloader for files. Multi-selecting files must not
/// spawn one task per file or save them all at once; this queue admits at most <see cref="MaxConcurrent"/>
/// transfers and drains the rest. Bytes are written to a <c>.partial</c> file and only renamed into
/// place on success, so a cancelled or failed transfer never leaves a truncated file behind.
/// </summary>
public sealed partial class DownloadQueueService : ObservableObject
{
    /// <summary>Concurrent transfer limit.</summary>
    private const int MaxConcurrent = 3;

    /// <summary>Copy/read buffer size.</summary>
    private const int BufferSize = 128 * 1024;

    /// <summary>How often progress is marshalled to the UI. Per-read updates would flood the dispatcher.</summary>
    private const int ProgressIntervalMs = 150;

    /// <summary>
    /// Appended to the target path, so "a.jpg" is streamed into "a.jpg.partial" before the final
    /// move.
    /// </summary>
    private const string PartialSuffix = ".partial";

    /// <summary>No read deadline: a big file can legitimately outlast any fixed timeout.</summary>
    private static readonly HttpClient Http = new() { Timeout = Timeout.InfiniteTimeSpan };

    private readonly GrpcClientService _grpc;
    private readonly BackendService _backend;
    /// <summary>
    /// Initial and maximum count are both MaxConcurrent. RunAsync releases a slot only if it
    /// acquired one, so the count never goes above three.
    /// </summary>
    private readonly SemaphoreSlim _slots = new(MaxConcurrent, MaxConcurrent);
    /// <summary>
    /// Maps item id to its token source. An entry is added before the background task starts and
    /// removed in RunAsync's finally block, just before the source is disposed.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, CancellationTokenSource> _running = new();

    public ObservableCollection<TransferQueueItem> Items { get; } = new();

    [ObservableProperty]
    private int _activeCount;

    [ObservableProperty]
    private double _totalBytesPerSecond;

    public DownloadQueueService(GrpcClientService grpc, BackendService backend)
    {
        _grpc = grpc;
        _backend = backend;
        // If the service is built on a thread with no context, this is null and Post runs every
        // action inline on the calling thread.
        SyncContext = SynchronizationContext.Current;
    }

    /// <summary>Fires after any mutation of <see cref="Items"/>, on the captured UI context.</summary>
    public event EventHandler? Changed;

    public bool IsEmpty => Items.Count == 0;

    /// <summary>
    /// True as soon as any item is no longer active, whether it completed, failed or was cancelled.
    /// </summary>
    public bool HasFinished => Items.Any(i => !i.IsActive);

    public bool HasActive => Items.Any(i => i.IsActive);

    public string ActiveSummary => string.Format(Loc.T("Transfer_LocalActiveCount"), ActiveCount);

    /// <summary>
    /// Context that owns <see cref="Items"/>. Services run on arbitrary threads, so every touch
    /// of the collection and of the aggregate properties is marshalled here explicitly.
    /// Null outside an app.
    /// </summary>
    public SynchronizationContext? SyncContext { get; set; }

    /// <summary>
    /// Returns an already completed task, so callers never wait for the transfer itself. Rejected
    /// requests are still added to Items as failed entries, but they get no token source and no
    /// task.
    /// </summary>
    public Task EnqueueAsync(FileItem file, string localFolder)
    {
        var item = new TransferQueueItem
        {
            Direction = TransferDirection.Download,
            Name = file.Name,
            RemotePath = file.Path,
            LocalPath = Path.Combine(localFolder, file.Name),
            TotalBytes = file.Size,
        };

        if (file.IsDirectory)
        {
            item.MarkFailed(Loc.T("Download_FolderNotSupported"));
            Post(() => { Items.Add(item); NotifyChanged(); });
            return Task.CompletedTask;
        }

        // A name such as "../x" or a rooted name can make Path.Combine point outside the chosen
        // folder. Such items are failed here instead of being written.
        if (!IsWithinFolder(localFolder, item.LocalPath))
        {
            item.MarkFailed(string.Format(Loc.T("FileOps_DownloadFailed"), file.Name));
            Post(() => { Items.Add(item); NotifyChanged(); });
            return Task.CompletedTask;
        }

        var cts = new CancellationTokenSource();
        // Registered before the task starts, so Cancel also works while the item is still waiting
        // for a slot.
        _running[item.Id] = cts;
        Post(() => { Items.Add(item); NotifyChanged(); });
        // The task is discarded because RunAsync catches every exception itself and turns it into
        // item state.
        _ = Task.Run(() => RunAsync(item, cts));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unknown or already finished ids are ignored, because their entries have been removed from
    /// the map.
    /// </summary>
    public void Cancel(string id)
    {
        if (_running.TryGetValue(id, out var cts))
        {
            TryCancel(cts);
        }
    }

    public void CancelAll()
    {
        foreach (var cts in _running.Values)
        {
            TryCancel(cts);
        }
    }

    /// <summary>
    /// The lookup runs on the posted context. Active items are left in place, so only finished
    /// entries can be removed.
    /// </summary>
    public void Remove(string id)
    {
        Post(() =>
        {
            var item = Items.FirstOrDefault(i => i.Id == id);
            if (item is null || item.IsActive)
            {
                return;
            }

            Items.Remove(item);
            NotifyChanged();
        });
    }

    public void ClearCompleted()
    {
        Post(() =>
        {
            // ToList takes a snapshot so the collection is not changed while it is being
            // enumerated.
            foreach (var item in Items.Where(i => !i.IsActive).ToList())
            {
                Items.Remove(item);
            }

            NotifyChanged();
        });
    }

    private async Task RunAsync(TransferQueueItem item, CancellationTokenSource cts)
    {
        var ct = cts.Token;
        var admitted = false;
        try
        {
            // The wait can be cancelled. If cancellation happens while queued,
            // OperationCanceledException is thrown before admitted is set, so no slot is released
            // that was never taken.
            await _slots.WaitAsync(ct);
            admitted = true;
            await DownloadAsync(item, ct);
        }
        catch (OperationCanceledException)
        {
            Post(item.MarkCancelled);
        }
        catch (Exception ex)
        {
            var message = ex.Message;
            App.LogException(ex);
            Post(() => item.MarkFailed(message));
        }
        finally
        {
            if (admitted)
            {
                _slots.Release();
            }

            // The entry is removed before Dispose, and TryCancel swallows ObjectDisposedException
            // for a Cancel that races with disposal.
            _running.TryRemove(item.Id, out _);
            cts.Dispose();
            Post(NotifyChanged);
        }
    }

    private async Task DownloadAsync(TransferQueueItem item, CancellationToken ct)
    {
        // Catches a cancellation that arrived between getting a slot and starting work.
        ct.ThrowIfCancellationRequested();
        Post(() => { item.MarkRunning(); NotifyChanged(); });

        // A null or empty result ends the download normally with a failed state, rather than by
        // throwing.
        var rawUrl = await _grpc.GetDownloadUrlPathAsync(item.RemotePath, ct, false, false, false);
        if (string.IsNullOrEmpty(rawUrl))
        {
            var failed = item.Name;
            Post(() => item.MarkFailed(string.Format(Loc.T("FileOps_GetUrlFailed"), failed)));
            return;
        }

        var dir = Path.GetDirectoryName(item.LocalPath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var partial = item.LocalPath + PartialSuffix;
        try
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // in chunks rather than buffered in memory.
            using var response = await Http.GetAsync(_backend.ResolveHttpUrl(rawUrl),
                HttpCompletionOption.ResponseHeadersRead, ct);
            // Returns before the partial file is created, so there is nothing to clean up.
            if (!response.IsSuccessStatusCode)
            {
                var status = $"HTTP {(int)response.StatusCode}";
                Post(() => item.MarkFailed(string.Format(Loc.T("FileOps_DownloadFailed"), status)));
                return;
            }

            // A missing or zero Content-Length keeps the size taken from the file listing.
            var declared = response.Content.Headers.ContentLength ?? 0;
            if (declared > 0)
            {
                Post(() => item.TotalBytes = declared);
            }

            await using (var body = await response.Content.ReadAsStreamAsync(ct))
            await using (var target = new FileStream(partial, FileMode.Create, FileAccess.Write,
                             FileShare.None, BufferSize, FileOptions.SequentialScan | FileOptions.Asynchronous))
            {
                // The pool may return a larger array, so every read is limited to BufferSize.
                var buffer = ArrayPool<byte>.Shared.Rent(BufferSize);
                try
                {
                    long received = 0, lastReport = 0;
                    int read;
                    while ((read = await body.ReadAsync(buffer.AsMemory(0, BufferSize), ct)) > 0)
                    {
                        await target.WriteAsync(buffer.AsMemory(0, read), ct);
                        received += read;

                        // Copied so the posted lambda captures this chunk's total, not the
                        // variable that the loop keeps changing.
                        var soFar = received;
                        var now = Environment.TickCount64;
                        // lastReport starts at 0 while TickCount64 counts milliseconds since
                        // system start, so the first chunk normally reports at once.
                        if (now - lastReport >= ProgressIntervalMs)
                        {
                            lastReport = now;
                            Post(() => { item.ReportProgress(soFar); NotifyChanged(); });
                        }
                    }
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(buffer);
                }
            }

            // Runs only after both streams are disposed, so the file is closed when it is moved.
            // An existing file at the target path is replaced.
            File.Move(partial, item.LocalPath, overwrite: true);
            Post(() => { item.MarkCompleted(); NotifyChanged(); });
        }
        catch
        {
            TryDelete(partial);
            throw;
        }
    }

    private void NotifyChanged()
    {
        // Queued and Running items count as active, but only Running items add to the combined
        // speed.
        ActiveCount = Items.Count(i => i.State is TransferState.Queued or TransferState.Running);
        TotalBytesPerSecond = Items.Where(i => i.State == TransferState.Running).Sum(i => i.BytesPerSecond);
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(HasFinished));
        OnPropertyChanged(nameof(HasActive));
        OnPropertyChanged(nameof(ActiveSummary));
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Post(Action action)
    {
        var ctx = SyncContext;
        // Runs inline when there is no context or the caller is already on it. Otherwise the
        // action is queued on the context and this call returns at once.
        if (ctx is null || ctx == SynchronizationContext.Current)
        {
            action();
        }
        else
        {
            ctx.Post(_ => action(), null);
        }
    }

    private static bool IsWithinFolder(string folder, string path)
    {
        // An empty folder means the current directory. With root "C:\d": "C:\d\a.txt" gives
        // "a.txt" and is accepted, "C:\d" gives "." and is rejected, "C:\e\a" gives "..\e\a" and
        // is rejected, and a path on another drive stays rooted and is rejected.
        var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        var relative = Path.GetRelativePath(root, Path.GetFullPath(path));
        return relative != "."
            && relative != ".."
            && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && !Path.IsPathRooted(relative);
    }

    private static void TryCancel(CancellationTokenSource cts)
    {
        // The source may already be disposed if its transfer finished at the same moment.
        try { cts.Cancel(); }
        catch (ObjectDisposedException) { }
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            // A failed delete is only logged, so the exception that triggered the cleanup is still
            // the one rethrown.
            App.LogException(ex);
        }
    }
}
