/*
 * Keeps a queue of videos and generates subtitles for them one at a time, without a visible
 * player. Enqueue, Retry, Resume and the cancel calls all funnel into ProcessNext, which picks the
 * next queued task. RunAsync then resolves the media, probes its tracks and builds a request.
 * StartGeneration hands that request to a LiveTranslationOrchestrator, and a watchdog guards the
 * run. Progress, completion and failure events from the orchestrator end in CompleteActive or
 * Finish, and both call ProcessNext again. Every state change is written to a JSON file so that
 * unfinished work can be reloaded after a restart.
 */
using FenleNo.Core.Media.Diagnostics;
using Microsoft.UI.Dispatching;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Live.Producers;
using FenleNo.Core.Models;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Live;

/// <summary>
/// Owns the generated-subtitle queue: media resolution, probing and worker status for a batch of videos.
/// </summary>
public sealed class SubtitleGenerationManager : INotifyPropertyChanged
{
    private readonly GrpcClientService _grpc;
    private readonly MediaSourceResolver _resolver;
    private readonly LiveTranslationSettings _settings;
    private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcher;
    /// <summary>
    /// The orchestrator of the running job; it is set only once generation has started and is
    /// cleared by TearDownActive.
    /// </summary>
    private LiveTranslationOrchestrator? _current;
    /// <summary>
    /// The task being worked on, from probing through generation; other methods compare its Id to
    /// ignore stale callbacks.
    /// </summary>
    private SubtitleGenerationTask? _active;
    private CancellationTokenSource? _watchdog;
    /// <summary>
    /// A generation counter that TearDownActive bumps; RunAsync compares it after each await, so a
    /// run torn down mid-probe stops quietly.
    /// </summary>
    private int _runId;
    /// <summary>
    /// True from the moment ProcessNext picks a task until TearDownActive runs, which blocks a
    /// second pick while RunAsync is still awaiting.
    /// </summary>
    private bool _processing;
    private bool _isPaused;
    private bool _lowPriority;

    public ObservableCollection<SubtitleGenerationTask> Tasks { get; } = [];

    /// <summary>
    /// A video that already has a subtitle is skipped rather than regenerated.
    /// </summary>
    private bool _skipWithSubtitles = true;

    public SubtitleGenerationManager(GrpcClientService grpc, MediaSourceResolver resolver,
        LiveTranslationSettings settings, Microsoft.UI.Dispatching.DispatcherQueue dispatcher)
    {
        _grpc = grpc;
        _resolver = resolver;
        _settings = settings;
        _dispatcher = dispatcher;
        // The collection hook is attached after loading, so the Adds made during the load raise no
        // count notifications.
        LoadPersisted();
        // Counts are recomputed on every read, so structural changes and per-task property changes
        // both just re-announce them.
        Tasks.CollectionChanged += (_, _) => RaiseCounts();
    }

    public bool IsPaused { get => _isPaused; private set { _isPaused = value; Raise(nameof(IsPaused)); } }
    public bool LowPriority { get => _lowPriority; private set { _lowPriority = value; Raise(nameof(LowPriority)); } }

    public int ActiveCount => Tasks.Count(t => t.IsRunning);
    public bool HasFinished => Tasks.Any(t => t.IsFinished);
    public bool IsEmpty => Tasks.Count == 0;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    private void RaiseCounts()
    {
        Raise(nameof(ActiveCount)); Raise(nameof(HasFinished)); Raise(nameof(IsEmpty));
    }

    /// <summary>Queues videos and starts working through the batch. Videos already in the queue and not completed are skipped.</summary>
    public void Enqueue(IEnumerable<PendingVideo> videos, bool skipWithSubtitles, bool lowPriority)
    {
        LowPriority = lowPriority;
        _skipWithSubtitles = skipWithSubtitles;
        foreach (var video in videos)
        {
            // Any existing row for the same path that isn't Completed blocks a new row, including
            // Failed and Cancelled ones; a Failed row is revived through Retry instead.
            if (Tasks.Any(t => t.VideoPath == video.Path && t.Status != SubtitleTaskStatus.Completed))
                continue;
            var task = new SubtitleGenerationTask
            {
                Id = Guid.NewGuid().ToString("N"),
                VideoPath = video.Path,
                Name = video.Name,
                Size = video.Size,
                HasSiblingSubtitle = video.HasSiblingSubtitle
            };
            // This early skip uses only the folder listing; an embedded text track is caught later
            // in RunAsync after probing.
            if (skipWithSubtitles && video.HasSiblingSubtitle)
            {
                task.Status = SubtitleTaskStatus.Skipped;
                task.Detail = "skip.hasSubtitle";
            }
            // Each task's property changes re-raise the counts, so ActiveCount and HasFinished
            // follow status changes made by the worker.
            task.PropertyChanged += (_, _) => RaiseCounts();
            Tasks.Add(task);
        }
        SavePersisted();
        // ProcessNext returns at once when paused or already busy, so enqueueing during a run only
        // appends.
        ProcessNext();
    }

