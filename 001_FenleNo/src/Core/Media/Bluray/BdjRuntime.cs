using System;
using System.IO;
using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Locates the Java runtime that backs the Blu-ray Java menus.
///
/// The runtime is looked for in <c>jre/</c> next to the executable; the libbluray jars must sit
/// in the application folder as well.
/// </summary>
internal static class BdjRuntime
{
    /// <summary>
    /// The jar names carry their version, so a different libbluray build counts as missing until
    /// these constants change.
    /// </summary>
    private const string MainJar = "libbluray-j2se-1.3.4.jar";
    private const string AwtJar = "libbluray-awt-j2se-1.3.4.jar";

    /// <summary>
    /// Resolved once, on first use.
    /// </summary>
    private static readonly System.Lazy<string?> Resolved = new(Locate, isThreadSafe: true);

    /// <summary>
    /// java.home for a Blu-ray VM, or null when none is available — without it the
    /// Java-backed menu is unreachable and every disc keeps the title list.
    /// </summary>
    public static string? JavaHome => Resolved.Value;

    /// <summary>
    /// The jars are checked on every call, unlike JavaHome, so jars added or removed later are
    /// noticed.
    /// </summary>
    public static bool IsAvailable => JavaHome != null && HasJars;

    /// <summary>Why there is no usable runtime, or empty when there is one — for the diagnostic record.</summary>
    public static string? Diagnosis
    {
        get
        {
            // The empty string marks success; null is never returned, despite the nullable type.
            if (JavaHome != null) return HasJars ? "" : $"{MainJar} is missing from the application folder";
            // Only MainJar is named in the message, although a missing AwtJar fails the check just
            // the same.
            return "no Java runtime is bundled (build it with native\\bdj-jre\\build.ps1)";
        }
    }

    private static bool HasJars =>
        File.Exists(Path.Combine(AppDirectory, MainJar)) && File.Exists(Path.Combine(AppDirectory, AwtJar));

    private static string AppDirectory => AppContext.BaseDirectory;

    private static string? Locate()
    {
        var bundled = Path.Combine(AppDirectory, "jre");
        // The runtime counts as present only if the server VM library exists; a jre folder without
        // it is reported and ignored.
        if (!File.Exists(Path.Combine(bundled, "bin", "server", "jvm.dll")))
        {
            MediaLog.Write($"[bluray] no bundled Java runtime at {bundled}");
            return null;
        }
        // Loading the runtime's own C runtime first, by absolute path, pins the version it was
        // built against. Best effort: a failed preload is not grounds to disable Java menus,
        // only to say so in the log.
        PreloadVisualCRuntime(Path.Combine(bundled, "bin"));
        return bundled;
    }

    private static void PreloadVisualCRuntime(string binDirectory)
    {
        foreach (var name in new[] { "vcruntime140.dll", "vcruntime140_1.dll", "msvcp140.dll" })
        {
            var path = Path.Combine(binDirectory, name);
            // A library the runtime does not ship is skipped silently; only one that exists and
            // fails to load is logged.
            if (File.Exists(path) && !NativeLibrary.TryLoad(path, out _))
                MediaLog.Write($"[bluray] could not preload {name} from the bundled Java runtime " +
                    "— a disc with Java menus will fall back to its title list");
        }
    }
}
