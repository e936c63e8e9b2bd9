using System.Reflection;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// Network identity for the built-in media client plus the settings key that holds its
/// device id. <see cref="Initialize"/> wires the settings store once at startup.
/// </summary>
public static class MediaClientFeature
{
    /// <summary>SettingsStore key for the client UUID that forms the Emby/Jellyfin device id.</summary>
    private const string DeviceIdKey = "mediaclient.deviceId";
    /// <summary>The Emby "Client" string. Fixed by design — must never be localized.</summary>
    public const string ClientName = "FenleNo";
    /// <summary>The Emby "Device" string. Fixed by design — must never be localized.</summary>
    public const string DeviceName = "FenleNo (Windows)";

    private static SettingsStore? _settings;
    private static string? _deviceId;

    /// <summary>
    /// Wire the feature to its settings store. Idempotent; call once during host startup
    /// before any Emby/Jellyfin request is made.
    /// </summary>
    public static void Initialize(SettingsStore settings)
    {
        // The first store passed in wins; later calls leave it unchanged.
        _settings ??= settings;
    }

    /// <summary>
    /// The assembly's major.minor.build version, sent as the Emby device <c>Version</c>.
    /// Reads the assembly version directly.
    /// </summary>
    public static string AppVersion
    {
        get
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version is not null ? $"{version.Major}.{version.Minor}.{version.Build}" : "1.0";
        }
    }

    /// <summary>
    /// The stable device id, generated on first read and persisted afterwards.
    /// </summary>
    public static string DeviceId
    {
        get
        {
            // The cached id is returned without touching the settings store again.
            if (_deviceId is { Length: > 0 }) return _deviceId;
            var stored = _settings?.Get(DeviceIdKey, "") ?? "";
            // An id that is already stored takes priority, so the device keeps one identity across
            // runs.
            if (stored.Length > 0) return _deviceId = stored;
            var created = Guid.NewGuid().ToString();
            // Before Initialize the store is null, so the new id is kept for this process only and
            // a later run makes another.
            _settings?.Set(DeviceIdKey, created);
            return _deviceId = created;
        }
    }
}
