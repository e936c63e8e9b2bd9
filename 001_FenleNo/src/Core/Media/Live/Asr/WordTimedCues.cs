/*
 * Turns a run of timed words into subtitle cues in three passes over half-open index ranges [From,
 * To). The first pass cuts at pauses longer than 0.8s and after sentence-ending punctuation. The
 * second recursively halves each sentence through SplitCue until every piece fits both width and
 * duration. The third lets the first piece of each sentence fold into the previous cue. Only the
 * final step builds text and shifts times by offset; every width is measured by
 * SubtitleLineWrapper.DisplayWidth.
 */
using System.Text;

namespace FenleNo.Core.Media.Live.Asr;

/// <summary>把逐词时间戳组装成字幕块。<para>分句不信服务端的切分，而是自己在逐词流上做：在句末标点或 0.8s 以上的静音处切开，再按显示宽度和时长拆过长的块、合过短的块。</para></summary>
public static class WordTimedCues
{
    /// <summary>一个词（或一个字）。</summary>
    public readonly record struct Word(double Start, double End, string Text);

    /// <summary>一块字幕。</summary>
    public readonly record struct Cue(double Start, double End, string Text);

    /// <summary>静音（前一词结束 → 下一词开始）超过这个值就切开。</summary>
    private const double Pause = 0.8;

    /// <summary>一块字幕最长多久。</summary>
    private const double MaxCueSeconds = 7.0;

    /// <summary>一块字幕最多几列（一个汉字按 2 列算）。</summary>
    private const int MaxCueWidth = 84;

    /// <summary>合并短块时用：合并后的一块字幕最多几列。</summary>
    private const int MergeWidth = 42;

    /// <summary>合并短块时用：两块字幕的间隙小于这个值就接在一块，免得字一闪一闪的。</summary>
    private const double MergeGap = 0.3;

    /// <summary>句子结束符——见到它就把一块字幕封上。不切逗号。</summary>
    private static readonly HashSet<char> SentenceEnds = new() { '。', '！', '？', '…', '．', '；', '!', '?', '.', ';' };

    /// <summary>切一个过长的块时，看到这些符号可以把切口放得更好看。</summary>
    private static readonly HashSet<char> Breaks = new() { '，', ',', '、', '；', ';', '：', ':' };

    /// <summary>把一串连续的词切成字幕块。</summary>
    /// <param name="offset">这串词从这一段 seek 点起算的位置（秒）——块的起止时间都要加上它。</param>
    public static List<Cue> Build(IReadOnlyList<Word> words, double offset)
    {
        // Sentence ranges; empty input leaves this empty, so Build returns an empty list.
        var lines = new List<(int From, int To)>();
        var start = 0;
        for (var i = 0; i < words.Count; i++)
        {
            // ① 大停顿自成一块
            if (i > start && words[i].Start - words[i - 1].End > Pause)
            {
                lines.Add((start, i));
                start = i;
            }

            // ② 见到句子结束符就把一句封上
            if (EndPunct(words[i]) is { } p && SentenceEnds.Contains(p))
            {
                // The punctuated word closes its own sentence, so the range ends at i + 1.
                lines.Add((start, i + 1));
                start = i + 1;
            }
        }
        // Words after the last sentence end still form a final range.
        if (start < words.Count) lines.Add((start, words.Count));

        // ③ 过长的块递归一分为二——不满意就再切小
        var cues = new List<(int From, int To)>();
        foreach (var (f, t) in lines)
        {
            var pieces = SplitCue(f, t, words);
            for (var k = 0; k < pieces.Count; k++)
            {
                var cue = pieces[k];
                // ④ 每句切出的第一块可与上一块合起来：间隙 < MergeGap、合并后不超过 MaxCueSeconds、且仍在 MergeWidth 以内
                if (k == 0 && cues.Count > 0)
                {
                    var prev = cues[^1];
                    // Gap from the previous cue's last word end to this piece's first word start.
                    var gap = words[cue.From].Start - words[prev.To - 1].End;
                    if (gap < MergeGap &&
                        words[cue.To - 1].End - words[prev.From].Start <= MaxCueSeconds &&
                        DisplayWidth(prev.From, cue.To, words) <= MergeWidth)
                    {
                        // Only k == 0 may merge, so pieces that SplitCue separated are never
                        // rejoined.
                        cues[^1] = (prev.From, cue.To);
                        continue;
                    }
                }
                cues.Add(cue);
            }
        }

        var result = new List<Cue>(cues.Count);
        foreach (var (f, t) in cues)
        {
            var text = Text(f, t, words);
            // Text trims, so ranges holding only whitespace tokens produce no cue.
            if (text.Length == 0) continue;
            // The end is kept at least 0.3s after the start: a word spanning 2.0–2.1 ends at 2.3,
            // before offset is added.
            result.Add(new Cue(offset + words[f].Start, offset + Math.Max(words[t - 1].End, words[f].Start + 0.3), text));
        }
        return result;
    }

