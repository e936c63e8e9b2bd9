/*
 * Serves RAW previews and capture metadata by resolving a byte source (a local file or a resolved
 * HTTP download URL) and passing it to RawPreviewExtractor with an RGB-to-JPEG callback. Full
 * previews are cached as JPEG files under the working directory. ThumbnailAsync builds on
 * FullImagePathAsync, so asking for a thumbnail first fills that disk cache. MetadataAsync reads
 * the head of a cached preview when one exists, otherwise it extracts metadata and keeps it in
 * memory. Per-path semaphores make concurrent requests for one file extract once, while different
 * files proceed in parallel.
 */
using System.Collections.Concurrent;
using FenleNo.Core.Models;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace FenleNo.Core.Services;

/// <summary>
/// RAW preview and metadata pipeline: extracts full-size previews and capture metadata
/// from local or remote RAW files and caches the previews as JPEG files.
/// </summary>
public sealed class RawPreviewService
{
    private readonly GrpcClientService _grpc;
    private readonly BackendService _backend;
    private readonly string _cacheDirectory;
    /// <summary>
    /// One single-slot semaphore per cache path; entries are added on demand and never removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new();
    /// <summary>
    /// Extracted metadata keyed by cache path, used only while no cached preview file exists.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte[]> _metadata = new();

    public RawPreviewService(GrpcClientService grpc, BackendService backend)
    {
        _grpc = grpc;
        _backend = backend;
        _cacheDirectory = Path.Combine(BackendService.WorkingDirectory, "video-thumbs");
    }

