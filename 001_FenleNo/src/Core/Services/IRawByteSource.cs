namespace FenleNo.Core.Services;

/// <summary>
/// A source of a byte region in the binary byte space an enclosing archive handler
/// indexed. Production implementations are backed by WebApi GetFile/SeekableRead;
/// resident-kilobyte sources are used by the vendor-adversarial fuzz corpora to
/// keep the resident set at the headers plus a block cache.
/// </summary>
public interface IRawByteSource
{
    /// <summary>Known source size in bytes when available; RAR disk sources use this as the
    /// archive byte space. Null means the RAR byte space is still unknown.</summary>
    long? KnownSize { get; }

    /// <summary>
    /// Reads exactly <paramref name="length"/> bytes at <paramref name="offset"/>, or
    /// fewer when the region extends past the source's end (the tail of a stream).
    /// </summary>
    Task<byte[]> ReadAsync(long offset, int length, CancellationToken ct);
}

/// <summary>Encodes a 24-bit RGB bitmap as a JPEG without any UI dependency.</summary>
public delegate Task<byte[]> RgbJpegEncoder(byte[] rgb, int width, int height);
