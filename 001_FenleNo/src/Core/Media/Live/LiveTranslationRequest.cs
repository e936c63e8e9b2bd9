/*
 * Describes one generation job as a set of init-only properties: model source and endpoints, media
 * source and tracks, time window, output formatting and cache identifiers. The only way to vary a
 * request is With. It copies every property into a new instance through the nested Mutable
 * builder, and the caller may change only the audio track, the source-language hint and the
 * cache-ignore flag.
 */
namespace FenleNo.Core.Media.Live;

/// <summary>
/// 一次生成作业的静态输入。
/// </summary>
public sealed class LiveTranslationRequest
{
    public required string TargetLanguage { get; init; }
    public LiveModelSource ModelSource { get; init; }
    public RemoteEndpointConfig Remote { get; init; }
    public string? WhisperModelPath { get; init; }
    public bool WhisperTranslateTask { get; init; }
    /// <summary>本地 whisper 的 GPU 开关 / device。</summary>
    public bool WhisperUseGpu { get; init; } = true;
    public string WhisperGpuDevice { get; init; } = "";

    public bool IsolateDialogueChannel { get; init; } = true;
    public bool WriteSidecarToSourceFolder { get; init; }
    public required string SourceUrl { get; init; }
    public int AudioTrackId { get; init; }
    public string? SourceLanguageHint { get; init; }
    public LiveInputKind InputKind { get; init; }
    public int SubtitleTrackId { get; init; }
    public string? ExternalSubtitleUrl { get; init; }
    public double MediaStartTime { get; init; }
    public double Duration { get; init; }
    /// <summary>
    /// Optional delegate, null when not given. With hands the same delegate instance to the new
    /// request rather than a copy.
    /// </summary>
    public Func<bool>? LowPriority { get; init; }
    public double? DecodeAheadPlayheadCap { get; init; }
    public LiveOutputFormat OutputFormat { get; init; }
    public bool DualLanguage { get; init; }
    public bool WrapEnabled { get; init; } = true;
    public int MaxCharsPerLine { get; init; } = 42;
    public double AsrCueLatencyCompensation { get; init; } = 0.4;
    public string AsrTimingKey { get; init; } = "";
    public required string BaseName { get; init; }
    public string? LocalFolder { get; init; }
    public string? CloudParentPath { get; init; }
    public required string CacheKey { get; init; }
    public required string ValidationToken { get; init; }
    public string SourceKey { get; init; } = "";
    public bool IgnoreExistingCache { get; init; }
    public bool ChunkedTranslation { get; init; }
    public string? ModelCredit { get; init; }

    /// <summary>
    /// Returns a new request and never modifies this one. The callback receives a Mutable preloaded
    /// with this request's values and may change its three public fields; Build then copies
    /// everything else unchanged. Example: r.With(m =&gt; m.AudioTrackId = 2) yields a copy that
    /// differs only in AudioTrackId.
    /// </summary>
    public LiveTranslationRequest With(Action<Mutable> edit)
    {
        var mutable = new Mutable(this);
        edit(mutable);
        return mutable.Build();
    }

    /// <summary>
    /// Short-lived editor used by With. It holds the source request plus the three fields that are
    /// allowed to differ.
    /// </summary>
    public sealed class Mutable
    {
        private readonly LiveTranslationRequest _source;
        public int AudioTrackId;
        public string? SourceLanguageHint;
        public bool IgnoreExistingCache;

        /// <summary>
        /// Seeds the editable fields from the source, so fields the callback leaves alone keep
        /// their values instead of resetting to defaults such as 0, null or false.
        /// </summary>
        public Mutable(LiveTranslationRequest source)
        {
            _source = source;
            AudioTrackId = _source.AudioTrackId;
            SourceLanguageHint = _source.SourceLanguageHint;
            IgnoreExistingCache = _source.IgnoreExistingCache;
        }

        /// <summary>
        /// Internal, so outside callers go through With. Every property must be listed here, or the
        /// copy silently gets that property's default. A required property left out would fail to
        /// compile.
        /// </summary>
        internal LiveTranslationRequest Build() => new()
        {
            TargetLanguage = _source.TargetLanguage,
            ModelSource = _source.ModelSource,
            Remote = _source.Remote,
            WhisperModelPath = _source.WhisperModelPath,
            WhisperTranslateTask = _source.WhisperTranslateTask,
            WhisperUseGpu = _source.WhisperUseGpu,
            WhisperGpuDevice = _source.WhisperGpuDevice,
            WriteSidecarToSourceFolder = _source.WriteSidecarToSourceFolder,
            SourceUrl = _source.SourceUrl,
            AudioTrackId = AudioTrackId,
            SourceLanguageHint = SourceLanguageHint,
            IsolateDialogueChannel = _source.IsolateDialogueChannel,
            InputKind = _source.InputKind,
            SubtitleTrackId = _source.SubtitleTrackId,
            ExternalSubtitleUrl = _source.ExternalSubtitleUrl,
            MediaStartTime = _source.MediaStartTime,
            Duration = _source.Duration,
            LowPriority = _source.LowPriority,
            DecodeAheadPlayheadCap = _source.DecodeAheadPlayheadCap,
            OutputFormat = _source.OutputFormat,
            DualLanguage = _source.DualLanguage,
            WrapEnabled = _source.WrapEnabled,
            MaxCharsPerLine = _source.MaxCharsPerLine,
            AsrCueLatencyCompensation = _source.AsrCueLatencyCompensation,
            AsrTimingKey = _source.AsrTimingKey,
            BaseName = _source.BaseName,
            LocalFolder = _source.LocalFolder,
            CloudParentPath = _source.CloudParentPath,
            CacheKey = _source.CacheKey,
            ValidationToken = _source.ValidationToken,
            SourceKey = _source.SourceKey,
            IgnoreExistingCache = IgnoreExistingCache,
            ChunkedTranslation = _source.ChunkedTranslation,
            ModelCredit = _source.ModelCredit,
        };
    }
}
