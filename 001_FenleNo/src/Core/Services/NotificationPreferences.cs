/*
 * Three notification switches kept in a SettingsStore, each reading as true when no store has been
 * set through Initialize.
 */
using System;

namespace FenleNo.Core.Services;

public static class NotificationPreferences
{
    private static SettingsStore? _store;

    public static void Initialize(SettingsStore store) => _store = store;

    public static bool ShowTransferActivityBadge
    {
        get => _store?.GetBool("notifications.transferBadge", true) ?? true;
        // Each setter raises the argument-less Changed event after writing, even when the value is
        // unchanged or no store is set.
        set { _store?.Set("notifications.transferBadge", value); Changed?.Invoke(); }
    }

    public static bool ShowUpdateAvailableIndicator
    {
        get => _store?.GetBool("notifications.updateIndicator", true) ?? true;
        set { _store?.Set("notifications.updateIndicator", value); Changed?.Invoke(); }
    }

    public static bool KeepRecentLogsBuffer
    {
        get => _store?.GetBool("notifications.logBuffer", true) ?? true;
        set { _store?.Set("notifications.logBuffer", value); Changed?.Invoke(); }
    }

    public static event Action? Changed;
}
