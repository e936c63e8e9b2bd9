using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace FenleNo.Core.Services;

/// <summary>
/// Writes a user's file associations for each checked extension:
/// <code>
/// HKCU\Software\Classes\FenleNo2.&lt;ext&gt;           → the file type
/// HKCU\Software\Classes\.&lt;ext&gt;\OpenWithProgids       → appears under "Open with"
/// HKCU\Software\FenleNo\Capabilities                → picked up as default app
/// HKCU\Software\RegisteredApplications                 → ditto
/// </code>
///
/// Everything is written under HKCU and needs no elevation. The user's
/// <c>UserChoice</c> is only read, never written.
/// </summary>
public static class FileAssociationService
{
    /// <summary>
    /// The application name shown by Windows. Also used as the capabilities and
    /// applications key name.
    /// </summary>
    private const string AppName = "FenleNo";

    /// <summary>
    /// Our own namespace, so <see cref="Apply"/> only ever deletes keys it
    /// created.
    /// </summary>
    private const string ProgIdPrefix = "FenleNo2.";

    private const string ClassesRoot = @"Software\Classes";
    private const string CapabilitiesKey = @"Software\FenleNo\Capabilities";
    private const string RegisteredApplicationsKey = @"Software\RegisteredApplications";
    private const string FileExtsKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts";
    /// <summary>
    /// Association-changed event with no item, so both item pointers are zero.
    /// </summary>
    private const int ShcneAssocChanged = 0x08000000;
    private const uint ShcnfIdList = 0x0000;

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, uint flags, nint item1, nint item2);

    /// <summary>
    /// Full path of this executable — what the registry points at.
    /// </summary>
    public static string ExecutablePath =>
        Environment.ProcessPath
        ?? Process.GetCurrentProcess().MainModule?.FileName
        ?? "";

    /// <summary>
    /// The fixed name is used only when the path is empty. The Applications key is named after
    /// this.
    /// </summary>
    private static string ExecutableName =>
        Path.GetFileName(ExecutablePath) is { Length: > 0 } name ? name : "FenleNo.exe";

    /// <summary>
    /// For example, "mp4" gives "FenleNo2.mp4". Unregister deletes keys only under this prefix.
    /// </summary>
    private static string ProgId(string extension) => ProgIdPrefix + extension;

    /// <summary>
    /// Quoted with <c>%1</c>, so no argument — a URL with spaces and ?&amp;, a
    /// path with spaces — breaks the parse.
    /// </summary>
    private static string OpenCommand => $"\"{ExecutablePath}\" \"%1\"";

    // ------------------------------------------------------------------
    // Queries
    // ------------------------------------------------------------------

    /// <summary>
    /// True when <paramref name="extension"/> has a command under our own
    /// <c>shell\open</c>.
    /// </summary>
    public static bool IsRegistered(string extension)
    {
        // Any non-empty command counts, even one aimed at an older install path;
        // RefreshCommandPath repairs those. A read failure counts as not registered.
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(OpenCommandKey(extension));
            var value = key?.GetValue("") as string;
            return value is { Length: > 0 };
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// True when double-click on <paramref name="extension"/> reaches our own ProgID.
    /// </summary>
    public static bool OpensWithUs(string extension)
    {
        try
        {
            // A recorded user choice decides alone. The HKCU Classes default is checked only when
            // no choice exists.
            var choice = UserChoice(extension);
            if (choice is { Length: > 0 })
            {
                return choice == ProgId(extension);
            }

            using var classKey = Registry.CurrentUser.OpenSubKey($@"{ClassesRoot}\.{extension}");
            var value = classKey?.GetValue("") as string;
            return value is { Length: > 0 } && value == ProgId(extension);
        }
        catch
        {
            return false;
        }
    }

    private static string OpenCommandKey(string extension) =>
        @$"{ClassesRoot}\{ProgId(extension)}\shell\open\command";

    /// <summary>
    /// The ProgID Windows records as the user's choice for
    /// <paramref name="extension"/>, or <c>null</c> when there is none.
    /// </summary>
    private static string? UserChoice(string extension)
    {
        try
        {
            // Only read. A missing key gives null, which callers treat as no choice.
            using var key = Registry.CurrentUser.OpenSubKey($@"{FileExtsKey}\.{extension}\UserChoice");
            return key?.GetValue("ProgId") as string;
        }
        catch
        {
            return null;
        }
    }

    // ------------------------------------------------------------------
    // Write
    // ------------------------------------------------------------------

    /// <summary>
    /// Registers (<paramref name="register"/> = <c>true</c>) or clears the given
    /// extensions, under our own ProgID in HKCU. Returns how many changed.
    /// Clearing leaves the extension's association with some other app
    /// untouched unless it was literally ours.
    /// </summary>
    public static int Apply(IEnumerable<string> extensions, bool register)
    {
        // Without a path the command would be "" "%1", so nothing is written and 0 is returned.
        if (ExecutablePath.Length == 0)
        {
            return 0;
        }

        var changed = 0;
        foreach (var extension in extensions)
        {
            // An extension already in the wanted state is skipped, so this never refreshes a stale
            // command path.
            var current = IsRegistered(extension);
            if (current == register)
            {
                continue;
            }

            // A failed write is not counted, and the loop goes on with the next extension.
            var ok = register ? Register(extension) : Unregister(extension);
            if (ok)
            {
                changed++;
            }
        }

        // When nothing changed, capabilities are not rebuilt and Explorer is not notified.
        if (changed == 0)
        {
            return 0;
        }

        // Rebuilt from what the registry holds for the whole catalog, not from this call's list,
        // so earlier registrations stay listed.
        WriteCapabilities();
        NotifyShell();
        return changed;
    }

    private static bool Register(string extension)
    {
        try
        {
            var progId = ProgId(extension);
            using (var key = Registry.CurrentUser.CreateSubKey($@"{ClassesRoot}\{progId}"))
            {
                // The localized template receives the upper-cased extension; for example, "mp4"
                // gives "MP4".
                var friendly = string.Format(Loc.T("Assoc_FileTypeName"),
                    extension.ToUpperInvariant());
                key.SetValue("", friendly);
                key.SetValue("FriendlyTypeName", friendly);

                using (var icon = key.CreateSubKey("DefaultIcon"))
                {
                    // Uses icon index 0 of the executable.
                    icon.SetValue("", $"\"{ExecutablePath}\",0");
                }

                using (var open = key.CreateSubKey(@"shell\open"))
                {
                    open.SetValue("FriendlyAppName", AppName);
                    using (var command = open.CreateSubKey("command"))
                    {
                        command.SetValue("", OpenCommand);
                    }
                }
            }

            // Listing ourselves here is what puts this app in "Open with", even
            // while another app still owns the plain association.
            using (var with = Registry.CurrentUser.CreateSubKey(
                       $@"{ClassesRoot}\.{extension}\OpenWithProgids"))
            {
                // Only the value name matters; the value carries no data.
                with.SetValue(progId, Array.Empty<byte>(), RegistryValueKind.None);
            }

            // Only while no user choice is recorded, and only when the plain
            // default is empty or already ours.
            if (UserChoice(extension) == null)
            {
                using var plain = Registry.CurrentUser.CreateSubKey($@"{ClassesRoot}\.{extension}");
                var current = plain.GetValue("") as string;
                if (current is not { Length: > 0 } || current == progId)
                {
                    plain.SetValue("", progId);
                }
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Removes only our own ProgID and our own <c>OpenWithProgids</c> entry. The
    /// plain <c>.ext\(Default)</c> value is cleared only when it still names
    /// our ProgID — otherwise it belongs to another app and is left alone.
    /// </summary>
    private static bool Unregister(string extension)
    {
        try
        {
            var progId = ProgId(extension);
            // With false, a missing ProgID key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(@$"{ClassesRoot}\{progId}", false);

            using (var with = Registry.CurrentUser.OpenSubKey(
                       $@"{ClassesRoot}\.{extension}\OpenWithProgids", true))
            {
                // Entries other apps put in OpenWithProgids stay.
                with?.DeleteValue(progId, throwOnMissingValue: false);
            }

            using (var plain = Registry.CurrentUser.OpenSubKey($@"{ClassesRoot}\.{extension}", true))
            {
                if (plain?.GetValue("") is string current && current == progId)
                {
                    // Emptied rather than deleted. OpensWithUs and Register both treat an empty
                    // default as unowned.
                    plain.SetValue("", "");
                }
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Rewrites the registration of every extension whose command under our
    /// ProgID points at a different path than the one running now. Extensions
    /// without a command are not touched.
    /// </summary>
    public static void RefreshCommandPath()
    {
        if (ExecutablePath.Length == 0)
        {
            return;
        }

        try
        {
            // Catches installs that moved since registering: a command naming the old folder no
            // longer equals OpenCommand.
            var registered = FileAssociationCatalog.AllExtensions
                .Where(extension => CommandOf(extension)
                    is { Length: > 0 } command && command != OpenCommand)
                .ToList();

            if (registered.Count == 0)
            {
                return;
            }

            foreach (var extension in registered)
            {
                // Register rewrites every value, including the friendly name in the current
                // language. Its result is ignored here.
                Register(extension);
            }

            // Also rewrites the Applications command, which holds the path too.
            WriteCapabilities();
            NotifyShell();
        }
        catch
        {
            // Best effort.
        }
    }

    /// <summary>The command under our own ProgID for <paramref name="extension"/>.</summary>
    private static string? CommandOf(string extension)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(OpenCommandKey(extension));
            return key?.GetValue("") as string;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// (Re)writes the capabilities and registered-applications keys from the
    /// extensions currently registered, each claimed by its own ProgID. With
    /// none registered, those keys are removed.
    /// </summary>
    private static void WriteCapabilities()
    {
        try
        {
            var registered = FileAssociationCatalog.AllExtensions
                .Where(IsRegistered)
                .ToList();

            if (registered.Count == 0)
            {
                using (var applications = Registry.CurrentUser.OpenSubKey(
                           RegisteredApplicationsKey, writable: true))
                {
                    applications?.DeleteValue(AppName, throwOnMissingValue: false);
                }

                // The Applications key goes too, since it would list no types.
                Registry.CurrentUser.DeleteSubKeyTree(CapabilitiesKey, false);
                Registry.CurrentUser.DeleteSubKeyTree(
                    $@"{ClassesRoot}\Applications\{ExecutableName}", false);
                return;
            }

            // Drop the old map so extensions no longer registered don't linger.
            Registry.CurrentUser.DeleteSubKeyTree(
                $@"{CapabilitiesKey}\FileAssociations", false);

            using (var capabilities = Registry.CurrentUser.CreateSubKey(CapabilitiesKey))
            {
                capabilities.SetValue("ApplicationName", AppName);
                capabilities.SetValue("ApplicationDescription",
                    Loc.T("Assoc_CapabilityDescription"));

                using var map = capabilities.CreateSubKey("FileAssociations");
                foreach (var extension in registered)
                {
                    // For example, ".mp4" = "FenleNo2.mp4". Each entry names the ProgID
                    // Register writes.
                    map.SetValue($".{extension}", ProgId(extension));
                }
            }

            using (var applications = Registry.CurrentUser.CreateSubKey(RegisteredApplicationsKey))
            {
                // The data is the capabilities path under HKCU. The value name must equal the
                // registeredAppName used by OpenWindowsDefaultApps.
                applications.SetValue(AppName, CapabilitiesKey);
            }

            // So a document with another program as its current default can still
            // be opened by this app from Explorer.
            var key = $@"{ClassesRoot}\Applications\{ExecutableName}";

            // Rebuild the supported list from scratch.
            Registry.CurrentUser.DeleteSubKeyTree($@"{key}\SupportedTypes", false);

            using var filetypes = Registry.CurrentUser.CreateSubKey(key);
            filetypes.SetValue("FriendlyAppName", AppName);

            using (var command = filetypes.CreateSubKey(@"shell\open\command"))
            {
                command.SetValue("", OpenCommand);
            }

            using var supported = filetypes.CreateSubKey("SupportedTypes");
            foreach (var extension in registered)
            {
                // Only the value names count; the data stays empty.
                supported.SetValue($".{extension}", "");
            }
        }
        catch
        {
            // Registering a capability is best-effort.
        }
    }

    // ------------------------------------------------------------------
    // Settings and shell
    // ------------------------------------------------------------------

    /// <summary>
    /// Opens the Windows Settings ▸ Default apps page for this application,
    /// so the user can make it the default there.
    /// </summary>
    public static void OpenWindowsDefaultApps()
    {
        try
        {
            // UseShellExecute is required for an ms-settings: URI, because there is no executable
            // to start.
            Process.Start(new ProcessStartInfo(
                $"ms-settings:defaultapps?registeredAppName={AppName}")
            {
                UseShellExecute = true,
            });
        }
        catch
        {
            // Settings could not be opened; nothing else to do.
        }
    }

    private static void NotifyShell()
    {
        try
        {
            // With zero items, the event concerns associations in general, not one file.
            SHChangeNotify(ShcneAssocChanged, ShcnfIdList, nint.Zero, nint.Zero);
        }
        catch
        {
            // Explorer repaints on its own schedule; the choice is already written.
        }
    }
}
