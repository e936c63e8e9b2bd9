using FenleNo.Core.Documents;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Documents;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.UI;

namespace FenleNo.Components;
/// <summary>
/// Preview surface for the inspector header: the Windows 11 Photos look — gradient icon card with
/// the file-type glyph, swapping to the image itself once it loads. The image only ever paints into
/// its own box; the surrounding pane is static, so nothing here can push pixels anywhere else.
/// </summary>
public sealed partial class InspectorPreviewPane : UserControl
{
    private CancellationTokenSource? _load;
    private string _targetPath = "";
    // The file whose GeneratedThumbnail we're waiting on (video preview), so the frame is
    // swapped in the moment the thumbnail lands instead of sitting on the icon card forever.
    private FileItem? _observed;

    // Bytes fetched for the text preview — the server is asked for a Range prefix so a multi-gig log
    // can't balloon the pane.
    private const int TextHeadBytes = 64 * 1024;

    // 900px — sharp on a scaled pane, but far less than what a multi-MB phone/photo
    // JPEG decodes to at full resolution.
    private const int DecodeWidth = 900;

    /// <summary>
    /// Shared across all panes so requests reuse connections; the 20-second timeout applies to
    /// every fetch, text range included.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

    public InspectorPreviewPane()
    {
        InitializeComponent();
        // The pane keeps a FIXED height (set in code) for the current file's aspect ratio, so the
        // pane itself can't move and the image — Uniform-scaled inside it — can't escape it.
        SizeChanged += (_, _) => ApplyAspect();
        // Host goes away → stop observing so the FileItem doesn't keep a dead listener alive.
        Unloaded += (_, _) => StopObserving();
    }

    private double _aspect = 4.0 / 3.0;

    /// <summary>Height = width ÷ aspect, so the slot is exactly the media's shape.</summary>
    private void ApplyAspect()
    {
        // Example: 480px wide at 16:9 gives a 270px root; at zero width the height is left as it
        // was until the next SizeChanged.
        if (ActualWidth > 0) Root.Height = ActualWidth / _aspect;
    }

    /// <param name="item">The file to preview; any load still running for the previous file is cancelled.</param>
    public void SetFile(FileItem item)
    {
        // Cancel first, then record the new path: every async step compares against _targetPath
        // and the token, so a late result from the old file returns without touching the pane.
        _load?.Cancel();
        var cancel = new CancellationTokenSource();
        _load = cancel;
        _targetPath = item.Path;
        // HideAll also unsubscribes from any file still awaited for a generated frame, so only one
        // FileItem is ever observed.
        HideAll();

        if (item.IsDirectory)
        {
            _aspect = 4.0 / 3.0; ApplyAspect(); ShowIconCard(item);
            return;
        }
        switch (item.Kind)
        {
            case FileKind.Image:
                _aspect = 4.0 / 3.0; ApplyAspect();
                _ = LoadImageAsync(item, cancel.Token); break;
            case FileKind.Video:
                _aspect = 16.0 / 9.0; ApplyAspect();
                _ = LoadVideoAsync(item, cancel.Token); break;
            case FileKind.Audio:
                // A square slot: 300px wide gives a 300px tall pane.
                _aspect = 1; ApplyAspect();   // album cover in a square, like Photos
                _ = LoadServerPreviewAsync(item, cancel.Token); break;
            case FileKind.Pdf:
                _aspect = 16.0 / 9.0; ApplyAspect();
                _ = LoadPdfAsync(item.Path, cancel.Token); break;
            // Widescreen, like the PDF/video panes.
            case FileKind.Text:
                _aspect = 16.0 / 9.0; ApplyAspect();
                _ = LoadTextAsync(item.Path, cancel.Token); break;
            case FileKind.Book:
                // Book covers are portrait; use the same 4:3 slot as images.
                _aspect = 4.0 / 3.0; ApplyAspect();
                _ = LoadBookCoverAsync(item, cancel.Token); break;
            default:
                _aspect = 4.0 / 3.0; ApplyAspect(); ShowIconCard(item);
                break;
        }
    }

