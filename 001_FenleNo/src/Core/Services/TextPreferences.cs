namespace FenleNo.Core.Services;

/// <summary>
/// The text viewer/editor behaviour settings.
/// </summary>
public static class TextPreferences
{
    private static SettingsStore? _store;

    public static void Initialize(SettingsStore store) => _store = store;

    /// <summary>
    /// The encoding key — "auto" or one of
    /// utf8/gb18030/gbk/big5/shiftjis/eucjp/euckr/latin1/cp1252.
    /// </summary>
    public static string DefaultEncoding
    {
        // Unset or empty reads as "auto". Any other stored string is returned unchanged, even one
        // not in the list.
        get => _store?.Get("text.defaultEncoding", "") is { Length: > 0 } v ? v : "auto";
        set => _store?.Set("text.defaultEncoding", value);
    }

    /// <summary>
    /// The encoding NAME handed to mpv's subtitle-codepage (null for auto).
    /// </summary>
    public static string? SubtitleCodepage => MpvCodepageFor(DefaultEncoding);

    /// <summary>
    /// Keys not listed, "auto" included, map to null.
    /// </summary>
    public static string? MpvCodepageFor(string key) => key switch
    {
        "utf8" => "utf-8",
        "gb18030" => "gb18030",
        "gbk" => "gbk",
        "big5" => "big5",
        "shiftjis" => "shift-jis",
        "eucjp" => "euc-jp",
        "euckr" => "euc-kr",
        "latin1" => "iso-8859-1",
        "cp1252" => "cp1252",
        _ => null,
    };
}
