namespace FenleNo.Core.Models;

/// <summary>
/// Verdict for one file path against a backup rule collection. Unlike
/// <see cref="BackupFileFilter.ShouldBackUpFile"/>, this keeps the path shape separate
/// from ordinary rules: a path above the backup root can only match folder / full-path
/// rules, not filename-only or wildcard-only rules.
/// </summary>
public enum BackupRuleTestOutcome
{
    /// <summary>
    /// The path passed every enabled rule and is included in the backup.
    /// </summary>
    BackedUp,
    SkippedByRule,
    /// <summary>
    /// The path lies above the backup root, so only folder or full-path rules could have matched
    /// it; filename-only and wildcard-only rules never decide this outcome.
    /// </summary>
    SkippedFolderAbove,
    SkippedSystemFile,
    /// <summary>
    /// The path is not under the source being tested, so no rule was consulted.
    /// </summary>
    OutsideSource,
    InvalidRule,
}

/// <summary>Per-rule verdict surfaced by the UI's live preview.</summary>
public enum BackupRuleVerdict
{
    /// <summary>No running job has produced this rule yet; the UI shows the pending tag.</summary>
    NotUsed,

    /// <summary>A backed-up row was last stamped while this rule existed and was enabled.</summary>
    Passes,

    /// <summary>A skipped row's reason names this rule's serialized form, or the path is inside an excluded folder.</summary>
    Skips,

    /// <summary>The token does not parse as any known rule shape.</summary>
    Invalid,
}
