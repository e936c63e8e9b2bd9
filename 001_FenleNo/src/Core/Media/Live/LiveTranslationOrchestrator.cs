using System.ComponentModel;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Live.Asr;
using FenleNo.Core.Media.Live.Producers;
using Microsoft.UI.Dispatching;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// Runs one AI subtitle job: a producer (the audio decoded for speech recognition, or a subtitle
/// track read as text or by OCR) feeds an engine; its finished lines become cues for the sink, the
/// cache and, at the end, the sidecar file. Generation starts at the playhead, follows seeks, and
/// afterwards fills what it skipped, until the whole timeline is covered.
/// </summary>
public sealed class LiveTranslationOrchestrator : INotifyPropertyChanged, IDisposable
{
    private const int SaveEveryCues = 20;
    private const int TranslateBatch = 20;
    /// <summary>A seek this close ahead of what is generated is left for the run to reach.</summary>
    private const double SeekReach = 30;

    private readonly DispatcherQueue? _dispatcher;
    private readonly ILiveCueSink _sink;
    private readonly Func<double> _currentPosition;
    private readonly Func<double> _currentDuration;
    private readonly Func<string, string, byte[], CancellationToken, Task> _writeCloudFile;
    private readonly Func<string, string, CancellationToken, Task<byte[]?>> _readCloudFile;
    private readonly object _gate = new();

    private LiveTranslationRequest? _request;
    private int _run;
    private CancellationTokenSource? _cts;
    private ILiveSubtitleEngine? _engine;
    private ITextTranslator? _batchTranslator;
    private Action? _stopProducer;
    private List<SubtitleCue> _cues = [];
    private readonly List<LiveSubtitleSegment> _untranslated = [];
    private SidecarSubtitleStore.CacheEntry _cache = new();
    private double _processedTo;
    private int _producer;
    private int _unsaved;
    private string? _writtenLocalFile;

