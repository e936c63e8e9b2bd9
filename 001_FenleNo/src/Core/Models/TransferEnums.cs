namespace FenleNo.Core.Models;

/// <summary>An upload's state; the numbers follow the service's UploadFileInfo.UploadStatus.</summary>
public enum UploadStatus
{
    WaitForPreprocessing,
    Preprocessing,
    Cancelled,
    Transfer,
    Pause,
    Finish,
    Skipped,
    InQueue,
    Ignored,
    Error,
    FatalError,
}

/// <summary>What started an upload; the numbers follow the service's UploadFileInfo.OperatorType.</summary>
public enum UploadOperatorType
{
    Mount,
    Copy,
    BackupFile,
    Remove,
}

/// <summary>The numbers are the service's CopyTask.TaskMode wire values.</summary>
public enum CopyTaskMode
{
    Copy = 0,
    Move = 1,
}

/// <summary>The numbers are the service's CopyTask.TaskStatus wire values.</summary>
public enum CopyTaskStatus
{
    Pending = 0,
    Scanning = 1,
    Scanned = 2,
    Completed = 3,
    Failed = 4,
}
