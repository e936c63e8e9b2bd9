using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Models;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// Decides how a media client should fetch a playback entry so file bytes don't have to cross the
/// Emby/Jellyfin server when FenleNo can serve the same file on the client.
///
/// Two flavours of "external URL", handled the same way:
///
/// * The item's own video (the media source's path, possibly a FenleNo URL from a
///   <c>.strm</c>).
/// * Sidecars (subtitles etc.), resolved from the stream's own path.
///
/// Either way the server's own URL stays the fallback.
/// </summary>
public static class DirectStreamResolver
{
    /// The video URL to play: a direct FenleNo URL when the source resolves locally, otherwise
    /// the server's own stream URL.
    public static async Task<DirectStreamResolution> ResolveVideoUrlAsync(
        MediaServer server,
        EmbyJellyfinClient client,
        GrpcClientService grpc,
        MediaSourceResolver resolver,
        BaseItemDto item,
        MediaSourceInfo mediaSource,
        string? playSessionId,
        CancellationToken ct = default)
    {
        async Task<DirectStreamResolution> Fallback() => new DirectStreamResolution(
            await DiscAwareFallbackUrlAsync(
                ServerVideoUrl(client, item, mediaSource, playSessionId),
                client, item, mediaSource, playSessionId, ct),
            DirectStreamSource.ServerFallback, null);

        if (!server.IsDirectStreamEnabled) return await Fallback();

        // mediaSource.Path may be a FenleNo URL. ResolveLocalAsync gets the exact cloud path
        // from such a URL first.
        var local = await ResolveLocalAsync(server, grpc, resolver, mediaSource.Path, client, ct);
        var localUrl = local?.Url;
        if (string.IsNullOrEmpty(localUrl)) return await Fallback();

        // Tell the server plugin that this source is played directly.
        var hint = !string.IsNullOrEmpty(mediaSource.Path) ? mediaSource.Path : null;
        // The plugin is notified only once a local URL exists. A failed resolution leaves its
        // state unchanged.
        if (hint != null) await FenleNoPluginClient.SetDirectPlaybackAsync(client, hint, true, ct);
        return new DirectStreamResolution(localUrl, DirectStreamSource.DirectLocal, local!.CloudPath);
    }

    /// For a `.strm` source the server's direct-stream URL serves the <em>pointer text</em>, not
    /// the video. Ask the server for the same source as `"iso"` instead and use that URL when its
    /// content is a disc image; otherwise keep the given fallback.
    /// See <see cref="IsDiscImageAsync"/>.
    static async Task<string> DiscAwareFallbackUrlAsync(
        string fallback, EmbyJellyfinClient client, BaseItemDto item,
        MediaSourceInfo mediaSource, string? playSessionId, CancellationToken ct)
    {
        // Only .strm sources get the extra probe. Every other container plays from the plain
        // fallback untouched.
        if (mediaSource.StreamExtension != "strm") return fallback;
        var asDisc = client.DirectStreamUrl(item.Id, mediaSource.Id, "iso", playSessionId);
        if (string.IsNullOrEmpty(asDisc)) return fallback;
        // Costs one ranged request to the server each time a .strm source falls back.
        return await IsDiscImageAsync(asDisc, ct) ? asDisc : fallback;
    }

