using System;
using System.Collections.Generic;
using System.IO;
using FenleNo.Core.Services;

namespace FenleNo.Core.Models;

/// <summary>
/// One sync issue — a held change, a refused deletion, a conflict — awaiting the user's
/// decision unless already <see cref="Resolved"/>. Display-only.
/// </summary>
public class BackupSyncIssueInfo
{
    /// <summary>Issue id.</summary>
    public ulong Id { get; set; }

    /// <summary>Issue kind as int32 — see <see cref="KindText"/> for the values.</summary>
    public int Kind { get; set; }

    /// <summary>Time the issue was recorded.</summary>
    public DateTime? Time { get; set; }

    /// <summary>True once resolved.</summary>
    public bool Resolved { get; set; }

    /// <summary>Job-relative path.</summary>
    public string RelativePath { get; set; } = "";

    /// <summary>The replica's root, or "" for the source.</summary>
    public string Replica { get; set; } = "";

    /// <summary>Path of the preserved conflict copy, if any.</summary>
    public string? ConflictCopyPath { get; set; }

    /// <summary>Number of items this issue covers.</summary>
    public int AffectedCount { get; set; }

    /// <summary>Sample of the paths this issue covers.</summary>
    public List<string> AffectedPaths { get; set; } = new();

    /// <summary>Delete rule value — see <see cref="DeleteRuleText"/> for the values.</summary>
    public int DeleteRule { get; set; }

    /// <summary>Human-readable detail of the issue.</summary>
    public string Detail { get; set; } = "";

    /// <summary>A "Source" label for the source; otherwise the last path component of
    /// <see cref="Replica"/>, or the whole root when it has none.</summary>
    public string ReplicaName => Replica.Length == 0
        ? Loc.T("Backup_Replica_Source")
        : Path.GetFileName(Replica.TrimEnd('/')) is { Length: > 0 } leaf ? leaf : Replica;

    /// <summary>Localized display string for <see cref="Kind"/>.</summary>
    public string KindText => Kind switch
    {
        0 => Loc.T("Backup_Issue_Conflict"),
        1 => Loc.T("Backup_Issue_HeldDeletes"),
        2 => Loc.T("Backup_Issue_StaleReplica"),
        3 => Loc.T("Backup_Issue_NameCaseClash"),
        4 => Loc.T("Backup_Issue_ModifiedVsDeleted"),
        5 => Loc.T("Backup_Issue_IndexRebuilt"),
        6 => Loc.T("Backup_Issue_ReplaceFailed"),
        7 => Loc.T("Backup_Issue_RenameCollision"),
        8 => Loc.T("Backup_Issue_CreatedOnBoth"),
        9 => Loc.T("Backup_Issue_NotComparable"),
        10 => Loc.T("Backup_Issue_DeletionsNotMirrored"),
        11 => Loc.T("Backup_Issue_UnverifiedPairs"),
        12 => Loc.T("Backup_Issue_HeldChanges"),
        13 => Loc.T("Backup_Issue_SharedReplica"),
        _ => Kind.ToString(),
    };

    /// <summary>Localized display string for <see cref="DeleteRule"/>.</summary>
    public string DeleteRuleText => DeleteRule switch
    {
        0 => Loc.T("Backup_TwoWay_Delete_Permanently"),
        1 => Loc.T("Backup_TwoWay_Delete_Recycle"),
        3 => Loc.T("Backup_Delete_History"),
        _ => Loc.T("Backup_TwoWay_Delete_Keep"),
    };

    /// <summary>True for a held-deletes issue.</summary>
    public bool IsHeldDeletes => Kind == 1;

    /// <summary>True for a held-changes issue.</summary>
    public bool IsHeldChanges => Kind == 12;
}