    /// <summary>把这一块里的词拼成一行字幕。词之间<b>不加空格</b>——中文不加，英文的空格词元本身就带着。</summary>
    private static string Text(int from, int to, IReadOnlyList<Word> words)
    {
        var sb = new StringBuilder();
        for (var i = from; i < to; i++) sb.Append(words[i].Text);
        return sb.ToString().Trim();
    }

    /// <summary>这一块会在画面上站几列——交给 <see cref="SubtitleLineWrapper.DisplayWidth"/> 数，别在这边另写一份。</summary>
    private static int DisplayWidth(int from, int to, IReadOnlyList<Word> words) =>
        SubtitleLineWrapper.DisplayWidth(Text(from, to, words));

    /// <summary>这一词结尾的那个字符；没有就是 null。</summary>
    internal static char? EndPunct(Word w) =>
        w.Text.Trim() is [.., var p] ? p : null;

    /// <summary>递归切一个过长的块。在词的边界上找「最像该切开的地方」：两半尽量一样宽，顺带偏向说话间隙和逗号后。</summary>
    private static List<(int From, int To)> SplitCue(int from, int to, IReadOnlyList<Word> words)
    {
        // && binds tighter than ||, so a single word is never split; otherwise splitting stops
        // once width ≤ 84 and duration ≤ 7s.
        if (to - from < 2 || DisplayWidth(from, to, words) <= MaxCueWidth && words[to - 1].End - words[from].Start <= MaxCueSeconds)
            return [(from, to)];

        // Max(1, …) keeps the balance division finite when the text has zero width.
        double width = Math.Max(1, DisplayWidth(from, to, words));
        var bestCut = from + 1;
        var bestScore = double.NegativeInfinity;
        for (var cut = from + 1; cut < to; cut++)
        {
            // Balance peaks at 0.5 for equal halves; widths 30 and 50 out of 80 give 0.375.
            var balance = Math.Min(DisplayWidth(from, cut, words), DisplayWidth(cut, to, words)) / width;
            // 切口落在逗号类符号之后加 0.25
            var punct = EndPunct(words[cut - 1]) is { } pp && Breaks.Contains(pp) ? 0.25 : 0;
            // The pause bonus is capped at 0.3 (0.6s × 0.5), so it cannot outweigh balance alone.
            var pause = Math.Min(Math.Max(0, words[cut].Start - words[cut - 1].End), 0.6) * 0.5;
            var score = balance + punct + pause;
            // The epsilon keeps the earliest cut when scores tie.
            if (score > bestScore + 1e-9) { bestScore = score; bestCut = cut; }
        }
        // Both halves hold at least one word, so the recursion always shrinks and ends.
        var left = SplitCue(from, bestCut, words);
        var right = SplitCue(bestCut, to, words);
        var combined = new List<(int From, int To)>(left.Count + right.Count);
        combined.AddRange(left);
        combined.AddRange(right);
        return combined;
    }
}
