using FenleNo.Core.Media.Bluray;

namespace FenleNo.Core.Media;

/// <summary>
/// Classifies what sits on a source: a Blu-ray (BDMV), a DVD (VIDEO_TS), a SACD image, or ordinary
/// media. The signal is in magic bytes, not names — and the decision is best-effort: a stream that
/// can't be read falls back to <see cref="MediaSourceKind.Video"/> rather than failing the probe,
/// because the disc machinery is an improvement on top of ordinary playback, never a gate on it.
/// </summary>
internal static class DiscProbe
{
    /// <summary>
    /// The SACD master TOC sits at a fixed offset in every SACD image, so its magic is checked there
    /// rather than at the start of the stream.
    /// </summary>
    private const long SacdMagicOffset = 1_044_480;

    /// <summary>
    /// How much of the stream's head gets scanned for folder markers. 6 MB covers a VIDEO_TS volume
    /// descriptor and a BDMV index header with room to spare.
    /// </summary>
    private const int ScanBytes = 6 * 1024 * 1024;

    private static readonly byte[] SacdMagic = "SACDMTOC"u8.ToArray();

    // ASCII, little-endian UTF-16 and BIG-endian UTF-16 spellings of the same marker. UTF-16 is what
    // catches a UDF/ISO9660 descriptor authored with a Unicode volume name — a plain-ASCII IndexOf
    // misses every one of those.
    private static readonly byte[][] BdmvMarkers = Encodings("BDMV");
    private static readonly byte[][] VideoTsMarkers = Encodings("VIDEO_TS");

    /// <summary>
    /// For example, "BDMV" yields 4 ASCII bytes and 8 bytes in each UTF-16 order.
    /// </summary>
    private static byte[][] Encodings(string name) =>
    [
        System.Text.Encoding.ASCII.GetBytes(name),
        System.Text.Encoding.Unicode.GetBytes(name),
        System.Text.Encoding.BigEndianUnicode.GetBytes(name),
    ];

    /// <summary>
    /// What a <i>local path</i> holds. A folder is checked for a <c>BDMV</c>/<c>VIDEO_TS</c> directory;
    /// anything else is opened and its head scanned.
    /// </summary>
    internal static MediaSourceKind IdentifyLocal(string path)
    {
        // The extended form is used for both the folder test and the file open, so long paths take
        // the same route either way.
        string target = BlurayPath.Extended(path);
        try
        {
            if (Directory.Exists(target))
            {
                return IdentifyFolder(target);
            }
            using FileStream stream = new(
                target, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize: 1 << 20);
            return Identify(stream);
        }
        catch
        {
            return MediaSourceKind.Video;
        }
    }

    /// <summary>
    /// What a <i>URL</i> serves — over HTTP range reads, so a remote disc is identified without
    /// downloading the whole file.
    /// </summary>
    internal static MediaSourceKind IdentifyStreamed(string url)
    {
        try
        {
            using HttpRangeStream? stream = HttpRangeStream.TryOpen(url);
            // A URL that cannot be opened for range reads is treated as plain video.
            return stream is null ? MediaSourceKind.Video : Identify(stream);
        }
        catch
        {
            return MediaSourceKind.Video;
        }
    }

    /// <summary>
    /// Whether a local folder is laid out as a BD or DVD *root* — returns <see cref="MediaSourceKind.Video"/>
    /// when it is not.
    /// </summary>
    internal static MediaSourceKind IdentifyFolder(string path)
    {
        // The Blu-ray checks come before the DVD checks, so a folder holding both BDMV and
        // VIDEO_TS is reported as a Blu-ray.
        if (File.Exists(Path.Combine(path, "BDMV", "index.bdmv")))
        {
            return MediaSourceKind.BlurayDisc;
        }
        // A bare BDMV folder without index.bdmv is still a disc.
        if (Directory.Exists(Path.Combine(path, "BDMV")))
        {
            return MediaSourceKind.BlurayDisc;
        }
        if (File.Exists(Path.Combine(path, "VIDEO_TS", "VIDEO_TS.IFO")))
        {
            return MediaSourceKind.DvdDisc;
        }
        if (Directory.Exists(Path.Combine(path, "VIDEO_TS")))
        {
            return MediaSourceKind.DvdDisc;
        }
        return MediaSourceKind.Video;
    }

    private static MediaSourceKind Identify(Stream stream)
    {
        if (HasSacdMagic(stream))
        {
            return MediaSourceKind.SacdIso;
        }

        // HasSacdMagic may have moved the position to the SACD offset, so the head scan must start
        // again from byte zero.
        stream.Seek(0, SeekOrigin.Begin);
        // The buffer is capped at ScanBytes and floored at zero, so a 2 MB file gets a 2 MB buffer
        // and a 100 MB file gets 6 MB.
        byte[] head = new byte[(int)Math.Min(ScanBytes, Math.Max(0, stream.Length))];
        // A short read is allowed, and only the bytes actually read are searched, so stale zeros
        // never take part in a match.
        int read = stream.ReadAtLeast(head, head.Length, throwOnEndOfStream: false);
        ReadOnlySpan<byte> window = head.AsSpan(0, read);

        // VIDEO_TS is tested before BDMV, so a head that holds both markers is classed as a DVD.
        if (ContainsAny(window, VideoTsMarkers))
        {
            return MediaSourceKind.DvdDisc;
        }
        if (ContainsAny(window, BdmvMarkers))
        {
            return MediaSourceKind.BlurayDisc;
        }
        return MediaSourceKind.Video;
    }

    private static bool HasSacdMagic(Stream stream)
    {
        // Anything shorter than 1,044,488 bytes (offset plus the 8-byte magic) cannot hold the
        // TOC, so no seek past the end is attempted.
        if (stream.Length < SacdMagicOffset + SacdMagic.Length)
        {
            return false;
        }
        stream.Seek(SacdMagicOffset, SeekOrigin.Begin);
        Span<byte> buffer = stackalloc byte[8];
        // A partial read counts as no match rather than comparing a half-filled buffer.
        return stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false) == buffer.Length
               && buffer.SequenceEqual(SacdMagic);
    }

    private static bool ContainsAny(ReadOnlySpan<byte> haystack, byte[][] needles)
    {
        foreach (byte[] needle in needles)
        {
            if (haystack.IndexOf(needle) >= 0)
            {
                return true;
            }
        }
        return false;
    }
}
