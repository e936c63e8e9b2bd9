using System;
using FenleNo.Core.Services;

namespace FenleNo.Core.Models;

/// <summary>
/// One replica's live state for a backup job (the source, or one of its destinations).
/// Display-only.
/// </summary>
public class BackupReplicaInfo
{
    /// <summary>This replica's filesystem root.</summary>
    public string Path { get; set; } = "";

    /// <summary>True when this replica is the job's source.</summary>
    public bool IsSource { get; set; }

    /// <summary>Replica state as int32 — see <see cref="StateText"/> for the values.</summary>
    public int State { get; set; }

    /// <summary>Changes seen but not yet applied to this replica — 0 once caught up.</summary>
    public int PendingChanges { get; set; }

    /// <summary>Whether this replica's filesystem watcher is connected.</summary>
    public bool Watching { get; set; }

    /// <summary>Whether this replica's index is ready.</summary>
    public bool IndexReady { get; set; }

    /// <summary>Number of open sync issues for this replica.</summary>
    public int OpenIssues { get; set; }

    /// <summary>Extra detail for the current state — empty in the normal case.</summary>
    public string Message { get; set; } = "";

    /// <summary>A "Source" label for the source; otherwise the last path component of
    /// <see cref="Path"/>, or the whole path when it has none.</summary>
    public string Name => IsSource
        ? Loc.T("Backup_Replica_Source")
        : System.IO.Path.GetFileName(Path.TrimEnd('/')) is { Length: > 0 } leaf ? leaf : Path;

    /// <summary>Localized display string for <see cref="State"/>.</summary>
    public string StateText => State switch
    {
        1 => Loc.T("Backup_Replica_Scanning"),
        2 => Loc.T("Backup_Replica_Offline"),
        3 => Loc.T("Backup_Replica_Held"),
        4 => Loc.T("Backup_Replica_Error"),
        _ => Loc.T("Backup_Replica_Idle"),
    };

    /// <summary>"&lt;name&gt;: &lt;state&gt;[ (&lt;message&gt;)]".</summary>
    public string Summary => Message.Length > 0 ? $"{Name}: {StateText} ({Message})" : $"{Name}: {StateText}";
}
