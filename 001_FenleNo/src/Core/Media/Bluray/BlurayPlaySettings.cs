using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// The persisted Blu-ray play mode, held in the shared settings store. The UI
/// reads and writes this one property rather than keeping its own copy.
/// </summary>
public static class BlurayPlaySettings
{
    private const string KeyPlayMode = "bluray.playMode";

    /// <summary>
    /// Null until Initialize. Reads then return Ask and writes are dropped.
    /// </summary>
    private static SettingsStore? _store;

    /// <summary>Bind to the shared SettingsStore at host start.</summary>
    public static void Initialize(SettingsStore store) => _store = store;

    /// <summary>
    /// Always a usable answer, even before `Initialize` or when the stored value
    /// no longer parses - an unrecognised word reads back as `Ask`.
    /// </summary>
    public static BlurayPlayMode PlayMode
    {
        get => Enum.TryParse(_store?.Get(KeyPlayMode, ""), out BlurayPlayMode m) ? m : BlurayPlayMode.Ask;
        // Stored as the enum member name, so renaming a member makes previously stored values read
        // back as Ask.
        set => _store?.Set(KeyPlayMode, value.ToString());
    }
}
