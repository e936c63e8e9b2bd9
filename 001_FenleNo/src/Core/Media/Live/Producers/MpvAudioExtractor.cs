using System.Diagnostics;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live.Producers;

/// <summary>
/// Walks a region of one stream and has a headless mpv write its audio into a
/// temporary file as 16 kHz signed 16-bit PCM, which is read back and handed on.
///
/// <list type="bullet">
/// <item><description>mpv cannot pace <i>output</i>, so pacing is done here: when
/// the decoded audio runs too far ahead of the wall clock, of the consumer or of
/// the playhead, mpv is paused until the others catch up.</description></item>
/// <item><description>The output layout is requested here and must be
/// confirmed by mpv rather than assumed.</description></item>
/// </list>
/// </summary>
internal sealed partial class MpvAudioExtractor
{
    /// <summary>
    /// Pace, as a multiple of wall-clock time, while the playback is interactive. With 4.0, ten
    /// seconds after opening, up to 40 s of audio may have been decoded before mpv is paused.
    /// </summary>
    const double InteractivePaceFactor = 4.0;

    /// <summary>
    /// Pace, as a multiple of wall-clock time, while the playback is low priority.
    /// </summary>
    const double LowPriorityPaceFactor = 1.5;

    /// <summary>
    /// How far decoded audio may be ahead of the consumer before mpv is told
    /// to stop reading.
    /// </summary>
    const double InFlightCapSeconds = 90.0;

    readonly string _url;
    readonly int _audioTrackId;
    readonly bool _isolateDialogue;
    readonly double _startTime;
    readonly double _untilPts;
    readonly Func<double> _consumedPts;
    readonly Func<bool> _lowPriority;
    readonly Func<double>? _playheadCap;
    readonly Action<LivePcmChunk> _onChunk;
    readonly Action<double, bool> _onFinished;
    readonly Action? _onFirstAudio;
    readonly CancellationTokenSource _cts = new();
    Thread? _thread;

    /// <param name="startTime">Where to seek before decoding; 0 starts at the start.</param>
    /// <param name="untilPts">
    /// Where to stop. <c>double.MaxValue</c> means run to end of file or cancellation.
    /// </param>
    /// <param name="consumedPts">
    /// Where the consumer has reached. Decoding never runs more than a bounded
    /// distance ahead of it, by pausing mpv.
    /// </param>
    /// <param name="playheadCap">
    /// Where playback is, right now. Decoding never runs past it, and while it
    /// is set the pace is held to 1.25x. Null for playbacks with nothing to
    /// catch up.
    /// </param>
    public MpvAudioExtractor(
        string url, int audioTrackId, bool isolateDialogue,
        double startTime, double untilPts,
        Func<double> consumedPts, Func<bool> lowPriority, Func<double>? playheadCap,
        Action<LivePcmChunk> onChunk,
        Action<double, bool> onFinished,
        Action? onFirstAudio = null)
    {
        _onFirstAudio = onFirstAudio;
        _url = url;
        _audioTrackId = audioTrackId;
        _isolateDialogue = isolateDialogue;
        _startTime = startTime;
        _untilPts = untilPts;
        _consumedPts = consumedPts;
        _lowPriority = lowPriority;
        _playheadCap = playheadCap;
        _onChunk = onChunk;
        _onFinished = onFinished;
    }

    public void Start()
    {
        // A background thread, so a running extraction does not keep the process alive on exit.
        _thread = new Thread(Run) { IsBackground = true, Name = "live-audio-extract", Priority = ThreadPriority.BelowNormal };
        _thread.Start();
    }

    /// <summary>
    /// Any exception from Cancel is swallowed, so Stop can be called more than once and at any
    /// point.
    /// </summary>
    public void Stop() { try { _cts.Cancel(); } catch { } }

    bool Cancelled => _cts.IsCancellationRequested;

