/*
 * Static gallery options read from and written to a SettingsStore supplied by Initialize; until
 * then, getters return their defaults and setters store nothing.
 */
namespace FenleNo.Core.Services;

/// <summary>
/// The Gallery's persisted options.
/// </summary>
public static class GallerySettings
{
    /// <summary>
    /// 500 MiB; also the fallback whenever the stored cache limit is missing, unparsable or not
    /// positive.
    /// </summary>
    public const long DefaultPreviewCacheMaxBytes = 500L * 1024 * 1024;
    public const int DefaultPageSize = 100;

    /// <summary>
    /// Preset sizes in bytes, from 100 MiB to 2 GiB.
    /// </summary>
    public static readonly long[] CacheSizeOptions =
    {
        100L * 1024 * 1024,
        200L * 1024 * 1024,
        500L * 1024 * 1024,
        1024L * 1024 * 1024,
        2048L * 1024 * 1024,
    };

    private static SettingsStore? _store;

    public static void Initialize(SettingsStore store) => _store = store;

    /// <summary>
    /// Shares its key with the player's video thumbnails switch.
    /// </summary>
    public static bool GenerateVideoPreviews
    {
        get => _store?.GetBool("player.videoThumbnailsEnabled", true) ?? true;
        set => _store?.Set("player.videoThumbnailsEnabled", value);
    }

    public static long PreviewCacheMaxBytes
    {
        // Stored as a decimal string; for example "0" or "-5" fails the v > 0 check and reads back
        // as 500 MiB.
        get => long.TryParse(_store?.Get("gallery.previewCacheMax", ""), out long v) && v > 0
            ? v
            : DefaultPreviewCacheMaxBytes;
        set => _store?.Set("gallery.previewCacheMax", value.ToString());
    }

    public static void ResetToDefaults()
    {
        // This writes the player's video thumbnails key too, since the two switches share it.
        GenerateVideoPreviews = true;
        PreviewCacheMaxBytes = DefaultPreviewCacheMaxBytes;
    }
}
