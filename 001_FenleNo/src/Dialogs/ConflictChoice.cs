namespace FenleNo.Dialogs;

/// <summary>What <see cref="ConflictResolutionDialog"/> decided for a name clash.</summary>
public enum ConflictChoice
{
    Overwrite,
    Skip,
    Rename,
    OverwriteAll,
    SkipAll,
}