    void Run()
    {
        // A fresh name per extractor, so concurrent extractors never share an output file.
        var pcmPath = Path.Combine(Path.GetTempPath(), "fenleno-live-" + Guid.NewGuid().ToString("N") + ".pcm");
        // Stays at the start time if Pump throws, so a failure reports that nothing was handed
        // over.
        double endBeforeFirstWrite = _startTime;
        bool hitEof = false;
        try
        {
            var options = HeadlessMpv.BaseOptions();
            options.AddRange(new[]
            {
                    // Raw PCM to a file. mpv creates the file itself, so it does not
                    // exist while mpv is opening the source.
                    new KeyValuePair<string, string>("ao", "pcm"),
                    new KeyValuePair<string, string>("ao-pcm-file", pcmPath),
                    new KeyValuePair<string, string>("ao-pcm-waveheader", "no"),
                    new KeyValuePair<string, string>("audio-samplerate", "16000"),
                    // Dialogue mode asks for three channels, which are folded down
                    // while reading; otherwise mpv mixes down to mono itself.
                    new KeyValuePair<string, string>("audio-channels", _isolateDialogue ? "fl-fr-fc" : "mono"),
                    new KeyValuePair<string, string>("audio-format", "s16"),
                    // Play as fast as the data arrives rather than at the stream's own rate.
                    new KeyValuePair<string, string>("untimed", "yes"),
                    new KeyValuePair<string, string>("audio-pitch-correction", "no"),
                    new KeyValuePair<string, string>("keep-open", "no"),
                    new KeyValuePair<string, string>("sid", "no"),
                    new KeyValuePair<string, string>("demuxer", "lavf"),
                    new KeyValuePair<string, string>("demuxer-lavf-probesize", "2000000"),
                    new KeyValuePair<string, string>("demuxer-lavf-analyzeduration", "2"),
                    new KeyValuePair<string, string>("stream-lavf-o", "reconnect=1,reconnect_streamed=1,reconnect_delay_max=5"),
                    new KeyValuePair<string, string>("start", HeadlessMpv.Num(_startTime)),
                });
            // The end is passed only when it is finite and lies after the start; otherwise mpv
            // runs to the end of the file.
            if (_untilPts < double.MaxValue && _untilPts > _startTime)
            {
                options.Add(new("end", HeadlessMpv.Num(_untilPts)));
            }
            // Must match the playback's aid.
            if (_audioTrackId > 0)
            {
                // A track id of zero or below leaves the track choice to mpv.
                options.Add(new("aid", _audioTrackId.ToString()));
            }
            using var mpv = new HeadlessMpv(options);
            if (!mpv.LoadFile(_url))
            {
                MediaLog.Write("[live] extractor: loadfile rejected");
                ReportFinished(_startTime, false);
                return;
            }
            endBeforeFirstWrite = Pump(mpv, pcmPath, ref hitEof);
        }
        catch (Exception ex)
        {
            MediaLog.Write("[live] extractor failed: " + ex.Message);
            // Unless cancelled, a failure is reported only after a two-second wait.
            if (!Cancelled) Thread.Sleep(2000);
        }
        finally { TryDelete(pcmPath); }
        // Runs after the temporary file is deleted, on both the success and the failure path.
        ReportFinished(endBeforeFirstWrite, hitEof);
    }

    /// <summary>
    /// Reports the end of the audio handed over. Called on every exit path;
    /// nothing is reported once extraction has been cancelled.
    /// </summary>
    void ReportFinished(double reached, bool hitEof)
    {
        if (!Cancelled) _onFinished(reached, hitEof);
    }

