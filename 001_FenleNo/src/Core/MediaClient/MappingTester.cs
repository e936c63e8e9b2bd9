/*
 * Checks a path-mapping rule against real server data. It samples up to 200 item paths from the
 * media server and picks the first one under the rule's remote prefix. It maps that path to a
 * local one and asks the gRPC service whether the file exists. Errors from sampling or from the
 * lookup become a Failure outcome rather than an exception.
 */
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// Validates a remote->local path mapping WITHOUT launching a player: asks the media
/// server for a sample of item paths, applies the mapping,
/// and checks the resulting local path on the fenleno.
/// </summary>
public static class MappingTester
{
    public enum OutcomeKind { Verified, LocalMissing, NoMatchingRemote, ServerEmpty, LocalUnavailable, InvalidRule, Failure }

    /// <summary>
    /// Verified and LocalMissing carry both paths, NoMatchingRemote carries a sample path, and
    /// Failure carries the exception message.
    /// </summary>
    public sealed record Outcome(
        OutcomeKind Kind,
        string? RemotePath = null,
        string? LocalPath = null,
        string? Sample = null,
        string? Message = null);

    public static async Task<Outcome> TestAsync(
        PathMappingRule rule,
        EmbyJellyfinClient client,
        GrpcClientService grpc,
        CancellationToken ct = default)
    {
        if (!rule.IsValid) return new Outcome(OutcomeKind.InvalidRule);

        List<string> paths;
        try { paths = await client.SampleItemPathsAsync(200, ct); }
        catch (Exception ex) { return new Outcome(OutcomeKind.Failure, Message: ex.Message); }
        if (paths.Count == 0) return new Outcome(OutcomeKind.ServerEmpty);

        var matched = paths.FirstOrDefault(p => DirectStreamResolver.PathIsUnder(p, rule.RemotePrefix));
        // The first server path is returned so the user can compare real remote paths with the
        // configured prefix.
        if (matched == null) return new Outcome(OutcomeKind.NoMatchingRemote, Sample: paths.FirstOrDefault());

        var localPath = DirectStreamResolver.ApplyMappings(new[] { rule }, matched);
        // A null mapping result is also reported as NoMatchingRemote, with the matched path as the
        // sample.
        if (localPath == null) return new Outcome(OutcomeKind.NoMatchingRemote, Sample: matched);

        try
        {
            var hit = await grpc.FindFileByPathAsync(localPath, ct);
            return hit != null
                ? new Outcome(OutcomeKind.Verified, matched, localPath)
                : new Outcome(OutcomeKind.LocalMissing, matched, localPath);
        }
        catch (Exception ex) { return new Outcome(OutcomeKind.Failure, Message: ex.Message); }
    }
}
