using System.Text.Json.Serialization;

namespace FenleNo.Core.MediaClient;

/// <summary>One remote→local path-mapping rule.</summary>
public sealed class PathMappingRule
{
    [JsonPropertyName("id")] public string Id { get; set; } = Guid.NewGuid().ToString();
    /// <summary>Server-reported path prefix (POSIX), e.g. "/media/movies".</summary>
    [JsonPropertyName("remotePrefix")] public string RemotePrefix { get; set; } = "";
    /// <summary>Local path prefix, e.g. "M:\media" or "\\nas.example\media".</summary>
    [JsonPropertyName("localPrefix")] public string LocalPrefix { get; set; } = "";
    [JsonPropertyName("enabled")] public bool Enabled { get; set; } = true;

    /// <summary>
    /// Trims whitespace and trailing slashes but keeps a lone "/" or "\", so a root prefix is never
    /// reduced to empty.
    /// </summary>
    public static string Normalize(string? s)
    {
        var t = (s ?? "").Trim();
        // Strips repeatedly: "/media/movies//" becomes "/media/movies".
        while (t.Length > 1 && (t.EndsWith('/') || t.EndsWith('\\')))
            t = t[..^1];
        return t;
    }

    /// <summary>
    /// Returns a new rule with the same Id and leaves this one untouched.
    /// </summary>
    public PathMappingRule Normalized() => new()
    {
        Id = Id,
        RemotePrefix = Normalize(RemotePrefix),
        LocalPrefix = Normalize(LocalPrefix),
        Enabled = Enabled,
    };

    /// <summary>Editor-session copy (reference type, so the flyout can't
    /// half-edit the caller's live rule list before SAVE).</summary>
    public PathMappingRule Clone() => new()
    {
        Id = Id,
        RemotePrefix = RemotePrefix,
        LocalPrefix = LocalPrefix,
        Enabled = Enabled,
    };

    /// <summary>
    /// Validity only checks non-empty prefixes; it does not normalize first, so whitespace-only
    /// prefixes pass.
    /// </summary>
    [JsonIgnore]
    public bool IsValid => RemotePrefix.Length > 0 && LocalPrefix.Length > 0;
}
