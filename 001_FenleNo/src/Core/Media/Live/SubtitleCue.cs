namespace FenleNo.Core.Media.Live;

/// <summary>
/// 一条字幕（起止时间单位秒 + 文本 + 来源标签）。
/// </summary>
public readonly record struct SubtitleCue(double Start, double End, string Text, string Source);
