/*
 * Reads ASS subtitle scripts as raw bytes, finds the font attachments in the [fonts] section, and
 * decodes each attachment's payload lines with the ASS "64-base" encoding. Both script-level entry
 * points split on LF and track whether they are inside [fonts]. They buffer the lines that follow
 * each fontname: line until a Flush, which runs at the next section header, name line, blank line
 * or end of input. Flush decodes the payload, checks it with NeedsRepair and passes broken fonts
 * to StripHinting, which rebuilds the sfnt without its bytecode tables. SanitizeScript re-encodes
 * the result with EncodeLines into a new script; ExtractFonts returns the decoded bytes instead.
 */
using System.Buffers.Binary;
using System.Numerics;
using System.Text;

namespace FenleNo.Core.Media.Subtitles;

/// <summary>
/// Repairs fonts embedded in ASS subtitle scripts whose TrueType hinting is incomplete:
/// a `prep` program is present while the `fpgm` or `cvt ` table it depends on is missing.
///
/// Such fonts have their bytecode tables (prep, fpgm, cvt) dropped and the instructions of
/// simple glyphs zeroed; outlines and all other tables are kept. A font that already carries
/// all three tables, or no prep at all, is left as it is.
/// </summary>
public static class AssFontSanitizer
{
    /// <summary>
    /// Lowercased header names. Payload text can start with '[' and end with ']', since both are in
    /// the '!'..'`' alphabet, so a bracketed line is only a section header when it equals one of
    /// these names, ignoring ASCII case.
    /// </summary>
    static readonly string[] SectionNames =
        ["[script info]", "[v4 styles]", "[v4+ styles]", "[events]", "[fonts]",
         "[graphics]", "[aegisub project garbage]", "[aegisub extradata]"];

    /// <summary>
    /// Repaired is true when Data is the output of StripHinting rather than the bytes as decoded.
    /// </summary>
    public sealed record EmbeddedFont(string Name, byte[] Data, bool Repaired);

    #region ASS script level

    /// <summary>
    /// Returns this script with every broken font attachment re-encoded in place
    /// (same name line and line endings), or null when there is nothing to repair.
    /// The input array is never modified.
    /// </summary>
    public static byte[]? SanitizeScript(byte[] data)
    {
        if (data.Length == 0) return null;
        var lines = Lines(data);
        var output = new List<byte[]>(lines.Count);
        // Raw segments keep their CR, so an attachment that is not repaired is written back byte
        // for byte.
        var pendingPayload = new List<ArraySegment<byte>>();
        var pendingIsFont = false;
        var inFonts = false;
        var repaired = 0;
        // Keep the document's line endings: CR when any line carries one.
        var terminator = lines.Any(EndsWithCr) ? new byte[] { 13 } : [];

        foreach (var raw in lines)
        {
            var line = StripCrSegment(raw);
            if (IsSectionHeader(line))
            {
                Flush();
                inFonts = MatchesAscii(line, "[fonts]");
                // The line is copied with its CR. Entries are rejoined with LF at the end, so
                // lines that are not touched keep their original endings.
                output.Add(raw.ToArray());
                continue;
            }
            if (!inFonts) { output.Add(raw.ToArray()); continue; }

            if (HasAsciiPrefix(line, "fontname:"))
            {
                // Every fontname: line opens a new attachment; flush the previous one first.
                Flush();
                pendingIsFont = true;
                output.Add(raw.ToArray());
            }
            else if (pendingIsFont && line.Count > 0)
            {
                pendingPayload.Add(raw);
            }
            else
            {
                // A blank line, or a non-name line when no attachment is pending, closes any
                // pending attachment before being copied unchanged.
                Flush();
                output.Add(raw.ToArray());
            }
        }
        // Handles an attachment that runs to the end of the input.
        Flush();

        // This counts attachments whose repair was attempted. An attachment that StripHinting
        // could not parse, and whose lines were removed, also makes the result non-null.
        if (repaired == 0) return null;

        var result = new List<byte>(data.Length);
        for (var i = 0; i < output.Count; i++)
        {
            // Entries are joined with LF but no LF is appended. Lines returns an empty final
            // segment when the input ends with LF, so "a\nb\n" splits into "a", "b", "" and
            // rejoins as "a\nb\n".
            if (i > 0) result.Add((byte)'\n');
            result.AddRange(output[i]);
        }
        return result.ToArray();

        void Flush()
        {
            if (!pendingIsFont)
            {
                foreach (var p in pendingPayload) output.Add(p.ToArray());
                pendingPayload.Clear();
                return;
            }
            pendingIsFont = false;

            // CRs are stripped first; Decode also skips any byte outside '!'..'`'.
            var decoded = Decode(Concat(pendingPayload.Select(StripCr)));

            if (decoded is not null && NeedsRepair(decoded))
            {
                repaired++;
                var fixedFont = StripHinting(decoded);
                if (fixedFont is not null)
                {
                    // The terminator is CR or nothing, so after the LF join the new lines match
                    // the document's CRLF or LF style.
                    foreach (var encoded in EncodeLines(fixedFont))
                        output.Add([.. encoded, .. terminator]);
                    // keeps the name heading; encoded payload follows
                }
                else
                {
                    // Nothing usable left — drop the name line as well.
                    output.RemoveAt(output.Count - 1);
                }
            }
            else
            {
                // The font could not be decoded or is already complete, so the original raw lines
                // are restored exactly.
                foreach (var p in pendingPayload) output.Add(p.ToArray());
            }
            pendingPayload.Clear();
        }
    }

