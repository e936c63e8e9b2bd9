using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenleNo.Core.MediaClient;

/// <summary>
///
/// Shared artwork cache for the media area.
///
/// Three layers, cheapest first:
///
/// 1. In-memory <see cref="BitmapImage"/> of recently loaded artwork. Page switches rebind the
///    same tiles, so the hit rate is very high.
/// 2. A <c>media-image-cache</c> folder in the backend's working directory holding the raw (small, already
///    width-limited by the server) image bytes. Survives restarts and page re-layouts.
/// 3. The server itself, fetched with a single short-lived client and de-duplicated, so a
///    tile scrolling past during a heavy scroll never spawns a parallel download.
///
/// The disk layer stores the *encoded* bytes; they are decoded into a bitmap on load.
///
/// </summary>
public static class MediaImageCache
{
    private const int MemoryLimit = 400;
    /// <summary>
    /// 256 MiB; the disk trim brings the folder back under this.
    /// </summary>
    private const long DiskLimitBytes = 256L << 20;

    private static readonly HttpClient Http = CreateHttpClient();

    /// <summary>Own client with its own connection pool for artwork downloads.</summary>
    private static HttpClient CreateHttpClient()
    {
        var http = new HttpClient(new SocketsHttpHandler
        {
            // Artwork is fetched from one server; two parallel connections are plenty and kinder to
            // a self-hosted box.
            MaxConnectionsPerServer = 2,
            AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
        });
        // Long enough for a cold cache on a slow link, short enough to free the client
        // if the server stops responding.
        http.Timeout = TimeSpan.FromSeconds(60);
        return http;
    }

    private static string DiskDirectory => Path.Combine(BackendService.WorkingDirectory, "media-image-cache");

    // LRU: first = coldest.
    private static readonly Dictionary<string, BitmapImage> Memory = new(StringComparer.Ordinal);
    private static readonly LinkedList<string> MemoryOrder = new();
    private static readonly object Gate = new();
    /// <summary>
    /// Keyed by cache key rather than URL, so requests that differ only by api_key still share one
    /// download.
    /// </summary>
    private static readonly Dictionary<string, Task<byte[]?>> InFlight = new(StringComparer.Ordinal);
    private static DateTime _lastDiskTrim = DateTime.MinValue;

    /// <summary>Fastest hit: decoded bitmap already in memory. Null if not cached.</summary>
    public static BitmapImage? Peek(string url)
    {
        var key = CacheKey(url);
        lock (Gate)
        {
            if (!Memory.TryGetValue(key, out var hit)) return null;
            Touch(key);
            return hit;
        }
    }

    /// <summary>Returns a cached decoded bitmap, fetching + decoding on miss. Null if unreachable.</summary>
    public static async Task<BitmapImage?> LoadAsync(string url, CancellationToken ct = default)
    {
        if (Peek(url) is { } hit) return hit;

        var key = CacheKey(url);
        var bytes = await FetchAsync(key, url, ct);
        // A zero-length result is treated like a failure and is never decoded.
        if (bytes == null || bytes.Length == 0) return null;

        // Cancellation is checked only here; the shared download keeps running so other waiters
        // still get the bytes.
        ct.ThrowIfCancellationRequested();

        // Decode against the *current* sync context. Callers running on the UI thread must
        // assign the Source themselves on the UI thread; Image has no cross-thread source setter
        // in WinUI 3.
        var decoded = await DecodeAsync(bytes);
        if (decoded == null) return null;

        // Two callers decoding the same key can race; the last one stored wins and both get a
        // usable bitmap.
        lock (Gate)
        {
            Memory[key] = decoded;
            Touch(key);
            Trim();
        }
        return decoded;
    }

    /// <summary>Total bytes currently held on disk.</summary>
    public static long DiskUsage()
    {
        try
        {
            var dir = new DirectoryInfo(DiskDirectory);
            return dir.Exists ? dir.EnumerateFiles().Sum(f => f.Length) : 0;
        }
        catch { return 0; }
    }

    /// <summary>Wipes both layers. Used by the Settings "clear cache" action.</summary>
    public static void ClearAll()
    {
        lock (Gate)
        {
            Memory.Clear();
            MemoryOrder.Clear();
        }
        // The disk is cleared outside the lock, so a download that is still running may write a
        // file again afterwards.
        try { if (Directory.Exists(DiskDirectory)) Directory.Delete(DiskDirectory, true); }
        catch (Exception e) { App.LogException(e); }
    }

    // --- internals --------------------------------------------------------

    /// <summary>
    /// De-duplicates concurrent misses for the same URL. While a fetch is in flight, any
    /// other caller awaits the same task instead of downloading the poster twice.
    /// </summary>
    private static Task<byte[]?> FetchAsync(string key, string url, CancellationToken ct)
    {
        lock (Gate)
        {
            // Concurrent misses for one key return the same task, so only one download is started.
            if (InFlight.TryGetValue(key, out var existing)) return existing;

            var task = FetchUncachedAsync(key, url);
            InFlight[key] = task;
            // The entry is removed when the task finishes, whether it succeeded or failed, so a
            // later call can retry a failed fetch.
            _ = task.ContinueWith(_ =>
            {
                lock (Gate) InFlight.Remove(key);
            }, TaskScheduler.Default);
            return task;
        }
    }

