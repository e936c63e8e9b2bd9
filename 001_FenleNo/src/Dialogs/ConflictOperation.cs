namespace FenleNo.Dialogs;

/// <summary>The operation that met a name clash; it picks the verb in the conflict dialog's texts.</summary>
public enum ConflictOperation
{
    Copied,
    Moved,
    Uploaded,
    Downloaded,
}
