using System.Buffers;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace FenleNo.Core.Services;

/// <summary>
/// A camera-RAW preview decoded in process, <paramref name="Width"/> × <paramref name="Height"/>.
/// </summary>
public sealed record RawPreviewImage(byte[] Data, int Width, int Height);

/// <summary>
/// The RAW container parser or the JPEG transcode rejected the input, or more
/// range data was consumed than a preview should ever need.
/// </summary>
public sealed class RawPreviewException : IOException
{
    /// <summary>
    /// Thrown for bad container data, a failed transcode or an exhausted read budget, so callers
    /// that handle IOException see it too.
    /// </summary>
    public RawPreviewException(string message) : base(message) { }
}
