using System.Buffers.Binary;
using System.Text;
using FenleNo.Core.Utilities;

namespace FenleNo.Core.Media;

/// <summary>
/// Lyrics embedded in the audio file itself, read through a RangedReader
/// so a whole file is never in memory. Everything reads in small, bounded
/// steps: a box's size comes from the file and is checked against what is
/// actually there before it costs memory.
/// </summary>
public static class EmbeddedLyrics
{
    public const int MaxText = 1048576;
    public const int MaxSteps = 1024;
    public const int MaxWholeTag = 16777216;

    public sealed record Found(LyricsDocument Document, Candidate Candidate);

    public sealed record Candidate(string From, string Text);

    public static Found? Find(RangedReader src, string? preferredEncoding = null)
    {
        Found? fallback = null;
        foreach (Candidate c in Candidates(src, preferredEncoding))
        {
            LyricsDocument doc = LyricsParser.Parse(c.Text);
            // A text that gives no lines is skipped. The first synced document wins, and otherwise
            // the first plain one is used.
            if (doc.Lines.Count == 0) continue;
            if (doc.Synced) return new Found(doc, c);
            fallback ??= new Found(doc, c);
        }
        return fallback;
    }

    public static List<Candidate> Candidates(RangedReader src, string? preferredEncoding = null)
    {
        byte[] head = src.Read(0, 16);
        if (head.Length < 4) return [];

        if (Is(head, 0, "ID3"u8))
        {
            (List<Candidate> atHead, long? after) = Id3Candidates(src, 0, preferredEncoding);
            // An ID3 tag placed in front of a FLAC stream. The FLAC block's fields are added after
            // the tag's own fields.
            if (after is { } offset && Is(src.Read(offset, 4), 0, "fLaC"u8))
                return [.. atHead, .. FlacCandidates(src, offset)];
            // Time-synced lyrics in the head tag are enough, so the tail is not read.
            if (atHead.Any(c =>
            {
                LyricsDocument? d = LyricsParser.Parse(c.Text);
                return d is not null && d.Synced && !d.IsEmpty;
            })) return atHead;
            // Some sources write a tag over a file whose own metadata is
            // stored behind them. The tag that is really complete is at the file's tail.
            return [.. atHead, .. ApeCandidates(src)];
        }
        if (Is(head, 0, "fLaC"u8)) return FlacCandidates(src, 0);
        if (Is(head, 4, "ftyp"u8)) return Mp4Candidates(src);
        if (Is(head, 0, "DSD "u8)) return DsfCandidates(src, preferredEncoding);
        // DSDIFF uses 8-byte big-endian chunk sizes, and its chunks start after the 16-byte form
        // header.
        if (Is(head, 0, "FRM8"u8) && Is(head, 12, "DSD "u8)) return ChunkId3(src, 16, 8, true, preferredEncoding);
        if (Is(head, 0, "RIFF"u8) && Is(head, 8, "WAVE"u8)) return ChunkId3(src, 12, 4, false, preferredEncoding);
        if (Is(head, 0, "FORM"u8) && (Is(head, 8, "AIFF"u8) || Is(head, 8, "AIFC"u8))) return ChunkId3(src, 12, 4, true, preferredEncoding);

        if (ApeTailMagic.Any(magic => Is(head, 0, magic))) return ApeCandidates(src);
        // An MPEG frame sync with no ID3 in front of it. A tag may still be a
        // file's tail, which is what players that only read tags at the start miss.
        if (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0) return ApeCandidates(src);
        return [];
    }

    private static string DecodeLegacy(ReadOnlySpan<byte> raw, string? preferred) =>
        TextDecoding.Decode(raw, preferred)?.Text ?? Encoding.Latin1.GetString(raw);

