using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace FenleNo.Media;

/// <summary>
/// Decodes image files on this machine into bitmaps.
/// </summary>
internal static class LocalImage
{
    /// <summary>The returned bitmap fills in as the file streams.</summary>
    public static BitmapImage Decode(string path, int decodePixelWidth = 0)
    {
        // Fire-and-forget: the bitmap is returned empty and fills in later; a failed open or
        // decode is logged and the bitmap stays blank.
        var bitmap = Prepare(decodePixelWidth);
        _ = FillAsync(bitmap, path);
        return bitmap;
    }

    /// <summary>Completes when the bitmap has decoded. Null when the file cannot be opened or decoded.</summary>
    public static async Task<BitmapImage?> DecodeAsync(string path, int decodePixelWidth = 0)
    {
        var bitmap = Prepare(decodePixelWidth);
        return await FillAsync(bitmap, path) ? bitmap : null;
    }

    private static BitmapImage Prepare(int decodePixelWidth)
    {
        var bitmap = new BitmapImage();
        // Zero or negative leaves DecodePixelWidth unset, so the image decodes at its natural
        // size.
        if (decodePixelWidth > 0)
        {
            bitmap.DecodePixelWidth = decodePixelWidth;
        }
        return bitmap;
    }

    private static async Task<bool> FillAsync(BitmapImage bitmap, string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            await bitmap.SetSourceAsync(stream.AsRandomAccessStream());
            return true;
        }
        catch (Exception ex)
        {
            // Every open or decode failure ends here, logged, so callers only ever see false,
            // never an exception.
            App.LogException(ex);
            return false;
        }
    }
}
