using System.Diagnostics;
using System.Globalization;
using System.Text;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live.Asr;

/// <summary>
/// Speech → subtitles by cascade: whisper.cpp does the ASR, then the translators from
/// <see cref="TextTranslatorFactory"/>. Whisper's own translate task is an option, not
/// the default.
///
/// Windows are cut by elapsed audio, not by silence. The first window is short (fast
/// start), every later one is the full Whisper context so cross-sentence cases resolve.
/// </summary>
public sealed class WhisperCppEngine : ILiveSubtitleEngine, IDisposable
{
    /// <summary>
    /// All sample counts assume 16 kHz mono, the same rate used by every seconds conversion below.
    /// </summary>
    private const int WindowSamples = 25 * LiveAudioFormat.SampleRate;      // 25 s: Whisper's context
    private const int FirstWindowSamples = 8 * LiveAudioFormat.SampleRate;  // 8 s: first subtitle fast
    /// <summary>
    /// 9.6M floats, which is about 38 MB of buffered audio.
    /// </summary>
    private const int MaxBufferedSamples = LiveAudioFormat.SampleRate * 60 * 10; // ~10 min backlog cap

    private readonly object _gate = new();
    private readonly List<float> _buffer = new();
    private double? _bufferStartPts;
    private bool _firstWindowDone;
    private Task _worker = Task.CompletedTask;

    // Dropping any segment identical to the previously emitted text cuts whisper's
    // repetition loops short.
    private string _lastEmittedText = "";

    private nint _model;
    private bool _onGpu;
    private ITextTranslator? _translator;
    private string? _language;
    private bool _whisperTranslates;
    private int _threads;

    private CancellationTokenSource? _cts;
    private volatile bool _stopped;

    // Stream-end drain handshake: FlushAsync arms _drain; the worker completes it only
    // once the buffer is empty, so the drain depends on completeness, not a clock.
    private TaskCompletionSource? _drain;

    // Incremented on every timeline jump, so a window snapshotted before the jump is
    // recognised as belonging to the old timeline once Whisper returns.
    private int _generation;

    public event Action<LiveEngineState>? StateChanged;
    public event Action<LiveSubtitleSegment>? SegmentProduced;
    public event Action<string>? Problem;
    public event Action<double>? ProcessedTo;

    public async Task PrepareAsync(LiveEngineConfig config, CancellationToken ct)
    {
        _stopped = false;
        StateChanged?.Invoke(new LiveEngineState.Preparing());

        if (!WhisperNative.IsAvailable)
        {
            StateChanged?.Invoke(new LiveEngineState.Unavailable(
                FenleNo.Core.Services.Loc.T("Live_ErrorWhisperUnavailable")));
            return;
        }

        if (string.IsNullOrEmpty(config.WhisperModelPath) || !File.Exists(config.WhisperModelPath))
        {
            StateChanged?.Invoke(new LiveEngineState.Unavailable(
                FenleNo.Core.Services.Loc.T("Live_ErrorModelMissing")));
            return;
        }

        var loaded = await Task.Run(
            () => WhisperNative.Load(config.WhisperModelPath, config.WhisperUseGpu, config.WhisperGpuDevice), ct);
        if (loaded is null)
        {
            StateChanged?.Invoke(new LiveEngineState.Failed(
                FenleNo.Core.Services.Loc.T("Live_ErrorModelLoadFailed")));
            return;
        }

        (_model, _onGpu) = loaded.Value;
        _whisperTranslates = config.WhisperTranslateTask;
        _language = LiveLanguages.Iso639_1(config.SourceLanguageHint);
        _threads = Math.Clamp(Environment.ProcessorCount / 2, 2, 8);
        _translator = TextTranslatorFactory.Create(
            config.TargetLanguage, config.SourceLanguageHint, config.Remote, _whisperTranslates,
            config.DeferTranslation);
        // A failed probe is not fatal: lines simply pass through untranslated, which is
        // exactly what translation-disabled mode does.
        try
        {
            await _translator.PrepareAsync(ct);
        }
        catch (Exception ex)
        {
            MediaLog.Write("[live] translator prepare failed: " + ex.Message);
        }

        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _worker = Task.Run(() => RunLoopAsync(_cts.Token), CancellationToken.None);
        StateChanged?.Invoke(new LiveEngineState.Running());
        MediaLog.Write($"[live] whisper ready model={Path.GetFileName(config.WhisperModelPath)} " +
                       $"lang={_language ?? "auto"} translateTask={_whisperTranslates} " +
                       $"threads={_threads} backend={(_onGpu ? "gpu" : "cpu")} " +
                       $"gpuWanted={config.WhisperUseGpu}");
    }

