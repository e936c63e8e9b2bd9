namespace FenleNo.Core.MediaClient;

/// <summary>
/// Outcome of <see cref="IPathMappingConfigStore.ConfigurePlaybackAsync"/>:
/// a candidate plugin's auto-detection result that the UI layer maps to a
/// queue header, a persistent banner, and (on <see cref="Configured"/>) a
/// settings navigation. Lives in Core so the WinUI view model can pattern
/// match on it without depending on plugin-internal exception types.
/// </summary>
/// <remarks>
/// The exhaustive case set lets the caller's switch be a statement and still
/// compile-check that every outcome is handled.
/// </remarks>
public abstract record PluginAutoConfig
{
    /// <summary>Heuristic found libraries and wrote the mount rules. "N rules updated" (or matched) — not an error.</summary>
    public sealed record Configured(
        List<PathMappingRule> Rules,
        int Added,
        int Updated,
        FenleNoPluginInfo Info,
        int AccountsMatched = 0,
        int AccountsUnmatched = 0) : PluginAutoConfig;

    /// <summary>Plugin not installed/running — nothing to probe.</summary>
    public sealed record NotInstalled : PluginAutoConfig;

    /// <summary>Plugin reported an unhealthy state.</summary>
    public sealed record Unhealthy(string Message) : PluginAutoConfig;

    /// <summary>Plugin has no storage mounts. Fresh/healthy state — not an error.</summary>
    public sealed record NoMounts : PluginAutoConfig;

    /// <summary>Mounts exist but no accounts mirror server accounts — NOT a failure (the account guard is enforced at playback).</summary>
    public sealed record NoLocalAccounts(int ServerAccounts) : PluginAutoConfig;

    /// <summary>A plugin library path lies outside the mounts.</summary>
    public sealed record LibrariesOutsideMounts(string LibraryPath, string MountPrefix) : PluginAutoConfig;

    /// <summary>
    /// Genuine unexpected failure: gRPC/unknown error whose text matched no
    /// known no-data signature, or a probe/run error. Still banner-worthy —
    /// distinct from the dedicated outcomes above.
    /// </summary>
    public sealed record Failure(string Message) : PluginAutoConfig;
}

/// <summary>
/// Resolved direct-stream target for a PlaybackTarget. When
/// <see cref="IsDirect"/> is true, the player should use <see cref="Url"/>
/// directly. When false, fall back to Target.PlayUrl.
/// </summary>
public sealed record DirectStreamResolution(
    string Url,
    DirectStreamSource Source,
    string? LocalPath = null)
{
    /// <summary>
    /// Only DirectLocal counts as direct. Every other DirectStreamSource value, including any added
    /// to the enum later, leaves IsDirect false, so the player falls back to Target.PlayUrl even
    /// though Url is set. A new source that should open the file directly has to be added to this
    /// check as well. The check reads Source alone, so a null LocalPath does not change the result.
    /// </summary>
    public bool IsDirect => Source == DirectStreamSource.DirectLocal;
}