    /// <summary>
    /// Stops the active task and puts it back as queued. The row remains visible and resumable.
    /// </summary>
    public void Pause()
    {
        if (IsPaused)
            return;
        IsPaused = true;
        var active = _active;
        if (active is not null)
        {
            // Stop must run before TearDownActive, because the teardown disposes and nulls
            // _current.
            _current?.Stop();
            TearDownActive();
            // Resetting to Queued keeps the task saved by SavePersisted and lets Resume pick it
            // first again.
            active.Status = SubtitleTaskStatus.Queued;
        }
        SavePersisted();
    }

    public void Resume()
    {
        if (!IsPaused)
            return;
        IsPaused = false;
        SavePersisted();
        ProcessNext();
    }

    public void TogglePause()
    {
        if (IsPaused)
            Resume();
        else
            Pause();
    }

    public void SetLowPriority(bool on)
    {
        // Only the property changes here; a running request reads it through its callback, so the
        // running job sees the change without a restart.
        LowPriority = on;
    }

    public void Cancel(string id)
    {
        var task = Tasks.FirstOrDefault(t => t.Id == id);
        if (task is null)
            return;
        // The active task needs a teardown and a fresh pick; any other task is only re-marked.
        if (_active?.Id == id)
        {
            _current?.Stop();
            TearDownActive();
            task.Status = SubtitleTaskStatus.Cancelled;
            SavePersisted();
            ProcessNext();
        }
        else
        {
            task.Status = SubtitleTaskStatus.Cancelled;
            SavePersisted();
        }
    }

    public void CancelAll()
    {
        _current?.Stop();
        TearDownActive();
        // This runs after TearDownActive, so the previously active task is marked here too;
        // ProcessNext then finds only tasks still in Queued.
        foreach (var task in Tasks.Where(t => t.IsRunning))
            task.Status = SubtitleTaskStatus.Cancelled;
        SavePersisted();
        ProcessNext();
    }

    /// <summary>
    /// Removes every finished task so the list holds only outstanding work.
    /// </summary>
    public void ClearFinished()
    {
        foreach (var task in Tasks.Where(t => t.IsFinished).ToList())
            Tasks.Remove(task);
        SavePersisted();
    }

    /// <summary>
    /// Restarts the active task so changed settings take effect; it picks up again from its cache.
    /// </summary>
    public void RestartActive()
    {
        if (IsPaused || _active is not { } task || _current is null)
            return;                   // nothing running
        MediaLog.Write($"[live] batch settings changed — restarting {task.Name} from its cache");
        _current.Stop();
        TearDownActive();
        task.Status = SubtitleTaskStatus.Queued;
        SavePersisted();
        // Passing the task in makes the same video run next instead of whichever queued row comes
        // first.
        ProcessNext(task);
    }

    public void Retry(string id)
    {
        var task = Tasks.FirstOrDefault(t => t.Id == id);
        // Only Failed rows can be retried; Progress and Detail are reset so the row shows no stale
        // values.
        if (task is null || task.Status != SubtitleTaskStatus.Failed)
            return;
        task.Status = SubtitleTaskStatus.Queued;
        task.Progress = 0;
        task.Detail = "";
        SavePersisted();
        ProcessNext();
    }

    // region worker

    private void ProcessNext(SubtitleGenerationTask? first = null)
    {
        // At most one job runs: a pick is refused while paused, while a previous pick is still
        // probing, or while an orchestrator exists.
        if (IsPaused || _processing || _current is not null)
            return;
        // The preferred task is honoured only if it is still Queued and still in the list;
        // otherwise the first Queued row wins.
        var next = first is not null && first.Status == SubtitleTaskStatus.Queued && Tasks.Contains(first)
            ? first
            : Tasks.FirstOrDefault(t => t.Status == SubtitleTaskStatus.Queued);
        if (next is null)
            return;
        _processing = true;
        _active = next;
        next.Status = SubtitleTaskStatus.Probing;
        // The task is deliberately not awaited; RunAsync reports every outcome through Finish or
        // StartGeneration itself.
        _ = RunAsync(next);
    }