    /// <summary>
    /// Reads until <paramref name="mpv"/> can say what the region yielded.
    /// </summary>
    /// <remarks>
    /// Returns the PTS at which handoff actually ended: the tail of what had
    /// been written, not the requested end. The two differ when the container
    /// runs out before the region does.
    /// </remarks>
    double Pump(HeadlessMpv mpv, string pcmPath, ref bool hitEof)
    {
        FileStream? stream = null;
        long written = 0;
        bool paused = false;
        bool playingStarted = false;
        bool formatSeen = false;
        var wall = Stopwatch.StartNew();

        // Channels actually in the output; CheckFormat corrects this once mpv
        // reports the layout it produced.
        int channels = _isolateDialogue ? 3 : 1;
        // Only dialogue mode folds channels; mono output is handed on as it is.
        DialogueChannelFold? fold = _isolateDialogue ? new DialogueChannelFold() : null;
        // Holds a frame split across reads: 6 bytes is one three-channel frame of 2-byte samples.
        var partial = new List<byte>(6);
        Stopwatch? formatWait = null;
        var pausedClock = new Stopwatch();
        var stillPausedLogged = TimeSpan.Zero;
        // MinValue makes the first progress line get logged on the first pass.
        double loggedAt = double.MinValue;
        string pauseReason = "";
        string endReason = "cancelled";
        var open = Stopwatch.StartNew();
        bool firstAudio = false;
        TimeSpan stallLogged = TimeSpan.Zero;
        // The video track is dropped on the first restart only.
        bool restarted = false;

        try
        {
            while (!Cancelled)
            {
                // Waits at most 0.05 s for an mpv event, so pacing is re-checked about twenty
                // times a second.
                var pumped = mpv.Pump(0.05, out var reason);
                if (pumped == HeadlessMpv.Pumped.Shutdown)
                {
                    endReason = "mpv shutdown";
                    break;
                }
                if (pumped == HeadlessMpv.Pumped.PlaybackRestart && !restarted)
                {
                    // Nothing downstream needs a frame: this is a PCM dump.
                    restarted = true;
                    mpv.Command("set", "vid", "no");
                    MediaLog.Write($"[live] extractor seek landed in {open.ElapsedMilliseconds}ms, " +
                                   $"video track dropped");
                }
                if (pumped == HeadlessMpv.Pumped.FileLoaded && !playingStarted)
                {
                    playingStarted = true;
                    MediaLog.Write($"[live] extractor open codec={mpv.GetString("audio-codec-name")} " +
                                   $"region=[{_startTime:F1},{FormatEnd()}) via {Origin(_url)} " +
                                   $"in {open.ElapsedMilliseconds}ms");
                }

                // In dialogue mode nothing is read until the output layout is
                // confirmed.
                if (playingStarted && !formatSeen)
                {
                    var verdict = CheckFormat(mpv, ref channels, ref fold);
                    if (verdict == FormatVerdict.Mismatch) { endReason = "format mismatch"; break; }
                    formatSeen = verdict == FormatVerdict.Ok;
                }

                if (pumped == HeadlessMpv.Pumped.EndOfFile)
                {
                    if (!formatSeen && _isolateDialogue)
                    {
                        // One last look before accepting the fallback below.
                        var verdict = CheckFormat(mpv, ref channels, ref fold);
                        if (verdict == FormatVerdict.Mismatch) { endReason = "format mismatch"; break; }
                        if (verdict == FormatVerdict.NotYet)
                            MediaLog.Write("[live] extractor: output format never reported, reading it as fl-fr-fc as asked");
                        formatSeen = true;
                    }

                    stream ??= TryOpen(pcmPath);

                    // At end of file everything left is read, with no backlog limit.
                    Drain(stream, partial, channels, fold, ref written, long.MaxValue);

                    // Exactly what was written, not the requested end.
                    var atEnd = _startTime + written / 16000.0;
                    // The source really ended only if mpv stopped short of the
                    // requested end; reaching it is mpv honouring "end".
                    hitEof = reason == 0 && (_untilPts >= double.MaxValue || atEnd < _untilPts - 1.0);
                    MediaLog.Write($"[live] extractor end-of-region at {atEnd:F1}s " +
                                   $"reason={reason} eof={hitEof} wall={wall.Elapsed.TotalSeconds:F0}s");
                    return atEnd;
                }

                stream ??= TryOpen(pcmPath);

                // mpv may never report the output format; once data has been
                // arriving for five seconds it is read as the layout asked for.
                if (!formatSeen && _isolateDialogue && stream != null)
                {
                    if (SafeLength(stream) > 0)
                    {
                        formatWait ??= Stopwatch.StartNew();
                        if (formatWait.Elapsed > TimeSpan.FromSeconds(5))
                        {
                            formatSeen = true;
                            MediaLog.Write("[live] extractor: output format not reported, reading it as fl-fr-fc as asked");
                        }
                    }
                }

                double consumedPts = _consumedPts();
                // Seconds that may still be handed over before the consumer falls behind by more
                // than InFlightCapSeconds. For example, with start 0, consumed 100 and 150 s
                // handed, the headroom is 100 + 90 - 150 = 40 s, which allows 640000 more samples.
                double headroom = consumedPts + InFlightCapSeconds - (_startTime + written / 16000.0);
                bool canRead = formatSeen || !_isolateDialogue;
                // A limit of zero reads nothing this pass. That happens with no headroom, or while
                // the dialogue layout is still unconfirmed.
                Drain(stream, partial, channels, fold, ref written, headroom <= 0 || !canRead ? 0 : (long)(headroom * 16000.0));

                double handed = _startTime + written / 16000.0;
                // onFirstAudio fires once, on the first pass where anything has been handed over.
                if (!firstAudio && written > 0)
                {
                    firstAudio = true;
                    _onFirstAudio?.Invoke();
                    MediaLog.Write($"[live] extractor first audio at {_startTime:F1}s after {open.Elapsed.TotalSeconds:F1}s");
                }
                else if (!firstAudio && open.Elapsed - stallLogged > TimeSpan.FromSeconds(10))
                {
                    stallLogged = open.Elapsed;
                    MediaLog.Write($"[live] extractor waiting for the source at {_startTime:F1}s " +
                                   $"({open.Elapsed.TotalSeconds:F0}s so far)");
                }

                // How far mpv has decoded: everything in the file, read or not.
                double pos = stream != null
                    ? _startTime + SafeLength(stream) / (2.0 * channels) / 16000.0
                    : handed;

                bool toPause = false;
                pauseReason = "";
                // Read on every pass, so a change of priority takes effect within one iteration.
                double paceFactor = _lowPriority() ? LowPriorityPaceFactor : InteractivePaceFactor;
                if (_playheadCap != null)
                {
                    // With a playhead the pace is held to at most 1.25x, whatever the priority.
                    paceFactor = Math.Min(paceFactor, 1.25);
                }
                // Measured from the start of Pump, not from the first audio. Time spent opening
                // therefore counts as allowance.
                if (pos - _startTime > wall.Elapsed.TotalSeconds * paceFactor)
                {
                    toPause = true;
                    pauseReason = "pace";
                }
                // Pauses decoding once decoded audio is more than InFlightCapSeconds ahead of the
                // consumer. Reading is bounded by the same distance through the headroom above.
                if (pos > consumedPts + InFlightCapSeconds)
                {
                    toPause = true;
                    pauseReason = pauseReason.Length == 0 ? "backlog" : pauseReason + "+backlog";
                }
                double? cap = _playheadCap?.Invoke();
                // The playhead is read once per pass, and that same value serves both the check
                // and the logs.
                if (cap.HasValue && pos > cap.Value)
                {
                    toPause = true;
                    pauseReason = pauseReason.Length == 0 ? "playhead" : pauseReason + "+playhead";
                }
                string capText = cap.HasValue ? $" cap={cap.Value:F1}" : "";

                // mpv is told only on a change, so "pause" is set once per transition and not on
                // every pass.
                if (toPause != paused)
                {
                    mpv.SetFlag("pause", toPause);
                    paused = toPause;
                    if (paused)
                    {
                        pausedClock.Restart();
                        stillPausedLogged = TimeSpan.Zero;
                        MediaLog.Write($"[live] extractor pause ({pauseReason}) decoded={pos:F1}s " +
                                       $"handed={handed:F1} consumed={consumedPts:F1} " +
                                       $"wall={wall.Elapsed.TotalSeconds:F0}s" + capText);
                    }
                    else
                    {
                        MediaLog.Write($"[live] extractor resume at {handed:F1}s " +
                                       $"after {pausedClock.Elapsed.TotalSeconds:F1}s paused");
                        pausedClock.Stop();
                    }
                }
                else if (paused && pausedClock.Elapsed - stillPausedLogged > TimeSpan.FromSeconds(15))
                {
                    stillPausedLogged = pausedClock.Elapsed;
                    MediaLog.Write($"[live] extractor STILL PAUSED {pausedClock.Elapsed.TotalSeconds:F0}s " +
                                   $"({pauseReason}) decoded={pos:F1} handed={handed:F1} " +
                                   $"consumed={consumedPts:F1}" + capText);
                }
                else if (handed - loggedAt >= 30)
                {
                    loggedAt = handed;
                    MediaLog.Write($"[live] extractor at {handed:F0}s (decoded {pos:F0}) " +
                                   $"consumed={consumedPts:F0} wall={wall.Elapsed.TotalSeconds:F0}s");
                }

                if (paused)
                {
                    // While paused the loop would otherwise spin on 0.05 s waits, so it sleeps
                    // between checks.
                    Thread.Sleep(60);
                }
            }
        }
        finally
        {
            // Only the reader's handle is closed here. The file itself is deleted by Run.
            stream?.Dispose();
        }
        {
            // Reached on cancellation, shutdown or format mismatch, and reports what was actually
            // handed over.
            var at = _startTime + written / 16000.0;
            MediaLog.Write($"[live] extractor loop exit ({endReason}) at {at:F1}s");
            return at;
        }
    }

