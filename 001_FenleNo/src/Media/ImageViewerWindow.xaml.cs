using System.Net.Http;
using System.Runtime.InteropServices;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Windows.System;
using Windows.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;

namespace FenleNo.Media;

/// <summary>
/// A full-window image viewer: a strip of neighbours along the bottom, arrows
/// that move through the folder, a centred single image with zoom, rotation
/// and flips, a slideshow, and an in-place properties panel.
/// </summary>
public sealed partial class ImageViewerWindow : Window
{
    // The largest original that is downloaded for full-size viewing.
    private const long MaxOriginalBytes = 256L * 1024 * 1024;
    private const string SlideshowSecondsKey = "imageViewer.slideshowSeconds";
    private const string SlideshowLoopKey = "imageViewer.slideshowLoop";

    /// <summary>The folder being browsed. Frozen at <see cref="Open"/>; a
    /// change in the listing behind the viewer does not reorder the traversal.</summary>
    private List<FileItem> _items = [];
    private int _index;
    private bool _syncingStrip;

    private string? _previewUrl;
    private string? _originalUrl;
    private bool _originalLoaded;
    private bool _loadingOriginal;
    private bool _pendingZoomAfterLoad;
    private string? _prevUrl;
    private string? _nextUrl;
    private object? _readySource;

    // Transform state
    private double _zoom = 1.0;
    private double _panX, _panY;
    private int _rotation;
    private bool _flipH, _flipV;
    private double _naturalWidth, _naturalHeight;
    private string? _originalDimensions;

    // Pointer drag state
    private DragMode _drag;
    private Windows.Foundation.Point _dragOrigin;
    private double _dragPanX, _dragPanY;
    private bool _navCommitted;
    private double _navOffset;
    private double _navLastX;
    private double _navStartX;
    private long _navStartTicks;
    private bool _suppressClick;

    private Storyboard? _trackAnimation;
    private Storyboard? _enterAnimation;
    private DispatcherTimer? _wheelCommit;
    private DispatcherTimer? _slideshow;
    private bool _slideshowRunning;
    private bool _immersive;

    private const double StripRevealZone = 120;
    private const double ToolbarRevealZone = 90;
    private const double SideRevealZone = 140;

    private CancellationTokenSource? _loadCts;
    private bool _closed;

    private const double MinZoom = 0.1;
    private const double MaxZoom = 16;
    private const double MinLadderZoom = 1.5;
    private const double NavCommitDistance = 80;
    private const double NavFlickDistance = 20;
    private const double NavFlickVelocity = 0.3;

    // VK_OEM_PLUS and VK_OEM_MINUS have no VirtualKey member.
    private const VirtualKey OemPlusKey = (VirtualKey)187;
    private const VirtualKey OemMinusKey = (VirtualKey)189;

