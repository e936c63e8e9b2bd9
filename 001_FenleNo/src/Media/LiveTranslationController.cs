using System.Text;
using System.ComponentModel;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Media.Live.Producers;
using FenleNo.Core.Media.Subtitles;
using FenleNo.Core.Services;
using Microsoft.UI.Dispatching;

namespace FenleNo.Media;

/// <summary>Drives live caption generation and translation for the media the player has open,
/// and exposes its state and options to the panel and the transport bar.</summary>
public sealed class LiveTranslationController : INotifyPropertyChanged, IDisposable
{
    public const int ModelNoticeMilliseconds = 5000;

    private readonly PlayerEngine _engine;
    private readonly LiveTranslationSettings _settings;
    private readonly GrpcClientService _grpc;
    private readonly MediaSourceResolver _resolver;
    private readonly MpvGeneratedSubtitleSink _sink;
    private readonly LiveTranslationOrchestrator _orchestrator;

    private MediaSource? _source;
    private string? _spokenOverride;
    private string? _targetOverride;
    private LiveSourceMode? _sourceModeOverride;
    private long? _subtitleTrackOverride;

    /// <summary>Model-credit disclosure for the current run, shown again on regenerate.</summary>
    private string? _modelNotice;

    private bool _continueIntoThisItem;
    /// <summary>
    /// -1 until a run records its audio track.
    /// </summary>
    private long _activeAudioTrackId = -1;

