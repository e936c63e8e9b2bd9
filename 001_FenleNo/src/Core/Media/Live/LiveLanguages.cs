using System.Globalization;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// The target languages offered when running live subtitle translation: the codes the
/// translation path understands, and the localized display names.
/// </summary>
public static class LiveLanguages
{
    /// <summary>
    /// Codes offered as translation targets, in menu order.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        "en", "zh-Hans", "zh-Hant", "es", "fr", "de", "it", "pt", "ru", "ja", "ko", "ar",
        "nl", "sv", "da", "fi", "nb", "tr", "th", "vi", "he", "ms", "pl", "id", "hi", "uk",
    ];

    /// <summary>
    /// Both ISO 639-2 bibliographic and terminology forms are listed, such as fre and fra, so
    /// either spelling resolves.
    /// </summary>
    private static readonly Dictionary<string, string> Iso3To1 = new(StringComparer.OrdinalIgnoreCase)
    {
        ["eng"] = "en", ["jpn"] = "ja", ["kor"] = "ko", ["fra"] = "fr", ["fre"] = "fr",
        ["deu"] = "de", ["ger"] = "de", ["spa"] = "es", ["ita"] = "it", ["rus"] = "ru",
        ["por"] = "pt", ["ara"] = "ar", ["hin"] = "hi", ["tha"] = "th", ["vie"] = "vi",
        ["ind"] = "id", ["nld"] = "nl", ["dut"] = "nl", ["pol"] = "pl", ["tur"] = "tr",
        ["swe"] = "sv", ["ukr"] = "uk", ["ces"] = "cs", ["cze"] = "cs", ["ell"] = "el",
        ["gre"] = "el", ["heb"] = "he", ["hun"] = "hu", ["ron"] = "ro", ["rum"] = "ro",
        ["dan"] = "da", ["fin"] = "fi", ["nor"] = "nb", ["nob"] = "nb", ["msa"] = "ms",
        ["may"] = "ms", ["zho"] = "zh", ["chi"] = "zh",
    };

    /// <summary>
    /// Three-letter codes for the two-letter ones.
    /// </summary>
    private static readonly Dictionary<string, string> Iso1To3 = new(StringComparer.OrdinalIgnoreCase)
    {
        ["en"] = "eng", ["zh"] = "chi", ["es"] = "spa", ["fr"] = "fre", ["de"] = "ger",
        ["it"] = "ita", ["pt"] = "por", ["ru"] = "rus", ["ja"] = "jpn", ["ko"] = "kor",
        ["ar"] = "ara", ["nl"] = "dut", ["sv"] = "swe", ["da"] = "dan", ["fi"] = "fin",
        ["nb"] = "nor", ["no"] = "nor", ["tr"] = "tur", ["th"] = "tha", ["vi"] = "vie",
        ["he"] = "heb", ["ms"] = "msa", ["pl"] = "pol", ["id"] = "ind", ["hi"] = "hin",
        ["uk"] = "ukr",
    };

    /// <summary>
    /// The name shown for a code: the localized resource name when one exists, otherwise
    /// the culture's display name, otherwise the code itself.
    /// </summary>
    public static string DisplayName(string code)
    {
        // Hyphens are dropped to form the resource key, so zh-Hans looks up Lang_zhHans.
        string key = "Lang_" + code.Replace("-", "");
        string named = Loc.T(key);
        // A result equal to the key is taken to mean no localized name exists.
        if (named != key)
            return named;
        try
        {
            // GetCultureInfo throws CultureNotFoundException for a code the platform does not
            // know, and that case falls back to the code.
            string name = CultureInfo.GetCultureInfo(code).DisplayName;
            return string.IsNullOrWhiteSpace(name) ? code : Capitalize(name);
        }
        catch (CultureNotFoundException) { return code; }
    }

    /// <summary>The offered code the device's own language matches best, or English.</summary>
    public static string DeviceDefault()
    {
        string ui = CultureInfo.CurrentUICulture.Name;
        foreach (string option in All)
            if (string.Equals(option, ui, StringComparison.OrdinalIgnoreCase))
                return option;
        string[] parts = ui.Split('-');
        // Prefixes are tried from longest to shortest: zh-Hans-CN tries zh-Hans, and pt-BR tries
        // pt. With no match the result is English.
        for (int k = parts.Length - 1; k >= 1; k--)
        {
            string prefix = string.Join('-', parts, 0, k);
            foreach (string option in All)
                if (string.Equals(option, prefix, StringComparison.OrdinalIgnoreCase))
                    return option;
        }
        return "en";
    }

    /// <summary>True when the code (en, en-US, en_GB ...) is English.</summary>
    public static bool IsEnglish(string code) =>
        Base(code).Equals("en", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The language part of a code whatever the punctuation: "en-US", "en_us" and "en"
    /// are one language.
    /// </summary>
    public static string Base(string? code)
    {
        if (string.IsNullOrEmpty(code)) return "";
        // Underscores count as dashes, so en_GB and en-GB share the base en.
        string c = code.Replace('_', '-');
        int dash = c.IndexOf('-');
        return (dash < 0 ? c : c[..dash]).ToLowerInvariant();
    }

    /// <summary>The ISO 639-1 code of any listing, or null for an unknown code.</summary>
    public static string? Iso639_1(string? code)
    {
        string b = Base(code);
        // Any two-letter base is returned unchecked. A three-letter base goes through the table,
        // and anything else gives null.
        return b.Length == 2 ? b : Iso3To1.GetValueOrDefault(b);
    }

    /// <summary>The three-letter (ISO 639-2) code of any listing; its base when unknown.</summary>
    public static string Iso639_2(string? code)
    {
        string b = Base(code);
        // An unmapped base is returned as is, so an unknown two-letter code stays two letters.
        return Iso1To3.GetValueOrDefault(b) ?? b;
    }

    /// <summary>
    /// The MTranServer code for a listing: Chinese maps to one of its two scripts, everything
    /// else to its ISO 639-1 code, or its base when there is none.
    /// </summary>
    public static string? MTranCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return null;
        string c = code.Replace('_', '-').ToLowerInvariant();
        // Traditional is tested first because its forms also start with zh. Only zh-hant forms,
        // zh-tw, zh-hk and zht count as Traditional; other zh forms count as Simplified.
        if (c.StartsWith("zh-hant") || c == "zh-tw" || c == "zh-hk" || c == "zht") return "zh-Hant";
        if (c.StartsWith("zh") || c == "zho" || c == "chi" || c == "zhs") return "zh-Hans";
        // The raw code is passed on because Iso639_1 and Base normalize it themselves.
        return Iso639_1(code) ?? Base(code);
    }

    /// <summary>The language's name in English, for the translation instruction.</summary>
    public static string EnglishName(string code)
    {
        string c = code.Replace('_', '-').ToLowerInvariant();
        // As in MTranCode, the Traditional test must come before the general zh one.
        if (c.StartsWith("zh-hant") || c == "zh-tw" || c == "zh-hk") return "Traditional Chinese";
        if (c.StartsWith("zh")) return "Simplified Chinese";
        try
        {
            string name = CultureInfo.GetCultureInfo(code).EnglishName;
            int paren = name.IndexOf('(');   // "Portuguese (Brazil)"
            // A parenthesis is cut only when it follows the first character, so Portuguese
            // (Brazil) becomes Portuguese.
            return (paren > 0 ? name[..paren] : name).Trim();
        }
        catch (CultureNotFoundException) { return code; }
    }

    /// <summary>
    /// Only the first character is upper-cased, using the UI culture's casing rules.
    /// </summary>
    private static string Capitalize(string s) =>
        s.Length == 0 ? s : char.ToUpper(s[0], CultureInfo.CurrentUICulture) + s[1..];
}
