/*
 * Buffers incoming PCM into fixed-length windows, sends each window to a remote speech-to-text
 * endpoint, drops repeated sentences, translates the kept text and raises SegmentProduced for each
 * cue. Feed appends audio and calls Dispatch, which cuts full windows and starts at most
 * MaxInFlight SendWindowAsync tasks. Each task's finally block frees its slot, advances progress
 * and calls Dispatch again, so queued windows go out as replies return. The buffer, window start,
 * slot count, outstanding windows, progress and generation are shared under _gate.
 * PrepareForTimelineJumpAsync bumps the generation so replies to earlier windows are thrown away,
 * and FlushAsync drains the short tail.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using System.Collections.Concurrent;
using System.Text.Json;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live.Asr;

/// <summary>
/// Cloud ASR via an OpenAI-compatible <c>/v1/audio/transcriptions</c>
/// endpoint — Ollama, llama.cpp and vLLM all speak it (Whisper checkpoints;
/// large ones want the vLLM backend). The endpoint returns
/// <c>verbose_json</c> segments with their own start/end, so cues land
/// where the words are spoken rather than being invented per window.
/// </summary>
public sealed class RemoteOpenAiEngine : ILiveSubtitleEngine
{
    public event Action<LiveEngineState>? StateChanged;
    public event Action<LiveSubtitleSegment>? SegmentProduced;
    public event Action<string>? Problem;
    /// <summary>
    /// ProcessedTo carries a timeline position in seconds that every window of the current
    /// generation has finished up to; SendWindowAsync's finally block computes it.
    /// </summary>
    public event Action<double>? ProcessedTo;

    // Windows are sized in seconds of speech rather than a character
    // target. The native DashScope models take 30 s windows; every other
    // endpoint gets 8 s windows.
    private double WindowSeconds
        => IsDashScopeNative(_remote?.TranscribeModel ?? "") ? 30.0 : 8.0;

    /// <summary>
    /// Start and End are absolute timeline seconds, with the window start already added, and Text
    /// is trimmed.
    /// </summary>
    private readonly record struct RemoteSegment(double Start, double End, string Text);

    /// <summary>
    /// _gate guards the buffer, window start, slot count, outstanding set, progress, generation and
    /// last emitted key. _lock guards only _pending. Dispatch takes the two one after the other and
    /// never nests them.
    /// </summary>
    private readonly object _gate = new();
    private readonly object _lock = new();
    private readonly List<float> _buffer = new();
    private readonly List<Task> _pending = new();
    /// <summary>
    /// Timeline position of the first buffered sample, or null when the buffer is empty, so the
    /// next chunk fed sets it from its own StartPts.
    /// </summary>
    private double? _windowStartPts;
    /// <summary>
    /// Windows sent and not yet finished; Dispatch stops cutting windows at MaxInFlight, and each
    /// finally block releases one.
    /// </summary>
    private int _inFlight;
    private RemoteEndpointConfig? _remote;
    private ITextTranslator? _translator;
    private string? _sourceHint;
    /// <summary>
    /// Linked to the token given to PrepareAsync, so either that token or Stop cancels requests in
    /// flight.
    /// </summary>
    private CancellationTokenSource? _cts;
    private volatile bool _stopped;
    /// <summary>
    /// Normalized key of the last segment kept by WithoutRepeats; it carries across windows and is
    /// cleared on a timeline jump.
    /// </summary>
    private string _lastEmitted = "";
    private long _dropped;
    /// <summary>
    /// Counts drop events, so only every fifth one, starting with the first, logs and raises
    /// Problem.
    /// </summary>
    private int _droppedReports;
    private int _windows;
    // Overlapping windows complete in whatever order the network returns;
    // progress is only reported up to the earliest window still in flight.
    private readonly SortedSet<double> _outstanding = new();
    private double _completedTo;
    /// <summary>
    /// Bumped on every timeline jump; each window carries the value read when it was cut, and
    /// replies whose value no longer matches are discarded.
    /// </summary>
    private int _generation;

    /// <summary>
    /// Both paths finish synchronously. Resetting _stopped lets an engine be prepared again after
    /// Stop. With no usable endpoint, it reports Unavailable and returns before the token source
    /// and translator are created.
    /// </summary>
    public Task PrepareAsync(LiveEngineConfig config, CancellationToken ct)
    {
        _stopped = false;
        StateChanged?.Invoke(new LiveEngineState.Preparing());
        _remote = config.Remote;
        _sourceHint = config.SourceLanguageHint;
        if (_remote is null || !_remote.CanTranscribe)
        {
            StateChanged?.Invoke(new LiveEngineState.Unavailable(Loc.T("Live_ErrorNoTranscribeEndpoint")));
            return Task.CompletedTask;
        }
        _cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _translator = TextTranslatorFactory.Create(config.TargetLanguage,
            config.SourceLanguageHint, config.Remote, false, config.DeferTranslation);
        StateChanged?.Invoke(new LiveEngineState.Running());
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the first chunk after an empty buffer sets the window start. Later chunks are appended
    /// as if they follow on without gaps.
    /// </summary>
    public void Feed(LivePcmChunk chunk)
    {
        lock (_gate)
        {
            if (_stopped) return;
            _windowStartPts ??= chunk.StartPts;
            _buffer.AddRange(chunk.Samples);
            // The buffer may hold twelve windows of audio: 8 × 12 = 96 s with 8 s windows, or 360
            // s with 30 s windows. Beyond that the oldest samples go.
            var cap = (int)(WindowSeconds * 12) * LiveAudioFormat.SampleRate;
            if (_buffer.Count > cap)
            {
                var drop = _buffer.Count - cap;
                _buffer.RemoveRange(0, drop);
                // The window start moves forward by the dropped audio. With 8 s windows and 100 s
                // buffered, 4 s (64000 samples) are dropped and the start moves by 4.0 s.
                _windowStartPts = _windowStartPts is { } s ? s + drop / 16000.0 : null;
                _dropped += drop;
                if (_droppedReports++ % 5 == 0)
                {
                    var sec = _dropped / 16000.0;
                    MediaLog.Write($"[live] remote engine dropped {sec:F0}s of audio — " +
                                   $"endpoint cannot keep up");
                    // The message gives the total seconds dropped since the engine was created,
                    // rounded, not just this event.
                    Problem?.Invoke(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        Loc.T("Live_ProblemAudioDropped"), (int)Math.Round(sec)));
                }
            }
        }
        // Called after the lock is released, because Dispatch takes _gate itself and starts
        // network work.
        Dispatch(false);
    }

    // At most two windows transcribe at once, so a slow request does not
    // hold up the window behind it. With the vLLM backend two concurrent
    // transcriptions are what its continuous batching is for.
    private const int MaxInFlight = 2;

    /// <summary>
    /// Loops, cutting one window per pass until a slot, the buffer or a full window is missing.
    /// With includePartial the last pass may send a shorter window. The generation is read under
    /// the same lock as the samples, so each window is tagged with the generation its audio belongs
    /// to.
    /// </summary>
    private void Dispatch(bool includePartial)
    {
        while (true)
        {
            float[] samples;
            double windowStart;
            int generation;
            var winSamples = (int)(WindowSeconds * LiveAudioFormat.SampleRate);
            lock (_gate)
            {
                generation = _generation;
                if (_stopped || _inFlight >= MaxInFlight || _buffer.Count == 0) return;
                if (_buffer.Count < winSamples && !includePartial) return;
                var take = Math.Min(winSamples, _buffer.Count);
                samples = _buffer.GetRange(0, take).ToArray();
                windowStart = _windowStartPts ?? 0;
                _buffer.RemoveRange(0, take);
                // The next window starts where this one ended: start 10.0 s plus 128000 samples
                // gives 18.0 s. It becomes null when the buffer empties.
                _windowStartPts = _buffer.Count > 0 ? windowStart + take / 16000.0 : null;
                _inFlight++;
                _outstanding.Add(windowStart);
            }
            // Started outside _gate, because the task's finally block takes _gate and calls
            // Dispatch again.
            var sendTask = SendWindowAsync(samples, windowStart, generation);
            lock (_lock)
            {
                // Finished tasks are pruned on every add so the list holds only recent windows.
                _pending.RemoveAll(t => t.IsCompleted);
                _pending.Add(sendTask);
            }
        }
    }

    public double PendingSeconds
    {
        // Buffered audio not yet cut into a window, at 16000 samples per second.
        get { lock (_gate) return _buffer.Count / 16000.0; }
    }

    public async Task FlushAsync()
    {
        // Sending the partial tail first means the awaited set includes the last audio fed. This
        // repeats until nothing is left, because a full set of windows in flight holds the tail back.
        while (true)
        {
            Dispatch(true);
            Task[] all;
            // Snapshot under _lock, then awaited outside it, because finishing windows start new
            // tasks through Dispatch while the await is pending.
            lock (_lock) all = _pending.Where(t => !t.IsCompleted).ToArray();
            if (all.Length == 0) return;
            try { await Task.WhenAll(all); } catch { /* already reported */ }
        }
    }

    /// <summary>
    /// Clears buffered audio and progress. In-flight windows keep their slots until their finally
    /// block runs, but their results and progress are ignored because the generation no longer
    /// matches.
    /// </summary>
    public Task PrepareForTimelineJumpAsync()
    {
        _translator?.ResetFilmContext();
        lock (_gate)
        {
            _buffer.Clear();
            _windowStartPts = null;
            _outstanding.Clear();
            _completedTo = 0;
            _lastEmitted = "";
            _generation++;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// _stopped is set before the lock so that Feed, Dispatch and replies in flight stop at their
    /// next check. Exceptions from Cancel are ignored.
    /// </summary>
    public void Stop()
    {
        _stopped = true;
        lock (_gate) { _buffer.Clear(); _windowStartPts = null; }
        try { _cts?.Cancel(); } catch { }
        StateChanged?.Invoke(new LiveEngineState.Idle());
    }

    /// <summary>
    /// Stop runs first so requests are cancelled before the translator and token source are
    /// disposed.
    /// </summary>
    public void Dispose()
    {
        Stop();
        _translator?.Dispose();
        _cts?.Dispose();
    }

    /// <summary>
    /// Transcribes one window, drops repeats, checks the generation, translates the batch and emits
    /// cues in order. The finally block always releases the slot, even on error or cancel, and
    /// moves progress forward only for the current generation.
    /// </summary>
    private async Task SendWindowAsync(float[] samples, double windowStart, int generation)
    {
        // If PrepareAsync never created a token source, the request runs without cancellation.
        var ct = _cts?.Token ?? CancellationToken.None;
        var sw = Stopwatch.StartNew();
        try
        {
            // _remote is only null after Dispose/Stop races ahead of this
            // window; bail out rather than transcribe against nothing.
            var remote = _remote;
            if (remote is null) return;
            var segments = await TranscribeAsync(samples, windowStart, remote, ct);
            if (_stopped || ct.IsCancellationRequested) return;

            // Whisper returns the same sentence for every window that
            // still overlaps it, so a single sentence can arrive two or
            // three times in a row. Keep one.
            var fresh = WithoutRepeats(segments);

            // Read with Volatile.Read because _generation is written under _gate but read here
            // without it.
            if (Volatile.Read(ref _generation) != generation)
            {
                MediaLog.Write($"[live] remote window at {windowStart:F1}s discarded — timeline moved");
                return;
            }
            MediaLog.Write($"[live] remote window #{++_windows} at {windowStart:F1}s " +
                           $"{samples.Length/16000.0:F1}s → {fresh.Count} segs in {sw.ElapsedMilliseconds}ms");
            // Raised after every reply, so a later good window moves the state back to Running
            // after an earlier Failed.
            StateChanged?.Invoke(new LiveEngineState.Running());
            if (fresh.Count == 0) return;

            var texts = fresh.Select(s => s.Text).ToList();
            IReadOnlyList<string> translated;
            try
            {
                // With no translator, the source texts pass through unchanged.
                translated = await (_translator?.TranslateBatchAsync(texts, ct)
                    ?? Task.FromResult<IReadOnlyList<string>>(texts));
            }
            catch (OperationCanceledException) { return; }
            catch (Exception ex)
            {
                // Never swallow silently — that is how mis-set remote
                // languages produced mute subtitles.
                MediaLog.Write($"[live] translate batch failed ({texts.Count} lines): {ex.Message}");
                Problem?.Invoke(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    Loc.T("Live_ProblemTranslateFailed"), ex.Message));
                // A null result marks the failure; the emit loop below checks it.
                translated = null!;
            }
            if (_stopped || ct.IsCancellationRequested) return;
            // Emit in timeline order; when translation failed the source
            // text stands in and the cue is flagged.
            for (var i = 0; i < fresh.Count; i++)
            {
                // If the translator returned fewer lines than it was given, the missing ones fall
                // back to the source text.
                SegmentProduced?.Invoke(new LiveSubtitleSegment
                {
                    StartPts = fresh[i].Start,
                    EndPts = fresh[i].End,
                    SourceText = fresh[i].Text,
                    TranslatedText = translated is not null && i < translated.Count
                        ? translated[i] : fresh[i].Text,
                    IsFinal = true,
                    TranslationFailed = translated is null
                });
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // A failed window reports Failed and Problem, but the engine keeps going; the finally
            // block still dispatches the next window.
            MediaLog.Write("[live] remote transcribe error: " + ex.Message);
            StateChanged?.Invoke(new LiveEngineState.Failed(ex.Message));
            Problem?.Invoke(ex.Message);
        }
        finally
        {
            // Progress is the end of the furthest finished window, capped at the earliest window
            // still out. Windows at 0 s and 8 s are sent, and the 8 s one returns first:
            // _completedTo is 16 but 0 is still out, so 0 is reported. When the 0 s window
            // returns, the set is empty and 16 is reported.
            double processedTo; bool current;
            lock (_gate)
            {
                _inFlight = Math.Max(0, _inFlight - 1);
                current = _generation == generation;
                if (current)
                {
                    _outstanding.Remove(windowStart);
                    _completedTo = Math.Max(_completedTo, windowStart + samples.Length / 16000.0);
                }
                processedTo = _outstanding.Count > 0 ? Math.Min(_completedTo, _outstanding.Min) : _completedTo;
            }
            // Dispatch runs again so full windows that waited for a free slot go out now.
            if (!_stopped)
            {
                if (current)
                    ProcessedTo?.Invoke(processedTo);
                Dispatch(false);
            }
        }
    }

    /// <summary>
    /// Drops segments that repeat the previous emitted text — Whisper does
    /// this when consecutive windows both still contain a sentence edge.
    /// </summary>
    private List<RemoteSegment> WithoutRepeats(List<RemoteSegment> segments)
    {
        var fresh = new List<RemoteSegment>(segments.Count);
        lock (_gate)
        {
            foreach (var s in segments)
            {
                var key = new string(s.Text.Where(c => !char.IsWhiteSpace(c)
                                                  && !char.IsPunctuation(c)).ToArray());
                if (key.Length == 0 || key == _lastEmitted) continue;
                _lastEmitted = key;
                fresh.Add(s);
            }
        }
        return fresh;
    }

    // ——— ASR ———

    private async Task<List<RemoteSegment>> TranscribeAsync(float[] samples, double windowStart,
                                                            RemoteEndpointConfig remote, CancellationToken ct)
    {
        // Tested before IsQwen because the native models also start with "qwen" and would
        // otherwise take the chat route.
        if (IsDashScopeNative(remote.TranscribeModel))
            return await TranscribeQwenNativeAsync(samples, windowStart, remote, ct);
        // Qwen3‑ASR has no /audio/transcriptions route — it is a chat model,
        // so the window is sent as an input_audio message and the reply's
        // content is the transcript (with language already detected).
        if (IsQwen(remote.TranscribeModel, remote.TranscribeUrl))
            return await TranscribeQwenAsync(samples, windowStart, remote, ct);

        // The WAV and URL are built once. The factory builds a new HttpRequestMessage on each
        // call, because one message cannot be sent twice.
        var wav = EncodeWav(samples);
        var postUrl = NormalizeTranscribeUrl(remote.TranscribeUrl);
        var language = LiveLanguages.Iso639_1(_sourceHint);
        var body = await RemoteHttp.SendAsync("transcribe", () =>
        {
            // With no model configured it falls back to whisper-1. Only model names containing
            // "whisper" ask for verbose_json; others get json, and ParseVerboseJson handles both
            // shapes.
            var model = string.IsNullOrEmpty(remote.TranscribeModel) ? "whisper-1" : remote.TranscribeModel;
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(model), "model");
            form.Add(new StringContent(model.Contains("whisper", StringComparison.OrdinalIgnoreCase)
                ? "verbose_json" : "json"), "response_format");
            // Forcing the language stops translator‑style endpoints from
            // "helpfully" translating the transcription into English.
            if (language is not null) form.Add(new StringContent(language), "language");
            var file = new ByteArrayContent(wav);
            file.Headers.ContentType = new MediaTypeHeaderValue("audio/wav");
            form.Add(file, "file", "audio.wav");
            var req = new HttpRequestMessage(HttpMethod.Post, postUrl) { Content = form };
            if (remote.TranscribeApiKey.Length > 0)
                req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + remote.TranscribeApiKey);
            return req;
        }, ct, maxRetries: 3, baseBackoff: 0.6);
        return ParseVerboseJson(body, windowStart, samples.Length);
    }

    /// <summary>
    /// Segment times in the reply are relative to the window, so windowStart is added. A missing
    /// start becomes 0, a missing end becomes start + 2, and each cue lasts at least 0.4 s. Window
    /// 16 s with start 3.1 and end 3.2 gives 19.1–19.5. If every segment has empty text, it falls
    /// back to the top-level text.
    /// </summary>
    private List<RemoteSegment> ParseVerboseJson(byte[] body, double windowStart, int sampleCount)
    {
        var segs = new List<RemoteSegment>();
        try
        {
            using var doc = JsonDocument.Parse(body);
            var root = doc.RootElement;
            // verbose_json carries real segment timing, so cues land where
            // the words were actually spoken.
            if (root.TryGetProperty("segments", out var arr) &&
                arr.ValueKind == JsonValueKind.Array && arr.GetArrayLength() > 0)
            {
                foreach (var seg in arr.EnumerateArray())
                {
                    var text = seg.TryGetProperty("text", out var tEl) ? tEl.GetString()?.Trim() : null;
                    if (string.IsNullOrEmpty(text)) continue;
                    var rs = seg.TryGetProperty("start", out var sEl) ? sEl.GetDouble() : 0;
                    var re = seg.TryGetProperty("end", out var eEl) ? eEl.GetDouble() : rs + 2;
                    segs.Add(new RemoteSegment(windowStart + rs,
                        windowStart + Math.Max(rs + 0.4, re), text));
                }
                if (segs.Count > 0) return segs;
            }
            // Plain {"text":...} (json response_format, or verbose_json
            // from an endpoint with no segments) — one segment spanning
            // the whole window.
            if (root.TryGetProperty("text", out var textEl))
            {
                var text = textEl.GetString()?.Trim();
                if (!string.IsNullOrEmpty(text))
                {
                    // Without timing, the one cue spans the whole window: 128000 samples is 8.0 s.
                    var dur = sampleCount / 16000.0;
                    segs.Add(new RemoteSegment(windowStart, windowStart + dur, text));
                }
            }
        }
        catch (JsonException ex)
        {
            MediaLog.Write("[live] transcribe reply unparseable: " + ex.Message);
        }
        return segs;
    }

    // ——— Qwen3‑ASR (chat-style audio transcription) ———

    /// <summary>
    /// True for models served through the native DashScope multimodal API,
    /// whose replies carry per-word timing.
    /// </summary>
    public static bool IsDashScopeNative(string model)
        => model.Trim().StartsWith("qwen-audio-", StringComparison.OrdinalIgnoreCase)
           || model.Trim().StartsWith("fun-asr", StringComparison.OrdinalIgnoreCase);

    private const string NativePath =
        "/api/v1/services/aigc/multimodal-generation/generation";

    public static string DashScopeNativeUrl(string raw)
    {
        var s = raw.Trim();
        if (s.Contains("/api/v1/services/", StringComparison.Ordinal)) return s;
        if (!Uri.TryCreate(s, UriKind.Absolute, out var u)) return s;
        return u.GetLeftPart(UriPartial.Authority) + NativePath;
    }

    public static string DashScopeCompatibleUrl(string raw)
    {
        const string marker = "/api/v1/services/";
        var idx = raw.IndexOf(marker, StringComparison.Ordinal);
        if (idx >= 0)
            return raw[..idx] + "/compatible-mode/v1/chat/completions";
        return raw;
    }

    private async Task<List<RemoteSegment>> TranscribeQwenNativeAsync(
        float[] samples, double windowStart, RemoteEndpointConfig remote, CancellationToken ct)
    {
        // The WAV travels inline as a base64 data URL in the JSON body.
        var dataUrl = "data:audio/wav;base64," + Convert.ToBase64String(EncodeWav(samples));
        var lang = LiveLanguages.Iso639_1(_sourceHint);
        var model = remote.TranscribeModel;
        var reqPayload = new
        {
            model,
            input = new
            {
                messages = new[]
                {
                    new { role = "user", content = new[]
                        { new { type = "input_audio", input_audio = new { data = dataUrl } } } }
                }
            },
            parameters = lang is null
                ? (object)new { format = "wav", sample_rate = "16000" }
                : new { format = "wav", sample_rate = "16000", language_hints = new[] { lang } }
        };
        // Serialized once; the retry factory wraps the same JSON in a new request on each call.
        var json = RemoteHttp.ToJson(reqPayload);
        byte[] body;
        try
        {
            body = await RemoteHttp.SendAsync("qwen-asr", () =>
            {
                var req = new HttpRequestMessage(HttpMethod.Post, DashScopeNativeUrl(remote.TranscribeUrl))
                {
                    Content = new StringContent(json, Encoding.UTF8, "application/json")
                };
                if (remote.TranscribeApiKey.Length > 0)
                    req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + remote.TranscribeApiKey);
                req.Headers.TryAddWithoutValidation("X-DashScope-SSE", "disable");
                return req;
            }, ct, maxRetries: 3, baseBackoff: 0.6);
        }
        catch (LiveTranslationException ex) when (ex.Message.Contains("ASR_RESPONSE_HAVE_NO_WORDS", StringComparison.Ordinal))
        {
            // A reply error naming this code is treated as a silent window and yields no cues;
            // other failures propagate to SendWindowAsync.
            return new();
        }

        // Word times are relative to the window; WordTimedCues.Build receives windowStart and
        // groups the words into cues.
        return WordTimedCues.Build(NativeWords(body), windowStart)
            .Select(c => new RemoteSegment(c.Start, c.End, c.Text))
            .ToList();
    }

    /// <summary>
    /// Pulls the word list out of a native reply. Times arrive in
    /// milliseconds; words that do not move forward in time are skipped.
    /// </summary>
    private static List<WordTimedCues.Word> NativeWords(byte[] body)
    {
        var words = new List<WordTimedCues.Word>();
        try
        {
            using var doc = JsonDocument.Parse(body);
            if (!doc.RootElement.TryGetProperty("output", out var output)) return words;
            if (output.TryGetProperty("output", out var inner) && inner.ValueKind == JsonValueKind.Object)
                output = inner;

            var sentences = new List<JsonElement>();
            if (output.TryGetProperty("sentences", out var arr) && arr.ValueKind == JsonValueKind.Array)
                sentences.AddRange(arr.EnumerateArray());
            if (output.TryGetProperty("sentence", out var one) && one.ValueKind == JsonValueKind.Object)
                sentences.Add(one);

            var lastBegin = -1.0;
            foreach (var sentence in sentences)
            {
                if (!sentence.TryGetProperty("words", out var list) || list.ValueKind != JsonValueKind.Array)
                    continue;
                foreach (var w in list.EnumerateArray())
                {
                    if (!w.TryGetProperty("begin_time", out var bEl) || !bEl.TryGetDouble(out var begin)
                        || begin <= lastBegin)
                        continue;
                    lastBegin = begin;
                    var end = w.TryGetProperty("end_time", out var eEl) && eEl.TryGetDouble(out var e)
                        ? Math.Max(begin, e) : begin;
                    // Trailing punctuation is joined to the word text.
                    var text = (w.TryGetProperty("text", out var tEl) ? tEl.GetString() : "")
                             + (w.TryGetProperty("punctuation", out var pEl) ? pEl.GetString() : "");
                    words.Add(new WordTimedCues.Word(begin / 1000.0, end / 1000.0, text ?? ""));
                }
            }
        }
        catch (JsonException ex)
        {
            MediaLog.Write("[live] qwen-asr reply unparseable: " + ex.Message);
        }
        return words;
    }

    /// <summary>
    /// Matches a model name starting with "qwen" or any URL containing "dashscope". An empty model
    /// on such a URL takes the chat route with the default model.
    /// </summary>
    public static bool IsQwen(string model, string url)
        => model.StartsWith("qwen", StringComparison.OrdinalIgnoreCase)
           || url.Contains("dashscope", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The chat reply carries no timing, so the window is shared among sentences in proportion to
    /// their length. In an 8 s window, pieces of 10 and 30 characters get 0–2 s and 2–8 s. Each
    /// piece gets at least 0.4 s, and its end is clamped to the window length.
    /// </summary>
    private async Task<List<RemoteSegment>> TranscribeQwenAsync(
        float[] samples, double windowStart, RemoteEndpointConfig remote,
        CancellationToken ct)
    {
        var dataUrl = "data:audio/wav;base64," + Convert.ToBase64String(EncodeWav(samples));
        var lang = LiveLanguages.Iso639_1(_sourceHint);
        var model = string.IsNullOrEmpty(remote.TranscribeModel)
            ? "qwen3-asr-flash" : remote.TranscribeModel;

        var payload = new
        {
            model,
            messages = new object[]
            {
                new
                {
                    role = "user",
                    content = new object[]
                    {
                        new { type = "input_audio", input_audio = new { data = dataUrl } }
                    }
                }
            },
            // No language forcing unless the caller pinned one.
            asr_options = lang is null
                ? (object)new { enable_itn = false }
                : new { enable_itn = false, language = lang },
            stream = false
        };
        var body = await RemoteHttp.SendAsync("qwen-asr", () =>
        {
            var req = new HttpRequestMessage(HttpMethod.Post,
                DashScopeCompatibleUrl(remote.TranscribeUrl))
            {
                Content = new StringContent(RemoteHttp.ToJson(payload),
                    Encoding.UTF8, "application/json")
            };
            if (remote.TranscribeApiKey.Length > 0)
                req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + remote.TranscribeApiKey);
            return req;
        }, ct, maxRetries: 3, baseBackoff: 0.6);

        // The transcript is the reply's message content; an empty or blank reply yields no cues.
        var content = RemoteChatTranslator.ExtractContent(body);
        if (string.IsNullOrWhiteSpace(content)) return new();

        var duration = samples.Length / 16000.0;

        var pieces = SplitSentences(content);
        if (pieces.Count == 0) return new();
        var totalLen = Math.Max(1, pieces.Sum(s => s.Length));
        var segs = new List<RemoteSegment>(pieces.Count);
        double t = 0;
        foreach (var piece in pieces)
        {
            var dur = Math.Max(0.4, duration * piece.Length / totalLen);
            segs.Add(new RemoteSegment(windowStart + t,
                windowStart + Math.Min(duration, t + dur), piece));
            t += dur;
        }
        return segs;
    }

    /// <summary>
    /// Splits a transcript into sentence-sized cues so a long Qwen reply
    /// does not become one wall of text. Keeps the delimiter with each
    /// piece; a short cue returns a single-item list.
    /// </summary>
    internal static List<string> SplitSentences(string text)
    {
        var pieces = new List<string>();
        var sb = new System.Text.StringBuilder();
        foreach (var ch in text)
        {
            sb.Append(ch);
            if ("。！？!?…\n".IndexOf(ch) >= 0)
            {
                var s = sb.ToString().Trim();
                if (s.Length > 0) pieces.Add(s);
                sb.Clear();
            }
        }
        var tail = sb.ToString().Trim();
        if (tail.Length > 0) pieces.Add(tail);
        return pieces;
    }

    // ——— endpoint normalization ———

    /// <summary>
    /// Accepts a base URL (<c>http://host:11434</c>), a <c>/v1</c> root, or
    /// the full transcriptions URL, and returns the full URL to POST to.
    /// </summary>
    public static string NormalizeTranscribeUrl(string raw)
    {
        var s = raw.Trim().TrimEnd('/');
        if (s.EndsWith("/audio/transcriptions", StringComparison.OrdinalIgnoreCase)) return s;
        if (s.EndsWith("/v1", StringComparison.OrdinalIgnoreCase)) return s + "/audio/transcriptions";
        return s + "/v1/audio/transcriptions";
    }

    /// <summary>16-bit PCM mono WAV — what every OpenAI-style endpoint expects.</summary>
    public static byte[] EncodeWav(float[] samples, int sampleRate = LiveAudioFormat.SampleRate)
    {
        // Two bytes per sample after a 44-byte header: one second at 16000 Hz is 32000 data bytes,
        // 32044 in all.
        var dataLen = samples.Length * 2;
        using var ms = new MemoryStream(44 + dataLen);
        using var bw = new BinaryWriter(ms, Encoding.ASCII, leaveOpen: true);
        bw.Write("RIFF"u8.ToArray()); bw.Write(36 + dataLen);
        bw.Write("WAVE"u8.ToArray()); bw.Write("fmt "u8.ToArray());
        // The fmt chunk is 16 bytes: format 1 (PCM), one channel, then sample rate, byte rate
        // (rate × 2), block align 2 and 16 bits per sample. BinaryWriter writes these
        // little-endian, as WAV requires.
        bw.Write(16); bw.Write((short)1); bw.Write((short)1);
        bw.Write(sampleRate); bw.Write(sampleRate * 2); bw.Write((short)2); bw.Write((short)16);
        bw.Write("data"u8.ToArray()); bw.Write(dataLen);
        // Samples are clamped to [-1, 1] and scaled by 32767, and the cast truncates toward zero,
        // so 0.5 becomes 16383.
        foreach (var f in samples) bw.Write((short)(Math.Clamp(f, -1f, 1f) * short.MaxValue));
        bw.Flush();
        return ms.ToArray();
    }
}
