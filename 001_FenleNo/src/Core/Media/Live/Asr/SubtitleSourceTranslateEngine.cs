using System.Globalization;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live.Asr;

/// <summary>
/// "Use video subtitles" backend: no recognition at all. The player feeds it the text cues
/// the container already ships, and all it has to do is translate them.
///
/// Same contract as <see cref="WhisperCppEngine"/> so the UI and the translator don't care
/// where a cue came from.
/// </summary>
public sealed class SubtitleSourceTranslateEngine : ILiveSubtitleEngine, IDisposable, ILiveCueIngesting
{
    /// <summary>Translations allowed in flight at the same time.</summary>
    private const int MaxConcurrentTranslations = 4;

    private ITextTranslator? _translator;
    private CancellationTokenSource? _cts;
    private volatile bool _stopped;
    private int _translated;
    private int _timeouts;

    /// <summary>
    /// Cue translations in flight. Deliberately not flushed on a timeline jump: each
    /// callback stamps its result with its own cue's StartPts, so a late result still
    /// lands where it belongs.
    /// </summary>
    private readonly List<Task> _pending = new();
    private readonly object _lock = new();
    private readonly SemaphoreSlim _gate = new(MaxConcurrentTranslations);

    public event Action<LiveEngineState>? StateChanged;
    public event Action<LiveSubtitleSegment>? SegmentProduced;
    public event Action<string>? Problem;

    /// <summary>Never raised: there is no audio position here, cue timestamps carry the timing.</summary>
    public event Action<double>? ProcessedTo
    {
        add { }
        remove { }
    }

    public async Task PrepareAsync(LiveEngineConfig config, CancellationToken ct)
    {
        _stopped = false;
        StateChanged?.Invoke(new LiveEngineState.Preparing());
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

        _translator = TextTranslatorFactory.Create(
            config.TargetLanguage, config.SourceLanguageHint, config.Remote, false, config.DeferTranslation);

        // A failed probe is not fatal: Ingest just passes the original text through, exactly
        // like translation disabled.
        try
        {
            await _translator.PrepareAsync(_cts.Token);
        }
        catch (Exception ex)
        {
            MediaLog.Write("[live] translator prepare failed: " + ex.Message);
        }

        StateChanged?.Invoke(new LiveEngineState.Running());
    }

    /// <summary>No audio in this pipeline.</summary>
    public void Feed(LivePcmChunk chunk)
    {
    }

    /// <summary>Text-sub cues go straight to the translator.</summary>
    public void Ingest(SourceSubtitleCue cue)
    {
        // Cues with no text after trimming are dropped here, before any task or gate slot is
        // taken.
        var source = cue.Text.Trim();
        if (source.Length == 0 || _stopped)
        {
            return;
        }

        // Both values are captured now, so a later PrepareAsync that swaps them does not affect
        // this cue.
        var translator = _translator;
        var ct = _cts?.Token ?? CancellationToken.None;

        // Capped by _gate: translations overlap, and each result keeps its own cue's timing.
        var t = Task.Run(async () =>
        {
            // If the wait is cancelled, the catch below swallows it and the finally still releases
            // the gate, although no slot was ever taken.
            await _gate.WaitAsync(ct);
            try
            {
                var translated = source;
                var failed = false;
                if (translator != null)
                {
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                    // The per-cue deadline is linked to the session token; the filter below tells
                    // a timeout from a stop by checking only the session token.
                    timeout.CancelAfter(translator.Timeout);
                    try
                    {
                        translated = await translator.TranslateAsync(source, timeout.Token);
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        failed = true;
                        // Logs and reports the 1st, 11th, 21st and later timeouts only, so a slow
                        // translator does not flood the UI.
                        if (Interlocked.Increment(ref _timeouts) % 10 == 1)
                        {
                            MediaLog.Write(
                                $"[live] translate timed out after {translator.Timeout.TotalSeconds:F0}s " +
                                $"(#{_timeouts}) — cue left for a retry");
                            Problem?.Invoke(string.Format(CultureInfo.CurrentCulture,
                                FenleNo.Core.Services.Loc.T("Live_ProblemTranslateTimeout"),
                                (int)translator.Timeout.TotalSeconds));
                        }
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
                    {
                        failed = true;
                        MediaLog.Write("[live] translate failed: " + ex.Message);
                        Problem?.Invoke(string.Format(CultureInfo.CurrentCulture,
                            FenleNo.Core.Services.Loc.T("Live_ProblemTranslateFailed"), ex.Message));
                    }
                }

                // Every cue is counted here, whether it succeeded, timed out or failed, so the
                // total includes the timed-out ones.
                if (Interlocked.Increment(ref _translated) % 50 == 0)
                {
                    MediaLog.Write($"[live] sub-translate {_translated} cues done, {_timeouts} timed out");
                }

                // A result that arrives after Stop is dropped rather than raised into a session
                // that is already idle.
                if (_stopped || ct.IsCancellationRequested)
                {
                    return;
                }

                // On failure, TranslatedText still holds the original text, so the cue shows
                // untranslated instead of vanishing.
                SegmentProduced?.Invoke(new LiveSubtitleSegment
                {
                    StartPts = cue.StartPts,
                    EndPts = Math.Max(cue.StartPts + 0.3, cue.EndPts),
                    SourceText = source,
                    TranslatedText = translated,
                    IsFinal = true,
                    TranslationFailed = failed,
                });
            }
            catch (OperationCanceledException)
            {   // Cancelled on stop; nothing to report.
            }
            finally
            {
                // Dispose can run while tasks are still in flight; releasing into a disposed
                // semaphore must not fault the task.
                try { _gate.Release(); }
                catch (ObjectDisposedException) { }
            }
        }, CancellationToken.None);

        // Completed tasks are pruned on each add, so the list only grows with the translations
        // still in flight.
        lock (_lock)
        {
            _pending.RemoveAll(x => x.IsCompleted);
            _pending.Add(t);
        }
    }

    /// <summary>
    /// Stream end: every cue has already been started, so any backlog is just translation
    /// time — wait it out (bounded) so the last lines reach the final file instead of
    /// dying with the session.
    /// </summary>
    public async Task FlushAsync()
    {
        Task[] tasks;
        lock (_lock)
        {
            tasks = _pending.ToArray();
        }

        if (tasks.Length == 0)
        {
            return;
        }

        try
        {
            // The 30 s limit ends the wait, not the translations; any that finish later still
            // raise SegmentProduced unless Stop ran first.
            await Task.WhenAll(tasks).WaitAsync(TimeSpan.FromSeconds(30));
        }
        catch
        {
            // Cancelled or still in flight at the deadline: whatever finished is already out.
        }
    }

    public Task PrepareForTimelineJumpAsync()
    {
        // Context only — in-flight cues complete and keep their own pts, see _pending.
        _translator?.ResetFilmContext();
        return Task.CompletedTask;
    }

    public void Stop()
    {
        _stopped = true;
        try
        {
            // Cancelling makes queued tasks give up their gate wait and makes running translations
            // exit quietly.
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
        // Stop runs before the semaphore is disposed, so waiters are cancelled first; the Release
        // catch covers what is still left.
        Stop();
        _translator?.Dispose();
        _cts?.Dispose();
        _gate.Dispose();
    }
}