    public LiveTranslationOrchestrator(
        DispatcherQueue? dispatcher,
        ILiveCueSink sink,
        Func<double> currentPosition,
        Func<double> currentDuration,
        Func<string, string, byte[], CancellationToken, Task> writeCloudFile,
        Func<string, string, CancellationToken, Task<byte[]?>> readCloudFile)
    {
        _dispatcher = dispatcher;
        _sink = sink;
        _currentPosition = currentPosition;
        _currentDuration = currentDuration;
        _writeCloudFile = writeCloudFile;
        _readCloudFile = readCloudFile;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public LiveEngineState State { get; private set; } = new LiveEngineState.Idle();
    public double Progress { get; private set; }
    public bool IsComplete { get; private set; }
    public bool IsActive { get; private set; }
    public string? Problem { get; private set; }
    public int ProblemCount { get; private set; }
    /// <summary>Started, and the producer has not delivered its first audio or cue yet.</summary>
    public bool IsWaitingForSource { get; private set; }
    /// <summary>Where the stretch being generated now began.</summary>
    public double RegionStart { get; private set; }
    /// <summary>Why the run failed; null while it has not.</summary>
    public string? Failure { get; private set; }

    private double Duration => _request is { Duration: > 0 } r ? r.Duration : _currentDuration();

    public void Start(LiveTranslationRequest request)
    {
        Stop();
        int run;
        lock (_gate)
        {
            run = ++_run;
            _request = request;
            _cts = new CancellationTokenSource();
            _writtenLocalFile = null;
            _untranslated.Clear();
            if (request.IgnoreExistingCache) SidecarSubtitleStore.ClearCache(request.CacheKey, false);
            _cache = (request.IgnoreExistingCache ? null : SidecarSubtitleStore.Load(
                request.CacheKey, request.ValidationToken, request.AsrTimingKey, request.AsrCueLatencyCompensation))
                ?? new SidecarSubtitleStore.CacheEntry
                {
                    Token = request.ValidationToken,
                    TimingKey = request.AsrTimingKey,
                    TimingOffset = request.AsrCueLatencyCompensation,
                };
            _cues = [.. _cache.Cues];
        }
        Set(() =>
        {
            IsActive = true;
            IsComplete = false;
            Failure = null;
            Problem = null;
            ProblemCount = 0;
            Progress = CoveredShare();
        }, nameof(IsActive), nameof(IsComplete), nameof(Failure), nameof(Problem), nameof(ProblemCount), nameof(Progress));
        var existing = _cues.ToList();
        Post(() => _sink.BeginGeneratedSubtitles(existing, request.DualLanguage));
        if (_cache.Complete)
        {
            MediaLog.Write($"[live] cached caption replayed ({existing.Count} cues)");
            _ = CompleteAsync(run);
            return;
        }
        _ = RunAsync(run, request, _cts!.Token);
    }

    public void Stop()
    {
        ILiveSubtitleEngine? engine;
        bool wasActive;
        lock (_gate)
        {
            _run++;
            try { _cts?.Cancel(); } catch (ObjectDisposedException) { }
            _cts = null;
            _stopProducer?.Invoke();
            _stopProducer = null;
            engine = _engine;
            _engine = null;
            _batchTranslator?.Dispose();
            _batchTranslator = null;
            wasActive = IsActive;
            if (_request is { } request && wasActive && !_cache.Complete) SaveLocked(request);
        }
        if (engine is not null)
        {
            engine.Stop();
            engine.Dispose();
        }
        if (!wasActive) return;
        Post(_sink.EndGeneratedSubtitles);
        Set(() =>
        {
            IsActive = false;
            IsWaitingForSource = false;
            if (State is not LiveEngineState.Failed) State = new LiveEngineState.Idle();
        }, nameof(IsActive), nameof(IsWaitingForSource), nameof(State));
    }

    /// <summary>Starts over, the cached caption thrown away.</summary>
    public void Regenerate()
    {
        if (_request is { } request) Start(request.With(m => m.IgnoreExistingCache = true));
    }

    /// <summary>Ends the run and deletes what it saved: the cached cues and a sidecar written on this machine.</summary>
    public void Remove()
    {
        var request = _request;
        var written = _writtenLocalFile;
        Stop();
        if (request is null) return;
        SidecarSubtitleStore.ClearCache(request.CacheKey, false);
        if (written is not null)
        {
            try { File.Delete(written); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { MediaLog.Write($"[live] sidecar delete failed: {ex.Message}"); }
        }
        _writtenLocalFile = null;
    }

    /// <summary>The viewer jumped: generation moves there unless that part is done or about to be.</summary>
    public void HandleSeek(double time)
    {
        LiveTranslationRequest? request;
        ILiveSubtitleEngine? engine;
        int run;
        lock (_gate)
        {
            request = _request;
            engine = _engine;
            run = _run;
            if (!IsActive || IsComplete || request is null || engine is null) return;
            if (IsCovered(time) || (time >= RegionStart && time <= _processedTo + SeekReach)) return;
            _producer++;
            _stopProducer?.Invoke();
            _stopProducer = null;
            AddCovered(RegionStart, _processedTo);
            SaveLocked(request);
        }
        _ = Task.Run(async () =>
        {
            await engine.PrepareForTimelineJumpAsync();
            if (run == _run && _cts is { } cts) StartProducer(run, request, engine, time, cts.Token);
        });
    }

    /// <summary>The viewer picked another audio track: speech recognition starts again on it.</summary>
    public void UpdateAudioTrack(int trackId, string? language)
    {
        if (!IsActive || _request is not { InputKind: LiveInputKind.Audio } request || request.AudioTrackId == trackId) return;
        Start(request.With(m =>
        {
            m.AudioTrackId = trackId;
            m.SourceLanguageHint = language;
            m.IgnoreExistingCache = true;
        }));
    }

    public void Dispose() => Stop();

    private async Task RunAsync(int run, LiveTranslationRequest request, CancellationToken ct)
    {
        ILiveSubtitleEngine engine = request.InputKind.IsSubtitle() ? new SubtitleSourceTranslateEngine()
            : request.ModelSource == LiveModelSource.WhisperCpp ? new WhisperCppEngine()
            : new RemoteOpenAiEngine();
        lock (_gate)
        {
            if (run != _run) { engine.Dispose(); return; }
            _engine = engine;
            if (request.ChunkedTranslation)
                _batchTranslator = TextTranslatorFactory.Create(request.TargetLanguage, request.SourceLanguageHint ?? "", request.Remote, request.WhisperTranslateTask);
        }
        engine.StateChanged += s => { if (run == _run) OnState(s); };
        engine.Problem += p => { if (run == _run) Report(p); };
        engine.ProcessedTo += t => { if (run == _run) Advance(t); };
        engine.SegmentProduced += s => { if (run == _run && s.IsFinal) OnSegment(run, request, s); };
        try
        {
            await engine.PrepareAsync(new LiveEngineConfig
            {
                TargetLanguage = request.TargetLanguage,
                SourceLanguageHint = request.SourceLanguageHint,
                Remote = request.Remote,
                WhisperModelPath = request.WhisperModelPath,
                WhisperTranslateTask = request.WhisperTranslateTask,
                WhisperUseGpu = request.WhisperUseGpu,
                WhisperGpuDevice = request.WhisperGpuDevice,
                DeferTranslation = request.ChunkedTranslation,
            }, ct);
            if (_batchTranslator is { } translator) await translator.PrepareAsync(ct);
        }
        catch (OperationCanceledException) { return; }
        catch (Exception ex)
        {
            if (run == _run) Fail(ex.Message);
            return;
        }
        if (run != _run) return;
        // A run opened from the player starts where the viewer is.
        var start = Math.Max(request.MediaStartTime, _currentPosition());
        if (IsCovered(start)) start = NextGap() ?? start;
        StartProducer(run, request, engine, start, ct);
    }

    private void StartProducer(int run, LiveTranslationRequest request, ILiveSubtitleEngine engine, double start, CancellationToken ct)
    {
        double until = double.MaxValue;
        int producer;
        lock (_gate)
        {
            if (run != _run) return;
            producer = ++_producer;
            // Up to the next stretch already done, so nothing is generated twice.
            foreach (var c in _cache.Covered.OrderBy(c => c[0]))
                if (c[0] > start + 1) { until = c[0]; break; }
        }
        Set(() => { RegionStart = start; IsWaitingForSource = true; }, nameof(RegionStart), nameof(IsWaitingForSource));
        _processedTo = start;
        Func<double>? playheadCap = request.DecodeAheadPlayheadCap is { } ahead ? () => _currentPosition() + ahead : null;
        void Arrived() { if (run == _run && IsWaitingForSource) Set(() => IsWaitingForSource = false, nameof(IsWaitingForSource)); }
        void Finished(double pts, bool eof) => _ = FinishStretchAsync(run, producer, request, engine, start, pts, eof, ct);
        void OnCue(SourceSubtitleCue cue)
        {
            Arrived();
            (engine as ILiveCueIngesting)?.Ingest(cue);
            Advance(cue.EndPts);
        }

        Action stop;
        switch (request.InputKind)
        {
            case LiveInputKind.TextSubtitle:
                var text = new MpvSubtitleCueReader(request.SourceUrl, request.SubtitleTrackId, request.ExternalSubtitleUrl,
                    start, until, playheadCap, OnCue, Finished);
                text.Start();
                stop = text.Stop;
                break;
            case LiveInputKind.BitmapSubtitle:
                var ocr = new MpvBitmapSubtitleReader(request.SourceUrl, request.SubtitleTrackId, request.ExternalSubtitleUrl,
                    start, until, playheadCap, request.SourceLanguageHint, OnCue, Finished,
                    Report);
                ocr.Start();
                stop = ocr.Stop;
                break;
            default:
                var audio = new MpvAudioExtractor(request.SourceUrl, request.AudioTrackId, request.IsolateDialogueChannel,
                    start, until, () => _processedTo, request.LowPriority ?? (() => false), playheadCap,
                    engine.Feed, Finished, Arrived);
                audio.Start();
                stop = audio.Stop;
                break;
        }
        lock (_gate)
        {
            if (run == _run) _stopProducer = stop;
            else stop();
        }
    }

    /// <summary>A producer stopped: at the end of its stretch (or of the file) the stretch is done and the next gap follows.</summary>
    private async Task FinishStretchAsync(int run, int producer, LiveTranslationRequest request, ILiveSubtitleEngine engine,
        double start, double pts, bool eof, CancellationToken ct)
    {
        if (ct.IsCancellationRequested || run != _run || producer != _producer) return;
        try { await engine.FlushAsync(); }
        catch (Exception ex) { MediaLog.Write($"[live] flush failed: {ex.Message}"); }
        await TranslatePendingAsync(run, request, ct, all: true);
        double? next;
        lock (_gate)
        {
            // A producer stopped by a seek does not end its stretch here; HandleSeek recorded it.
            if (run != _run || producer != _producer) return;
            _stopProducer = null;
            AddCovered(start, eof ? (Duration > 0 ? Duration : double.MaxValue) : pts);
            next = NextGap();
            if (next is null) _cache.Complete = true;
            SaveLocked(request);
        }
        if (next is { } gap)
        {
            StartProducer(run, request, engine, gap, ct);
            return;
        }
        await CompleteAsync(run);
    }

    private async Task CompleteAsync(int run)
    {
        if (run != _run || _request is not { } request) return;
        if (request.WriteSidecarToSourceFolder)
        {
            var config = new SidecarConfig
            {
                BaseName = request.BaseName,
                TargetLanguage = request.TargetLanguage,
                AudioTrackIndex = request.AudioTrackId,
                LocalFolder = request.LocalFolder ?? "",
                CloudParentPath = request.CloudParentPath ?? "",
                CacheKey = request.CacheKey,
                ValidationToken = request.ValidationToken,
                WriteToSourceFolder = true,
                Format = request.OutputFormat,
                DualLanguage = request.DualLanguage,
                SourceKey = request.SourceKey,
                ModelCredit = request.ModelCredit,
                AsrTimingKey = request.AsrTimingKey,
            };
            List<SubtitleCue> cues;
            lock (_gate) cues = [.. _cues];
            try { await WriteSidecarAsync(config, SidecarSubtitleStore.Render(cues, config)); }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                MediaLog.Write($"[live] sidecar not written: {ex.Message}");
                Report(ex.Message);
            }
        }
        if (run != _run) return;
        Set(() =>
        {
            Progress = 1;
            IsComplete = true;
            IsWaitingForSource = false;
        }, nameof(Progress), nameof(IsComplete), nameof(IsWaitingForSource));
    }

    private async Task WriteSidecarAsync(SidecarConfig config, byte[] data)
    {
        var name = SidecarSubtitleStore.FileName(config);
        if (config.LocalFolder.Length > 0)
        {
            var path = Path.Combine(config.LocalFolder, name);
            await File.WriteAllBytesAsync(path, data);
            _writtenLocalFile = path;
            MediaLog.Write($"[live] sidecar written: {path}");
        }
        else if (config.CloudParentPath.Length > 0)
        {
            // A replayed caption that is already there as it stands is not uploaded again.
            var present = await _readCloudFile(config.CloudParentPath, name, CancellationToken.None);
            if (present is not null && present.AsSpan().SequenceEqual(data)) return;
            await _writeCloudFile(config.CloudParentPath, name, data, CancellationToken.None);
            MediaLog.Write($"[live] sidecar uploaded: {config.CloudParentPath}/{name}");
        }
    }

    private void OnSegment(int run, LiveTranslationRequest request, LiveSubtitleSegment segment)
    {
        if (_batchTranslator is not null)
        {
            bool full;
            lock (_gate)
            {
                _untranslated.Add(segment);
                full = _untranslated.Count >= TranslateBatch;
            }
            if (full) _ = TranslatePendingAsync(run, request, CancellationToken.None, all: false);
            return;
        }
        Emit(run, request, segment, segment.TranslationFailed ? segment.SourceText : segment.DisplayText);
    }

    /// <summary>Chunked translation: the held lines translated in one request each batch.</summary>
    private async Task TranslatePendingAsync(int run, LiveTranslationRequest request, CancellationToken ct, bool all)
    {
        if (_batchTranslator is not { } translator) return;
        while (true)
        {
            List<LiveSubtitleSegment> batch;
            lock (_gate)
            {
                if (_untranslated.Count == 0 || (!all && _untranslated.Count < TranslateBatch)) return;
                batch = _untranslated.Take(TranslateBatch).ToList();
                _untranslated.RemoveRange(0, batch.Count);
            }
            IReadOnlyList<string>? translated = null;
            try { translated = await translator.TranslateBatchAsync(batch.Select(s => s.SourceText).ToList(), ct); }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Report(ex.Message);
            }
            for (int i = 0; i < batch.Count; i++)
            {
                var text = translated is not null && i < translated.Count && !string.IsNullOrWhiteSpace(translated[i])
                    ? translated[i] : batch[i].SourceText;
                Emit(run, request, batch[i], text);
            }
        }
    }

