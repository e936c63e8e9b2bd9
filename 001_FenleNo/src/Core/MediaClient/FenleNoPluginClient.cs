using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// Talks to the companion FenleNo plugin the server carries inside Emby or
/// Jellyfin: <c>FenleNo/Info</c>, <c>FenleNo/PathMappings</c>, <c>FenleNo/Clouds</c>,
/// <c>FenleNo/Resolve</c>, <c>FenleNo/PlaybackDirect</c> and
/// <c>FenleNo/NotifyFolderChanged</c>.
///
/// <para><b>It is an enhancement, never a requirement.</b> A missing plugin (HTTP 404),
/// an unhealthy plugin or a failed request is answered with “not available” or an
/// empty result wherever possible, so callers can fall back to their own probes.</para>
///
/// <para><b>Probing is cached.</b> <c>Info</c> is the cheap “is the plugin there?” query
/// and its answer, including “not available”, is remembered per server for ten minutes.</para>
/// </summary>
public static class FenleNoPluginClient
{
    private const int MaxFolderAttempts = 3;

    private static readonly TimeSpan ProbeTtl = TimeSpan.FromMinutes(10);
    private static readonly ConcurrentDictionary<string, Probe> ProbeCache = new(StringComparer.Ordinal);
    private sealed record Probe(FenleNoPluginInfo? Info, DateTime At);

    private sealed record LibraryScan(
        List<FenleNoPluginMapper.DiscoveredRule> Rules, int Unresolved, int Uncovered,
        string? SampleLibrary, string? SampleMount);

    public static void InvalidateProbe(string? baseUrl = null)
    {
        // A null or empty URL clears the probe cache for every server.
        if (!string.IsNullOrEmpty(baseUrl)) ProbeCache.TryRemove(baseUrl, out _);
        else ProbeCache.Clear();
    }

