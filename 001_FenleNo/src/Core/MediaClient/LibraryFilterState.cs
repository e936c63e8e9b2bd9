using System.Text.Json.Serialization;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

// The library's composite filter (not a single dropdown): play state + a
// property bag for "I have it" markers + multi-select facets. Serialized into
// each library's persisted view prefs; the query page drives off it.

/// <summary>Library composite filter state. JSON-persisted per library.</summary>
public sealed class LibraryFilterState
{
    /// <summary>
    /// Default All is the unengaged state; ActiveCount and FilterTokens treat any other value as an
    /// engaged criterion.
    /// </summary>
    [JsonPropertyName("playState")] public LibraryPlayState PlayState { get; set; } = LibraryPlayState.All;
    [JsonPropertyName("favoritesOnly")] public bool FavoritesOnly { get; set; }
    [JsonPropertyName("hasSubtitles")] public bool HasSubtitles { get; set; }
    [JsonPropertyName("isHd")] public bool IsHd { get; set; }
    [JsonPropertyName("is4k")] public bool Is4K { get; set; }
    /// <summary>
    /// Sets, so toggling the same facet twice never stores a duplicate. Each non-empty set counts
    /// as one criterion, however many values it holds.
    /// </summary>
    [JsonPropertyName("genres")] public HashSet<string> Genres { get; set; } = new();
    [JsonPropertyName("tags")] public HashSet<string> Tags { get; set; } = new();
    [JsonPropertyName("ratings")] public HashSet<string> Ratings { get; set; } = new();
    [JsonPropertyName("years")] public HashSet<int> Years { get; set; } = new();
    [JsonPropertyName("videoTypes")] public HashSet<string> VideoTypes { get; set; } = new();

    /// <summary>
    /// Derived, so it is kept out of the JSON and recomputed from the persisted fields on load.
    /// </summary>
    [JsonIgnore]
    public bool IsActive => ActiveCount > 0;

    /// <summary>How many criteria are engaged (for the FILTER button's badge).</summary>
    [JsonIgnore]
    public int ActiveCount
    {
        get
        {
            // Counts criteria, not values: two genres plus favorites gives 2.
            int n = 0;
            if (PlayState != LibraryPlayState.All) n++;
            if (FavoritesOnly) n++;
            if (HasSubtitles) n++;
            if (IsHd) n++;
            if (Is4K) n++;
            if (Genres.Count > 0) n++;
            if (Tags.Count > 0) n++;
            if (Ratings.Count > 0) n++;
            if (Years.Count > 0) n++;
            if (VideoTypes.Count > 0) n++;
            return n;
        }
    }

    /// <summary>Comma-joined server filter tokens for the engaged criteria that
    /// can be expressed as a server query param (favorites, play state); null
    /// when none of them is engaged.</summary>
    [JsonIgnore]
    public string? FilterTokens
    {
        get
        {
            // Only favorites and play state reach this string; subtitles, HD, 4K and the facet
            // sets count toward ActiveCount but add no token here.
            var tokens = new List<string>();
            if (FavoritesOnly) tokens.Add("IsFavorite");
            var playToken = PlayState.FilterToken();
            if (playToken != null) tokens.Add(playToken);
            // Null rather than an empty string when nothing applies, e.g. favorites + a play token
            // gives "IsFavorite,<token>".
            return tokens.Count == 0 ? null : string.Join(",", tokens);
        }
    }

    /// <summary>
    /// The sets are copied so editing the clone never changes the original's selections.
    /// </summary>
    public LibraryFilterState Clone() => new()
    {
        PlayState = PlayState,
        FavoritesOnly = FavoritesOnly,
        HasSubtitles = HasSubtitles,
        IsHd = IsHd,
        Is4K = Is4K,
        Genres = new HashSet<string>(Genres),
        Tags = new HashSet<string>(Tags),
        Ratings = new HashSet<string>(Ratings),
        Years = new HashSet<int>(Years),
        VideoTypes = new HashSet<string>(VideoTypes),
    };
}

/// <summary>Bag engine `Items.VideoType` wire values + chip labels,
/// shared by the flyout checkboxes and the active-filter pills.</summary>
public static class LibraryVideoTypes
{
    /// <summary>
    /// Value is the wire string; Label is only the displayed chip text.
    /// </summary>
    public static readonly (string Value, string Label)[] All =
    {
        ("BluRay", "Blu-ray"),
        ("Dvd", "DVD"),
        ("Iso", "ISO"),
        ("VideoFile", "File"),
    };
}