    private void Emit(int run, LiveTranslationRequest request, LiveSubtitleSegment segment, string text)
    {
        if (run != _run || string.IsNullOrWhiteSpace(text)) return;
        // Speech is heard after it is said: recognised lines are moved earlier by the latency offset.
        double shift = request.InputKind == LiveInputKind.Audio ? request.AsrCueLatencyCompensation : 0;
        string Wrap(string s) => request.WrapEnabled ? SubtitleLineWrapper.Wrap(s.Trim(), request.MaxCharsPerLine) : s.Trim();
        var cue = new SubtitleCue(
            Math.Max(0, segment.StartPts - shift), Math.Max(0, segment.EndPts - shift),
            Wrap(text), request.DualLanguage && text != segment.SourceText ? Wrap(segment.SourceText) : "");
        lock (_gate)
        {
            // A stretch generated twice (a seek back over a gap's edge) gives the same line once.
            if (_cues.Any(c => Math.Abs(c.Start - cue.Start) < 0.05 && c.Text == cue.Text)) return;
            _cues.Add(cue);
            if (++_unsaved >= SaveEveryCues) SaveLocked(request);
        }
        Post(() => _sink.AppendGeneratedCue(cue));
        Advance(segment.EndPts);
    }

    private void Advance(double time)
    {
        if (time <= _processedTo) return;
        _processedTo = time;
        var share = CoveredShare();
        if (share > Progress + 0.001) Set(() => Progress = share, nameof(Progress));
    }