    public void Feed(LivePcmChunk chunk)
    {
        lock (_gate)
        {
            if (_stopped)
            {
                return;
            }

            // Only the first chunk after a reset sets the start pts; later chunks are assumed to
            // follow on without gaps.
            _bufferStartPts ??= chunk.StartPts;
            _buffer.AddRange(chunk.Samples);

            // Cap the backlog: if Whisper cannot keep up, the oldest audio is dropped
            // but memory stays bounded.
            if (_buffer.Count > MaxBufferedSamples)
            {
                var remove = _buffer.Count - MaxBufferedSamples;
                _buffer.RemoveRange(0, remove);
                // Trimming moves the start forward by the seconds dropped: 16000 removed samples
                // move it 1.0 s.
                _bufferStartPts += remove / 16000.0;
            }

            // Wakes the worker so it can check again whether a window is full.
            Monitor.Pulse(_gate);
        }
    }

    public Task FlushAsync()
    {
        lock (_gate)
        {
            if (_stopped || _buffer.Count == 0)
            {
                return Task.CompletedTask;
            }

            // Calls made before the worker answers share one pending drain task.
            _drain ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Monitor.PulseAll(_gate);
            return _drain.Task;
        }
    }

    /// <summary>Buffered audio not yet transcribed, in seconds.</summary>
    public double PendingSeconds
    {
        get
        {
            lock (_gate)
            {
                return _buffer.Count / 16000.0;
            }
        }
    }

    /// <summary>Signal the drain handshake. Caller holds _gate.</summary>
    private void CompleteDrainLocked()
    {
        var drain = _drain;
        _drain = null;
        if (drain is not null)
        {
            // Keep whatever continues after the drain off the lock.
            _ = Task.Run(() => drain.TrySetResult());
        }
    }

    public Task PrepareForTimelineJumpAsync()
    {
        // New part, new topic: drop the film's pronouns and vocabulary.
        _translator?.ResetFilmContext();
        lock (_gate)
        {
            _buffer.Clear();
            _bufferStartPts = null;
            // After a jump the next window is the short 8 s one again, so subtitles return
            // quickly.
            _firstWindowDone = false;   // re-arm the fast first window
            CompleteDrainLocked();      // nothing left worth waiting for on the old timeline
            _lastEmittedText = "";
            // Read by the worker after Whisper returns; a mismatch drops that window's output and
            // stops its progress report.
            _generation++;              // any window already snapshotted is of the old timeline
        }
        return Task.CompletedTask;
    }

    public void Stop()
    {
        lock (_gate)
        {
            _stopped = true;
            _buffer.Clear();
            _bufferStartPts = null;
            CompleteDrainLocked();
            Monitor.PulseAll(_gate);
        }

        try
        {
            _cts?.Cancel();
        }
        catch
        {
            // Disposed race.
        }

        StateChanged?.Invoke(new LiveEngineState.Idle());
    }

    public void Dispose()
    {
        Stop();
        try
        {
            // The wait is bounded because a native transcription cannot be interrupted; the model
            // is unloaded only once the worker has ended.
            _worker.Wait(TimeSpan.FromSeconds(30));
        }
        catch
        {
            // Teardown must not throw.
        }

        if (_model != nint.Zero)
        {
            if (_worker.IsCompleted)
            {
                WhisperNative.Unload(_model);
            }
            else
            {
                var model = _model;
                _worker.ContinueWith(_ => WhisperNative.Unload(model), TaskScheduler.Default);
            }
            _model = nint.Zero;
        }

        _translator?.Dispose();
        _cts?.Dispose();
    }

