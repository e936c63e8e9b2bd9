/*
 * Builds a library card once from a server library item: a primary image URL 480 pixels wide, a
 * placeholder gradient seeded by the library id so artless cards keep stable colours, and an icon
 * chosen from the collection type.
 */
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

/// <summary>Prebuilt library-card row for the Library page collection grid.</summary>
public sealed class MediaLibraryCardViewModel
{
    public required BaseItemDto Library { get; init; }

    public string Id => Library.Id;
    public string Name => Library.Name ?? "";
    public string? ImageUrl { get; private init; }
    public Microsoft.UI.Xaml.Media.Brush PlaceholderBrush { get; private init; } = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
    public string Glyph { get; private init; } = "";
    public string AutomationName => Name;

    public static MediaLibraryCardViewModel From(BaseItemDto library, EmbyJellyfinClient? client)
    {
        return new MediaLibraryCardViewModel
        {
            Library = library,
            ImageUrl = client?.ImageUrl(library.Id, "Primary", library.PrimaryImageTag, 480),
            PlaceholderBrush = MediaItemViewModel.PlaceholderGradient(library.Id),
            Glyph = GlyphFor(library.CollectionType),
        };
    }

    /// <summary>
    /// CollectionType is matched case-sensitively against the server's lowercase names; null or any
    /// other type gets the default glyph.
    /// </summary>
    private static string GlyphFor(string? collectionType) => collectionType switch
    {
        "movies" => "\uE8B2",
        "tvshows" => "\uE7F4",
        "music" => "\uE8D6",
        "books" => "\uE8A5",
        "photos" or "homevideos" => "\uEB9F",
        _ => "\uE8B7",
    };
}