    private static Task<byte[]?> FetchUncachedAsync(string key, string url)
    {
        return Task.Run<byte[]?>(async () =>
        {
            // Disk first: cheap, and means a second navigation to the same page is offline-fast.
            var cached = ReadDisk(key);
            // An empty file on disk is ignored and the image is downloaded again.
            if (cached is { Length: > 0 }) return cached;

            try
            {
                using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseContentRead)
                                                .ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) return null;

                var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (bytes.Length == 0) return null;

                // Only non-empty success responses reach the disk; failures are never cached, so
                // they are retried on the next load.
                WriteDisk(key, bytes);
                return bytes;
            }
            catch
            {
                // A missing poster is a cosmetic miss, not an error worth surfacing per tile.
                return null;
            }
        });
    }

    private static async Task<BitmapImage?> DecodeAsync(byte[] bytes)
    {
        try
        {
            var bitmap = new BitmapImage();
            using var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream();
            await stream.WriteAsync(bytes.AsBuffer());
            stream.Seek(0);
            // Undecodable bytes return null, but the file stays on disk and is read again next
            // time.
            await bitmap.SetSourceAsync(stream);
            return bitmap;
        }
        catch
        {
            return null;
        }
    }

    // --- disk -------------------------------------------------------------

    private static string DiskPath(string key) => Path.Combine(DiskDirectory, key);

    private static byte[]? ReadDisk(string key)
    {
        try
        {
            var path = DiskPath(key);
            if (!File.Exists(path)) return null;
            // Bump access time so LRU trimming favours recently viewed artwork.
            try { File.SetLastAccessTimeUtc(path, DateTime.UtcNow); } catch { }
            return File.ReadAllBytes(path);
        }
        catch { return null; }
    }

    private static void WriteDisk(string key, byte[] bytes)
    {
        try
        {
            Directory.CreateDirectory(DiskDirectory);
            var path = DiskPath(key);
            // Write to a temp file first so a crash mid-write never leaves a half image behind.
            var tmp = path + ".part";
            File.WriteAllBytes(tmp, bytes);
            // The move replaces any existing file, so two writers for the same key end with one
            // complete file.
            File.Move(tmp, path, overwrite: true);
            TrimDisk();
        }
        catch { }
    }

    /// <summary>Evicts least-recently-used files until under <see cref="DiskLimitBytes"/>.</summary>
    private static void TrimDisk()
    {
        // The trim runs at most once every two minutes; between runs the folder can grow past the
        // limit.
        if (DateTime.UtcNow - _lastDiskTrim < TimeSpan.FromMinutes(2)) return;
        _lastDiskTrim = DateTime.UtcNow;
        try
        {
            var dir = new DirectoryInfo(DiskDirectory);
            if (!dir.Exists) return;
            var files = dir.GetFiles();
            var total = files.Sum(f => f.Length);
            if (total <= DiskLimitBytes) return;

            // Files are evicted oldest-access first; when a delete fails, its size is still
            // subtracted, so the folder can stay over the limit.
            foreach (var f in files.OrderBy(f => f.LastAccessTimeUtc))
            {
                if (total <= DiskLimitBytes) break;
                total -= f.Length;
                try { f.Delete(); } catch { }
            }
        }
        catch { }
    }

    // --- helpers ----------------------------------------------------------

    /// <summary>
    /// Cache key derived from the URL without the access token, so URL rotation (tokens,
    /// different backends) cannot change which poster a tile shows, and the hash stays
    /// filesystem-safe.
    /// </summary>
    private static string CacheKey(string url)
    {
        var stripped = StripToken(url);
        // The key keeps the first 16 bytes of the SHA-256, which gives 32 lowercase hex
        // characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(stripped)), 0, 16).ToLowerInvariant();
    }

    private static string StripToken(string url)
    {
        var q = url.IndexOf('?');
        if (q < 0) return url;
        var kept = url[(q + 1)..].Split('&')
                                 .Where(part => !part.StartsWith("api_key=", StringComparison.OrdinalIgnoreCase))
                                 .ToList();
        // When api_key was the only parameter, the "?" is dropped too, so "a?api_key=x" and "a"
        // share one key.
        return kept.Count == 0 ? url[..q] : url[..q] + "?" + string.Join("&", kept);
    }

    private static void Touch(string key)
    {
        // The remove walks the whole list, so each touch is linear in the number of cached
        // entries, at most 400.
        MemoryOrder.Remove(key);
        MemoryOrder.AddLast(key);
    }

    private static void Trim()
    {
        // The coldest entries are evicted until at most 400 remain; the list and the dictionary
        // are kept in step under Gate.
        while (MemoryOrder.Count > MemoryLimit)
        {
            var first = MemoryOrder.First;
            if (first == null) break;
            Memory.Remove(first.Value);
            MemoryOrder.RemoveFirst();
        }
    }
}
