using System.Globalization;

namespace FenleNo.Core.Media;

/// <summary>
/// Normalizing BCP 47 subtitle language tags and matching them against one
/// another.
///
/// Subtitle tracks are tagged differently by different sources — a sidecar file
/// says <c>zh-CN</c>, an embedded ASS track says <c>chi</c>, a server says
/// <c>chs</c> — yet the one track to open by default is a single language. Every
/// probed track is normalized into a base language plus a script, and two tracks
/// match when their bases are equal and their scripts are equal or unknown on
/// either side. The script is what keeps <c>zh-CN</c> from matching <c>zh-TW</c>.
///
/// The region only names the script when no script subtag says otherwise.
/// </summary>
public static class SubtitleLanguageTag
{
    /// <summary>Tag language -> base, for the three-letter and Chinese-specific tags.</summary>
    private static readonly Dictionary<string, string> ToBase = new(StringComparer.OrdinalIgnoreCase)
    {
        ["zho"] = "zh", ["chi"] = "zh", ["chs"] = "zh", ["cht"] = "zh",
        ["eng"] = "en", ["jpn"] = "ja", ["kor"] = "ko",
        ["spa"] = "es", ["fre"] = "fr", ["fra"] = "fr",
        ["ger"] = "de", ["deu"] = "de",
        ["ita"] = "it", ["por"] = "pt", ["rus"] = "ru", ["ara"] = "ar",
        ["nld"] = "nl", ["dut"] = "nl", ["swe"] = "sv", ["dan"] = "da",
        ["fin"] = "fi", ["nor"] = "nb", ["nob"] = "nb", ["tur"] = "tr",
        ["tha"] = "th", ["vie"] = "vi", ["heb"] = "he", ["msa"] = "ms",
        ["may"] = "ms", ["pol"] = "pl", ["ind"] = "id", ["hin"] = "hi",
        ["ukr"] = "uk", ["cze"] = "cs", ["ces"] = "cs", ["gre"] = "el",
        ["ell"] = "el", ["hun"] = "hu", ["ron"] = "ro", ["rum"] = "ro",
        ["slo"] = "sk", ["slk"] = "sk", ["bul"] = "bg", ["hrv"] = "hr",
        ["srp"] = "sr", ["cat"] = "ca", ["fas"] = "fa", ["per"] = "fa",
        ["ben"] = "bn", ["tam"] = "ta", ["tel"] = "te",
    };

    /// <summary>Whole-tag Chinese script hints (<c>chs</c>/<c>cht</c>, <c>gb</c>/<c>big5</c>).</summary>
    private static readonly Dictionary<string, string> ScriptByWholeTag = new(StringComparer.OrdinalIgnoreCase)
    {
        ["chs"] = "hans", ["cht"] = "hant",
        ["gb"] = "hans", ["big5"] = "hant",
    };

    /// <summary>Region -> script, used only when the tag has no script subtag.</summary>
    private static readonly Dictionary<string, string> ScriptByRegion = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cn"] = "hans", ["sg"] = "hans", ["tw"] = "hant", ["hk"] = "hant", ["mo"] = "hant",
    };

    /// <summary>
    /// A BCP 47 tag reduced to its base language and, where it names one, script
    /// (<c>hans</c>/<c>hant</c>) — or <c>null</c> when it names no usable
    /// language. Underscores count as hyphens; subtags other than script and
    /// region are ignored.
    /// </summary>
    // · A tag with no usable language yields null; every caller treats that as a
    //   non-match rather than as just another language.
    public static (string BaseTag, string? Script)? Normalize(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }
        // Lowercasing is required because the "hans"/"hant" pattern below is case-sensitive.
        // "zh_Hant_TW" splits into zh, hant, tw.
        var subtags = raw!.ToLowerInvariant().Replace('_', '-')
                           .Split('-', StringSplitOptions.RemoveEmptyEntries);
        // Input made only of separators, such as "--", passes the blank check but splits into
        // nothing.
        if (subtags.Length == 0)
        {
            return null;
        }
        var lead = subtags[0];
        // The table is tried first, so three-letter and Chinese-specific leads like "chi" or "chs"
        // become "zh".
        if (!ToBase.TryGetValue(lead, out var baseTag))
        {
            // · Any other language keeps its own code, provided it is the two-letter
            //   form; three-letter codes this client does not know are left unmatched
            //   rather than guessed at.
            if (lead.Length != 2)
            {
                return null;
            }
            baseTag = lead;
        }
        // Only the lead is looked up here, so "chs" starts as hans before any subtag is read.
        ScriptByWholeTag.TryGetValue(lead, out var script);
        foreach (var subtag in subtags.Skip(1))
        {
            // An explicit script subtag is an authored statement about the script
            // and always wins over a region inferred from it.
            if (subtag is "hans" or "hant")
            {
                // A script subtag also overrides the lead's hint and any earlier region:
                // "zh-tw-hans" ends as hans.
                script = subtag;
            }
            else if (script is null && ScriptByRegion.TryGetValue(subtag, out var implied))
            {
                // Only the first script-bearing region counts, so "zh-cn-tw" stays hans. The
                // region lookup applies whatever the base.
                script = implied;
            }
        }
        // "chi" gives ("zh", null); "zh-Hant-TW" gives ("zh", "hant").
        return (baseTag, script);
    }

    /// <summary>
    /// Whether a track's language satisfies a wanted language. Bases must be
    /// equal; scripts must be equal unless either side left its script unstated.
    /// Garbage on either side is a non-match, never a crash.
    /// </summary>
    public static bool Matches(string? track, string? wanted)
    {
        var t = Normalize(track);
        var w = Normalize(wanted);
        if (t is null || w is null || t.Value.BaseTag != w.Value.BaseTag)
        {
            return false;
        }
        // "chi" matches both "zh-CN" and "zh-TW" because its script is unstated; "zh-CN" and
        // "zh-Hant" do not match.
        return t.Value.Script is null || w.Value.Script is null || t.Value.Script == w.Value.Script;
    }

    /// <summary>
    /// The platform's preferred UI culture. The culture may be invariant, whose
    /// tag is empty; callers treat that as "nothing to match".
    /// </summary>
    public static string UiLanguage => CultureInfo.CurrentUICulture.Name;

    /// <summary>
    /// Whether a display title spells out the wanted language. Some tracks carry
    /// no usable language tag, so the title is the only remaining sign.
    /// </summary>
    public static bool TitleNames(string? wanted, string? title)
    {
        if (string.IsNullOrEmpty(title))
        {
            return false;
        }
        // An unusable wanted tag can never be named by a title, so nothing is scanned.
        var wantedTag = Normalize(wanted);
        if (wantedTag is null)
        {
            return false;
        }
        // Each entry's first element is normalized as a language tag, and its second is searched
        // for in the title, ignoring case.
        foreach (var (name, tag) in SiblingSubtitles.LanguageNames)
        {
            var nameTag = Normalize(name);
            // · Scripts must agree unless either side leaves its script unstated,
            //   the same rule as in Matches.
            if (nameTag != null && nameTag.Value.BaseTag == wantedTag.Value.BaseTag
                && (nameTag.Value.Script is null || wantedTag.Value.Script is null
                    || nameTag.Value.Script == wantedTag.Value.Script)
                && title.Contains(tag, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        // · Bare "中文" or "汉语" names Chinese in either script.
        return wantedTag.Value.BaseTag == "zh"
            && (title.Contains("中文", StringComparison.Ordinal) || title.Contains("汉语", StringComparison.Ordinal));
    }
}
