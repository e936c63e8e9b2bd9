/*
 * Builds cast and crew chips from either a person entry in item details or a full person item,
 * filling name, role, image URL and placeholder gradient.
 */
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// One cast/crew chip, prepared when item details arrive.
/// </summary>
public sealed class MediaPersonViewModel
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public string Role { get; init; } = "";
    public bool HasRole => Role.Length > 0;
    public string? ImageUrl { get; init; }
    public Microsoft.UI.Xaml.Media.Brush PlaceholderBrush { get; init; } = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);

    /// <summary>Screen-reader name (UIA AutomationProperties).</summary>
    public string AutomationName => HasRole ? Name + ", " + Role : Name;

    /// <summary>Cast/crew row from <see cref="PersonInfo"/>.</summary>
    public static MediaPersonViewModel From(PersonInfo person, EmbyJellyfinClient? client, int maxWidth = 200)
    {
        // A person with no id gets an empty Id and no image URL, and the gradient is seeded from
        // the name instead, or from "?" when that is missing too.
        var id = person.Id ?? "";
        // Role stays empty when the server sends none, which turns HasRole off and leaves
        // AutomationName as just the name.
        return new MediaPersonViewModel
        {
            Id = id,
            Name = person.Name ?? "",
            Role = person.Role ?? "",
            ImageUrl = id.Length > 0 ? client?.ImageUrl(id, "Primary", person.PrimaryImageTag, maxWidth) : null,
            PlaceholderBrush = MediaItemViewModel.PlaceholderGradient(id.Length > 0 ? id : (person.Name ?? "?")),
        };
    }

    /// <summary>Cast/crew row from a person item.</summary>
    public static MediaPersonViewModel From(BaseItemDto person, EmbyJellyfinClient? client, int maxWidth = 240) => new()
    {
        Id = person.Id!,
        Name = person.Name ?? "",
        ImageUrl = client?.ImageUrl(person.Id, "Primary", person.PrimaryImageTag, maxWidth),
        PlaceholderBrush = MediaItemViewModel.PlaceholderGradient(person.Id!),
    };
}