    /// <summary>Resolves the media and inspects its tracks off the UI thread, then hands off to <see cref="StartGeneration" />.</summary>
    private async Task RunAsync(SubtitleGenerationTask task)
    {
        var run = _runId;
        try
        {
            // MediaSourceResolver is shared with the video page; hand it a throwaway item keyed on the path.
            var file = new FileItem { Path = task.VideoPath, Name = task.Name, Size = task.Size };
            var (source, error) = await _resolver.ResolveAsync(file, null);
            // A changed run id means Pause, Cancel or a restart tore this job down while
            // resolving, so the result is dropped.
            if (run != _runId)
                return;
            if (source is null)
            {
                Finish(task, SubtitleTaskStatus.Failed, error ?? "fail.noUrl");
                return;
            }

            // Disc media can't yield a usable timeline, so a title in a folder-scanned ISO (or a native
            // .iso/.sacd) is skipped at the queue rather than presented to the producer chain to fail on.
            if (source.IsDisc || source.Kind is MediaSourceKind.SacdIso)
            {
                Finish(task, SubtitleTaskStatus.Skipped, "skip.notSupported");
                return;
            }

            var probe = await Task.Run(() => MediaProbe.Inspect(source.Url));
            if (run != _runId)
                return;
            // Track ids below zero mean that no such track was found; a bitmap track counts only
            // when OCR is available.
            var ocrPossible = probe is not null && probe.BitmapSubtitleTrackId >= 0 && SubtitleOcr.IsAvailable;
            // The task fails only when there is nothing to work from: no audio, no text track and
            // no usable bitmap track.
            if (probe is null || (!probe.HasAudio && probe.TextSubtitleTrackId < 0 && !ocrPossible))
            {
                Finish(task, SubtitleTaskStatus.Failed, "fail.noTrack");
                return;
            }
            // In Audio mode an embedded text subtitle would go unused, so with skipping on the
            // video counts as already subtitled.
            if (_skipWithSubtitles && probe.TextSubtitleTrackId >= 0 && _settings.SourceMode == LiveSourceMode.Audio)
            {
                Finish(task, SubtitleTaskStatus.Skipped, "skip.hasSubtitle");
                return;
            }

            var request = BuildRequest(task, source, probe);
            if (request is null)
            {
                Finish(task, SubtitleTaskStatus.Failed, "fail.noModel");
                return;
            }
            StartGeneration(task, request, probe.Duration);
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[live] batch job failed: {ex.Message}");
            // A stale run logs but doesn't touch the task, which may already have been re-queued
            // or cancelled.
            if (run == _runId)
                Finish(task, SubtitleTaskStatus.Failed, ex.Message);
        }
    }

