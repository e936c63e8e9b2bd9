/*
 * Option enums for media server clients: stream source, played-state filter, library sort order,
 * view layout, filter category, and server kind (Jellyfin, Emby or Unknown).
 */
namespace FenleNo.Core.MediaClient;

public enum DirectStreamSource
{
    DirectLocal,
    ServerFallback,
}

public enum LibraryPlayState
{
    All,
    Played,
    Unplayed,
}

public enum LibrarySort
{
    Title,
    DateAdded,
    ReleaseDate,
    Year,
    Rating,
    CriticRating,
    Runtime,
    PlayCount,
    DatePlayed,
    Random,
}

public enum LibraryViewMode
{
    Poster,
    Thumbnail,
    Banner,
    List,
}

public enum MediaFilterKind
{
    Genre,
    Studio,
    Tag,
}

public enum MediaServerKind
{
    Jellyfin,
    Emby,
    Unknown,
}