    /// <summary>
    /// A BOM sets the byte order, which carries over to the following strings.
    /// </summary>
    private static string Decode(ReadOnlySpan<byte> raw, int encoding, ref bool littleEndian)
    {
        if (encoding == 3) return Encoding.UTF8.GetString(raw);
        if (encoding == 2) return Encoding.BigEndianUnicode.GetString(raw[..(raw.Length / 2 * 2)]);
        // A BOM changes the shared byte order so that later strings with no BOM in the same frame
        // are decoded the same way.
        if (raw.Length >= 2 && raw[0] == 0xFF && raw[1] == 0xFE) { littleEndian = true; raw = raw[2..]; }
        else if (raw.Length >= 2 && raw[0] == 0xFE && raw[1] == 0xFF) { littleEndian = false; raw = raw[2..]; }
        // An odd trailing byte is dropped so the decoder only sees whole two-byte units.
        raw = raw[..(raw.Length / 2 * 2)];
        return (littleEndian ? Encoding.Unicode : Encoding.BigEndianUnicode).GetString(raw);
    }

    /// <summary>
    /// The terminator of a two-byte unit must be aligned to the unit. A UTF-16
    /// code unit very often contains a zero byte (every plain
    /// ASCII code point does). A byte search would stop inside a
    /// unit, and everything after it would then be read with the wrong alignment.
    /// </summary>
    private static (int Start, int End, int Next) Terminated(byte[] body, int pos, int encoding)
    {
        int start = Math.Min(pos, body.Length);
        if (encoding is 1 or 2)
        {
            // The search moves two bytes at a time from the string's start, so a 00 00 pair made
            // from the end of one unit and the start of the next is not taken as the terminator.
            for (int i = pos; i + 1 < body.Length; i += 2)
                if (body[i] == 0 && body[i + 1] == 0) return (start, i, i + 2);
            // Without a terminator the string runs to the end of the body and the next position is
            // the end, which stops any caller loop.
            return (start, body.Length, body.Length);
        }

        int at = start < body.Length ? Array.IndexOf(body, (byte)0, start) : -1;
        return at >= 0 ? (start, at, at + 1) : (start, body.Length, body.Length);
    }

    private static byte[] Unsync(byte[] data)
    {
        byte[] output = new byte[data.Length];
        int n = 0;
        for (int i = 0; i < data.Length; i++)
        {
            output[n++] = data[i];
            // Undoes unsynchronisation: the 0x00 inserted after each 0xFF is dropped. Example: FF
            // 00 E0 becomes FF E0.
            if (data[i] == 0xFF && i + 1 < data.Length && data[i + 1] == 0) i++;
        }
        return n == output.Length ? output : output[..n];
    }

    private static string? Uslt(byte[] body, string? preferred)
    {
        if (body.Length < 4) return null;
        int encoding = body[0];
        if (encoding > 3) return null;
        (_, _, int textStart) = Terminated(body, 4, encoding);
        var text = body.AsSpan(textStart);
        bool littleEndian = true;
        string value = encoding == 0
            ? DecodeLegacy(text.TrimEnd((byte)0), preferred)
            : Decode(text, encoding, ref littleEndian);
        return value.TrimEnd('\0');
    }

    private static string? Sylt(byte[] body, string? preferred)
    {
        if (body.Length < 6) return null;
        int encoding = body[0];
        int format = body[4];
        // Only timestamp format 2, milliseconds, is read, because SyltToLrc treats every time as
        // milliseconds.
        if (encoding > 3 || format != 2) return null;
        int at = Terminated(body, 6, encoding).Next;
        var raws = new List<(int Start, int End, long Time)>();
        while (at < body.Length)
        {
            (int s, int e, at) = Terminated(body, at, encoding);
            // An entry with no full four-byte time after its text ends the list.
            if (at + 4 > body.Length) break;
            raws.Add((s, e, U32Be(body, at)));
            at += 4;
        }
        if (raws.Count == 0) return null;

        List<string> decoded;
        if (encoding == 0)
        {
            decoded = DecodeLegacyMany([.. raws.Select(r => body[r.Start..r.End])], preferred);
        }
        else
        {
            decoded = new List<string>(raws.Count);
            bool littleEndian = true;
            foreach ((int s, int e, _) in raws) decoded.Add(Decode(body.AsSpan(s, e - s), encoding, ref littleEndian));
        }

        var entries = decoded
            .Select((text, i) => (Text: text.TrimEnd('\0'), Time: raws[i].Time))
            .ToList();
        return SyltToLrc(entries);
    }

