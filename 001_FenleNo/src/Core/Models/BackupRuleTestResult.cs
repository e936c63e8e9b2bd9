using System;
using System.Collections.Generic;

namespace FenleNo.Core.Models;

/// <summary>
/// Result of testing one job-relative path against a backup job's rules. It gives the deciding
/// rule, or a skipped ancestor folder, and every rule's verdict.
/// </summary>
public class BackupRuleTestResult
{
    public string RelativePath { get; set; } = "";

    /// <summary>Whether the path was found in the source.</summary>
    public bool FoundInSource { get; set; }

    public bool IsFolder { get; set; }

    public BackupRuleTestOutcome Outcome { get; set; }

    /// <summary>Index of the deciding rule within the full rule list; -1 when no rule decided it.</summary>
    public int RuleIndex { get; set; } = -1;

    /// <summary>Every rule's verdict, for inspection beyond just the single winner.</summary>
    public List<BackupRuleVerdict> RuleVerdicts { get; set; } = new();

    /// <summary>Names the skipped ancestor folder, when one decided the outcome; empty otherwise.</summary>
    public string SkippedFolder { get; set; } = "";

    /// <summary>Localized user-facing explanation of <see cref="Outcome"/>.</summary>
    public string Message { get; set; } = "";
}