    public LiveTranslationController(PlayerEngine engine, LiveTranslationSettings settings, GrpcClientService grpc,
        MediaSourceResolver resolver, DispatcherQueue dispatcher)
    {
        _engine = engine;
        _settings = settings;
        _grpc = grpc;
        _resolver = resolver;
        // The target language is read at each Begin, so the track title follows a later override.
        _sink = new MpvGeneratedSubtitleSink(engine, () => TargetLanguage);
        _orchestrator = new LiveTranslationOrchestrator(
            dispatcher,
            _sink,
            currentPosition: () => _engine.Position,
            currentDuration: () => _engine.Duration,
            writeCloudFile: WriteCloudFileAsync,
            readCloudFile: ReadCloudFileAsync);
        _orchestrator.PropertyChanged += (_, e) =>
        {
            PropertyChanged?.Invoke(this, e);
            // CanEdit derives from IsActive, so its change is raised too.
            if (e.PropertyName is nameof(LiveTranslationOrchestrator.IsActive) or nameof(LiveTranslationOrchestrator.IsComplete))
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanEdit)));
        };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>A transient, plain disclosure of the model-credit line, raised when a run starts
    /// or is regenerated.</summary>
    public event Action<string>? ModelNotice;

    // ---- State the panel binds ----------------------------------------------

    public LiveEngineState State => _orchestrator.State;
    public double Progress => _orchestrator.Progress;
    public bool IsComplete => _orchestrator.IsComplete;
    public bool IsActive => _orchestrator.IsActive;
    public string? Problem => _orchestrator.Problem;
    public int ProblemCount => _orchestrator.ProblemCount;
    public bool IsWaitingForSource => _orchestrator.IsWaitingForSource;

    public double RegionStart => _orchestrator.RegionStart;

    /// <summary>True when the panel should be offered the option set — a run in flight, or an
    /// earlier cached result worth reviewing and starting again with.</summary>
    public bool CanEdit => IsActive || HasCachedResult;

    public string SpokenLanguage => _spokenOverride ?? _settings.SpokenLanguage;
    public string TargetLanguage => _targetOverride ?? _settings.TargetLanguage;
    public LiveSourceMode SourceMode => _sourceModeOverride ?? _settings.SourceMode;
    public long SubtitleSourceTrackId => _subtitleTrackOverride ?? _settings.SubtitleSourceTrackId;

    /// <summary>True when the current media can be captioned: not a disc, an image or an SACD
    /// image, and it has a URL.</summary>
    public bool IsAvailable =>
        _source is not null
        && !_source.IsDisc
        && _source.Kind is not MediaSourceKind.Image and not MediaSourceKind.SacdIso
        && !string.IsNullOrEmpty(_source.Url);

    /// <summary>A cached caption already exists for the current video — enough to review the
    /// options and start again even when automatic generation is otherwise switched off.</summary>
    public bool HasCachedResult => _source is not null && SidecarSubtitleStore.HasCachedResult(CacheKey(_source));

    // ---- Wiring from the playback layer -------------------------------------

    public void AttachMedia(MediaSource? source)
    {
        // Read before Stop, which ends the run and so clears IsActive. A run carries into the next
        // item when playlist continuation is on or the queue holds one title.
        var continuing = IsActive && (_settings.ContinueInPlaylist || _source?.QueueIsOneTitle == true);
        _orchestrator.Stop();
        _source = source;
        // A null source cancels any carry-over.
        _continueIntoThisItem = continuing && source is not null;

        if (!continuing)
        {
            // A new, ordinary video gets the default languages — an override applies to the
            // video it was made for, not everything afterwards.
            _spokenOverride = null;
            _targetOverride = null;
            _sourceModeOverride = null;
            _subtitleTrackOverride = null;
        }

        RaiseAll();
    }

    /// <summary>Starts again from a cached caption, restoring the options it was made with, or
    /// carries a run continued from the previous item into this one.</summary>
    public void ResumeCachedTranslation()
    {
        // Nothing resumes while disabled, unavailable or already running.
        if (!_settings.Enabled || !IsAvailable || IsActive)
            return;
        if (_continueIntoThisItem)
        {
            // A run continued from the previous item carries on into this one.
            _continueIntoThisItem = false;
            // Consumed before starting, so the carry-over applies once.
            Start();
            return;
        }
        if (!HasCachedResult)
            return;

        // A caption that recorded no options keeps whatever the controller was left set to.
        if (_source is { } source && SidecarSubtitleStore.PeekSettings(CacheKey(source)) is { HasContent: true } kept)
        {
            _spokenOverride = kept.Spoken;
            _targetOverride = kept.Target;
            _sourceModeOverride = kept.SourceMode;
            // A negative index means no track was recorded, so the current subtitle override
            // stays.
            if (kept.SubtitleIndex >= 0)
                _subtitleTrackOverride = kept.SubtitleIndex;
        }
        Start();
    }

    public void AutoStartIfNoSubtitles()
    {
        if (!_settings.Enabled || !IsAvailable || IsActive)
            return;
        // A caption already cached is enough — review and confirm instead of repeating the
        // same run on every open.
        if (HasCachedResult)
            return;
        // Only a video with no subtitle tracks at all starts on its own; one track of any kind
        // prevents it.
        if (_settings.AutoEnableForNoSubtitles && _engine.SubtitleTracks.Count == 0)
            Start();
    }

    public void Start()
    {
        if (_source is null || !IsAvailable)
            return;
        var request = BuildRequest(_source);
        // No usable model: BuildRequest has already logged why.
        if (request is null)
            return;
        // Remembered so HandleAudioTrackChanged can ignore a switch to the track already in use.
        _activeAudioTrackId = request.AudioTrackId;
        _orchestrator.Start(request);
        // Set only when a credit was asked for and a remote config exists; otherwise nothing is
        // announced.
        _modelNotice = request.ModelCredit is not null && request.Remote is not null
            ? LiveModelCredit.Build(_settings, request.InputKind, request.Remote, request.WhisperTranslateTask)
            : null;
        RaiseAll();
        if (_modelNotice is { } notice)
            ModelNotice?.Invoke(notice);
    }

    public void Stop()
    {
        _orchestrator.Stop();
        RaiseAll();
    }

    /// <summary>Same options chosen again: the caption track is remade.</summary>
    public void Regenerate()
    {
        _orchestrator.Regenerate();
        RaiseAll();
        // The notice is repeated only if the run is still going after the remake.
        if (IsActive && _modelNotice is { } notice)
            ModelNotice?.Invoke(notice);
    }

    /// <summary>Removes the caption entirely — both the live track and the saved copies.</summary>
    public void RemoveTranslation()
    {
        _orchestrator.Remove();
        if (_source is not null)
            SidecarSubtitleStore.ClearCache(CacheKey(_source), true);
        RaiseAll();
    }

    /// <summary>An output setting the user changed — wrap width, line count, dual layout, where
    /// the file is saved. A running caption starts again with it.</summary>
    public void ApplyOutputChange()
    {
        RaiseAll();
        if (IsActive)
            Start();
    }

    public void HandleSeek(double time) => _orchestrator.HandleSeek(time);

    public void HandleAudioTrackChanged(long trackId)
    {
        // Track changes outside a run are ignored; the next Start reads the selected track itself.
        if (!IsActive) return;
        if (trackId == _activeAudioTrackId)
            return;
        _activeAudioTrackId = trackId;
        // Explicit language override wins over the stream's own tag — a misjudged audio
        // track must be correctable.
        var streamTag = _engine.AudioTracks.FirstOrDefault(t => t.Id == trackId)?.Language;
        // The orchestrator takes an int id. Language precedence is the explicit override, then the
        // stream's tag, then the default.
        _orchestrator.UpdateAudioTrack((int)trackId, _spokenOverride ?? streamTag ?? _settings.SpokenLanguage);
    }

    public void SetSpokenLanguage(string? code)   // null = automatic
    {
        // Null equals null, so choosing automatic twice does not restart the run.
        if (_spokenOverride == code) return;
        _spokenOverride = code;
        RaiseAll();
        if (IsActive) Start();
    }

    public void SetTargetLanguage(string code)
    {
        if (_targetOverride == code) return;
        _targetOverride = code;
        RaiseAll();
        if (IsActive) Start();
    }

    /// <summary>
    /// No equality check: choosing the same source again still restarts a running caption.
    /// </summary>
    public void SetSource(LiveSourceMode mode, long subtitleTrackId)
    {
        _sourceModeOverride = mode;
        _subtitleTrackOverride = subtitleTrackId;
        RaiseAll();
        if (IsActive) Start();
    }

    /// <summary>Applies all the first-version choices produced by the single panel.
    /// Null means automatic spoken-language selection; target has no automatic value.</summary>
    public void ApplyPanelChoices(string? spoken, string target,
        LiveSourceMode mode, long subtitleTrackId, bool start)
    {
        _spokenOverride = spoken;
        _targetOverride = target;
        _sourceModeOverride = mode;
        _subtitleTrackOverride = subtitleTrackId;
        RaiseAll();
        // A running caption always restarts with the new choices, even when start is false.
        if (start || IsActive)
            Start();
    }

    // ---- Speed and quality (the transport bar's live selectors) -------------

    /// <summary>The fitted speech-to-text profile currently in force, by speed and quality.</summary>
    public LiveAsrChoice AsrChoice => LiveModelChoices.CurrentAsr(_settings);

    public LiveTranslateChoice TranslateChoice =>
        LiveModelChoices.CurrentTranslate(_settings, TargetLanguage, SourceMode != LiveSourceMode.Subtitle);

    /// <summary>The delay slider reads and writes the active timing key's value, so each
    /// speech-to-text model keeps its own alignment.</summary>
    public double SubtitleDelay => _settings.ActiveTimingOffset;

    public void SetAsrChoice(LiveAsrChoice choice)
    {
        // Choices that share a timing key count as the same and cause no restart.
        if (choice.TimingKey == AsrChoice.TimingKey) return;
        LiveModelChoices.Apply(_settings, choice);
        RaiseAll();
        if (IsActive) Start();
    }

    public void SetTranslateChoice(LiveTranslateChoice choice)
    {
        if (choice.Id == TranslateChoice.Id) return;
        LiveModelChoices.Apply(_settings, choice);
        RaiseAll();
        if (IsActive) Start();
    }

    /// <summary>Positive makes captions appear later; negative, earlier.</summary>
    public void SetSubtitleDelay(double seconds)
    {
        // Differences under half a millisecond are ignored so slider jitter does not restart the
        // run; 0.1 to 0.1003 is no change.
        if (Math.Abs(seconds - SubtitleDelay) < 0.0005)
            return;
        _settings.ActiveTimingOffset = seconds;
        RaiseAll();
        if (IsActive)
            Start();
    }

    public void Dispose()
    {
        _orchestrator.Dispose();
        _sink.Dispose();
    }

    // ---- Internals ----------------------------------------------------------

    private void RaiseAll() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));

    private LiveTranslationRequest? BuildRequest(MediaSource source)
    {
        var spoken = SpokenLanguage;
        var target = TargetLanguage;

        var track = LiveSubtitleSourceResolver.Resolve(
            SourceMode,
            SubtitleSourceTrackId,
            _engine.SubtitleTracks,
            _sink.GeneratedTrackId,
            spoken,
            // A bitmap track is read only when the OCR helper is installed.
            allowBitmap: SubtitleOcr.IsAvailable);
        var inputKind = track is null
            ? LiveInputKind.Audio
            : LiveSubtitleSourceResolver.IsBitmap(track)
                ? LiveInputKind.BitmapSubtitle
                : LiveInputKind.TextSubtitle;
        // A negative selected id, meaning no audio track, is read as track 0, so -1 becomes 0.
        var audioTrackId = (int)Math.Max(0, _engine.SelectedAudioId);
        // One key per input: "audio:1", "sub:3", "ocr:5", or "extsub:" plus the sidecar name. It
        // also ends the validation token, so a different source never reuses another's cache.
        var sourceKey = track is null
            ? $"audio:{audioTrackId}"
            : track.IsExternal
                // The sidecar's own name, with any earlier repair marker taken off.
                ? "extsub:" + AssSubtitleRepair.Original(track.ExternalFilename ?? "")
                : inputKind == LiveInputKind.BitmapSubtitle
                    ? $"ocr:{track.Id}"
                    : $"sub:{track.Id}";
        // The chosen track's language wins over the spoken setting as the hint; an empty hint is
        // sent as null.
        var sourceHint = track?.Language ?? spoken;

        var modelSource = _settings.ModelSource;
        string? whisperModel = null;
        // Only local speech-to-text on audio needs a downloaded model; subtitle input and remote
        // models do not.
        if (modelSource == LiveModelSource.WhisperCpp && inputKind == LiveInputKind.Audio)
        {
            whisperModel = _settings.ResolvedWhisperModelPath();
            if (whisperModel is null)
            {
                MediaLog.Write("[live] no whisper model downloaded — cannot start");
                return null;
            }
        }

        // Dual layout needs ASS styles; with SRT output it is off whatever the setting says.
        var dualLanguage = _settings.OutputFormat == LiveOutputFormat.Ass && _settings.DualLanguage;
        // The local model translates straight into English only when remote translation is off.
        var whisperTranslate = inputKind == LiveInputKind.Audio
            && modelSource == LiveModelSource.WhisperCpp
            && LiveLanguages.IsEnglish(target)
            && !_settings.UseRemoteTranslation;

        // The inputs that decide whether a cached result still fits this run.
        const char separator = '|';
        // Duration is cut to whole seconds and numbers use the invariant culture, so the token
        // does not vary with locale, e.g. "5412|1|src=ja|dst=en|v1|fmt=ass|dual=False|audio:1".
        // Changing any part, "v1" included, means earlier cached results no longer fit.
        var validationToken = string.Join(separator,
            ((long)_engine.Duration).ToString(System.Globalization.CultureInfo.InvariantCulture),
            audioTrackId.ToString(System.Globalization.CultureInfo.InvariantCulture),
            "src=" + spoken, "dst=" + target,
            "v1", "fmt=" + (_settings.OutputFormat == LiveOutputFormat.Ass ? "ass" : "srt"),
            "dual=" + dualLanguage,
            sourceKey);
        var remote = _settings.BuildRemoteConfig();
        return new LiveTranslationRequest
        {
            TargetLanguage = target,
            ModelSource = modelSource,
            Remote = remote,
            WhisperModelPath = whisperModel,
            WhisperTranslateTask = whisperTranslate,
            WhisperUseGpu = _settings.UseGpu,
            WhisperGpuDevice = _settings.GpuDevice,
            WriteSidecarToSourceFolder = _settings.SaveNextToVideo,
            SourceUrl = source.Url,
            AudioTrackId = audioTrackId,
            SourceLanguageHint = string.IsNullOrEmpty(sourceHint) ? null : sourceHint,
            IsolateDialogueChannel = _settings.IsolateDialogueChannel,
            InputKind = inputKind,
            SubtitleTrackId = track is null || track.IsExternal ? 0 : (int)track.Id,
            ExternalSubtitleUrl = track?.IsExternal == true ? track.ExternalFilename : null,
            Duration = _engine.Duration,
            LowPriority = () => false,
            OutputFormat = _settings.OutputFormat,
            DualLanguage = dualLanguage,
            WrapEnabled = _settings.WrapEnabled,
            MaxCharsPerLine = _settings.MaxCharsPerLine,
            AsrCueLatencyCompensation = _settings.ActiveTimingOffset,
            AsrTimingKey = _settings.ActiveTimingKey,
            BaseName = SidecarBaseName(source),
            LocalFolder = source.IsLocalPath ? Path.GetDirectoryName(source.Url) : null,
            CloudParentPath = source.IsLocalPath ? null : ParentPath(source.CloudPath),
            CacheKey = CacheKey(source),
            ValidationToken = validationToken,
            SourceKey = sourceKey,
            ModelCredit = _settings.CreditModels
                ? LiveModelCredit.Build(_settings, inputKind, remote, whisperTranslate, target)
                : null,
        };
    }

    /// <summary>
    /// The cloud path when there is one, so a cloud item keeps one cache entry whatever URL streams
    /// it; otherwise the URL.
    /// </summary>
    private static string CacheKey(MediaSource source) =>
        string.IsNullOrEmpty(source.CloudPath) ? source.Url : source.CloudPath;

    /// <summary>The video's own name, used as the base name of the caption file.</summary>
    private static string SidecarBaseName(MediaSource source)
    {
        // Precedence is cloud path, then a local URL, then the title, then "video". A non-local
        // URL is never used. "/Movies/Film.mkv" gives "Film".
        var cloudName = string.IsNullOrEmpty(source.CloudPath)
            ? source.IsLocalPath ? source.Url : ""
            : source.CloudPath;
        if (cloudName.Length > 0)
        {
            var stem = Path.GetFileNameWithoutExtension(cloudName);
            if (stem.Length > 0) return stem;
        }
        var title = Path.GetFileNameWithoutExtension(source.Title);
        return title?.Length > 0 ? title : "video";
    }

    private static string? ParentPath(string cloudPath)
    {
        if (string.IsNullOrEmpty(cloudPath))
            return null;
        var slash = cloudPath.LastIndexOf('/');
        // "/Movies/Film.mkv" gives "/Movies". "/Film.mkv" or a name with no slash gives the root
        // "/".
        return slash > 0 ? cloudPath[..slash] : "/";
    }

    private async Task WriteCloudFileAsync(string parentPath, string name, byte[] data, CancellationToken ct)
    {
        try
        {
            // Cancellation is never retried. If the folder cannot be revealed, the first error is
            // rethrown. A failure of the second write propagates.
            await _grpc.WriteWholeFileAsync(parentPath, name, data, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // List the folder again, then reissue the write once.
            MediaLog.Write($"[live] sidecar write failed ({ex.Message}) — re-listing {parentPath}");
            if (!await _grpc.RevealPathAsync(parentPath, ct))
                throw;
            await _grpc.WriteWholeFileAsync(parentPath, name, data, ct);
        }

        // The folder is nudged to show the new file only once its upload has finished cleanly.
        if (!await AwaitCloudUploadAsync(name, ct))
            return;
        await Core.MediaClient.MediaClientFolderNudge.NotifyAsync(parentPath, ct);
    }

    /// <summary>True only when the upload came to a clean finish — the only case in which
    /// nudging the folder is safe.</summary>
    private static async Task<bool> AwaitCloudUploadAsync(string name, CancellationToken ct)
    {
        var outcome = await FenleNo.Core.Services.CloudUploadWatcher.AwaitCompletionAsync(name, ct);
        switch (outcome)
        {
            case FenleNo.Core.Services.CloudUploadWatcher.Outcome.Finished:
                MediaLog.Write($"[live] upload finished for {name}");
                return true;
            case FenleNo.Core.Services.CloudUploadWatcher.Outcome.Failed:
                MediaLog.Write($"[live] upload for {name} was paused, cancelled or failed — skipping the server nudge");
                return false;
        }
        // No outcome was reported for the upload.
        MediaLog.Write($"[live] upload for {name} never reported completion — skipping the server nudge");
        return false;
    }

    private async Task<byte[]?> ReadCloudFileAsync(string parentPath, string name, CancellationToken ct)
    {
        try
        {
            var info = await _grpc.GetDownloadUrlInfoAsync(CombineCloud(parentPath, name), ct);
            if (info is null || string.IsNullOrEmpty(info.UrlPathTemplate))
                return null;
            var url = _resolver.ResolveStreamUrl(info.UrlPathTemplate);
            // A new client for each read, with each download capped at 60 seconds.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            return await client.GetByteArrayAsync(url, ct);
        }
        catch { return null; }
    }

    /// <summary>Joins a cloud folder path and an item name — the form
    /// <c>GetDownloadUrlInfoAsync</c> takes.</summary>
    private static string CombineCloud(string parent, string name) =>
        parent.EndsWith('/') ? parent + name : parent + "/" + name;
}

