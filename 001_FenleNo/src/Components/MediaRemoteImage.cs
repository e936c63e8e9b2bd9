using System;
using System.Threading;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using FenleNo.Core.MediaClient;

namespace FenleNo.Components;

// Inside the namespace, so it wins over the FenleNo.Media namespace.
using Media = Microsoft.UI.Xaml.Media;

/// <summary>
/// A remote poster over a rounded matte. While it loads, the matte below shows through.
///
/// <para>
/// With <c>Fill=true</c> the poster crops to the container exactly. With <c>Fill=false</c> the
/// whole image is contained, and the space it does not cover shows the matte. A fallback image
/// is always contained.
/// </para>
/// </summary>
public sealed partial class MediaRemoteImage : UserControl
{
    private CancellationTokenSource? _cts;

    public static readonly DependencyProperty SourceUrlProperty =
        DependencyProperty.Register(nameof(SourceUrl), typeof(string), typeof(MediaRemoteImage),
            new PropertyMetadata(null, OnSourceChanged));

    public static readonly DependencyProperty FallbackUrlProperty =
        DependencyProperty.Register(nameof(FallbackUrl), typeof(string), typeof(MediaRemoteImage),
            new PropertyMetadata(null, OnSourceChanged));

    public static readonly DependencyProperty PlaceholderBrushProperty =
        DependencyProperty.Register(nameof(PlaceholderBrush), typeof(Media.Brush), typeof(MediaRemoteImage),
            new PropertyMetadata(null, OnPlaceholderChanged));

    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register(nameof(Fill), typeof(bool), typeof(MediaRemoteImage),
            new PropertyMetadata(true, OnFillChanged));

    /// <summary>Primary image; tried first.</summary>
    public string? SourceUrl
    {
        get => (string?)GetValue(SourceUrlProperty);
        set => SetValue(SourceUrlProperty, value);
    }

    /// <summary>Shown when the primary is absent or fails.</summary>
    public string? FallbackUrl
    {
        get => (string?)GetValue(FallbackUrlProperty);
        set => SetValue(FallbackUrlProperty, value);
    }

    public Media.Brush? PlaceholderBrush
    {
        get => (Media.Brush?)GetValue(PlaceholderBrushProperty);
        set => SetValue(PlaceholderBrushProperty, value);
    }

    /// <summary>True: crop to the container. False: contain.</summary>
    public bool Fill
    {
        get => (bool)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public MediaRemoteImage()
    {
        this.InitializeComponent();
        // Unloading cancels an in-flight load, and loading starts a fresh one. Reload cancels
        // first, so only the latest request can set the picture.
        Unloaded += (_, _) => Cancel();
        Loaded += (_, _) => Reload();
    }

    private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaRemoteImage)d).Reload();

    private static void OnPlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaRemoteImage)d).Root.Background = e.NewValue as Media.Brush;

    private static void OnFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaRemoteImage)d).ApplyStretch(e.NewValue is true, letterboxed: false);

    private void Cancel()
    {
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }

    /// <summary>
    /// Fill with primary gives UniformToFill with the matte hidden. Contain, or the fallback, gives
    /// Uniform with the matte visible.
    /// </summary>
    private void ApplyStretch(bool fill, bool letterboxed)
    {
        // UniformToFill for the crop; Uniform for contain, and for the fallback regardless of Fill.
        Picture.Stretch = fill && !letterboxed ? Media.Stretch.UniformToFill : Media.Stretch.Uniform;
        // The matte shows only where the artwork does not cover the container.
        Matte.Visibility = letterboxed || !fill ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void Reload()
    {
        // Cancels the previous load and clears its poster so it doesn't linger while the new one
        // loads. Each load owns its own token source.
        Cancel();
        Picture.Source = null;
        ApplyStretch(Fill, letterboxed: false);

        var primary = SourceUrl;
        var fallback = FallbackUrl;
        // With no URL at all, the picture stays empty and only the matte or placeholder background
        // shows.
        if (string.IsNullOrEmpty(primary) && string.IsNullOrEmpty(fallback)) return;

        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        try
        {
            if (!string.IsNullOrEmpty(primary))
            {
                var img = await MediaImageCache.LoadAsync(primary, ct);
                // A newer Reload or an Unload may have cancelled this load during the await. A
                // stale image must not replace the current state.
                if (ct.IsCancellationRequested) return;
                // A null image counts as a failed primary and falls through to the fallback.
                if (img is not null) { Picture.Source = img; ApplyStretch(Fill, letterboxed: false); return; }
            }
            // If the fallback is absent or fails, the picture stays empty.
            if (string.IsNullOrEmpty(fallback)) return;
            var fb = await MediaImageCache.LoadAsync(fallback, ct);
            if (ct.IsCancellationRequested || fb is null) return;
            Picture.Source = fb;
            // A fallback is contained with the matte behind it, whatever Fill says.
            ApplyStretch(Fill, letterboxed: true);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { App.LogException(ex); }
    }
}
