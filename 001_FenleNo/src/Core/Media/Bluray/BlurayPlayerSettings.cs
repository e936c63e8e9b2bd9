using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Immutable per-open libbluray player settings: menu/audio/subtitle language,
/// the per-disc BD-J storage root and whether the disc is played in 3D.
/// </summary>
internal sealed record BlurayPlayerSettings(string Language, string StorageRoot, bool Has3D)
{
    /// <summary>
    /// A UI language starting with "zh" in any case maps to "chi". Everything else, including null
    /// or empty, maps to "eng".
    /// </summary>
    public static BlurayPlayerSettings For(string uiLanguage, string storageRoot, bool has3D) =>
        new((uiLanguage ?? "").StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? "chi" : "eng",
            storageRoot, has3D);

    /// <summary>
    /// Applies the player settings to an open libbluray handle: languages,
    /// country code, player profile, display capabilities, the BD-J runtime when
    /// one is available, and the persistent and cache storage under the
    /// per-disc storage root.
    /// </summary>
    public void ApplyTo(nint handle)
    {
        // The same Language value goes to three settings so they always agree.
        BlurayNative.bd_set_player_setting_str(handle, 16, Language);
        BlurayNative.bd_set_player_setting_str(handle, 17, Language);
        BlurayNative.bd_set_player_setting_str(handle, 18, Language);
        BlurayNative.bd_set_player_setting_str(handle, 19, "us");
        // Written for every disc. The 3D block below overwrites the same setting, so it must stay
        // after this line.
        BlurayNative.bd_set_player_setting(handle, 31, 784);
        BlurayNative.bd_set_player_setting(handle, 25, uint.MaxValue);
        BlurayNative.bd_set_player_setting(handle, 26, uint.MaxValue);
        BlurayNative.bd_set_player_setting(handle, 27, uint.MaxValue);
        BlurayNative.bd_set_player_setting(handle, 24, Has3D ? 1u : 0u);

        if (Has3D)
        {
            // 3D discs get a different player profile.
            BlurayNative.bd_set_player_setting(handle, 31, 0x130240u);
            MediaLog.Write($"[bluray] 3D disc — declaring Profile 5 v2.4 (0x{0x130240:X})");
        }

        BlurayNative.bd_select_stream(handle, 1, 1, 0);

        BlurayNative.bd_set_player_setting(handle, 256, 0);

        // The BD-J runtime is configured only when one is available.
        string? java = BdjRuntime.JavaHome;
        if (java is not null)
        {
            BlurayNative.bd_set_player_setting_str(
                handle, 514, java);
            BlurayNative.bd_set_player_setting(
                handle, 257, 1);
        }

        // Both directories are created before either path is handed over. Any failure therefore
        // leaves both storage settings unset, while the settings above stay applied.
        try
        {
            Directory.CreateDirectory(Path.Combine(StorageRoot, "persistent"));
            Directory.CreateDirectory(Path.Combine(StorageRoot, "cache"));
            BlurayNative.bd_set_player_setting_str(
                handle, 512,
                Path.Combine(StorageRoot, "persistent"));
            BlurayNative.bd_set_player_setting_str(
                handle, 513,
                Path.Combine(StorageRoot, "cache"));
        }
        catch (Exception ex)
        {
            // Logged and swallowed, so opening continues without BD-J storage.
            MediaLog.Write("[bluray] could not prepare BD-J storage: " + ex.Message);
        }
    }
}