    /// <summary>All attachments as named bytes, broken ones already repaired.</summary>
    public static List<EmbeddedFont> ExtractFonts(byte[] data)
    {
        var fonts = new List<EmbeddedFont>();
        if (data.Length == 0) return fonts;

        var inFonts = false;
        string? pendingName = null;
        var pendingPayload = new List<byte[]>();

        void Flush()
        {
            // The name is read and cleared before anything else, so every return path leaves the
            // state reset for the next attachment.
            var n = pendingName;
            pendingName = null;
            if (n is null) { pendingPayload.Clear(); return; }

            var decoded = Decode(Concat(pendingPayload));
            pendingPayload.Clear();
            if (decoded is null) return;

            // A broken font that StripHinting cannot parse is left out rather than returned
            // unrepaired.
            if (!NeedsRepair(decoded))
                fonts.Add(new EmbeddedFont(n, decoded, false));
            else if (StripHinting(decoded) is { } fixedFont)
                fonts.Add(new EmbeddedFont(n, fixedFont, true));
        }

        foreach (var raw in Lines(data))
        {
            var line = StripCrSegment(raw);
            if (IsSectionHeader(line)) { Flush(); inFonts = MatchesAscii(line, "[fonts]"); continue; }
            if (!inFonts) continue;

            if (HasAsciiPrefix(line, "fontname:"))
            {
                Flush();
                // The name is the text after the 9-byte "fontname:" prefix, decoded as UTF-8 and
                // trimmed: "fontname: Foo_0.ttf" gives "Foo_0.ttf".
                pendingName = Encoding.UTF8.GetString(line.Array!, line.Offset + 9, line.Count - 9).Trim();
            }
            else if (pendingName is not null && line.Count > 0)
                pendingPayload.Add(StripCr(raw));
            else
                Flush();
        }
        Flush();
        return fonts;
    }

    /// <summary>LF-exclusive split; the final element is the unterminated remainder.</summary>
    static List<ArraySegment<byte>> Lines(byte[] data)
    {
        var result = new List<ArraySegment<byte>>();
        var start = 0;
        for (var i = 0; i < data.Length; i++)
        {
            if (data[i] != (byte)'\n') continue;
            // Segments share the input array and exclude the LF. "a\r\nb" yields "a\r" and "b".
            result.Add(new ArraySegment<byte>(data, start, i - start));
            start = i + 1;
        }
        result.Add(new ArraySegment<byte>(data, start, data.Length - start));
        return result;
    }

    /// <summary>True when the script contains a [fonts] section header.</summary>
    public static bool HasEmbeddedFonts(byte[] data)
    {
        var start = 0;
        // The loop runs up to and including data.Length, so an unterminated last line is checked
        // too. Only a line equal to "[fonts]", ignoring ASCII case and one trailing CR, matches;
        // surrounding spaces prevent a match.
        for (var i = 0; i <= data.Length; i++)
        {
            if (i == data.Length || data[i] == '\n')
            {
                var line = StripCrSegment(new ArraySegment<byte>(data, start, i - start));
                if (MatchesAscii(line, "[fonts]")) return true;
                start = i + 1;
            }
        }
        return false;
    }

    /// <summary>
    /// The list pattern is a quick check on the first and last bytes before the names are compared.
    /// </summary>
    static bool IsSectionHeader(ArraySegment<byte> line)
        => line is [(byte)'[', .., (byte)']']
        && SectionNames.Any(name => MatchesAscii(line, name));

