using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FenleNo.Core.Models;

/// <summary>
/// UI-layer mirror of one Copy/Move (transfer) task's state — source/destination paths,
/// live counts and status. Mutable (INotifyPropertyChanged) so the Transfers page can patch rows
/// in place on each poll without rebuilding the whole collection (which would lose selection
/// and scroll position). Pure data + display.
/// </summary>
public class CopyTask : IRefreshableRow<CopyTask>, INotifyPropertyChanged
{
    /// <summary>Whether this transfer copies or moves its source — anything that isn't
    /// <see cref="CopyTaskMode.Move"/> displays as Copy.</summary>
    public CopyTaskMode TaskMode { get; set; }

    /// <summary>The source path — a single file path or a folder path.</summary>
    public string SourcePath { get; set; } = "";

    /// <summary>The destination path.</summary>
    public string DestPath { get; set; } = "";

    /// <summary>Current task status.</summary>
    public CopyTaskStatus Status { get; set; }

    /// <summary>Total number of folders in the source, recursively.</summary>
    public long TotalFolders { get; set; }

    /// <summary>Total number of files in the source, recursively.</summary>
    public long TotalFiles { get; set; }

    /// <summary>Number of folders that failed.</summary>
    public long FailedFolders { get; set; }

    /// <summary>Cumulative number of files that failed to copy.</summary>
    public long FailedFiles { get; set; }

    /// <summary>Number of files fully processed so far.</summary>
    public long ProcessedFiles { get; set; }

    /// <summary>Number of files cancelled before they were transferred.</summary>
    public long CancelledFiles { get; set; }

    /// <summary>Number of files skipped without transferring them.</summary>
    public long SkippedFiles { get; set; }

    /// <summary>Total bytes of the source.</summary>
    public long TotalBytes { get; set; }

    /// <summary>Bytes transferred so far.</summary>
    public long ProcessedBytes { get; set; }

    /// <summary>Whether this transfer is paused.</summary>
    public bool IsPaused { get; set; }

    /// <summary>Per-file errors recorded while transferring.</summary>
    public IReadOnlyList<TaskError> Errors { get; set; } = Array.Empty<TaskError>();

    /// <summary>When the transfer started.</summary>
    public DateTime StartTime { get; set; }

    /// <summary>When the transfer finished; null while running.</summary>
    public DateTime? EndTime { get; set; }

    /// <summary>Composite row key.</summary>
    public string Key => SourcePath + ":" + DestPath;

    /// <summary>Progress by bytes, 0–100 (0 while <see cref="TotalBytes"/> is unknown).</summary>
    public double Progress => TotalBytes <= 0 ? 0 : (double)ProcessedBytes / TotalBytes * 100.0;

    /// <summary>Localized status text.</summary>
    public string StatusText => CopyTaskStatusInfo.DisplayName(Status);

    /// <summary>Brush resource key for this row's status accent — see <see cref="CopyTaskStatusInfo.BrushKey"/>.</summary>
    public string StatusBrushKey => CopyTaskStatusInfo.BrushKey(Status);

    /// <summary>True while the task is active.</summary>
    public bool IsActive => CopyTaskStatusInfo.IsActive(Status);

    // -- Display-only: transfer mode's label/color/glyph ---------------------------------------
    public string ModeText => Services.Loc.T(TaskMode == CopyTaskMode.Move ? "Transfer_Move" : "Transfer_Copy");

    /// <summary>Brush resource key for the Copy (blue) vs Move (orange) mode tint.</summary>
    public string ModeBrushKey => TaskMode == CopyTaskMode.Move ? "CDAccentOrangeBrush" : "CDAccentBlueBrush";

    public string ModeGlyph => TaskMode == CopyTaskMode.Move ? "\uE8DE" : "\uE8C8"; // MyFiles / Copy

    // -- Display-only: progress text -----------------------------------------------------------
    public string FileCountText => string.Format(Services.Loc.T("Transfer_FilesCount"), ProcessedFiles, TotalFiles);

    /// <summary>
    /// Both sides use the same formatter, so processed and total bytes read in matching units.
    /// </summary>
    public string ByteCountText => ByteFormatter.Format(ProcessedBytes) + " / " + ByteFormatter.Format(TotalBytes);

    // -- Display-only: pause/resume toggle -------------------------------------------------------
    public string PauseActionText => Services.Loc.T(IsPaused ? "Transfer_Resume" : "Transfer_Pause");

    /// <summary>
    /// This follows IsPaused alongside PauseActionText, so the icon shows the action the button
    /// will take.
    /// </summary>
    public string PauseGlyph => IsPaused ? "\uE768" : "\uE769";

    // -- Display-only: per-row select button accessible label ----------------------------------
    /// <summary>Localized, source-path-qualified accessible label for this row's select button.</summary>
    public string SelectActionText =>
        string.Format(Services.Loc.T("Transfer_SelectRow"), SourcePath);

