using System.Text;
namespace FenleNo.Core.Media.Live;

/// <summary>Breaks subtitle text into display lines at a character budget, so the overlay never forces a horizontal scroll.</summary>
/// <remarks>
/// Widths follow East-Asian-width rules, under which a Latin column is one cell and a
/// CJK ideograph two, which is how a subtitle renderer actually lays glyphs out.
/// </remarks>
public static class SubtitleLineWrapper
{
    /// <summary>Wraps <paramref name="text"/> so no line exceeds <paramref name="maxCharsPerLine"/> display cells.</summary>
    /// <param name="text">Caption text; author line breaks are kept as break points.</param>
    /// <param name="maxCharsPerLine">Per-line budget in display cells; values below 1 leave each segment unwrapped.</param>
    public static string Wrap(string text, int maxCharsPerLine)
    {
        // CRLF and lone CR become LF first so every platform's line ending splits the same way;
        // blank and whitespace-only lines are dropped.
        List<string> segments = [.. text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')
                                        .Select(static s => s.Trim()).Where(static s => s.Length > 0)];
        // Empty, all-whitespace or all-blank-line text yields an empty string rather than stray
        // newlines.
        if (segments.Count == 0)
        {
            return "";
        }

        // A zero or negative budget would force a break before every token, so segments are only
        // joined as they are.
        return maxCharsPerLine <= 0
            ? string.Join('\n', segments)
            : string.Join('\n', segments.Select(s => WrapSegment(s, maxCharsPerLine)).Where(static s => s.Length > 0));
    }

    /// <summary>Display width of <paramref name="text"/> in cells: East-Asian wide characters count two, the rest one.</summary>
    public static int DisplayWidth(string text)
    {
        int width = 0;
        for (int i = 0; i < text.Length; i++)
        {
            // A surrogate pair is read as one code point and the index skips the low half, so a
            // supplementary CJK ideograph counts two cells, not two separate one-cell chars.
            int cp = char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1])
                ? char.ConvertToUtf32(text[i], text[++i]) : text[i];
            width += IsWide(cp) ? 2 : 1;
        }

        return width;
    }

    private static string WrapSegment(string segment, int maxWidth)
    {
        List<Token> tokens = Tokenize(segment);
        if (tokens.Count == 0)
        {
            return "";
        }

        var lines = new List<string>();
        var line = new StringBuilder();
        int lineWidth = 0;
        foreach (Token tok in tokens)
        {
            // A space is restored only where the source had one, so adjacent CJK tokens rejoin
            // without spaces while Latin words keep theirs.
            string sep = line.Length > 0 && tok.PrecededBySpace ? " " : "";
            int addWidth = sep.Length + tok.Width;
            // The first token on a line is always placed even if wider than the budget, so an
            // over-long word overflows its line instead of looping or being lost.
            if (line.Length > 0 && lineWidth + addWidth > maxWidth)
            {
                lines.Add(line.ToString());
                // The separator is dropped at a line start, so a wrapped line never begins with a
                // space.
                line.Clear().Append(tok.Text);
                lineWidth = tok.Width;
            }
            else
            {
                line.Append(sep).Append(tok.Text);
                lineWidth += addWidth;
            }
        }

        if (line.Length > 0)
        {
            lines.Add(line.ToString());
        }

        return string.Join('\n', lines);
    }

    /// <summary>Whitespace-separated words; CJK ideographs become their own token so a wrap can fall between any two.</summary>
    private static List<Token> Tokenize(string s)
    {
        var tokens = new List<Token>();
        var word = new StringBuilder();
        bool pendingSpace = false;

        void FlushWord()
        {
            if (word.Length == 0)
            {
                return;
            }

            // Width is the char count, so a word counts as all narrow; wide code points never
            // reach this buffer because they become their own tokens.
            tokens.Add(new Token(word.ToString(), word.Length, pendingSpace));
            word.Clear();
            pendingSpace = false;
        }

        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c is ' ' or '\t')
            {
                FlushWord();
                pendingSpace = true;
                continue;
            }

            int charCount = char.IsHighSurrogate(c) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]) ? 2 : 1;
            int cp = charCount == 2 ? char.ConvertToUtf32(s[i], s[i + 1]) : c;
            if (IsWide(cp))
            {
                FlushWord();
                // Each wide character is a two-cell token of its own, so a wrap may fall between
                // any two ideographs.
                tokens.Add(new Token(s.Substring(i, charCount), 2, pendingSpace));
                pendingSpace = false;
            }
            else
            {
                word.Append(s, i, charCount);
            }

            // Skips the low surrogate just consumed; the loop's own increment moves past the high
            // one.
            i += charCount - 1;
        }

        FlushWord();
        return tokens;
    }

    /// <summary>True when <paramref name="v"/> occupies two cells (Wide East-Asian width: CJK, kana, fullwidth forms).</summary>
    private static bool IsWide(int v) => v is >= 0x1100 and <= 0x115F or >= 0x2E80 and <= 0x303E or >= 0x3041 and <= 0x4DBF
        or >= 0x4E00 and <= 0xA4CF or >= 0xAC00 and <= 0xD7A3
        or >= 0xF900 and <= 0xFAFF or >= 0xFE30 and <= 0xFE4F or >= 0xFF00 and <= 0xFF60 or >= 0xFFE0 and <= 0xFFE6
        or >= 0x20000 and <= 0x3FFFD;

    private readonly record struct Token(string Text, int Width, bool PrecededBySpace);
}
