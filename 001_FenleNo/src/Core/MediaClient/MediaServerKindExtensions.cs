namespace FenleNo.Core.MediaClient;

/// <summary>
/// Anything not containing "jellyfin" in any case, including null or empty, is taken as Emby.
/// </summary>
public static class MediaServerKindExtensions
{
    // Detected off the server's product name: "Jellyfin", otherwise Emby.
    public static MediaServerKind Detect(string productName)
        => (productName ?? "").ToLowerInvariant().Contains("jellyfin") ? MediaServerKind.Jellyfin : MediaServerKind.Emby;

    /// <summary>Chip / setup-screen label for the detected server kind.</summary>
    public static string DisplayName(this MediaServerKind kind) => kind switch
    {
        MediaServerKind.Jellyfin => "Jellyfin",
        MediaServerKind.Emby => "Emby",
        _ => "Media Server",
    };
}