    private void OnState(LiveEngineState state)
    {
        if (state is LiveEngineState.Failed failed) { Fail(failed.Reason); return; }
        if (state is LiveEngineState.Unavailable unavailable) { Fail(unavailable.Reason); return; }
        Set(() => State = state, nameof(State));
    }

    private void Fail(string reason)
    {
        MediaLog.Write($"[live] run failed: {reason}");
        Set(() =>
        {
            State = new LiveEngineState.Failed(reason);
            Failure = reason;
        }, nameof(State), nameof(Failure));
        Stop();
    }

    /// <summary>The share of the timeline generated: what the cache covers plus the running stretch.</summary>
    private double CoveredShare()
    {
        var duration = Duration;
        if (duration <= 0) return 0;
        double covered = 0;
        lock (_gate)
        {
            var spans = _cache.Covered.Select(c => (c[0], c[1])).ToList();
            if (IsActive && _processedTo > RegionStart) spans.Add((RegionStart, _processedTo));
            double reached = 0;
            foreach (var (from, to) in spans.OrderBy(s => s.Item1))
            {
                var a = Math.Max(from, reached);
                var b = Math.Min(to, duration);
                if (b > a) covered += b - a;
                reached = Math.Max(reached, to);
            }
        }
        return Math.Clamp(covered / duration, 0, 1);
    }

