namespace FenleNo.Core.Media.Live;

/// <summary>字幕生成任务的状态。</summary>
public enum SubtitleTaskStatus { Queued, Probing, Generating, Completed, Skipped, Failed, Cancelled }
