/*
 * Turns a book resource's raw bytes into a XAML image source sized for display, or returns null
 * when there are no bytes. The bytes are copied into an in-memory stream. Resources whose mime
 * mentions SVG are rasterized at the requested width, and all others decode as bitmaps at that
 * width.
 */
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using FenleNo.Books.Proto;

namespace FenleNo.Documents;

internal static class BookImages
{
    public static async Task<ImageSource?> DecodeAsync(Resource resource, double pixelWidth)
    {
        byte[] bytes = resource.Data.ToByteArray();
        if (bytes.Length == 0) return null;

        var stream = new InMemoryRandomAccessStream();
        try
        {
            var writer = new DataWriter(stream);
            try
            {
                writer.WriteBytes(bytes);
                await writer.StoreAsync();
                await writer.FlushAsync();
                // Detaching keeps the stream open after the writer is disposed, since the decoder
                // still needs it.
                writer.DetachStream();
            }
            finally { writer.Dispose(); }
            // Rewinds so the decoder reads from the first byte rather than from where writing
            // ended.
            stream.Seek(0);

            // Keeps width within 1 to 2400 pixels, so 3000 becomes 2400 and 0 becomes 1.
            double width = Math.Clamp(pixelWidth, 1, 2400);
            bool svg = resource.Mime.Contains("svg", StringComparison.OrdinalIgnoreCase);
            if (svg)
            {
                var image = new SvgImageSource { RasterizePixelWidth = width };
                await image.SetSourceAsync(stream);
                return image;
            }

            var bitmap = new BitmapImage { DecodePixelWidth = (int)Math.Ceiling(width) };
            await bitmap.SetSourceAsync(stream);
            return bitmap;
        }
        finally { stream.Dispose(); }
    }
}
