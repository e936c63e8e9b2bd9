using System.Text;

namespace FenleNo.Core.Services;

/// <summary>
/// Builds the EXIF APP1 segment for SmartRaw's JPEG cache from the metadata of the
/// original file — builds it rather than copying the raw bytes, so the cache never
/// carries offsets that point into the original file.
/// </summary>
public static class RawExifWriter
{
    /// <summary>
    /// One IFD entry before layout; Value is settable so Serialize can fill in the sub-IFD pointers
    /// once offsets are known.
    /// </summary>
    private sealed class Entry(ushort tag, ushort type, uint count, byte[] value)
    {
        public ushort Tag { get; } = tag;
        public ushort Type { get; } = type;
        public uint Count { get; } = count;
        public byte[] Value { get; set; } = value;
    }

    /// <summary>
    /// Sidecar EXIF for SmartRaw's cached JPEG preview: the extractor's parsed fields,
    /// rebuilt as one fresh little-endian TIFF with its sub-IFD pointers (0x8769 for
    /// the ExifIFD, 0x8825 for the GpsIFD, both under IFD0) recomputed. The payload is
    /// never a copy of the original bytes — its offsets index the cached preview, not
    /// the source. While the segment would exceed the 64 KiB APP1 length field, the
    /// largest ExifIFD value is dropped; returns null when nothing out-of-line is left
    /// to drop, so the caller loses metadata rather than losing the thumbnail.
    /// </summary>
    public static byte[] App1Segment(List<RawExifField> ifd0, List<RawExifField> exif, List<RawExifField> gps)
    {
        var main = Normalize(ifd0);
        var sub = Normalize(exif);
        var gpsEntries = Normalize(gps);
        while (true)
        {
            var payload = Serialize(main, sub, gpsEntries);
            // Example: a 1000-byte payload gives len 1008, written as 0x03 0xF0; the segment is
            // len + 2 bytes because the FF E1 marker is not counted.
            var len = 8 + payload.Length; // APP1 length field covers itself, the Exif header and the payload
            if (len <= 0xFFFF)
            {
                using var ms = new MemoryStream(len + 2);
                ms.Write([0xFF, 0xE1, (byte)(len >> 8), (byte)(len & 0xFF)]);
                ms.Write("Exif\0\0"u8);
                ms.Write(payload);
                return ms.ToArray();
            }

            // Only ExifIFD values are dropped; IFD0 and GPS are kept whole, so an oversized IFD0
            // or GPS block always yields null.
            if (sub.Count == 0) return null;
            var largest = sub.MaxBy(e => e.Value.Length)!;
            // A value of 4 bytes or less sits inline in its entry and adds nothing beyond the
            // fixed 12 bytes, so removing it cannot shrink the segment enough to matter.
            if (largest.Value.Length <= 4) return null;
            sub.Remove(largest);
        }
    }

    /// <summary>Keeps only fields whose value is internally consistent — the declared
    /// element count times the TIFF type's byte width must equal the byte count — so a mangled wire field is dropped here rather than emitted.</summary>
    private static List<Entry> Normalize(List<RawExifField> fields)
    {
        var seen = new HashSet<ushort>();
        var entries = new List<Entry>();
        foreach (var f in fields)
        {
            // The first occurrence of a tag wins; later duplicates are skipped even if the first
            // was valid.
            if (seen.Contains(f.Tag)) continue;
            var size = RawBytes.TypeSize(f.Type);
            // The long multiply keeps a huge Count from overflowing int and falsely matching the
            // length; unknown types are rejected.
            if (size is not { } width || f.Value.Length != width * (long)f.Count) continue;

            // A tag is marked seen only once its field passes the check, so a malformed first copy
            // lets a later valid copy through.
            seen.Add(f.Tag);
            // Cloned so the in-place byte swap never alters the caller's field.
            var value = (byte[])f.Value.Clone();
            // Wire bytes are in the capture file's byte order; a big-endian source
            // needs swapping into this writer's little-endian layout. Each element is
            // reversed at its own width; RATIONAL/SRATIONAL are two 4-byte halves;
            // single-byte types need no swap.
            var swap = f.Type is 5 or 10 ? 4 : width; // RATIONAL/SRATIONAL: swap each 4-byte half
            if (!f.Le && swap > 1)
                for (var j = 0; j + swap <= value.Length; j += swap)
                    Array.Reverse(value, j, swap);
            entries.Add(new Entry(f.Tag, f.Type, f.Count, value));
        }
        // TIFF requires IFD entries sorted by tag in ascending order.
        return entries.OrderBy(e => e.Tag).ToList();
    }

