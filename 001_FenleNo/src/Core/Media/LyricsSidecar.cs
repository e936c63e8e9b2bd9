/*
 * Picks a lyrics file for an audio file from a list of sibling file names, using only name
 * comparisons. Find keeps the .lrc names and sorts them. It tries a title pass when a track is
 * given, then four file-name passes in a fixed order, and returns the first hit tagged with the
 * scope of its rule. Norm, Stem, SplitNumber and AfterDash are shared by every pass, so changing
 * any of them shifts every rule.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace FenleNo.Core.Media;

/// 旁文件歌词查找：只认「与音频同目录的 .lrc 文件」，不碰内嵌标签、不联网。
///
/// 零依赖纯解析：只看**文件名**，不读文件（读它是应用层的事）。
/// 纯静态确定性计算。
public static class LyricsSidecar
{
    private const RegexOptions Options = RegexOptions.CultureInvariant;

    /// 空白 / 不换行空格 / 全角空格的连续段。
    private static readonly Regex WhitespaceRun = new Regex(@"[ \t\r\n\f\v\u00A0\u3000]+", RegexOptions.CultureInvariant);

    /// 曲号前缀：
    ///
    ///   1. `(?:(ℕ{1,2})[-.])?` —— 可选**季号**前缀，如 `1-2.`；
    ///   2. `(ℕ{1,3})` —— **必填**曲号，上限 3 位；
    ///   3. 尾巴只认两种：`- . _ )` 前后可带空白，或≥1 个空白。**刻意不认空尾** ——
    ///      `50音.lrc` 是「五十音图」而不是「50 + 音.lrc」。
    private static readonly Regex TrackNumber = new Regex(
        @"^(?:([0-9]{1,2})[-.])?([0-9]{1,3})(?:[ \t]*[-._)][ \t]*|[ \t]+)",
        RegexOptions.CultureInvariant);

    /// 音轨标识：标题 + 可选曲号。
    public sealed record Track(string Title, int? Number);

    /// 结果：命中的文件名 + 它**由哪条规则**命中。
    public sealed record Match(string FileName, LyricsScope Scope);

    /// 是否是 .lrc 文件名（扩展名不分大小写，且不是隐藏文件）。
    public static bool IsLyricsFile(string name)
    {
        // Length above 4 demands at least one character before the extension, so a bare ".lrc" is
        // rejected along with other dot-leading names.
        return name.Length > 4
            && name.EndsWith(".lrc", StringComparison.OrdinalIgnoreCase)
            && !name.StartsWith('.');
    }

    /// 在同目录文件名 `names` 里为音频 `audio` 找歌词文件。
    ///
    /// 顺序：
    ///   1. `track` 非空时按标题（去曲号后的名字或 ` - ` 之后的名字）匹配，
    ///      曲号都有且不同则跳过，曲号一致的候选优先；
    ///   2. 去扩展名后与音频去扩展名同名；
    ///   3. 去扩展名后与音频全名同名；
    ///   4. 去曲号后同名且唯一（曲号都有时须一致）；
    ///   5. ` - ` 之后的名字与音频去曲号后的名字相同且唯一。
    public static Match? Find(string audio, IEnumerable<string> names, Track? track = null)
    {
        var lrcs = names
            .Where(IsLyricsFile)
            .ToList();
        // 候选词典序排序后再处理。“后赢者就地取胜”原本随目录枚举顺序翻转，
        // 本地文件系统会把同一首歌旁边的 `.LRC` / `.lrc` 变成不同结果。
        lrcs.Sort((a, b) =>
        {
            // Case-folded order first and ordinal order as tiebreak gives one fixed order; "A.LRC"
            // sorts before "a.lrc" because 'A' is 65 and 'a' is 97.
            var folded = string.CompareOrdinal(a.ToLowerInvariant(), b.ToLowerInvariant());
            return folded != 0 ? folded : string.CompareOrdinal(a, b);
        });

        var t = track;
        if (t is not null && Norm(t.Title) is { Length: > 0 } title)
        {
            (string, bool)? best = null;
            foreach (var name in lrcs)
            {
                var bare = Norm(Stem(name));
                var (num, core) = SplitNumber(bare);
                var afterDash = AfterDash(bare);
                if (core != title && afterDash != title)
                {
                    continue;
                }
                // 双方都有曲号且不同：否定。
                if (num is { } u
                    && t.Number is { } n
                    && u != n)
                {
                    continue;
                }

                // 曲号一致的候选优先于没有曲号的候选。
                var numberMatches = num is not null && num == t.Number;
                // The earliest sorted candidate is kept unless a later one matches the number and
                // the kept one does not. With track number 3, "02 - song.lrc" was already skipped
                // above, and "03 - song.lrc" beats "song.lrc".
                if (best is null ||
                    (numberMatches && !best.Value.Item2))
                {
                    best = (name, numberMatches);
                }
            }
            if (best is { } b)
            {
                return new Match(b.Item1, LyricsScope.Track);
            }
        }

        // Two keys are needed: stem matches "song.lrc" for "song.mp3", and audioExact matches
        // "song.mp3.lrc".
        var stem = Norm(Stem(audio));
        var audioExact = Norm(audio);

        foreach (var name in lrcs)
        {
            if (Norm(Stem(name)) == stem)
            {
                return new Match(name, LyricsScope.File);
            }
        }
        foreach (var name in lrcs)
        {
            if (Norm(Stem(name)) == audioExact)
            {
                return new Match(name, LyricsScope.File);
            }
        }

        var (audioNumber, audioCore) = SplitNumber(stem);
        var viaNumber = lrcs.Where(name =>
        {
            var (n, core) = SplitNumber(Norm(Stem(name)));
            // A missing number on either side lets the core alone decide, so "song.lrc" pairs with
            // "01 song.flac".
            return core == audioCore && (n is null || audioNumber is null || n == audioNumber);
        }).ToList();

        // Two or more matches count as ambiguous and fall through to the dash rule instead of
        // guessing.
        if (viaNumber.Count == 1)
        {
            return new Match(viaNumber[0], LyricsScope.File);
        }

        // The audio core is compared, so "01 song.flac" finds "artist - song.lrc" only if no other
        // name ends the same way.
        var viaDash = lrcs.Where(name => AfterDash(Norm(Stem(name))) == audioCore).ToList();

        return viaDash.Count == 1 ? new Match(viaDash[0], LyricsScope.File) : null;
    }

    /// NFC 规范化，空白段压成一个半角空格并去掉首尾空格，再转小写。
    public static string Norm(string s)
    {
        var nfc = s.Normalize(NormalizationForm.FormC);
        // Collapsing runs can leave one space at either end, which Trim(' ') then removes.
        return WhitespaceRun.Replace(nfc, " ").Trim(' ').ToLowerInvariant();
    }

    /// 去扩展名（末尾那段；开头的点不算扩展名分界：`.flac` 是隐藏文件不是「.+扩展名」）。
    public static string Stem(string name)
    {
        var dot = name.LastIndexOf('.');
        // Only the last dot splits, so "a.b.lrc" gives "a.b", while ".flac" keeps its whole name.
        return dot > 0 ? name[..dot] : name;
    }

    /// 「曲号 + 分隔符 + 名」里的曲号与名。曲号至多 3 位；剩下的名不足 2 个字符时不拆。
    public static (int? Number, string Name) SplitNumber(string s)
    {
        var m = TrackNumber.Match(s);
        if (!m.Success)
        {
            return (null, s);
        }

        // "1-02. intro" yields 2 and "intro", and the season digits are discarded. "1 a" stays
        // whole because "a" is shorter than 2. At most 3 digits cannot overflow int.
        if (s.Length - (m.Index + m.Length) < 2 || !int.TryParse(m.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
        {
            return (null, s);
        }
        return (number, s[(m.Index + m.Length)..]);
    }

    /// 最后一个 ` - ` 之后的那段名字；没有或其后为空时返回 null。
    public static string? AfterDash(string s)
    {
        var dash = s.LastIndexOf(" - ", StringComparison.Ordinal);
        // The +3 check rejects an empty tail, so "a - " returns null.
        return dash >= 0 && dash + 3 < s.Length ? s[(dash + 3)..] : null;
    }
}
