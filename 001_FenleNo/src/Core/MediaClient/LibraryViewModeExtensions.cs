/*
 * Gives each library layout mode an icon-font glyph and a localized label, and lists the modes in
 * picker order; List is reached only through the default arms.
 */
using System.Collections.Generic;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

public static class LibraryViewModeExtensions
{
    /// <summary>
    /// Any value not matched, List included, gets the last glyph.
    /// </summary>
    public static string Glyph(this LibraryViewMode mode) => mode switch
    {
        LibraryViewMode.Poster => "\uE71D",
        LibraryViewMode.Thumbnail => "\uE80A",
        LibraryViewMode.Banner => "\uE8A9",
        _ => "\uE8FD",
    };

    public static string Label(this LibraryViewMode mode) => Loc.T(mode switch
    {
        LibraryViewMode.Poster => "Media_ViewPoster",
        LibraryViewMode.Thumbnail => "Media_ViewThumbnail",
        LibraryViewMode.Banner => "Media_ViewBanner",
        _ => "Media_ViewList",
    });

    public static readonly LibraryViewMode[] All =
    [
        LibraryViewMode.Poster,
        LibraryViewMode.Thumbnail,
        LibraryViewMode.Banner,
        LibraryViewMode.List,
    ];
}
