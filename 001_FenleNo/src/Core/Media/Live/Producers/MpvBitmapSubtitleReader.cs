/*
 * Reads bitmap subtitle cues on a background thread by holding mpv paused and frame-stepping it
 * through a black clock video track, then rendering each frame and reading the subtitle that is
 * shown. Run first prepares the OCR engine and the mpv options, then loads the file, selects the
 * subtitle track and adds the clock before handing over to Walk. Walk reads time-pos, sub-start
 * and sub-end after each step and keeps one PendingCue open at a time. It gathers up to twelve
 * renderings of that cue and has Emit recognise the best one and pass the text to onCue. Unless
 * Stop cancelled the run, onFinished then gets the position reached and whether the end of the
 * file was hit. A playhead cap can hold the walk back so it never runs ahead of the player.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live.Producers
{
    /// Reads bitmap subtitle cues by rendering them. The file is loaded with
    /// the subtitle track selected and a lavfi clock track as the video track.
    /// Each frame-step advances the clock a tenth of a second. `sub-start` and
    /// `sub-end` then give the cue on screen, and its rendered picture is
    /// cropped and passed to OCR.
    internal sealed class MpvBitmapSubtitleReader : ISubtitleCueReader
    {
        /// <summary>
        /// Each frame-step moves time-pos by 1/10 s, so cue starts and ends are resolved to within
        /// a tenth of a second.
        /// </summary>
        private const int ClockFps = 10;
        /// <summary>
        /// Only the clock's timing matters, so its own frames are tiny; renderings are requested at
        /// RenderWidth by RenderHeight.
        /// </summary>
        private const string ClockSize = "64x36";
        private const int RenderWidth = 1920;
        private const int RenderHeight = 1080;
        /// <summary>
        /// Four bytes per pixel: 1920 × 4 = 7680 bytes per row, and 7680 × 1080 = 8,294,400 bytes
        /// for the whole buffer.
        /// </summary>
        private const int RenderStride = RenderWidth * 4;
        /// <summary>
        /// A cue is rendered at most this many times before its best picture is sent to OCR anyway.
        /// </summary>
        private const int RenderAttempts = 12;
        private const int StableFrames = 2;
        /// <summary>
        /// Each stalled step can wait up to StepTimeout, so 30 × 2 s comes to about the minute
        /// named in the exit reason.
        /// </summary>
        private const int MaxConsecutiveStalls = 30;
        /// <summary>
        /// Caps the number of emitted cues; the walk loop stops once it is reached.
        /// </summary>
        private const int MaxCues = 20000;

        private static readonly TimeSpan StepTimeout = TimeSpan.FromSeconds(2);

        private readonly string _url;
        private readonly int _subtitleTrackId;
        private readonly string? _externalSubtitleUrl;
        private readonly double _startTime;
        private readonly double _untilPts;
        /// <summary>
        /// Read again before every step, so the cap can move while the walk runs.
        /// </summary>
        private readonly Func<double>? _playheadCap;
        private readonly string? _languageHint;
        private readonly Action<SourceSubtitleCue> _onCue;
        /// <summary>
        /// Receives the position reached and whether end of file was hit; ReportFinished suppresses
        /// it after Stop.
        /// </summary>
        private readonly Action<double, bool> _onFinished;
        private readonly Action<string> _onProblem;
        /// <summary>
        /// Cancelled by Stop and polled by every loop here, so each wait ends within one pump or
        /// sleep slice.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();
        private Thread? _thread;

        /// <param name="subtitleTrackId">mpv's sid for the track; 0 leaves the
        /// choice to mpv</param>
        /// <param name="externalSubtitleUrl">a subtitle URL mpv opens through
        /// sub-files; its external track is then selected</param>
        /// <param name="playheadCap">the reader waits while it is ahead of this
        /// position</param>
        public MpvBitmapSubtitleReader(string url, int subtitleTrackId, string? externalSubtitleUrl,
            double startTime, double untilPts, Func<double>? playheadCap, string? languageHint,
            Action<SourceSubtitleCue> onCue, Action<double, bool> onFinished, Action<string> onProblem)
        {
            _url = url;
            _subtitleTrackId = subtitleTrackId;
            _externalSubtitleUrl = externalSubtitleUrl;
            _startTime = startTime;
            _untilPts = untilPts;
            _playheadCap = playheadCap;
            _languageHint = languageHint;
            _onCue = onCue;
            _onFinished = onFinished;
            _onProblem = onProblem;
        }

        public void Start()
        {
            // All mpv work runs on this background thread, and it does not keep the process alive.
            _thread = new Thread(Run)
            {
                IsBackground = true,
                Name = "live-bitmap-subtitle-read",
                Priority = ThreadPriority.BelowNormal
            };
            _thread.Start();
        }

        public void Stop()
        {
            // Only requests cancellation and does not wait for the thread; any exception from
            // Cancel is swallowed, so Stop never throws.
            try { _cts.Cancel(); } catch { }
        }

        private bool Cancelled => _cts.IsCancellationRequested;

        private void Run()
        {
            // Stays at the start position if setup fails or Walk throws, so the report then shows
            // no progress.
            var reached = _startTime;
            var hitEof = false;
            try
            {
                // A problem message is passed on even when an engine was still created; only a
                // null engine ends the run.
                var engine = SubtitleOcr.Create(_languageHint, out var problem);
                if (problem != null)
                    _onProblem.Invoke(problem);
                if (engine == null)
                {
                    MediaLog.Write("[live] bitmap subtitle reader: no OCR engine");
                    // Unless Stop was called, the finished report is delayed by two seconds.
                    if (!Cancelled) Thread.Sleep(2000);
                    ReportFinished(_startTime, hitEof: false);
                    return;
                }

                // The libmpv video output lets frames be rendered on request. Audio is off, the
                // player starts paused, keep-open always keeps the file open at its end, and
                // visible subtitles are drawn into each rendered frame.
                var options = HeadlessMpv.BaseOptions();
                HeadlessMpv.SetOption(options, "vo", "libmpv");
                options.AddRange(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("aid", "no"),
                    new System.Collections.Generic.KeyValuePair<string, string>("ao", "null"),
                    new System.Collections.Generic.KeyValuePair<string, string>("pause", "yes"),
                    new System.Collections.Generic.KeyValuePair<string, string>("keep-open", "always"),
                    new System.Collections.Generic.KeyValuePair<string, string>("sub-visibility", "yes"),
                    new System.Collections.Generic.KeyValuePair<string, string>("sub-auto", "no"),
                    // Keep the demuxer cache on and seekable.
                    new System.Collections.Generic.KeyValuePair<string, string>("cache", "yes"),
                    new System.Collections.Generic.KeyValuePair<string, string>("demuxer-seekable-cache", "yes"),
                });
                // An external subtitle URL takes precedence; sid is set only for a positive id, so
                // 0 leaves the track choice to mpv.
                if (!string.IsNullOrEmpty(_externalSubtitleUrl))
                    options.Add(new("sub-files", _externalSubtitleUrl));
                else if (_subtitleTrackId > 0)
                    options.Add(new("sid", _subtitleTrackId.ToString(System.Globalization.CultureInfo.InvariantCulture)));

                using var mpv = new HeadlessMpv(options);
                // RenderTo in Walk depends on this renderer, so the reader gives up without it.
                if (!mpv.EnableSoftwareRenderer())
                {
                    MediaLog.Write("[live] bitmap subtitle reader: no software renderer");
                    if (!Cancelled) Thread.Sleep(2000);
                    ReportFinished(_startTime, hitEof: false);
                    return;
                }
                if (!mpv.LoadFile(_url))
                {
                    MediaLog.Write("[live] bitmap subtitle reader: loadfile rejected");
                    ReportFinished(_startTime, hitEof: false);
                    return;
                }
                if (!WaitForLoad(mpv))
                {
                    MediaLog.Write("[live] bitmap subtitle reader: file never loaded");
                    ReportFinished(_startTime, hitEof: false);
                    return;
                }

                // With sub-files the external track is selected by its id;
                // otherwise the sid option already chose the track.
                if (!string.IsNullOrEmpty(_externalSubtitleUrl))
                {
                    // An id of 0 or less leaves the current selection in place.
                    var externalSid = mpv.ExternalTrackId("sub");
                    if (externalSid > 0)
                        mpv.Command("set", "sid", externalSid.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                // 0 when mpv reports no duration; AddClock and Walk's final result both treat that
                // as unknown.
                var duration = mpv.GetDouble("duration", 0);
                var clock = AddClock(mpv, duration);
                if (clock < 0)
                {
                    MediaLog.Write("[live] bitmap subtitle reader: could not add the clock track " +
                        "(this libmpv has no lavfi source)");
                    if (!Cancelled) Thread.Sleep(2000);
                    ReportFinished(_startTime, hitEof: false);
                    return;
                }

                // Walk returns the position reached and sets hitEof through the reference.
                reached = Walk(mpv, engine, clock, ref hitEof, duration);
            }
            catch (Exception ex)
            {
                // After an exception, reached keeps its last assigned value, and the finished
                // report below still runs.
                MediaLog.Write("[live] bitmap subtitle reader failed: " + ex.Message);
                if (!Cancelled) Thread.Sleep(2000);
            }
            ReportFinished(reached, hitEof);
        }

        private void ReportFinished(double reached, bool hitEof)
        {
            // After Stop no callback is made, so a cancelled reader reports nothing.
            if (!Cancelled)
                _onFinished.Invoke(reached, hitEof);
        }

        private bool WaitForLoad(HeadlessMpv mpv)
        {
            // Waits up to 60 s in 0.2 s pumps and discards any frame produced while loading; end
            // of file or shutdown before FileLoaded counts as failure.
            var sw = Stopwatch.StartNew();
            while (!Cancelled && sw.Elapsed < TimeSpan.FromSeconds(60))
            {
                var result = mpv.Pump(0.2, out _);
                mpv.DiscardPendingFrame();
                if (result == HeadlessMpv.Pumped.FileLoaded) return true;
                if (result == HeadlessMpv.Pumped.EndOfFile || result == HeadlessMpv.Pumped.Shutdown) return false;
            }
            return false;
        }

        /// A clock source with a frame every tenth of a second, whatever the
        /// stream contains. Sources that report no duration get a clock that
        /// runs for 12 hours.
        private static int AddClock(HeadlessMpv mpv, double duration)
        {
            // A known duration gets five seconds of slack: 1800 s gives a 1805 s clock. A duration
            // of 1 s or less is treated as unknown and gets 43,200 s.
            var seconds = duration > 1 ? duration + 5 : 12 * 3600;
            var source = $"av://lavfi:color=c=black:s={ClockSize}:r={ClockFps}:d={HeadlessMpv.Num(seconds)}";
            // A failed video-add returns -1, which Run reports as missing lavfi support.
            if (!mpv.Command("video-add", source, "auto"))
                return -1;

            return mpv.ExternalTrackId("video");
        }

        private double Walk(HeadlessMpv mpv, SubtitleOcr.Engine engine, int clock,
            ref bool hitEof, double duration)
        {
            // A start at or below 0.05 s skips the seek. Otherwise it lands 0.05 s early on a
            // keyframe, and Settle waits before the clock track is switched in.
            if (_startTime > 0.05)
            {
                mpv.Command("seek", HeadlessMpv.Num(Math.Max(0, _startTime - 0.05)),
                    "absolute+keyframes");
                Settle(mpv);
            }
            mpv.Command("set", "vid", clock.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // Let the subtitle reader get a real start: its first read would
            // otherwise be queued behind frame-steps that complete before it
            // has parsed a single packet.
            var prime = Stopwatch.StartNew();
            while (!Cancelled && prime.ElapsedMilliseconds < 300)
            {
                mpv.Pump(0.02, out _);
                mpv.DiscardPendingFrame();
            }
            mpv.Command("set", "speed", "100");

            // Unmanaged buffer for the renderer, copied into the managed snapshot for Crop; the
            // finally block frees it on every exit.
            var pixels = Marshal.AllocHGlobal(RenderStride * RenderHeight);
            var snapshot = new byte[RenderStride * RenderHeight];
            try
            {
                // Starts at the start position, so the first cap check compares that against the
                // playhead.
                var seenUntil = _startTime;
                PendingCue? pending = null;
                var emitted = 0;
                var unreadable = 0;
                var steps = 0;
                var consecutiveStalls = 0;
                var capWaits = 0;
                var exit = "cancelled";

                while (!Cancelled && emitted < MaxCues)
                {
                    // Never run ahead of what the player has shown.
                    var cap = _playheadCap;
                    if (cap != null)
                    {
                        var pacing = Stopwatch.StartNew();
                        // Sleeps in 250 ms slices while discarding frames. Every 20 s counts one
                        // wait, and only waits 1, 4, 7 and so on are logged, which is about once a
                        // minute.
                        while (seenUntil > cap() && !Cancelled)
                        {
                            // Keep discarding frames while waiting so mpv is
                            // not held up.
                            Thread.Sleep(250);
                            mpv.DiscardPendingFrame();
                            if (pacing.Elapsed > TimeSpan.FromSeconds(20))
                            {
                                capWaits++;
                                if (capWaits % 3 == 1)
                                    MediaLog.Write($"[live] bitmap subtitle reader waiting on playhead cap at {seenUntil:F1}s " +
                                        $"(cap {_playheadCap?.Invoke():F1})");
                                pacing.Restart();
                            }
                        }
                    }
                    if (Cancelled) break;

                    // Requests one frame step; Walk waits below for the frame it produces.
                    if (!mpv.Command("frame-step"))
                    {
                        exit = "frame-step failed";
                        break;
                    }
                    var stepWatch = Stopwatch.StartNew();
                    var newFrame = false;
                    var eof = false;
                    var shutdown = false;
                    // Wait for the step's frame, the end of the file or a shutdown.
                    while (!Cancelled && stepWatch.Elapsed < StepTimeout)
                    {
                        var result = mpv.Pump(0.005, out _);
                        if (result == HeadlessMpv.Pumped.Shutdown) { shutdown = true; break; }
                        if (result == HeadlessMpv.Pumped.EndOfFile) { eof = true; break; }
                        if (mpv.HasNewFrame()) { newFrame = true; break; }
                    }
                    if (shutdown) { exit = "mpv shut down"; break; }
                    // End of file is taken from the event, or from eof-reached when the step
                    // produced no frame.
                    if (eof || (!newFrame && mpv.GetInt("eof-reached", 0) == 1))
                    {
                        hitEof = true;
                        exit = "end of file";
                        break;
                    }

                    // A stall does not advance seenUntil or touch the pending cue. It is logged on
                    // stalls 1, 6, 11 and so on.
                    if (!newFrame)
                    {
                        // A still or blank screen posts no new frame.
                        consecutiveStalls++;
                        if (consecutiveStalls >= MaxConsecutiveStalls)
                        {
                            exit = "no frame for a minute";
                            break;
                        }
                        if (consecutiveStalls % 5 == 1)
                            MediaLog.Write($"[live] bitmap subtitle reader: source stalled at {seenUntil:F1}s");
                        continue;
                    }
                    consecutiveStalls = 0;
                    steps++;

                    // A NaN time-pos leaves seenUntil at the previous frame's position.
                    var pts = mpv.GetDouble("time-pos", double.NaN);
                    var subStart = ReadDouble(mpv, "sub-start");
                    var subEnd = ReadDouble(mpv, "sub-end");
                    if (!double.IsNaN(pts))
                        seenUntil = pts;

                    // A new sub-start opens a cue; losing it closes the pending one.
                    if (!double.IsNaN(subStart))
                    {
                        // Starts within 0.0005 s count as the same cue: 12.3 and 12.3002 match,
                        // 12.3 and 12.4 do not. A new start emits the old cue with seenUntil as
                        // its fallback end.
                        if (pending == null || Math.Abs(subStart - pending.Start) > 0.0005)
                        {
                            if (pending != null)
                                Emit(pending, engine, seenUntil, ref emitted, ref unreadable);
                            pending = new PendingCue { Start = subStart, End = subEnd };
                        }
                        else if (double.IsNaN(pending.End))
                            pending.End = subEnd;
                    }
                    else if (pending != null)
                    {
                        // The subtitle left the screen, so the pending cue is complete.
                        Emit(pending, engine, seenUntil, ref emitted, ref unreadable);
                        pending = null;
                    }

                    // Rendering stops once the cue has text or has used all its attempts; those
                    // frames are skipped instead.
                    if (pending != null && pending.Text == null && pending.Attempts < RenderAttempts)
                    {
                        pending.Attempts++;
                        if (mpv.RenderTo(pixels, RenderWidth, RenderHeight, RenderStride))
                        {
                            Marshal.Copy(pixels, snapshot, 0, snapshot.Length);
                            // A null crop still uses up an attempt without offering a picture.
                            var picture = SubtitleOcr.Crop(snapshot, RenderWidth, RenderHeight, RenderStride);
                            if (picture != null) pending.Offer(picture);
                        }
                        else mpv.SkipRender();
                        // For example, a best picture at attempt 1 followed by two renderings that
                        // do not beat it makes Stable 2. The cue is then recognised after the
                        // third render, and its non-null Text ends further rendering.
                        if (pending.Settled || pending.Attempts == RenderAttempts)
                            pending.Recognise(engine);
                    }
                    else mpv.SkipRender();

                    // Reaching untilPts emits the cue still on screen and returns seenUntil
                    // without extending it to the duration.
                    if (seenUntil >= _untilPts)
                    {
                        if (pending != null)
                            Emit(pending, engine, seenUntil, ref emitted, ref unreadable);
                        MediaLog.Write($"[live] bitmap subtitle reader: {emitted} cues over [{_startTime:F1}, " +
                            $"{seenUntil:F1}], {unreadable} unreadable, reached covered span");
                        return seenUntil;
                    }
                }

                // At the end of the file the pending cue's end will never
                // arrive, so it is emitted now.
                if (pending != null && hitEof)
                    Emit(pending, engine, seenUntil, ref emitted, ref unreadable);

                MediaLog.Write($"[live] bitmap subtitle reader: {emitted} cues over [{_startTime:F1}, " +
                    $"{seenUntil:F1}] in {steps} steps, {unreadable} unreadable, eof={hitEof} exit={exit}");
                // At end of file with a known duration the result is at least that duration: a
                // last frame at 1795.2 s in an 1800 s file returns 1800.
                return hitEof && duration > 0 ? Math.Max(seenUntil, duration) : seenUntil;
            }
            finally
            {
                Marshal.FreeHGlobal(pixels);
            }
        }

        private void Emit(PendingCue cue, SubtitleOcr.Engine engine, double seenUntil,
            ref int emitted, ref int unreadable)
        {
            // Drops cues that begin more than 1 ms before the start, such as those exposed by the
            // early keyframe seek.
            if (cue.Start < _startTime - 0.001) return;
            // Reuses text recognised earlier, or runs OCR now; a cue with no picture yields an
            // empty string and counts as unreadable.
            var text = cue.Recognise(engine);
            if (string.IsNullOrWhiteSpace(text))
            {
                unreadable++;
                MediaLog.Write($"[live] bitmap subtitle at {cue.Start:F2}s unreadable: {cue.Attempts} frames rendered, " +
                    (cue.Best is { } best ? $"best {best.Width}x{best.Height} with {best.GlyphPixels} glyph px" : "no picture"));
                return;
            }
            // A missing end, or one not after the start, becomes max(seenUntil, start + 0.3):
            // start 10.0 with seenUntil 10.1 gives 10.3.
            var end = double.IsNaN(cue.End) || cue.End <= cue.Start
                ? Math.Max(seenUntil, cue.Start + 0.3) : cue.End;
            _onCue.Invoke(new SourceSubtitleCue(cue.Start, end, text));
            emitted++;
            if (emitted % 50 == 0)
                MediaLog.Write($"[live] bitmap subtitle reader {emitted} cues, at {cue.Start:F1}s");
        }

        /// Pumps events until `seeking` has cleared, discarding frames
        /// meanwhile.
        private void Settle(HeadlessMpv mpv)
        {
            var sw = Stopwatch.StartNew();
            // Waits up to 60 s. The 5 ms floor keeps the first check, made right after the seek
            // command, from ending the wait.
            while (!Cancelled && sw.Elapsed < TimeSpan.FromSeconds(60))
            {
                var result = mpv.Pump(0.02, out _);
                mpv.DiscardPendingFrame();
                if (result == HeadlessMpv.Pumped.Shutdown) return;
                if (mpv.GetInt("seeking", 0) == 0 && sw.Elapsed > TimeSpan.FromMilliseconds(5))
                    return;
            }
            if (!Cancelled)
                MediaLog.Write("[live] bitmap subtitle reader: seek did not settle in 60s");
        }

        private static double ReadDouble(HeadlessMpv mpv, string property)
        {
            // Missing or unparsable values become NaN, which the cue logic treats as no subtitle
            // start or no known end.
            return double.TryParse(mpv.GetString(property),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var value)
                ? value
                : double.NaN;
        }

        /// A cue stays open until a later cue or the end of the stream says it
        /// ended, and until then each new frame may offer a better rendering of
        /// it, so the picture and the time it ended at are held together.
        private sealed class PendingCue
        {
            public double Start;
            /// <summary>
            /// NaN until sub-end is read; Emit then falls back to the last seen position.
            /// </summary>
            public double End = double.NaN;
            public SubtitleOcr.Picture? Best;
            /// <summary>
            /// Null until recognition; an empty string means there was no picture to read.
            /// </summary>
            public string? Text;
            public int Attempts;
            /// <summary>
            /// Count of renderings in a row since Best last changed.
            /// </summary>
            public int Stable;

            /// True once there is a picture and StableFrames renderings in a
            /// row have not beaten it.
            public bool Settled => Best != null && Stable >= StableFrames;

            /// Brightness only decides between renderings with the same amount
            /// of glyph in them, so a fade's dark opening frame cannot outrank a
            /// brighter one that has a complete second line.
            public void Offer(SubtitleOcr.Picture picture)
            {
                // More glyph pixels always wins, and brightness only breaks ties. 500 px at peak
                // 200 loses to 500 px at peak 230, while 480 px at peak 255 loses to both and
                // raises Stable.
                if (Best == null || picture.GlyphPixels > Best.GlyphPixels
                    || (picture.GlyphPixels == Best.GlyphPixels && picture.PeakLuma > Best.PeakLuma))
                {
                    Best = picture;
                    Stable = 0;
                }
                else Stable++;
            }

            public string Recognise(SubtitleOcr.Engine engine)
            {
                // The first result is kept, so recognising in Walk and again in Emit runs OCR only
                // once.
                if (Text != null) return Text;
                var best = Best;
                Text = best != null ? engine.Recognize(best.Pixels, best.Width, best.Height) : "";
                return Text;
            }
        }
    }
}
