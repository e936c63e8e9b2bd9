using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using FenleNoSrv.Protos;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace FenleNo.Core.Models;

// Models for the Transfer Center's queues. Speeds are in BYTES/s.

public class DownloadTask : IRefreshableRow<DownloadTask>, INotifyPropertyChanged
{
    /// <summary>
    /// The setters raise nothing; ApplyFrom signals every change at once.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Copies the refreshed backend row into this instance, so a bound row keeps its identity
    /// across polls.
    /// </summary>
    public void ApplyFrom(DownloadTask fresh)
    {
        FilePath = fresh.FilePath;
        // FileName is a derived read-only getter off FilePath — re-raised by the empty-name
        // PropertyChanged below.
        FileSize = fresh.FileSize;
        BufferUsed = fresh.BufferUsed;
        ConnectionCount = fresh.ConnectionCount;
        Processes = fresh.Processes;
        Speed = fresh.Speed;
        DetailInfo = fresh.DetailInfo;
        ErrorMessage = fresh.ErrorMessage;
        // An empty property name tells bindings that every property changed, which refreshes all
        // derived getters. It is raised after all assignments, so listeners never see a
        // half-updated row.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    /// <summary>Full backend cache-file path.</summary>
    public string FilePath { get; set; } = "";
    public long FileSize { get; set; }

    /// <summary>Bytes the download buffer has already cached.</summary>
    public long BufferUsed { get; set; }
    public int ConnectionCount { get; set; }
    public IReadOnlyList<string> Processes { get; set; } = Array.Empty<string>();

    /// <summary>Download speed in bytes/s.</summary>
    public double Speed { get; set; }
    public string DetailInfo { get; set; } = "";
    public string? ErrorMessage { get; set; }

    public string FileName => Path.GetFileName(FilePath);
    public string FileSizeFormatted => ByteFormatter.Format(FileSize);
    public string BufferFormatted => ByteFormatter.Format(BufferUsed);
    public string SpeedFormatted => ByteFormatter.FormatSpeed(Speed);
    /// <summary>
    /// A stalled download with speed 0 counts as inactive.
    /// </summary>
    public bool IsActive => Speed > 0;
    public string BufferLabel => string.Format(Loc.T("Transfer_BufferValue"), BufferFormatted);
    public string ConnectionLabel => string.Format(
        Loc.T(ConnectionCount == 1 ? "Transfer_ConnectionCount" : "Transfer_ConnectionCountPlural"),
        ConnectionCount);
    public string ProcessSummary => string.Join(", ", Processes);
    public bool HasProcesses => Processes.Count > 0;
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>Alias of <see cref="BufferUsed"/> for generic progress columns.</summary>
    public long DownloadedBytes => BufferUsed;

    /// <summary>
    /// Cached share of the file in percent (0 to 100), for the row's progress bar; a zero size
    /// yields 0.
    /// </summary>
    public double Progress => FileSize > 0 ? (double)BufferUsed / FileSize * 100.0 : 0;
}

/// <summary>
/// One poll of the download queue plus its global speed.
/// </summary>
public class DownloadListResult
{
    /// <summary>Global download throughput in bytes/s.</summary>
    public double GlobalBytesPerSecond { get; set; }
    public string GlobalSpeedFormatted => ByteFormatter.FormatSpeed(GlobalBytesPerSecond);
    public List<DownloadTask> Files { get; set; } = new();
}

/// <summary>
/// Display mappings for upload states and operator origins.
/// </summary>
public static class UploadStatusInfo
{
    /// <summary>Localized user-facing status wording.</summary>
    public static string DisplayName(this UploadStatus status) => status switch
    {
        UploadStatus.WaitForPreprocessing => Loc.T("Transfer_UploadStatus_Waiting"),
        UploadStatus.Preprocessing => Loc.T("Transfer_UploadStatus_Preprocessing"),
        UploadStatus.Cancelled => Loc.T("Transfer_UploadStatus_Cancelled"),
        UploadStatus.Transfer => Loc.T("Transfer_UploadStatus_Uploading"),
        UploadStatus.Pause => Loc.T("Transfer_UploadStatus_Paused"),
        UploadStatus.Finish => Loc.T("Transfer_UploadStatus_Finished"),
        UploadStatus.Skipped => Loc.T("Transfer_UploadStatus_Skipped"),
        UploadStatus.InQueue => Loc.T("Transfer_UploadStatus_InQueue"),
        UploadStatus.Ignored => Loc.T("Transfer_UploadStatus_Ignored"),
        UploadStatus.Error => Loc.T("Transfer_UploadStatus_Error"),
        _ => Loc.T("Transfer_UploadStatus_FatalError"),
    };

