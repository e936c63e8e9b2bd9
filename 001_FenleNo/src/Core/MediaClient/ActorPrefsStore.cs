/*
 * Stores one app-wide actor filmography preference object as a JSON string in SettingsStore under
 * a single key. Initialize must run first; until then Load returns defaults and Save does nothing.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

// Actor filmography prefs: one shared blob (not per-library) — sort/order/view
// are a presentation preference, not per-library state.
public sealed class ActorFilmographyPrefs
{
    [JsonPropertyName("sort")] public LibrarySort Sort { get; set; } = LibrarySort.Year;
    [JsonPropertyName("ascending")] public bool Ascending { get; set; }
    [JsonPropertyName("viewMode")] public LibraryViewMode ViewMode { get; set; } = LibraryViewMode.Poster;
}

public static class ActorPrefsStore
{
    private const string StoreKey = "mediaclient.actorFilmographyPrefs";

    private static SettingsStore? _settings;

    public static void Initialize(SettingsStore settings)
    {
        // Only the first store passed in is kept, and later calls are ignored.
        if (_settings is null) _settings = settings;
    }

    public static ActorFilmographyPrefs Load()
    {
        string json = _settings?.Get(StoreKey, "") ?? "";
        // An empty value, a null deserialize result or any parse failure yields a fresh object:
        // Year, descending, poster view.
        if (json.Length == 0) return new ActorFilmographyPrefs();
        try { return JsonSerializer.Deserialize<ActorFilmographyPrefs>(json) ?? new ActorFilmographyPrefs(); }
        catch { return new ActorFilmographyPrefs(); }
    }

    public static void Save(ActorFilmographyPrefs prefs)
    {
        try { _settings?.Set(StoreKey, JsonSerializer.Serialize(prefs)); }
        catch { /* best-effort persistence */ }
    }
}