    // 2 (entry count) + entries + 4 (next-IFD link) + out-of-line values (padded to word).
    private static int BlockSize(List<Entry> entries) =>
        2 + entries.Count * 12 + 4 + entries.Sum(e => e.Value.Length > 4 ? (e.Value.Length + 1) & ~1 : 0);

    /// <summary>
    /// Lays out the TIFF: IFD0 (at offset 8) with its pointers filled in, then the
    /// ExifIFD and GpsIFD blocks it points to, each block followed by its out-of-line values.
    /// </summary>
    private static byte[] Serialize(List<Entry> main, List<Entry> exif, List<Entry> gps)
    {
        // Any pointer tags carried in from the source are discarded; their offsets would index the
        // wrong file.
        var entries = main.Where(e => e.Tag != 0x8769 && e.Tag != 0x8825).ToList();
        if (exif.Count > 0) entries.Add(new Entry(0x8769, 4, 1, new byte[4]));
        if (gps.Count > 0) entries.Add(new Entry(0x8825, 4, 1, new byte[4]));
        // Re-sorted because the added pointer entries were appended at the end.
        entries = entries.OrderBy(e => e.Tag).ToList();

        // The sub-IFD offsets must be known before IFD0 is written, so they come from the computed
        // block sizes rather than from stream positions.
        var exifOffset = 8 + BlockSize(entries);
        // With no ExifIFD block, the GpsIFD follows IFD0 directly.
        var gpsOffset = exifOffset + (exif.Count == 0 ? 0 : BlockSize(exif));
        foreach (var e in entries)
        {
            if (e.Tag == 0x8769) e.Value = BitConverter.GetBytes((uint)exifOffset);
            if (e.Tag == 0x8825) e.Value = BitConverter.GetBytes((uint)gpsOffset);
        }

        using var outMs = new MemoryStream();
        outMs.Write([0x49, 0x49, 0x2A, 0x00, 0x08, 0x00, 0x00, 0x00]); // "II", magic, IFD0 at offset 8

        Write(entries, outMs);
        if (exif.Count > 0) Write(exif, outMs);
        if (gps.Count > 0) Write(gps, outMs);
        return outMs.ToArray();
    }

    private static void Write(List<Entry> entries, MemoryStream out_)
    {
        // Out-of-line values start right after this IFD's count, entries and next-IFD link; each
        // offset is absolute from the TIFF header.
        var off = (int)out_.Length + 2 + entries.Count * 12 + 4;
        out_.Write(Le16(entries.Count));
        using var extra = new MemoryStream();
        foreach (var e in entries)
        {
            out_.Write(Le16(e.Tag));
            out_.Write(Le16(e.Type));
            out_.Write(Le32(e.Count));
            // Inline values are left-justified and zero-padded to fill the 4-byte field.
            if (e.Value.Length <= 4) { out_.Write(e.Value); for (var j = e.Value.Length; j < 4; j++) out_.WriteByte(0); }
            else { out_.Write(Le32((uint)off)); extra.Write(e.Value); if (e.Value.Length % 2 == 1) extra.WriteByte(0); off += (e.Value.Length + 1) & ~1; }
        }
        out_.Write(new byte[4]); // no next IFD
        out_.Write(extra.ToArray());
    }

    private static byte[] Le16(int v) => [(byte)(v & 0xFF), (byte)((v >> 8) & 0xFF)];
    private static byte[] Le32(uint v) => [(byte)(v & 0xFF), (byte)((v >> 8) & 0xFF), (byte)((v >> 16) & 0xFF), (byte)(v >> 24)];
}
