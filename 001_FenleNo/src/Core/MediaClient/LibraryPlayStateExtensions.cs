/*
 * Maps each library play-state filter to a localized label and to the server's Filters token, and
 * lists the states in the order a picker shows them.
 */
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

public static class LibraryPlayStateExtensions
{
    /// <summary>
    /// Any state other than Played or Unplayed, All included, falls through to the all-items label.
    /// </summary>
    public static string Label(this LibraryPlayState state) => Loc.T(state switch
    {
        LibraryPlayState.Played => "Media_FilterPlayed",
        LibraryPlayState.Unplayed => "Media_FilterUnplayed",
        _ => "Media_FilterAll",
    });

    /// <summary>The Emby/Jellyfin `Filters` token, or null for "no filter".</summary>
    public static string? FilterToken(this LibraryPlayState state) => state switch
    {
        LibraryPlayState.Played => "IsPlayed",
        LibraryPlayState.Unplayed => "IsUnplayed",
        _ => null,
    };

    public static readonly LibraryPlayState[] All =
    [
        LibraryPlayState.All,
        LibraryPlayState.Played,
        LibraryPlayState.Unplayed,
    ];
}