/// <summary>
/// Owns the mpv subtitle track the live layer draws its captions on. Cues are kept in order and
/// written whole to a temporary .ass file, which the player reloads — throttled, except when a
/// cue lands near the playhead.
/// </summary>
internal sealed class MpvGeneratedSubtitleSink : ILiveCueSink, IDisposable
{
    /// <summary>
    /// Outside the playhead window, at most one rewrite and reload every 2 seconds.
    /// </summary>
    private static readonly TimeSpan MinReloadInterval = TimeSpan.FromSeconds(2);

    private PlayerEngine _engine;
    private Func<string> _targetLanguage;
    private readonly List<SubtitleCue> _cues;
    private readonly object _gate;

    private string? _path;
    private long _trackId;
    private bool _dual;
    private string _trackTitle;
    private DateTime _lastReload;
    private readonly System.Threading.Timer _flushTimer;
    private bool _pending;

    public MpvGeneratedSubtitleSink(PlayerEngine engine, Func<string> targetLanguage)
    {
        _engine = engine;
        _targetLanguage = targetLanguage;
        _cues = new List<SubtitleCue>();
        _gate = new object();
        _trackId = -1;
        _trackTitle = "";
        _lastReload = DateTime.MinValue;
        _flushTimer = new System.Threading.Timer(_ => FlushPending());
    }

