using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace FenleNo.Core.Utilities;

/// <summary>
/// Starting FenleNo at Windows logon through the per-user Run key. The key holds the
/// concrete executable path, so whatever launches it later must be that very file.
/// </summary>
internal static class LaunchAtLogin
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "FenleNo";

    /// <summary>Argument the logon path passes so FenleNo can tell a login from an interactive launch.</summary>
    public const string AutoStartArgument = "--autostart";

    /// <summary>Whether a launch-at-login command is present.</summary>
    public static bool IsEnabled
    {
        get
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(RunKey);
                return key?.GetValue(ValueName) is not null;
            }
            catch { return false; }
        }
    }

    public static void SetEnabled(bool enabled)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey, writable: true);
            // Without an existing Run key nothing is written; all registry failures are swallowed
            // so the toggle never throws.
            if (key is null) return;

            if (enabled)
            {
                if (Command() is { Length: > 0 } command)
                    key.SetValue(ValueName, command);
            }
            else if (key.GetValue(ValueName) is not null)
            {
                key.DeleteValue(ValueName, throwOnMissingValue: false);
            }
        }
        catch { }
    }

    /// <summary>
    /// Keeps an existing entry pointing at a binary that exists. Only adds the marker when
    /// the user was already launching at login.
    /// </summary>
    public static void Refresh()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKey, writable: true);
            if (key?.GetValue(ValueName) is not string command)
                return;

            // A working entry is left alone unless the marker is missing; then it is rewritten
            // with the found path and the marker.
            if (ExecutableIn(command) is { Length: > 0 } path && File.Exists(path))
            {
                if (!command.Contains(AutoStartArgument, StringComparison.OrdinalIgnoreCase))
                    key.SetValue(ValueName, $"\"{path}\" {AutoStartArgument}");
            }
            else if (Command() is { Length: > 0 } fresh)
            {
                key.SetValue(ValueName, fresh);
            }
        }
        catch { }
    }

    private static string? ExecutableIn(string command)
    {
        var trimmed = command.Trim();
        if (trimmed.Length == 0) return null;

        if (trimmed[0] == '"')
        {
            int close = trimmed.IndexOf('"', 1);
            // An empty quoted path or a missing closing quote yields null.
            return close > 1 ? trimmed[1..close] : null;
        }

        // Unquoted command line: try successively longer prefixes so a directory name
        // containing spaces still resolves.
        for (int i = trimmed.Length; i > 0; i--)
        {
            if (i >= trimmed.Length || trimmed[i] == ' ')
            {
                string candidate = trimmed[..i].TrimEnd();
                if (candidate.Length > 0 && File.Exists(candidate))
                    return candidate;
            }
        }
        int space = trimmed.IndexOf(' ');
        return space > 0 ? trimmed[..space] : trimmed;
    }

    private static string? Command()
    {
        // What is actually running, so the right value is always written.
        var path = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;
        return string.IsNullOrEmpty(path) ? null : $"\"{path}\" {AutoStartArgument}";
    }
}
