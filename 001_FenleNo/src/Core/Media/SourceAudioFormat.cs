using System;
using System.Buffers.Binary;
using System.IO;

namespace FenleNo.Core.Media;

/// <summary>
/// Reads a local lossless file's real sample precision from the file's own
/// header: a few bytes at the start of the stream, local or cloud.
/// </summary>
public static class SourceAudioFormat
{
    /// <summary>True for the containers this reads: FLAC and WAV/AIFF.</summary>
    public static bool CanReadBitDepth(string name) =>
        name.EndsWith(".flac", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".wave", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".aiff", StringComparison.OrdinalIgnoreCase)
        || name.EndsWith(".aif", StringComparison.OrdinalIgnoreCase);

    /// <summary>Bits per sample from the stream's start, or 0 when the stream is
    /// not one of these containers or the structures can't be read in bounds.</summary>
    public static int TryReadBitDepth(Stream stream)
    {
        try
        {
            // Twelve bytes cover every signature checked: the four-byte magic and, for RIFF and
            // FORM, the form type at bytes 8-11 after the size.
            Span<byte> head = stackalloc byte[12];
            // A stream that can't seek throws here and ends up returning 0 through the catch.
            stream.Seek(0, SeekOrigin.Begin);
            if (!ReadExactly(stream, head))
                return 0;
            if (head[..4].SequenceEqual("fLaC"u8))
                return FlacBitDepth(stream);
            if (head[..4].SequenceEqual("RIFF"u8) && head[8..].SequenceEqual("WAVE"u8))
                return RiffBitDepth(stream);
            if (head[..4].SequenceEqual("FORM"u8)
                && (head[8..].SequenceEqual("AIFF"u8) || head[8..].SequenceEqual("AIFC"u8)))
                return AiffBitDepth(stream);
            return 0;
        }
        catch
        {
            return 0; // a stream that can't seek the way we read
        }
    }

    /// <summary>The FLAC STREAMINFO bit-depth field — bits 36-40 of the block's
    /// big-endian third word, stored minus one; the first block is always
    /// STREAMINFO.</summary>
    static int FlacBitDepth(Stream stream)
    {
        Span<byte> head = stackalloc byte[4];
        stream.Position = 4;
        if (!ReadExactly(stream, head))
            return 0;
        // The low seven bits are the block type, 0 for STREAMINFO; the top bit only flags the last
        // block.
        if ((head[0] & 0x7F) != 0)
            return 0; // not STREAMINFO — the spec puts it first, so the file is corrupt
        Span<byte> info = stackalloc byte[18];
        if (!ReadExactly(stream, info))
            return 0;
        // The last eight bytes follow two 16-bit block sizes and two 24-bit frame sizes.
        var word = BinaryPrimitives.ReadUInt64BigEndian(info[10..]); // sample rate(20) ch(3) bits(5) samples(36)
        // The field holds depth minus one: a 16-bit file stores 15, and the +1 gives 16.
        return (int)(word >> 36 & 0x1F) + 1;
    }

    /// <summary>The RIFF WAVE "fmt " chunk's wBitsPerSample (chunks walked
    /// little-endian).</summary>
    static int RiffBitDepth(Stream stream)
    {
        // Offset 12 skips the RIFF id, its 32-bit size and "WAVE".
        long offset = 12;
        Span<byte> header = stackalloc byte[8];
        // When the length can't be read it counts as long.MaxValue, so only a short read ends the
        // walk.
        while (offset + 8 <= Length(stream))
        {
            stream.Position = offset;
            if (!ReadExactly(stream, header))
                return 0;
            var size = BinaryPrimitives.ReadUInt32LittleEndian(header[4..]);
            // Sixteen bytes is the smallest fmt body; wBitsPerSample is its last field, at offset
            // 14.
            if (header[..4].SequenceEqual("fmt "u8) && size >= 16)
            {
                Span<byte> fmt = stackalloc byte[16];
                if (!ReadExactly(stream, fmt))
                    return 0;
                return BinaryPrimitives.ReadUInt16LittleEndian(fmt[14..]);
            }
            // For example, a 25-byte chunk at offset 12 puts the next header at 12 + 8 + 26 = 46.
            offset += 8L + size + (size & 1); // chunks are word-aligned
        }
        return 0;
    }

    /// <summary>The COMM chunk's big-endian quantities (AIFF-C's trailing
    /// compression type ID/name don't reach this far).</summary>
    static int AiffBitDepth(Stream stream)
    {
        long offset = 12;
        Span<byte> header = stackalloc byte[8];
        while (offset + 8 <= Length(stream))
        {
            stream.Position = offset;
            if (!ReadExactly(stream, header))
                return 0;
            var size = BinaryPrimitives.ReadUInt32BigEndian(header[4..]);
            // Eight bytes reach the sample size: channels (2), frame count (4), then bits (2).
            if (header[..4].SequenceEqual("COMM"u8) && size >= 8)
            {
                Span<byte> comm = stackalloc byte[8];
                if (!ReadExactly(stream, comm))
                    return 0;
                return BinaryPrimitives.ReadUInt16BigEndian(comm[6..]); // channels(2) frames(4) bits(2)
            }
            offset += 8L + size + (size & 1);
        }
        return 0;
    }

    static long Length(Stream stream)
    {
        try { return stream.CanSeek ? stream.Length : long.MaxValue; }
        catch { return long.MaxValue; }
    }

    static bool ReadExactly(Stream stream, Span<byte> buffer)
    {
        var done = 0;
        while (done < buffer.Length)
        {
            // Read may return fewer bytes than asked, so loop until full; zero means the stream
            // ended short.
            var read = stream.Read(buffer[done..]);
            if (read <= 0)
                return false;
            done += read;
        }
        return true;
    }
}
