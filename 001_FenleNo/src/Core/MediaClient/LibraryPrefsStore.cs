/*
 * Keeps one JSON LibraryViewPrefs blob per server and library pair in SettingsStore, keyed by both
 * names. Load returns null when nothing is stored or parsing fails, so callers supply their own
 * defaults. ResetPaging and ExitFolderView load the blob, edit it and write it back, and do
 * nothing when no blob exists.
 */
using System.Text.Json;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

// Per-library view prefs, persisted in SettingsStore as one JSON blob per
// server/library pair.
public static class LibraryPrefsStore
{
    private static SettingsStore? _settings;

    public static void Initialize(SettingsStore settings)
    {
        // The first store wins, and later Initialize calls are ignored.
        if (_settings is null) _settings = settings;
    }

    /// <summary>
    /// Server "a" and library "b" map to mediaclient.libprefs.a.b.
    /// </summary>
    private static string Key(string server, string library) => "mediaclient.libprefs." + server + "." + library;

    public static LibraryViewPrefs? Load(string server, string library)
    {
        string json = _settings?.Get(Key(server, library), "") ?? "";
        if (json.Length == 0) return null;
        try { return JsonSerializer.Deserialize<LibraryViewPrefs>(json); }
        catch { return null; }
    }

    public static void Save(LibraryViewPrefs prefs, string server, string library)
    {
        try { _settings?.Set(Key(server, library), JsonSerializer.Serialize(prefs)); }
        catch { /* best-effort persistence */ }
    }

    // Reset-to-first-page: a filter/sort/search change invalidates the old
    // lastPage.
    public static void ResetPaging(string server, string library)
    {
        var prefs = Load(server, library);
        if (prefs is null) return;
        prefs.LastPage = 0;
        Save(prefs, server, library);
    }

    public static void ExitFolderView(string server, string library)
    {
        var prefs = Load(server, library);
        if (prefs is null) return;
        prefs.FolderView = false;
        prefs.LastPage = 0;
        Save(prefs, server, library);
    }
}
