using System;
using System.Collections.Generic;
using System.IO;
using FenleNo.Core.Services;

namespace FenleNo.Core.Models;

/// <summary>
/// One dry-run pass's result for a backup job's preview — display-only.
/// </summary>
public class BackupSyncPreviewInfo
{
    /// <summary>Preview state as int32; 0 means still running.</summary>
    public int State { get; set; }

    /// <summary>Per-replica results.</summary>
    public List<BackupSyncPreviewReplicaInfo> Replicas { get; set; } = new();

    /// <summary>Directories the pass has finished comparing so far.</summary>
    public int DirsListed { get; set; }

    /// <summary>True when the sync would be held.</summary>
    public bool WouldHold { get; set; }

    /// <summary>Why <see cref="WouldHold"/> is true — "" when it isn't.</summary>
    public string HoldReason { get; set; } = "";

    /// <summary>True when deletion mirroring would change.</summary>
    public bool DeletionMirroringChanges { get; set; }

    /// <summary>Detail for <see cref="DeletionMirroringChanges"/>.</summary>
    public string DeletionMirroringDetail { get; set; } = "";

    /// <summary>Representative sample paths, as (who's missing it, relative path) pairs.</summary>
    public List<(string Missing, string RelativePath)> Samples { get; set; } = new();

    /// <summary>Set when this pass couldn't run at all — empty otherwise.</summary>
    public string Error { get; set; } = "";

    /// <summary>True while the pass is still running.</summary>
    public bool IsRunning => State == 0;
}

/// <summary>One replica's contribution to a <see cref="BackupSyncPreviewInfo"/>.</summary>
public class BackupSyncPreviewReplicaInfo
{
    /// <summary>This replica's filesystem root.</summary>
    public string Path { get; set; } = "";

    /// <summary>True when this entry is the job's source rather than a destination.</summary>
    public bool IsSource { get; set; }

    /// <summary>Entries present only on this replica.</summary>
    public ulong OnlyHere { get; set; }

    /// <summary>Entries missing on this replica.</summary>
    public ulong MissingHere { get; set; }

    /// <summary>Files whose content differs.</summary>
    public ulong Differ { get; set; }

    /// <summary>Files already matching — nothing would change here.</summary>
    public ulong Same { get; set; }

    /// <summary>Entries that would be deleted on this replica.</summary>
    public ulong WouldDelete { get; set; }

    /// <summary>Set when this replica was refused; null otherwise.</summary>
    public string? RefusalReason { get; set; }

    /// <summary>Files that could not be verified.</summary>
    public ulong Unverified { get; set; }

    /// <summary>A "Source" label for the source; otherwise the last path component of
    /// <see cref="Path"/>, or the whole path when it has none.</summary>
    public string Name => IsSource
        ? Loc.T("Backup_Replica_Source")
        : System.IO.Path.GetFileName(Path.TrimEnd('/')) is { Length: > 0 } leaf ? leaf : Path;
}
