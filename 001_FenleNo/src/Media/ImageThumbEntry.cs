using System;
using FenleNo.Core.Models;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenleNo.Media;

/// <summary>One tile in the image grid: the file plus its (lazily built) thumbnail.
/// Prefers a ready thumbnail image, then the local file, then the ThumbnailUrl or PreviewUrl;
/// without any of these the cell has no thumb.</summary>
public sealed class ImageThumbEntry
{
    private readonly Func<string, string> _resolve;

    public ImageThumbEntry(FileItem file, Func<string, string> resolve)
    {
        _resolve = resolve;
        File = file;
    }

    public FileItem File { get; }
    public string Name => File.Name;

    private BitmapImage? _thumb;
    private bool _built;

    /// <summary>The cell thumbnail, built on first touch. Small decode so the grid RAM stays flat.</summary>
    public BitmapImage? Thumb
    {
        get
        {
            // _built is set before Build runs, so a null result is cached too and Build is never
            // retried for this entry.
            if (_built) return _thumb;
            _built = true;
            _thumb = Build();
            return _thumb;
        }
    }

    private const int DecodeWidth = 112;

    private BitmapImage? Build()
    {
        // A ready image is returned as is, without the DecodeWidth limit applied to the other
        // sources.
        if (File.ThumbnailImage is { } f) return f;
        if (File.HasLocalPath) return LocalImage.Decode(File.LocalPath, DecodeWidth);
        var raw = !string.IsNullOrEmpty(File.ThumbnailUrl) ? File.ThumbnailUrl
                : !string.IsNullOrEmpty(File.PreviewUrl) ? File.PreviewUrl : "";
        // Both urls empty or null means no thumb; the resolver is never called with an empty
        // string.
        if (string.IsNullOrEmpty(raw)) return null;
        var url = _resolve(raw!);
        // If the resolved address is not absolute, the cell gets no thumb and no exception is
        // thrown.
        return Uri.TryCreate(url, UriKind.Absolute, out var u)
            ? new BitmapImage(u) { DecodePixelWidth = DecodeWidth }
            : null;
    }
}