    /// <summary>Theme resource key for the status icon/text colour.</summary>
    public static string BrushKey(this UploadStatus status) => status switch
    {
        UploadStatus.Preprocessing => "CDAccentBlueBrush",
        UploadStatus.Transfer or UploadStatus.Finish => "CDAccentGreenBrush",
        UploadStatus.Pause => "CDAccentOrangeBrush",
        UploadStatus.Skipped => "CDAccentPurpleBrush",
        UploadStatus.Error or UploadStatus.FatalError => "CDAccentRedBrush",
        UploadStatus.Cancelled or UploadStatus.Ignored => "CDOnSurfaceMutedBrush",
        _ => "CDOnSurfaceVariantBrush",
    };

    /// <summary>Fluent (Segoe Fluent Icons) glyph for the status icon — never emoji.</summary>
    public static string Glyph(this UploadStatus status) => status switch
    {
        UploadStatus.WaitForPreprocessing => "\uE823", // Wait
        UploadStatus.Preprocessing => "\uE713", // Settings (gear)
        UploadStatus.Cancelled => "\uE711", // Cancel
        UploadStatus.Transfer => "\uE898", // Upload
        UploadStatus.Pause => "\uE769", // Pause
        UploadStatus.Finish => "\uE73E", // CheckMark
        UploadStatus.Skipped => "\uE72A", // Forward (skipped ahead)
        UploadStatus.InQueue => "\uE8FD", // UpdateRestore
        UploadStatus.Ignored => "\uE738", // Blocked
        _ => "\uE7BA", // Warning
    };

    /// <summary>True while the task is occupying a transfer slot.</summary>
    public static bool IsActive(this UploadStatus status) => status is
        UploadStatus.WaitForPreprocessing or UploadStatus.Preprocessing
        or UploadStatus.Transfer or UploadStatus.InQueue;

    /// <summary>Localized origin label for the upload's operator.</summary>
    public static string DisplayName(this UploadOperatorType type) => type switch
    {
        UploadOperatorType.Mount => Loc.T("Transfer_Operator_Mount"),
        UploadOperatorType.Copy => Loc.T("Transfer_Operator_Copy"),
        UploadOperatorType.BackupFile => Loc.T("Transfer_Operator_Backup"),
        _ => Loc.T("Transfer_Operator_Remote"),
    };
}

/// <summary>
/// Upload row; IsSelected is local UI state and raises its own change event.
/// </summary>
public class UploadTask : IRefreshableRow<UploadTask>, INotifyPropertyChanged
{
    private bool _isSelected;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// IsSelected is deliberately not copied, so a user's selection survives each refresh.
    /// </summary>
    public void ApplyFrom(UploadTask fresh)
    {
        Key = fresh.Key;
        // FileName is a derived read-only getter off DestinationPath — re-raised by the
        // empty-name PropertyChanged below.
        DestinationPath = fresh.DestinationPath;
        FileSize = fresh.FileSize;
        UploadedBytes = fresh.UploadedBytes;
        Speed = fresh.Speed;
        Status = fresh.Status;
        OperatorType = fresh.OperatorType;
        ErrorMessage = fresh.ErrorMessage;
        // Raised after all assignments, so every derived property rebinds once.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    /// <summary>Opaque task identifier the backend gave this row. Empty on rows constructed
    /// elsewhere.</summary>
    public string Key { get; set; } = "";

    /// <summary>Target path on the fenleno.</summary>
    public string DestinationPath { get; set; } = "";
    public string SourcePath { get; set; } = "";
    public IReadOnlyList<string> Processes { get; set; } = Array.Empty<string>();
    public string DetailInfo { get; set; } = "";
    public IReadOnlyList<string> AdditionalCloudsProcess { get; set; } = Array.Empty<string>();
    public long FileSize { get; set; }
    public long UploadedBytes { get; set; }

    /// <summary>Upload speed in bytes/s.</summary>
    public double Speed { get; set; }
    public UploadStatus Status { get; set; }
    public UploadOperatorType OperatorType { get; set; }
    public string? ErrorMessage { get; set; }

    public string FileName => Path.GetFileName(DestinationPath);
    /// <summary>
    /// Percent from 0 to 100; a zero size yields 0 instead of dividing by zero. For example 250 of
    /// 1000 bytes gives 25.0.
    /// </summary>
    public double Progress => FileSize > 0 ? (double)UploadedBytes / FileSize * 100.0 : 0;
    /// <summary>
    /// The bar is hidden before any bytes move and once the file is complete.
    /// </summary>
    public bool ShowProgress => Progress is > 0 and < 100;
    public string FileSizeFormatted => ByteFormatter.Format(FileSize);
    public string SpeedFormatted => ByteFormatter.FormatSpeed(Speed);
    public bool HasSpeed => Speed > 0;
    public string TransferSummary => $"{ByteFormatter.Format(UploadedBytes)} / {ByteFormatter.Format(FileSize)}";
    public string StatusText => Status.DisplayName();
    public string StatusBrushKey => Status.BrushKey();
    public string StatusGlyph => Status.Glyph();

    /// <summary>True when the row's action resumes rather than pauses.</summary>
    public bool IsPaused => Status == UploadStatus.Pause;
    public string PauseActionText => Loc.T(IsPaused ? "Transfer_Resume" : "Transfer_Pause");
    public string PauseGlyph => IsPaused ? "\uE768" /* Play */ : "\uE769" /* Pause */;

    public string SelectActionText => string.Format(Loc.T("Transfer_SelectRow"), FileName);

    /// <summary>
    /// Multi-select state for the upload queue's batch actions. Not persisted, not a wire field.
    /// Raises PropertyChanged only when the value actually changes.
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Skipping equal values avoids redundant notifications when two-way bindings write
            // back the same value.
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    /// <summary>True when the row carries an error the backend reported.</summary>
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);
}

/// <summary>
/// One poll of the upload queue with its totals.
/// </summary>
public class UploadListResult
{
    /// <summary>Count before filtering (pagination denominator).</summary>
    public int TotalCount { get; set; }