    static bool EndsWithCr(ArraySegment<byte> line) => line.Count > 0 && line[^1] == '\r';

    static ArraySegment<byte> StripCrSegment(ArraySegment<byte> line)
        => EndsWithCr(line) ? line[..^1] : line;

    static byte[] StripCr(ArraySegment<byte> line) => StripCrSegment(line).ToArray();

    static byte[] Concat(IEnumerable<byte[]> parts)
    {
        var list = parts.ToList();
        var dest = new byte[list.Sum(p => p.Length)];
        var at = 0;
        foreach (var p in list)
        {
            p.CopyTo(dest, at);
            at += p.Length;
        }
        return dest;
    }

    /// <summary>
    /// Only A–Z are folded; other bytes, including non-ASCII ones, are compared as they are.
    /// </summary>
    static byte LowerAscii(byte b) => b is >= (byte)'A' and <= (byte)'Z' ? (byte)(b + 32) : b;

    /// <summary>
    /// lowercased must be lowercase ASCII. MatchesAscii needs an equal length, while HasAsciiPrefix
    /// below accepts longer lines.
    /// </summary>
    static bool MatchesAscii(ArraySegment<byte> line, string lowercased)
    {
        if (line.Count != lowercased.Length) return false;
        for (var i = 0; i < lowercased.Length; i++)
            if (LowerAscii(line[i]) != (byte)lowercased[i]) return false;
        return true;
    }

    static bool HasAsciiPrefix(ArraySegment<byte> line, string lowercased)
    {
        if (line.Count < lowercased.Length) return false;
        for (var i = 0; i < lowercased.Length; i++)
            if (LowerAscii(line[i]) != (byte)lowercased[i]) return false;
        return true;
    }

    #endregion

    #region TrueType level

    /// <summary>
    /// True when `font` carries a prep table but lacks fpgm or cvt.
    /// Input without a readable table directory returns false.
    /// </summary>
    public static bool NeedsRepair(byte[] font)
    {
        var tags = TableTags(font);
        // TableTags returns an empty set when the header or directory cannot be read.
        if (tags.Count == 0) return false;                               // not a sfnt we can parse
        if (!tags.Contains("prep")) return false;                        // no bytecode at all
        return !tags.Contains("fpgm") || !tags.Contains("cvt ");
    }