    public static async Task<FenleNoPluginInfo?> InfoAsync(
        EmbyJellyfinClient client, bool useCache = true, CancellationToken ct = default)
    {
        // The cache key is the exact string form of the base URL, compared ordinally. Two
        // spellings of the same server therefore get separate cache entries.
        var key = client.BaseUrl.ToString();
        var now = DateTime.UtcNow;
        // The age is compared in UTC, so a local clock shift does not stretch or shorten the
        // ten-minute window.
        if (useCache && ProbeCache.TryGetValue(key, out var cached) && now - cached.At < ProbeTtl)
            return cached.Info;

        FenleNoPluginInfo? info;
        try { info = await client.PluginRequestAsync<FenleNoPluginInfo>("/FenleNo/Info", null, null, ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e)
        {
            // A missing plugin (404) is expected and not logged; either way the
            // answer is cached as “not available” for the TTL.
            if (e is not MediaClientException { Status: HttpStatusCode.NotFound })
                MediaLog.Write($"[mediaclient] plugin probe failed on {key}: {e.Message}");
            info = null;
        }
        // Both a success and a failure (null) are cached under the same key. A "not available"
        // answer therefore suppresses Resolve and PlaybackDirect for the full TTL, unless
        // InvalidateProbe is called.
        ProbeCache[key] = new Probe(info, now);
        return info;
    }

    /// <summary>
    /// The server's media → cloud mappings, exactly as the plugin serves them. A 404
    /// is the “not installed” answer and yields an empty list.
    /// </summary>
    public static async Task<List<FenleNoPluginMapping>> PathMappingsAsync(
        EmbyJellyfinClient client, CancellationToken ct = default)
    {
        FenleNoPluginMappingsResponse response;
        try
        {
            response = await client.PluginRequestAsync<FenleNoPluginMappingsResponse>(
                "/FenleNo/PathMappings", null, null, ct);
        }
        catch (MediaClientException e) when (e.Status == HttpStatusCode.NotFound) { return new(); }
        // A body carrying an Error is treated as a plugin fault, not as "not installed".
        // AutoConfigureAsync maps this exception to Unhealthy.
        if (!string.IsNullOrEmpty(response.Error)) throw new FenleNoPluginException(response.Error);
        return response.Mappings ?? new();
    }

    /// <summary>
    /// The server's configured clouds. Empty when the plugin lacks the endpoint
    /// (HTTP 404); entries without a server path or user name are dropped.
    /// </summary>
    public static async Task<List<FenleNoPluginCloud>> CloudsAsync(
        EmbyJellyfinClient client, CancellationToken ct = default)
    {
        FenleNoPluginCloudsResponse response;
        try
        {
            response = await client.PluginRequestAsync<FenleNoPluginCloudsResponse>(
                "/FenleNo/Clouds", null, null, ct);
        }
        catch (MediaClientException e) when (e.Status == HttpStatusCode.NotFound) { return new(); }
        if (!string.IsNullOrEmpty(response.Error)) throw new FenleNoPluginException(response.Error);
        // A cloud with an empty ServerPath or UserName cannot be matched against a local folder,
        // so it is dropped.
        return (response.Clouds ?? new())
            .Where(c => c.ServerPath.Length > 0 && c.UserName.Length > 0)
            .ToList();
    }

    /// <summary>
    /// Asks the plugin for the cloud path behind a server path. Null when the plugin
    /// is not available, the path is not found, or the request fails.
    /// </summary>
    public static async Task<string?> ResolveAsync(
        EmbyJellyfinClient client, string serverPath, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(serverPath)) return null;
        // Without a plugin there is no request. This check reads the cached probe, so it costs
        // nothing while the probe is fresh.
        if (await InfoAsync(client, ct: ct) is null) return null;

        try
        {
            var response = await client.PluginRequestAsync<FenleNoPluginResolveResponse>(
                "/FenleNo/Resolve", null, PathQuery(serverPath), ct);
            if (!response.Found)
            {
                if (!string.IsNullOrEmpty(response.Error))
                    MediaLog.Write($"[mediaclient] plugin resolve({serverPath}): {response.Error}");
                return null;
            }
            // An entry that is found but has an empty CloudPath is reported the same way as not
            // found.
            return string.IsNullOrEmpty(response.CloudPath) ? null : response.CloudPath;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e)
        {
            MediaLog.Write($"[mediaclient] plugin resolve failed for {serverPath}: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Records the user's "play directly" choice in the running plugin.
    /// </summary>
    public static async Task<bool> SetDirectPlaybackAsync(
        EmbyJellyfinClient client, string serverPath, bool direct = true,
        CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(serverPath)) return false;
        if (await InfoAsync(client, ct: ct) is null) return false;

        try
        {
            var response = await client.PluginRequestAsync<FenleNoPluginDirectPlaybackResponse>(
                "/FenleNo/PlaybackDirect", HttpMethod.Post,
                new[] { ("Path", serverPath), ("Direct", direct ? "true" : "false") }, ct);
            if (!response.Accepted)
                MediaLog.Write($"[mediaclient] direct({serverPath}): {response.Error}");
            return response.Accepted;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e)
        {
            MediaLog.Write($"[mediaclient] direct failed for {serverPath}: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Tells the server a media folder changed so it can refresh it.
    /// </summary>
    public static async Task<bool> NotifyFolderChangedAsync(
        EmbyJellyfinClient client, string serverPath, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(serverPath)) return false;
        // Unlike Resolve and PlaybackDirect, this skips the Info probe and always sends the
        // request. A missing plugin then ends in the catch and returns false.
        try
        {
            var response = await client.PluginRequestAsync<FenleNoPluginNotifyResponse>(
                "/FenleNo/NotifyFolderChanged", HttpMethod.Post, PathQuery(serverPath), ct);
            if (!response.Refreshed)
                MediaLog.Write($"[mediaclient] notify({serverPath}): {response.Error}");
            return response.Refreshed;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e)
        {
            MediaLog.Write($"[mediaclient] notify failed for {serverPath}: {e.Message}");
            return false;
        }
    }

    private static (string, string)[] PathQuery(string value) => new[] { ("Path", value) };

    /// <summary>
    /// Enumerates every local fenleno the running FenleNo app exposes: folders
    /// directly under the root that carry a cloud-API user name, with their path,
    /// cloud-API name and user name. Empty when there is no service connection or
    /// the enumeration fails.
    /// </summary>
    public static async Task<List<LocalCloudFolder>> LocalCloudsAsync(
        GrpcClientService? grpc, CancellationToken ct = default)
    {
        if (grpc == null) return new();
        try
        {
            var clouds = new List<LocalCloudFolder>();
            await foreach (var item in grpc.GetSubFilesAsync("/", ct))
            {
                // Only directories that carry a cloud-API user name count as clouds. Plain folders
                // under the root are skipped.
                if (!item.IsDirectory || item.CloudApiUserName.Length == 0) continue;
                // When the service leaves Path empty, the path is rebuilt from the name under the
                // root, for example "Movies" becomes "/Movies".
                var path = !string.IsNullOrEmpty(item.Path)
                    ? item.Path : "/" + item.Name;
                clouds.Add(new LocalCloudFolder(path, item.CloudApiName, item.CloudApiUserName));
            }
            return clouds;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e)
        {
            MediaLog.Write($"[mediaclient] local cloud enumeration failed: {e.Message}");
            return new();
        }
    }

    /// <summary>
    /// Maps each configured library path onto a local cloud folder by checking
    /// whether the library's remainder exists under a candidate local cloud folder.
    /// Null when there is no service connection, no library path or no local cloud;
    /// otherwise the resolved rules with counts of unresolved folders and of library
    /// paths outside every mount.
    /// </summary>
    private static async Task<LibraryScan?> LibraryDrivenAsync(
        EmbyJellyfinClient client, List<FenleNoPluginMapping> mounts,
        GrpcClientService? grpc, CancellationToken ct)
    {
        if (grpc == null) return null;   // no local probe possible

        List<string> libraries;
        try { libraries = await client.LibraryPathsAsync(ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e)
        {
            MediaLog.Write($"[mediaclient] library paths unavailable: {e.Message}");
            // A failed library listing is handled like an empty one. The scan then returns null,
            // which lets the caller use the mount fallback.
            libraries = new();
        }
        if (libraries.Count == 0) return null;

        var local = await LocalCloudsAsync(grpc, ct);
        if (local.Count == 0) return null;

        List<FenleNoPluginCloud> serverClouds;
        try { serverClouds = await CloudsAsync(client, ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e)
        {
            MediaLog.Write($"[mediaclient] Clouds endpoint unavailable: {e.Message}");
            // Without the server's cloud list, matching still runs; CandidateOrder simply receives
            // no server clouds to order by.
            serverClouds = new();
        }
        MediaLog.Write($"[mediaclient] auto-config: {libraries.Count} library path(s), {local.Count} local cloud(s), {serverClouds.Count} server cloud(s)");

        var resolved = new Dictionary<string, FenleNoPluginMapper.DiscoveredRule>(StringComparer.OrdinalIgnoreCase);
        var attempts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        int uncovered = 0;
        string? sampleLibrary = null;

        foreach (var library in libraries)
        {
            ct.ThrowIfCancellationRequested();
            // A path outside every mount is counted rather than guessed at.
            var split = FenleNoPluginMapper.SplitLibraryPath(library, mounts);
            // Only the first library outside every mount is kept as the sample for the user-facing
            // message.
            if (split == null) { uncovered++; sampleLibrary ??= library; continue; }
            // Once a server folder has a rule, later libraries that split to the same folder add
            // nothing. The first match decides the local path.
            if (resolved.ContainsKey(split.ServerFolderPath)) continue;
            // Each server folder is probed at most MaxFolderAttempts (3) times. Several library
            // paths can split to the same folder, and without the cap each one would trigger
            // another full candidate scan. A resolved folder is skipped earlier, before the cap is
            // checked.
            if (attempts.GetValueOrDefault(split.ServerFolderPath) >= MaxFolderAttempts) continue;
            attempts[split.ServerFolderPath] = attempts.GetValueOrDefault(split.ServerFolderPath) + 1;

            var match = await FindLocalFolderAsync(grpc, serverClouds, local, split, ct);
            if (match == null)
            {
                MediaLog.Write($"[mediaclient] auto-config: no local match for '{library}' " +
                               $"(cloud '{split.CloudFolder}')");
                continue;
            }
            // The matched local cloud root is joined with the library's local suffix, then
            // normalized.
            var localPath = DirectStreamResolver.NormalizePath(match.Path + split.LocalSuffix);
            MediaLog.Write($"[mediaclient] auto-config: '{split.ServerFolderPath}' => '{localPath}' " +
                           $"(via '{library}')");
            resolved[split.ServerFolderPath] = new FenleNoPluginMapper.DiscoveredRule(
                split.ServerFolderPath, localPath);
        }

        // A folder counts as unresolved when it was attempted and never matched. Folders that were
        // skipped at the cap also stay in this count.
        var unresolved = attempts.Keys.Count(k => !resolved.ContainsKey(k));
        MediaLog.Write($"[mediaclient] auto-config: resolved {resolved.Count} cloud folder(s), " +
                       $"{unresolved} unresolved, {uncovered} outside every mount");
        return new LibraryScan(
            resolved.Values.ToList(), unresolved, uncovered, sampleLibrary,
            SampleMount: mounts.OrderByDescending(m => DirectStreamResolver.NormalizePath(m.ServerPrefix).Length)
                .FirstOrDefault()?.ServerPrefix);
    }

    /// <summary>
    /// Probes the candidate local cloud folders in order and returns the first under
    /// which the library's remainder exists.
    /// </summary>
    private static async Task<LocalCloudFolder?> FindLocalFolderAsync(
        GrpcClientService grpc, IReadOnlyList<FenleNoPluginCloud> serverClouds,
        IReadOnlyList<LocalCloudFolder> local, FenleNoPluginMapper.LibrarySplit split,
        CancellationToken ct)
    {
        foreach (var candidate in FenleNoPluginMapper.CandidateOrder(serverClouds, local, split.CloudFolder))
        {
            ct.ThrowIfCancellationRequested();
            var remote = DirectStreamResolver.NormalizePath(candidate.Path) + split.Remainder;
            // An empty root combined with an empty remainder would give an empty lookup path, so
            // it is probed as the root "/".
            if (remote.Length == 0) remote = "/";
            try
            {
                if (await grpc.FindFileByPathAsync(remote, ct) != null) return candidate;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch { /* treat a failed lookup as no match and try the next one */ }
        }
        return null;
    }

    /// <summary>
    /// Auto-discovers server → cloud-folder rules from the server's mounted media
    /// folders and merges them into the existing rules.
    ///
    /// <para><b>Primary path — library folders probed in the local cloud tree.</b>
    /// A folder only becomes a rule when the probe finds it.</para>
    ///
    /// <para><b>Fallback — the plugin's mounted mappings.</b> Used when the library
    /// scan produced no decision.</para>
    ///
    /// <para>A missing plugin, an unhealthy plugin, a failed read and a server without
    /// mounts each return their own outcome.</para>
    /// </summary>
    public static async Task<PluginAutoConfig> AutoConfigureAsync(
        EmbyJellyfinClient client, IReadOnlyList<PathMappingRule> existing,
        GrpcClientService? grpc, CancellationToken ct = default)
    {
        // The cache is bypassed here so that an install or removal within the last ten minutes is
        // seen.
        var info = await InfoAsync(client, useCache: false, ct: ct);
        if (info == null) return new PluginAutoConfig.NotInstalled();
        if (!info.IsHealthy) return new PluginAutoConfig.Unhealthy(info.Error);

        List<FenleNoPluginMapping> mappings;
        try { mappings = await PathMappingsAsync(client, ct); }
        catch (FenleNoPluginException e) { return new PluginAutoConfig.Unhealthy(e.Message); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e) { return new PluginAutoConfig.Failure(e.Message); }

        // Only mounted mappings with both prefixes set can produce rules. Everything later relies
        // on this filter.
        var mounts = mappings.Where(m => m.IsMounted && m.ServerPrefix.Length > 0
                                         && m.CloudPath.Length > 0).ToList();
        if (mounts.Count == 0) return new PluginAutoConfig.NoMounts();

        // Primary: probe the library folders in the local cloud tree.
        var scan = await LibraryDrivenAsync(client, mounts, grpc, ct);
        // A null scan means no local probe was possible, so it makes no decision and the code
        // falls through to the mount fallback.
        if (scan != null && scan.Rules.Count > 0)
        {
            var merged = FenleNoPluginMapper.Merge(existing, scan.Rules);
            return new PluginAutoConfig.Configured(merged.Rules, merged.Added, merged.Updated, info,
                scan.Rules.Count,
                scan.Unresolved);
        }
        // Rules are checked in a fixed order: resolved rules, then unresolved folders, then
        // libraries outside mounts, then the fallback. If this check moved below the fallback, a
        // server whose folders exist under no local cloud would get the coarse mount rules.
        if (scan is { Unresolved: > 0 })
            // The library roots were under a mount but no local cloud folder holds
            // them. Never a green light, and never the unguarded coarse rule.
            return new PluginAutoConfig.NoLocalAccounts(scan.Unresolved);
        // This branch is reached only when nothing was resolved and nothing was attempted. It
        // needs both samples to be non-empty to build its message. Otherwise the code falls
        // through to the fallback.
        if (scan is { Uncovered: > 0, SampleLibrary: { Length: > 0 }, SampleMount: { Length: > 0 } })
            return new PluginAutoConfig.LibrariesOutsideMounts(scan.SampleLibrary, scan.SampleMount);

        // Fallback: the plugin's own mounted mappings, used when the library scan
        // produced no decision.
        var fallback = FenleNoPluginMapper.Merge(
            existing,
            mounts.Select(m => new FenleNoPluginMapper.DiscoveredRule(m.ServerPrefix, m.CloudPath)).ToList());
        // The zero counts mark that these rules came from the fallback and not from the library
        // scan.
        return new PluginAutoConfig.Configured(fallback.Rules, fallback.Added, fallback.Updated, info, 0, 0);
    }
}