    /// <summary>Count of the active list after the server-side filter.</summary>
    public int TotalCountFiltered { get; set; }

    /// <summary>Current aggregate upload throughput in bytes/s.</summary>
    public double GlobalBytesPerSecond { get; set; }

    /// <summary>Total bytes of the active upload tasks.</summary>
    public long TotalBytes { get; set; }

    /// <summary>Bytes finished uploading.</summary>
    public long FinishedBytes { get; set; }

    /// <summary>
    /// Zero total gives 0. For example 3 MiB finished of 12 MiB gives 25.0.
    /// </summary>
    public double OverallProgress => TotalBytes > 0 ? (double)FinishedBytes / TotalBytes * 100.0 : 0;
    public string GlobalSpeedFormatted => ByteFormatter.FormatSpeed(GlobalBytesPerSecond);
    public string BytesSummary => $"{ByteFormatter.Format(FinishedBytes)} / {ByteFormatter.Format(TotalBytes)}";
    public List<UploadTask> Files { get; set; } = new();
}

public static class CopyTaskStatusInfo
{
    /// <summary>
    /// Scanned shows the in-progress wording. Failed and any unlisted status fall to the failed
    /// wording.
    /// </summary>
    public static string DisplayName(this CopyTaskStatus status) => status switch
    {
        CopyTaskStatus.Pending => Loc.T("Transfer_CopyStatus_Pending"),
        CopyTaskStatus.Scanning => Loc.T("Transfer_CopyStatus_Scanning"),
        CopyTaskStatus.Scanned => Loc.T("Transfer_CopyStatus_InProgress"),
        CopyTaskStatus.Completed => Loc.T("Transfer_CopyStatus_Completed"),
        _ => Loc.T("Transfer_CopyStatus_Failed"),
    };

    /// <summary>Theme resource key for the status accent colour.</summary>
    public static string BrushKey(this CopyTaskStatus status) => status switch
    {
        CopyTaskStatus.Scanning => "CDAccentBlueBrush",
        CopyTaskStatus.Scanned or CopyTaskStatus.Completed => "CDAccentGreenBrush",
        CopyTaskStatus.Failed => "CDAccentRedBrush",
        _ => "CDOnSurfaceVariantBrush",
    };

    /// <summary>
    /// Every status except Completed and Failed counts as active.
    /// </summary>
    public static bool IsActive(this CopyTaskStatus status) =>
        status is CopyTaskStatus.Pending or CopyTaskStatus.Scanning or CopyTaskStatus.Scanned;
}

public class TaskError
{
    public string Message { get; set; } = "";
    public DateTime Time { get; set; }

    public string TimeText
    {
        get {
            var dt = Time;
            // A value whose Kind is Unspecified is treated as UTC here, and a Local value is left
            // unchanged.
            dt = dt.ToLocalTime();
            // "g" is the short date and time in the current culture.
            return dt.ToString("g");
        }
    }

    public string Summary => $"{TimeText}  ·  {Message}";
}
