using System;
using System.Diagnostics;
using System.Threading;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Live.Producers
{
    /// Every subtitle cue by libmpv's own reading: load the file muted and
    /// paused, seek to the start, then `sub-seek 1` for each following cue
    /// until the index stops advancing. Each seek is waited out by pumping
    /// events until `seeking` has cleared.
    internal sealed class MpvSubtitleCueReader : ISubtitleCueReader
    {
        private static readonly TimeSpan SeekTimeout = TimeSpan.FromSeconds(8);
        /// <summary>
        /// This counts probes, not emitted cues, so sub-seeks onto empty cues also use up the
        /// ceiling.
        /// </summary>
        private const int MaxCues = 20000;

        private readonly string _url;
        private readonly int _subtitleTrackId;
        private readonly string? _externalSubtitleUrl;
        private readonly double _startTime;
        private readonly double _untilPts;
        private readonly Func<double>? _playheadCap;
        private readonly Action<SourceSubtitleCue> _onCue;
        private readonly Action<double, bool> _onFinished;
        private readonly CancellationTokenSource _cts = new();
        private Thread? _thread;

        /// <param name="subtitleTrackId">mpv's sid for the track; 0 leaves the
        /// choice to mpv</param>
        /// <param name="externalSubtitleUrl">a subtitle URL mpv opens through
        /// sub-files; its external track is then selected</param>
        /// <param name="untilPts">stop once a cue starts at or past this
        /// position</param>
        /// <param name="playheadCap">when supplied, the reader waits before the
        /// next sub-seek while the last cue read is past this position</param>
        public MpvSubtitleCueReader(string url, int subtitleTrackId, string? externalSubtitleUrl,
            double startTime, double untilPts, Func<double>? playheadCap,
            Action<SourceSubtitleCue> onCue, Action<double, bool> onFinished)
        {
            _url = url;
            _subtitleTrackId = subtitleTrackId;
            _externalSubtitleUrl = externalSubtitleUrl;
            _startTime = startTime;
            _untilPts = untilPts;
            _playheadCap = playheadCap;
            _onCue = onCue;
            _onFinished = onFinished;
        }

        public void Start()
        {
            _thread = new Thread(Run)
            {
                IsBackground = true,
                Name = "live-subtitle-read",
                Priority = ThreadPriority.BelowNormal
            };
            _thread.Start();
        }

        public void Stop()
        {
            // Cancel may throw once the source has been disposed. Stop never waits for the thread.
            try { _cts.Cancel(); } catch { }
        }

        private bool Cancelled => _cts.IsCancellationRequested;

        private void Run()
        {
            var reached = _startTime;
            var hitEof = false;
            try
            {
                var options = HeadlessMpv.BaseOptions();
                options.AddRange(new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("ao", "null"),
                    // Untimed null audio, so an audio track does not pace the reads.
                    new System.Collections.Generic.KeyValuePair<string, string>("ao-null-untimed", "yes"),
                    new System.Collections.Generic.KeyValuePair<string, string>("pause", "yes"),
                    new System.Collections.Generic.KeyValuePair<string, string>("keep-open", "always"),
                    new System.Collections.Generic.KeyValuePair<string, string>("sub-visibility", "yes"),
                    new System.Collections.Generic.KeyValuePair<string, string>("sub-auto", "no"),
                    // sub-seek finds only cues already demuxed; mpv caches network streams on its
                    // own but reads a local file just a second ahead, so the walk stopped at the
                    // first longer gap between cues.
                    new System.Collections.Generic.KeyValuePair<string, string>("cache", "yes"),
                });
                if (!string.IsNullOrEmpty(_externalSubtitleUrl))
                    options.Add(new("sub-files", _externalSubtitleUrl));
                else if (_subtitleTrackId > 0)
                    options.Add(new("sid", _subtitleTrackId.ToString()));

                using var mpv = new HeadlessMpv(options);
                if (!mpv.LoadFile(_url))
                {
                    MediaLog.Write("[live] subtitle reader: loadfile rejected");
                    ReportFinished(_startTime, hitEof: false);
                    return;
                }
                if (!WaitForLoad(mpv))
                {
                    MediaLog.Write("[live] subtitle reader: file never loaded");
                    ReportFinished(_startTime, hitEof: false);
                    return;
                }

                // With sub-files the external track is selected by its id, which follows the
                // embedded ones; the caller's subtitleTrackId is not used in that mode.
                if (!string.IsNullOrEmpty(_externalSubtitleUrl))
                {
                    var externalSid = mpv.ExternalTrackId("sub");
                    if (externalSid > 0)
                        mpv.Command("set", "sid", externalSid.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                var duration = mpv.GetDouble("duration", 0);
                // If Walk throws, reached stays at the start time.
                reached = Walk(mpv, ref hitEof, duration);
            }
            catch (Exception ex)
            {
                MediaLog.Write("[live] subtitle reader failed: " + ex.Message);
                if (!Cancelled)
                    Thread.Sleep(2000);
            }
            // This reports after an exception as well. The early returns have already reported on
            // their own.
            ReportFinished(reached, hitEof);
        }

        private void ReportFinished(double reached, bool hitEof)
        {
            if (!Cancelled)
                _onFinished.Invoke(reached, hitEof);
        }

        private bool WaitForLoad(HeadlessMpv mpv)
        {
            var sw = Stopwatch.StartNew();
            while (!Cancelled && sw.Elapsed < TimeSpan.FromSeconds(60))
            {
                var result = mpv.Pump(0.2, out _);
                if (result == HeadlessMpv.Pumped.FileLoaded) return true;
                if (result == HeadlessMpv.Pumped.EndOfFile || result == HeadlessMpv.Pumped.Shutdown) return false;
            }
            return false;
        }

        private double Walk(HeadlessMpv mpv, ref bool hitEof, double duration)
        {
            // The exact seek lands just before the start, 0.05 s early, so a cue starting
            // right at _startTime is still the next one sub-seek finds. It is made at the very
            // start too: sub-seek finds only cues handed to the subtitle decoder, and right after
            // loading mpv may not have handed it the first one yet.
            mpv.Command("seek", HeadlessMpv.Num(Math.Max(0, _startTime - 0.05)),
                "absolute", "exact");
            Settle(mpv);

            double last = _startTime;
            // Negative infinity lets the first cue through at any start time.
            double lastKey = double.NegativeInfinity;
            var emitted = 0;
            var probes = 0;
            var reason = "cancelled";
            var capWaits = 0;

            while (probes < MaxCues && !Cancelled)
            {
                // Never read past the playhead.
                var cap = _playheadCap;
                if (cap != null)
                {
                    var capWatch = Stopwatch.StartNew();
                    // last is the start of the last cue read. The reader waits while it lies ahead
                    // of the viewer's playhead.
                    while (last > cap() && !Cancelled)
                    {
                        Thread.Sleep(250);
                        if (capWatch.Elapsed > TimeSpan.FromSeconds(20))
                        {
                            capWaits++;
                            if (capWaits % 3 == 1)
                                MediaLog.Write($"[live] subtitle reader waiting on playhead cap at {last:F1}s " +
                                    $"(cap {_playheadCap?.Invoke():F1})");
                            capWatch.Restart();
                        }
                    }
                }
                if (Cancelled) break;

                if (!mpv.Command("sub-seek", "1"))
                {
                    reason = "sub-seek command failed";
                    break;
                }
                // A seek that times out still counts as settled, and the reader goes on with
                // whatever sub-start reads.
                if (!Settle(mpv)) { reason = "mpv shut down mid-seek"; break; }
                var target = ReadDouble(mpv, "sub-start");
                var start = target;
                if (double.IsNaN(target))
                {
                    reason = "sub-start unreadable";
                    break;
                }
                // sub-seek stays on the last cue at the end of the track, so a start that does not
                // move is taken as the end of the file.
                if (target <= lastKey + 0.0005)
                {
                    hitEof = true;
                    reason = $"index did not advance past {target:F1}s";
                    break;
                }
                lastKey = target;

                // A cue at or past untilPts is not emitted. Its start is returned as the position
                // reached.
                if (target >= _untilPts)
                {
                    MediaLog.Write($"[live] subtitle reader: {emitted} cues over [{_startTime:F1}, {last:F1}], " +
                        $"reached covered span at {target:F1}s");
                    return target;
                }

                var end = ReadDouble(mpv, "sub-end");
                if (double.IsNaN(end) || end <= start)
                    end = start + 2;
                var raw = (mpv.GetString("sub-text") ?? "").Trim();

                // last moves even for empty cues, so the position reached and the cap check follow
                // every probe.
                last = start;
                if (raw.Length > 0)
                {
                    _onCue.Invoke(new SourceSubtitleCue(start, end, raw));
                    emitted++;
                    if (emitted % 50 == 0)
                        MediaLog.Write($"[live] subtitle reader {emitted} cues, at {start:F1}s");
                }
                probes++;
            }

            if (probes >= MaxCues) reason = $"hit the {MaxCues}-cue ceiling";
            MediaLog.Write($"[live] subtitle reader: {emitted} cues over [{_startTime:F1}, {last:F1}] " +
                $"eof={hitEof} exit={reason}");
            // At the end of the file the reader reports at least the full duration.
            if (hitEof && duration > 0)
                return Math.Max(last, duration);
            return last;
        }

        /// Pumps events until the pending seek completes. False when mpv shut
        /// down instead.
        private bool Settle(HeadlessMpv mpv)
        {
            var sw = Stopwatch.StartNew();
            while (!Cancelled && sw.Elapsed < SeekTimeout)
            {
                if (mpv.Pump(0.02, out _) == HeadlessMpv.Pumped.Shutdown) return false;
                // The 5 ms floor lets the seek register before "seeking" is read as 0.
                if (mpv.GetInt("seeking", 0) == 0 && sw.Elapsed > TimeSpan.FromMilliseconds(5))
                    return true;
            }
            if (!Cancelled)
                MediaLog.Write($"[live] subtitle reader: seek did not settle in {SeekTimeout.TotalSeconds:F0}s");
            // A timeout returns true so the walk goes on, while cancellation returns false.
            return !Cancelled;
        }

        private static double ReadDouble(HeadlessMpv mpv, string property)
        {
            return double.TryParse(mpv.GetString(property),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var value)
                ? value
                : double.NaN;
        }
    }
}
