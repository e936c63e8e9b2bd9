namespace FenleNo.Core.Media;

/// <summary>
/// The artwork a folder carries for its audio, by the usual naming: an image
/// named after the track first, then cover, folder, front and album art.
/// </summary>
public static class SiblingArtwork
{
    private static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".webp", ".bmp", ".gif",
    };

    private static readonly string[] ConventionalNames = ["cover", "folder", "front", "album", "albumart", "albumartlarge"];

    /// <summary>
    /// The best-ranked image among <paramref name="names"/> for the audio file
    /// <paramref name="audioName"/>, or null when none is named by convention.
    /// </summary>
    public static string? Best(IEnumerable<string> names, string? audioName)
    {
        var trackStem = string.IsNullOrEmpty(audioName) ? null : Path.GetFileNameWithoutExtension(audioName);
        string? best = null;
        var bestRank = int.MaxValue;
        foreach (var name in names)
        {
            if (!ImageExtensions.Contains(Path.GetExtension(name)))
            {
                continue;
            }
            var stem = Path.GetFileNameWithoutExtension(name);
            var rank = trackStem is { Length: > 0 } && stem.Equals(trackStem, StringComparison.OrdinalIgnoreCase)
                ? 0
                : Array.FindIndex(ConventionalNames, n => n.Equals(stem, StringComparison.OrdinalIgnoreCase)) is var i and >= 0
                    ? i + 1
                    : int.MaxValue;
            // Ties keep the first name listed.
            if (rank < bestRank)
            {
                best = name;
                bestRank = rank;
            }
        }
        return best;
    }
}