    public long GeneratedTrackId => _trackId;

    public void BeginGeneratedSubtitles(IReadOnlyList<SubtitleCue> existing, bool dualLanguage)
    {
        lock (_gate)
        {
            _dual = dualLanguage;
            _cues.Clear();
            _cues.AddRange(existing);

            // One temp file per sink, reused across runs until End or Dispose deletes it.
            _path ??= Path.Combine(Path.GetTempPath(), "fenleno-ai-" + Guid.NewGuid().ToString("N") + ".ass");
            // Written before the track is added or reloaded, so the player reads the current cues.
            WriteFileLocked();

            var title = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Loc.T("Live_TrackTitle"),
                LiveLanguages.DisplayName(_targetLanguage()));
            // A new target language starts a fresh track rather than reusing one titled for
            // the old one.
            if (_trackId >= 0 && title != _trackTitle)
            {
                _engine.RemoveSubtitleTrack(_trackId);
                _trackId = -1;
            }
            if (_trackId < 0)
            {
                _trackId = _engine.AddAndSelectSubtitleFile(_path, title);
                _trackTitle = title;
            }
            else
            {
                _engine.ReloadSubtitleTrack(_trackId);
            }
            // Restarts the throttle window.
            _lastReload = DateTime.UtcNow;
        }
    }

    public void AppendGeneratedCue(SubtitleCue cue)
    {
        lock (_gate)
        {
            // No Begin since the last End or Dispose: the cue is dropped.
            if (_path is null)
                return;
            // Cues usually arrive in order, but not always at a boundary (backfill behind the
            // playhead) — inserting keeps the file sorted regardless.
            var idx = _cues.FindIndex(c => c.Start > cue.Start);
            if (idx < 0) _cues.Add(cue); else _cues.Insert(idx, cue);

            // A cue the playhead is about to reach refreshes regardless of the throttle.
            var nearPlayhead = Math.Abs(cue.Start - _engine.Position) < 20;
            var sinceReload = DateTime.UtcNow - _lastReload;
            if (!nearPlayhead && sinceReload < MinReloadInterval)
            {
                // Written once the throttle window closes.
                _pending = true;
                _flushTimer.Change(MinReloadInterval - sinceReload, System.Threading.Timeout.InfiniteTimeSpan);
                return;
            }
            WriteAndReloadLocked();
        }
    }

    public void EndGeneratedSubtitles()
    {
        lock (_gate)
        {
            if (_trackId >= 0)
            {
                _engine.RemoveSubtitleTrack(_trackId);
                _trackId = -1;
            }
            _cues.Clear();
            // Also clears the path, so appends are ignored until the next Begin.
            TryDelete();
        }
    }

    public void Dispose()
    {
        _flushTimer.Dispose();
        lock (_gate)
        {
            TryDelete();
        }
    }

    private void FlushPending()
    {
        lock (_gate)
        {
            if (!_pending || _path is null)
                return;
            WriteAndReloadLocked();
        }
    }

    // Writes the file and has mpv reload the track; the caller holds _gate.
    private void WriteAndReloadLocked()
    {
        _pending = false;
        WriteFileLocked();
        if (_trackId >= 0)
            _engine.ReloadSubtitleTrack(_trackId);
        _lastReload = DateTime.UtcNow;
    }

    private void WriteFileLocked()
    {
        if (_path is null)
            return;
        var sb = new System.Text.StringBuilder(SidecarSubtitleStore.AssHeader(_dual, false));
        foreach (var c in _cues)
        {
            var start = SidecarSubtitleStore.AssTimestamp(c.Start);
            var end = SidecarSubtitleStore.AssTimestamp(c.End);
            // In dual mode a cue with no source line is written with the Target style alone.
            if (_dual && !string.IsNullOrEmpty(c.Source))
            {
                // The translation plus its source line, each in its own style. `\N` is ASS's
                // line break.
                sb.Append("Dialogue: 0,").Append(start).Append(',').Append(end)
                  .Append(",Target,,0,0,0,,")
                  .Append("{\\rTarget}").Append(SidecarSubtitleStore.EscapeAss(c.Text))
                  .Append("\\N{\\rSpoken}").Append(SidecarSubtitleStore.EscapeAss(c.Source))
                  .Append('\n');
            }
            else
            {
                sb.Append("Dialogue: 0,").Append(start).Append(',').Append(end)
                  .Append(_dual ? ",Target,,0,0,0,," : ",Default,,0,0,0,,")
                  .Append(SidecarSubtitleStore.EscapeAss(c.Text)).Append('\n');
            }
        }
        try
        {
            // UTF-8 without a byte-order mark. An IOException is only logged, not rethrown.
            File.WriteAllText(_path, sb.ToString(), new System.Text.UTF8Encoding(false));
        }
        catch (IOException ex)
        {
            FenleNo.Core.Media.Diagnostics.MediaLog.Write($"[live] generated subtitle write failed: {ex.Message}");
        }
    }

    private void TryDelete()
    {
        if (_path is null)
            return;
        try
        {
            if (File.Exists(_path))
                File.Delete(_path);
        }
        catch
        {
        }
        // Cleared even when the delete failed, so the next Begin makes a new file name.
        _path = null;
    }
}