    /// <summary>
    /// Drops fpgm/prep/cvt, zeroes the instructions of simple glyphs in glyf and rebuilds
    /// the table directory. Returns null when the font cannot be parsed.
    /// </summary>
    public static byte[]? StripHinting(byte[] font)
    {
        // The sfnt header is 12 bytes, with numTables at offset 4, followed by 16-byte directory
        // records holding tag, checksum, offset and length.
        if (font.Length < 12) return null;
        var numTables = Be16(font, 4);
        if (numTables == 0 || font.Length < 12 + numTables * 16) return null;

        var entries = new List<TableEntry>(numTables);
        for (var i = 0; i < numTables; i++)
        {
            var at = 12 + i * 16;
            var tag = Tag(font, at);
            var checksum = Be32(font, at + 4);
            var offset = Be32(font, at + 8);
            var length = Be32(font, at + 12);
            // The sum is computed in long so that a huge offset or length cannot wrap past the
            // bounds check.
            if ((long)offset + length > font.Length) return null;
            entries.Add(new TableEntry(tag, checksum, (int)offset, (int)length));
        }

        // Range slicing copies each table, so the zeroing below never touches the input array. If
        // a tag appears twice, the later entry wins.
        var kept = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        foreach (var e in entries)
            if (e.Tag is not ("prep" or "fpgm" or "cvt "))
                kept[e.Tag] = font[e.Offset..(e.Offset + e.Length)];
        // A font made only of bytecode tables has nothing left to rebuild.
        if (kept.Count == 0) return null;

        if (kept.TryGetValue("glyf", out var glyf)
            && Find(entries, "head") is { } head
            && Find(entries, "maxp") is { } maxp
            && Find(entries, "loca") is { } loca)
        {
            // indexToLocFormat at head offset 50 is 1 for 32-bit loca entries. Otherwise the
            // entries are 16-bit values stored halved, hence the *2 below. numGlyphs sits at maxp
            // offset 4.
            var longLoca = Be16(font, head.Offset + 50) == 1;
            var numGlyphs = Be16(font, maxp.Offset + 4);
            // There is one more offset than there are glyphs; glyph g spans offsets g to g+1. Be16
            // returns 0 for reads past the end, so a truncated maxp gives zero glyphs.
            var glyphOffsets = new int[numGlyphs + 1];
            for (var g = 0; g <= numGlyphs; g++)
            {
                var at = loca.Offset + (longLoca ? g * 4 : g * 2);
                if (at + (longLoca ? 4 : 2) > font.Length) return null;
                glyphOffsets[g] = longLoca ? (int)Be32(font, at) : Be16(font, at) * 2;
            }

            for (var g = 0; g < numGlyphs; g++)
            {
                var begin = glyphOffsets[g];
                var end = glyphOffsets[g + 1];
                // Skips empty glyphs (end equal to begin), spans outside glyf, and spans shorter
                // than the 10-byte glyph header.
                if (begin < 0 || end <= begin || end > glyf.Length || end - begin < 10) continue;
                // numberOfContours is signed; a negative value marks a composite glyph, whose
                // instructions stay as they are.
                var contours = (short)Be16(glyf, begin);
                if (contours <= 0) continue;                     // simple glyphs only
                // The instruction length follows the 10-byte header and one 16-bit end point per
                // contour. With begin 100 and 2 contours, it sits at 114 and the instructions
                // start at 116.
                var iaddr = begin + 10 + 2 * contours;
                if (iaddr + 2 > end) continue;
                var length = Be16(glyf, iaddr);
                // Zeroing in place, with the length field kept, leaves every glyph size and loca
                // offset valid.
                if (length != 0 && iaddr + 2 + length <= end)
                    Array.Clear(glyf, iaddr + 2, length);
            }
            kept["glyf"] = glyf;
        }

        // Tables are written in ordinal tag order. searchRange is the largest power of two no
        // greater than the count: for 10 tables it is 8, giving 128, 3 and 160-128=32 for the next
        // three header fields.
        var tags = kept.Keys.OrderBy(t => t, StringComparer.Ordinal).ToList();
        var searchRange = 1;
        while (searchRange * 2 <= tags.Count) searchRange *= 2;

        var header = new List<byte>();
        // The 4-byte sfnt version is carried over from the input.
        header.AddRange(font[..4]);
        header.AddRange(Be16Bytes((ushort)tags.Count));
        header.AddRange(Be16Bytes((ushort)(searchRange * 16)));
        header.AddRange(Be16Bytes((ushort)BitOperations.TrailingZeroCount(searchRange)));
        header.AddRange(Be16Bytes((ushort)(tags.Count * 16 - searchRange * 16)));

        var directory = new List<byte>();
        var payload = new List<byte>();
        var dataStart = 12 + tags.Count * 16;
        foreach (var tag in tags)
        {
            var data = kept[tag];
            var original = Find(entries, tag);
            directory.AddRange(Encoding.ASCII.GetBytes(tag));
            // The checksum is copied from the input directory entry for the same tag.
            directory.AddRange(Be32Bytes(original?.Checksum ?? 0));
            // Offsets start right after the new directory and advance by the padded payload size.
            directory.AddRange(Be32Bytes((uint)(dataStart + payload.Count)));
            directory.AddRange(Be32Bytes((uint)data.Length));
            payload.AddRange(data);
            // Pads each table to a 4-byte boundary: a length of 13 adds 3 zero bytes, and a length
            // of 16 adds none.
            payload.AddRange(new byte[(4 - data.Length % 4) % 4]);
        }

        return [.. header, .. directory, .. payload];
    }

    static TableEntry? Find(List<TableEntry> entries, string tag)
    {
        foreach (var e in entries) if (e.Tag == tag) return e;
        return null;
    }

    static HashSet<string> TableTags(byte[] font)
    {
        var tags = new HashSet<string>(StringComparer.Ordinal);
        if (font.Length < 12) return tags;
        var numTables = Be16(font, 4);
        // A count of 512 or more is treated as unreadable, like a header that is too short.
        if (numTables == 0 || numTables >= 512 || font.Length < 12 + numTables * 16) return tags;
        for (var i = 0; i < numTables; i++) tags.Add(Tag(font, 12 + i * 16));
        return tags;
    }

    /// <summary>
    /// Tags are 4 ASCII bytes, so "cvt " keeps its trailing space.
    /// </summary>
    static string Tag(byte[] font, int offset) => Encoding.ASCII.GetString(font, offset, 4);

    #endregion

