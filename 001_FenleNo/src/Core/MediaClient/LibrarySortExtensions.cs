/*
 * Turns each library sort option into the comma-separated SortBy field list sent to the server, a
 * localized label and a default direction, with All fixing the order the options are offered in.
 * Every sort except Random ends with SortName as a tie-breaker, so Rating, for example, orders by
 * CommunityRating and then by name among equal ratings.
 */
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

public static class LibrarySortExtensions
{
    /// <summary>
    /// `SortBy` values accepted by the server's `/Items` endpoint.
    /// </summary>
    public static string SortBy(this LibrarySort sort) => sort switch
    {
        LibrarySort.Title => "SortName",
        LibrarySort.DateAdded => "DateCreated,SortName",
        LibrarySort.ReleaseDate => "PremiereDate,ProductionYear,SortName",
        LibrarySort.Year => "ProductionYear,PremiereDate,SortName",
        LibrarySort.Rating => "CommunityRating,SortName",
        LibrarySort.CriticRating => "CriticRating,SortName",
        LibrarySort.Runtime => "Runtime,SortName",
        LibrarySort.PlayCount => "PlayCount,SortName",
        LibrarySort.DatePlayed => "DatePlayed,SortName",
        LibrarySort.Random => "Random",
        _ => "SortName",
    };

    /// <summary>
    /// Random has no case of its own: it and any unlisted value reach the default arm and get the
    /// random label.
    /// </summary>
    public static string Label(this LibrarySort sort) => Loc.T(sort switch
    {
        LibrarySort.Title => "Media_SortTitle",
        LibrarySort.DateAdded => "Media_SortDateAdded",
        LibrarySort.ReleaseDate => "Media_SortReleaseDate",
        LibrarySort.Year => "Media_SortYear",
        LibrarySort.Rating => "Media_SortRating",
        LibrarySort.CriticRating => "Media_SortCriticRating",
        LibrarySort.Runtime => "Media_SortRuntime",
        LibrarySort.PlayCount => "Media_SortPlayCount",
        LibrarySort.DatePlayed => "Media_SortDatePlayed",
        _ => "Media_SortRandom",
    });

    /// <summary>Ascending by default for alphabetical, descending for the rest.</summary>
    public static bool DefaultAscending(this LibrarySort sort) => sort == LibrarySort.Title;

    /// <summary>
    /// Picker order of all ten options; a new enum member must be added here as well as to SortBy
    /// and Label, or it falls back to SortName and the random label.
    /// </summary>
    public static readonly LibrarySort[] All =
    [
        LibrarySort.Title,
        LibrarySort.DateAdded,
        LibrarySort.ReleaseDate,
        LibrarySort.Year,
        LibrarySort.Rating,
        LibrarySort.CriticRating,
        LibrarySort.Runtime,
        LibrarySort.PlayCount,
        LibrarySort.DatePlayed,
        LibrarySort.Random,
    ];
}
