using FenleNo.Core.Models;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenleNo.Core.Services;

/// <summary>
/// Loads a media tile's preview image from the file's preview URL. Called on the UI thread as
/// tiles load; a file already holding or loading its preview is left alone.
/// </summary>
public sealed class PreviewImageLoader
{
    private const int DecodeWidth = 800;

    public void Request(FileItem file)
    {
        if (file.PreviewImage != null || file.IsPreviewLoading) return;
        if (!Uri.TryCreate(file.PreviewSourceUrl, UriKind.Absolute, out var uri)) return;
        file.IsPreviewLoading = true;
        var image = new BitmapImage { DecodePixelWidth = DecodeWidth };
        image.ImageOpened += (_, _) => file.IsPreviewLoading = false;
        image.ImageFailed += (_, _) => { file.IsPreviewLoading = false; file.PreviewImage = null; };
        image.UriSource = uri;
        file.PreviewImage = image;
    }
}