    /// <summary>
    /// Legacy-encoded texts are decoded as one piece, so the encoding is judged
    /// on all of them together. A leading newline is kept as the line marker;
    /// every other newline byte becomes a space.
    /// </summary>
    private static List<string> DecodeLegacyMany(List<byte[]> raws, string? preferred)
    {
        var leads = new List<bool>(raws.Count);
        var stripped = new List<byte[]>(raws.Count);
        foreach (byte[] raw in raws)
        {
            byte[] text = raw;
            bool lead = false;
            foreach (byte[] newline in new[] { "\r\n"u8.ToArray(), "\n"u8.ToArray(), "\r"u8.ToArray() })
            {
                if (text.AsSpan().StartsWith(newline))
                {
                    lead = true;
                    text = text[newline.Length..];
                    break;
                }
            }
            leads.Add(lead);
            stripped.Add([.. text.Select(b => b is (byte)'\n' or (byte)'\r' ? (byte)' ' : b)]);
        }

        var joined = new List<byte>();
        for (int i = 0; i < stripped.Count; i++)
        {
            if (i > 0) joined.Add((byte)'\n');
            joined.AddRange(stripped[i]);
        }

        List<string> decoded = [.. DecodeLegacy(joined.ToArray(), preferred).Split('\n')];
        // If a decoded text produced its own '\n', the split gives the wrong count and cannot be
        // lined up with the timestamps. In that case each entry falls back to Latin-1 on its own.
        if (decoded.Count != raws.Count)
            decoded = [.. stripped.Select(p => Encoding.Latin1.GetString(p))];
        return [.. decoded.Select((text, i) => (leads[i] ? "\n" : "") + text)];
    }

    /// <summary>
    /// A lyric can continue on another line while keeping one timestamp. Such a
    /// timestamp belongs to the part that began the line. Tags mark the start of
    /// each line with a leading newline, so an entry without one continues the
    /// line before it.
    ///
    /// For a segment of a legacy encoding, a leading newline really is the
    /// marker: the other newline bytes have already been turned into spaces.
    /// </summary>
    private static bool StartsLine(string text) => text.StartsWith('\n') || text.StartsWith('\r');

    internal static string? SyltToLrc(List<(string Text, long Time)> entries)
    {
        // Continuation grouping is only used when some entry after the first marks a new line.
        // Without such marks, every entry gets its own line.
        bool markedContinuation = entries.Skip(1).Any(e => StartsLine(e.Text));

        var grouped = new List<(long Time, StringBuilder Text)>();
        foreach ((string text, long time) in entries)
        {
            if (markedContinuation && grouped.Count > 0 && !StartsLine(text))
                grouped[^1].Text.Append(text);
            else
                grouped.Add((time, new StringBuilder(text.TrimStart('\r', '\n'))));
        }

        var lrc = new StringBuilder();
        foreach ((long time, var text) in grouped)
        {
            // Example: 83456 ms becomes [01:23.456]. The minutes field grows past two digits after
            // 99 minutes.
            string tag = $"[{time / 60000:00}:{time / 1000 % 60:00}.{time % 1000:000}]";
            foreach (string line in LyricsParser.SplitLines(text.ToString()))
                lrc.Append(tag).Append(line).Append('\n');
        }
        return lrc.ToString();
    }