    /// <summary>
    /// Resolved per use from the app container rather than held in a field.
    /// </summary>
    private static GrpcClientService Grpc => App.Services.GetRequiredService<GrpcClientService>();

    private void HideAll()
    {
        StopObserving();
        IconCard.Visibility = Visibility.Collapsed;
        IconCardLogo.Visibility = Visibility.Collapsed;
        ThumbnailImage.Visibility = Visibility.Collapsed;
        ThumbnailImage.Source = null;
        ThumbnailLoading.Visibility = Visibility.Collapsed;
        ThumbnailLoading.IsActive = false;
        PdfPreviewImage.Visibility = Visibility.Collapsed;
        PdfPreviewImage.Source = null;
        TextPreviewScroller.Visibility = Visibility.Collapsed;
        TextPreviewBlock.Text = "";
    }

    private async Task LoadImageAsync(FileItem item, CancellationToken ct)
    {
        if (ShowExistingPreview(item)) return;   // grid/list already paid for this file's bytes
        Busy(true);
        // Every other exit path clears the spinner in the finally; only the handoff to
        // AwaitGeneratedFrame leaves it running, and OnObservedPropertyChanged clears it when the
        // frame arrives.
        var awaitingFrame = false;   // RAW no-preview: the finally must not stop the spinner early
        try
        {
            // Server-generated thumbnail when there is one — far smaller than the full frame.
            var bitmap = await FetchAsync(item.PreviewSourceUrl, ct);
            if (bitmap is not null) { Show(bitmap, item, ct); return; }
            if (ct.IsCancellationRequested || item.Path != _targetPath) return;

            // RAW with no preview: wait for a generated frame instead of decoding the RAW bytes.
            // Only the frame's arrival clears <c>Busy</c>, so the spinner keeps spinning meanwhile.
            if (item.NeedsGeneratedThumbnail && item.IsCameraRaw)
            {
                awaitingFrame = true;
                AwaitGeneratedFrame(item);
                return;
            }

            // No thumbnail: the full file is the fallback, streamed from its download URL and
            // decoded at 900px.
            var source = await Grpc.GetDownloadUrlPathAsync(item.Path, ct, true, true, false);
            if (ct.IsCancellationRequested || item.Path != _targetPath) return;
            bitmap = await FetchAsync(Resolve(source), ct);
            if (bitmap is null) { ShowIconCardIfCurrent(item, ct); return; }
            Show(bitmap, item, ct);
        }
        catch (Exception ex) { App.LogException(ex); ShowIconCardIfCurrent(item, ct); }
        finally { if (!awaitingFrame) Busy(false); }
    }

    /// <summary>
    /// Server preview first; only when none exists and the file needs one does this wait for a
    /// generated frame.
    /// </summary>
    private async Task LoadVideoAsync(FileItem item, CancellationToken ct)
    {
        // True only when an image is actually shown; a superseded Show also returns false, and the
        // path check below then stops the frame request.
        if (await LoadServerPreviewAsync(item, ct)) return;
        if (ct.IsCancellationRequested || item.Path != _targetPath) return;
        if (item.NeedsGeneratedThumbnail) AwaitGeneratedFrame(item);
    }

    private async Task<bool> LoadServerPreviewAsync(FileItem item, CancellationToken ct)
    {
        if (ShowExistingPreview(item)) return true;
        // No preview URL means nothing to fetch; returning false lets LoadVideoAsync fall through
        // to a generated frame.
        if (item.PreviewSourceUrl.Length == 0) { ShowIconCardIfCurrent(item, ct); return false; }
        Busy(true);
        try
        {
            // The server's preview image (an audio file's embedded cover, or a video frame) —
            // stream THAT and let the decoder downscale, instead of pulling the whole file.
            var bitmap = await FetchAsync(item.PreviewSourceUrl, ct);
            if (bitmap is null) { ShowIconCardIfCurrent(item, ct); return false; }
            return Show(bitmap, item, ct);
        }
        catch (Exception ex) { App.LogException(ex); ShowIconCardIfCurrent(item, ct); return false; }
        finally { Busy(false); }
    }