    private async Task RunLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            float[] window;
            double windowStart;
            int generation;
            lock (_gate)
            {
                // Worked example: the first window is 128000 samples, and every later one is
                // 400000.
                var target = _firstWindowDone ? WindowSamples : FirstWindowSamples;
                var waited = Stopwatch.StartNew();
                var lastBeat = TimeSpan.Zero;
                if (_buffer.Count == 0)
                {
                    // An empty buffer while a drain is armed means everything was already
                    // transcribed, so the flush can finish.
                    CompleteDrainLocked(); // stream idle: nothing more will arrive
                }

                // An armed drain ends the wait as soon as any audio is buffered, so the tail goes
                // out even when short of the target.
                while (!ct.IsCancellationRequested && !_stopped && _buffer.Count < target
                       && (_drain is null || _buffer.Count <= 0))
                {
                    // The 250 ms timeout lets the loop notice cancellation even when nothing
                    // pulses.
                    Monitor.Wait(_gate, 250);
                    // Re-read the threshold: a timeline jump re-arms the short first window.
                    target = _firstWindowDone ? WindowSamples : FirstWindowSamples;
                    if (waited.Elapsed - lastBeat > TimeSpan.FromSeconds(20))
                    {
                        lastBeat = waited.Elapsed;
                        MediaLog.Write($"[live] whisper waiting for audio {waited.Elapsed.TotalSeconds:F0}s " +
                                       $"({_buffer.Count / 16000.0:F1}s buffered, " +
                                       $"needs {target / 16000.0:F0}s)");
                    }
                }

                if (ct.IsCancellationRequested || _stopped)
                {
                    MediaLog.Write($"[live] whisper worker exit (cancelled={ct.IsCancellationRequested} stopped={_stopped})");
                    CompleteDrainLocked();
                    return;
                }

                if (_buffer.Count == 0)
                {
                    CompleteDrainLocked(); // raced: Stop cleared the buffer between the wait and the lock
                    continue;
                }

                // A short window is forced when stream-end audio ran out (FlushAsync) —
                // there will be no more, so the tail must be transcribed as is.
                var take = Math.Min(target, _buffer.Count);

                window = _buffer.GetRange(0, take).ToArray();
                // After a reset that left pts unset, this falls back to 0.
                windowStart = _bufferStartPts ?? 0;
                _buffer.RemoveRange(0, take);
                // The next window starts right after this one: taking 400000 samples moves the
                // start 25 s later.
                _bufferStartPts = windowStart + take / 16000.0;
                _firstWindowDone = true;
                // Snapshotted under the same lock as the buffer, so the window and its generation
                // always belong together.
                generation = _generation;
            }

            // Whisper runs outside the lock, so Feed can keep buffering while it works.
            await ProcessWindowAsync(window, windowStart, generation, ct);

