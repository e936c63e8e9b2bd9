/*
 * Persists the recent-files switch, which defaults to true, and raises Changed with the newly
 * assigned value on every set, even when no store is set.
 */
using System;

namespace FenleNo.Core.Services;

public static class RecentFilesPreferences
{
    private static SettingsStore? _store;

    public static void Initialize(SettingsStore store) => _store = store;

    public static bool Enabled
    {
        get => _store?.GetBool("recentFiles.enabled", true) ?? true;
        set { _store?.Set("recentFiles.enabled", value); Changed?.Invoke(value); }
    }

    public static event Action<bool>? Changed;
}
