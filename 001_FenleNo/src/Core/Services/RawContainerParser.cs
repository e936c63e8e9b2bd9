/*
 * Extracts the preview picture embedded in a camera RAW file and returns it as a JPEG that carries
 * the container's EXIF tags. RunAsync picks a format parser by signature, and the parsers fill
 * shared state: JPEG candidates go in through Add, uncompressed RGB strips go into the RGB list,
 * and captured IFD0, Exif and GPS fields are stored once, with most paths filling them only while
 * they are still empty. BestJpegAsync validates every candidate's marker structure, and the JPEG
 * or RGB preview with more pixels wins. Splice then swaps the preview's own Exif APP1 segments for
 * a rebuilt one when that adds tags.
 */
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenleNo.Core.Services
{
    /// <summary>
    /// Locates the preview image embedded in a camera RAW file (TIFF-based formats, Fujifilm RAF,
    /// Canon CR3 and CRW, Minolta MRW, Sigma X3F), including previews kept in maker notes, and
    /// re-attaches the container's own EXIF tags to it.
    /// </summary>
    internal sealed class RawContainerParser(
        RawBlockReader reader,
        RgbJpegEncoder encoder,
        CancellationToken ct)
    {
        /// <summary>
        /// An embedded JPEG located by the container scan.
        /// </summary>
        private sealed record JpegCandidate(long Offset, long Length, bool Scanned);

        /// <summary>
        /// A camera RGB preview described by container metadata, to be encoded.
        /// </summary>
        private sealed record RgbCandidate(int Width, int Height, List<(long Offset, long Length)> Strips);

        /// <summary>
        /// The validated shape of an embedded camera preview JPEG.
        /// </summary>
        private sealed record JpegInfo(
            long Offset,
            long Length,
            int Width,
            int Height,
            List<(long Offset, long End)> ExifSegments,
            int OwnExifCount,
            long HeaderEnd,
            bool Scanned);

        /// <summary>
        /// One box of an ISO base media container; the payload follows any extended size.
        /// </summary>
        private sealed record Box(string Type, long Payload, long End);

        private readonly RawBlockReader _reader = reader;
        private readonly RgbJpegEncoder _encoder = encoder;
        private readonly CancellationToken _ct = ct;
        /// <summary>
        /// Candidate offsets are unique: Add rejects a second entry at an offset already listed, so
        /// the first length and scanned flag recorded there win.
        /// </summary>
        private readonly List<JpegCandidate> _candidates = [];
        private readonly List<RgbCandidate> _rgbCandidates = [];
        /// <summary>
        /// Absolute offsets of every IFD read so far, shared by all walks, so an IFD reached
        /// through two pointers or a looping next-IFD chain is read only once.
        /// </summary>
        private readonly HashSet<long> _visited = [];
        /// <summary>
        /// The captured field lists stay empty until a parser fills them; an empty list means "not
        /// found yet" to the capture guards and to the APP1 decision.
        /// </summary>
        private List<RawExifField> _ifd0 = [];
        private List<RawExifField> _exif = [];
        private List<RawExifField> _gps = [];
        /// <summary>
        /// Text of the make tag from the first main IFD0, cut at the first NUL and trimmed;
        /// WalkMakerNoteAsync uses it to recognise maker notes that have no header of their own.
        /// </summary>
        private string _make = "";

        /// <summary>
        /// Parses the container, chooses the preview and returns it; throws RawPreviewException
        /// when the file is too short, unrecognised or yields no usable preview.
        /// </summary>
        public async Task<RawPreviewImage> RunAsync(RawPreviewExtractor.Output output)
        {
            // This 256 KB head serves both the signature tests and the fallback scan for stray
            // JPEG markers; a short file gives a shorter array, hence the length check.
            byte[] head = await _reader.BytesAsync(0, 0x40000);
            if (head.Length < 16) throw new RawPreviewException("not a raw file");

            // True for "II", false for "MM", null when the head is not a TIFF header; it is only
            // used last, so the more specific signatures win first, for example CRW, which also
            // starts with "II".
            bool? intel = TiffByteOrder(head, 0);
            if (Ascii(head, 0, 15) == "FUJIFILMCCD-RAW")
                ParseRaf(head);
            else if (Ascii(head, 4, 4) == "ftyp" && Ascii(head, 8, 3) == "crx")
                await ParseCr3Async();
            else if (Ascii(head, 0, 2) == "II" && Ascii(head, 6, 8) == "HEAPCCDR")
                await ParseCrwAsync(head);
            else if (head[0] == 0 && Ascii(head, 1, 3) == "MRM")
                await ParseMrwAsync(head);
            else if (Ascii(head, 0, 4) == "FOVb")
                await ParseX3fAsync();
            else if (intel is bool le) await WalkTiffAsync(0, le, RawBytes.Rd32(head, 4, le), true);
            else throw new RawPreviewException("unsupported format");

            // Each parser has only recorded candidates so far; validation and the size comparison
            // happen here, after parsing has finished.
            JpegInfo? best = await BestJpegAsync();

            // Unrecognised container quirk: take the largest well-formed JPEG found by scanning.
            if (best == null && _rgbCandidates.Count == 0)
            {
                // Every FF D8 FF in the head becomes a scanned candidate, at most 32 of them,
                // running to the file end (or head end when the size is unknown) but capped at 4
                // MB; e.g. a marker at 0x1000 in a 10 MB file gives length min(0x400000, size −
                // 0x1000) = 4 MB.
                for (int i = 0; i + 3 <= head.Length && _candidates.Count < 32; i++)
                {
                    if (head[i] == 255 && head[i + 1] == 216 && head[i + 2] == 255)
                        Add(i, Math.Min(0x400000L, (_reader.Size ?? head.Length) - i), true);
                }
                best = await BestJpegAsync();
            }

            // The RGB preview wins only with strictly more pixels than the best JPEG; e.g.
            // 1616×1080 = 1,745,280 loses to a 1600×1200 JPEG with 1,920,000, and a tie keeps the
            // JPEG, which needs no encoding.
            var rgb = _rgbCandidates.MaxBy(c => (long)c.Width * c.Height);
            if (rgb != null && (long)rgb.Width * rgb.Height > (best == null ? 0L : (long)best.Width * best.Height))
                return await RgbPreviewAsync(rgb);

            if (best == null) throw new RawPreviewException("no preview in this raw");

            // Re-emit the container's tags only when they are worth more than what the camera
            // already put in its own preview.
            byte[]? app1 = _exif.Count > best.OwnExifCount || (best.ExifSegments.Count == 0 && _ifd0.Count > 0)
                ? RawExifWriter.App1Segment(_ifd0, _exif, _gps) : null;

            // By now app1 is set when the container's Exif sub-IFD has more entries than the
            // preview's own (say 45 against 12), or when the preview carries no Exif segment at
            // all but IFD0 fields were captured.
            byte[] image;
            // Full copies the whole JPEG; any other output reads only the headers plus 16 KB
            // of scan data, which is enough for dimensions and tags.
            if (output == RawPreviewExtractor.Output.Full)
            {
                image = await _reader.Source.ReadAsync(best.Offset, (int)best.Length, _ct);
                // A scanned candidate's length is only a guess, so the bytes are cut just past the
                // first end-of-image marker found after the header segments; starting the search
                // there keeps an end marker inside an embedded thumbnail from cutting the image
                // short.
                if (best.Scanned && EndOfImage(image, (int)(best.HeaderEnd - best.Offset)) is int end)
                    image = image[..end];
            }
            else
            {
                // Only the header segments plus the first 16 KB of scan data.
                long want = Math.Min(best.Length, best.HeaderEnd - best.Offset + 0x4000);
                // Example: headers ending 20 KB into a 2 MB preview give want = 20 KB + 16 KB = 36
                // KB, while a preview smaller than that is read whole.
                image = await _reader.BytesAsync(best.Offset, (int)want);
            }
            // The read may return fewer bytes than asked or start elsewhere than the candidate
            // promised, so the start-of-image marker is checked again on the bytes actually held.
            if (image.Length < 4 || image[0] != 0xFF || image[1] != 0xD8)
                throw new RawPreviewException("no preview in this raw");

            // The preview's own Exif segments are removed only when a replacement APP1 is written;
            // their absolute offsets become indexes into the image buffer, which starts at
            // best.Offset.
            var dropping = app1 == null
                ? new List<(int, int)>()
                : best.ExifSegments.Select(s => ((int)(s.Offset - best.Offset), (int)(s.End - best.Offset))).ToList();

            // Width and height come from the preview's frame header, not from the RAW sensor size.
            return new RawPreviewImage(Splice(image, app1, dropping), best.Width, best.Height);
        }

        /// <summary>
        /// Validates every candidate and keeps the one with the most pixels; on equal pixel counts
        /// a strictly longer stream replaces the current best, and a full tie keeps the earlier
        /// candidate. Candidates that fail InspectJpegAsync are skipped.
        /// </summary>
        private async Task<JpegInfo?> BestJpegAsync()
        {
            JpegInfo? best = null;
            foreach (JpegCandidate candidate in _candidates)
            {
                JpegInfo? info = await InspectJpegAsync(candidate);
                if (info == null)
                    continue;
                if (best != null)
                {
                    long a = (long)info.Width * info.Height, b = (long)best.Width * best.Height;
                    if (a < b || (a == b && info.Length <= best.Length))
                        continue;
                }
                best = info;
            }
            return best;
        }

        /// <summary>
        /// Concatenates the strips in listed order until exactly width×height×3 bytes are held;
        /// e.g. 640×480 needs 921,600 bytes, and the last strip is read only as far as that total
        /// requires.
        /// </summary>
        private async Task<RawPreviewImage> RgbPreviewAsync(RgbCandidate rgb)
        {
            int needed = rgb.Width * rgb.Height * 3;
            using var pixels = new MemoryStream(needed);
            foreach (var (offset, length) in rgb.Strips)
            {
                if (pixels.Length >= needed)
                    break;
                // Each read is clamped to what is still missing, so the buffer never grows past
                // needed and extra strip data is ignored.
                byte[] part = await _reader.Source.ReadAsync(offset, (int)Math.Min(length, needed - pixels.Length), _ct);
                pixels.Write(part);
            }
            if (pixels.Length < needed)
                throw new RawPreviewException("short RGB preview");

            // The encoder may return null, which is reported as a failure rather than returning an
            // empty image.
            byte[] encoded = await _encoder(pixels.ToArray(), rgb.Width, rgb.Height)
                ?? throw new RawPreviewException("RGB preview not encoded");
            // The encoder's own Exif segments are always dropped in favour of the rebuilt APP1,
            // which is written whenever any IFD0 or Exif field was captured.
            byte[]? app1 = _ifd0.Count == 0 && _exif.Count == 0 ? null : RawExifWriter.App1Segment(_ifd0, _exif, _gps);
            return new RawPreviewImage(Splice(encoded, app1, ExifSegments(encoded)), rgb.Width, rgb.Height);
        }

        /// <summary>
        /// Writes SOI, then the new APP1 right after it, then the rest of the original from byte 2
        /// with the dropped ranges cut out. Ranges are honoured only when an APP1 is written, and
        /// any range running past the buffer is ignored, so a truncated buffer keeps its bytes.
        /// Example: a 10,000-byte JPEG with range (2, 5002) yields SOI, app1, then bytes 5002 to
        /// 9999.
        /// </summary>
        private static byte[] Splice(byte[] jpeg, byte[]? app1, List<(int Start, int End)> dropping)
        {
            using var output = new MemoryStream(jpeg.Length + (app1?.Length ?? 0));
            output.WriteByte(0xFF);
            output.WriteByte(0xD8);
            if (app1 != null)
                output.Write(app1);

            int cursor = 2;
            if (app1 != null)
            {
                foreach (var (start, end) in dropping.OrderBy(r => r.Start))
                {
                    if (end > jpeg.Length)
                        continue;
                    if (start > cursor)
                        output.Write(jpeg, cursor, start - cursor);
                    // Taking the maximum keeps overlapping or nested ranges from moving the cursor
                    // backwards and copying bytes twice.
                    cursor = Math.Max(cursor, end);
                }
            }
            if (cursor < jpeg.Length)
                output.Write(jpeg, cursor, jpeg.Length - cursor);
            return output.ToArray();
        }

        /// <summary>
        /// Byte ranges of the Exif APP1 segments ahead of the scan data of a JPEG image.
        /// </summary>
        private static List<(int Start, int End)> ExifSegments(byte[] jpeg)
        {
            var ranges = new List<(int Start, int End)>();
            int pos = 2;
            // Walks the marker segments from just after SOI and stops at a byte that is not 0xFF,
            // or at SOS or EOI, since Exif APP1 can only precede the scan.
            while (pos + 4 <= jpeg.Length && jpeg[pos] == 0xFF)
            {
                byte marker = jpeg[pos + 1];
                if (marker is 0xD9 or 0xDA)
                    break;
                // Segment lengths are big-endian and include their own two bytes; e.g. a length of
                // 0x0010 at position 2 puts the next marker at 2 + 2 + 16 = 20.
                int end = pos + 2 + RawBytes.Rd16(jpeg, pos + 2, false);
                if (marker == 0xE1 && Ascii(jpeg, pos + 4, 4) == "Exif")
                    ranges.Add((pos, end));
                pos = end;
            }
            return ranges;
        }

        /// <summary>
        /// The end of the JPEG stream at the first end-of-image marker from the given position.
        /// </summary>
        private static int? EndOfImage(byte[] jpeg, int start)
        {
            // Starts no earlier than 2 so the leading SOI is skipped; the returned index is just
            // past the FF D9 pair, ready to use as a slice end.
            for (int i = Math.Max(start, 2); i + 1 < jpeg.Length; i++)
            {
                if (jpeg[i] == 0xFF && jpeg[i + 1] == 0xD9)
                    return i + 2;
            }
            return null;
        }

        /// <summary>
        /// Returns true for little-endian "II" and false for big-endian "MM", each accepted only
        /// with one of the listed magic values (big-endian accepts fewer); anything else, or fewer
        /// than 8 bytes, gives null. The 8-byte minimum guarantees that the first-IFD offset after
        /// the magic can be read.
        /// </summary>
        private static bool? TiffByteOrder(byte[] b, int i)
        {
            if (b.Length < i + 8) return null;
            if (b[i] == 0x49 && b[i + 1] == 0x49)
            {
                int magic = RawBytes.Rd16(b, i + 2, true);
                return magic == 42 || magic == 0x55 || magic == 0x4F52 || magic == 0x5352 ? true : null;
            }
            if (b[i] == 0x4D && b[i + 1] == 0x4D)
            {
                int magic = RawBytes.Rd16(b, i + 2, false);
                return magic == 42 || magic == 0x4F52 ? false : null;
            }
            return null;
        }

        /// <summary>
        /// Reads one IFD as 12-byte entries (tag, type, count, 4-byte value field) plus the
        /// next-IFD pointer. Returns null for a non-positive or already visited offset, a short
        /// read, or an entry count outside 1 to 1000. The offset is marked visited before reading,
        /// so a failed read is never retried.
        /// </summary>
        private async Task<(List<TiffEntry> Entries, long Next)?> ReadIfdAsync(long offset, bool le)
        {
            if (offset <= 0 || !_visited.Add(offset)) return null;
            byte[] count = await _reader.BytesAsync(offset, 2);
            if (count.Length != 2) return null;
            int n = RawBytes.Rd16(count, 0, le);
            if (n <= 0 || n > 1000) return null;
            // Example: n = 10 asks for 124 bytes, with the next-IFD pointer at index 120; if only
            // the entries arrive, next stays 0 and the chain ends.
            byte[] dir = await _reader.BytesAsync(offset + 2, n * 12 + 4);
            if (dir.Length < n * 12) return null;

            var entries = new List<TiffEntry>(n);
            for (int i = 0; i < n; i++)
            {
                int q = i * 12;
                entries.Add(new TiffEntry(
                    (ushort)RawBytes.Rd16(dir, q, le),
                    (ushort)RawBytes.Rd16(dir, q + 2, le),
                    (uint)RawBytes.Rd32(dir, q + 4, le),
                    dir[(q + 8)..(q + 12)],
                    le));
            }
            long next = dir.Length >= n * 12 + 4 ? RawBytes.Rd32(dir, n * 12, le) : 0;
            return (entries, next);
        }

        private async Task WalkTiffAsync(long @base, bool le, long firstIfd, bool main)
        {
            long next = firstIfd;
            int index = 0;
            while (next != 0 && index < 16)
            {
                var ifd = await ReadIfdAsync(@base + next, le);
                if (ifd == null) break;
                var (entries, following) = ifd.Value;

                // Only the first IFD of a main walk supplies IFD0 fields and the make, and only
                // when nothing was captured before, so IFDs reached later cannot overwrite them.
                if (main && index == 0 && _ifd0.Count == 0)
                {
                    _ifd0 = await CaptureAsync(entries, @base, KeepIfd0);
                    var make = _ifd0.FirstOrDefault(f => f.Tag == 0x010F);
                    if (make != null)
                        _make = Encoding.UTF8.GetString(make.Value.TakeWhile(b => b != 0).ToArray()).Trim();
                }
                await ProcessIfdAsync(entries, @base, le, 0);
                next = following;
                index++;
            }
        }

        /// <summary>
        /// Records every preview candidate in one IFD and recurses into SubIFDs and the Exif IFD,
        /// at most 6 levels deep; tags are looked up by number, and for duplicate tags the first
        /// entry wins.
        /// </summary>
        private async Task ProcessIfdAsync(List<TiffEntry> entries, long @base, bool le, int depth)
        {
            if (depth >= 6)
                return;
            var tags = new Dictionary<ushort, TiffEntry>();
            foreach (var entry in entries)
                tags.TryAdd(entry.Tag, entry);
            TiffEntry? Find(ushort tag) => tags.GetValueOrDefault(tag);

            // The full-size JPEG a raw file embeds for the camera's own preview.
            if (Find(0x0201)?.InlineUInt is long o && Find(0x0202)?.InlineUInt is long l)
                Add(@base + o, l);
            // A JPEG-compressed image stored as a single strip.
            long? compression = Find(0x0103)?.InlineUInt;
            // Strip offsets and byte counts feed both the single-strip JPEG check and the RGB
            // check below.
            var previewStrip = Find(0x0111);
            var previewStripLength = Find(0x0117);
            // The single-strip JPEG case needs one of the listed compression values and exactly
            // one offset and one byte count.
            if (compression is 6 or 7 or 99 or 34892 && previewStrip is { Count: 1 } && previewStripLength is { Count: 1 })
            {
                if (previewStrip.InlineUInt is long s && previewStripLength.InlineUInt is long sl)
                    Add(@base + s, sl);
            }
            // An UNDEFINED entry longer than 4 bytes lives out of line, so its value offset plus
            // its byte count is taken as a whole embedded JPEG.
            if (Find(0x002E) is { Type: 7 } thumbnail && thumbnail.ByteCount > 4)
                Add(@base + thumbnail.Offset, (int)thumbnail.ByteCount!);

            // Uncompressed 8-bit RGB strips, to be encoded if nothing cheaper exists.
            if ((compression ?? 1) == 1 &&
                Find(0x0106)?.InlineUInt == 2 &&
                Find(0x0115)?.InlineUInt == 3 &&
                (Find(0x011C)?.InlineUInt ?? 1) == 1 &&
                Find(0x0100)?.InlineUInt is long rw &&
                Find(0x0101)?.InlineUInt is long rh &&
                rw >= 64 && rh >= 64 && rw * rh <= 40_000_000 &&
                Find(0x0102) is { } bitsPerSample &&
                previewStrip != null && previewStripLength != null &&
                (await UIntValuesAsync(bitsPerSample, @base)).All(v => v == 8))
            {
                // Reached only for uncompressed (or unstated) data with photometric value 2, three
                // samples per pixel, chunky or unstated planar configuration, 64 to 40,000,000
                // pixels and all samples 8 bits; the pixel cap keeps width×height×3 within int
                // range in RgbPreviewAsync.
                var offsets = await UIntValuesAsync(previewStrip, @base);
                var counts = await UIntValuesAsync(previewStripLength, @base);
                // Offsets and counts must pair one to one and together cover a full frame; e.g.
                // 160×120 needs at least 57,600 bytes.
                if (offsets.Count == counts.Count && offsets.Count > 0 && counts.Sum() >= rw * rh * 3)
                {
                    _rgbCandidates.Add(new RgbCandidate((int)rw, (int)rh,
                        offsets.Zip(counts, (offset, count) => (@base + offset, count)).ToList()));
                }
            }

            // SubIFDs hold further images of the file, such as reduced previews.
            if (Find(0x014A) is { } subIfds)
            {
                // At most 16 sub-IFDs, each processed one level deeper with the same base; the
                // visited set skips any sub-IFD already read elsewhere.
                var subOffsets = await UIntValuesAsync(subIfds, @base);
                foreach (long offset in subOffsets.Take(16))
                {
                    if (await ReadIfdAsync(@base + offset, le) is (var subEntries, _))
                        await ProcessIfdAsync(subEntries, @base, le, depth + 1);
                }
            }

            // The first Exif IFD found is captured for re-emission and then also searched for
            // previews, since it can hold the maker note.
            if (Find(0x8769)?.InlineUInt is long exif)
            {
                var sub = await ReadIfdAsync(@base + exif, le);
                if (sub != null)
                {
                    if (_exif.Count == 0)
                        _exif = await CaptureAsync(sub.Value.Entries, @base, KeepExif);
                    await ProcessIfdAsync(sub.Value.Entries, @base, le, depth + 1);
                }
            }
            // GPS fields are captured once; the GPS IFD is not searched for previews.
            if (Find(0x8825)?.InlineUInt is long gps && _gps.Count == 0)
            {
                var sub = await ReadIfdAsync(@base + gps, le);
                if (sub != null)
                    _gps = await CaptureAsync(sub.Value.Entries, @base, KeepGps);
            }

            // The maker note may carry a preview of its own.
            if (Find(0x927C) is { } makerNote && makerNote.ByteCount > 12)
                await WalkMakerNoteAsync(@base + makerNote.Offset, @base, le);
        }

        /// <summary>
        /// Reads a list of unsigned integers from an entry, whether inline or out of line.
        /// </summary>
        private async Task<List<long>> UIntValuesAsync(TiffEntry entry, long @base)
        {
            // The element size comes from bytes ÷ count, so only 2- and 4-byte integer types are
            // read; values of 4 bytes or fewer come from the inline field, and larger ones are
            // read from @base + offset, capped at 16 KB, that is 8192 shorts or 4096 longs.
            if (entry.ByteCount is not int bytes || bytes <= 0) return [];
            int unit = bytes / (int)entry.Count;
            if (unit != 2 && unit != 4) return [];
            byte[] raw = bytes <= 4 ? entry.Field[..bytes] : await _reader.BytesAsync(@base + entry.Offset, Math.Min(bytes, 0x4000));
            var values = new List<long>();
            for (int i = 0; i + unit <= raw.Length; i += unit)
                values.Add(unit == 2 ? RawBytes.Rd16(raw, i, entry.Le) : RawBytes.Rd32(raw, i, entry.Le));
            return values;
        }

        /// <summary>
        /// Copies the raw bytes of each kept entry together with its tag, type, count and byte
        /// order; entries over 4096 bytes or with short reads are left out rather than cut short.
        /// </summary>
        private async Task<List<RawExifField>> CaptureAsync(List<TiffEntry> entries, long @base, Func<TiffEntry, bool> keep)
        {
            var output = new List<RawExifField>();
            foreach (var entry in entries)
            {
                if (!keep(entry) || entry.ByteCount is not int length || length <= 0 || length > 4096)
                    continue;
                byte[] data = length <= 4 ? entry.Field[..length] : await _reader.BytesAsync(@base + entry.Offset, length);
                if (data.Length == length)
                    output.Add(new RawExifField(entry.Tag, entry.Type, entry.Count, data, entry.Le));
            }
            return output;
        }

        /// <summary>
        /// A fixed set of eleven IFD0 tags, among them the make tag that WalkTiffAsync reads into
        /// _make.
        /// </summary>
        private static bool KeepIfd0(TiffEntry e)
            => e.Tag is 0x010E or 0x010F or 0x0110 or 0x0112 or 0x011A or 0x011B or 0x0128 or 0x0131 or 0x0132 or 0x013B or 0x8298;

        /// <summary>
        /// Drops IFD-typed entries and the pointer and maker-note tags, whose values are offsets
        /// into the RAW file and would be meaningless in a rebuilt segment, plus three further
        /// tags.
        /// </summary>
        private static bool KeepExif(TiffEntry e)
            => e.Type != 13 && e.Tag is not (0x8769 or 0x8825 or 0x927C or 0xA005 or 0xEA1C or 0xEA1D);

        private static bool KeepGps(TiffEntry e) => e.Type != 13;

        /// <summary>
        /// Recognises a maker note by its header (Olympus and OM System, Nikon, Pentax, Sony)
        /// or by the camera make (Minolta, Sony) and scans it for a preview.
        /// </summary>
        private async Task WalkMakerNoteAsync(long start, long tiffBase, bool le)
        {
            byte[] head = await _reader.BytesAsync(start, 32);
            if (head.Length < 16) return;
            string make = _make.ToLowerInvariant();

            if (Ascii(head, 0, 8) == "OLYMPUS\0")
                await ScanMakerNoteAsync(start + 12, Ascii(head, 8, 2) != "MM", new[] { start }, MakerNoteKind.Olympus, 0);
            else if (Ascii(head, 0, 12) == "OM SYSTEM\0\0\0")
                await ScanMakerNoteAsync(start + 16, Ascii(head, 12, 2) != "MM", new[] { start }, MakerNoteKind.Olympus, 0);
            else if (Ascii(head, 0, 6) == "OLYMP\0")
                await ScanMakerNoteAsync(start + 8, le, new[] { tiffBase }, MakerNoteKind.Olympus, 0);
            else if (Ascii(head, 0, 6) == "Nikon\0" && TiffByteOrder(head, 10) is bool nle)
                await ScanMakerNoteAsync(start + 10 + RawBytes.Rd32(head, 14, nle), nle, new[] { start + 10 }, MakerNoteKind.Nikon, 0);
            else if (Ascii(head, 0, 4) == "AOC\0")
                await ScanMakerNoteAsync(start + 6, Ascii(head, 4, 2) switch { "II" => true, "MM" => false, _ => le }, new[] { tiffBase, start }, MakerNoteKind.Pentax, 0);
            else if (Ascii(head, 0, 8) == "PENTAX \0")
                await ScanMakerNoteAsync(start + 10, Ascii(head, 8, 2) != "MM", new[] { start, tiffBase }, MakerNoteKind.Pentax, 0);
            else if (Ascii(head, 0, 9) is "SONY DSC " or "SONY CAM ")
                await ScanMakerNoteAsync(start + 12, le, new[] { tiffBase }, MakerNoteKind.Sony, 0);
            else if (make.StartsWith("minolta") || make.StartsWith("konica minolta"))
                await ScanMakerNoteAsync(start, le, new[] { tiffBase, start }, MakerNoteKind.Minolta, 0);
            else if (make.StartsWith("sony"))
                await ScanMakerNoteAsync(start, le, new[] { tiffBase }, MakerNoteKind.Sony, 0);
        }

        /// <summary>
        /// Reads one maker-note IFD and adds candidates according to its kind, at most 3 levels
        /// deep; AddPair adds a start/length pair once for each base, so two bases give two
        /// candidates at different offsets.
        /// </summary>
        private async Task ScanMakerNoteAsync(long offset, bool le, long[] bases, MakerNoteKind kind, int depth)
        {
            if (depth >= 3 || await ReadIfdAsync(offset, le) is not (var entries, _))
                return;
            var tags = new Dictionary<ushort, TiffEntry>();
            foreach (var entry in entries)
                tags.TryAdd(entry.Tag, entry);
            TiffEntry? Find(ushort tag) => tags.GetValueOrDefault(tag);

            void AddPair(ushort startTag, ushort lengthTag)
            {
                if (tags.GetValueOrDefault(startTag)?.InlineUInt is not long start ||
                    tags.GetValueOrDefault(lengthTag)?.InlineUInt is not long length)
                    return;
                foreach (long b in bases)
                    Add(b + start, length);
            }

            switch (kind)
            {
                case MakerNoteKind.Olympus:
                    AddPair(0x88, 0x89);
                    if (Find(0x2020) is { } set)
                        await ScanMakerNoteAsync(bases[0] + set.Offset, le, bases, MakerNoteKind.OlympusCameraSettings, depth + 1);
                    break;
                case MakerNoteKind.OlympusCameraSettings:
                    AddPair(0x0101, 0x0102);
                    break;
                case MakerNoteKind.Nikon:
                    // The preview entry's offset, taken from the first base, is that of a nested
                    // IFD holding the start/length pair.
                    if (Find(0x11) is { } preview)
                        await ScanMakerNoteAsync(bases[0] + preview.Offset, le, bases, MakerNoteKind.NikonPreview, depth + 1);
                    break;
                case MakerNoteKind.NikonPreview:
                    AddPair(0x0201, 0x0202);
                    break;
                case MakerNoteKind.Pentax:
                    AddPair(0x04, 0x03);
                    break;
                case MakerNoteKind.Sony:
                    await ImageIfdJpegAsync(0x2001);
                    break;
                case MakerNoteKind.Minolta:
                    AddPair(0x88, 0x89);
                    await ImageIfdJpegAsync(0x81);
                    break;
            }

            // A JPEG stored in an UNDEFINED entry; its start is searched for near the entry's offset.
            async Task ImageIfdJpegAsync(ushort tag)
            {
                // Needs an UNDEFINED entry longer than 64 bytes; the SOI may sit up to 32 bytes
                // past the entry's offset, and the candidate length is shortened by the bytes
                // skipped, e.g. offset 1000, SOI at 1012 and length 50,000 give (1012, 49,988).
                if (tags.GetValueOrDefault(tag) is not { Type: 7 } entry || entry.ByteCount is not int length || length <= 64)
                    return;
                foreach (long b in bases)
                {
                    long jpeg = b + entry.Offset;
                    if (await FindSoiAsync(jpeg, 32) is long soi)
                        Add(soi, length - (soi - jpeg));
                }
            }
        }

        /// <summary>
        /// Lists sibling boxes from start up to end, or without a limit when end is null. A 32-bit
        /// size of 1 means a 64-bit size follows and the header is 16 bytes; 0 means the box runs
        /// to end or to the file end. It stops on a size smaller than its header, after 64 boxes,
        /// or at mdat, whose contents are not boxes.
        /// </summary>
        private async Task<List<Box>> BoxesAsync(long start, long? end)
        {
            var output = new List<Box>();
            long next = start;
            while (output.Count < 64 && (end == null || next + 8 <= end))
            {
                byte[] head = await _reader.BytesAsync(next, 16);
                if (head.Length < 8)
                    break;
                long size = RawBytes.Rd32(head, 0, false);
                int header = 8;
                if (size == 1)
                {
                    if (head.Length < 16)
                        break;
                    size = RawBytes.Rd32(head, 8, false) << 32 | RawBytes.Rd32(head, 12, false);
                    header = 16;
                }
                else if (size == 0)
                {
                    if ((end ?? _reader.Size) is not long stop)
                        break;
                    size = stop - next;
                }
                if (size < header)
                    break;
                string type = Ascii(head, 4, 4);
                output.Add(new Box(type, next + header, next + size));
                if (type == "mdat")
                    break;
                next += size;
            }
            return output;
        }

        /// <summary>
        /// Checks the top-level boxes: in moov, uuid children matching the first identifier carry
        /// metadata and trak children describe stored images; a top-level uuid matching the second
        /// identifier holds a JPEG beginning within 67 bytes of its payload and running to the box
        /// end.
        /// </summary>
        private async Task ParseCr3Async()
        {
            long soi = 0;
            foreach (var box in await BoxesAsync(0, _reader.Size))
            {
                if (box.Type == "moov")
                {
                    foreach (var child in await BoxesAsync(box.Payload, box.End))
                    {
                        if (child.Type == "uuid")
                        {
                            if ((await _reader.BytesAsync(child.Payload, 16)).AsSpan().SequenceEqual(CanonUuid))
                                await ParseCanonUuidAsync(child.Payload + 16, child.End);
                        }
                        else if (child.Type == "trak")
                        {
                            await ParseTrakAsync(child);
                        }
                    }
                }
                else if (box.Type == "uuid" && (await _reader.BytesAsync(box.Payload, 16)).AsSpan().SequenceEqual(PreviewUuid)
                    && await FindSoiAsync(box.Payload + 16, 64) is long p)
                {
                    soi = p;
                    Add(soi, box.End - soi);
                }
            }
        }

        /// <summary>
        /// CMT1, CMT2 and CMT4 each hold a standalone TIFF and replace any fields captured earlier;
        /// THMB holds a JPEG found near its payload start.
        /// </summary>
        private async Task ParseCanonUuidAsync(long start, long end)
        {
            foreach (var box in await BoxesAsync(start, end))
            {
                switch (box.Type)
                {
                    case "CMT1":
                        _ifd0 = await TiffFieldsAsync(box.Payload, KeepIfd0);
                        break;
                    case "CMT2":
                        _exif = await TiffFieldsAsync(box.Payload, KeepExif);
                        break;
                    case "CMT4":
                        _gps = await TiffFieldsAsync(box.Payload, KeepGps);
                        break;
                    case "THMB":
                        if (await FindSoiAsync(box.Payload, 32) is long soi)
                            Add(soi, box.End - soi);
                        break;
                }
            }
        }

        private async Task<List<RawExifField>> TiffFieldsAsync(long @base, Func<TiffEntry, bool> keep)
        {
            byte[] header = await _reader.BytesAsync(@base, 8);
            if (TiffByteOrder(header, 0) is not bool le ||
                await ReadIfdAsync(@base + RawBytes.Rd32(header, 4, le), le) is not (var entries, _))
                return [];
            return await CaptureAsync(entries, @base, keep);
        }

        /// <summary>
        /// Descends trak → mdia → minf → stbl, taking the first child of each name and giving up if
        /// one is missing, then adds the track's first sample as a candidate.
        /// </summary>
        private async Task ParseTrakAsync(Box trak)
        {
            Box stbl = trak;
            foreach (string name in new[] { "mdia", "minf", "stbl" })
            {
                if ((await BoxesAsync(stbl.Payload, stbl.End)).FirstOrDefault(b => b.Type == name) is not Box child)
                    return;
                stbl = child;
            }

            long? firstSampleSize = null, firstChunkOffset = null;
            foreach (var box in await BoxesAsync(stbl.Payload, stbl.End))
            {
                // Box payloads begin with 4 bytes of version and flags, so counts and sizes start
                // at index 4; boxes shorter than 12 bytes are skipped.
                byte[] data = await _reader.BytesAsync(box.Payload, 20);
                if (data.Length < 12)
                    continue;
                switch (box.Type)
                {
                    case "stsz":
                        long size = RawBytes.Rd32(data, 4, false);
                        // A fixed sample size of 0 means sizes are listed per sample, so the first
                        // listed size at index 12 is used instead.
                        firstSampleSize = size != 0 ? size : data.Length >= 16 ? RawBytes.Rd32(data, 12, false) : null;
                        break;
                    // Both chunk-offset forms are used only when their entry count is positive;
                    // co64 stores 64-bit offsets and stco 32-bit ones.
                    case "co64" when RawBytes.Rd32(data, 4, false) > 0 && data.Length >= 16:
                        firstChunkOffset = RawBytes.Rd32(data, 8, false) << 32 | RawBytes.Rd32(data, 12, false);
                        break;
                    case "stco" when RawBytes.Rd32(data, 4, false) > 0:
                        firstChunkOffset = RawBytes.Rd32(data, 8, false);
                        break;
                }
            }
            if (firstChunkOffset is long o && firstSampleSize is long l)
                Add(o, l);
        }

        /// <summary>
        /// The header stores the preview's big-endian offset and length at bytes 84 and 88.
        /// </summary>
        private void ParseRaf(byte[] head)
        {
            if (head.Length >= 92)
                Add(RawBytes.Rd32(head, 84, false), RawBytes.Rd32(head, 88, false));
        }

        /// <summary>
        /// Canon CRW: a heap of records whose directories are walked for the preview JPEG,
        /// the camera make and model and the capture time.
        /// </summary>
        private async Task ParseCrwAsync(byte[] head)
        {
            // The root heap runs from the offset stored at byte 2 to the end of the file, so
            // without a known size nothing is parsed.
            if (_reader.Size is not long size)
                return;
            long root = RawBytes.Rd32(head, 2, true);
            await ParseHeapAsync(root, size - root, 0);
        }

        /// <summary>
        /// The last 4 bytes of a heap give its record table's offset relative to the heap start;
        /// the table is a 2-byte count (capped at 256) followed by 10-byte records of key, size and
        /// offset. Example: a heap at 26 of length 1000 has that offset at 1022–1025.
        /// </summary>
        private async Task ParseHeapAsync(long start, long length, int depth)
        {
            if (depth >= 4 || length <= 4)
                return;
            byte[] data = await _reader.BytesAsync(start + length - 4, 4);
            if (data.Length != 4) return;
            long blocks = start + RawBytes.Rd32(data, 0, true);

            byte[] index = await _reader.BytesAsync(blocks, 2);
            if (index.Length != 2) return;
            int count = Math.Min(RawBytes.Rd16(index, 0, true), 256);
            byte[] directory = await _reader.BytesAsync(blocks + 2, count * 10);

            for (int i = 0; i < directory.Length / 10; i++)
            {
                int key = RawBytes.Rd16(directory, i * 10, true);
                long size = RawBytes.Rd32(directory, i * 10 + 2, true);
                long at = start + RawBytes.Rd32(directory, i * 10 + 6, true);
                // Keys whose high byte is 0x28 or 0x30 are nested heaps, walked at most 4 levels
                // deep.
                if ((key >> 8) is 0x28 or 0x30)
                {
                    await ParseHeapAsync(at, size, depth + 1);
                }
                else if (key == 0x2007)
                {
                    Add(at, size);
                }
                else if (key == 0x080A && _ifd0.Count == 0)
                {
                    // Make and model as consecutive NUL-terminated strings.
                    byte[] names = await _reader.BytesAsync(at, (int)Math.Min(size, 64));
                    var parts = Split0(names).Take(2).ToList();
                    // The first string becomes tag 0x010F and the second 0x0110, both ASCII type 2
                    // with the trailing NUL restored and counted, which is also what makes the
                    // make text available through _ifd0.
                    _ifd0 = parts.Select((part, position) => new RawExifField((ushort)(position == 0 ? 0x010F : 0x0110), 2, (uint)part.Length + 1, [.. part, 0], true)).ToList();
                }
                else if (key == 0x180E && _exif.Count == 0)
                {
                    // Capture time in seconds since the Unix epoch.
                    byte[] dt = await _reader.BytesAsync(at, 4);
                    if (dt.Length == 4)
                    {
                        // Formatted in UTC in the EXIF date layout and stored as the only Exif
                        // field, and only when no Exif fields exist yet.
                        string stamp = DateTimeOffset.FromUnixTimeSeconds(RawBytes.Rd32(dt, 0, true))
                            .UtcDateTime.ToString("yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
                        byte[] ascii = [.. Encoding.ASCII.GetBytes(stamp), 0];
                        _exif = [new RawExifField(0x9003, 2, (uint)ascii.Length, ascii, true)];
                    }
                }
            }
        }

        /// <summary>
        /// The value at byte 4 is the length of the block area, so the image data starts after 8 +
        /// that; e.g. 0x1000 gives 0x1008. Blocks are 8-byte headers (name, big-endian length)
        /// followed by their payload.
        /// </summary>
        private async Task ParseMrwAsync(byte[] head)
        {
            long dataStart = 8 + RawBytes.Rd32(head, 4, false);
            long offset = 8;
            while (offset + 8 <= dataStart)
            {
                byte[] seg = await _reader.BytesAsync(offset, 8);
                if (seg.Length != 8) return;
                long length = RawBytes.Rd32(seg, 4, false);
                bool text = seg[0] == 0 && Ascii(seg, 1, 3) == "TTW";

                if (text)
                {
                    byte[] header = await _reader.BytesAsync(offset + 8, 8);
                    if (TiffByteOrder(header, 0) is bool le)
                        await WalkTiffAsync(offset + 8, le, RawBytes.Rd32(header, 4, le), true);
                    // The TTW block's payload is a TIFF walked with its own start as base; the
                    // walk ends there whether or not its header was valid.
                    return;
                }
                offset += 8 + length;
            }
        }

        /// <summary>
        /// The last 4 bytes locate a section directory of 12-byte entries (offset, length, type),
        /// capped at 64; image sections whose 28-byte header has the expected signature and 18 at
        /// byte 12 contribute their payload after that header.
        /// </summary>
        private async Task ParseX3fAsync()
        {
            if (_reader.Size is not long size || size <= 16) return;
            byte[] tail = await _reader.BytesAsync(size - 4, 4);
            if (tail.Length != 4) return;
            long directory = RawBytes.Rd32(tail, 0, true);
            byte[] section = await _reader.BytesAsync(directory, 12);
            if (section.Length != 12 || Ascii(section, 0, 4) != "SECd")
                return;
            int entries = (int)Math.Min(RawBytes.Rd32(section, 8, true), 64);
            byte[] list = await _reader.BytesAsync(directory + 12, entries * 12);
            for (int i = 0; i < list.Length / 12; i++)
            {
                string type = Ascii(list, i * 12 + 8, 4);
                if (type is not ("IMA2" or "IMAG")) continue;
                long at = RawBytes.Rd32(list, i * 12, true), length = RawBytes.Rd32(list, i * 12 + 4, true);
                byte[] header = await _reader.BytesAsync(at, 28);
                if (header.Length == 28 && Ascii(header, 0, 4) == "SECi" && RawBytes.Rd32(header, 12, true) == 18)
                    Add(at + 28, length - 28);
            }
        }

        /// <summary>
        /// Rejects non-positive offsets and lengths outside 512 to 0x5000000 bytes, and ignores an
        /// offset already listed.
        /// </summary>
        private void Add(long offset, long length, bool scanned = false)
        {
            if (offset <= 0 || length < 512 || length > 0x5000000)
                return;
            if (_candidates.Any(c => c.Offset == offset))
                return;
            _candidates.Add(new JpegCandidate(offset, length, scanned));
        }

        /// <summary>
        /// Reads window + 3 bytes so that a marker starting at the last position of the window is
        /// still complete; returns the absolute file position.
        /// </summary>
        private async Task<long?> FindSoiAsync(long offset, int window)
        {
            byte[] data = await _reader.BytesAsync(offset, window + 3);
            for (int i = 0; i + 3 <= data.Length; i++)
            {
                if (data[i] == 0xFF && data[i + 1] == 0xD8 && data[i + 2] == 0xFF)
                    return offset + i;
            }
            return null;
        }

        /// <summary>
        /// Clamps the length to the file, requires FF D8 FF at the start, then walks at most 128
        /// marker steps; the result is null unless a frame header with non-zero size is seen before
        /// the first SOS and every segment lies within the candidate.
        /// </summary>
        private async Task<JpegInfo?> InspectJpegAsync(JpegCandidate candidate)
        {
            long length = candidate.Length;
            if (_reader.Size is long size)
            {
                if (candidate.Offset >= size)
                    return null;
                length = Math.Min(length, size - candidate.Offset);
            }
            byte[] check = await _reader.BytesAsync(candidate.Offset, 3);
            if (check.Length != 3 || check[0] != 0xFF || check[1] != 0xD8 || check[2] != 0xFF)
                return null;
            long end = candidate.Offset + length;

            long pos = candidate.Offset + 2;
            int width = 0, height = 0, ownExifCount = 0;
            var exifSegments = new List<(long Offset, long End)>();
            for (int step = 0; step < 128; step++)
            {
                if (pos + 4 > end)
                    return null;
                byte[] marker = await _reader.BytesAsync(pos, 4);
                if (marker.Length != 4 || marker[0] != 0xFF)
                    return null;
                byte type = marker[1];

                // Fill bytes are skipped one at a time, and standalone markers without a length
                // (0x01 and the restart markers) take two bytes.
                if (type == 0xFF) { pos++; continue; }
                if (type == 0x01 || (type >= 0xD0 && type <= 0xD7)) { pos += 2; continue; }
                // A second SOI or an EOI before the scan means the bytes are not a single
                // well-formed image header.
                if (type is 0xD8 or 0xD9)
                    return null;

                long segment = RawBytes.Rd16(marker, 2, false);
                if (segment < 2)
                    return null;

                switch (type)
                {
                    case 0xDA:
                        if (width <= 0 || height <= 0) return null;
                        // HeaderEnd is the end of the SOS header, the point where entropy-coded
                        // data begins.
                        return new JpegInfo(candidate.Offset, length, width, height, exifSegments, ownExifCount, pos + 2 + segment, candidate.Scanned);
                    case 0xC0 or 0xC1 or 0xC2:
                        // A frame header is length (2), precision (1), then big-endian height and
                        // width, so these sit at pos + 5 and pos + 7.
                        byte[] frame = await _reader.BytesAsync(pos + 5, 4);
                        if (frame.Length != 4) return null;
                        height = RawBytes.Rd16(frame, 0, false);
                        width = RawBytes.Rd16(frame, 2, false);
                        break;
                    // C4, C8 and CC are not frame markers (Huffman tables, reserved, arithmetic
                    // conditioning), so only the other frame types, which lack baseline, extended
                    // or progressive coding, are rejected.
                    case >= 0xC3 and <= 0xCF when type is not (0xC4 or 0xC8 or 0xCC):
                        return null;
                    case 0xE1:
                        if (Ascii(await _reader.BytesAsync(pos + 4, 6), 0, 6) == "Exif\0\0")
                        {
                            exifSegments.Add((pos, pos + 2 + segment));
                            // The TIFF header starts at pos + 10, past the marker, length and the
                            // six identifier bytes; the largest count across segments is kept.
                            ownExifCount = Math.Max(ownExifCount, await ExifEntryCountAsync(pos + 10));
                        }
                        break;
                }
                pos += 2 + segment;
            }
            return null;
        }

        /// <summary>
        /// Entries in the Exif sub-IFD of a JPEG's own EXIF block.
        /// </summary>
        private async Task<int> ExifEntryCountAsync(long @base)
        {
            // Looks up the Exif pointer in the IFD0 of a JPEG's own Exif TIFF and returns the
            // entry count of the IFD it points to, or 0 when any piece is missing; offsets are
            // relative to @base and IFD0 is read for at most 500 entries.
            byte[] header = await _reader.BytesAsync(@base, 8);
            if (TiffByteOrder(header, 0) is not bool le) return 0;
            long first = @base + RawBytes.Rd32(header, 4, le);
            byte[] count = await _reader.BytesAsync(first, 2);
            if (count.Length != 2) return 0;
            byte[] dir = await _reader.BytesAsync(first + 2, Math.Min(RawBytes.Rd16(count, 0, le), 500) * 12);
            for (int i = 0; i < dir.Length / 12; i++)
            {
                if (RawBytes.Rd16(dir, i * 12, le) == 0x8769)
                {
                    byte[] total = await _reader.BytesAsync(@base + RawBytes.Rd32(dir, i * 12 + 8, le), 2);
                    return total.Length == 2 ? RawBytes.Rd16(total, 0, le) : 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Splits on NUL bytes and drops empty pieces; e.g. "AB\0CD\0\0" gives "AB" and "CD", and a
        /// final piece without a NUL is kept.
        /// </summary>
        private static List<byte[]> Split0(byte[] bytes)
        {
            var output = new List<byte[]>();
            int start = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] != 0)
                    continue;
                if (i > start)
                    output.Add(bytes[start..i]);
                start = i + 1;
            }
            if (start < bytes.Length)
                output.Add(bytes[start..]);
            return output;
        }

        /// <summary>
        /// Latin-1 maps each byte to exactly one character; an out-of-range slice gives an empty
        /// string, so signature comparisons simply fail.
        /// </summary>
        private static string Ascii(byte[] b, int i, int n)
            => i >= 0 && i + n <= b.Length ? Encoding.Latin1.GetString(b, i, n) : "";

        /// <summary>
        /// Compared with the 16 bytes that open a uuid box inside moov.
        /// </summary>
        private static readonly byte[] CanonUuid =
        [
            0x85, 0xC0, 0xB6, 0x87, 0x82, 0x0F, 0x11, 0xE0, 0x81, 0x11, 0xF4, 0xCE, 0x46, 0x2B, 0x6A, 0x48,
        ];
        /// <summary>
        /// Compared with the 16 bytes that open a top-level uuid box.
        /// </summary>
        private static readonly byte[] PreviewUuid =
        [
            0xEA, 0xF4, 0x2B, 0x5E, 0x1C, 0x98, 0x4B, 0x88, 0xB9, 0xFB, 0xB7, 0xDC, 0x40, 0x6E, 0x4D, 0x16,
        ];

        /// <summary>
        /// OlympusCameraSettings and NikonPreview are second-level directories, reached only from
        /// the Olympus and Nikon kinds.
        /// </summary>
        private enum MakerNoteKind { Olympus, OlympusCameraSettings, Nikon, NikonPreview, Pentax, Sony, Minolta }
    }
}
