namespace FenleNo.Core.ProgressSync;

/// <summary>
/// One entry of the daemon's roots roster, flattened to the bits the sync needs: which volume
/// it is, whether it's a cloud's own tree, and which cloud that is.
/// </summary>
public sealed record RemoteRoot(
    string Name,
    bool IsDirectory,
    bool IsCloudRoot,          // true for a mounted cloud's root
    bool IsLocal,              // a plain local-folder root (not a cloud volume)
    bool ReadOnly,             // the root itself is read-only
    bool IsArchiveFolder,
    string? CloudName,         // the cloud this root belongs to, when there is one
    bool CloudReadOnly,        // the cloud's own read-only flag
    bool CanDeletePermanently
);