    /// <summary>
    /// Builds the request for one task. The validation token ties a cached result to the media, the
    /// languages, the output format and the chosen input.
    /// </summary>
    private LiveTranslationRequest? BuildRequest(SubtitleGenerationTask task, MediaSource source, MediaProbe.Result probe)
    {
        var spoken = _settings.SpokenLanguage;
        var target = _settings.TargetLanguage;
        // Input choice, traced: with a non-Audio mode and text track 2, the input is TextSubtitle
        // and the key is "sub:2"; with no text track, bitmap track 3 and OCR available, it is
        // "ocr:3"; otherwise it is Audio and "audio:" plus the audio track id, with track 0.
        var useTracks = _settings.SourceMode != LiveSourceMode.Audio;
        var useText = useTracks && probe.TextSubtitleTrackId >= 0;
        var useOcr = useTracks && !useText && probe.BitmapSubtitleTrackId >= 0 && SubtitleOcr.IsAvailable;
        var fromTrack = useText || useOcr;
        var input = useText ? LiveInputKind.TextSubtitle : useOcr ? LiveInputKind.BitmapSubtitle : LiveInputKind.Audio;
        var selectedTrack = useText ? probe.TextSubtitleTrackId : useOcr ? probe.BitmapSubtitleTrackId : 0;
        var sourceKey = useText ? $"sub:{selectedTrack}" : useOcr ? $"ocr:{selectedTrack}" : $"audio:{probe.AudioTrackId}";
        // For audio input this value is computed but unused, because fromTrack is false and the
        // hint falls back to the spoken language.
        var trackLanguage = useText ? probe.TextSubtitleLanguage : probe.BitmapSubtitleLanguage;
        string? modelPath = null;
        // Local Whisper needs a model file on disk; a null return here becomes the fail.noModel
        // status in RunAsync.
        if (input == LiveInputKind.Audio && _settings.ModelSource == LiveModelSource.WhisperCpp)
        {
            modelPath = _settings.ResolvedWhisperModelPath();
            if (modelPath is null)
                return null;
        }
        // Dual-language output exists only for ASS; with SRT it is forced off, both in the token
        // and in the request.
        var dual = _settings.OutputFormat == LiveOutputFormat.Ass && _settings.DualLanguage;
        // Whisper handles translation itself only for audio into English when remote translation
        // is off.
        var whisperCanTranslate = input == LiveInputKind.Audio && _settings.ModelSource == LiveModelSource.WhisperCpp
            && LiveLanguages.IsEnglish(target) && !_settings.UseRemoteTranslation;
        // Example token for a 5400.7 s video, audio track 1, ja to en, ASS without dual and text
        // track 2: "5400|1|src=ja|dst=en|v1|fmt=ass|dual=False|sub:2". Any change to these
        // settings invalidates the cached result.
        var tokens = new[]
        {
            ((long)probe.Duration).ToString(System.Globalization.CultureInfo.InvariantCulture),
            probe.AudioTrackId.ToString(System.Globalization.CultureInfo.InvariantCulture),
            $"src={spoken}", $"dst={target}", "v1", $"fmt={(_settings.OutputFormat == LiveOutputFormat.Ass ? "ass" : "srt")}", $"dual={dual}", sourceKey
        };
        var validationToken = string.Join('|', tokens);
        // Local media writes next to its own folder; other media gets a cloud parent path taken
        // from the video path instead.
        var folder = source.IsLocalPath ? Path.GetDirectoryName(source.Url) : null;
        var parent = source.IsLocalPath ? null : ParentPath(task.VideoPath);
        var remote = _settings.BuildRemoteConfig();

        return new LiveTranslationRequest
        {
            TargetLanguage = target,
            ModelSource = _settings.ModelSource,
            Remote = remote,
            WhisperModelPath = modelPath,
            WhisperTranslateTask = whisperCanTranslate,
            WhisperUseGpu = _settings.UseGpu,
            WhisperGpuDevice = _settings.GpuDevice,
            WriteSidecarToSourceFolder = true,
            SourceUrl = source.Url,
            AudioTrackId = probe.AudioTrackId,
            SourceLanguageHint = fromTrack ? trackLanguage ?? spoken : spoken,
            IsolateDialogueChannel = _settings.IsolateDialogueChannel,
            InputKind = input,
            SubtitleTrackId = selectedTrack,
            Duration = probe.Duration,
            // Resolved per chunk: the priority can change while the file is open.
            LowPriority = () => LowPriority,
            OutputFormat = _settings.OutputFormat,
            DualLanguage = dual,
            WrapEnabled = _settings.WrapEnabled,
            MaxCharsPerLine = _settings.MaxCharsPerLine,
            AsrCueLatencyCompensation = _settings.ActiveTimingOffset,
            AsrTimingKey = _settings.ActiveTimingKey,
            BaseName = Path.GetFileNameWithoutExtension(task.Name) is { Length: > 0 } n ? n : "video",
            LocalFolder = folder,
            CloudParentPath = parent,
            CacheKey = task.VideoPath,
            ValidationToken = validationToken,
            SourceKey = sourceKey,
            ChunkedTranslation = true,
            ModelCredit = _settings.CreditModels
                ? LiveModelCredit.Build(_settings, input, remote, whisperCanTranslate, target)
                : null
        };
    }