    #region ASS base64 ("64-base encoding": 3 bytes -> 4 chars of value + 33, no padding)

    /// <summary>
    /// Each byte from '!' to '`' carries a 6-bit value (byte minus 33); other bytes, such as CR or
    /// spaces, are skipped. Four values give three bytes, so "!!!!" decodes to three zero bytes. A
    /// leftover group of 3 gives 2 bytes, a group of 2 gives 1 byte, and a single leftover value is
    /// dropped. Returns null when nothing decodes.
    /// </summary>
    public static byte[]? Decode(byte[] encoded)
    {
        var output = new List<byte>(encoded.Length / 4 * 3);
        Span<byte> quad = stackalloc byte[4];
        var count = 0;
        foreach (var b in encoded)
        {
            if (b is < (byte)'!' or > (byte)'`') continue;
            quad[count++] = (byte)(b - '!');
            if (count < 4) continue;
            output.Add((byte)((quad[0] << 2) | (quad[1] >> 4)));
            output.Add((byte)(((quad[1] & 0xF) << 4) | (quad[2] >> 2)));
            output.Add((byte)(((quad[2] & 0x3) << 6) | quad[3]));
            count = 0;
        }
        if (count == 3)
        {
            output.Add((byte)((quad[0] << 2) | (quad[1] >> 4)));
            output.Add((byte)(((quad[1] & 0xF) << 4) | (quad[2] >> 2)));
        }
        else if (count == 2)
        {
            output.Add((byte)((quad[0] << 2) | (quad[1] >> 4)));
        }
        return output.Count == 0 ? null : output.ToArray();
    }

    /// <summary>Re-encodes `font` into ≤ lineLength character lines, ready to stand where consumed lines were.</summary>
    public static List<byte[]> EncodeLines(byte[] font, int lineLength = 80)
    {
        // Each 3-byte group becomes four 6-bit values. A 2-byte tail becomes 3 values and a 1-byte
        // tail 2, matching the partial groups Decode accepts; a 4-byte font therefore gives 4 + 2
        // = 6 characters.
        var encoded = new List<byte>(font.Length / 3 * 4 + 4);
        var i = 0;
        for (; i + 3 <= font.Length; i += 3)
        {
            byte a = font[i], b = font[i + 1], c = font[i + 2];
            encoded.Add((byte)(a >> 2));
            encoded.Add((byte)(((a & 0x3) << 4) | (b >> 4)));
            encoded.Add((byte)(((b & 0xF) << 2) | (c >> 6)));
            encoded.Add((byte)(c & 0x3F));
        }
        if (font.Length - i == 2)
        {
            byte a = font[i], b = font[i + 1];
            encoded.Add((byte)(a >> 2));
            encoded.Add((byte)(((a & 0x3) << 4) | (b >> 4)));
            encoded.Add((byte)((b & 0xF) << 2));
        }
        else if (font.Length - i == 1)
        {
            byte a = font[i];
            encoded.Add((byte)(a >> 2));
            encoded.Add((byte)((a & 0x3) << 4));
        }

        var lines = new List<byte[]>();
        var line = new List<byte>(lineLength);
        foreach (var ch in encoded)
        {
            // Adding 33 maps 0..63 onto '!'..'`'. Lines are cut every lineLength characters, the
            // last may be shorter, and an empty font gives no lines.
            line.Add((byte)(ch + '!'));
            if (line.Count < lineLength) continue;
            lines.Add(line.ToArray());
            line.Clear();
        }
        if (line.Count > 0) lines.Add(line.ToArray());
        return lines;
    }

    #endregion

    #region big-endian helpers

    /// <summary>
    /// Reads past the end yield 0 instead of throwing, which the header and glyph parsing above
    /// rely on for truncated tables.
    /// </summary>
    static ushort Be16(byte[] b, int i) => i + 2 > b.Length ? (ushort)0 : (ushort)((b[i] << 8) | b[i + 1]);
    static uint Be32(byte[] b, int i)
        => i + 4 > b.Length ? 0u : ((uint)b[i] << 24) | ((uint)b[i + 1] << 16) | ((uint)b[i + 2] << 8) | b[i + 3];
    static byte[] Be16Bytes(ushort v) => [(byte)(v >> 8), (byte)v];
    static byte[] Be32Bytes(uint v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];

    /// <summary>
    /// Offset and Length are the directory values cast to int after StripHinting's bounds check.
    /// </summary>
    readonly record struct TableEntry(string Tag, uint Checksum, int Offset, int Length);

    #endregion
}
