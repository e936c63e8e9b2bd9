/*
 * Recovers a readable color-profile name from raw JPEG bytes without using a decoder.
 * ExtractJpegIccProfile walks the marker segments from the start of the file up to the first scan
 * or end marker. For each ICC-tagged APP2 segment it keeps the payload, keyed by the segment's
 * sequence byte, and then joins the payloads in ascending sequence order. IccDescription then
 * finds the 'desc' entry in that profile's tag table and decodes its text. IccProfileName chains
 * the two steps, and a bad length or offset ends the walk or yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#nullable enable

namespace FenleNo.Core.Services
{
    /// <summary>从 JPEG APP2 segment 提取 ICC profile 名称。</summary>
    public static partial class ExifReader
    {
        /// <summary>JPEG 内嵌 ICC profile 的描述名;没有则返回 null。</summary>
        private static string? IccProfileName(byte[] bytes)
        {
            // A null from extraction means no ICC segment was collected, so the tag table is never
            // parsed.
            var profile = ExtractJpegIccProfile(bytes);
            return profile is null ? null : IccDescription(profile);
        }

        /// <summary>收集以 `ICC_PROFILE\0` + 序号 + 总段数开头的 APP2 segment,按序号拼接成完整 profile。</summary>
        private static byte[]? ExtractJpegIccProfile(byte[] bytes)
        {
            // Only data starting with the SOI marker is walked; four bytes is the least that holds
            // SOI plus one marker pair.
            if (bytes.Length < 4 || bytes[0] != 0xFF || bytes[1] != 0xD8)
                return null; // 无 FFD8 开头

            ReadOnlySpan<byte> iccHeader = "ICC_PROFILE\0"u8;
            // Keys are sequence bytes, so the later concatenation follows ascending order even if
            // segments appear out of order; a repeated sequence byte keeps the last segment seen.
            var segments = new SortedDictionary<int, byte[]>();
            int pos = 2;

            // Each pass needs the marker pair plus a two-byte length; a non-0xFF byte or running
            // out of data ends the walk but keeps any ICC chunks already collected.
            while (pos + 4 <= bytes.Length)
            {
                if (bytes[pos] != 0xFF)
                    break;

                byte marker = bytes[pos + 1];

                // RST0-RST7(0xD0-0xD7) + SOI(0xD8) 是独立 2 字节标记, 没有长度字段。
                bool isStandalone = marker is >= 0xD0 and <= 0xD7 or 0xD8
                    || marker == 0x01; // TEM
                if (isStandalone)
                {
                    pos += 2;
                    continue;
                }

                // Header segments precede the scan data, so the walk stops at SOS or EOI.
                if (marker == 0xDA || marker == 0xD9) // SOS / EOI
                    break;

                // The big-endian length counts its own two bytes but not the marker: len 16 at pos
                // 2 spans bytes 2..19, so at least 20 bytes are required.
                int len = (bytes[pos + 2] << 8) | bytes[pos + 3];
                if (len < 2 || pos + 2 + len > bytes.Length)
                    break;

                // dataStart skips the marker and length bytes; dataLen excludes the two length
                // bytes.
                int dataStart = pos + 4, dataLen = len - 2;

                // APP2 且以 ICC_PROFILE 开头的 segment(序号 + 总段数)
                if (marker == 0xE2 && dataLen > iccHeader.Length + 2 && bytes.AsSpan(dataStart, iccHeader.Length).SequenceEqual(iccHeader))
                {
                    // The byte after the 12-byte header is the sequence number; the total-count
                    // byte after it is skipped and never checked.
                    byte seq = bytes[dataStart + iccHeader.Length]; // sequence number
                    // The payload starts 14 bytes into the segment data: header, sequence byte and
                    // count byte.
                    int off = dataStart + iccHeader.Length + 2; // 序号 + 总段数
                    int payLen = dataLen - iccHeader.Length - 2;
                    if (payLen > 0)
                        segments[seq] = bytes.AsSpan(off, payLen).ToArray();
                }

                // Moves past the 2 marker bytes and the counted length to the next marker.
                pos += 2 + len;
            }

            if (segments.Count == 0)
                return null;

            // Allocates once for the summed payload sizes, then copies the chunks in key order.
            var profile = new byte[segments.Values.Sum(s => s.Length)];
            int dst = 0;
            foreach (var seg in segments.Values)
            {
                seg.CopyTo(profile, dst);
                dst += seg.Length;
            }

            return profile;
        }

        /// <summary>ICC header 固定 128 字节, tag 表从偏移 128 开始: count(4,BE) + N 个 12 字节 entry (sig 4, offset 4, size 4)。'desc' 类型读 ASCII 文本,'mluc' 读第一条 UTF-16BE 记录。按签名定位,不依赖 tag 的排列顺序。</summary>
        private static string? IccDescription(byte[] profile)
        {
            const int headerSize = 128;
            const int descTag = 0x64657363; // 'desc'
            const int mlucTag = 0x6D6C7563; // 'mluc'
            // Needs room for the header plus the four-byte tag count.
            if (profile.Length < headerSize + 4)
                return null;

            int tagCount = BigEndian32(profile, headerSize);
            // The count can come out negative when its top bit is set; the 1024 cap bounds the
            // loop.
            if (tagCount is <= 0 or > 1024) // tag 数量的防御上限
                return null;

            for (int i = 0; i < tagCount; i++)
            {
                // Entries are 12 bytes each after the count, so entry 2 starts at 128 + 4 + 24 =
                // 156; a table cut short returns null.
                int entry = headerSize + 4 + i * 12;
                if (entry + 12 > profile.Length)
                    return null;

                if (BigEndian32(profile, entry) != descTag)
                    continue;

                int offset = BigEndian32(profile, entry + 4);
                int size = BigEndian32(profile, entry + 8);
                // Rejects negative offsets, bodies under 12 bytes and bodies past the end; a bad
                // first 'desc' entry ends the search instead of scanning on.
                if (offset < 0 || size < 12 || offset + size > profile.Length)
                    return null;

                // The first four bytes of the tag body name its type, which picks the text
                // decoding.
                int type = BigEndian32(profile, offset);
                if (type == descTag)
                {
                    // v2 textDescription: offset 8 是长度(含 NUL), +12 起为 ASCII
                    int descLen = BigEndian32(profile, offset + 8);
                    // descLen counts the trailing NUL, so 10 means nine ASCII characters; a value
                    // of 1 or less leaves nothing to show.
                    if (descLen <= 1 || offset + 12 + descLen > profile.Length)
                        return null;
                    return Clean(Encoding.ASCII.GetString(profile, offset + 12, descLen - 1));
                }
                if (type == mlucTag)
                {
                    // multiLocalizedUnicode, 取第一条记录: +8 是记录数, +20 是长度, +24 是偏移(偏移相对 tag 起点)
                    if (BigEndian32(profile, offset + 8) < 1)
                        return null;
                    int len = BigEndian32(profile, offset + 20);
                    int off2 = BigEndian32(profile, offset + 24);
                    // The record offset is measured from the start of the tag body, so the text
                    // starts at offset + off2.
                    if (len <= 0 || offset + off2 + len > profile.Length)
                        return null;
                    return Clean(Encoding.BigEndianUnicode.GetString(profile, offset + off2, len));
                }
                // Only the first 'desc' entry is examined; any other type ends the search with
                // null.
                return null; // 其他类型不解析
            }
            return null;
        }

        /// <summary>
        /// Reads the most significant byte first: 00 00 00 0A gives 10, and a leading byte of 0x80
        /// or above gives a negative int.
        /// </summary>
        private static int BigEndian32(byte[] bytes, int offset)
            => (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];

        private static string? Clean(string value)
        {
            // NUL padding is stripped before whitespace so fixed-width fields shrink to their
            // content; an all-padding value becomes null.
            var v = value.TrimEnd('\0').Trim();
            return v.Length > 0 ? v : null;
        }
    }
}