    /// <summary>
    /// An ID3v2 tag at <paramref name="at"/>. Returns its USLT/SYLT frames and
    /// the offset just past the tag, or null for the end when it cannot be
    /// bounded (footer, padding declared 0xFF…), so a chunked container can
    /// continue past it.
    /// </summary>
    private static (List<Candidate> Candidates, long? After) Id3Candidates(RangedReader src, long at, string? preferred)
    {
        byte[] head = src.Read(at, 10);
        if (head.Length < 10 || !Is(head, 0, "ID3"u8) || head[3] is < 2 or > 4 || head[4] == 0xFF)
            return ([], null);

        int version = head[3];
        int flags = head[5];
        // A size byte with its high bit set cannot be syncsafe, so the tag cannot be bounded and
        // no end is returned.
        if ((head[6] | head[7] | head[8] | head[9]) >= 0x80) return ([], null);

        long size = Syncsafe(head, 6);
        // A v2.4 footer adds ten bytes past the declared size. Example: size 1000 at offset 0 with
        // a footer ends at 1020.
        long end = at + 10 + size + (version == 4 && (flags & 0x10) != 0 ? 10 : 0);
        // A v2.2 tag with this flag set is compressed, so no frame is read, but the end is still
        // known and a following FLAC stream can be found.
        if (version == 2 && (flags & 0x40) != 0) return ([], end);

        byte[]? whole = null;
        // Whole-tag unsynchronisation in v2.2 and v2.3 must be undone before any frame header is
        // read, because offsets count bytes after the 0x00 bytes are removed. The tag is bounded
        // by MaxWholeTag first.
        if (version < 4 && (flags & 0x80) != 0)
        {
            if (size > MaxWholeTag) return ([], end);
            whole = Unsync(src.Read(at + 10, checked((int)size)));
        }
        // Frame positions are checked against the undone length when there is one, since removing
        // bytes shortens the body.
        long limit = whole?.Length ?? size;

        long pos = 0;
        if (version >= 3 && (flags & 0x40) != 0)
        {
            byte[] size2 = ReadTag(0, 4);
            if (size2.Length < 4) return ([], end);
            // The v2.3 extended header size leaves out its own four bytes, so they are added back.
            // The v2.4 size is syncsafe and already counts them.
            pos = version == 3 ? U32Be(size2, 0) + 4 : Syncsafe(size2, 0);
        }

        int headerLength = version == 2 ? 6 : 10;
        var lyr = new List<Candidate>();
        var txt = new List<Candidate>();

        for (int steps = 0; pos + headerLength <= limit && steps < MaxSteps; steps++)
        {
            byte[] header = ReadTag(pos, headerLength);
            // A zero byte where a frame id should be marks the start of padding, so no more frames
            // follow.
            if (header.Length < headerLength || header[0] == 0) break;

            string? id;
            long frameSize;
            int frameFlags = 0;
            if (version == 2)
            {
                id = Is(header, 0, "ULT"u8) ? "USLT" : Is(header, 0, "SLT"u8) ? "SYLT" : null;
                frameSize = U24Be(header, 3);
            }
            else
            {
                id = Is(header, 0, "USLT"u8) ? "USLT" : Is(header, 0, "SYLT"u8) ? "SYLT" : null;
                // Some writers put plain big-endian frame sizes in v2.4 tags. A size with any byte
                // at 0x80 or above cannot be syncsafe, so it is read as plain.
                frameSize = version == 4 && (header[4] | header[5] | header[6] | header[7]) < 0x80
                    ? Syncsafe(header, 4) : U32Be(header, 4);
                frameFlags = (header[8] << 8) | header[9];
            }

            long next = pos + headerLength;
            // The position moves past the frame before the checks below, so a skipped frame still
            // advances the loop.
            pos = next + frameSize;
            if (pos > limit) break;
            // Frames that are not lyrics, or that are too large, are skipped without reading their
            // body.
            if (id is null || frameSize > MaxText + 1024) continue;

            byte[] body = ReadTag(next, checked((int)frameSize));
            if (body.Length < frameSize) break;
            if (version == 3)
            {
                if ((frameFlags & 0xC0) != 0) continue;            // compression/encryption
                if ((frameFlags & 0x20) != 0) body = Skip(body, 1); // group id
            }
            else if (version == 4)
            {
                if ((frameFlags & 0x0C) != 0) continue;            // encryption/compression
                if ((frameFlags & 0x40) != 0) body = Skip(body, 1);
                if ((frameFlags & 0x01) != 0) body = Skip(body, 4); // data length
                // In v2.4, unsynchronisation applies to each frame. A tag-level flag means every
                // frame was written that way.
                if ((frameFlags & 0x02) != 0 || (flags & 0x80) != 0) body = Unsync(body);
            }

            string? value = id == "SYLT" ? Sylt(body, preferred) : Uslt(body, preferred);
            if (value is not null) (id == "SYLT" ? lyr : txt).Add(new Candidate($"id3:{id}", value));
        }
        // SYLT text comes before USLT text, so the synced lyrics are tried first.
        return ([.. lyr, .. txt], end);

        // At offset of the tag body (after any whole-tag unsynchronisation was undone).
        byte[] ReadTag(long offset, int count) =>
            whole is not null
                ? offset >= whole.Length ? [] : whole[(int)offset..(int)Math.Min(whole.Length, offset + count)]
                : offset >= size ? [] : src.Read(at + 10 + offset, count);
    }