    static readonly HashSet<string> DiscExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "iso", "img", "bin", "udf", "bdmv",
    };

    static readonly HashSet<string> PlainMediaExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "mkv", "mp4", "m4v", "mov", "ts", "m2ts", "mts", "avi", "wmv", "flv", "webm",
        "mpg", "mpeg", "rmvb", "vob", "m3u8", "strm",
    };

    /// <summary>
    /// Reads the 5 bytes at offset 32769 (the volume descriptor identifier: "CD001" for
    /// ISO 9660, "BEA01" for UDF) with a single byte-range request, so this stays cheap even on
    /// large streamed files. False when the server doesn't answer with partial content.
    /// </summary>
    internal static async Task<bool> IsDiscImageAsync(string url, CancellationToken ct = default)
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Both ends are inclusive, so this asks for exactly 5 bytes, offsets 32769 through
            // 32773.
            request.Headers.Range = new RangeHeaderValue(32769, 32773);
            using var response = await http.SendAsync(request, ct);
            // A 200 would mean the whole file is coming back, so anything but 206 is treated as
            // not a disc.
            if (response.StatusCode != HttpStatusCode.PartialContent) return false;
            var bytes = await response.Content.ReadAsByteArrayAsync(ct);
            if (bytes.Length < 5) return false;
            var tag = Encoding.ASCII.GetString(bytes, 0, 5);
            return tag == "CD001" || tag == "BEA01";
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception) { return false; }
    }

    /// FenleNo URL for an external file (subtitle etc.), preferring a locally
    /// readable path and falling back to the server's own stream URL.
    public static async Task<string?> ResolveExternalStreamUrlAsync(
        MediaServer server, EmbyJellyfinClient client, GrpcClientService grpc,
        MediaSourceResolver resolver,
        MediaStreamInfo stream, string? itemId = null, string? mediaSourceId = null,
        CancellationToken ct = default)
    {
        var fallback = ServerExternalUrl(client, stream, itemId, mediaSourceId);
        if (!server.IsDirectStreamEnabled) return fallback;
        return await ResolveLocalUrlAsync(server, grpc, resolver, stream.Path, client, ct) ?? fallback;
    }

    /// A vlc-able URL for a FenleNo file given its absolute fenleno path,
    /// or null when it can't be read locally.
    public static async Task<string?> ResolveLocalUrlAsync(
        MediaServer server, GrpcClientService grpc, MediaSourceResolver resolver,
        string sourcePath, EmbyJellyfinClient? client = null,
        CancellationToken ct = default)
    {
        var r = await ResolveLocalAsync(server, grpc, resolver, sourcePath, client, ct);
        return r?.Url;
    }

    /// Like <see cref="ResolveLocalUrlAsync"/>, but also reports the fenleno path that actually
    /// resolved.
    public static async Task<LocalResolution?> ResolveLocalAsync(
        MediaServer server, GrpcClientService grpc, MediaSourceResolver resolver,
        string sourcePath, EmbyJellyfinClient? client = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(sourcePath)) return null;

        var rules = server.PathMappingRules;

        // When the server reports a FenleNo URL, the fenleno path it encodes is exact;
        // try that first.
        var embedded = CloudPathFromFenleNoUrl(sourcePath);

        // Insertion order is the priority order, and duplicates are dropped case-insensitively so
        // no path is probed twice.
        var candidates = new List<string>();
        void Add(string? path)
        {
            if (string.IsNullOrEmpty(path)) return;
            if (!candidates.Contains(path, StringComparer.OrdinalIgnoreCase)) candidates.Add(path);
        }

        if (embedded != null)
        {
            Add(embedded);
            Add(ApplyMappingsToServerCloudPath(rules, embedded));
        }

        // The server's own path, translated by the rules.
        Add(ApplyMappings(rules, sourcePath));
        // The embedded cloud path, translated by the rules.
        if (embedded != null) Add(ApplyMappings(rules, embedded));

        // Each candidate costs up to two gRPC calls, so the candidate order decides latency on a
        // miss.
        foreach (var candidate in candidates)
        {
            var local = await TryLocalPathAsync(grpc, resolver, candidate, ct);
            if (local != null)
            {
                if (embedded != null) MediaLog.Write("[mediaclient] strm URL resolved locally: " + candidate);
                return new LocalResolution(local, candidate);
            }
        }

        // FenleNo's listing may be stale: reveal the first candidate and try it once more.
        string? bestServerPath = candidates.FirstOrDefault();

        var canReveal = bestServerPath != null;
        if (canReveal) canReveal = await grpc.RevealPathAsync(bestServerPath!, ct);
        if (canReveal)
        {
            MediaLog.Write("[mediaclient] revealed after stale listing: " + bestServerPath);
            var local = await TryLocalPathAsync(grpc, resolver, bestServerPath!, ct);
            if (local != null) return new LocalResolution(local, bestServerPath!);
        }

        // The embedded cloud path was definitive; don't guess any further.
        if (embedded != null)
        {
            MediaLog.Write("[mediaclient] strm URL unresolved locally: " + embedded);
            return null;
        }

        // Ask the server-side bridge plugin, which knows the managed-path -> cloud-path mapping.
        var viaPlugin = client != null
            ? await FenleNoPluginClient.ResolveAsync(client, sourcePath, ct)
            : null;
        if (viaPlugin != null)
        {
            MediaLog.Write("[mediaclient] resolved via server plugin: " + sourcePath + " -> " + viaPlugin);
            var local = await TryLocalPathAsync(grpc, resolver, viaPlugin , ct);
            return local is null ? null : new LocalResolution(local , viaPlugin );
        }

        // With no candidates, nothing was tried locally, so the log points to missing mapping
        // rules.
        if (candidates.Count == 0)
            MediaLog.Write("[mediaclient] no mapping rule matches: " + sourcePath);
        return null;
    }

    /// Reads a `.strm` pointer the server reports as a media source and returns the URL it holds,
    /// the target's size when FenleNo knows it, and whether the target is a disc image.
    /// Null when the source isn't a `.strm` or no readable candidate holds a URL.
    /// Candidates: the rule-mapped server path, the plugin's cloud path (also rule-mapped), and
    /// every trailing part of the server path.
    public static async Task<StrmTarget?> ResolveStrmPointerAsync(
        MediaServer server, GrpcClientService grpc, MediaSourceResolver resolver, string? sourcePath, EmbyJellyfinClient? client = null,
        CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(sourcePath) || !sourcePath.EndsWith(".strm", StringComparison.OrdinalIgnoreCase))
            return null;

        var candidates = new List<string>();
        void Add(string? p)
        {
            if (string.IsNullOrEmpty(p)) return;
            if (!candidates.Contains(p, StringComparer.OrdinalIgnoreCase)) candidates.Add(p);
        }

        Add(ApplyMappings(server.PathMappingRules, sourcePath));
        // The server plugin may know the pointer's cloud path; also try it mapped through the rules.
        if (client is not null)
        {
            var viaPlugin = await FenleNoPluginClient.ResolveAsync(client, sourcePath, ct);
            if (viaPlugin is not null)
            {
                Add(viaPlugin);
                Add(ApplyMappingsToServerCloudPath(server.PathMappingRules, viaPlugin));
            }
        }
        // Every trailing part of the server path, for a volume mounted under a different root.
        foreach (var tail in PathTails(sourcePath)) Add(tail);
        if (candidates.Count == 0) return null;

        string? localPath = null, url = null;
        foreach (var candidate in candidates)
        {
            // Unreadable candidates are skipped. A readable one with no URL line is skipped too,
            // and the loop keeps looking.
            var contents = await ReadSmallFileAsync(grpc, resolver, candidate, ct);
            if (contents == null) continue;
            var body = FirstUrlLine(contents);
            if (body != null)
            {
                localPath = candidate;
                url = body;
                break;
            }
        }
        if (localPath is null || url is null) return null;

        long? size = null;
        var cloudPath = CloudPathFromFenleNoUrl(url);
        if (cloudPath is not null)
        {
            try
            {
                var info = await grpc.FindFileByPathAsync(cloudPath, ct);
                // A size of 0 is treated as unknown and left null rather than reported.
                if (info is not null && info.Size > 0) size = info.Size;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch (Exception) { /* best-effort */ }
        }

        // Runs after the size lookup and may add a network probe, see TargetIsDiscImageAsync.
        var isDisc = await TargetIsDiscImageAsync(url, ct);
        return new StrmTarget(url, size, isDisc);
    }

    static async Task<bool> TargetIsDiscImageAsync(string url, CancellationToken ct)
    {
        var path = url;
        // Query and fragment are cut off so "a.iso?x=1" still shows the "iso" extension.
        var cut = path.IndexOfAny(new[] { '?', '#' });
        if (cut >= 0) path = path[..cut];
        var slash = path.LastIndexOfAny(new[] { '/', '\\' });
        var dot = path.LastIndexOf('.');
        // The dot must come after the last separator and not be the final character.
        // "/dir.v2/file" and "name." both give no extension.
        var ext = dot > slash && dot >= 0 && dot < path.Length - 1 ? path[(dot + 1)..] : "";

        if (DiscExtensions.Contains(ext)) return true;
        // Known media extensions skip the network probe. Non-HTTP URLs with unknown extensions are
        // never probed either.
        if (PlainMediaExtensions.Contains(ext)) return false;
        if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return false;

        return await IsDiscImageAsync(url, ct);
    }

    /// A local read of a *small* file: its leading bytes, via a Range request to the file's
    /// FenleNo URL; null when it can't be read.
    static async Task<string?> ReadSmallFileAsync(
        GrpcClientService grpc, MediaSourceResolver resolver, string path, CancellationToken ct, int limit = 65_536)
    {
        try
        {
            var url = await TryLocalPathAsync(grpc, resolver, path, ct);
            if (url == null) return null;
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Reads at most limit bytes; the default 65,536 asks for bytes 0 through 65,535.
            request.Headers.Range = new RangeHeaderValue(0, limit - 1);
            using var response = await http.SendAsync(request, ct);
            // Unlike the disc probe, a full 200 response is accepted too. The Min below then cuts
            // the decoded text to the limit.
            if (!response.IsSuccessStatusCode) return null;
            var bytes = await response.Content.ReadAsByteArrayAsync(ct);
            // Decodes the buffer as UTF-8 without a length check, so a cut at the limit can split
            // a multibyte character.
            return Encoding.UTF8.GetString(bytes, 0, Math.Min(bytes.Length, limit));
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception) { return null; }
    }

    static List<string> PathTails(string path)
    {
        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var tails = new List<string>();
        // The last segment alone is left out, so a path with one segment gives no tails.
        for (var start = 0; start < segments.Length - 1; start++)
            tails.Add("/" + string.Join('/', segments.Skip(start)));
        return tails;
    }

    static string? FirstUrlLine(string contents)
    {
        foreach (var raw in contents.Split('\n'))
        {
            var line = raw.Trim();
            // Only the first line that is neither blank nor a comment counts. If it isn't http(s),
            // the result is null, and later lines are never examined.
            if (line.Length == 0 || line.StartsWith('#')) continue;
            return line.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || line.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                    ? line : null;
        }
        return null;
    }

    /// A vlc-able URL for this specific path, or null if it isn't a readable file right now.
    /// The file must be known to FenleNo, and the URL is built from its download URL template.
    static async Task<string?> TryLocalPathAsync(
        GrpcClientService grpc, MediaSourceResolver resolver, string path, CancellationToken ct)
    {
        try
        {
            // The stat runs before the download-URL request so that files FenleNo doesn't know
            // are logged as a miss.
            if (await grpc.FindFileByPathAsync(path, ct) is null) { MediaLog.Write("[mediaclient] local stat miss: " + path); return null; }
            var info = await grpc.GetDownloadUrlInfoAsync(path, ct);
            if (info is null || string.IsNullOrEmpty(info.UrlPathTemplate)) { MediaLog.Write("[mediaclient] no download URL for " + path); return null; }
            return resolver.ResolveStreamUrl(info.UrlPathTemplate);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex) { MediaLog.Write("[mediaclient] direct-stream resolve failed for " + path + ": " + ex.Message); return null; }
    }

    static string ServerVideoUrl(
        EmbyJellyfinClient client, BaseItemDto item, MediaSourceInfo mediaSource, string? playSessionId)
    {
        // StreamExtension carries the actual underlying container.
        var fileExt = mediaSource.StreamExtension;
        // A null URL from the client turns into "", and ResolveVideoUrlAsync returns that as the
        // fallback without checking it.
        return client.DirectStreamUrl(item.Id, mediaSource.Id, fileExt, playSessionId) ?? "";
    }

    static string? ServerExternalUrl(
        EmbyJellyfinClient client, MediaStreamInfo stream, string? itemId, string? mediaSourceId)
    {
        var delivery = stream.DeliveryUrl;
        // An absolute DeliveryUrl is used as-is. A relative one is resolved against the server's
        // base URL.
        if (!string.IsNullOrEmpty(delivery) && Uri.TryCreate(delivery, UriKind.Absolute, out var absolute))
            return absolute.ToString();
        if (!string.IsNullOrEmpty(delivery) && Uri.TryCreate(client.BaseUrl, delivery, out var relative))
            return relative.ToString();
        // Without a delivery URL, only subtitles that have an item id and a stream index can be
        // built. Other stream types get null.
        if (stream.Type == "Subtitle" && !string.IsNullOrEmpty(itemId)
            && stream.Index is { } index)
            return client.SubtitleStreamUrl(itemId, mediaSourceId, index, stream.Codec);
        return null;
    }

    /// Maps a server-reported path through the longest enabled rule whose remote prefix matches;
    /// the matched part is replaced by the local prefix, the rest is passed through.
    public static string? ApplyMappings(IReadOnlyList<PathMappingRule> rules, string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        var normalized = NormalizePath(path);
        foreach (var rule in rules.Where(r => r.Enabled && r.IsValid)
                                  .OrderByDescending(r => NormalizePath(r.RemotePrefix).Length))
        {
            if (!TryMatchPrefix(normalized, rule.RemotePrefix, out var tail)) continue;
            var local = NormalizePath(rule.LocalPrefix);
            // A root local prefix adds nothing, so the tail keeps its own leading slash. Rule
            // "/mnt/a" -> "/" maps "/mnt/a/b.mkv" to "/b.mkv", and an exact match gives "".
            var joined = NormalizePath((local == "/" || local == "\\" ? "" : local) + tail);
            // An exact match with a root local prefix leaves an empty join, which is reported as
            // "/".
            return joined.Length > 0 ? joined : "/";
        }
        return null;
    }

    /// Maps a fenleno path reported by the server: the longest leading run of its segments
    /// that an enabled rule's remote prefix ends with is replaced by that rule's local prefix.
    /// Null when no rule matches.
    internal static string? ApplyMappingsToServerCloudPath(IReadOnlyList<PathMappingRule> rules, string? cloudPath)
    {
        // The root path has no segments to match, so it never maps.
        if (string.IsNullOrEmpty(cloudPath) || cloudPath == "/") return null;
        var n = NormalizePath(cloudPath);
        var segs = n.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segs.Length == 0) return null;

        var live = rules.Where(r => r.Enabled && r.IsValid).ToList();

        // Tries the longest leading run first. For "/Movies/A/a.mkv" it checks "/Movies/A/a.mkv",
        // then "/Movies/A", then "/Movies" against the ends of the remote prefixes.
        for (var take = segs.Length; take >= 1; take--)
        {
            var head = "/" + string.Join('/', segs.Take(take));
            // The match is on the end of the remote prefix, so "/Movies" hits a rule whose remote
            // prefix is "/data/Movies". When several rules end the same way, the longest prefix
            // wins.
            var hit = live.Where(r => NormalizePath(r.RemotePrefix).Replace('\\', '/')
                                      .EndsWith(head, StringComparison.OrdinalIgnoreCase))
                          .OrderByDescending(r => NormalizePath(r.RemotePrefix).Length)
                          .FirstOrDefault();
            if (hit != null)
            {
                // head is rebuilt from segments, so it has the same length as the leading part of
                // n only because n is normalized to a single leading slash.
                var tail = n[head.Length..];
                var local = NormalizePath(hit.LocalPrefix);
                var joined = (local == "/" ? "" : local) + tail;
                return joined.Length > 0 ? joined : "/";
            }
        }

        return null;
    }

    /// Recovers the fenleno path that a FenleNo-hosted direct-stream URL already encodes:
    /// `http://host:port/static/<scheme>/<infoHost>/<passwordRequired>/<cloudPath...>`. When Emby's
    /// MediaSource.Path is such a URL, the trailing cloud path is exact. Null when it isn't one.
    internal static string? CloudPathFromFenleNoUrl(string? raw)
    {
        // The conditions read as empty-or-(not http and not https); && binds tighter than ||.
        if (string.IsNullOrEmpty(raw) || !raw.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            && !raw.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return null;
        var rest = raw[(raw.IndexOf("://", StringComparison.Ordinal) + 3)..];
        var slash = rest.IndexOf('/');
        if (slash < 0) return null;
        var path = rest[slash..];
        var q = path.IndexOfAny(new[] { '?', '#' });
        if (q >= 0) path = path[..q];
        if (!path.StartsWith("/static/", StringComparison.Ordinal)) return null;
        var parts = path["/static/".Length..].Split('/', 4);
        // Only the shape "/static/{http|https}/{host}/{true|false}/{path}" is accepted. The split
        // limit of 4 keeps all the slashes inside the cloud path in parts[3].
        if (parts.Length < 4 || (parts[0] != "http" && parts[0] != "https") || parts[2] is not ("true" or "false") || string.IsNullOrEmpty(parts[3])) return null;
        try
        {
            var cloud = Uri.UnescapeDataString(parts[3]);
            var normalized = NormalizePath(cloud.StartsWith('/') ? cloud : "/" + cloud);
            // A path that collapses to "/" is not treated as a file.
            return normalized.Length > 1 ? normalized : null;
        }
        catch (Exception) { return null; }
    }

    internal static string NormalizePath(string? s)
    {
        var p = (s ?? "").Trim();
        if (p.Length == 0) return "";
        p = p.Replace('\\', '/');
        // The slash run may never eat a UNC root's leading `//`, and a Windows drive
        // root's `C:/` slash is never stripped either.
        var unc = p.StartsWith("//", StringComparison.Ordinal);
        var core = new StringBuilder(p.Length);
        core.Append(p, 0, unc ? 2 : 0);
        for (var i = unc ? 2 : 0; i < p.Length; i++)
            if (p[i] != '/' || core.Length <= (unc ? 2 : 0) || core[^1] != '/') core.Append(p[i]);
        p = core.ToString();
        // Collapses slash runs after any UNC "//" head: "//srv//a///b/" becomes "//srv/a/b". A
        // lone "/" survives the trim loop.
        while (p.Length > 1 && p.EndsWith('/') && !p.EndsWith(":/", StringComparison.Ordinal))
            p = p[..^1];
        return p;
    }

    /// Whether `path` sits at or under `remotePrefix` (separator-aware, case-insensitive).
    internal static bool PathIsUnder(string path, string remotePrefix) =>
        TryMatchPrefix(NormalizePath(path), remotePrefix, out _);

    /// Fenleno parent directory of a fenleno path; "/" at the top level.
    internal static string? CloudParentOf(string cloudPath)
    {
        if (string.IsNullOrEmpty(cloudPath)) return null;
        var n = NormalizePath(cloudPath);
        var cut = n.LastIndexOf('/');
        // The cut > 0 check makes a top-level item such as "/a.mkv" give "/" rather than "".
        return cut > 0 ? n[..cut] : "/";
    }

    /// Parent folder of a server path. Accepts a server-local path or an embedded FenleNo URL;
    /// null when it cannot be read.
    internal static string? ServerFolderOf(string? serverPath)
    {
        if (string.IsNullOrEmpty(serverPath)) return null;
        // A FenleNo URL is reduced to its cloud path. Any other http(s) URL has no folder and
        // gives null.
        var p = CloudPathFromFenleNoUrl(serverPath) ?? serverPath;
        if (p.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || p.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return null;
        var n = NormalizePath(p);
        var cut = n.LastIndexOfAny(new[] { '/', '\\' });
        // A file at the root, or a bare name, has no parent folder here, so the result is null.
        return cut > 0 ? n[..cut] : null;
    }

    /// A path-segment match: `path` sits exactly at a prefix boundary (not mid-name). Returns the
    /// remainder of the path below the prefix (empty on an exact match).
    internal static bool TryMatchPrefix(string path, string remotePrefix, out string tail)
    {
        tail = "";
        var p = NormalizePath(path);
        var rp = NormalizePath(remotePrefix);
        if (p.Length == 0 || rp.Length == 0) return false;
        // A root prefix matches every normalized path, and the whole path becomes the tail.
        if (rp == "/") { tail = p; return true; }
        // A trailing slash (a drive root's) is dropped so the boundary check below applies.
        if (rp.EndsWith('/')) rp = rp[..^1];
        if (rp.Length == 0) return false;
        if (string.Equals(p, rp, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.Length <= rp.Length) return false;
        if (!p.StartsWith(rp, StringComparison.OrdinalIgnoreCase)) return false;
        // The boundary check stops prefix "/media/tv" from matching "/media/tvshows/x"; only
        // "/media/tv/x" gets through.
        if (p[rp.Length] != '/') return false;
        tail = p[rp.Length..];
        return true;
    }

    /// Everything the client needs out of one local resolution: the URL to stream from, and the
    /// fenleno path that actually resolved.
    public sealed record LocalResolution(string Url, string? CloudPath);

    /// A decoded pointer: its URL, the size when FenleNo knows it, and whether it points at a
    /// disc image.
    public sealed record StrmTarget(string Url, long? Size, bool IsDiscImage = false);
}
