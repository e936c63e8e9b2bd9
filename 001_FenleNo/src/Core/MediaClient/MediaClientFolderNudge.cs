using System.Collections.Concurrent;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// After FenleNo writes to a folder that belongs to a server's media library, this
/// nudges the server-side plugin to re-list the matching server folder.
/// <para>
/// Best-effort by design: with no registration, or when the server is unreachable, no
/// nudge happens and the failure is only logged.
/// </para>
/// </summary>
public static class MediaClientFolderNudge
{
    /// <summary>local folder → where to nudge. Ordinal + case-insensitive to match Windows paths.</summary>
    private static readonly ConcurrentDictionary<string, Target> Targets =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Holds what to nudge for one registered local folder.
    /// </summary>
    private sealed record Target(EmbyJellyfinClient Client, string ServerFolder);

    /// <summary>
    /// Arm the nudge for the parent folder of <paramref name="localFilePath"/>: a write
    /// inside that folder re-lists <paramref name="serverFolder"/> on the server.
    /// </summary>
    public static void Register(string localFilePath, EmbyJellyfinClient client, string serverFolder)
    {
        // Last-resolved item wins, and "latest wins" also means a file that resolves to no
        // server library clears the target rather than leaving a stale one behind.
        Targets.Clear();
        // The dictionary is already cleared, so a path with no cloud parent leaves nothing
        // registered.
        var folder = DirectStreamResolver.CloudParentOf(localFilePath);
        if (folder is null) return;
        // An empty or null server folder likewise ends with no target at all.
        if (serverFolder is not { Length: > 0 }) return;
        Targets[folder] = new Target(client, serverFolder);
    }

    /// <summary>Drop all registrations (the user signed out / changed server).</summary>
    public static void Clear() => Targets.Clear();

    /// <summary>
    /// Nudge the add-on after FenleNo wrote into <paramref name="localFolder"/>. Safe to
    /// call on every write; a folder with no registration is a no-op, and network errors are
    /// swallowed.
    /// </summary>
    public static async Task NotifyAsync(string localFolder, CancellationToken ct = default)
    {
        if (localFolder is not { Length: > 0 }) return;
        // The lookup uses the normalized folder, and keys also compare case-insensitively.
        if (!Targets.TryGetValue(DirectStreamResolver.NormalizePath(localFolder), out var target)) return;
        try
        {
            // A false result is not an error; it is only logged as "did not re-list".
            var ok = await FenleNoPluginClient.NotifyFolderChangedAsync(
                target.Client, target.ServerFolder, ct);
            // One line per written folder, and failures stay visible.
            MediaLog.Write(ok
                ? "[mediaclient] server re-listed " + target.ServerFolder
                : "[mediaclient] server did not re-list " + target.ServerFolder);
        }
        catch (Exception ex)
        {
            // This also catches cancellation of ct, so NotifyAsync never throws to its caller.
            MediaLog.Write("[mediaclient] folder nudge failed for "
                + target.ServerFolder + ": " + ex.Message);
        }
    }
}
