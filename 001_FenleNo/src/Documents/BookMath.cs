using FenleNo.Books.Proto;
using System.Text;

namespace FenleNo.Documents;

/// <summary>
/// Position helpers over chunk blocks, runs and UTF-8 byte offsets.
/// </summary>
internal static class BookMath
{
    /// <summary>UTF-8 position for a UTF-16 index inside a run, via the (offset, byte) map.</summary>
    public static ulong ByteAt(Run run, int k)
    {
        var text = run.Text;
        k = Math.Clamp(k, 0, text.Length);
        var o = 0;
        var b = 0UL;
        var map = run.Map;
        // The map is flat pairs of UTF-16 offset and byte offset, sorted by offset; the last pair
        // at or before k gives the base, and the rest is measured by encoding. For pair (10, 12)
        // and k = 13 with three ASCII characters after it, the result is run.Byte + 12 + 3.
        for (var j = 0; j + 1 < map.Count; j += 2)
        {
            if (map[j] > k)
            {
                break;
            }
            o = (int)map[j];
            b = map[j + 1];
        }
        // This guards against a map entry past k when the first pair already exceeds it.
        o = Math.Min(o, k);
        var rest = Encoding.UTF8.GetByteCount(text.AsSpan(o, k - o));
        return run.Byte + b + (ulong)rest;
    }

    /// <summary>The UTF-8 position inside the containing chunk.</summary>
    public static ulong ByteOf(Chunk chunk, int block, int run, int k)
    {
        if (chunk.Blocks.Count == 0)
        {
            return chunk.First;
        }
        block = Math.Clamp(block, 0, chunk.Blocks.Count - 1);
        var b = chunk.Blocks[block];
        if (run < 0 || run >= b.Runs.Count)
        {
            // A position outside the runs maps to the block start, never before the chunk start.
            return Math.Max(b.Byte, chunk.First);
        }
        return ByteAt(b.Runs[run], k);
    }

    /// <summary>The next run with text or an image at or after a position; a later figure block counts as well.</summary>
    public static (int Block, int Run, int K) NextReal(Chunk chunk, int block, int run)
    {
        for (var b = block; b < chunk.Blocks.Count; b++)
        {
            var runs = chunk.Blocks[b].Runs;
            for (var r = b == block ? Math.Max(0, run) : 0; r < runs.Count; r++)
            {
                if (runs[r].Text.Length > 0 || runs[r].Image is not null)
                {
                    return (b, r, 0);
                }
            }
            // A figure block is accepted only after the starting block, so a position on a figure
            // moves forward.
            if (b > block && chunk.Blocks[b].Kind == BlockKind.Figure)
            {
                return (b, -1, 0);
            }
        }
        // When nothing real follows, the block index is clamped into range, and 0 is used for an
        // empty chunk.
        return (Math.Clamp(block, 0, Math.Max(0, chunk.Blocks.Count - 1)), -1, 0);
    }

    /// <summary>Whole-book fraction for a position that may run past a section's end.</summary>
    public static double Fraction(Books.Proto.Book book, int sec, ulong byteOffset)
    {
        if (book.Length == 0 || sec < 0 || sec >= book.Sections.Count)
        {
            return 0;
        }
        // Section start plus offset may pass the book length, so the fraction is clamped; it is
        // rounded to four decimals, so 0.123456 becomes 0.1235.
        var fraction = Math.Clamp((double)(book.Sections[sec].Start + byteOffset) / book.Length, 0, 1);
        return Math.Round(fraction * 10000) / 10000;
    }

    /// <summary>The first words from a position on, whitespace collapsed, at most max chars.</summary>
    public static string TextFrom(Chunk chunk, int block, int run, int k, int max = 64)
    {
        var text = new StringBuilder();
        var space = true;
        for (var b = Math.Max(0, block); b < chunk.Blocks.Count && text.Length < max; b++)
        {
            var runs = chunk.Blocks[b].Runs;
            for (var r = b == block ? Math.Max(0, run) : 0; r < runs.Count && text.Length < max; r++)
            {
                var t = runs[r].Text;
                for (var i = b == block && r == run ? Math.Clamp(k, 0, t.Length) : 0; i < t.Length && text.Length < max; i++)
                {
                    var c = t[i];
                    if (char.IsWhiteSpace(c))
                    {
                        if (!space)
                        {
                            text.Append(' ');
                        }
                        space = true;
                    }
                    else
                    {
                        text.Append(c);
                        space = false;
                    }
                }
            }
            // Block ends count as whitespace so words from adjacent blocks stay apart.
            if (!space)
            {
                text.Append(' ');
                space = true;
            }
        }
        // A piece that began in the middle of a surrogate pair can still leave a high surrogate at
        // the end after the cut, which the next check drops.
        var result = text.ToString().Trim();
        if (result.Length > max)
        {
            result = result[..max];
        }
        // never end on a torn surrogate
        if (result.Length > 0 && char.IsHighSurrogate(result[^1]))
        {
            result = result[..^1];
        }
        return result;
    }
}