    private void StartGeneration(SubtitleGenerationTask task, LiveTranslationRequest request, double duration)
    {
        // RunAsync awaited before calling this, so the task may have been replaced in the
        // meantime.
        if (_active?.Id != task.Id)
            return;
        task.Status = SubtitleTaskStatus.Generating;
        task.Detail = LiveLanguages.DisplayName(request.TargetLanguage);

        // No view is attached: cues go to a headless sink, the playback position callback is fixed
        // at 0 and the duration callback returns the probed length.
        var orchestrator = new LiveTranslationOrchestrator(
            _dispatcher,
            new HeadlessCueSink(),
            () => 0,
            () => duration,
            WriteCloudFileAsync,
            ReadCloudFileAsync);
        _current = orchestrator;

        orchestrator.PropertyChanged += (_, e) =>
        {
            // Events from an orchestrator that is no longer the active one are ignored.
            if (_active?.Id != task.Id)
                return;
            switch (e.PropertyName)
            {
                case nameof(LiveTranslationOrchestrator.Progress):
                    // Progress is clamped to 1 and never moves backwards: readings of 0.6 then 0.4
                    // leave 0.6, and a reading of 1.2 shows as 1.
                    task.Progress = Math.Max(task.Progress, Math.Min(1, orchestrator.Progress));
                    break;
                case nameof(LiveTranslationOrchestrator.IsComplete):
                    if (orchestrator.IsComplete)
                        CompleteActive(task);
                    break;
                case nameof(LiveTranslationOrchestrator.Failure):
                    // An empty or null failure string is not treated as a failure.
                    if (orchestrator.Failure is { Length: > 0 } f)
                        Finish(task, SubtitleTaskStatus.Failed, f);
                    break;
            }
        };
        orchestrator.Start(request);

        // Watchdog: a stalled local run must not leave the whole batch waiting forever.
        var limit = TimeSpan.FromSeconds(Math.Max(1800, duration * 3));
        _watchdog = new CancellationTokenSource();
        var ct = _watchdog.Token;
        // The delay runs on the thread pool; TearDownActive cancels it, and a firing timer
        // marshals back to the dispatcher before it touches the task.
        _ = Task.Delay(limit, ct).ContinueWith(t =>
        {
            if (t.IsCanceled)
                return;
            _dispatcher.TryEnqueue(() =>
            {
                // The id check stops a timer that fired just as the job ended from failing the
                // next task.
                if (_active?.Id == task.Id)
                    Finish(task, SubtitleTaskStatus.Failed, "fail.timeout");
            });
        }, TaskScheduler.Default);
    }

    private void CompleteActive(SubtitleGenerationTask task)
    {
        // No Stop is needed here, because the orchestrator has already reported that it is
        // complete.
        if (_active?.Id != task.Id)
            return;
        TearDownActive();
        task.Status = SubtitleTaskStatus.Completed;
        task.Progress = 1;
        SavePersisted();
        ProcessNext();
    }

    private void Finish(SubtitleGenerationTask task, SubtitleTaskStatus status, string detail)
    {
        // A task that isn't active, such as one failing a stale check, is only re-marked, with no
        // teardown.
        if (_active?.Id == task.Id)
        {
            _current?.Stop();
            TearDownActive();
        }
        task.Status = status;
        task.Detail = detail;
        SavePersisted();
        ProcessNext();
    }

    /// <summary>
    /// The orchestrator, the active task and the watchdog are released together, and the run id is
    /// bumped so that pending awaits in RunAsync give up.
    /// </summary>
    private void TearDownActive()
    {
        _watchdog?.Cancel();
        _watchdog?.Dispose();
        _watchdog = null;
        _current?.Dispose();
        _current = null;
        _active = null;
        _runId++;
        _processing = false;
    }

    // region cloud file I/O via gRPC

    private Task WriteCloudFileAsync(string parentPath, string name, byte[] data, CancellationToken ct)
        => _grpc.WriteWholeFileAsync(parentPath, name, data, ct);

    /// <summary>
    /// Any failure, whether a missing URL, an HTTP error or a timeout, is returned as null, so the
    /// caller sees the file as absent.
    /// </summary>
    private async Task<byte[]?> ReadCloudFileAsync(string parentPath, string name, CancellationToken ct)
    {
        try
        {
            var info = await _grpc.GetDownloadUrlInfoAsync(Combine(parentPath, name), ct, false, false, false);
            if (info is null || string.IsNullOrEmpty(info.UrlPathTemplate))
                return null;
            // A fresh client with a 60 s timeout is created for each read and disposed afterwards.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            return await client.GetByteArrayAsync(_resolver.ResolveStreamUrl(info.UrlPathTemplate), ct);
        }
        catch
        {
            return null;
        }
    }

    private static string Combine(string parent, string name)
        => parent.EndsWith('/') ? parent + name : parent + "/" + name;

    private static string ParentPath(string cloudPath)
    {
        var slash = cloudPath.LastIndexOf('/');
        // "/movies/x.mkv" gives "/movies"; "/x.mkv" (slash at index 0) and "x.mkv" (no slash) both
        // give "/".
        return slash > 0 ? cloudPath[..slash] : "/";
    }

