namespace FenleNo.Core.Media.Live.Asr;

/// <summary>
/// 单个 Whisper 模型的下载元信息。
/// </summary>
public sealed record WhisperModel(
    string Id,
    string FileName,
    long Bytes,
    string Sha256,
    string QualityKey);