    /// <summary>Full-resolution browsable RAW preview.</summary>
    public async Task<string> FullImagePathAsync(FileItem file, CancellationToken ct)
    {
        var path = FullPath(file);
        if (File.Exists(path)) return path;
        var gate = _locks.GetOrAdd(path, _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync(ct);
        try
        {
            // Checked again inside the lock because another waiter may have written the file while
            // this call waited.
            if (File.Exists(path)) return path;
            var source = await SourceAsync(file, ct);
            if (source == null) return null;
            var preview = await RawPreviewExtractor.ExtractAsync(
                source, RawPreviewExtractor.Output.Full, EncodeRgbAsync, ct);
            Directory.CreateDirectory(_cacheDirectory);
            // The file is written under a temporary name and moved into place once complete, so a
            // reader that passes File.Exists sees only whole data.
            var temp = path + ".tmp";
            await File.WriteAllBytesAsync(temp, preview.Data, ct);
            File.Move(temp, path, true);
            return path;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex) { App.LogException(ex); return null; }
        finally { gate.Release(); }
    }

    /// <summary>Oriented, bounded JPEG for browsing and image-info panels.</summary>
    public async Task<byte[]> ThumbnailAsync(FileItem file, int width, CancellationToken ct)
    {
        var path = await FullImagePathAsync(file, ct);
        if (path == null) return null;
        try
        {
            using var input = File.OpenRead(path);
            var decoder = await BitmapDecoder.CreateAsync(input.AsRandomAccessStream());
            // Honor the decoder's dimensions instead of assuming it swaps for EXIF ranges 5–8.
            var transposed = decoder.OrientedPixelWidth != decoder.PixelWidth;
            var orientedWidth = decoder.OrientedPixelWidth;
            var orientedHeight = decoder.OrientedPixelHeight;
            // Fits the oriented width to the request and never upscales; e.g. width 400 on a
            // 6000-pixel-wide oriented image gives scale 0.0667.
            var scale = Math.Min(1d, (double)width / Math.Max(orientedWidth, 1));
            // The transform's size is in the decoder's unrotated frame, so a transposed image
            // takes raw PixelWidth/PixelHeight. E.g. raw 6000x4000 shown as 4000x6000 with width
            // 400 gives scale 0.1 and a 600x400 transform.
            var transform = new BitmapTransform
            {
                ScaledWidth = (uint)Math.Max(1, Math.Round((transposed ? decoder.PixelWidth : orientedWidth) * scale)),
                ScaledHeight = (uint)Math.Max(1, Math.Round((transposed ? decoder.PixelHeight : orientedHeight) * scale)),
                InterpolationMode = BitmapInterpolationMode.Fant
            };
            var pixels = await decoder.GetPixelDataAsync(
                BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore, transform,
                ExifOrientationMode.RespectExifOrientation, ColorManagementMode.ColorManageToSRgb);
            // The returned pixels are already oriented, so a transposed image swaps the
            // transform's dimensions back; the 600x400 example encodes as 400x600.
            var scaledWidth = transposed ? transform.ScaledHeight : transform.ScaledWidth;
            var scaledHeight = transposed ? transform.ScaledWidth : transform.ScaledHeight;
            return await EncodeBgraAsync(pixels.DetachPixelData(), scaledWidth, scaledHeight);
        }
        catch (Exception ex) { App.LogException(ex); return null; }
    }

    /// <summary>Capture metadata for the preview info panel: the head of the cached preview
    /// when there is one, otherwise extracted from the source and held in memory.</summary>
    public async Task<byte[]> MetadataAsync(FileItem file, CancellationToken ct)
    {
        var path = FullPath(file);
        if (File.Exists(path))
        {
            await using var stream = File.OpenRead(path);
            // Reads at most 512 KiB from the start of the JPEG, where its metadata segments sit;
            // smaller files are read whole.
            var head = new byte[(int)Math.Min(stream.Length, 512 * 1024)];
            await stream.ReadExactlyAsync(head, ct);
            return head;
        }
        if (_metadata.TryGetValue(path, out var cached)) return cached;
        try
        {
            var source = await SourceAsync(file, ct);
            if (source == null) return null;
            var extracted = await RawPreviewExtractor.ExtractAsync(
                source, RawPreviewExtractor.Output.Metadata, EncodeRgbAsync, ct);
            // Bounds memory by clearing the whole map once it holds more than 64 entries, rather
            // than evicting single entries.
            if (_metadata.Count > 64) _metadata.Clear();
            _metadata[path] = extracted.Data;
            return extracted.Data;
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex) { App.LogException(ex); return null; }
    }

    private async Task<IRawByteSource> SourceAsync(FileItem file, CancellationToken ct)
    {
        if (file.HasLocalPath) return new RawFileByteSource(file.LocalPath);
        var url = await _grpc.GetDownloadUrlPathAsync(file.Path, ct, false, true, false);
        var resolved = _backend.ResolveHttpUrl(url);
        // An empty resolved URL yields no source; the file size is passed only when positive,
        // otherwise null.
        return resolved.Length == 0 ? null : new RawHttpByteSource(resolved, file.Size > 0 ? file.Size : null);
    }

    /// <summary>
    /// Shares VideoThumbnailService's cache key and directory; the ".raw.jpg" suffix keeps these
    /// files separate from video thumbnails.
    /// </summary>
    private string FullPath(FileItem file) => Path.Combine(_cacheDirectory, VideoThumbnailService.CacheKey(file) + ".raw.jpg");

    private async static Task<byte[]> EncodeRgbAsync(byte[] rgb, int width, int height)
    {
        var bgra = new byte[width * height * 4];
        // Converts RGB to BGRA with opaque alpha, stopping at whichever buffer ends first; a short
        // RGB input leaves the remaining pixels zeroed.
        for (int i = 0, j = 0; i + 2 < rgb.Length && j + 3 < bgra.Length; i += 3, j += 4)
        {
            bgra[j] = rgb[i + 2];
            bgra[j + 1] = rgb[i + 1];
            bgra[j + 2] = rgb[i];
            bgra[j + 3] = 255;
        }
        return await EncodeBgraAsync(bgra, (uint)width, (uint)height);
    }

    private async static Task<byte[]> EncodeBgraAsync(byte[] bgra, uint width, uint height)
    {
        try
        {
            using var memory = new InMemoryRandomAccessStream();
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, memory);
            encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore, width, height, 96, 96, bgra);
            await encoder.FlushAsync();
            // After FlushAsync the stream size is the full JPEG length. Failures are logged and
            // give null, which ThumbnailAsync returns as it is.
            var bytes = new byte[memory.Size];
            using var reader = new DataReader(memory.GetInputStreamAt(0));
            await reader.LoadAsync((uint)bytes.Length);
            reader.ReadBytes(bytes);
            return bytes;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            return null;
        }
    }
}