    private bool IsCovered(double time) => _cache.Covered.Any(c => time >= c[0] - 1 && time < c[1] - 1);

    /// <summary>The start of the first stretch not generated yet, or null when the whole timeline is.</summary>
    private double? NextGap()
    {
        var duration = Duration;
        double reached = 0;
        foreach (var c in _cache.Covered.OrderBy(c => c[0]))
        {
            if (c[0] > reached + 1) return reached;
            reached = Math.Max(reached, c[1]);
        }
        return duration > 0 && reached < duration - 1 ? reached : null;
    }

    private void AddCovered(double from, double to)
    {
        if (to <= from) return;
        var merged = new List<double[]>();
        foreach (var c in _cache.Covered.Append([from, to]).OrderBy(c => c[0]))
        {
            if (merged.Count > 0 && c[0] <= merged[^1][1] + 1) merged[^1][1] = Math.Max(merged[^1][1], c[1]);
            else merged.Add([c[0], c[1]]);
        }
        _cache.Covered = merged;
    }

    private void SaveLocked(LiveTranslationRequest request)
    {
        _unsaved = 0;
        _cache.Cues = [.. _cues];
        SidecarSubtitleStore.Save(request.CacheKey, _cache);
    }

    private void Report(string problem) => Set(() => { Problem = problem; ProblemCount++; }, nameof(Problem), nameof(ProblemCount));

    /// <summary>Changes state and names what changed to the listeners, on the dispatcher when there is one.</summary>
    private void Set(Action change, params string[] names)
    {
        Post(() =>
        {
            change();
            foreach (var name in names) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        });
    }

    private void Post(Action action)
    {
        if (_dispatcher is null || _dispatcher.HasThreadAccess) action();
        else _dispatcher.TryEnqueue(() => action());
    }
}
