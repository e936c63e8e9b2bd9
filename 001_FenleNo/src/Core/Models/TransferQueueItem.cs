/*
 * Holds the state of one transfer the app runs itself, for a data-bound row, and raises change
 * events for every property computed from that state. A transfer moves from Queued to Running
 * through MarkRunning, gets byte counts through ReportProgress, and ends with MarkCompleted,
 * MarkCancelled or MarkFailed; the class itself does not check that this order is kept. The byte
 * count and the last speed sample live in private fields, and Progress, DetailText and the flags
 * are recomputed on each read, so each mutator names the computed properties it affects.
 */
using System.ComponentModel;
using FenleNo.Core.Services;

namespace FenleNo.Core.Models;

public enum TransferDirection
{
    Download,
    Upload,
}

public enum TransferState
{
    Queued,
    Running,
    Completed,
    Failed,
    Cancelled,
}

/// <summary>
/// One transfer the app runs itself (a download to this PC or an upload from it), as a
/// Transfers page row binds it. Changed on the UI thread only.
/// </summary>
public sealed class TransferQueueItem : INotifyPropertyChanged
{
    private long _transferred;
    private long _totalBytes;
    /// <summary>
    /// Tick count in milliseconds of the last speed sample; together with _speedMarkBytes it is the
    /// base that the next ReportProgress measures from.
    /// </summary>
    private long _speedMark;
    private long _speedMarkBytes;

    /// <summary>
    /// Unique per instance: the "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString("N");
    public TransferDirection Direction { get; init; }
    public string Name { get; init; } = "";
    public string RemotePath { get; init; } = "";
    public string LocalPath { get; init; } = "";

    public long TotalBytes
    {
        get => _totalBytes;
        // Progress and DetailText both divide by or show the total, so they are raised along with
        // it.
        set { _totalBytes = value; Changed(nameof(TotalBytes), nameof(Progress), nameof(DetailText)); }
    }

    public TransferState State { get; private set; } = TransferState.Queued;
    public long BytesPerSecond { get; private set; }
    public string? Error { get; private set; }

    public bool IsActive => State is TransferState.Queued or TransferState.Running;
    public bool CanCancel => IsActive;
    public bool HasError => !string.IsNullOrEmpty(Error);
    public bool ShowProgress => State == TransferState.Running;
    /// <summary>0 to 100.</summary>
    public double Progress => _totalBytes > 0 ? Math.Min(100, _transferred * 100.0 / _totalBytes) : 0;
    public string DestinationText => Direction == TransferDirection.Download ? LocalPath : RemotePath;
    public string CancelAutomationName => Loc.T("Transfers_Cancel") + " " + Name;

    /// <summary>
    /// Every state but Running shows only the total size; the Completed arm gives the same text as
    /// the default arm.
    /// </summary>
    public string DetailText => State switch
    {
        TransferState.Running => $"{ByteFormatter.Format(_transferred)} / {ByteFormatter.Format(_totalBytes)} · {ByteFormatter.FormatSpeed(BytesPerSecond)}",
        TransferState.Completed => ByteFormatter.Format(_totalBytes),
        _ => ByteFormatter.Format(_totalBytes),
    };

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Moves the speed base to now and to the current count, so the first report measures only time
    /// spent running, not time spent queued.
    /// </summary>
    public void MarkRunning()
    {
        _speedMark = Environment.TickCount64;
        _speedMarkBytes = _transferred;
        SetState(TransferState.Running);
    }

    /// <summary>Bytes moved so far; the speed is taken over the time since the last report.</summary>
    public void ReportProgress(long transferred)
    {
        var now = Environment.TickCount64;
        // Two reports in the same millisecond would divide by zero, so such a report updates the
        // count but keeps the previous speed. Example: 1,048,576 more bytes after 500 ms gives
        // 1,048,576 × 1000 / 500 = 2,097,152 B/s, shown as "2.0 MB/s"; a count below the mark is
        // clamped to 0.
        if (now > _speedMark)
        {
            BytesPerSecond = Math.Max(0, (transferred - _speedMarkBytes) * 1000 / (now - _speedMark));
            _speedMark = now;
            _speedMarkBytes = transferred;
        }
        _transferred = transferred;
        Changed(nameof(BytesPerSecond), nameof(Progress), nameof(DetailText));
    }

    public void MarkCompleted()
    {
        // Forces the count up to the total, so Progress reads 100 when the total is above 0, even
        // if the last report fell short.
        _transferred = _totalBytes;
        BytesPerSecond = 0;
        SetState(TransferState.Completed);
    }

    public void MarkCancelled()
    {
        BytesPerSecond = 0;
        SetState(TransferState.Cancelled);
    }

    public void MarkFailed(string error)
    {
        Error = error;
        BytesPerSecond = 0;
        SetState(TransferState.Failed);
    }

    /// <summary>
    /// The mark methods change State, Error and the speed together, so every property that depends
    /// on them is raised here.
    /// </summary>
    private void SetState(TransferState state)
    {
        State = state;
        Changed(nameof(State), nameof(IsActive), nameof(CanCancel), nameof(ShowProgress), nameof(Progress),
            nameof(DetailText), nameof(BytesPerSecond), nameof(Error), nameof(HasError));
    }

    private void Changed(params string[] names)
    {
        foreach (var name in names) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
