using FenleNoSrv.Protos;
using FenleNo.Core.Services;

namespace FenleNo.Core.Models;

/// <summary>
/// Presentation model for database vacuum status (Settings → Database optimization).
/// </summary>
public sealed class VacuumProgress
{
    public VacuumStatus Status { get; init; }
    public ulong SizeBefore { get; init; }
    public ulong SizeAfter { get; init; }
    public string ErrorMessage { get; init; } = "";

    public bool IsRunning => Status == VacuumStatus.VacuumRunning;

    /// <summary>Status label shown in the settings card.</summary>
    public string StatusLabel => Status switch
    {
        VacuumStatus.VacuumRunning => Loc.T("Vacuum_Running"),
        VacuumStatus.VacuumCompleted => Loc.T("Vacuum_Completed"),
        VacuumStatus.VacuumFailed => Loc.T("Vacuum_Failed"),
        _ => Loc.T("Vacuum_Idle"),
    };

    /// <summary>Formatted space reclaimed, e.g. "2.4 MB".</summary>
    public string SavedFormatted
    {
        get
        {
            // Both sizes are unsigned, so subtracting when the file grew would wrap to a huge
            // number; a larger SizeAfter counts as zero saved. Example: 10,000,000 before and
            // 7,600,000 after gives 2,400,000.
            var saved = SizeBefore > SizeAfter ? SizeBefore - SizeAfter : 0UL;
            return ByteFormatter.Format((long)saved);
        }
    }

    /// <summary>True when a completed run reports a non-zero size before vacuuming.</summary>
    public bool HasSaving =>
        Status == VacuumStatus.VacuumCompleted && SizeBefore > 0UL;
}
