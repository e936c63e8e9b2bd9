/*
 * Produces gallery thumbnails for videos and camera RAW files and caches them as image files keyed
 * by a hash of the file identity. `Request` deduplicates by key, skips keys that failed before,
 * and runs `ResolveAsync` on the pool under the current session token. `ResolveAsync` returns a
 * cached file or waits for one of two slots, gets frame bytes from the RAW service or from a
 * private mpv instance, and writes them atomically into the cache before trimming it to the
 * configured size. The result is assigned on the dispatcher thread only if the session was not
 * cancelled meanwhile. `CancelAll` swaps in a new session so earlier work is dropped and failed
 * keys may be retried.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using FenleNo.Core.Models;
using FenleNo.Core.Native;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenleNo.Core.Services;

/// <summary>
/// Grabs a representative frame (at ~10%, so not an intro black frame) of a video
/// as its gallery thumbnail. The frame is written to an image file in a local
/// cache and pointed at with a BitmapImage.
///
/// Runs its own mpv context (vo=image) for the decode; camera RAW files go
/// through the RAW preview service instead.
/// </summary>
public sealed class VideoThumbnailService
{
    /// <summary>
    /// At most two decodes at once; cache hits skip the semaphore.
    /// </summary>
    private const int MaxConcurrent = 2;
    private const string SeekTarget = "10%";
    private const int DecodeWidth = 800;

    private const int MpvEventShutdown = 1;
    private const int MpvEventEndFile = 7;
    private const int MpvEndFileReasonError = 4;

    /// <summary>
    /// Upper bound for one mpv capture in `WaitForEndOfFile`; after it the frame counts as failed.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(45);

    private readonly GrpcClientService _grpc;
    private readonly BackendService _backend;
    private readonly RawPreviewService _raw;
    private readonly DispatcherQueue _dispatcher;
    private readonly string _cacheDirectory;
    private readonly SemaphoreSlim _slots = new(MaxConcurrent, MaxConcurrent);
    /// <summary>
    /// Keys that produced no thumbnail; they are not retried until `CancelAll` or `ClearCache`
    /// empties the set.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _failed = new();
    /// <summary>
    /// Keys with a task in progress; used as a set, the byte value is unused.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _inFlight = new();
    /// <summary>
    /// Replaced, not reset, by `CancelAll`; each request keeps the token it captured when queued.
    /// </summary>
    private CancellationTokenSource _session = new();

    public VideoThumbnailService(GrpcClientService grpc, BackendService backend, RawPreviewService raw, DispatcherQueue dispatcher)
    {
        _grpc = grpc;
        _backend = backend;
        _raw = raw;
        _dispatcher = dispatcher;
        _cacheDirectory = Path.Combine(BackendService.WorkingDirectory, "video-thumbs");
    }

    public void Request(FileItem file)
    {
        if (!file.NeedsGeneratedThumbnail) return;
        var key = CacheKey(file);
        if (_failed.ContainsKey(key)) return;
        // Two gallery rows can hold the same file; decode each key once.
        if (!_inFlight.TryAdd(key, 0)) return;

        // Taken before the task starts so a `CancelAll` issued later still stops this request.
        var ct = _session.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                var path = await ResolveAsync(file, key, ct);
                // Checked before the null test so a cancelled decode, which also returns null,
                // isn't recorded as failed.
                if (ct.IsCancellationRequested) return;
                if (path is not null) Post(() => Assign(file, path, ct));
                else _failed.TryAdd(key, 0);
            }
            catch (OperationCanceledException)
            {
                // Gallery turned over; the next load re-requests from scratch.
            }
            catch (Exception ex)
            {
                _failed.TryAdd(key, 0);
                App.LogException(ex);
            }
            finally
            {
                _inFlight.TryRemove(key, out _);
                Post(() => file.IsPreviewLoading = false);
            }
        }, CancellationToken.None);
    }

    /// <summary>Drops pending work and starts a fresh session. A file skipped
    /// for scrolling away must be decodable again when the user returns.</summary>
    public void CancelAll()
    {
        // The new source is installed before the old one is cancelled, so requests made from here
        // on get a live token.
        var previous = _session;
        _session = new CancellationTokenSource();
        previous.Cancel();
        previous.Dispose();
        _failed.Clear();
    }

    /// <summary>
    /// Returns the cache path, or null when no frame could be produced or the work was cancelled.
    /// </summary>
    private async Task<string?> ResolveAsync(FileItem file, string key, CancellationToken ct)
    {
        var cached = CachePath(key);
        if (File.Exists(cached)) return cached;

        // The loading flag is set only once a slot is held, so items waiting in line don't show as
        // loading.
        await _slots.WaitAsync(ct);
        Post(() => file.IsPreviewLoading = true);
        try
        {
            // Rechecked after the wait because the image may have been written while this request
            // queued for a slot.
            if (File.Exists(cached)) return cached;

            ct.ThrowIfCancellationRequested();
            byte[]? frame;
            if (file.IsCameraRaw)
            {
                // Camera RAW goes through the RAW preview service, not mpv.
                frame = await _raw.ThumbnailAsync(file, DecodeWidth, ct);
            }
            else
            {
                var itemPath = await _grpc.GetDownloadUrlPathAsync(file.Path, ct);
                var url = _backend.ResolveHttpUrl(itemPath);
                // An empty URL means the stream can't be reached; null here makes `Request` mark
                // the key failed.
                if (url.Length == 0) return null;
                frame = await Task.Run(() => CaptureFrame(url, ct), ct);
            }
            if (frame is null || ct.IsCancellationRequested) return null;

            Directory.CreateDirectory(_cacheDirectory);
            // Moved into place once whole, so a cut-off write never passes the File.Exists check.
            var temp = cached + ".tmp";
            await File.WriteAllBytesAsync(temp, frame, ct);
            // Overwrite allowed, since an older temp or cache file for the same key may still be
            // there.
            File.Move(temp, cached, true);
            // Runs after every new entry, so the cache may exceed the limit only briefly.
            TrimToLimit();
            return cached;
        }
        finally
        {
            _slots.Release();
        }
    }

    /// <summary>Total bytes held by the cache; 0 when it does not exist.</summary>
    public long CacheSizeBytes() => DirectorySize(_cacheDirectory);

    /// <summary>
    /// Deletes only top-level files and ignores errors; clearing `_failed` lets every file be
    /// decoded again.
    /// </summary>
    public void ClearCache()
    {
        try
        {
            if (Directory.Exists(_cacheDirectory))
                foreach (var file in Directory.EnumerateFiles(_cacheDirectory))
                    TryDelete(file);
        }
        catch { }
        _failed.Clear();
    }

    private void TrimToLimit()
    {
        try
        {
            var limit = GallerySettings.PreviewCacheMaxBytes;
            // A limit of zero or less turns trimming off.
            if (limit <= 0) return;

            var files = new DirectoryInfo(_cacheDirectory).GetFiles();
            var total = files.Sum(f => f.Length);
            if (total <= limit) return;

            // Least recently written first.
            foreach (var file in files.OrderBy(f => f.LastWriteTimeUtc))
            {
                // E.g. limit 100 MB, total 130 MB, oldest files 20 MB then 15 MB: 110 MB still
                // over, then 95 MB, so the loop stops after two deletions.
                if (total <= limit) break;
                total -= file.Length;
                TryDelete(file.FullName);
            }
        }
        catch { }
    }

    /// <summary>
    /// Counts subdirectories as well; any enumeration error yields 0.
    /// </summary>
    private static long DirectorySize(string path)
    {
        try
        {
            return Directory.Exists(path)
                ? new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
                : 0;
        }
        catch { return 0; }
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); } catch { }
    }

    private static void Assign(FileItem file, string path, CancellationToken ct)
    {
        // Rechecked on the UI thread because `CancelAll` may run between posting and this call.
        if (ct.IsCancellationRequested) return;
        file.GeneratedThumbnail = new BitmapImage(new Uri(path)) { DecodePixelWidth = DecodeWidth };
    }

    private byte[]? CaptureFrame(string url, CancellationToken ct)
    {
        // A fresh folder per capture so the two parallel decodes never pick up each other's output
        // image.
        var workspace = Path.Combine(Path.GetTempPath(), "FenleNoThumb-" + Guid.NewGuid().ToString("N"));
        var ctx = MpvNative.mpv_create();
        if (ctx == IntPtr.Zero) return null;

        try
        {
            Directory.CreateDirectory(workspace);

            (string Key, string Value)[] opts =
            [
                ("config", "no"),
                ("terminal", "no"),
                ("vo", "image"),
                ("vo-image-outdir", workspace),
                ("audio", "no"),
                ("sub", "no"),
                ("osc", "no"),
                ("osd-level", "0"),
                ("hwdec", "no"),
                ("frames", "1"),
                ("start", SeekTarget),
                ("hr-seek", "yes"),
                ("cache", "no"),
                ("load-scripts", "no"),
                ("input-default-bindings", "no"),
            ];
            // Return codes are not checked; an option mpv rejects leaves the remaining options in
            // effect.
            foreach (var (key, value) in opts) MpvNative.mpv_set_option_string(ctx, key, value);

            // mpv calls return negative values on failure, which ends the capture with no frame.
            if (MpvNative.mpv_initialize(ctx) < 0) return null;
            if (MpvNative.Command(ctx, "loadfile", url) < 0) return null;
            if (!WaitForEndOfFile(ctx, ct)) return null;

            // With `vo=image` and `frames=1`, mpv writes at most one image here; the first file
            // found is taken.
            var output = Directory.EnumerateFiles(workspace).FirstOrDefault();
            return output is null ? null : File.ReadAllBytes(output);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            return null;
        }
        finally
        {
            // Runs on every exit path, including early returns, so the mpv context and temp folder
            // never outlive the call.
            MpvNative.TerminateDestroy(ctx);
            TryDeleteDirectory(workspace);
        }
    }

    /// <summary>
    /// True only when the file ended without the error reason; shutdown, cancellation or the 45 s
    /// deadline give false.
    /// </summary>
    private static bool WaitForEndOfFile(IntPtr ctx, CancellationToken ct)
    {
        var deadline = DateTime.UtcNow + Timeout;
        while (DateTime.UtcNow < deadline)
        {
            if (ct.IsCancellationRequested) return false;

            // A 0.25 s wait bounds how long a cancel goes unnoticed; a null pointer is treated as
            // no event.
            var ptr = MpvNative.mpv_wait_event(ctx, 0.25);
            if (ptr == IntPtr.Zero) continue;

            var evt = Marshal.PtrToStructure<MpvNative.MpvEvent>(ptr);
            switch (evt.EventId)
            {
                case MpvEventShutdown:
                    return false;
                case MpvEventEndFile:
                    // An end-file event with no data is taken as success.
                    if (evt.Data == IntPtr.Zero) return true;
                    var end = Marshal.PtrToStructure<MpvNative.MpvEventEndFile>(evt.Data);
                    return end.Reason != MpvEndFileReasonError;
            }
        }
        return false;
    }

    private static void TryDeleteDirectory(string path)
    {
        try { if (Directory.Exists(path)) Directory.Delete(path, recursive: true); } catch { }
    }

    /// <summary>
    /// SHA-1 of the Id, or of the Path when the Id is empty, as 40 hex digits, used as the cache
    /// file name.
    /// </summary>
    internal static string CacheKey(FileItem file)
        => Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(
            System.Text.Encoding.UTF8.GetBytes(file.Id.Length > 0 ? file.Id : file.Path)));

    private string CachePath(string key) => Path.Combine(_cacheDirectory, key + ".img");

    /// <summary>
    /// Runs inline when there is no dispatcher or this is already its thread, otherwise enqueues;
    /// both paths go through `ForegroundGate.Run`.
    /// </summary>
    private void Post(Action action)
    {
        if (_dispatcher is null || _dispatcher.HasThreadAccess)
        {
            ForegroundGate.Run(action);
            return;
        }

        _dispatcher.TryEnqueue(() => ForegroundGate.Run(action));
    }
}