    // -- Display-only selection state ------------------------------------------------------------
    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Skipping an unchanged value avoids raising a change event that could loop back from
            // a two-way binding.
            if (_isSelected == value) return;
            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    // -- Display-only: error surfacing ---------------------------------------------------------

    /// <summary>True if any per-file errors, failed files or failed folders were recorded for this task.</summary>
    public bool HasErrors => Errors.Count > 0 || FailedFiles > 0 || FailedFolders > 0;

    /// <summary>The most recent recorded per-file error's message, or null when there are none.</summary>
    public string? ErrorMessage => Errors.Count > 0 ? Errors[^1].Message : null;

    /// <summary>Count-first localized error summary.</summary>
    public string ErrorSummary => string.Format(Services.Loc.T("Transfer_ErrorCount"), Errors.Count);

    /// <summary>All recorded per-file error summaries, one per line.</summary>
    public string AllErrorsText => string.Join(Environment.NewLine, Errors.Select(e => e.Summary));

    // -- Display-only: per-outcome count breakdown -----------------------------------------------
    /// <summary>The skipped/cancelled/failed/folder split as a joined localized fragment.
    /// Zero parts are left out; empty when every counter is zero.</summary>
    public string BreakdownText
    {
        get
        {
            var parts = new List<string>();
            if (SkippedFiles > 0)
                parts.Add(string.Format(Services.Loc.T("Transfer_BreakdownSkipped"), SkippedFiles));
            if (CancelledFiles > 0)
                parts.Add(string.Format(Services.Loc.T("Transfer_BreakdownCancelled"), CancelledFiles));
            if (FailedFiles > 0)
                parts.Add(string.Format(Services.Loc.T("Transfer_BreakdownFailed"), FailedFiles));
            // This reports the total folder count, not FailedFolders.
            if (TotalFolders > 0)
                parts.Add(string.Format(Services.Loc.T("Transfer_BreakdownFolders"), TotalFolders));
            // An empty list joins to "", and HasBreakdown relies on that.
            return string.Join("  ·  ", parts);
        }
    }

    /// <summary>True if <see cref="BreakdownText"/> has anything to report.</summary>
    public bool HasBreakdown => BreakdownText.Length > 0;

    // -- Display-only: timestamp + duration ------------------------------------------------------
    /// <summary>Started-at local timestamp plus elapsed time.</summary>
    public string TimeText
    {
        get
        {
            var start = StartTime == default ? "" : StartTime.ToLocalTime().ToString("g");
            // While running, elapsed time is measured against UtcNow, so StartTime must hold UTC
            // for the duration to be right.
            var end = EndTime ?? DateTime.UtcNow;
            var span = end - StartTime;
            // A default StartTime means the start is unknown, so neither a timestamp nor a
            // duration is shown. A negative span, such as from an end before the start, shows only
            // the timestamp.
            if (StartTime == default || span < TimeSpan.Zero) return start;
            // Hours are not wrapped at a day: 26h 5m 3s gives "26:05:03", and 4m 7s gives "04:07".
            var duration = span.TotalHours >= 1
                ? $"{(int)span.TotalHours}:{span.Minutes:D2}:{span.Seconds:D2}"
                : $"{span.Minutes:D2}:{span.Seconds:D2}";
            // With no start text, only the duration is shown, without the separator.
            return start.Length > 0 ? start + "  ·  " + duration : duration;
        }
    }

    /// <summary>
    /// Only the IsSelected setter and ApplyFrom raise this event.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>IRefreshableRow — see IRefreshableRow.cs.</summary>
    public void ApplyFrom(CopyTask fresh)
    {
        // IsSelected is not copied, so a row's selection survives each poll's refresh.
        TaskMode = fresh.TaskMode;
        SourcePath = fresh.SourcePath;
        DestPath = fresh.DestPath;
        Status = fresh.Status;
        TotalFolders = fresh.TotalFolders;
        TotalFiles = fresh.TotalFiles;
        FailedFolders = fresh.FailedFolders;
        FailedFiles = fresh.FailedFiles;
        ProcessedFiles = fresh.ProcessedFiles;
        CancelledFiles = fresh.CancelledFiles;
        SkippedFiles = fresh.SkippedFiles;
        TotalBytes = fresh.TotalBytes;
        ProcessedBytes = fresh.ProcessedBytes;
        IsPaused = fresh.IsPaused;
        // This takes the fresh instance's list reference, so both rows point at the same list.
        Errors = fresh.Errors;
        StartTime = fresh.StartTime;
        EndTime = fresh.EndTime;
        // The plain setters raise no change events. The empty property name tells bindings that
        // every property changed, so derived values such as Progress, StatusText, BreakdownText
        // and TimeText are read again. This has to run after all fields are assigned, so no
        // binding reads a half-updated row.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }
}