    private static List<Candidate> FlacCandidates(RangedReader src, long at)
    {
        if (!Is(src.Read(at, 4), 0, "fLaC"u8)) return [];
        long box = at + 4;
        for (int blocks = 0; blocks < MaxSteps; blocks++)
        {
            byte[] header = src.Read(box, 4);
            if (header.Length < 4) return [];
            bool last = (header[0] & 0x80) != 0;
            int type = header[0] & 0x7F;
            long size = U24Be(header, 1);
            // Block type 4 is VORBIS_COMMENT. A type of 127 is invalid and ends the search.
            if (type == 4) return VorbisCommentFields(src, box + 4, size);
            if (last || type == 127) return [];
            box += 4 + size;
        }
        return [];
    }

    private static List<Candidate> VorbisCommentFields(RangedReader src, long at, long length)
    {
        var entries = new List<Candidate>();
        long end = at + length;

        byte[] intro = src.Read(at, 4);
        if (intro.Length < 4) return entries;
        // Skips the vendor string, whose length comes first.
        long pos = at + 4 + U32Le(intro, 0);

        intro = src.Read(pos, 4);
        if (intro.Length < 4) return entries;
        long count = U32Le(intro, 0);
        pos += 4;

        for (long i = 0; i < Math.Min(count, MaxSteps); i++)
        {
            byte[] size = src.Read(pos, 4);
            if (size.Length < 4) break;
            long fieldSize = U32Le(size, 0);
            long data = pos + 4;
            pos = data + fieldSize;
            // A field that runs past the block ends the loop, so a bad length cannot reach outside
            // the block.
            if (pos > end) break;

            // Only enough bytes to hold the longest key and its '=' are read before it is known
            // whether the field is lyrics.
            byte[] head = src.Read(data, (int)Math.Min(fieldSize, LongestKey));
            int equals = Array.IndexOf(head, (byte)'=');
            if (equals < 0) continue;
            string? key = LyricsKey(head.AsSpan(0, equals));
            if (key is null || fieldSize - equals - 1 > MaxText) continue;
            byte[] bytes = src.Read(data + equals + 1, (int)(fieldSize - equals - 1));
            entries.Add(new Candidate($"vorbis:{key}", Encoding.UTF8.GetString(bytes)));
        }
        return entries;
    }

    private static uint FourCc(ReadOnlySpan<byte> s) => BinaryPrimitives.ReadUInt32BigEndian(s);

    /// <summary>
    /// Boxes between <paramref name="start"/> and <paramref name="end"/> (or the
    /// end of the file).
    /// </summary>
    private static IEnumerable<(uint Type, long BodyAt, long End)> Boxes(RangedReader src, long start, long? end)
    {
        long pos = start;
        for (int steps = 0; steps < MaxSteps; steps++)
        {
            if (end is { } stop && pos + 8 > stop) yield break;
            byte[] header = src.Read(pos, 16);
            if (header.Length < 8) yield break;
            long size = U32Be(header, 0);
            uint type = (uint)U32Be(header, 4);
            int headerLength = 8;
            if (size == 1)
            {
                if (header.Length < 16) yield break;
                ulong large = BinaryPrimitives.ReadUInt64BigEndian(header.AsSpan(8));
                // Limits the 64-bit size so adding it to a position cannot overflow a long.
                if (large > 1UL << 62) yield break;
                size = (long)large;
                headerLength = 16;
            }
            else if (size == 0)
            {
                // A size of 0 means the box runs to the end of its parent, or to the end of the
                // file when there is no parent.
                long? to = end ?? src.Size;
                if (to is null) yield break;
                size = to.Value - pos;
            }
            if (size < headerLength) yield break;
            yield return (type, pos + headerLength, pos + size);
            pos += size;
        }
    }