    string FormatEnd() => _untilPts >= double.MaxValue ? "EOF" : _untilPts.ToString("F1");

    /// <summary>
    /// The host serving the source, for logs. The path stays out of them.
    /// </summary>
    static string Origin(string url)
    {
        // Anything not starting with "http" is logged as "file", so local paths never appear.
        if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return "file";
        return Uri.TryCreate(url, UriKind.Absolute, out var uri)
            ? uri.Scheme + "://" + uri.Authority
            : "url";
    }

    enum FormatVerdict { NotYet, Ok, Mismatch }

    /// <summary>
    /// Signed 16-bit at 16 kHz, mono or, in dialogue mode, three channels.
    /// Everything else means the output being read is not the audio being
    /// extracted.
    /// </summary>
    FormatVerdict CheckFormat(HeadlessMpv mpv, ref int channels, ref DialogueChannelFold? fold)
    {
        var format = mpv.GetString("audio-out-params/format");
        long rate = mpv.GetInt("audio-out-params/samplerate");
        long got = mpv.GetInt("audio-out-params/channel-count");
        // mpv has not filled these yet, so the check is retried on a later pass.
        if (string.IsNullOrEmpty(format) || rate <= 0 || got <= 0)
            return FormatVerdict.NotYet;

        MediaLog.Write($"[live] extractor output {format}/{rate}/{got}" +
                       (_isolateDialogue ? " (dialogue channel only)" : ""));

        // Mono is accepted even in dialogue mode, and is then read as mono below.
        bool channelsOk = got == 1 ||
                          _isolateDialogue && got == 3;
        // Any other rate, channel count or sample format ends the region rather than being read as
        // the wrong audio.
        if (rate != LiveAudioFormat.SampleRate || !channelsOk || !format.StartsWith("s16", StringComparison.Ordinal))
        {
            MediaLog.Write("[live] extractor: unexpected output format, abandoning region");
            return FormatVerdict.Mismatch;
        }
        if (_isolateDialogue && got == 1)
        {
            // mpv was asked for three channels and reports that it did not
            // get them, so the output is read as the mono it is.
            MediaLog.Write("[live] extractor: mono output although fl-fr-fc was asked for, reading it as mono");
            channels = 1;
            fold = null;
        }
        return FormatVerdict.Ok;
    }

    static long SafeLength(FileStream stream)
    {
        // The length can fail while mpv is writing, and such a failure counts as an empty file.
        try { return stream.Length; }
        catch (IOException) { return 0; }
    }

    static FileStream? TryOpen(string path)
    {
        // mpv creates the file itself when it opens the output, so it does not
        // exist until extraction is under way.
        try
        {
            return File.Exists(path)
                ? new FileStream(path, FileMode.Open, FileAccess.Read,
                                 FileShare.Read | FileShare.Write | FileShare.Delete, 64 * 1024)
                : null;
        }
        catch (IOException) { return null; }
    }

    static void TryDelete(string path)
    {
        // All errors are swallowed, so a file that is locked or already gone never fails the
        // report that follows.
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }
}
