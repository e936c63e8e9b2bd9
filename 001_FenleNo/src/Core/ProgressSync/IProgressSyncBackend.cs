namespace FenleNo.Core.ProgressSync;

/// <summary>
/// Everything <see cref="ProgressSyncService"/> needs from the surrounding app: the cloud
/// storage (list, read, write, delete) and this device's environment (device name,
/// account, online state, and so on). The WebApi implementation is a thin adapter that
/// lives app-side; a standalone binary (FenleNoMediaLens.exe) can provide its own.
/// </summary>
public interface IProgressSyncBackend
{
    // ---- Cloud storage --------------------------------------------------------

    Task<IReadOnlyList<RemoteEntry>> ListAsync(string path, CancellationToken ct);

    /// <summary>
    /// Lists the storage roots visible to this account; paired with SyncedAccountRootsAsync to
    /// decide sort order in the browser.
    /// </summary>
    Task<IReadOnlyList<RemoteRoot>> ListRootsAsync(CancellationToken ct);

    /// <summary>
    /// maxBytes caps how much text is read, so a large or unexpected remote file cannot be pulled
    /// whole into memory.
    /// </summary>
    Task<string> DownloadTextAsync(string path, int maxBytes, CancellationToken ct);

    /// <summary>
    /// Writes a new file by name under dir; whether an existing name fails is reported through
    /// IsAlreadyExists rather than a transport-specific exception.
    /// </summary>
    Task WriteNewFileAsync(string dir, string name, byte[] bytes, CancellationToken ct);

    /// <summary>
    /// The upload's final outcome: <c>true</c> = completed, <c>false</c> = failed,
    /// <c>null</c> = still running after <paramref name="wait"/>, meaning unknown.
    /// </summary>
    Task<bool?> AwaitUploadAsync(string name, TimeSpan wait, CancellationToken ct);

    /// <summary>
    /// Deletes a file, permanently: it must not leave a recoverable copy in the cloud's
    /// recycle bin, because the only reason to delete progress files at the UI layer
    /// (not just the storage layer) is to retire them, and a
    /// recycle-bin copy that persists under a deterministically re-used filename is
    /// undefined WebApi behavior that visibly caused the self-file to one day
    /// "reflect changes".
    /// </summary>
    Task DeletePermanentlyAsync(string path, CancellationToken ct);

    /// <summary>
    /// An existing folder surfaces as an exception that IsAlreadyExists should recognise, so
    /// callers can treat creation as idempotent.
    /// </summary>
    Task CreateFolderAsync(string parent, string name, CancellationToken ct);

    // ---- Device environment ---------------------------------------------------

    Task<string> MachineIdAsync(CancellationToken ct);

    /// <summary>The name this install registered with; the display name, never the folder.</summary>
    Task<string> DeviceNameAsync(CancellationToken ct);

    /// <summary>The adoption write (<see cref="ProgressSyncService.AdoptOrphanAsync"/>), and nothing else.</summary>
    Task SetDeviceNameAsync(string name, CancellationToken ct);

    /// <summary>
    /// The account name that names the per-user folder holding each device's progress file.
    /// </summary>
    Task<string> UserNameAsync(CancellationToken ct);

    /// <summary>
    /// Gmail-named roots on this machine, in one query. Lets our own folders sort to
    /// the bottom of the browser; the folders are never hidden.
    /// </summary>
    Task<IReadOnlySet<string>> SyncedAccountRootsAsync(CancellationToken ct);

    /// <summary>
    /// ProAllowed is what the account may use; ProEnabled is whether it is switched on here. Both
    /// are read synchronously, so implementations answer from state already held.
    /// </summary>
    bool ProAllowed { get; }
    bool ProEnabled { get; }
    bool IsOnline { get; }

    // ---- Error classification ---------------------------------------------------
    // The service never touches an exception type, gRPC or otherwise: these answer
    // for whatever the transport is (the WebApi one has no gRPC status code either).

    ProgressSyncService.ErrorKind Classify(Exception e);
    /// <summary>
    /// Lets the service treat a missing file or folder as an expected state rather than an error,
    /// without inspecting exception types itself.
    /// </summary>
    bool IsNotFound(Exception e);
    bool IsAlreadyExists(Exception e);
    string MessageOf(Exception e);
}
