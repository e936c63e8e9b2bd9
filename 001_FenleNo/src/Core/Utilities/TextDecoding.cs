using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FenleNo.Core.Utilities
{
    // Decodes text files for the text viewer: a byte-order mark, a user-chosen encoding,
    // BOM-less UTF-16 and UTF-8 are tried first, then the legacy code pages of the common
    // CJK and Western locales are scored against each other. Returns null when nothing
    // decodes.
    public static class TextDecoding
    {
        public readonly record struct Option(string Key, string Name, int CodePage);

        // Key "auto" is the locale-aware detection mode; every other key is a specific
        // Encoding.GetEncoding(codePage) choice. Order is the menu order.
        public static readonly IReadOnlyList<Option> Options = new[]
        {
            new Option("auto", "Auto", 0),
            new Option("utf8", "UTF-8", 65001),
            new Option("gb18030", "GB18030", 54936),
            new Option("gbk", "GBK", 936),
            new Option("big5", "Big5", 950),
            new Option("shiftjis", "Shift-JIS", 932),
            new Option("eucjp", "EUC-JP", 20932),
            new Option("euckr", "EUC-KR", 51949),
            new Option("latin1", "ISO-8859-1", 28591),
            new Option("cp1252", "Windows-1252", 1252),
            new Option("ascii", "ASCII", 20127),
            new Option("utf16le", "UTF-16 LE", 1200),
            new Option("utf16be", "UTF-16 BE", 1201),
        };

        // Candidate code pages for auto-detection without a BOM, in locale-likelihood order.
        // Many byte sequences decode in nearly every legacy code page, so the candidates
        // are ranked by a detection score, not simply accepted in order.
        private static readonly int[] DetectionCandidates =
            { 54936, 950, 932, 51949, 20932, 1252, 28591 };

        private static bool _providerRegistered;

        public static void EnsureProvider()
        {
            // The flag is not synchronized; two first calls on different threads may both
            // register, which this relies on being harmless.
            if (_providerRegistered) return;
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _providerRegistered = true;
        }

        /// <summary>
        /// Option is a struct, so FirstOrDefault yields a default value with a null Key when no key
        /// matches; the pattern turns that into null.
        /// </summary>
        public static Option? FindOption(string key) =>
            Options.FirstOrDefault(o => o.Key == key) is { Key: not null } found ? found : null;

        /// <summary>
        /// An unknown key gives a default Option whose Name is null, so the key itself is shown
        /// instead.
        /// </summary>
        public static string DisplayName(string key) =>
            Options.FirstOrDefault(o => o.Key == key).Name ?? key;

        public readonly record struct Result(string Text, string EncodingKey, bool Sanitized);

        // Detection: a byte-order mark wins outright; then a user-chosen encoding is tried,
        // strictly and then sanitized; then UTF-16 without a BOM, then UTF-8 (also with a
        // cut-off trailing sequence removed), then a score-ranked multi-encoding decode.
        public static Result? Decode(ReadOnlySpan<byte> data, string preferredKey = null)
        {
            EnsureProvider();
            // A BOM is final: if its body fails to decode, the result is null here and no later
            // step runs, because DecodeWithBom returns null and detection continues only when no
            // BOM matched.
            if (DecodeWithBom(data) is { } withBom) return withBom;
            if (preferredKey is not null && preferredKey != "auto" &&
                FindOption(preferredKey) is { } given)
            {
                // A user choice is honoured even when sanitized, so a wrong pick shows replacement
                // marks rather than falling through to detection.
                if (TryDecode(data, given.CodePage, strict: true) is { } clean)
                    return new Result(clean, given.Key, false);
                if (TryDecode(data, given.CodePage, strict: false) is { } sanitized)
                    return new Result(sanitized, given.Key, true);
            }
            // UTF-16 without a BOM is checked before UTF-8: its zero bytes are valid UTF-8, so
            // mostly-ASCII UTF-16 would otherwise decode as UTF-8 with a NUL after each character.
            var utf16 = DetectUtf16WithoutBom(data);
            if (utf16 is { })
            {
                // DetectUtf16WithoutBom returns only "utf16le", "utf16be" or null, so any non-null
                // other than LE is BE.
                int cp = utf16 == "utf16le" ? 1200 : 1201;
                if (TryDecode(data, cp, strict: true) is { } wide)
                    return new Result(wide, utf16, false);
            }
            if (TryDecode(data, 65001, strict: true) is { } utf8Clean)
                return new Result(utf8Clean, "utf8", false);
            // Bytes cut mid-character at a chunk boundary: re-check without the tail.
            var trimmed = TrimToUtf8Boundary(data);
            // Only retried when trimming removed something; otherwise the strict decode above
            // already failed on the same bytes.
            if (trimmed.Length != data.Length &&
                TryDecode(trimmed, 65001, strict: true) is { } utf8Trimmed)
                return new Result(utf8Trimmed, "utf8", false);
            return DetectByScore(data);
        }

        // User-initiated reinterpretation (the header menu): decode with exactly the chosen
        // encoding, strictly, falling back to sanitized; nothing decodes -> null and the
        // caller keeps the current text.
        public static Result? DecodeWith(ReadOnlySpan<byte> data, string key)
        {
            EnsureProvider();
            // Auto here still honours a BOM but ignores any earlier user choice.
            if (key == "auto") return Decode(data);
            if (FindOption(key) is not { } option) return null;
            if (TryDecode(data, option.CodePage, strict: true) is { } clean)
                return new Result(clean, key, false);
            if (TryDecode(data, option.CodePage, strict: false) is { } sanitized)
                return new Result(sanitized, key, true);
            return null;
        }

        // Removes a trailing partial multi-byte sequence (at most 3 stray bytes can be cut
        // off: a 4-byte sequence minus its last byte).
        public static ReadOnlySpan<byte> TrimToUtf8Boundary(ReadOnlySpan<byte> data)
        {
            if (data.Length == 0) return data;
            int n = data.Length;
            // Looks at most 4 bytes back; for n = 2 only both bytes are examined.
            for (int back = 0; back < Math.Min(4, n); back++)
            {
                byte b = data[n - 1 - back];
                // An ASCII byte after stray continuation bytes cuts them off too: for ... 41 80
                // the result ends at 41.
                if ((b & 0x80) == 0) return data[..(n - back)]; // ASCII: clean end
                if ((b & 0xC0) != 0xC0) continue;              // continuation: keep looking
                // Lead byte: UTF-8 length from its bit pattern, keep only if complete.
                int len = (b & 0xE0) == 0xC0 ? 2 : (b & 0xF0) == 0xE0 ? 3 : (b & 0xF8) == 0xF0 ? 4 : 0;
                // A byte 0xF8-0xFF is no valid lead; the bytes from it on are kept, so the strict
                // decode can still reject them.
                if (len == 0) return data[..(n - back)];
                // Lead E3 followed by one byte (back = 1, len = 3) is incomplete: both bytes are
                // dropped. With back + 1 == len the sequence is whole and nothing is cut.
                if (back + 1 < len) return data[..(n - back - 1)];
                return data;
            }
            return data; // more than 3 continuation bytes: not a partial trailing sequence
        }

        // How many leading bytes form a byte-order mark, or 0 when there is none. UTF-32 is
        // checked before UTF-16: its LE BOM ff fe 00 00 is an extension of the UTF-16LE one.
        public static int BomLength(ReadOnlySpan<byte> data)
        {
            // BomLength does not check for a UTF-8 BOM before the 4-byte ones; a file starting EF
            // BB BF cannot match them anyway.
            if (data.Length >= 4 && data[0] == 0x00 && data[1] == 0x00 && data[2] == 0xFE && data[3] == 0xFF)
                return 4;
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xFE && data[2] == 0x00 && data[3] == 0x00)
                return 4;
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
                return 3;
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
                return 2;
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
                return 2;
            return 0;
        }

        private static Result? DecodeWithBom(ReadOnlySpan<byte> data)
        {
            // UTF-32 before UTF-16: the LE BOM (FF FE 00 00) is also the UTF-16LE BOM
            // followed by a NUL code unit.
            if (data.Length >= 4 && data[0] == 0x00 && data[1] == 0x00 && data[2] == 0xFE && data[3] == 0xFF)
                return TryDecode(data[4..], 12001, strict: true) is { } be32 ? new Result(be32, "utf32be", false) : null;
            // Text really starting with a U+0000 after a UTF-16LE BOM is read as UTF-32LE; that
            // ambiguity is decided in favour of UTF-32.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xFE && data[2] == 0x00 && data[3] == 0x00)
                return TryDecode(data[4..], 12000, strict: true) is { } le32 ? new Result(le32, "utf32le", false) : null;
            if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
                return TryDecode(data[2..], 1201, strict: true) is { } be ? new Result(be, "utf16be", false) : null;
            if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
                return TryDecode(data[2..], 1200, strict: true) is { } le ? new Result(le, "utf16le", false) : null;
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            {
                var body = data[3..];
                if (TryDecode(body, 65001, strict: true) is { } utf8) return new Result(utf8, "utf8", false);
                // A character cut off at the end of the read chunk: retry without it.
                var trimmed = TrimToUtf8Boundary(body);
                if (trimmed.Length != body.Length &&
                    TryDecode(trimmed, 65001, strict: true) is { } utf8Trimmed)
                    return new Result(utf8Trimmed, "utf8", false);
            }
            return null;
        }

        private static Result? DetectByScore(ReadOnlySpan<byte> data)
        {
            // Start at int.MinValue so the first decodable candidate always wins, even with a
            // negative score.
            int bestScore = int.MinValue;
            string bestText = null;
            string bestKey = "";
            bool bestClean = false;
            foreach (var cp in DetectionCandidates)
            {
                var cleanText = TryDecode(data, cp, strict: true);
                bool clean = cleanText is not null;
                var text = cleanText ?? TryDecode(data, cp, strict: false);
                if (text is null) continue;
                int score = ScoreDecodedText(text);
                // Any strict decode beats any sanitized one (replacement marks are a
                // last resort); otherwise the score decides, ties keep the earlier (more
                // locale-likely) candidate.
                if (bestText is null || (!bestClean && clean) || (bestClean == clean && score > bestScore))
                {
                    bestScore = score;
                    bestText = text;
                    bestClean = clean;
                    // Code page 20932 (EUC-JP) and every candidate have an Option, so "auto" is
                    // only a guard.
                    bestKey = Options.FirstOrDefault(o => o.CodePage == cp).Key ?? "auto";
                }
            }
            return bestText is { } t ? new Result(t, bestKey, !bestClean) : null;
        }

        // null when the code page cannot decode the bytes at all, or, when strict, when the
        // bytes are not a valid sequence in it.
        private static string TryDecode(ReadOnlySpan<byte> data, int codePage, bool strict)
        {
            try
            {
                var encoding = Encoding.GetEncoding(codePage);
                var text = encoding.GetString(data);
                if (!strict) return text;
                // UTF-16/32: U+FFFD in the decode marks invalid sequences (or genuine
                // U+FFFD characters in the text, accepted as a known heuristic limit).
                if (codePage is 1200 or 1201 or 12000 or 12001)
                    return text.Contains('�') ? null : text;
                // UTF-8: decode again with a decoder that throws on invalid bytes.
                if (codePage == 65001)
                    return new UTF8Encoding(false, throwOnInvalidBytes: true).GetString(data);
                // Other code pages: the text must encode back to exactly the input bytes.
                return encoding.GetByteCount(text) == data.Length &&
                    data.SequenceEqual(encoding.GetBytes(text)) ? text : null;
            }
            catch
            {
                // Unsupported code pages and decoder exceptions both end here as "cannot decode".
                return null;
            }
        }

        // Cheap plausibility score for a decoded text: characters typical of the supported
        // locales add, control and private-use characters subtract.
        private static int ScoreDecodedText(string text)
        {
            int score = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int c = text[i];
                // A lone surrogate is scored as its own code unit, which falls in no range and
                // adds 0.
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    c = char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                }
                // Arms are tested in order; ranges here do not overlap, so order only matters for
                // readability.
                score += c switch
                {
                    >= 0x3040 and <= 0x309F => 30,   // Hiragana
                    >= 0x30A0 and <= 0x30FF => 30,   // Katakana
                    >= 0x31F0 and <= 0x31FF => 30,   // Katakana phonetic extensions
                    >= 0xAC00 and <= 0xD7AF => 30,   // Hangul syllables
                    >= 0x1100 and <= 0x11FF => 30,   // Hangul Jamo
                    >= 0x3130 and <= 0x318F => 30,   // Hangul compatibility Jamo
                    >= 0x4E00 and <= 0x9FFF => 10,   // common CJK ideographs
                    >= 0x3400 and <= 0x4DBF => 2,    // CJK extension A
                    >= 0x20000 and <= 0x2FFFF => -5, // CJK extension B and beyond
                    >= 0x3000 and <= 0x303F => 3,    // CJK punctuation
                    >= 0xFF00 and <= 0xFFEF => 3,    // fullwidth forms
                    >= 0x20 and <= 0x7E => 1,        // ASCII
                    0x09 or 0x0A or 0x0D => 1,
                    >= 0x80 and <= 0x9F => -20,      // C1 controls: wrong single-byte guess
                    >= 0xC0 and <= 0xDF => -5,       // rare as running text in our locales
                    >= 0xA1 and <= 0xBF => -2,       // Latin-1 punctuation
                    0xFFFD => -30,                   // replacement character
                    >= 0xE000 and <= 0xF8FF => -30,  // private use area
                    _ => 0,
                };
            }
            return score;
        }

        // Byte-pattern UTF-16 detection for BOM-less files: counts zero bytes at even and
        // odd offsets over an 8 KiB prefix. Missing a file whose text isn't Latin-heavy
        // (e.g. pure CJK UTF-16 where no byte is 0x00) is accepted as a known limit.
        private static string DetectUtf16WithoutBom(ReadOnlySpan<byte> data)
        {
            if (data.Length < 16) return null;
            // Whole code units only.
            int evenLen = Math.Min(data.Length & ~1, 8 * 1024);
            int zerosEven = 0, zerosOdd = 0;
            for (int i = 0; i + 1 < evenLen; i += 2)
            {
                if (data[i] == 0) zerosEven++;
                if (data[i + 1] == 0) zerosOdd++;
            }
            int pairs = evenLen / 2;
            // Example: 4096 pairs need 512 zero bytes on one side; short files need at least 2.
            int threshold = Math.Max(2, pairs / 8);
            // The 4:1 ratio rejects binary-like data with zeros spread evenly over both offsets.
            if (zerosOdd >= threshold && zerosOdd >= zerosEven * 4) return "utf16le";
            if (zerosEven >= threshold && zerosEven >= zerosOdd * 4) return "utf16be";
            return null;
        }
    }
}
