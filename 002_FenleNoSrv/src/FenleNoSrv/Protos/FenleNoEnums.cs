#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FenleNoSrv.Protos {

  #region Enums
  /// <summary>
  /// proxy type
  /// </summary>
  public enum ProxyType {
    /// <summary>
    /// Protobuf reads an unset enum field as 0, so a message that never sets the proxy type arrives
    /// as System rather than as "no proxy".
    /// </summary>
    [pbr::OriginalName("SYSTEM")] System = 0,
    /// <summary>
    /// The numeric values are what go on the wire, so renumbering would make peers misread each
    /// other's settings.
    /// </summary>
    [pbr::OriginalName("NOPROXY")] Noproxy = 1,
    [pbr::OriginalName("HTTP")] Http = 2,
    [pbr::OriginalName("SOCKS5")] Socks5 = 3,
  }

  /// <summary>
  /// Levels rise in severity from Trace (0) to Error (4). Comparing the numbers gives the order,
  /// and an unset level reads as Trace.
  /// </summary>
  public enum LogLevel {
    /// <summary>
    /// Anything and everything you might want to know about
    /// a running block of code.
    /// </summary>
    [pbr::OriginalName("Trace")] Trace = 0,
    /// <summary>
    /// Internal system events that aren&apos;t necessarily
    /// observable from the outside.
    /// </summary>
    [pbr::OriginalName("Debug")] Debug = 1,
    /// <summary>
    /// The lifeblood of operational intelligence - things
    /// happen.
    /// </summary>
    [pbr::OriginalName("Info")] Info = 2,
    /// <summary>
    /// Service is degraded or endangered.
    /// </summary>
    [pbr::OriginalName("Warn")] Warn = 3,
    /// <summary>
    /// Functionality is unavailable, invariants are broken
    /// or data is lost.
    /// </summary>
    [pbr::OriginalName("Error")] Error = 4,
  }

  /// <summary>
  /// Channels run from most stable (Release, 0) to least stable (Alpha, 2). An unset channel
  /// arrives as Release.
  /// </summary>
  public enum UpdateChannel {
    /// <summary>
    /// stable version
    /// </summary>
    [pbr::OriginalName("Release")] Release = 0,
    /// <summary>
    /// beta version
    /// </summary>
    [pbr::OriginalName("Beta")] Beta = 1,
    /// <summary>
    /// alpha version
    /// </summary>
    [pbr::OriginalName("Alpha")] Alpha = 2,
  }

  /// <summary>
  /// hint priority levels
  /// </summary>
  public enum HintPriority {
    /// <summary>
    /// low priority (background operations)
    /// </summary>
    [pbr::OriginalName("HINT_PRIORITY_LOW")] Low = 0,
    /// <summary>
    /// normal priority (default)
    /// </summary>
    [pbr::OriginalName("HINT_PRIORITY_NORMAL")] Normal = 1,
    /// <summary>
    /// high priority (user-initiated operations)
    /// </summary>
    [pbr::OriginalName("HINT_PRIORITY_HIGH")] High = 2,
  }

  /// <summary>
  /// Status of an offline download task. The zero value is OfflineInit, so a status field left
  /// unset on the wire reads as a task that has not started. OfflineUnknown is a real value (4) and
  /// is distinct from that default.
  /// </summary>
  public enum OfflineFileStatus {
    [pbr::OriginalName("OFFLINE_INIT")] OfflineInit = 0,
    [pbr::OriginalName("OFFLINE_DOWNLOADING")] OfflineDownloading = 1,
    [pbr::OriginalName("OFFLINE_FINISHED")] OfflineFinished = 2,
    [pbr::OriginalName("OFFLINE_ERROR")] OfflineError = 3,
    [pbr::OriginalName("OFFLINE_UNKNOWN")] OfflineUnknown = 4,
  }

  /// <summary>
  /// verify store purchase status codes
  /// </summary>
  public enum VerifyStorePurchaseStatus {
    /// <summary>
    /// verification successful, plan switched
    /// </summary>
    [pbr::OriginalName("VERIFY_STORE_PURCHASE_SUCCESS")] VerifyStorePurchaseSuccess = 0,
    /// <summary>
    /// transaction already verified, subscription still active
    /// </summary>
    [pbr::OriginalName("VERIFY_STORE_PURCHASE_ALREADY_ACTIVE")] VerifyStorePurchaseAlreadyActive = 1,
    /// <summary>
    /// payment is pending (e.g., Google Play pending purchase)
    /// </summary>
    [pbr::OriginalName("VERIFY_STORE_PURCHASE_PENDING")] VerifyStorePurchasePending = 2,
  }

  /// <summary>
  /// Kinds of message pushed during a QR-code login. The zero value is ShowImage, so an unset type
  /// is read as a request to show the code image.
  /// </summary>
  public enum QRCodeScanMessageType {
    /// <summary>
    /// sent by server, show the image to let user scan.
    /// </summary>
    [pbr::OriginalName("SHOW_IMAGE")] ShowImage = 0,
    /// <summary>
    /// sent by server, show the image content.
    /// </summary>
    [pbr::OriginalName("SHOW_IMAGE_CONTENT")] ShowImageContent = 1,
    /// <summary>
    /// sent by server, update the status of current time.
    /// </summary>
    [pbr::OriginalName("CHANGE_STATUS")] ChangeStatus = 2,
    /// <summary>
    /// sent by server, close the windows of qrcode.
    /// </summary>
    [pbr::OriginalName("CLOSE")] Close = 3,
    /// <summary>
    /// sent by server, show error messages.
    /// </summary>
    [pbr::OriginalName("ERROR")] Error = 4,
  }

  /// <summary>
  /// Controls how solid archives are handled when listing or reading their entries. The default, 0,
  /// is SolidNeverExtract, so solid archives stay unlisted unless a mode is set.
  /// </summary>
  public enum SolidArchiveMode {
    /// <summary>
    /// Never extract solid archives. Return empty list for solid archives.
    /// </summary>
    [pbr::OriginalName("SolidNeverExtract")] SolidNeverExtract = 0,
    /// <summary>
    /// Decompress the full solid archive into memory and serve files from memory
    /// (waiting for the file being read fully ready though).
    /// </summary>
    [pbr::OriginalName("SolidInMemory")] SolidInMemory = 1,
    /// <summary>
    /// Decompress the full solid archive into local file system first
    /// (waiting for all of the files ready in local, too) and serve files
    /// from the local file system.
    /// </summary>
    [pbr::OriginalName("SolidLocalCache")] SolidLocalCache = 2,
  }

  /// <summary>
  /// State of a database vacuum. An unset status reads as VacuumIdle. Completed and Failed are
  /// separate end states from Running.
  /// </summary>
  public enum VacuumStatus {
    /// <summary>
    /// default: idle state, no vacuum operation in progress
    /// </summary>
    [pbr::OriginalName("VACUUM_IDLE")] VacuumIdle = 0,
    /// <summary>
    /// vacuum operation is currently running
    /// </summary>
    [pbr::OriginalName("VACUUM_RUNNING")] VacuumRunning = 1,
    /// <summary>
    /// vacuum operation completed successfully
    /// </summary>
    [pbr::OriginalName("VACUUM_COMPLETED")] VacuumCompleted = 2,
    /// <summary>
    /// vacuum operation failed with an error
    /// </summary>
    [pbr::OriginalName("VACUUM_FAILED")] VacuumFailed = 3,
  }

  #endregion

}

#endregion Designer generated code
