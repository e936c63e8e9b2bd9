/*
 * Produces seek-bar preview images by driving a second, paused mpv instance whose image output
 * writes a scaled JPEG into a private temporary directory after each seek. RequestAsync maps a
 * time to a slot, then looks for it in the in-memory dictionary, then in a per-media disk cache
 * under CacheRoot, and only then captures it through mpv. Captures and teardown run under a
 * single-entry semaphore, so one operation at a time touches the mpv handle and scratch directory.
 * Open chooses the media and slot interval. Close clears memory and bumps a generation counter, so
 * in-flight results and the old mpv instance are discarded.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using FenleNo.Core.Native;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenleNo.Core.Services;

/// <summary>
/// Seek-bar preview frames, produced by a background mpv that decodes and
/// scales a frame on request.
/// </summary>
public sealed class SeekThumbnailService : IDisposable
{
    /// <summary>
    /// Passed to mpv's scale filter with height -2, which keeps the aspect ratio at an even height,
    /// e.g. 1920x1080 becomes 192x108.
    /// </summary>
    const int ThumbnailWidth = 192;
    /// <summary>
    /// Bounds in seconds for the slot spacing.
    /// </summary>
    const double MinInterval = 5, MaxInterval = 600;
    /// <summary>
    /// Target slot count when no interval is configured; Open divides the duration by it.
    /// </summary>
    const int Steps = 200;
    /// <summary>
    /// Applies separately to the first-picture wait and to each frame wait.
    /// </summary>
    static readonly TimeSpan CaptureTimeout = TimeSpan.FromSeconds(12);

    public static string CacheRoot { get; } =
        Path.Combine(BackendService.WorkingDirectory, "seek-thumbs");

    /// <summary>
    /// When null, DecodeAsync builds images on the calling thread.
    /// </summary>
    readonly DispatcherQueue? _dispatcher;
    /// <summary>
    /// Slot to decoded image; also the lock object that guards changes to _generation.
    /// </summary>
    readonly Dictionary<int, BitmapImage> _memory = [];
    /// <summary>
    /// Serialises captures and teardown, so the mpv handle and scratch directory are never used by
    /// two operations at once.
    /// </summary>
    readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Native mpv handle, 0 when no instance exists; read and replaced only inside _gate.
    /// </summary>
    nint _mpv;
    string _scratch = "";
    string _diskDirectory = "";
    string _url = "";

    double _duration;
    double _interval = MinInterval;
    /// <summary>
    /// Once set, IsAvailable stays false until Open resets it; Teardown leaves it alone.
    /// </summary>
    bool _unsupported;
    /// <summary>
    /// Consecutive frame timeouts; two in a row set _unsupported.
    /// </summary>
    int _failures;
    /// <summary>
    /// Close bumps _generation; _instanceGeneration records which generation the live mpv was built
    /// for, so a stale instance is rebuilt.
    /// </summary>
    int _generation, _instanceGeneration;

    /// <summary>Slot granularity in seconds; the view multiplies by this.</summary>
    public double Interval => _interval;

    public SeekThumbnailService(DispatcherQueue dispatcher) => _dispatcher = dispatcher;

    /// <summary>
    /// True only when hovering can ever find a preview.
    /// </summary>
    public bool IsAvailable => _duration > 0 && !_unsupported;

    public void Open(string url, string identity, double duration)
    {
        // The same URL with a duration within 1 s keeps the current cache and instance.
        if (url == _url && Math.Abs(duration - _duration) < 1) return;
        Close();
        // When previews are off or input is invalid, the service stays closed with duration 0, so
        // IsAvailable is false.
        if (!PlayerPreferences.SeekPreviewThumbnails) return;
        if (string.IsNullOrEmpty(url) || duration <= 0) return;

        _url       = url;
        _duration  = duration;
        _unsupported = false;

        var configured = PlayerPreferences.SeekThumbnailIntervalSeconds;
        // Example: nothing configured and 600 s gives 3, clamped up to 5; 7200 s gives 36; a
        // configured 2 is raised to 5.
        _interval = configured > 0
            ? Math.Max(MinInterval, configured)
            : Math.Clamp(duration / Steps, MinInterval, MaxInterval);

        // Keyed by a hash of the identity, or of the URL when the identity is empty, so the same
        // media finds its files again later.
        _diskDirectory = Path.Combine(CacheRoot, Fingerprint(identity.Length > 0 ? identity : url));
        _ = Task.Run(PruneCache);
    }

    /// <summary>
    /// Ownership moves only when the URL does.
    /// </summary>
    public void BeginMedia(string url)
    {
        // An empty URL always closes, even when the current URL is also empty.
        if (url.Length > 0 && url == _url) return;
        Close();
    }

    public void Close()
    {
        // Clearing and bumping under the same lock that RequestAsync stores under means an image
        // decoded for old media can never be stored after Close.
        lock (_memory) { _memory.Clear(); _generation++; }
        _duration = 0;
        _url = "";
        // Teardown waits on _gate in the background, so Close does not block on a running capture;
        // the old mpv is destroyed once that request releases.
        _ = Task.Run(async () =>
        {
            await _gate.WaitAsync().ConfigureAwait(false);
            try { Teardown(); }
            finally { _gate.Release(); }
        });
    }

    /// <summary>The slot both sides derive independently from a position.</summary>
    public int SlotFor(double time) => (int)Math.Round(Math.Max(0, time) / _interval);

    public async Task<BitmapImage?> RequestAsync(double time, CancellationToken ct)
    {
        var generation = _generation;
        if (!IsAvailable) return null;
        var slot = SlotFor(time);

        if (TryGetCached(slot) is { } cached) return cached;

        // Kept outside the try below, so a cancelled wait returns without releasing a gate it
        // never took.
        try { await _gate.WaitAsync(ct).ConfigureAwait(false); }
        catch (OperationCanceledException) { return null; }

        try
        {
            ct.ThrowIfCancellationRequested();
            // Another request may have produced this slot while this one waited.
            if (TryGetCached(slot) is { } rechecked) return rechecked;

            // Named by milliseconds, not the slot: a file survives a change of
            // interval, and its name still says exactly what it holds.
            var milliseconds = (long)Math.Round(slot * _interval * 1000);
            var file    = Path.Combine(_diskDirectory,
                              milliseconds.ToString(CultureInfo.InvariantCulture) + "ms.jpg");

            // A disk hit skips mpv. Capture blocks for up to the timeout, so it runs on the thread
            // pool; the token only stops it from starting.
            var bytes = ReadIfPresent(file) ?? await Task.Run(() => Capture(slot, file), ct).ConfigureAwait(false);
            if (bytes is null || bytes.Length == 0) return null;

            var image = await DecodeAsync(bytes).ConfigureAwait(false);
            if (image is null) return null;
            // Stored only if no Close happened since the request began.
            lock (_memory) { if (generation != _generation) return null; _memory[slot] = image; }
            return image;
        }
        catch (OperationCanceledException) { return null; }
        catch (Exception ex) { App.LogException(ex); return null; }
        finally { _gate.Release(); }
    }

    BitmapImage? TryGetCached(int slot)
    {
        lock (_memory) return _memory.TryGetValue(slot, out var image) ? image : null;
    }

    static byte[]? ReadIfPresent(string path)
    {
        // Read failures count as a missing file, which leads to a fresh capture.
        try { return File.Exists(path) ? File.ReadAllBytes(path) : null; }
        catch { return null; }
    }

    byte[]? Capture(int slot, string cacheFile)
    {
        if (!EnsureInstance()) return null;
        // Emptied first, so NewestFrame can only find the frame this seek produces.
        ClearScratch();

        // Invariant formatting with at most three decimals, e.g. slot 3 at interval 36 gives
        // "108".
        var time = (slot * _interval).ToString("0.###", CultureInfo.InvariantCulture);
        // A keyframe seek lands on a nearby keyframe, so the picture can come from slightly before
        // or after the slot time.
        if (MpvNative.Command(_mpv, "seek", time, "absolute+keyframes") < 0) return null;

        var produced = WaitForFrame();
        if (produced is null)
        {
            // One timeout is tolerated; a second in a row disables previews. A success resets the
            // count.
            if (++_failures >= 2) _unsupported = true;
            return null;
        }
        _failures = 0;

        try
        {
            // The frame moves from scratch into the cache file. Any IO failure here returns null,
            // even after the bytes were read.
            var bytes = File.ReadAllBytes(produced);
            File.Delete(produced);
            Directory.CreateDirectory(_diskDirectory);
            File.WriteAllBytes(cacheFile, bytes);
            return bytes;
        }
        catch (Exception ex) { App.LogException(ex); return null; }
    }

    /// <summary>
    /// Blocks until a frame lands or mpv shuts down, polling the scratch
    /// directory until the timeout.
    /// </summary>
    string? WaitForFrame()
    {
        var deadline = DateTime.UtcNow + CaptureTimeout;
        while (DateTime.UtcNow < deadline)
        {
            // Waits up to 50 ms per pass; any event other than shutdown is discarded.
            var ev = MpvNative.mpv_wait_event(_mpv, 0.05);
            if (ev != 0 && Marshal.PtrToStructure<MpvNative.MpvEvent>(ev).EventId
                          == MpvNative.MpvEventId.MPV_EVENT_SHUTDOWN)
                return null;
            // Checked after every pass, including passes where no event arrived.
            if (NewestFrame() is { } frame) return frame;
        }
        return null;
    }

    string? NewestFrame()
    {
        try
        {
            // Picks the latest write time; null when the directory is empty or missing.
            return Directory.EnumerateFiles(_scratch)
                            .OrderBy(File.GetLastWriteTimeUtc)
                            .LastOrDefault();
        }
        catch { return null; }
    }

    void ClearScratch()
    {
        try
        {
            foreach (var leftover in Directory.EnumerateFiles(_scratch))
                File.Delete(leftover);
        }
        catch { }
    }

    bool EnsureInstance()
    {
        // An instance built under an earlier generation belongs to old media, so it is torn down
        // and rebuilt.
        if (_mpv != 0) { if (_instanceGeneration == _generation) return true; Teardown(); }
        if (_unsupported || _url.Length == 0) return false;

        var mpv = MpvNative.mpv_create();
        // A creation failure disables previews until the next Open.
        if (mpv == 0) { _unsupported = true; return false; }

        // A fresh directory per instance, so frames from different instances never mix.
        var scratch = Path.Combine(Path.GetTempPath(), "FenleNoSeek-" + Guid.NewGuid().ToString("N"));
        try
        {
            Directory.CreateDirectory(scratch);

            // The image output writes each shown frame as a JPEG into scratch. Pause keeps seeks
            // as the only source of new frames. Config, audio, subtitles, scripts, input and
            // hardware decoding are off, and demuxer buffering is kept small.
            foreach (var (key, value) in new (string, string)[]
            {
                ("config",                 "no"),
                ("terminal",               "no"),
                ("vo",                     "image"),
                ("vo-image-outdir",        scratch),
                ("vo-image-format",        "jpg"),
                ("vo-image-jpeg-quality",  "80"),
                ("vf",                     $"scale={ThumbnailWidth}:-2"),
                ("audio",                  "no"),
                ("sub",                    "no"),
                ("osc",                    "no"),
                ("osd-level",              "0"),
                ("hwdec",                  "no"),
                ("pause",                  "yes"),
                ("keep-open",              "yes"),
                ("load-scripts",           "no"),
                ("input-default-bindings", "no"),
                ("input-vo-keyboard",      "no"),
                ("demuxer-max-bytes",      "8MiB"),
                ("demuxer-readahead-secs", "0"),
            })
                MpvNative.mpv_set_option_string(mpv, key, value);

            if (MpvNative.mpv_initialize(mpv) < 0)
            {
                MpvNative.TerminateDestroy(mpv); _unsupported = true; return false;
            }
            // loadfile only queues the file: a seek before it has loaded is refused, and the first
            // picture is written as it shows, so both are waited out before the first capture.
            if (MpvNative.Command(mpv, "loadfile", _url) < 0 || !WaitForFirstPicture(mpv))
            {
                MpvNative.TerminateDestroy(mpv); TryDelete(scratch); _unsupported = true; return false;
            }

            // State is committed only after the file has loaded and shown its first picture.
            _mpv = mpv;
            _instanceGeneration = _generation;
            _scratch = scratch;
            return true;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            MpvNative.TerminateDestroy(mpv);
            TryDelete(scratch);
            _unsupported = true;
            return false;
        }
    }

    /// <summary>Pumps events until the loaded file shows its first picture; false when it ends or mpv
    /// shuts down first, or the capture timeout passes.</summary>
    static bool WaitForFirstPicture(nint mpv)
    {
        var deadline = DateTime.UtcNow + CaptureTimeout;
        while (DateTime.UtcNow < deadline)
        {
            var ev = MpvNative.mpv_wait_event(mpv, 0.05);
            if (ev == 0) continue;
            var id = Marshal.PtrToStructure<MpvNative.MpvEvent>(ev).EventId;
            // PlaybackRestart marks the first picture after the load.
            if (id == MpvNative.MpvEventId.PlaybackRestart) return true;
            // End of file or shutdown before any picture means the media cannot be previewed.
            if (id is MpvNative.MpvEventId.Shutdown or MpvNative.MpvEventId.EndFile) return false;
        }
        return false;
    }

    void Teardown()
    {
        // _failures is reset below, but _unsupported is kept.
        if (_mpv != 0) { MpvNative.TerminateDestroy(_mpv); _mpv = 0; }
        if (_scratch.Length > 0) { TryDelete(_scratch); _scratch = ""; }
        _failures = 0;
    }

    static void TryDelete(string directory)
    {
        try { if (Directory.Exists(directory)) Directory.Delete(directory, recursive: true); }
        catch { }
    }

    /// <summary>
    /// BitmapImage is DependencyObject-derived, so construction and
    /// source-setting happen on the dispatcher's thread.
    /// </summary>
    Task<BitmapImage?> DecodeAsync(byte[] bytes)
    {
        // Asynchronous continuations keep the awaiting request from resuming inline on the
        // dispatcher thread when the result is set.
        var completion = new TaskCompletionSource<BitmapImage?>(TaskCreationOptions.RunContinuationsAsynchronously);
        void Run()
        {
            try
            {
                var image = new BitmapImage();
                using var stream = new MemoryStream(bytes);
                image.SetSource(stream.AsRandomAccessStream());
                completion.TrySetResult(image);
            }
            catch (Exception ex) { App.LogException(ex); completion.TrySetResult(null); }
        }
        // Runs inline when already on the dispatcher thread or without a dispatcher. A refused
        // enqueue, like a decode error, yields null instead of throwing.
        if (_dispatcher is null || _dispatcher.HasThreadAccess) Run();
        else if (!_dispatcher.TryEnqueue(() => Run())) completion.TrySetResult(null);
        return completion.Task;
    }

    public static long MeasureCache()
    {
        try
        {
            if (!Directory.Exists(CacheRoot)) return 0;
            // Sums files in every subdirectory; errors report 0.
            return new DirectoryInfo(CacheRoot)
                .EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }
        catch { return 0; }
    }

    public static void ClearCache()
    {
        try { if (Directory.Exists(CacheRoot)) Directory.Delete(CacheRoot, recursive: true); }
        catch (Exception ex) { App.LogException(ex); }
    }

    /// <summary>
    /// Keeps the most recently written directories within the configured size
    /// and deletes the rest.
    /// </summary>
    static void PruneCache()
    {
        try
        {
            if (!Directory.Exists(CacheRoot)) return;
            var limit = PlayerPreferences.SeekThumbnailCacheMaxBytes;
            var directories = new DirectoryInfo(CacheRoot).EnumerateDirectories()
                .Select(d => (Directory: d, Size: d.EnumerateFiles().Sum(f => f.Length)))
                .OrderByDescending(x => x.Directory.LastWriteTimeUtc).ToList();
            long total = 0;
            foreach (var (directory, size) in directories)
            {
                total += size;
                if (total <= limit) continue;
                try { directory.Delete(recursive: true); } catch { }
            }
        }
        catch (Exception ex) { App.LogException(ex); }
    }

    /// <summary>The first 12 bytes of SHA-256, as lowercase hex.</summary>
    static string Fingerprint(string identity)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(identity));
        // Gives a 24-character directory name.
        return Convert.ToHexString(hash, 0, 12).ToLowerInvariant();
    }

    public void Dispose() => Close();
}
