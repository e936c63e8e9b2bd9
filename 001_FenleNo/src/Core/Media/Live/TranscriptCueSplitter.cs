using System.Text;
namespace FenleNo.Core.Media.Live;

/// <summary>Splits transcript text into subtitle-sized cues with timings proportional to their text.</summary>
/// <remarks>
/// Transcription emits one cue per pause, which can run long. This packs sentences into cues of at most
/// <c>maxChunkChars</c> display cells.
/// Dependency-free (no engine/UI types) so the behavior is verifiable headlessly too.
/// </remarks>
public static class TranscriptCueSplitter
{
    /// <summary>One display cue with its start and end time in seconds.</summary>
    public readonly record struct Cue(string Text, double Start, double End);

    /// <summary>Splits <paramref name="text"/> spoken over <c>[start, end]</c> into display cues.</summary>
    /// <param name="maxChunkChars">Per-cue budget in display cells (1 Latin, 2 CJK).</param>
    public static List<Cue> Split(string text, double start, double end, int maxChunkChars = 32)
    {
        string s = text.Trim();
        if (s.Length == 0)
        {
            return [];
        }

        // Duration is floored at 0.3s so zero or inverted timings still spread cues over some
        // time.
        double dur = Math.Max(0.3, end - start);
        // Short text spoken within 3 seconds stays a single cue untouched.
        if (dur <= 3.0 && Width(s) <= maxChunkChars)
        {
            return [new Cue(s, start, end)];
        }

        List<string> chunks = Pack(SplitIntoSentences(s), maxChunkChars);
        if (chunks.Count <= 1)
        {
            return [new Cue(s, start, end)];
        }

        // Each chunk counts at least one cell, so no chunk gets a zero share and the total is
        // never zero.
        int total = chunks.Sum(c => Math.Max(1, Width(c)));
        var cues = new List<Cue>(chunks.Count);
        double t0 = start;
        for (int index = 0; index < chunks.Count; index++)
        {
            double w = (double)Math.Max(1, Width(chunks[index])) / total;
            // Time is shared by width: with 4s and chunks of 30 and 10 cells, the first gets 3s
            // and the second the rest. Each cue lasts at least 0.3s, so later cues can run past
            // end; the last always ends at end or later.
            double t1 = Math.Max(index == chunks.Count - 1 ? end : Math.Min(end, t0 + dur * w), t0 + 0.3);
            cues.Add(new Cue(chunks[index], t0, t1));
            t0 = t1;
        }

        return cues;
    }

    private static List<string> Pack(List<string> sentences, int maxChunkChars)
    {
        var chunks = new List<string>();
        var buf = new StringBuilder();
        int bufWidth = 0;

        foreach (string sentence in sentences)
        {
            // Only sentences wider than twice the budget are broken at pauses; a moderately long
            // sentence stays whole and can exceed the budget.
            List<string> pieces = Width(sentence) <= maxChunkChars * 2 ? [sentence] : SplitAtPauses(sentence, maxChunkChars);
            foreach (string piece in pieces)
            {
                int pieceWidth = Width(piece);
                // An empty buffer always takes the piece, so a piece wider than the budget becomes
                // a chunk on its own.
                if (buf.Length == 0)
                {
                    buf.Append(piece);
                    bufWidth = pieceWidth;
                }
                else if (bufWidth + pieceWidth <= maxChunkChars)
                {
                    // Pieces are joined without a separator; the trailing space each English
                    // sentence keeps from splitting acts as the gap.
                    buf.Append(piece);
                    bufWidth += pieceWidth;
                }
                else
                {
                    chunks.Add(buf.ToString());
                    buf.Clear().Append(piece);
                    bufWidth = pieceWidth;
                }
            }
        }

        if (buf.Length > 0)
        {
            chunks.Add(buf.ToString());
        }

        // Trimming removes the spaces carried over from sentence ends; chunks that were only
        // whitespace are dropped.
        return [.. chunks.Select(static c => c.Trim()).Where(static c => c.Length > 0)];
    }

    /// <summary>Display width with East-Asian-width semantics: a CJK ideograph is two cells.</summary>
    private static int Width(string s)
    {
        int width = 0;
        for (int i = 0; i < s.Length; i++)
        {
            int charCount = char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]) ? 2 : 1;
            int cp = charCount == 2 ? char.ConvertToUtf32(s[i], s[i + 1]) : s[i];
            width += IsWide(cp) ? 2 : 1;
            i += charCount - 1;
        }

        return width;
    }

    /// <summary>True for CJK/kana/Hangul and other double-width ranges.</summary>
    private static bool IsWide(int v) => v is >= 0x1100 and <= 0x115F or >= 0x2E80 and <= 0x303E or >= 0x3041 and <= 0x4DBF
        or >= 0x4E00 and <= 0xA4CF or >= 0xAC00 and <= 0xD7A3
        or >= 0xF900 and <= 0xFAFF or >= 0xFE30 and <= 0xFE4F or >= 0xFF00 and <= 0xFF60 or >= 0xFFE0 and <= 0xFFE6
        or >= 0x20000 and <= 0x3FFFD;

    /// <summary>Splits after sentence-final characters; English (. ! ? ;) also needs a following space or end.</summary>
    private static List<string> SplitIntoSentences(string text)
    {
        var sentences = new List<string>();
        var buf = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            buf.Append(c);
            if ("。！？…．；!?.;".IndexOf(c) < 0)
            {
                continue;
            }

            char next = i + 1 < text.Length ? text[i + 1] : ' ';
            // English marks end a sentence only before whitespace or at the end, so "3.5" or "e.g"
            // stays whole; CJK marks split anywhere.
            if (c is '.' or '!' or '?' or ';' && next != '\t' && next != '\n' && next != ' ')
            {
                continue;
            }

            sentences.Add(buf.ToString());
            buf.Clear();
        }

        if (buf.ToString().Trim().Length > 0)
        {
            sentences.Add(buf.ToString());
        }

        // Text that is whitespace only after its last mark still returns at least itself, so
        // callers never get an empty list.
        return sentences.Count > 0 ? sentences : [text];
    }

    /// <summary>Fallback for a sentence too long for one chunk: breaks after light pauses/commas.</summary>
    private static List<string> SplitAtPauses(string text, int maxChunk)
    {
        var pieces = new List<string>();
        var buf = new StringBuilder();
        foreach (char c in text)
        {
            buf.Append(c);
            // A break happens only at a pause mark once the buffer reaches the budget; a long run
            // with no such mark stays one piece.
            if ("，,、\u3000".IndexOf(c) >= 0 && Width(buf.ToString()) >= maxChunk)
            {
                pieces.Add(buf.ToString());
                buf.Clear();
            }
        }

        if (buf.Length > 0)
        {
            pieces.Add(buf.ToString());
        }

        return pieces.Count > 0 ? pieces : [text];
    }
}
