/*
 * Converts reading positions between char offsets, byte offsets and short snippets so a place in a
 * text file can be stored and found again. Byte offsets include any BOM found by BomLength, and
 * char offsets are counted after it. Locate turns a snippet and a guessed offset back into an
 * offset, preferring the guess, then the nearest match, then the line start. RichTextPositions
 * maps between positions that count CRLF as one and string indices.
 */
using System.Text;

namespace FenleNo.Core.ProgressSync;

public static class TextPositions
{
    public const int SnippetLength = 64;

    public static int BomLength(ReadOnlySpan<byte> bytes, Encoding encoding)
    {
        byte[] preamble = encoding.GetPreamble();
        if (preamble.Length > 0 && bytes.StartsWith(preamble))
        {
            return preamble.Length;
        }

        // Catches a UTF-8 BOM even when the encoding object has an empty preamble.
        if (encoding.CodePage == Encoding.UTF8.CodePage && bytes.StartsWith(new byte[] { 0xEF, 0xBB, 0xBF }))
        {
            return 3;
        }

        return 0;
    }

    public static long ByteOffsetOf(string text, int charOffset, Encoding encoding, int bomBytes)
    {
        int chars = Math.Clamp(charOffset, 0, text.Length);
        // Example: "héllo" at char 2 in UTF-8 with a 3-byte BOM gives 3 + 3 = 6.
        return bomBytes + encoding.GetByteCount(text.AsSpan(0, chars));
    }

    public static int CharOffsetOf(ReadOnlySpan<byte> bytes, long byteOffset, Encoding encoding, int bomBytes)
    {
        int offset = (int)Math.Clamp(byteOffset, bomBytes, bytes.Length);
        var decoder = encoding.GetDecoder();
        // With flush false a multibyte sequence cut at the end stays undecoded, so it adds no
        // replacement char to the count.
        return decoder.GetCharCount(bytes.Slice(bomBytes, offset - bomBytes), flush: false);
    }

    //// The visible start of an item, 64 chars to the end of its line
    public static string Snippet(string text, int charOffset)
    {
        int from = Math.Clamp(charOffset, 0, text.Length);
        int to = Math.Min(text.Length, from + SnippetLength);
        int newline = text.IndexOf('\n', from, to - from);
        return text[from..(newline < 0 ? to : newline)];
    }

    //// Translates a snippet plus a guess into the char offset in this file.
    ////
    //// exact trusts the guess when the text there starts with the snippet.
    public static int Locate(string snippet, int near, bool exact, string text)
    {
        if (text.Length == 0)
        {
            return 0;
        }

        int around = Math.Clamp(near, 0, text.Length);

        if (exact)
        {
            if (snippet.Length == 0)
            {
                return around;
            }

            // Only the first 16 chars must match, so a change later in the snippet does not reject
            // the guess.
            string prefix = snippet.Length > 16 ? snippet[..16] : snippet;
            if (text.AsSpan(around).StartsWith(prefix, StringComparison.Ordinal))
            {
                return around;
            }
        }

        return Nearest(text, snippet, around) ?? LineStart(text, around);
    }

    private static int? Nearest(string text, string snippet, int around)
    {
        string needle = snippet.Length > 32 ? snippet[..32] : snippet;
        // Needles under 8 chars are not searched at all, and Locate then falls back to the line
        // start.
        if (needle.Length < 8)
        {
            return null;
        }

        int? best = null;
        for (int at = 0; at < text.Length;)
        {
            int found = text.IndexOf(needle, at, StringComparison.Ordinal);
            if (found < 0)
            {
                break;
            }

            // Strict less-than keeps the earlier hit on a tie, so with around 100, hits at 90 and
            // 110 give 90.
            if (best is null || Math.Abs(found - around) < Math.Abs(best.Value - around))
            {
                best = found;
            }

            at = found + 1;
        }

        return best;
    }

    private static int LineStart(string text, int at)
    {
        if (at <= 0)
        {
            return 0;
        }

        // Searching from at - 1 makes an offset just after a newline its own line start, so
        // "ab\ncd" at 3 gives 3.
        int newline = text.LastIndexOf('\n', at - 1);
        return newline < 0 ? 0 : newline + 1;
    }
}

//// Positions count a CRLF pair as one, indices into the text count it as two.
public static class RichTextPositions
{
    public static int IndexAfter(string text, int positions)
    {
        int index = 0;
        for (int position = 0; index < text.Length && position < positions; position++)
        {
            // Example: "a\r\nb" with 2 positions gives index 3, while a lone '\r' counts as one.
            index += text[index] == '\r' && index + 1 < text.Length && text[index + 1] == '\n' ? 2 : 1;
        }

        return index;
    }

    public static int PositionsBefore(string text, int index)
    {
        int stop = Math.Min(index, text.Length);
        int positions = 0, at = 0;
        while (at < stop)
        {
            // An index inside a CRLF pair counts the whole pair, so index 2 in "a\r\nb" gives 2.
            at += text[at] == '\r' && at + 1 < text.Length && text[at + 1] == '\n' ? 2 : 1;
            positions++;
        }

        return positions;
    }
}