    private static (long At, long End)? Child(RangedReader src, long start, long? end, uint type) =>
        Boxes(src, start, end) is var boxes
        && boxes.FirstOrDefault(b => b.Type == type) is var box && box != default
            ? (box.BodyAt, box.End)
            : null;

    private static List<Candidate> Mp4Candidates(RangedReader src)
    {
        if (Child(src, 0, src.Size, Moov) is not (long moovAt, long moovEnd)) return [];

        // The metadata sits either in the user data box ('udta/meta') or
        // directly in 'moov/meta'; the user data one is tried first.
        List<(long At, long End)?> candidates = [];
        if (Child(src, moovAt, moovEnd, Udta) is (long udtaAt, long udtaEnd))
            candidates.Add(Child(src, udtaAt, udtaEnd, Meta));
        candidates.Add(Child(src, moovAt, moovEnd, Meta));

        var found = new List<Candidate>();
        foreach (var candidate in candidates)
        {
            if (candidate is not (long metaAt, long metaEnd)) continue;
            // 'meta' is a full box: four bytes of version/flags, unless it already
            // opens with a 'hdlr' at that place (older layout).
            if (!Is(src.Read(metaAt + 4, 4), 0, "hdlr"u8)) metaAt += 4;
            if (Child(src, metaAt, metaEnd, Ilst) is not (long ilstAt, long ilstEnd)) continue;
            if (Child(src, ilstAt, ilstEnd, Lyr) is not (long lyrAt, long lyrEnd)) continue;
            // Several 'data' boxes all hold the lyric description.
            foreach (var (boxType, at, end) in Boxes(src, lyrAt, lyrEnd))
            {
                if (boxType != Data || end - at < 8 || end - at - 8 > MaxText) continue;
                byte[] head = src.Read(at, 8);
                if (head.Length < 8) break;
                // The data box starts with a version byte and a 24-bit type: 1 is UTF-8 and 2 is
                // UTF-16 big-endian.
                int type = U24Be(head, 1);
                byte[] bytes = src.Read(at + 8, (int)(end - at - 8));
                if (type == 1) found.Add(new Candidate("mp4:lyr", Encoding.UTF8.GetString(bytes)));
                else if (type == 2) found.Add(new Candidate("mp4:lyr", Encoding.BigEndianUnicode.GetString(bytes)));
            }
            if (found.Count > 0) return found;
        }
        return found;
    }

    private static List<Candidate> DsfCandidates(RangedReader src, string? preferred)
    {
        byte[] head = src.Read(0, 28);
        if (head.Length < 28) return [];
        ulong tagAt = BinaryPrimitives.ReadUInt64LittleEndian(head.AsSpan(20));
        // An offset of zero means the file has no metadata block.
        if (tagAt == 0 || tagAt > long.MaxValue) return [];
        if (src.Size is { } size && (long)tagAt >= size) return [];
        return Id3Candidates(src, (long)tagAt, preferred).Candidates;
    }

