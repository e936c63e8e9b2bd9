/*
 * Reads .lrc lyrics into an immutable document and works out which line to highlight at a playback
 * position. Bytes go through a size cap and decoding, then the string overload splits lines and
 * peels the leading bracket tags off each one, either as timestamps or as metadata. Files with no
 * timestamp at all become plain text with paragraph placeholders. Timed files are shifted by the
 * offset, sorted, and merged by timestamp. Active then runs a binary search over the sorted lines
 * and returns a LyricsActive of kind None, Line or Gap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using FenleNo.Core.Utilities;

namespace FenleNo.Core.Media;

/// <summary>
/// 歌词主体的读取和求值。
///
/// 这个类有意做成<b>纯数据</b>：不依赖播放历史、不弹窗，调用方把播放时间传进来。
///
/// "当前是哪一句"的求值写在这里而不是歌词窗口里：求值把时间线映射成下标，依赖二分，
/// 理应有单测覆盖。
///
/// 调用方拿到的是"磁盘上的字节"（<see cref="LyricsParser.Parse(ReadOnlySpan{byte}, string?)"/>），
/// 字符串由解析器自己解码。
/// </summary>
public sealed class LyricsDocument
{
    /// <summary>
    /// 两句之间空白超过这个长度会插一个"间奏"位置。
    /// </summary>
    public const int LongGapMs = 3000;

    /// <summary>是否带时间；找不到任何时间标签时整个文档退化为纯文本。</summary>
    public bool Synced { get; init; }

    /// <summary>按时间升序排好；同一时刻的多行已经合并，后来的行放进
    /// <c>Translation</c>，不会单独成行。</summary>
    public IReadOnlyList<Line> Lines { get; init; } = Array.Empty<Line>();

    public string? Title { get; init; }
    public string? Artist { get; init; }
    public string? Album { get; init; }

    /// <summary>
    /// 元数据 <c>offset</c>（毫秒）。解析器已经把它换算进每一行的 <see cref="Line.Time"/> 里；
    /// 这里保留原始值只是给调试输出和"是否调过偏移"的显示看。
    /// </summary>
    public int Offset { get; init; }

    /// <summary>没有任何可显示的行。</summary>
    public bool IsEmpty => Lines.Count == 0;

    /// <summary>
    /// 一行；<c>Time</c> 为 <c>null</c> 表示纯文本行（<see cref="Synced"/> 为 false）。
    /// </summary>
    public sealed record Line(int? Time, string Text, string? Translation);

    /// <summary>当前该亮哪一句。
    ///
    /// 上一句结束到下一句开始超过 <see cref="LongGapMs"/> 时返回 <see cref="LyricsActiveKind.Gap"/>（间奏）。</summary>
    public LyricsActive Active(int positionMs)
    {
        // Plain-text documents never highlight anything, whatever the position.
        if (!Synced || Lines.Count == 0)
            return LyricsActive.None;

        // 最后一个 Time ≤ positionMs 的下标；Lines 按时间有序。
        var (lo, hi) = (0, Lines.Count);
        // Upper-bound search: idx ends as the last line whose time is not after positionMs, or
        // stays -1 if every line starts later. For example, with times 1000, 5000 and 9000 and a
        // position of 6000, idx is 1.
        int idx = -1;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if ((Lines[mid].Time ?? 0) <= positionMs) { idx = mid; lo = mid + 1; }
            else { hi = mid; }
        }

        // For example, if the first line is at 5000 and the position is 1000, the result is
        // Gap(-1, 0, 5000); if the first line is at 2000, the result is None.
        if (idx < 0)
        {
            // 第一句之前的空白同样会超 LongGapMs（片头安静很多）。
            int first = Lines[0].Time ?? 0;
            return first >= LongGapMs ? LyricsActive.Gap(-1, 0, first) : LyricsActive.None;
        }

        // A line with text stays highlighted however long ago it started; only empty marker lines
        // lead to gap handling.
        if (Lines[idx].Text.Length > 0)
            return LyricsActive.Line(idx);

        // 当前是空行。最后一行就是片尾，不高亮；否则判长间隔。
        if (idx == Lines.Count - 1) return LyricsActive.None;
        // The parser never puts an empty line first and never puts two in a row, so for its output
        // idx - 1 in the short branch is a line with text. For example, an empty line at 20000
        // followed by a line at 25000 gives Gap(idx, 20000, 25000); if the next line is at 21500
        // instead, the previous line stays lit.
        int from = Lines[idx].Time ?? 0;
        int to = Lines[idx + 1].Time ?? 0;

        return to - from >= LongGapMs
            ? LyricsActive.Gap(idx, from, to)
            // 短间隔：继续高亮上一句。
            : LyricsActive.Line(idx - 1);
    }
}

/// <summary>
/// .lrc 解析、<c>offset</c> 与多点时间合并、编码识别。
///
/// 只认行首的标签串，带小数的 "<c>[mm:ss.xx]</c>" 也行（<c>.x</c> / <c>.xx</c> / <c>.xxx</c>
/// 分别是十分之一 / 百分之一 / 千分之一秒）。歌词文本里出现的 "[population]" 不会被当标签
/// 吃掉——只有"左右两边全是数字"才算时间戳。
/// </summary>
public static class LyricsParser
{
    /// <summary>
    /// 解析前的字节上限：1 MiB。
    ///
    /// 歌词是小文件；这个值挡的是恶意/损坏的输入，免得解码在大数据上耗时。
    /// </summary>
    public const int MaxBytes = 1048576;

    private static readonly Regex TimeTag = new(
        @"^([0-9]{1,3}):([0-9]{1,2})(?:[.:,]([0-9]{1,3}))?$",
        RegexOptions.CultureInvariant);
    private static readonly Regex MetaTag = new(
        @"^([A-Za-z#]+)[ \t]*:(.*)$",
        RegexOptions.Singleline | RegexOptions.CultureInvariant);
    // Word-level .lrc 正文里的 <m:ss.xx>；去掉标签后正文是我们认的逐行 .lrc。
    private static readonly Regex WordStamp = new(
        @"<[0-9]{1,3}:[0-9]{1,2}(?:[.:,][0-9]{1,3})?>",
        RegexOptions.CultureInvariant);
    private static readonly Regex SpaceRun = new(@"[ \t]+", RegexOptions.CultureInvariant);
    private static readonly Regex OffsetValue = new(@"^[+-]?[0-9]+", RegexOptions.CultureInvariant);

    private const RegexOptions Options = RegexOptions.CultureInvariant;
    internal static readonly char[] Whitespace =
        ['\u0020', '\u0009', '\u000D', '\u000A', '\u000C', '\u000B', '\u00A0', '\u3000'];

    /// <summary>从磁盘读来的字节解码后解析。
    ///
    /// 超过 <see cref="MaxBytes"/> 的输入或解码失败直接返回 null。</summary>
    public static LyricsDocument? Parse(ReadOnlySpan<byte> data, string? preferredEncoding = null)
    {
        // The length is checked before decoding, so oversized input never reaches the decoder.
        if (data.Length > MaxBytes)
            return null;

        // A null decode result and a null Text both end in null.
        if (TextDecoding.Decode(data, preferredEncoding)?.Text is not { } text)
            return null;

        return Parse(text);
    }

    /// <summary>调用方已经有字符串时用这个重载（测试里直接喂 UTF-16）。</summary>
    public static LyricsDocument? Parse(string input)
    {
        // 去 BOM 再切行。
        string text = input.Length > 0 && input[0] == '\uFEFF' ? input[1..] : input;

        // seq records input order for each emitted timestamp and later breaks ties between equal
        // times.
        var raw = new List<(int ms, int seq, string text)>();
        var plain = new List<string>();
        // If a key repeats, the later value overwrites the earlier one.
        var meta = new Dictionary<string, string>(StringComparer.Ordinal);
        int seq = 0;

        foreach (var line in SplitLines(text))
        {
            // Trimming with Whitespace also strips no-break and ideographic spaces, not just ASCII
            // ones.
            var rest = line.Trim(Whitespace);
            var stamps = new List<int>();
            bool consumed = false;

            // 标签必须在行首连续出现。
            while (rest.StartsWith('['))
            {
                // An unclosed '[' stops the tag scan, and the line keeps it as text.
                int end = rest.IndexOf(']');
                if (end < 0) break;

                var content = rest[1..end];
                var body = rest[(end + 1)..];
                // For example, "[00:12.50][01:30]Hello" collects 12500 and 90000 and leaves rest
                // as "Hello".
                if (TimeMs(content) is { } ms)
                {
                    stamps.Add(ms);
                    rest = body.TrimStart(Whitespace);
                    continue;
                }

                // 不是时间标签：只有独占一行的元数据形式 key:value 才消费整行，
                // 正文里的方括号内容不能被吞进 key:value 解析。
                if (stamps.Count == 0 && body.Trim(Whitespace).Length == 0
                    && MetaTag.Match(content) is { Success: true } mt)
                {
                    // The key is lower-cased, so "[TI:...]" also counts as a title. Other keys
                    // such as "[by:...]" still consume the line but are dropped.
                    var key = mt.Groups[1].Value.ToLowerInvariant();
                    if (key is "ti" or "ar" or "al" or "offset")
                        meta[key] = mt.Groups[2].Value.Trim(Whitespace);
                    consumed = true;
                }
                // Any tag that is not a time ends the scan. "[00:01][chorus]x" keeps "[chorus]x"
                // as text, and "[ti:x] more" has trailing text, so it becomes a plain line with
                // the bracket intact.
                break;
            }

            if (consumed) continue;

            // Lines with no timestamp are only used when the whole file has none; otherwise they
            // are discarded.
            if (stamps.Count == 0)
            {
                plain.Add(rest);
                continue;
            }

            // Word-level：去掉 <...> 逐词路标，剩下整行
            var lineText = WordStamp.Replace(rest, "");
            lineText = SpaceRun.Replace(lineText, " ").Trim(Whitespace);

            // There is one entry per timestamp, so a line tagged with several times appears at
            // each of them.
            foreach (var ms in stamps)
                raw.Add((ms, seq++, lineText));
        }

        // The offset is parsed and stored for both kinds of document, but it only shifts times in
        // the synced branch.
        int offset = OffsetMs(meta.GetValueOrDefault("offset"));
        var title = NonEmpty(meta.GetValueOrDefault("ti"));
        var artist = NonEmpty(meta.GetValueOrDefault("ar"));
        var album = NonEmpty(meta.GetValueOrDefault("al"));

        // 纯文本文档里空行表示段落边界。连续空行压成一个占位符；头尾空行要去掉，
        // 否则首行之前或末行之后会长出一个空白项。
        if (raw.Count == 0)
        {
            var plainLines = new List<LyricsDocument.Line>();
            foreach (var p in plain)
            {
                if (p.Length == 0)
                {
                    // Placeholders are added only after a line with text. For example, plain lines
                    // "", "a", "", "", "b", "" give a, "", b, "" and then the trailing removal
                    // leaves a, "", b.
                    if (plainLines.Count > 0 && plainLines[^1].Text.Length > 0)
                        plainLines.Add(new LyricsDocument.Line(null, "", null));
                }
                else
                    plainLines.Add(new LyricsDocument.Line(null, p, null));
            }
            while (plainLines.Count > 0 && plainLines[^1].Text.Length == 0)
                plainLines.RemoveAt(plainLines.Count - 1);

            return new LyricsDocument
            {
                Synced = false,
                Title = title, Artist = artist, Album = album,
                Offset = offset,
                Lines = plainLines,
            };
        }

        // A positive offset moves lines earlier, and results are clamped at 0. With an offset of
        // 500, 12500 becomes 12000 and 300 becomes 0.
        var shifted = raw.Select(e => (ms: Math.Max(0, e.ms - offset), e.seq, e.text)).ToList();
        // seq breaks ties because List.Sort is not stable; without it, which text becomes the main
        // line at a shared time could vary.
        shifted.Sort((a, b) => a.ms != b.ms ? a.ms.CompareTo(b.ms) : a.seq.CompareTo(b.seq));
        var merged = new List<(int ms, string main, List<string> subs)>();
        foreach (var e in shifted)
        {
            // At a shared time, the first non-empty text becomes the main line and later distinct
            // texts become translations. Empty texts and duplicates are ignored, so "A", "B", "A"
            // at 10000 gives main "A" with translation "B".
            if (merged.Count > 0 && merged[^1].ms == e.ms)
            {
                var last = merged[^1];
                var t = e.text;
                if (t.Length > 0 && t != last.main && !last.subs.Contains(t))
                {
                    if (last.main.Length == 0)
                        merged[^1] = (last.ms, t, last.subs);
                    else
                        last.subs.Add(t);
                }
                continue;
            }
            merged.Add((e.ms, e.text, []));
        }

        var lines = new List<LyricsDocument.Line>();
        foreach (var (ms, main, subs) in merged)
        {
            // Leading empty lines and runs of empty lines are dropped. A single trailing empty
            // line is kept, and Active treats it as the end of the song.
            if (main.Length == 0 && (lines.Count == 0 || lines[^1].Text.Length == 0))
                continue;
            lines.Add(new(ms, main, subs.Count == 0 ? null : string.Join("\n", subs)));
        }
        // If no line has text, the list is emptied, so IsEmpty is true even though Synced is true.
        if (!lines.Any(l => l.Text.Length > 0))
            lines.Clear();

        return new LyricsDocument
        {
            Synced = true,
            Title = title, Artist = artist, Album = album,
            Offset = offset,
            Lines = lines,
        };
    }

    /// <summary>自行切行，CR、LF 和 CRLF 三种行结尾都识别。</summary>
    internal static List<string> SplitLines(string text)
    {
        var lines = new List<string>();
        int start = 0;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            // A CR directly followed by LF is skipped as one break, so "a\r\nb" gives "a" and "b".
            if (c is '\r' or '\n')
            {
                lines.Add(text[start..i]);
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                start = i + 1;
            }
        }
        // The result always has at least one element: "" gives one empty string, and "a\n" gives
        // "a" and "".
        lines.Add(text[start..]);
        return lines;
    }

    /// <summary>标签体里的时间，不是时间就返回 null。左右必须都是数字——
    /// 别的包在方括号里的东西一律由调用方判成正文。</summary>
    private static int? TimeMs(string content)
    {
        var m = TimeTag.Match(content);
        if (!m.Success) return null;

        if (!int.TryParse(m.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var min)
            || !int.TryParse(m.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var sec))
            return null;

        // The field widths cap the value near 60 million ms, so int cannot overflow. For example,
        // "03:12.5" gives 180000 + 12000 + 500 = 192500.
        int ms = min * 60_000 + sec * 1000;

        // 小数位按位数换算：一位是十分之一秒，两位是百分之一秒，三位是毫秒。
        // 比如 [03:12.5] 的 .5 是 500 毫秒，不是 5 毫秒。
        var frac = m.Groups[3].Value;
        if (frac.Length > 0 && int.TryParse(frac, NumberStyles.None, CultureInfo.InvariantCulture, out var f))
            ms += f * (frac.Length == 1 ? 100 : frac.Length == 2 ? 10 : 1);

        return ms;
    }

    /// <summary><c>[offset:±n]</c>，单位毫秒，"正数 = 时间戳整体提前"。
    ///
    /// 接受 <c>[+-]?\d+</c> 前缀，数值截到约 ±2^30，没有数字或溢出时为 0。</summary>
    private static int OffsetMs(string? value)
    {
        if (value is null) return 0;
        // Only the numeric prefix is read: "+250ms" gives 250, "-40" gives -40, and "abc" gives 0.
        var m = OffsetValue.Match(value.Trim(Whitespace));
        if (!m.Success) return 0;

        // Digit strings too long for long give 0; anything else is clamped to the int range used
        // here.
        if (!long.TryParse(m.Value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var v))
            return 0;
        return (int)Math.Clamp(v, -1073741824L, 1073741823L);
    }

    private static string? NonEmpty(string? s) => string.IsNullOrEmpty(s) ? null : s;
}

/// <summary>
/// <see cref="LyricsDocument.Active"/> 的求值结果。
///
/// 间奏在第一句之前时 <c>Index</c> 为 -1。
/// </summary>
public readonly record struct LyricsActive(
    LyricsActiveKind Kind,
    int Index = -1,
    int From = 0,
    int To = 0)
{
    /// <summary>
    /// None carries Index -1, like the gap before the first line, so callers must check Kind rather
    /// than Index.
    /// </summary>
    public static readonly LyricsActive None = new(LyricsActiveKind.None, -1, 0, 0);

    /// <summary>
    /// Line results leave From and To at 0; only Gap fills them.
    /// </summary>
    public static LyricsActive Line(int index)
        => new(LyricsActiveKind.Line, index);

    public static LyricsActive Gap(int index, int from, int to)
        => new(LyricsActiveKind.Gap, index, from, to);
}
