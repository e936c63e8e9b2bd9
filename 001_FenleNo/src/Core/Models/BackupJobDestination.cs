using System;

namespace FenleNo.Core.Models;

/// <summary>
/// One destination of a backup job.
/// </summary>
public class BackupJobDestination
{
    /// <summary>Local folder this destination backs up to.</summary>
    public string Path { get; set; } = "";

    /// <summary>Per-destination enable toggle.</summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>Time this destination last finished syncing; null if never.</summary>
    public DateTime? LastFinishTime { get; set; }
}