    /// <summary>
    /// An uncompressed AIFF, RIFF/WAVE or DSDIFF container: a 4-byte id, then
    /// a size of <paramref name="sizeLength"/> bytes, the tag being a chunk like any other.
    /// </summary>
    private static List<Candidate> ChunkId3(RangedReader src, long start, int sizeLength, bool bigEndian, string? preferred)
    {
        long pos = start;
        for (int steps = 0; steps < MaxSteps; steps++)
        {
            byte[] header = src.Read(pos, 4 + sizeLength);
            if (header.Length < 4 + sizeLength) return [];
            ulong size = sizeLength == 8
                ? (bigEndian ? BinaryPrimitives.ReadUInt64BigEndian(header.AsSpan(4)) : BinaryPrimitives.ReadUInt64LittleEndian(header.AsSpan(4)))
                : (bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(4)) : BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4)));
            long bodyAt = pos + 4 + sizeLength;

            // "ID3 " is the chunk id the world agrees on.
            if (AsciiUpper(header[0]) == 'I' && AsciiUpper(header[1]) == 'D' && header[2] == '3' && header[3] == ' ')
                return Id3Candidates(src, bodyAt, preferred).Candidates;
            // A 32-bit size of all ones cannot be walked past.
            if (sizeLength == 4 && size == uint.MaxValue) return [];
            if (size > 1UL << 62) return [];
            // WAVE pads odd-sized chunks to an even boundary.
            pos = bodyAt + (long)size + ((long)size & 1);
        }
        return [];
    }

    private static List<Candidate> ApeCandidates(RangedReader src)
    {
        var found = new List<Candidate>();
        if (src.Size is not { } size || size < 32) return found;
        long at = size;
        // An ID3v1 tag takes the last 128 bytes, and the APE footer sits just before it.
        if (at >= 128 && Is(src.Read(at - 128, 3), 0, "TAG"u8)) at -= 128;
        byte[] footer = src.Read(at - 32, 32);
        if (footer.Length < 32 || !Is(footer, 0, "APETAGEX"u8)) return found;
        long tagSize = U32Le(footer, 12);
        long itemCount = U32Le(footer, 16);
        // The APE tag size counts the items and the footer, but not a header.
        if (tagSize < 32 || tagSize > at) return found;
        long pos = at - tagSize;
        long end = at - 32;

        for (long i = 0; i < Math.Min(itemCount, MaxSteps); i++)
        {
            byte[] item = src.Read(pos, 264);
            if (item.Length < 9) break;
            long valueSize = U32Le(item, 0);
            long flags = U32Le(item, 4);
            int nul = Array.IndexOf(item, (byte)0, 8);
            if (nul < 0) break;
            long valueAt = pos + nul + 1;
            pos = valueAt + valueSize;
            if (pos > end) break;
            string? key = LyricsKey(item.AsSpan(8, nul - 8));
            // Bits 1 and 2 give the item type. Only 0, UTF-8 text, is kept.
            if (key is null || ((flags >> 1) & 3) != 0 || valueSize > MaxText) continue;
            found.Add(new Candidate($"ape:{key}", Encoding.UTF8.GetString(src.Read(valueAt, (int)valueSize))));
        }
        return found;
    }

    private static readonly string[] LyricsKeys =
        ["LYRICS", "UNSYNCEDLYRICS", "UNSYNCED LYRICS", "SYNCEDLYRICS", "SYNCED LYRICS"];
    private static readonly int LongestKey = LyricsKeys.Max(k => k.Length) + 1;

    /// <summary>Magic at the start of a file that carries an APE tag of its own.</summary>
    private static readonly byte[][] ApeTailMagic = ["MAC "u8.ToArray(), "wvpk"u8.ToArray(), "TTA1"u8.ToArray(), "MPCK"u8.ToArray(), "MP+"u8.ToArray()];
    private static readonly uint Moov = FourCc("moov"u8), Udta = FourCc("udta"u8), Meta = FourCc("meta"u8);
    private static readonly uint Ilst = FourCc("ilst"u8);
    private static readonly uint Lyr = FourCc([0xA9, 0x6C, 0x79, 0x72]); // "©lyr"
    private static readonly uint Data = FourCc("data"u8);

    private static string? LyricsKey(ReadOnlySpan<byte> name)
    {
        foreach (byte b in name) if (b >= 0x80) return null;
        string key = Encoding.ASCII.GetString(name).ToUpperInvariant();
        return LyricsKeys.Contains(key) ? key : null;
    }

    private static int AsciiUpper(byte b) => b is >= (byte)'a' and <= (byte)'z' ? b - 32 : b;

    private static bool Is(byte[] data, int at, ReadOnlySpan<byte> magic) =>
        data.Length >= at + magic.Length && data.AsSpan(at, magic.Length).SequenceEqual(magic);

    private static byte[] Skip(byte[] data, int count) => count < data.Length ? data[count..] : [];

    private static int U24Be(byte[] b, int i) => (b[i] << 16) | (b[i + 1] << 8) | b[i + 2];

    private static long U32Be(byte[] b, int i) => BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(i));

    private static long U32Le(byte[] b, int i) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(i));

    private static long Syncsafe(byte[] b, int i) =>
        (long)b[i] << 21 | (long)b[i + 1] << 14 | (long)b[i + 2] << 7 | b[i + 3];
}
