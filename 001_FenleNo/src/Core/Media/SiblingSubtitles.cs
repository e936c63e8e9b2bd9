namespace FenleNo.Core.Media;

/// <summary>
/// The rules for subtitle files that sit beside a video: which ones load
/// under a <see cref="SubtitleAutoLoad"/> level, how each is titled, and the
/// language its name carries ("Movie.chs.ass", "Movie.eng.srt").
/// </summary>
public static class SiblingSubtitles
{
    private static readonly HashSet<string> Extensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".srt", ".ass", ".ssa", ".vtt", ".sub", ".sup", ".idx", ".smi",
    };

    /// <summary>
    /// Language tag and a name that stands for it in a file name or a track title.
    /// </summary>
    public static IReadOnlyList<(string Tag, string Name)> LanguageNames { get; } =
    [
        ("zh-Hans", "简体"), ("zh-Hans", "简中"), ("zh-Hans", "简日"), ("zh-Hans", "简英"),
        ("zh-Hant", "繁体"), ("zh-Hant", "繁體"), ("zh-Hant", "繁中"), ("zh-Hant", "繁日"), ("zh-Hant", "繁英"),
        ("zh", "Chinese"),
        ("en", "English"), ("en", "英文"), ("en", "英语"),
        ("ja", "Japanese"), ("ja", "日本語"), ("ja", "日文"), ("ja", "日语"),
        ("ko", "Korean"), ("ko", "한국어"), ("ko", "韩文"), ("ko", "韩语"),
    ];

    public static bool IsSubtitleFile(string fileName) =>
        Extensions.Contains(Path.GetExtension(fileName));

    /// <summary>
    /// Whether <paramref name="fileName"/> loads with the video named
    /// <paramref name="videoName"/> (without its extension) under <paramref name="rule"/>.
    /// </summary>
    public static bool Matches(string videoName, string fileName, SubtitleAutoLoad rule)
    {
        if (rule == SubtitleAutoLoad.Off || !IsSubtitleFile(fileName))
        {
            return false;
        }
        if (rule == SubtitleAutoLoad.All || IsSameName(videoName, fileName))
        {
            return true;
        }
        if (rule != SubtitleAutoLoad.Fuzzy)
        {
            return false;
        }

        // Fuzzy: one name, without its language suffix, begins or ends the other.
        var stem = StripLanguage(Path.GetFileNameWithoutExtension(fileName));
        if (stem.Length == 0 || videoName.Length == 0)
        {
            return false;
        }
        return videoName.StartsWith(stem, StringComparison.OrdinalIgnoreCase)
            || stem.StartsWith(videoName, StringComparison.OrdinalIgnoreCase)
            || videoName.EndsWith(stem, StringComparison.OrdinalIgnoreCase)
            || stem.EndsWith(videoName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The video's own name, optionally followed by dot-separated tags:
    /// "Movie.srt" and "Movie.chs.ass" for "Movie".
    /// </summary>
    public static bool IsSameName(string videoName, string fileName)
    {
        var stem = Path.GetFileNameWithoutExtension(fileName);
        return stem.Equals(videoName, StringComparison.OrdinalIgnoreCase)
            || (stem.Length > videoName.Length + 1
                && stem.StartsWith(videoName, StringComparison.OrdinalIgnoreCase)
                && stem[videoName.Length] == '.');
    }

    /// <summary>
    /// The menu title: what the name adds to the video's ("chs.ass"), or the
    /// whole file name when it is not named after the video.
    /// </summary>
    public static string Describe(string videoName, string fileName)
    {
        if (IsSameName(videoName, fileName))
        {
            var rest = fileName[videoName.Length..].TrimStart('.');
            return rest.Length > 0 ? rest : fileName;
        }
        return fileName;
    }

    /// <summary>
    /// The language tag the file name carries in its last dot-separated part
    /// before the extension, or null when it names none.
    /// </summary>
    public static string? LanguageOf(string videoName, string fileName)
    {
        var stem = Path.GetFileNameWithoutExtension(fileName);
        // The video's own name is not searched, so "English.Movie.srt" has no language.
        if (IsSameName(videoName, fileName))
        {
            stem = stem[videoName.Length..];
        }
        var dot = stem.LastIndexOf('.');
        if (dot < 0)
        {
            return null;
        }
        var part = stem[(dot + 1)..];
        foreach (var (tag, name) in LanguageNames)
        {
            if (part.Contains(name, StringComparison.OrdinalIgnoreCase))
            {
                return tag;
            }
        }
        return part switch
        {
            _ when part.Equals("chs", StringComparison.OrdinalIgnoreCase)
                || part.Equals("gb", StringComparison.OrdinalIgnoreCase) => "zh-Hans",
            _ when part.Equals("cht", StringComparison.OrdinalIgnoreCase)
                || part.Equals("big5", StringComparison.OrdinalIgnoreCase) => "zh-Hant",
            _ => SubtitleLanguageTag.Normalize(part) is null ? null : part,
        };
    }

    // "Movie.chs" -> "Movie" when the last part names a language.
    private static string StripLanguage(string stem)
    {
        var dot = stem.LastIndexOf('.');
        return dot > 0 && LanguageOf("", stem + ".srt") is not null ? stem[..dot] : stem;
    }
}