    private readonly FenleNo.Core.Services.GrpcClientService _grpc;
    private readonly FenleNo.Core.Services.BackendService _backend;
    private readonly FenleNo.Core.Services.SettingsStore _settings;
    private readonly MediaWindowChrome _chrome;
    private readonly DispatcherQueue _dispatcher;
    private bool _toolbarShown = true, _stripShown = true, _prevShown = true, _nextShown = true;

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(120) };

    private enum DragMode
    {
        None,
        Pan,
        Nav,
    }

    public ImageViewerWindow(GrpcClientService grpc, SettingsStore settings)
    {
        InitializeComponent();
        _grpc = grpc;
        _settings = settings;
        _backend = App.Services.GetRequiredService<BackendService>();
        _chrome = new MediaWindowChrome(this);
        _dispatcher = DispatcherQueue;

        Title = Loc.T("Media_ImageViewer");
        _chrome.ApplyTitleBarTheme(ElementTheme.Dark);
        _chrome.ApplyDefaultSize(1280, 860);
        ApplyLocalization();
        BuildSlideshowMenu();

        foreach (var element in new UIElement[] { Toolbar, ThumbStrip, PrevButton, NextButton })
        {
            element.OpacityTransition = new ScalarTransition { Duration = TimeSpan.FromMilliseconds(180) };
        }
        Toolbar.PointerEntered += (_, _) => { if (_immersive) ShowToolbar(true); };
        ThumbStrip.PointerEntered += (_, _) => { if (_immersive) ShowStrip(true); };
        PrevButton.PointerEntered += (_, _) => { if (_immersive) ShowPrev(true); };
        NextButton.PointerEntered += (_, _) => { if (_immersive) ShowNext(true); };

        Closed += (_, _) => Teardown();
    }

    /// <summary>
    /// Opens at <paramref name="file"/> while browsing the other images in
    /// <paramref name="siblings"/> — normally the folder's listing as already
    /// loaded. The file is included even if the listing did not contain it, so
    /// a single image can still be viewed with no neighbours.
    /// </summary>
    public void Open(FileItem file, IReadOnlyList<FileItem> siblings)
    {
        _items = siblings.Where(f => !f.IsDirectory && f.Kind == FileKind.Image).ToList();
        _index = _items.FindIndex(f => f.Path == file.Path);
        if (_index < 0)
        {
            _items.Insert(0, file);
            _index = 0;
        }

        BuildStrip();
        _ = LoadCurrentAsync();
    }

    // ------------------------------- Loading ---------------------------------

    /// <summary>
    /// The best viewing URL for an item: the *preview* rather than the
    /// original. Camera RAW files use their full-size preview when the file is
    /// local or the listing carries no preview URL.
    /// </summary>
    private async Task<string?> PreviewUrlAsync(FileItem file, CancellationToken ct)
    {
        if (file.IsCameraRaw)
        {
            if (file.HasLocalPath || string.IsNullOrEmpty(file.PreviewUrl))
                return await RawPreviewUrlAsync(file, ct);
        }
        if (file.HasLocalPath)
            return LocalUrl(file);
        if (!string.IsNullOrEmpty(file.PreviewUrl))
            return _backend.ResolveHttpUrl(file.PreviewUrl!);

        var relative = await _grpc.GetDownloadUrlPathAsync(file.Path, ct, preview: true);
        return string.IsNullOrEmpty(relative) ? null : _backend.ResolveHttpUrl(relative);
    }

    private async Task<string?> OriginalUrlAsync(FileItem file, CancellationToken ct)
    {
        if (file.IsCameraRaw)
            return await RawPreviewUrlAsync(file, ct);
        if (file.HasLocalPath)
            return LocalUrl(file);
        var relative = await _grpc.GetDownloadUrlPathAsync(file.Path, ct, preview: false);
        return string.IsNullOrEmpty(relative) ? null : _backend.ResolveHttpUrl(relative);
    }

    private static async Task<string?> RawPreviewUrlAsync(FileItem file, CancellationToken ct)
    {
        var path = await App.Services.GetRequiredService<RawPreviewService>()
            .FullImagePathAsync(file, ct);
        return path == null ? null : new Uri(path).AbsoluteUri;
    }

    private static string? LocalUrl(FileItem file)
    {
        try { return new Uri(file.LocalPath).AbsoluteUri; } catch { return null; }
    }

    private async Task LoadCurrentAsync()
    {
        if (_items.Count == 0) return;

        _loadCts?.Cancel();
        _loadCts = new CancellationTokenSource();
        var ct = _loadCts.Token;
        var file = _items[_index];

        BeginFile(file);

        Busy.IsActive = true;
        Busy.Visibility = Visibility.Visible;
        ErrorText.Visibility = Visibility.Collapsed;
        ImageView.Source = null;
        _readySource = null;

        var url = await PreviewUrlAsync(file, ct);
        if (ct.IsCancellationRequested || _closed) return;

        if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out _))
        {
            ShowError(Loc.T("Media_ErrorNoUrl"));
            return;
        }
        _previewUrl = url;

        var bitmap = await BitmapForAsync(url);
        if (ct.IsCancellationRequested || _closed) return;

        if (bitmap == null)
        {
            ShowError(Loc.T("Media_ErrorLoadFailed"));
            return;
        }

        ImageView.Source = bitmap;
        AutomationProperties.SetName(ImageView, file.Name);

        // Neighbours load quietly, in the background.
        _ = RefreshNeighboursAsync(ct);

        if (PropertiesButton.IsChecked == true)
            _ = LoadPropertiesAsync(file, ct);
    }

    /// <summary>
    /// Sets the chrome and transform state for a newly selected *source* —
    /// called both when a fresh URL is about to be decoded and when an adopted
    /// neighbour reuses a bitmap that is already in the slot. Kept separate
    /// from <see cref="OnImageReady"/> so a source change without a winning
    /// ready event does not leave the previous file's zoom and pan in force.
    /// </summary>
    private void BeginFile(FileItem file)
    {
        ResetTransform();
        _originalUrl = null;
        _originalLoaded = false;
        _originalDimensions = null;
        _pendingZoomAfterLoad = false;
        _previewUrl = null;

        TitleText.Text = file.Name;
        SubtitleText.Text = _items.Count > 1
            ? string.Format(Loc.T("Media_ItemOfCount"), _index + 1, _items.Count) + "  ·  " + file.SizeDisplay
            : file.SizeDisplay;

        UpdateNavigationState();
        SyncStripSelection();
        UpdateOriginalButton();

        PropertiesList.Children.Clear();
    }

    private async Task RefreshNeighboursAsync(CancellationToken ct)
    {
        var prev = _index - 1;
        var next = _index + 1;
        _prevUrl = prev >= 0 ? await PreviewUrlAsync(_items[prev], ct) : null;
        if (ct.IsCancellationRequested || _closed) return;
        PrevImage.Source = await BitmapForAsync(_prevUrl);

        _nextUrl = next < _items.Count ? await PreviewUrlAsync(_items[next], ct) : null;
        if (ct.IsCancellationRequested || _closed) return;
        NextImage.Source = await BitmapForAsync(_nextUrl);
    }

    private static async Task<BitmapImage?> BitmapForAsync(string? url)
    {
        if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
        return uri.IsFile ? await LocalImage.DecodeAsync(uri.LocalPath) : new BitmapImage(uri);
    }

    private void ImageView_Opened(object sender, RoutedEventArgs e)
    {
        OnImageReady(ImageView.Source);
    }

    private void ImageView_Failed(object sender, ExceptionRoutedEventArgs e)
    {
        ShowError(Loc.T("Media_ErrorLoadFailed"));
        StartSlideshowClock();
    }

    /// <summary>
    /// Runs once per source: a repeated ready notification for the source
    /// already shown is ignored, so the framing is not reset a second time.
    /// </summary>
    private void OnImageReady(object? source)
    {
        if (source == null || ReferenceEquals(source, _readySource)) return;
        _readySource = source;

        Busy.IsActive = false;
        Busy.Visibility = Visibility.Collapsed;
        ErrorText.Visibility = Visibility.Collapsed;

        if (source is BitmapImage bitmap && bitmap.PixelWidth > 0)
        {
            _naturalWidth = bitmap.PixelWidth;
            _naturalHeight = bitmap.PixelHeight;
        }

        ApplyTransform();
        RefreshDimensionsRow();

        if (_pendingZoomAfterLoad)
        {
            _pendingZoomAfterLoad = false;
            ZoomToOneToOne(_zoomFocus);
        }

        StartSlideshowClock();
    }

    private void ShowError(string message)
    {
        Busy.IsActive = false;
        Busy.Visibility = Visibility.Collapsed;
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private async Task LoadOriginalAsync(bool zoomAfter)
    {
        if (_items.Count == 0) return;
        if (_originalLoaded)
        {
            if (zoomAfter) ZoomToOneToOne(_zoomFocus);
            return;
        }
        if (_loadingOriginal) return;

        _loadingOriginal = true;
        var ct = _loadCts?.Token ?? CancellationToken.None;
        var file = _items[_index];
        OriginalRing.IsActive = true;
        OriginalRing.Visibility = Visibility.Visible;
        OriginalSizeButton.IsEnabled = false;

        try
        {
            var url = _originalUrl ?? await OriginalUrlAsync(file, ct);
            if (ct.IsCancellationRequested || _closed) return;
            _originalUrl = url;
            if (_originalUrl == null || !Uri.TryCreate(_originalUrl, UriKind.Absolute, out var uri))
            {
                ShowError(Loc.T("Media_ErrorNoUrl"));
                return;
            }

            var bitmap = await DecodeAsync(uri, ct);
            if (ct.IsCancellationRequested || _closed) return;
            if (bitmap == null)
            {
                ShowError(Loc.T("Media_ErrorLoadFailed"));
                return;
            }

            _originalLoaded = true;
            _pendingZoomAfterLoad = zoomAfter;
            ImageView.Source = bitmap;
            OnImageReady(bitmap);
        }
        finally
        {
            _loadingOriginal = false;
            OriginalRing.IsActive = false;
            OriginalRing.Visibility = Visibility.Collapsed;
            OriginalSizeButton.IsEnabled = true;
            UpdateOriginalButton();
        }
    }

    /// <summary>
    /// Downloads a remote original into memory, up to
    /// <see cref="MaxOriginalBytes"/>, and decodes it from there. Local files
    /// are decoded in place by <see cref="LocalImage"/>.
    /// </summary>
    private static async Task<BitmapImage?> DecodeAsync(Uri uri, CancellationToken ct)
    {
        if (uri.IsFile)
            return await LocalImage.DecodeAsync(uri.LocalPath);

        byte[] bytes;
        try
        {
            using var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct);
            if (!response.IsSuccessStatusCode) return null;
            if (response.Content.Headers.ContentLength is > MaxOriginalBytes) return null;

            using var net = await response.Content.ReadAsStreamAsync(ct);
            using var buffer = new MemoryStream();
            var chunk = new byte[256 * 1024];
            int n;
            while ((n = await net.ReadAsync(chunk, ct)) > 0)
            {
                if (buffer.Length + n > MaxOriginalBytes) return null;
                buffer.Write(chunk, 0, n);
            }
            bytes = buffer.ToArray();
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            return null;
        }
        if (ct.IsCancellationRequested) return null;

        using var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream();
        using (var writer = new Windows.Storage.Streams.DataWriter(stream))
        {
            writer.WriteBytes(bytes);
            await writer.StoreAsync();
            writer.DetachStream();
        }
        stream.Seek(0);

        var image = new BitmapImage();
        await image.SetSourceAsync(stream);
        return image;
    }

    private void UpdateOriginalButton()
    {
        OriginalSizeButton.Visibility = _originalLoaded ? Visibility.Collapsed : Visibility.Visible;
    }

    // ----------------------------- Transform ---------------------------------

    /// <summary>
    /// Applies rotation, flips, zoom and pan together.
    ///
    /// Pan is measured in *screen* pixels and clamped against the *rotated* fit
    /// rectangle, so a quarter-turn does not strand the image beyond reachable
    /// panning.
    /// </summary>
    private void ApplyTransform()
    {
        ClampPan();
        ImageTransform.ScaleX = _zoom * (_flipH ? -1 : 1);
        ImageTransform.ScaleY = _zoom * (_flipV ? -1 : 1);
        ImageTransform.Rotation = _rotation;
        ImageTransform.TranslateX = _panX;
        ImageTransform.TranslateY = _panY;

        ZoomText.Text = $"{EffectiveScale() * 100:F0}%";
        UpdateCursor();
    }

    private double EffectiveScale()
    {
        return FitScale() * _zoom;
    }

    private double FitScale()
    {
        if (_naturalWidth <= 0 || _naturalHeight <= 0) return 1.0;
        var surface = SurfaceSize();
        if (surface.Width <= 0 || surface.Height <= 0) return 1.0;
        // Never enlarge beyond natural size on the fit itself; zoom does that.
        return Math.Min(1.0, Math.Min(surface.Width / _naturalWidth, surface.Height / _naturalHeight));
    }

    private Windows.Foundation.Size SurfaceSize()
    {
        return new Windows.Foundation.Size(Surface.ActualWidth, Surface.ActualHeight);
    }

    private bool IsZoomed => _zoom > 1.01;

    /// <summary>
    /// The image may pan only so far as it overhangs the surface; once it fits
    /// on an axis there is nothing to reveal. This keeps the picture from ever
    /// being dragged off entirely — no blank screen, no lost image.
    /// </summary>
    private void ClampPan()
    {
        if (_naturalWidth <= 0) return;
        var scale = EffectiveScale();
        var surface = SurfaceSize();
        var rotated = _rotation % 180 != 0;
        var width = (rotated ? _naturalHeight : _naturalWidth) * scale;
        var height = (rotated ? _naturalWidth : _naturalHeight) * scale;

        var maxX = Math.Max(0, (width - surface.Width) / 2.0);
        var maxY = Math.Max(0, (height - surface.Height) / 2.0);
        _panX = Math.Clamp(_panX, -maxX, maxX);
        _panY = Math.Clamp(_panY, -maxY, maxY);
    }

    private void ResetTransform()
    {
        _zoom = 1.0;
        _panX = _panY = 0;
        _rotation = 0;
        _flipH = _flipV = false;
        _naturalWidth = _naturalHeight = 0;
        ApplyTransform();
    }

    /// <summary>
    /// Zooms about <paramref name="focus"/> (surface coordinates): the point
    /// under the cursor stays put.
    /// </summary>
    private void SetZoom(double value, Windows.Foundation.Point? focus = null)
    {
        var clamped = Math.Clamp(value, MinZoom, MaxZoom);
        if (Math.Abs(clamped - _zoom) < 1e-4) return;

        if (focus != null)
        {
            var p = focus.Value;
            var center = new Windows.Foundation.Point(Surface.ActualWidth / 2, Surface.ActualHeight / 2);
            var dx = p.X - center.X;
            var dy = p.Y - center.Y;
            var factor = clamped / _zoom;
            _panX = dx - (dx - _panX) * factor;
            _panY = dy - (dy - _panY) * factor;
        }

        _zoom = clamped;
        ApplyTransform();
    }

    private void ZoomToOneToOne(Windows.Foundation.Point focus)
    {
        // 100% means one *image pixel* per *device pixel*, so the target is the
        // reciprocal of the fit factor. The 1.5 floor keeps a very large image
        // from degenerating to ~1.1×, which would not read as enlargement.
        var fit = FitScale();
        var target = Math.Max(fit > 0 ? 1.0 / fit : 1.0, MinLadderZoom);
        SetZoom(target, focus);
    }

    private void ZoomToFit()
    {
        _zoom = 1.0;
        _panX = _panY = 0;
        ApplyTransform();
    }

    private Windows.Foundation.Point _zoomFocus;

    /// <summary>
    /// The double-click ladder: fit, then 1:1, then the original at 1:1 if it
    /// is not loaded yet, and back to the fit once it is.
    /// </summary>
    private void CycleZoom(Windows.Foundation.Point focus)
    {
        _zoomFocus = focus;
        if (!IsZoomed)
        {
            ZoomToOneToOne(focus);
            return;
        }

        // Past 100%: the original is the path to genuine extra detail. Once it
        // is loaded the next step is simply the fit — two distinct gestures,
        // which is what a double-click means.
        if (_originalLoaded)
            ZoomToFit();
        else
            _ = LoadOriginalAsync(zoomAfter: true);
    }

    private void UpdateCursor()
    {
        Surface.UseCursor(IsZoomed
            ? InputSystemCursorShape.SizeAll
            : InputSystemCursorShape.Cross);
    }

    private void UpdateNavigationState()
    {
        var hasPrev = _index > 0;
        var hasNext = _index + 1 < _items.Count;
        PrevButton.IsEnabled = hasPrev;
        NextButton.IsEnabled = hasNext;
        // Hidden at the ends rather than disabled: an arrow that cannot be used
        // should not be offered, and hiding it does not shift the image (which
        // is centred within the surface, not the surface's flanks).
        PrevButton.Visibility = hasPrev ? Visibility.Visible : Visibility.Collapsed;
        NextButton.Visibility = hasNext ? Visibility.Visible : Visibility.Collapsed;
    }

    // ---------------------------- Navigation ---------------------------------

    private void GoTo(int index, int direction = 0)
    {
        if (index < 0 || index >= _items.Count || index == _index) return;
        _index = index;
        _ = LoadCurrentAsync();
        if (direction != 0) PlayEnterAnimation(direction);
    }

    private void Step(int delta) => GoTo(_index + delta, delta);

    private void Previous_Click(object sender, RoutedEventArgs e) => Step(-1);

    private void Next_Click(object sender, RoutedEventArgs e) => Step(1);

    /// <summary>
    /// A short slide-in from the side the new image comes from, with a fade.
    /// </summary>
    private void PlayEnterAnimation(int direction)
    {
        _enterAnimation?.Stop();
        var animation = new DoubleAnimation
        {
            From = direction > 0 ? 80 : -80,
            To = 0,
            Duration = new Duration(TimeSpan.FromMilliseconds(240)),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        Storyboard.SetTarget(animation, CurrentTransform);
        Storyboard.SetTargetProperty(animation, "X");

        var fade = new DoubleAnimation { From = 0, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(240)) };
        Storyboard.SetTarget(fade, CurrentHolder);
        Storyboard.SetTargetProperty(fade, "Opacity");

        var board = new Storyboard();
        board.Children.Add(animation);
        board.Children.Add(fade);
        board.Completed += (_, _) =>
        {
            board.Stop();
            CurrentTransform.X = 0;
            CurrentHolder.Opacity = 1;
        };
        _enterAnimation = board;
        board.Begin();
    }

    // --------------------------- Track dragging ------------------------------

    /// <summary>
    /// The current image and both neighbours move together, so the reveal is
    /// continuous — there is no empty surface behind the dragging picture.
    /// Distance and speed decide the commit at release.
    /// </summary>
    private void BeginNavDrag(double x)
    {
        StopTrackAnimation();
        _navStartX = x;
        _navLastX = x;
        _navStartTicks = Environment.TickCount64;
        _navOffset = 0;
        _navCommitted = false;
    }

    private void UpdateNavDrag(double offset)
    {
        // No neighbour at the end of the folder: resist, but keep it responsive.
        var blocked = offset > 0 && _index == 0 || offset < 0 && _index + 1 >= _items.Count;
        _navOffset = blocked ? offset * 0.3 : offset;
        TrackTransform.X = _navOffset;
    }

    /// <summary>
    /// Commits when the drag went beyond <see cref="NavCommitDistance"/>, or
    /// beyond <see cref="NavFlickDistance"/> with a speed beyond
    /// <see cref="NavFlickVelocity"/>; otherwise the track springs back.
    /// Arrows and keys are intentional commits and never go through here.
    /// </summary>
    private void CommitNavDrag()
    {
        var elapsed = Math.Max(1, Environment.TickCount64 - _navStartTicks);
        var velocity = (_navLastX - _navStartX) / elapsed;
        var magnitude = Math.Abs(_navOffset);
        var strong = magnitude > NavCommitDistance;
        var flicked = magnitude > NavFlickDistance && Math.Abs(velocity) > NavFlickVelocity;

        var direction = _navOffset > 0 ? -1 : 1;
        var target = _index + direction;

        if ((strong || flicked) && target >= 0 && target < _items.Count)
        {
            // Commit: the track carries the dragged pair off-surface, then the
            // models are advanced while off-screen. The slide is the reveal.
            var width = Surface.ActualWidth;
            AnimateTrack(direction > 0 ? -width : width, () => AdoptNeighbour(direction));
        }
        else
        {
            AnimateTrack(0, null);
        }
    }

    /// <summary>
    /// On an adopted swipe the neighbour's bitmap is already decoded, so it
    /// moves into the current slot directly and the track resets without a
    /// reload. Otherwise this falls through to a normal navigation.
    /// </summary>
    private void AdoptNeighbour(int direction)
    {
        var target = _index + direction;
        if (target < 0 || target >= _items.Count) return;

        var adopted = (direction > 0 ? NextImage.Source : PrevImage.Source) as BitmapImage;
        var adoptedUrl = direction > 0 ? _nextUrl : _prevUrl;
        _index = target;
        if (adopted == null || adopted.PixelWidth <= 0)
        {
            _ = LoadCurrentAsync();
            return;
        }

        _loadCts?.Cancel();
        _loadCts = new CancellationTokenSource();
        var ct = _loadCts.Token;
        var file = _items[_index];
        BeginFile(file);
        _previewUrl = adoptedUrl;

        // Clear the ready marker before assigning an already-decoded neighbour
        // so the ready handler treats it as a new source.
        _readySource = null;
        ImageView.Source = adopted;
        AutomationProperties.SetName(ImageView, file.Name);
        OnImageReady(adopted);
        _ = RefreshNeighboursAsync(ct);
        if (PropertiesButton.IsChecked == true)
            _ = LoadPropertiesAsync(file, ct);
    }

    private void AnimateTrack(double to, Action? completed)
    {
        StopTrackAnimation();
        var animation = new DoubleAnimation
        {
            To = to,
            Duration = new Duration(TimeSpan.FromMilliseconds(260)),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        Storyboard.SetTarget(animation, TrackTransform);
        Storyboard.SetTargetProperty(animation, "X");

        var board = new Storyboard();
        board.Children.Add(animation);
        board.Completed += (_, _) =>
        {
            board.Stop();
            TrackTransform.X = 0;
            _navOffset = 0;
            _trackAnimation = null;
            completed?.Invoke();
        };
        _trackAnimation = board;
        board.Begin();
    }

    private void StopTrackAnimation()
    {
        _trackAnimation?.Stop();
        _trackAnimation = null;
    }

    /// <summary>
    /// A wheel notch over the image is navigation. Small deltas are amplified
    /// and large ones damped. Notches reset a short timer, so a run of notches
    /// is one drag that commits once.
    /// </summary>
    private void WheelNav(double delta)
    {
        if (_trackAnimation != null) return;
        var normalised = Math.Abs(delta) > 50 ? delta * 0.8 : delta * 2.0;
        if (_wheelCommit == null)
        {
            BeginNavDrag(0);
            _wheelCommit = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
            _wheelCommit.Tick += (_, _) =>
            {
                StopWheelCommit();
                CommitNavDrag();
            };
        }
        UpdateNavDrag(_navOffset + normalised);
        _navLastX = _navOffset;
        _wheelCommit.Stop();
        _wheelCommit.Start();
    }

    private void StopWheelCommit()
    {
        _wheelCommit?.Stop();
        _wheelCommit = null;
    }

    // ----------------------------- Strip -------------------------------------

    /// <summary>
    /// Builds the folder strip and shows it only when it has more than one
    /// item. At a count of one the strip is collapsed, which also takes it out
    /// of the automation tree.
    /// </summary>
    private void BuildStrip()
    {
        _syncingStrip = true;
        ThumbStrip.ItemsSource = _items.Select(f => new ImageThumbEntry(f, _backend.ResolveHttpUrl)).ToList();
        ThumbStrip.Visibility = _items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        _syncingStrip = false;
        SyncStripSelection();
    }

    private void SyncStripSelection()
    {
        if (ThumbStrip.Items.Count != _items.Count) return;
        _syncingStrip = true;
        ThumbStrip.SelectedIndex = _index;
        _syncingStrip = false;

        if (_index < 0 || _index >= ThumbStrip.Items.Count) return;
        ThumbStrip.ScrollIntoView(ThumbStrip.Items[_index]);
        // ScrollIntoView leaves the selection at the edge it meets; one layout
        // pass later the strip is centred on it.
        _dispatcher.TryEnqueue(DispatcherQueuePriority.Low, CentreStripOnSelection);
    }

    private void CentreStripOnSelection()
    {
        if (_closed) return;
        if (ThumbStrip.ContainerFromIndex(_index) is not FrameworkElement element) return;
        var viewer = FindScrollViewer(ThumbStrip);
        if (viewer == null) return;

        var origin = element.TransformToVisual(viewer).TransformPoint(new Windows.Foundation.Point(0, 0));
        var target = viewer.HorizontalOffset + origin.X - (viewer.ViewportWidth - element.ActualWidth) / 2;
        viewer.ChangeView(Math.Max(0, target), null, null, false);
    }

    private static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        for (var i = 0; i < Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            if (child is ScrollViewer viewer) return viewer;
            if (FindScrollViewer(child) is { } nested) return nested;
        }
        return null;
    }

    private void ThumbStrip_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
    {
        if (_syncingStrip) return;
        var index = ThumbStrip.SelectedIndex;
        if (index < 0 || index == _index) return;
        // Forward or back is a property of the destination, so the strip
        // picks the transition from where the new index is relative to the
        // current one.
        GoTo(index, index > _index ? 1 : -1);
    }

    /// <summary>
    /// A stray wheel over the strip scrolls the neighbours, not the image
    /// behind it — and never zooms, since a thumbnail bar has no zoom.
    /// </summary>
    private void ThumbStrip_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        var viewer = FindScrollViewer(ThumbStrip);
        if (viewer == null) return;
        var delta = e.GetCurrentPoint(ThumbStrip).Properties.MouseWheelDelta;
        viewer.ChangeView(viewer.HorizontalOffset - delta, null, null, disableAnimation: true);
        e.Handled = true;
    }

    // --------------------------- Transform tools --------------------------------

    private void RotateCcw_Click(object sender, RoutedEventArgs e) { _rotation = (_rotation + 270) % 360; ApplyTransform(); }
    private void RotateCw_Click(object sender, RoutedEventArgs e) { _rotation = (_rotation + 90) % 360; ApplyTransform(); }
    private void FlipH_Click(object sender, RoutedEventArgs e) { _flipH = !_flipH; ApplyTransform(); }
    private void FlipV_Click(object sender, RoutedEventArgs e) { _flipV = !_flipV; ApplyTransform(); }

    private void ResetTransform_Click(object sender, RoutedEventArgs e)
    {
        // Keep the natural size known even though everything else is cleared.
        var savedW = _naturalWidth;
        var savedH = _naturalHeight;
        ResetTransform();
        _naturalWidth = savedW;
        _naturalHeight = savedH;
        ApplyTransform();
    }

    private void ZoomIn_Click(object sender, RoutedEventArgs e) => SetZoom(_zoom * 1.25);
    private void ZoomOut_Click(object sender, RoutedEventArgs e) => SetZoom(_zoom / 1.25);

    private void OriginalSize_Click(object sender, RoutedEventArgs e)
    {
        _zoomFocus = new Windows.Foundation.Point(Surface.ActualWidth / 2, Surface.ActualHeight / 2);
        _ = LoadOriginalAsync(zoomAfter: true);
    }

    // ------------------------------ Fullscreen ------------------------------

    private void Fullscreen_Click(object sender, RoutedEventArgs e) => ToggleFullscreen();

    private void ToggleFullscreen()
    {
        var fullscreen = _chrome.ToggleFullscreen();
        SetImmersive(fullscreen);
        FullscreenIcon.Glyph = fullscreen ? "\uE73F" : "\uE740";
        SetTooltip(FullscreenButton, fullscreen ? Loc.T("") : Loc.T(""));
    }

    /// <summary>
    /// In immersion the chrome rides on the surface and is revealed when the
    /// pointer reaches its edge.
    /// </summary>
    private void SetImmersive(bool on)
    {
        if (_immersive == on) return;
        _immersive = on;

        Grid.SetRow(Toolbar, on ? 1 : 0);
        Grid.SetRow(ThumbStrip, on ? 1 : 2);
        Toolbar.VerticalAlignment = on ? VerticalAlignment.Top : VerticalAlignment.Stretch;
        ThumbStrip.VerticalAlignment = on ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;

        // Entering immersion hides the chrome until the pointer reaches an
        // edge; leaving it shows everything again.
        ShowToolbar(!on);
        ShowStrip(!on);
        ShowPrev(!on);
        ShowNext(!on);
    }

    private void UpdateImmersiveChrome(Windows.Foundation.Point point)
    {
        if (!_immersive) return;
        ShowToolbar(point.Y <= ToolbarRevealZone);
        ShowStrip(point.Y >= Surface.ActualHeight - StripRevealZone);
        ShowPrev(point.X <= SideRevealZone);
        ShowNext(point.X >= Surface.ActualWidth - SideRevealZone);
    }

    private void ShowToolbar(bool visible)
    {
        if (_toolbarShown == visible) return;
        _toolbarShown = visible;
        Toolbar.Opacity = visible ? 1 : 0;
        Toolbar.IsHitTestVisible = visible;
    }

    private void ShowPrev(bool visible)
    {
        if (_prevShown == visible) return;
        _prevShown = visible;
        PrevButton.Opacity = visible ? 1 : 0;
        PrevButton.IsHitTestVisible = visible;
    }

    private void ShowNext(bool visible)
    {
        if (_nextShown == visible) return;
        _nextShown = visible;
        NextButton.Opacity = visible ? 1 : 0;
        NextButton.IsHitTestVisible = visible;
    }

    private void ShowStrip(bool visible)
    {
        if (_stripShown == visible) return;
        _stripShown = visible;
        ThumbStrip.Opacity = visible ? 1 : 0;
        ThumbStrip.IsHitTestVisible = visible;
    }

    // ------------------------------ Slideshow --------------------------------

    private static readonly int[] SlideshowChoices = { 1, 2, 3, 5, 10, 15, 30, 60 };

    private int SlideshowSeconds => Math.Clamp(_settings.GetInt(SlideshowSecondsKey, 5), 1, 3600);
    private bool SlideshowLoops => _settings.GetBool(SlideshowLoopKey, false);

    private void Slideshow_Click(object sender, RoutedEventArgs e)
    {
        if (_slideshowRunning) StopSlideshow(); else StartSlideshow();
    }

    private void StartSlideshow()
    {
        if (_items.Count <= 1) return;   // nothing to advance to
        _slideshowRunning = true;
        SlideshowIcon.Glyph = "\uE769";   // pause
        SetTooltip(SlideshowButton, Loc.T("Media_SlideshowStop"));
        if (_readySource != null) StartSlideshowClock();
    }

    private void StopSlideshow()
    {
        _slideshowRunning = false;
        _slideshow?.Stop();
        _slideshow = null;
        SlideshowIcon.Glyph = "\uE768";   // play
        SetTooltip(SlideshowButton, Loc.T("Media_SlideshowStart"));
    }

    /// <summary>
    /// Runs on the image, not the wall clock: a slow decode should not eat into
    /// the time the viewer is supposed to have with the picture.
    /// </summary>
    private void StartSlideshowClock()
    {
        if (!_slideshowRunning || _closed) return;
        _slideshow?.Stop();
        _slideshow = new DispatcherTimer { Interval = TimeSpan.FromSeconds(SlideshowSeconds) };
        _slideshow.Tick += (_, _) =>
        {
            _slideshow?.Stop();
            AdvanceSlideshow();
        };
        _slideshow.Start();
    }

    private void AdvanceSlideshow()
    {
        if (_index + 1 < _items.Count) { Step(1); return; }
        if (SlideshowLoops && _items.Count > 1) { GoTo(0, 1); return; }
        StopSlideshow();
    }

    private void BuildSlideshowMenu()
    {
        SlideshowMenu.Items.Clear();

        var header = new MenuFlyoutItem { Text = Loc.T("Media_SlideshowInterval"), IsEnabled = false };
        SlideshowMenu.Items.Add(header);

        var current = SlideshowSeconds;
        var choices = new List<RadioMenuFlyoutItem>();
        foreach (var seconds in SlideshowChoices)
        {
            var choice = seconds;
            var item = new RadioMenuFlyoutItem
            {
                Text = string.Format(Loc.T("Media_SlideshowSeconds"), choice),
                GroupName = "SlideshowInterval",
            };
            item.Click += (_, _) => _settings.Set(SlideshowSecondsKey, choice);
            SlideshowMenu.Items.Add(item);
            choices.Add(item);
        }
        for (var i = 0; i < SlideshowChoices.Length; i++)
            if (SlideshowChoices[i] == current) choices[i].IsChecked = true;

        SlideshowMenu.Items.Add(new MenuFlyoutSeparator());

        var loop = new ToggleMenuFlyoutItem { Text = Loc.T("Media_SlideshowLoop"), IsChecked = SlideshowLoops };
        loop.Click += (_, _) => _settings.Set(SlideshowLoopKey, loop.IsChecked);
        SlideshowMenu.Items.Add(loop);
    }

    // ---------------------------- Properties pane -----------------------------

    private void Properties_Click(object sender, RoutedEventArgs e)
    {
        var shown = PropertiesButton.IsChecked == true;
        PropertiesPanel.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        AutomationProperties.SetName(PropertiesButton, shown ? Loc.T("Media_PropertiesHide") : Loc.T("Media_PropertiesShow"));
        if (shown && _items.Count > 0)
            _ = LoadPropertiesAsync(_items[_index], _loadCts?.Token ?? CancellationToken.None);
    }

    private void PropertiesClose_Click(object sender, RoutedEventArgs e)
    {
        PropertiesButton.IsChecked = false;
        Properties_Click(sender, e);
    }

    /// <summary>
    /// Fetches EXIF from the original only. The panel is on demand, so the
    /// download cost is paid when asked — and a failed fetch leaves the basic
    /// information in place rather than an error panel.
    /// </summary>
    private async Task LoadPropertiesAsync(FileItem file, CancellationToken ct)
    {
        PropertiesList.Children.Clear();

        var basicSection = AddSection("Media_PropertiesBasic", "\uE946", "CDAccentBlueBrush");
        AddRow(basicSection, ExifField.Filename, Loc.T("Files_Name"), file.Name);
        AddRow(basicSection, ExifField.FileSize, Loc.T("FileInfo_Size"), file.SizeDisplay);
        AddRow(basicSection, ExifField.FileModified, Loc.T("FileInfo_Modified"), file.ModifiedDisplay);
        AddRow(basicSection, ExifField.FilePath, Loc.T("FileInfo_Path"), file.Path);

        // The dimensions row joins the basic section as soon as a size is
        // known, from EXIF or from the decoded original.
        RefreshDimensionsRow();

        PropertiesRing.IsActive = true;
        try
        {
            var url = _originalUrl ?? await OriginalUrlAsync(file, ct);
            if (ct.IsCancellationRequested || _closed || file.Path != CurrentPath) return;
            _originalUrl = url;
            if (_originalUrl == null) return;

            var all = await ExifReader.FetchAsync(_originalUrl, ExifReader.HeadBytes, ct, file.IsCameraRaw);
            if (ct.IsCancellationRequested || _closed || file.Path != CurrentPath) return;

            // The reported dimensions go into the basic section; the remaining
            // rows form their own section.
            var reported = all.FirstOrDefault(r => r.Field == ExifField.Dimensions).Value;
            if (!string.IsNullOrEmpty(reported))
            {
                _originalDimensions = reported;
                RefreshDimensionsRow();
            }
            var exif = all.Where(r => r.Field != ExifField.Dimensions).ToList();
            if (exif.Count == 0) return;

            var section = AddSection("FileProperties_ImageInfo", "\uE722", "CDAccentTealBrush");
            foreach (var row in exif)
                AddRow(section, row.Field, row.Label, row.Value);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            if (!_closed) PropertiesRing.IsActive = false;
        }
    }

    private string CurrentPath => _items.Count > 0 ? _items[_index].Path : "";

    private void RefreshDimensionsRow()
    {
        if (PropertiesList.Children.FirstOrDefault() is not StackPanel section) return;
        var dimensions = OriginalDimensions();
        if (dimensions == null) return;
        var label = Loc.T("Media_Dimensions");
        foreach (var child in section.Children.OfType<Grid>())
        {
            if (child.Tag as string != label) continue;
            if (child.Children.OfType<TextBlock>().LastOrDefault() is { } value)
            {
                value.Text = dimensions;
                AutomationProperties.SetName(child, label + ": " + dimensions);
            }
            return;
        }
        AddRow(section, ExifField.Dimensions, label, dimensions);
    }

    /// <summary>
    /// The EXIF-reported dimensions when known; otherwise, once the original
    /// is loaded, its decoded size.
    /// </summary>
    private string? OriginalDimensions()
    {
        var reported = _originalDimensions;
        if (reported == null)
        {
            if (!_originalLoaded || _naturalWidth <= 0) return null;
            reported = $"{_naturalWidth:F0} × {_naturalHeight:F0}";
        }
        return reported;
    }

    private StackPanel AddSection(string titleKey, string glyph, string brushKey)
    {
        var header = new Grid { ColumnSpacing = 6 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var icon = new FontIcon { Glyph = glyph, FontSize = 14, Foreground = (Brush)Application.Current.Resources[brushKey] };
        AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
        var title = new TextBlock
        {
            Text = Loc.T(titleKey),
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xEC, 0xEC, 0xEC)),
        };
        AutomationProperties.SetHeadingLevel(title, AutomationHeadingLevel.Level3);
        Grid.SetColumn(title, 1);
        header.Children.Add(icon);
        header.Children.Add(title);

        var body = new StackPanel { Spacing = 6 };
        var container = new StackPanel { Spacing = 8 };
        container.Children.Add(header);
        container.Children.Add(body);
        PropertiesList.Children.Add(container);
        return body;
    }

    /// <summary>
    /// A label and its value, announced as one name — the label and value
    /// TextBlocks are hidden from automation like every decorative element in
    /// this window. The value wraps over at most three lines.
    /// </summary>
    private static void AddRow(StackPanel host, ExifField? field, string label, string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return;

        var row = new Grid { ColumnSpacing = 8, Tag = label };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        if (field is { } known)
        {
            var icon = new FontIcon
            {
                Glyph = ExifIconCatalog.Glyph(known),
                FontSize = 12,
                Width = 18,
                Foreground = ExifIconCatalog.Brush(known),
            };
            AutomationProperties.SetAccessibilityView(icon, AccessibilityView.Raw);
            row.Children.Add(icon);
        }
        else
        {
            row.Children.Add(new Microsoft.UI.Xaml.Controls.Border { Width = 18 });
        }

        var key = new TextBlock { Text = label, Style = (Style)Application.Current.Resources["MediaPropertyLabelStyle"] };
        AutomationProperties.SetAccessibilityView(key, AccessibilityView.Raw);
        Grid.SetColumn(key, 1);
        var val = new TextBlock
        {
            Text = value,
            Style = (Style)Application.Current.Resources["MediaPropertyValueStyle"],
            FontSize = 12.5,
            MaxLines = 3,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Right,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        AutomationProperties.SetAccessibilityView(val, AccessibilityView.Raw);
        Grid.SetColumn(val, 2);
        row.Children.Add(key);
        row.Children.Add(val);

        AutomationProperties.SetName(row, label + ": " + value);
        host.Children.Add(row);
    }

    // ----------------------------- Pointer input ------------------------------

    /// <summary>
    /// Pointer positions are taken in window coordinates and translated into
    /// the surface's own frame. The surface is inset below the toolbar, so its
    /// origin is not the window's — and the image transform is centred on that
    /// same surface space.
    /// </summary>
    private Windows.Foundation.Point StagePoint(Windows.Foundation.Point windowPoint)
    {
        var origin = Surface.TransformToVisual(null).TransformPoint(new Windows.Foundation.Point(0, 0));
        return new Windows.Foundation.Point(windowPoint.X - origin.X, windowPoint.Y - origin.Y);
    }

    private void Surface_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var p = StagePoint(e.GetCurrentPoint(null).Position);
        _dragOrigin = p;
        _suppressClick = false;

        if (IsZoomed)
        {
            _drag = DragMode.Pan;
            _dragPanX = _panX;
            _dragPanY = _panY;
        }
        else
        {
            _drag = DragMode.Nav;
            BeginNavDrag(p.X);
        }
        Surface.CapturePointer(e.Pointer);
    }

    private void Surface_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        var p = StagePoint(e.GetCurrentPoint(null).Position);
        UpdateImmersiveChrome(p);

        if (_drag == DragMode.Pan)
        {
            var dx = p.X - _dragOrigin.X;
            var dy = p.Y - _dragOrigin.Y;
            if (Math.Abs(dx) > 3 || Math.Abs(dy) > 3) _suppressClick = true;
            _panX = _dragPanX + dx;
            _panY = _dragPanY + dy;
            ApplyTransform();
            return;
        }

        if (_drag != DragMode.Nav) return;

        var deltaX = p.X - _dragOrigin.X;
        var deltaY = p.Y - _dragOrigin.Y;
        if (!_navCommitted)
        {
            // Commit to a horizontal navigation only once it is clearly not a
            // vertical gesture — the two should not be conflated.
            if (Math.Abs(deltaX) < 5 && Math.Abs(deltaY) < 5) return;
            if (Math.Abs(deltaY) > Math.Abs(deltaX)) return;
            _navCommitted = true;
            _suppressClick = true;
        }
        _navLastX = p.X;
        UpdateNavDrag(deltaX);
    }

    private void Surface_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        var wasNav = _drag == DragMode.Nav && _navCommitted;
        var clicked = !_suppressClick;
        var p = StagePoint(e.GetCurrentPoint(null).Position);

        Surface.ReleasePointerCapture(e.Pointer);
        _drag = DragMode.None;
        _navCommitted = false;

        if (wasNav)
        {
            CommitNavDrag();
            return;
        }

        if (clicked)
            CycleZoom(p);
    }

    private void Surface_PointerCaptureLost(object sender, PointerRoutedEventArgs e)
    {
        if (_drag == DragMode.Nav && _navCommitted) CommitNavDrag();
        _drag = DragMode.None;
        _navCommitted = false;
    }

    private void Surface_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(null);
        var delta = point.Properties.MouseWheelDelta;
        if (delta == 0) return;
        e.Handled = true;

        // Ctrl+wheel zooms about the cursor in every mode: the modifier means
        // magnification even when zoomed out.
        if (IsControlDown())
        {
            SetZoom(_zoom * (delta > 0 ? 1.15 : 1 / 1.15), StagePoint(point.Position));
            return;
        }

        // Once zoomed the wheel pans vertically, and the horizontal wheel (a
        // touchpad's sideways swipe) pans horizontally.
        if (IsZoomed)
        {
            if (point.Properties.IsHorizontalMouseWheel)
                _panX -= delta * 0.5;
            else
                _panY += delta * 0.5;
            ApplyTransform();
            return;
        }

        // At fit the wheel over the image is the same navigation the arrows
        // and the strip give.
        WheelNav(point.Properties.IsHorizontalMouseWheel ? -delta : delta);
    }

    private void Surface_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A resize can follow a fullscreen change, so the chrome placement is
        // re-asserted from the current window state here.
        SetImmersive(_chrome.IsFullscreen);
        var width = e.NewSize.Width;
        // Kept one surface-width out on each side, so a drag reveals the
        // neighbour rather than showing empty surface.
        PrevTransform.X = -width;
        NextTransform.X = width;
        // Clip to the visible surface so the neighbours stay out of view until
        // a drag brings them in.
        Surface.Clip = new RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, width, e.NewSize.Height) };
        // Pan and fit both clamp against the surface, which is what just changed.
        ApplyTransform();
    }

    // ------------------------------ Keyboard ----------------------------------

    private void Root_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // When the strip has focus Left/Right/Home/End move *there*; handling
        // them here as well would move the image twice.
        if (e.Key is VirtualKey.Left or VirtualKey.Right or VirtualKey.Home or VirtualKey.End && StripHasFocus()) return;

        switch (e.Key)
        {
            case VirtualKey.Escape:
                if (_chrome.IsFullscreen) ToggleFullscreen(); else Close();
                break;
            case VirtualKey.Left:
            case VirtualKey.PageUp:
                Step(-1); break;
            case VirtualKey.Right:
            case VirtualKey.PageDown:
                Step(1); break;
            case VirtualKey.Home:
                GoTo(0, -1); break;
            case VirtualKey.End:
                GoTo(_items.Count - 1, 1); break;
            case VirtualKey.Add:
            case OemPlusKey:
                SetZoom(_zoom * 1.25); break;
            case VirtualKey.Subtract:
            case OemMinusKey:
                SetZoom(_zoom / 1.25); break;
            case VirtualKey.Number0:
            case VirtualKey.NumberPad0:
                ZoomToFit(); break;
            case VirtualKey.R:
                if (IsShiftDown()) RotateCcw_Click(sender, new RoutedEventArgs()); else RotateCw_Click(sender, new RoutedEventArgs());
                break;
            case VirtualKey.F:
            case VirtualKey.F11:
                ToggleFullscreen(); break;
            case VirtualKey.S:
                Slideshow_Click(sender, new RoutedEventArgs()); break;
            case VirtualKey.I:
                PropertiesButton.IsChecked = !PropertiesButton.IsChecked.GetValueOrDefault();
                Properties_Click(sender, new RoutedEventArgs()); break;
            default:
                return;
        }
        e.Handled = true;
    }

    /// <summary>
    /// True while keyboard focus is inside the thumbnail strip. Checked per
    /// keypress rather than with an enter/leave latch: the strip is often
    /// hidden (single image, or focus came from a control outside it), and a
    /// latch left set would then swallow keys from the image viewer.
    /// </summary>
    private bool StripHasFocus()
    {
        if (ThumbStrip.Visibility != Visibility.Visible) return false;
        var focused = FocusManager.GetFocusedElement(RootGrid.XamlRoot) as DependencyObject;
        for (var depth = 0; depth < 32 && focused != null; depth++)
        {
            if (focused == ThumbStrip) return true;
            focused = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(focused);
        }
        return false;
    }

    private static bool IsShiftDown() => IsDown(VirtualKey.Shift);
    private static bool IsControlDown() => IsDown(VirtualKey.Control);

    private static bool IsDown(VirtualKey key)
    {
        var state = InputKeyboardSource.GetKeyStateForCurrentThread(key);
        return (state & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0;
    }

    // ------------------------------ Lifetime ----------------------------------

    private void ApplyLocalization()
    {
        Label(RotateCcwButton, "Media_RotateCcw");
        Label(RotateCwButton, "Media_RotateCw");
        Label(FlipHButton, "Media_FlipHorizontal");
        Label(FlipVButton, "Media_FlipVertical");
        Label(ResetButton, "Media_ResetTransform");
        Label(ZoomInButton, "Media_ZoomIn");
        Label(ZoomOutButton, "Media_ZoomOut");
        Label(OriginalSizeButton, "Media_LoadOriginal");
        Label(SlideshowButton, "Media_SlideshowStart");
        Label(SlideshowOptionsButton, "Media_SlideshowOptions");
        Label(PropertiesButton, "Media_PropertiesShow");
        Label(PropertiesCloseButton, "Media_Close");
        Label(FullscreenButton, "Media_FullscreenEnter");

        Label(PrevButton, "Media_Previous");
        Label(NextButton, "Media_Next");

        PropertiesTitle.Text = Loc.T("Media_Info");
        AutomationProperties.SetName(ZoomText, Loc.T("Media_ZoomLevel"));
        AutomationProperties.SetName(OriginalRing, Loc.T("Media_LoadOriginal"));
        AutomationProperties.SetName(ThumbStrip, Loc.T("Media_Thumbnails"));
        AutomationProperties.SetName(PropertiesPanel, Loc.T("Media_Info"));
        AutomationProperties.SetLiveSetting(ErrorText, AutomationLiveSetting.Assertive);
    }

    private static void Label(FrameworkElement element, string key)
    {
        var text = Loc.T(key);
        AutomationProperties.SetName(element, text);
        ToolTipService.SetToolTip(element, text);
    }

    private static void SetTooltip(FrameworkElement element, string text)
    {
        AutomationProperties.SetName(element, text);
        ToolTipService.SetToolTip(element, text);
    }

    private void Teardown()
    {
        _closed = true;
        StopSlideshow();
        StopWheelCommit();
        StopTrackAnimation();
        _enterAnimation?.Stop();
        _enterAnimation = null;
        _loadCts?.Cancel();
        _loadCts?.Dispose();
        _loadCts = null;
        ThumbStrip.ItemsSource = null;
        // Release the decoded bitmaps rather than waiting on finaliser timing.
        ImageView.Source = null;
        PrevImage.Source = null;
        NextImage.Source = null;
    }
}