    // region queue persistence — survives an app restart

    private static string PersistPath => Path.Combine(BackendService.WorkingDirectory, "GeneratedSubtitleQueue.json");

    /// <summary>
    /// Statuses, ids and progress are not saved; only the video facts and the queue-wide flags are.
    /// </summary>
    private void SavePersisted()
    {
        try
        {
            // Only unfinished tasks matter; the in-flight one is reloaded as queued so a restart picks it
            // up from its cache.
            var items = Tasks.Where(t => t.IsRunning).Select(t => new PersistedItem
            {
                Path = t.VideoPath, Name = t.Name, Size = t.Size, HasSiblingSubtitle = t.HasSiblingSubtitle
            }).ToList();
            // With nothing outstanding the file is removed, so the next launch starts with an
            // empty queue.
            if (items.Count == 0)
            {
                if (File.Exists(PersistPath)) File.Delete(PersistPath);
                return;
            }
            var json = System.Text.Json.JsonSerializer.Serialize(new PersistedQueue
            {
                Items = items, SkipWithSubtitles = _skipWithSubtitles, LowPriority = LowPriority, IsPaused = IsPaused
            });
            File.WriteAllText(PersistPath, json);
        }
        catch (Exception ex) { MediaLog.Write($"[live] queue save failed: {ex.Message}"); }
    }

    private void LoadPersisted()
    {
        try
        {
            if (!File.Exists(PersistPath))
                return;
            // An unreadable or malformed file is caught below and leaves the queue empty.
            var loaded = System.Text.Json.JsonSerializer.Deserialize<PersistedQueue>(File.ReadAllText(PersistPath));
            if (loaded is null)
                return;
            _skipWithSubtitles = loaded.SkipWithSubtitles;
            LowPriority = loaded.LowPriority;
            // These setters raise PropertyChanged, but nothing can have subscribed yet while the
            // constructor runs.
            IsPaused = loaded.IsPaused;

            foreach (var item in loaded.Items)
            {
                // Each restored task gets a new Id, so ids never carry over between sessions.
                var task = new SubtitleGenerationTask
                {
                    Id = Guid.NewGuid().ToString("N"),
                    VideoPath = item.Path,
                    Name = item.Name,
                    Size = item.Size,
                    HasSiblingSubtitle = item.HasSiblingSubtitle
                };
                task.PropertyChanged += (_, _) => RaiseCounts();
                Tasks.Add(task);
            }
        }
        catch (Exception ex) { MediaLog.Write($"[live] queue load failed: {ex.Message}"); }
    }

    /// <summary>
    /// Starts queued entries left over from a previous session. Called once on launch, after the gRPC
    /// client is up, rather than from the constructor.
    /// </summary>
    public void ResumeIfNeeded()
    {
        // ProcessNext still checks IsPaused, so a queue saved while paused stays paused until
        // Resume.
        if (_processing || _current is not null)
            return;
        if (!Tasks.Any(t => t.Status == SubtitleTaskStatus.Queued))
            return;
        ProcessNext();
    }

    /// <summary>
    /// One video to queue. Carries what's already known — the folder listing *is* enough to decide whether
    /// a sibling subtitle exists — so nothing has to be re-fetched here.
    /// </summary>
    public sealed record PendingVideo(string Path, string Name, long Size, bool HasSiblingSubtitle);

    /// <summary>
    /// Serialized with camelCase keys.
    /// </summary>
    private sealed class PersistedQueue
    {
        [System.Text.Json.Serialization.JsonPropertyName("items")] public List<PersistedItem> Items { get; set; } = [];
        /// <summary>
        /// This defaults to true, so a file without this key still skips videos that already have
        /// subtitles.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("skipWithSubs")] public bool SkipWithSubtitles { get; set; } = true;
        [System.Text.Json.Serialization.JsonPropertyName("lowPriority")] public bool LowPriority { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("isPaused")] public bool IsPaused { get; set; }
    }

    private sealed class PersistedItem
    {
        /// <summary>
        /// The short keys "path", "name", "size" and "hasSub" must stay stable, or queues saved
        /// earlier will load with empty values.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("path")] public string Path { get; set; } = "";
        [System.Text.Json.Serialization.JsonPropertyName("name")] public string Name { get; set; } = "";
        [System.Text.Json.Serialization.JsonPropertyName("size")] public long Size { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("hasSub")] public bool HasSiblingSubtitle { get; set; }
    }
}