            // Do not advance past a timeline that moved while this window was running.
            if (!_stopped && !ct.IsCancellationRequested
                && Volatile.Read(ref _generation) == generation)
            {
                ProcessedTo?.Invoke(windowStart + window.Length / 16000.0);
            }
        }
    }

    private async Task ProcessWindowAsync(float[] window, double windowStart, int generation, CancellationToken ct)
    {
        var sw = Stopwatch.StartNew();
        List<WhisperNative.Segment> segments;
        try
        {
            // The token only stops the task before it starts; a transcription already running goes
            // on until it ends.
            segments = await Task.Run(
                () => WhisperNative.Transcribe(_model, window, window.Length, _language, _whisperTranslates, _threads), ct);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            MediaLog.Write("[live] whisper failed: " + ex.Message);
            StateChanged?.Invoke(new LiveEngineState.Failed(ex.Message));
            return;
        }

        var asrMs = sw.ElapsedMilliseconds;

        // Filter first, then translate the survivors in one call so a hosted model sees
        // linked sentences.
        var kept = new List<(double Start, double End, string Text)>();
        foreach (var raw in segments)
        {
            if (_stopped || ct.IsCancellationRequested)
            {
                return;
            }

            var text = raw.Text.Trim();
            if (text.Length == 0)
            {
                continue;
            }

            // Segments above 0.6 no-speech probability, and phrases on the known list, are treated
            // as hallucinations.
            if (raw.NoSpeechProbability > 0.6 || WhisperHallucinations.IsKnownPhrase(text))
            {
                continue;
            }

            // Only back-to-back repeats are caught; a line that comes back after a different one
            // is emitted again.
            if (string.Equals(text, _lastEmittedText, StringComparison.Ordinal))
            {
                continue;
            }

            _lastEmittedText = text;
            // Cut into pieces of at most 32, which the code passes to the splitter alongside the
            // absolute start and end times.
            foreach (var piece in TranscriptCueSplitter.Split(
                         text, windowStart + raw.StartSeconds, windowStart + raw.EndSeconds, 32))
            {
                kept.Add((piece.Start, piece.End, piece.Text));
            }
        }

        if (kept.Count == 0)
        {
            MediaLog.Write($"[live] window {window.Length / 16000.0:F1}s " +
                           $"asr={asrMs}ms segs=0");
            return;
        }

        IReadOnlyList<string>? translated;
        try
        {
            // With no translator, the source text is passed through as the translation.
            translated = _translator is not null
                ? await _translator.TranslateBatchAsync(kept.Select(k => k.Text).ToList(), ct)
                : kept.Select(k => k.Text).ToList();
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[live] translate batch failed ({kept.Count} lines): {ex.Message}");
            Problem?.Invoke(string.Format(CultureInfo.CurrentCulture,
                FenleNo.Core.Services.Loc.T("Live_ProblemTranslateFailed"), ex.Message));
            translated = null;
        }

        var translationFailed = translated is null;

        if (_stopped || ct.IsCancellationRequested)
        {
            return;
        }

        // A timeline jump can beat the translator: these lines belong to the old timeline
        // and would be stamped at the old window start.
        if (Volatile.Read(ref _generation) != generation)
        {
            MediaLog.Write($"[live] whisper window at {windowStart:F1}s discarded — timeline moved");
            return;
        }

        for (var i = 0; i < kept.Count; i++)
        {
            SegmentProduced?.Invoke(new LiveSubtitleSegment
            {
                StartPts = kept[i].Start,
                EndPts = Math.Max(kept[i].Start + 0.3, kept[i].End),
                SourceText = kept[i].Text,
                TranslatedText = translated is not null && i < translated.Count ? translated[i] : kept[i].Text,
                IsFinal = true,
                TranslationFailed = translationFailed,
            });
        }
        var totalMs = sw.ElapsedMilliseconds;
        MediaLog.Write($"[live] window {window.Length / 16000.0:F1}s asr={asrMs}ms total={totalMs}ms " +
                       $"segs={kept.Count} rtf={sw.Elapsed.TotalSeconds / (window.Length / 16000.0):F2}");
    }
}

/// <summary>
/// Whisper's fixed repertoire of hallucinations — closing titles and channel outros from
/// its training data, emitted over audio it never actually heard as speech.
/// </summary>
internal static class WhisperHallucinations
{
    /// <summary>
    /// Entries are matched after normalisation, so their punctuation, spacing and case do not
    /// matter.
    /// </summary>
    private static readonly string[] Phrases =
    {
        // Japanese
        "ご視聴ありがとうございました",
        "ご覧いただきありがとうございます",
        "チャンネル登録をお願いします",
        "最後までご視聴いただきありがとうございました",
        "エンディング",
        "本編をお楽しみください",
        // Chinese
        "感谢观看",
        "谢谢观看",
        "感谢您的观看",
        "字幕由amara.org社群提供",
        "请不吝点赞订阅转发打赏支持明镜与点点栏目",
        // English
        "thank you for watching",
        "thanks for watching",
        "subscribe to my channel",
        "subtitles by the amara.org community",
        "please subscribe",
        // Korean
        "시청해주셔서 감사합니다",
        "구독과 좋아요 부탁드립니다",
    };

    private static readonly HashSet<string> Normalized
        = new(Phrases.Select(Normalize), StringComparer.OrdinalIgnoreCase);

    public static bool IsKnownPhrase(string text)
    {
        var key = Normalize(text);
        // Text made only of punctuation or symbols normalises to empty and is treated as a
        // hallucination too.
        return key.Length == 0 || Normalized.Contains(key);
    }

    private static string Normalize(string s)
    {
        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            // Letters from any script (including kana/hanzi) and digits; punctuation and
            // spacing ignored, case folded.
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(char.ToLowerInvariant(c));
            }
        }
        return sb.ToString();
    }
}
