/*
 * Holds one row of a subtitle-generation queue as a bindable object. The identity fields are fixed
 * at creation, while Status, Progress and Detail change and each go through Set. Set raises
 * PropertyChanged for the changed property and for every derived display property. Those derived
 * properties work out whether progress is visible, the localized summary text and the row action:
 * cancel while running, retry after failure. Detail holds either a known code, which
 * FriendlyDetail translates through Loc.T, or free text that is shown as it is.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live;

/// <summary>任务队列里的一行（可绑定列表：PropertyChanged 触发 UI 刷新）。</summary>
public sealed class SubtitleGenerationTask : INotifyPropertyChanged
{
    /// <summary>
    /// New rows start as Queued, so they count as running and show a cancel action before any work
    /// begins.
    /// </summary>
    private SubtitleTaskStatus _status = SubtitleTaskStatus.Queued;
    private double _progress;
    private string _detail = "";

    public required string Id { get; init; }
    public required string VideoPath { get; init; }
    public required string Name { get; init; }            // 显示的文件名
    public long Size { get; init; }
    public bool HasSiblingSubtitle { get; init; }

    public SubtitleTaskStatus Status { get => _status; set => Set(ref _status, value); }
    public double Progress { get => _progress; set => Set(ref _progress, value); }   // 0..1
    public string Detail { get => _detail; set => Set(ref _detail, value); }

    /// <summary>
    /// Skipped, Completed, Failed and any other status count as finished.
    /// </summary>
    public bool IsRunning => Status is SubtitleTaskStatus.Queued or SubtitleTaskStatus.Probing or SubtitleTaskStatus.Generating;
    public bool IsFinished => !IsRunning;
    public double ProgressPercent => Progress * 100;

    /// <summary>仅探测中或生成中时显示进度。</summary>
    public bool ShowProgress => Status is SubtitleTaskStatus.Generating or SubtitleTaskStatus.Probing;

    /// <summary>UI 显示文案："状态 · 说明"。</summary>
    public string StatusSummary
    {
        get
        {
            // The default arm catches every status not listed, so any such value shows the
            // cancelled text.
            var status = Status switch
            {
                SubtitleTaskStatus.Queued => Loc.T("Transfer_AiStatusQueued"),
                SubtitleTaskStatus.Probing => Loc.T("Transfer_AiStatusProbing"),
                SubtitleTaskStatus.Generating => Loc.T("Transfer_AiStatusGenerating"),
                SubtitleTaskStatus.Completed => Loc.T("Transfer_AiStatusCompleted"),
                SubtitleTaskStatus.Skipped => Loc.T("Transfer_AiStatusSkipped"),
                SubtitleTaskStatus.Failed => Loc.T("Transfer_AiStatusFailed"),
                _ => Loc.T("Transfer_AiStatusCancelled"),
            };
            var detail = FriendlyDetail();
            // With no detail the summary is the status text alone and carries no percentage, even
            // while generating.
            if (detail.Length == 0) return status;
            // 生成中把进度百分比并入文案。
            return Status == SubtitleTaskStatus.Generating ? $"{status} · {detail} · {ProgressPercent:F0}%" : $"{status} · {detail}";
        }
    }

    /// <summary>
    /// 把已知的 Detail 代码转成已本地化的说明；其余原样返回不翻译。
    /// </summary>
    private string FriendlyDetail() => Detail switch
    {
        "" => "",
        "skip.hasSubtitle" => Loc.T("Transfer_AiSkipHasSubtitle"),
        "skip.notSupported" => Loc.T("Transfer_AiSkipNotSupported"),
        "fail.noTrack" => Loc.T("Transfer_AiFailNoTrack"),
        "fail.noUrl" => Loc.T("Transfer_AiFailNoUrl"),
        "fail.noModel" => Loc.T("Transfer_AiFailNoModel"),
        "fail.timeout" => Loc.T("Transfer_AiFailTimeout"),
        _ => Detail,
    };

    // ── 行内动作：按状态切换 ──
    /// <summary>是否有该显示的行内动作（进行中=取消，失败=重试）。</summary>
    public bool HasRowAction => IsRunning || Status == SubtitleTaskStatus.Failed;

    /// <summary>行内动作按钮文案：失败 "重试"，其余 "取消"。</summary>
    public string RowActionLabel => Status == SubtitleTaskStatus.Failed ? Loc.T("Transfer_AiRetry") : Loc.T("Common_Cancel");

    /// <summary>可达性名称（含文件名，读屏能分辨是哪一行的哪个动作）。</summary>
    public string RowActionAutomationName => $"{RowActionLabel}: {Name}";

    public event PropertyChangedEventHandler? PropertyChanged;

    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        // When the value is unchanged no event fires, and for Detail this is ordinary string
        // equality.
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        // Every setter notifies all derived names. For example, moving Progress from 0.5 to 0.75
        // also refreshes StatusSummary, so the text changes to "… · 75%".
        field = value;
        // Status 变更会级联影响派生属性，统一一起通知
        foreach (var n in new[] { name, nameof(IsRunning), nameof(IsFinished), nameof(ProgressPercent), nameof(ShowProgress), nameof(StatusSummary), nameof(HasRowAction), nameof(RowActionLabel), nameof(RowActionAutomationName) })
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