    /// <summary>
    /// Shows the icon card with a spinner, asks the <see cref="VideoThumbnailService"/> for a frame
    /// and swaps the card for the picture the moment <see cref="FileItem.GeneratedThumbnail"/> is set.
    /// </summary>
    private void AwaitGeneratedFrame(FileItem item)
    {
        ShowIconCard(item);
        Busy(true);
        _observed = item;
        item.PropertyChanged += OnObservedPropertyChanged;
        App.Services.GetRequiredService<VideoThumbnailService>().Request(item);
    }

    private void OnObservedPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(FileItem.GeneratedThumbnail)) return;
        // Checking the path as well as subscribing through _observed stops a frame for an earlier
        // selection from landing on the current one.
        if (sender is not FileItem item || item.Path != _targetPath) return;   // a stale file's frame
        var bitmap = item.GeneratedThumbnail;
        // A null GeneratedThumbnail is ignored and observation stays on, so the spinner keeps
        // running until a real frame is set or another file is selected.
        if (bitmap is null) return;
        StopObserving();
        Busy(false);
        IconCard.Visibility = Visibility.Collapsed;
        IconCardLogo.Visibility = Visibility.Collapsed;
        ThumbnailImage.Source = bitmap;
        ThumbnailImage.Visibility = Visibility.Visible;
    }

    private void StopObserving()
    {
        if (_observed is null) return;
        _observed.PropertyChanged -= OnObservedPropertyChanged;
        _observed = null;
    }

    /// <summary>
    /// Renders the first page of the remote PDF at the pane's pixel width, so the image hugs its
    /// edges and any downscale keeps the whole page.
    /// </summary>
    private async Task LoadPdfAsync(string path, CancellationToken ct)
    {
        Busy(true);
        StreamingPdfDocument? document = null;
        try
        {
            var source = await Grpc.GetDownloadUrlPathAsync(path, ct, false, false, false);
            var url = Resolve(source);
            if (ct.IsCancellationRequested || path != _targetPath || string.IsNullOrEmpty(url)) return;

            document = (await StreamingPdfDocument.OpenRemoteAsync(url)).Document;
            if (document is null || document.PageCount == 0 || ct.IsCancellationRequested || path != _targetPath)
                return;
            // Rendering at physical pixels keeps the page sharp: a 400px pane at 150% scale
            // renders 600px wide. Max guards a pane not yet laid out.
            var width = Math.Max(1, ActualWidth) * (XamlRoot?.RasterizationScale ?? 1.0);
            var page = await document.RenderPageAsync(0, width);
            if (page is null || ct.IsCancellationRequested || path != _targetPath) return;

            var bitmap = new WriteableBitmap(page.Width, page.Height);
            using (var pixels = bitmap.PixelBuffer.AsStream())
                await pixels.WriteAsync(page.Pixels, ct);
            // Invalidate is needed for the written pixels to be drawn.
            bitmap.Invalidate();
            PdfPreviewImage.Source = bitmap;
            PdfPreviewImage.Visibility = Visibility.Visible;
        }
        catch (Exception ex) { App.LogException(ex); }
        finally
        {
            Busy(false);
            // Disposed on every path, including the early returns for a stale selection.
            document?.Dispose();
        }
    }

    /// <summary>
    /// Book files: the document source is resolved, opened through a <see cref="BookClient"/> and its
    /// cover decoded at the pane's pixel width. Every failure keeps the Book icon card already showing.
    /// </summary>
    private async Task LoadBookCoverAsync(FileItem item, CancellationToken ct)
    {
        // The card goes up before any await, so a slow or failed cover still leaves a visible book
        // icon.
        ShowIconCard(item);   // the book icon card shows immediately; the cover swaps it in on the UI thread
        Busy(true);
        BookClient? client = null;
        try
        {
            var (cacheKey, url, err) = await App.Services.GetRequiredService<MediaSourceResolver>()
                .ResolveDocumentAsync(item, ct);
            if (err is not null || ct.IsCancellationRequested || item.Path != _targetPath) return;

            client = new BookClient();
            await client.OpenAsync(url, cacheKey, item.Name, item.Size, ct);
            var resource = await client.CoverAsync(ct);
            if (ct.IsCancellationRequested || item.Path != _targetPath) return;
            // Decoded at the pane's pixel width; the image fits the rest by Uniform.
            var dpi = XamlRoot?.RasterizationScale ?? 1.0;
            var bitmap = await BookImages.DecodeAsync(resource, Math.Max(1, ActualWidth) * dpi);
            if (bitmap is null || ct.IsCancellationRequested || item.Path != _targetPath) return;
            IconCard.Visibility = Visibility.Collapsed;
            IconCardLogo.Visibility = Visibility.Collapsed;
            ThumbnailImage.Source = bitmap;
            ThumbnailImage.Visibility = Visibility.Visible;
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException
                                   or DllNotFoundException or EntryPointNotFoundException)
        {
            // Ordinary no-cover outcomes (bad content, cancellation, missing native DLLs):
            // the Book icon card already showing is the right fallback — quiet.
        }
        catch (Exception ex) { App.LogException(ex); }   // bugs still get logged
        finally
        {
            client?.Dispose();
            // Only the current file's load may stop the spinner; a stale one would otherwise hide
            // the newer load's ring.
            if (item.Path == _targetPath) Busy(false);
        }
    }

    private async Task LoadTextAsync(string path, CancellationToken ct)
    {
        // Shown before the fetch so the spinner and the empty scroller cover whatever the previous
        // file left.
        TextPreviewScroller.Visibility = Visibility.Visible;   // paints over the card
        Busy(true);
        try
        {
            var source = await Grpc.GetDownloadUrlPathAsync(path, ct, false, false, false);
            if (ct.IsCancellationRequested || path != _targetPath) return;
            var url = Resolve(source);
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return;

            using var request = new HttpRequestMessage(HttpMethod.Get, uri);
            // Inclusive range → exactly TextHeadBytes.
            request.Headers.Range = new RangeHeaderValue(0, TextHeadBytes - 1);
            // ResponseContentRead buffers the whole body, bounded by the Range request when the
            // server honours it.
            using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseContentRead, ct);
            if (!response.IsSuccessStatusCode) return;

            var bytes = await response.Content.ReadAsByteArrayAsync(ct);
            if (ct.IsCancellationRequested || path != _targetPath) return;
            // The prefix can end mid-way through a multi-byte UTF-8 sequence; GetString turns that
            // tail into a replacement character rather than failing.
            var text = System.Text.Encoding.UTF8.GetString(bytes);
            // A full-length response can also be exactly TextHeadBytes, so a file of exactly 64
            // KiB still gets the ellipsis. A server that ignores Range and returns the whole file
            // leaves bytes longer than the limit and shows all of it.
            var truncated = bytes.Length >= TextHeadBytes;
            TextPreviewBlock.Text = truncated ? text + "…" : text;
        }
        catch (Exception ex) { App.LogException(ex); }
        finally { Busy(false); }
    }

    /// <summary>
    /// Fetches <paramref name="source"/> and decodes it at <see cref="DecodeWidth"/>.
    /// No URL, no preview — the icon card is the right answer.
    /// </summary>
    private static async Task<BitmapImage?> FetchAsync(string? source, CancellationToken ct)
    {
        var url = Resolve(source);
        // An empty result from Resolve covers both a null and an empty source.
        if (url.Length == 0) return null;
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;

        using var response = await Http.GetAsync(uri, ct);
        if (!response.IsSuccessStatusCode) return null;

        // Download fully to a memory buffer before seeking for the BitmapImage decoder.
        // HttpResponseMessage stream is not seekable and decoders need stream.Seek support.
        var bytes = await response.Content.ReadAsByteArrayAsync(ct);
        if (ct.IsCancellationRequested) return null;

        using var stream = new InMemoryRandomAccessStream();
        using (var writer = new DataWriter(stream))
        {
            writer.WriteBytes(bytes);
            await writer.StoreAsync();
            await writer.FlushAsync();
            // Detach so disposing the writer doesn't close the stream that
            // BitmapImage.SetSourceAsync reads.
            writer.DetachStream();
        }
        // StoreAsync leaves the position at the end; the decoder needs to read from the start.
        stream.Seek(0);

        // DecodePixelWidth only sets width; height follows the image's own aspect ratio.
        var image = new BitmapImage { DecodePixelWidth = DecodeWidth };
        await image.SetSourceAsync(stream);
        return image;
    }

    /// <remarks>
    /// Absolute http(s) sources are used as they are; relative sources and those carrying
    /// <c>{SCHEME}</c> or <c>{HOST}</c> tokens are resolved through the backend.
    /// </remarks>
    private static string Resolve(string? source)
    {
        if (string.IsNullOrEmpty(source)) return "";
        if (source.Contains("{SCHEME}", StringComparison.Ordinal)
            || source.Contains("{HOST}", StringComparison.Ordinal)
            || !source.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            return App.Services.GetRequiredService<BackendService>().ResolveHttpUrl(source);
        return source;
    }

    private bool ShowExistingPreview(FileItem item)
    {
        var bitmap = item.PreviewImage;
        if (bitmap is null) return false;
        ThumbnailImage.Source = bitmap;
        ThumbnailImage.Visibility = Visibility.Visible;
        return true;
    }

    /// <summary>Returns false when a newer selection won while <paramref name="image"/> was
    /// decoding, so the caller doesn't wipe OUT its successor.</summary>
    private bool Show(BitmapImage image, FileItem item, CancellationToken ct)
    {
        // Cancellation and path are checked after decoding, because the decode itself awaits and a
        // newer selection may have run in the meantime.
        if (ct.IsCancellationRequested || item.Path != _targetPath) return false;
        IconCard.Visibility = Visibility.Collapsed;
        IconCardLogo.Visibility = Visibility.Collapsed;
        ThumbnailImage.Source = image;
        ThumbnailImage.Visibility = Visibility.Visible;
        return true;
    }

    /// <remarks>
    /// A cancelled or superseded load must not overwrite the newly-selected file's card.
    /// </remarks>
    private void ShowIconCardIfCurrent(FileItem item, CancellationToken ct)
    {
        // A cancelled or stale load returns without drawing, so the newer file's view stays in
        // place.
        if (ct.IsCancellationRequested || item.Path != _targetPath) return;
        ShowIconCard(item);
    }

    private void Busy(bool busy)
    {
        ThumbnailLoading.IsActive = busy;
        ThumbnailLoading.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ShowIconCard(FileItem item)
    {
        // Provider-branded items take the brand colour and show the provider logo; everything
        // else keeps its own icon tint and glyph.
        var brush = (SolidColorBrush)Application.Current.Resources[item.HasProviderLogo
            ? "CDBrandBrush"
            : item.IconBrushKey]!;
        var c = brush.Color;
        // Near corner about 30% opacity (0x4D/255), far corner about 12% (0x1F/255), giving a
        // faint diagonal tint of the icon colour.
        IconCardStopNear.Color = Color.FromArgb(0x4D, c.R, c.G, c.B);   // ~30%
        IconCardStopFar.Color = Color.FromArgb(0x1F, c.R, c.G, c.B);    // ~12%
        if (item.HasProviderLogo)
        {
            IconCardGlyph.Visibility = Visibility.Collapsed;
            // Items without a ProviderKey fall back to the default provider logo.
            IconCardLogo.Provider = item.ProviderKey ?? "fenleno";
            IconCardLogo.Visibility = Visibility.Visible;
        }
        else
        {
            IconCardLogo.Visibility = Visibility.Collapsed;
            IconCardGlyph.Glyph = item.Icon;
            IconCardGlyph.Foreground = brush;
            IconCardGlyph.Visibility = Visibility.Visible;
        }

        if (item.HasEncryptionBadge)
        {
            IconCardBadge.Background = item.EncryptionBrush;
            IconCardBadgeGlyph.Glyph = item.EncryptionGlyph;
            IconCardBadge.Visibility = Visibility.Visible;
        }
        else IconCardBadge.Visibility = Visibility.Collapsed;

        // The card's own visibility is set last, after glyph, logo and badge are configured.
        IconCard.Visibility = Visibility.Visible;
    }
}
