using Microsoft.Win32;

namespace FenleNo.Core.Services;

/// <summary>
/// Desktop-integration cleanup run at uninstall. It must NOT touch settings / database /
/// credentials — those stay across uninstall.
/// Installed file associations are app-owned ("FenleNo2.<ext>" ProgIds under
/// HKCU\Software\Classes) and are removed here, together with the Capabilities key, the
/// RegisteredApplications entry and the Applications\FenleNo.exe shell cache.
/// Never throws; failures are swallowed so uninstall proceeds.
/// </summary>
public static class UninstallCleanup
{
    private const string ProgIdPrefix = "FenleNo2.";
    private const string ClassesRoot = @"Software\Classes";

    public static int Run()
    {
        var removed = 0;
        // Each step is wrapped separately so a failure removing ProgIds still lets the capability
        // cleanup run.
        try { removed = RemoveProgIds(); } catch { }
        try { RemoveCapabilities(); } catch { }
        return removed;
    }

    private static int RemoveProgIds()
    {
        using var classes = Registry.CurrentUser.OpenSubKey(ClassesRoot, writable: true);
        if (classes is null)
            return 0;
        var removed = 0;
        foreach (var name in classes.GetSubKeyNames())
        {
            if (!name.StartsWith(ProgIdPrefix, StringComparison.OrdinalIgnoreCase))
                continue;
            // For "FenleNo2.pdf" this gives "pdf", used below to find the ".pdf" extension key.
            var extension = name[ProgIdPrefix.Length..];
            try
            {
                classes.DeleteSubKeyTree(name, throwOnMissingSubKey: false);
                removed++;
            }
            catch
            {
                // If the ProgId key could not be deleted, the extension key is left untouched.
                continue;
            }
            // Undo our own default-association edit if the Default value still points at us.
            try
            {
                // Opened on the same Classes key being enumerated; GetSubKeyNames was taken once,
                // so these edits don't change the loop.
                using var ext = classes.OpenSubKey("." + extension, writable: true);
                if (ext is null) continue;
                using (var owp = ext.OpenSubKey("OpenWithProgids", writable: true))
                    owp?.DeleteValue(name, throwOnMissingValue: false);
                // The default value is cleared only when it still names our ProgId, so an
                // association the user or another app set since is kept.
                if (ext.GetValue("") is string def && def == name)
                    ext.SetValue("", "");
            }
            catch { }
        }
        return removed;
    }

    private static void RemoveCapabilities()
    {
        using (var software = Registry.CurrentUser.OpenSubKey(@"Software", writable: true))
        {
            software?.DeleteSubKeyTree(@"FenleNo\Capabilities", throwOnMissingSubKey: false);
            // Drop the now-empty FenleNo vendor key too (harmless if something else is in it).
            // The cleanup is best-effort cosmetic, so swallow failures here too.
            try
            {
                using var vendor = software?.OpenSubKey("FenleNo");
                // Deleted only when fully empty, so anything else stored under FenleNo, such as
                // settings, survives.
                if (vendor is not null && vendor.SubKeyCount == 0 && vendor.ValueCount == 0)
                {
                    // The read handle is closed first so the vendor key is no longer held open
                    // when it is deleted.
                    vendor.Dispose();
                    software?.DeleteSubKey("FenleNo", throwOnMissingSubKey: false);
                }
            }
            catch { }
        }
        using (var registered = Registry.CurrentUser.OpenSubKey(@"Software\RegisteredApplications", writable: true))
            registered?.DeleteValue("FenleNo", throwOnMissingValue: false);
        // Removes only the shell cache entry for this executable, not the Applications key itself.
        using (var classes = Registry.CurrentUser.OpenSubKey(ClassesRoot, writable: true))
            classes?.DeleteSubKeyTree(@"Applications\FenleNo.exe", throwOnMissingSubKey: false);
    }
}
