namespace FenleNo.Core.Media;

/// <summary>
/// The subtitle opened by default.
///
/// A subtitle-mode setting resolved to one concrete caption track when the
/// player builds its media source. The fixed modes are the sentinels below;
/// <see cref="Language"/> carries an ISO 639 code and is the only one with an
/// open set of values.
/// </summary>
public readonly record struct DefaultSubtitleChoice(string Key)
{
    /// <summary>
    /// These keys are what the setting stores; renaming one makes saved values read back as the
    /// first track through FromKey.
    /// </summary>
    public static readonly DefaultSubtitleChoice None = new("none");
    public static readonly DefaultSubtitleChoice FirstTrack = new("first");
    public static readonly DefaultSubtitleChoice DefaultFlag = new("default");
    public static readonly DefaultSubtitleChoice UiLanguage = new("ui");

    /// <summary>The fixed modes, in settings-page order.</summary>
    public static readonly IReadOnlyList<DefaultSubtitleChoice> Fixed = [None, FirstTrack, DefaultFlag, UiLanguage];

    /// <summary>
    /// "ja" becomes "lang:ja". The code is not checked here; an empty one turns subtitles off when
    /// picked.
    /// </summary>
    public static DefaultSubtitleChoice Language(string code) => new(LanguagePrefix + code);

    /// <summary>The language code, or <c>null</c> for a fixed mode.</summary>
    public string? LanguageCode =>
        Key.StartsWith(LanguagePrefix, StringComparison.Ordinal) ? Key[LanguagePrefix.Length..] : null;

    /// <summary>
    /// Compared ordinally, so "LANG:ja" is not a language key and reads back as the first track.
    /// </summary>
    private const string LanguagePrefix = "lang:";

    /// <summary>
    /// The stored setting back into a choice. Anything that is neither a known
    /// sentinel nor a language key, and a missing setting, reads as the first
    /// track.
    /// </summary>
    public static DefaultSubtitleChoice FromKey(string? key) =>
        string.IsNullOrEmpty(key) || key != None.Key && key != DefaultFlag.Key && key != UiLanguage.Key
            && !key.StartsWith(LanguagePrefix, StringComparison.Ordinal) ? FirstTrack : new(key);
}
