using Windows.System;

namespace FenleNo.Core.Services;

internal static class WinFspService
{
    private const string DownloadPage = "https://winfsp.dev/rel/";

    public static bool IsInstalled => ReadVersion() is not null;

    /// <summary>
    /// Installed version from the registry, or null when WinFsp isn't present. Probes both the
    /// SOFTWARE\WinFsp key and its WOW6432Node mirror.
    /// </summary>
    public static string? ReadVersion()
    {
        foreach (var path in new[] { @"SOFTWARE\WinFsp", @"SOFTWARE\WOW6432Node\WinFsp" })
        {
            try
            {
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                if (key is null) continue;
                var v = key.GetValue("Version")?.ToString();
                // An existing key with no Version value still counts as installed, so this returns
                // "" rather than null; only a missing key in both views yields null.
                return string.IsNullOrEmpty(v) ? "" : v;
            }
            catch { /* keep probing */ }
        }
        return null;
    }

    /// <summary>
    /// Opens the WinFsp download page in the user's default browser. They grab the
    /// installer themselves — nothing is auto-downloaded or run.
    /// </summary>
    public static async Task OpenDownloadPageAsync() => await Launcher.LaunchUriAsync(new Uri(DownloadPage));

    // WinFsp's settings key in the 32-bit view; MountUseMountmgrFromFSD is the value toggled below.
    private const string SettingsKey = @"SOFTWARE\WOW6432Node\WinFsp";
    private const string MountManagerValue = "MountUseMountmgrFromFSD";

    /// <summary>
    /// Whether the mount-manager setting is enabled. Read through the 64-bit registry view, the
    /// same view SetMountManagerAsync writes with /reg:64.
    /// </summary>
    public static bool IsMountManagerEnabled
    {
        get
        {
            try
            {
                using var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(
                    Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                using var key = hive.OpenSubKey(SettingsKey);
                // Any value other than a DWORD of exactly 1, including an absent value or key,
                // reads as disabled.
                return key?.GetValue(MountManagerValue) is int v && v == 1;
            }
            catch
            {
                return false;
            }
        }
    }

    public static async Task<WinFspSettingResult> SetMountManagerAsync(bool enabled)
    {
        try
        {
            // `add` and `delete` both write the same HKLM key, so both need elevation — one UAC prompt.
            var command = enabled
                ? @$"add ""HKLM\{SettingsKey}"" /v {MountManagerValue} /t REG_DWORD /d 1 /f /reg:64"
                : @$"delete ""HKLM\{SettingsKey}"" /v {MountManagerValue} /f /reg:64";
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = "reg.exe",
                Arguments = command,
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };
            using var process = System.Diagnostics.Process.Start(psi);
            // Start can return null without throwing; that is reported as a failure, not a
            // cancellation.
            if (process is null) return WinFspSettingResult.Failed;
            await process.WaitForExitAsync();
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            return WinFspSettingResult.Cancelled;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
            return WinFspSettingResult.Failed;
        }

        // The reg.exe exit code is not inspected; success is judged by re-reading the value
        // through the same 64-bit view, so a write that didn't land reports Failed.
        return IsMountManagerEnabled == enabled ? WinFspSettingResult.Changed : WinFspSettingResult.Failed;
    }
}

/// <summary>How a change of the WinFsp mount-manager setting ended.</summary>
internal enum WinFspSettingResult
{
    Changed,
    Cancelled,
    Failed,
}
