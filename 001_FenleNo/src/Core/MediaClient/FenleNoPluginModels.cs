namespace FenleNo.Core.MediaClient;

/// <summary>One media → cloud mapping of the plugin (/FenleNo/PathMappings): a server folder
/// (ServerPrefix) that shows a FenleNo cloud folder (CloudPath).</summary>
public sealed class FenleNoPluginMapping
{
    public string ServerPrefix { get; set; } = "";
    public string CloudPath { get; set; } = "";
    public bool IsMounted { get; set; }
}

public sealed class FenleNoPluginMappingsResponse
{
    public List<FenleNoPluginMapping>? Mappings { get; set; }
    public string? Error { get; set; }
}

/// <summary>One cloud account configured on the server's FenleNo (/FenleNo/Clouds).</summary>
public sealed class FenleNoPluginCloud
{
    public string ServerPath { get; set; } = "";
    public string CloudApiName { get; set; } = "";
    public string UserName { get; set; } = "";
}

public sealed class FenleNoPluginCloudsResponse
{
    public List<FenleNoPluginCloud>? Clouds { get; set; }
    public string? Error { get; set; }
}

public sealed class FenleNoPluginResolveResponse
{
    public bool Found { get; set; }
    public string? CloudPath { get; set; }
    public string? Error { get; set; }
}

public sealed class FenleNoPluginDirectPlaybackResponse
{
    public bool Accepted { get; set; }
    public string? Error { get; set; }
}

public sealed class FenleNoPluginNotifyResponse
{
    public bool Refreshed { get; set; }
    public string? Error { get; set; }
}

/// <summary>The plugin answered with an error of its own (it is installed but unhealthy).</summary>
public sealed class FenleNoPluginException(string message) : Exception(message);

/// <summary>A cloud folder under the local FenleNo root.</summary>
public sealed record LocalCloudFolder(string Path, string CloudApiName, string UserName);

/// <summary>
/// Turns the plugin's mounts and the server's library paths into path-mapping rules:
/// splits a library path at its cloud folder, orders the local clouds to probe, and merges the
/// discovered rules into the user's own.
/// </summary>
public static class FenleNoPluginMapper
{
    /// <summary>A discovered rule: a server folder and the local path that shows the same files.</summary>
    public sealed record DiscoveredRule(string ServerPrefix, string LocalPath);

    /// <summary>
    /// A library path split at its cloud folder: <see cref="ServerFolderPath"/> is the server folder
    /// a rule maps, <see cref="CloudFolder"/> the cloud folder (first segment of the cloud path),
    /// <see cref="Remainder"/> the library's path under the cloud folder (what is probed) and
    /// <see cref="LocalSuffix"/> the path under the cloud folder that the server folder stands for.
    /// </summary>
    public sealed record LibrarySplit(string ServerFolderPath, string CloudFolder, string Remainder, string LocalSuffix);

    /// <summary>The split of a library path under the deepest mount holding it, or null outside every mount.</summary>
    public static LibrarySplit? SplitLibraryPath(string libraryPath, IReadOnlyList<FenleNoPluginMapping> mounts)
    {
        var library = DirectStreamResolver.NormalizePath(libraryPath);
        foreach (var mount in mounts.OrderByDescending(m => DirectStreamResolver.NormalizePath(m.ServerPrefix).Length))
        {
            var prefix = DirectStreamResolver.NormalizePath(mount.ServerPrefix);
            if (!DirectStreamResolver.TryMatchPrefix(library, mount.ServerPrefix, out var tail)) continue;
            var mountCloud = DirectStreamResolver.NormalizePath(mount.CloudPath).TrimEnd('/');
            var cloudPath = mountCloud + tail;
            var segments = cloudPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0) return null;
            var cloudFolder = segments[0];
            var remainder = cloudPath[(cloudPath.IndexOf(cloudFolder, StringComparison.Ordinal) + cloudFolder.Length)..];
            var mountSegments = mountCloud.Split('/', StringSplitOptions.RemoveEmptyEntries);
            // A mount at or above the cloud folder: the rule maps the server's view of the cloud folder.
            if (mountSegments.Length <= 1)
            {
                var serverFolder = mountSegments.Length == 1 ? prefix : prefix.TrimEnd('/') + "/" + cloudFolder;
                return new LibrarySplit(serverFolder, cloudFolder, remainder, "");
            }
            // A mount below the cloud folder maps the mount itself, at its path inside the cloud folder.
            var suffix = "/" + string.Join('/', mountSegments.Skip(1));
            return new LibrarySplit(prefix, cloudFolder, remainder, suffix);
        }
        return null;
    }

    /// <summary>
    /// The local clouds in probing order: those whose account the server lists under the same cloud
    /// folder first, then those named like the folder, then the rest.
    /// </summary>
    public static IEnumerable<LocalCloudFolder> CandidateOrder(
        IReadOnlyList<FenleNoPluginCloud> serverClouds, IReadOnlyList<LocalCloudFolder> local, string cloudFolder)
    {
        bool SameFolder(string path) => string.Equals(
            DirectStreamResolver.NormalizePath(path).Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault(),
            cloudFolder, StringComparison.OrdinalIgnoreCase);
        var accounts = serverClouds.Where(c => SameFolder(c.ServerPath))
            .Select(c => c.UserName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return local.OrderBy(l => accounts.Contains(l.UserName) ? 0 : SameFolder(l.Path) ? 1 : 2);
    }

    /// <summary>
    /// The existing rules (copied) with the discovered ones merged in: a rule for the same server
    /// folder gets the discovered local path, a new server folder gets a new rule.
    /// </summary>
    public static (List<PathMappingRule> Rules, int Added, int Updated) Merge(
        IReadOnlyList<PathMappingRule> existing, IReadOnlyList<DiscoveredRule> discovered)
    {
        var rules = existing.Select(r => r.Clone()).ToList();
        int added = 0, updated = 0;
        foreach (var rule in discovered)
        {
            var remote = DirectStreamResolver.NormalizePath(rule.ServerPrefix);
            var match = rules.FirstOrDefault(r => string.Equals(
                DirectStreamResolver.NormalizePath(r.RemotePrefix), remote, StringComparison.OrdinalIgnoreCase));
            if (match == null)
            {
                rules.Add(new PathMappingRule { RemotePrefix = remote, LocalPrefix = rule.LocalPath });
                added++;
            }
            else if (match.LocalPrefix != rule.LocalPath || !match.Enabled)
            {
                match.LocalPrefix = rule.LocalPath;
                match.Enabled = true;
                updated++;
            }
        }
        return (rules, added, updated);
    }
}
