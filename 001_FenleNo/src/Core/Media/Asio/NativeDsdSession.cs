using System;
using System.Collections.Generic;
using System.Threading;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Asio;

/// <summary>
/// Everything a DSD-over-ASIO session owns: the device, the buffers, and a
/// <b>feeder thread of its own</b>.
///
/// The feeder reads DSD ahead of the cursor and keeps the driver's own buffer
/// topped up, so the audio callback only ever copies bytes that are already
/// in memory.
/// </summary>
public sealed class NativeDsdSession : System.IDisposable
{
    private readonly AsioDriver _driver;
    private readonly AsioDsdOutput _output;
    private readonly Action<string>? _log;
    private readonly Thread _feeder;

    // Opens the tracks that are queued or jumped to.
    private readonly Func<string, IDsdSource> _openSource;
    private IDsdSource _source;
    private IDsdSource? _next;
    private int _nextIndex;
    private byte[] _chunk = System.Array.Empty<byte>();
    private volatile bool _failed;

    // Position is reported against the current track, so it's kept as an
    // offset that resets at every boundary.
    private long _positionBase;
    private long _currentTrackBytes;

    // Anything that mutates the source from outside the feeder — seek, jump —
    // is posted here instead of touching the source directly. The feeder
    // drains it between reads, so IDsd never needs its own locking and the
    // audio callback never reenters the source mid-read.
    private readonly object _commandGate = new();
    private readonly Queue<Action> _commands = new();
    private readonly AutoResetEvent _wake = new(false);
    private volatile bool _running = true;

    public DsdRate Rate { get; }
    public int Channels { get; }
    public string DriverName { get; }

    /// <summary>Fires once when the open track has been fully written.</summary>
    public event Action? Ended;
    /// <summary>Fires when a source goes wrong and the session can't continue.</summary>
    public event Action<string>? Failed;

    private NativeDsdSession(
        AsioDriver driver, AsioDsdOutput output, IDsdSource source, string driverName,
        Func<string, IDsdSource> openSource, Action<string>? log)
    {
        _driver = driver; _output = output; _source = source;
        _openSource = openSource; _log = log;
        DriverName = driverName;
        Rate = source.Rate; Channels = source.Channels;
        _currentTrackBytes = source.TotalDsdBytes;

        // ~64 KiB of DSD per pass, rounded down to a whole frame.
        int block = Math.Max(65536 / Channels * Channels, Channels);
        _chunk = new byte[block];

        _feeder = new Thread(FeederLoop) { Name = "asio-dsd-feeder", IsBackground = true };
    }

    /// <summary>Returns null if the driver can't take the stream or a buffer won't allocate.</summary>
    public static NativeDsdSession? TryOpen(
        AsioDsdCapability capability, IDsdSource source, Func<string, IDsdSource> openSource,
        Action<string>? log, AsioDriver? adoptedDriver = null)
        => AsioApartment.Shared.Run(() => OpenOnApartment(capability, source, openSource, log, adoptedDriver));

    private static NativeDsdSession? OpenOnApartment(
        AsioDsdCapability capability, IDsdSource source, Func<string, IDsdSource> openSource,
        Action<string>? log, AsioDriver? adoptedDriver)
    {
        var driver = adoptedDriver ?? AsioDriver.TryLoad(capability.Entry, log);
        // The session owns the source from the start, so every early return disposes it.
        if (driver is null) { source.Dispose(); return null; }

        AsioDsdOutput? view = null;
        try
        {
            // A driver that refuses either step fails here rather than mid-stream.
            if (!driver.Init(AsioNative.GetDesktopWindow()))
                return Fail(driver, view, source, log, "init failed: " + driver.ErrorMessage);

            if (!driver.SetIoFormat(true))
                return Fail(driver, view, source, log, "driver refused DSD mode");

            int bitRate = DsdFormat.BitRate(source.Rate);
            // The sample rate given to the driver is the DSD bit rate, not a PCM rate.
            if (!driver.CanSampleRate(bitRate) || !driver.SetSampleRate(bitRate))
                return Fail(driver, view, source, log, "driver refused " + DsdFormat.DisplayName(source.Rate));

            // The session writes one output per source channel, so the driver needs at least that
            // many.
            if (source.Channels > capability.OutputChannels)
                return Fail(driver, view, source, log,
                    $"{source.Channels} channels but the driver has {capability.OutputChannels} outputs");

            view = new AsioDsdOutput(driver, source.Channels, log);
            if (!view.Open())
                return Fail(driver, view, source, log, "could not create buffers");

            var session = new NativeDsdSession(driver, view, source,
                capability.DriverName, openSource, log);
            // These handlers run on whatever thread the output or driver raises them on, not on
            // the caller's thread.
            view.Ended += () => session.Ended?.Invoke();
            driver.ResetRequested += () => session.Failed?.Invoke("the audio device asked for a reset");

            // Start paused and run the feeder before the device starts, so
            // nothing plays until the caller asks for it.
            session._output.IsPaused = true;
            // Runs while paused, so the feeder can fill the buffer before the device begins
            // pulling from it.
            session._feeder.Start();

            if (!view.Start())
            {
                // Stops the feeder before the output and source it reads are torn down.
                session._running = false;
                session._wake.Set();
                session._feeder.Join(1000);
                return Fail(driver, view, source, log, "driver would not start");
            }

            log?.Invoke($"[asio] native DSD started: {DsdFormat.DisplayName(source.Rate)} × {source.Channels}ch " +
                        $"via {capability.DriverName}");
            return session;
        }
        catch (Exception ex)
        {
            return Fail(driver, view, source, log, ex.Message);
        }
    }

    private static NativeDsdSession? Fail(
        AsioDriver driver, AsioDsdOutput? output, IDsdSource source, Action<string>? log, string reason)
    {
        log?.Invoke("[asio] native DSD unavailable: " + reason);
        output?.Dispose();
        driver.Dispose();
        source.Dispose();
        return null;
    }

    // ---- transport -----------------------------------------------------

    public bool IsPaused => _output.IsPaused;

    public void Play() => _output.IsPaused = false;
    public void Pause() => _output.IsPaused = true;

    private double BytesPerSecond => DsdFormat.ByteRate(Rate) * Channels;

    public double DurationSeconds =>
        _currentTrackBytes > 0 ? _currentTrackBytes / BytesPerSecond : 0;

    // Per track: the counter goes back to zero once a gapless boundary has
    // actually been played out, and is clamped to the current track's length.
    public double PositionSeconds
    {
        get
        {
            MaybeCrossBoundary();
            // Device bytes played since the last reset point. The floor of zero keeps the position
            // from going negative if the counter is read between the two exchanges that move the
            // base.
            long local = Math.Max(0, _output.BytesConsumed - Interlocked.Read(ref _consumedAtBase));
            long bytes = Interlocked.Read(ref _positionBase) + local;
            // Clamps to the track length when it is known. A zero length means unknown, and then
            // the raw count is used unclamped.
            return Math.Min(bytes, _currentTrackBytes > 0 ? _currentTrackBytes : bytes) / BytesPerSecond;
        }
    }

    /// <summary>
    /// Exposed because this is the one number that says whether the output
    /// stayed bit-perfect. An underrun injects silence, which is an error and
    /// often audible — so an occasional climb here means the feeder fell behind.
    /// </summary>
    public int Underruns => _output.Underruns;

    /// <summary>
    /// Named overrides of the position counter — the one that goes back to
    /// zero at every track boundary while the device clock never does, which
    /// is how a gapless boundary is detected at all.
    /// </summary>
    private long _consumedAtBase;
    private long _pendingBoundary = -1L;

    /// <summary>Raised when a gapless boundary is actually reached, so the UI can follow a queue it didn't observe track-by-track.</summary>
    public event Action<int>? TrackChanged;

    /// <summary>
    /// Seek never calls the source directly. It flushes the device first so
    /// no stale frames play out under the new position, then asks the feeder
    /// to do the source work it owns.
    /// </summary>
    public void SeekTo(double seconds)
    {
        long target = (long)(Math.Max(0, seconds) * BytesPerSecond);
        // Keeps the target on a frame boundary so the channels stay interleaved in order. With 2
        // channels, 1,000,001 becomes 1,000,000.
        target -= target % Channels;

        Enqueue(() =>
        {
            _output.RequestFlush();
            // A flush can be deferred to a switch-point callback the device
            // schedules on its own clock, so don't seek the source while the
            // old position might still be playing out.
            for (int spin = 0; !_output.FlushCompleted && spin < 500; spin++) Thread.Sleep(1);

            long reached = _source.SeekDsdBytes(target);
            _output.SetEndOfStream(false);
            Interlocked.Exchange(ref _positionBase, reached);
            Interlocked.Exchange(ref _consumedAtBase, _output.BytesConsumed);
            // A seek lands inside the current track, so any rollover still waiting to be counted
            // no longer applies. Dropping the staged next track keeps it from following a position
            // the user moved away from.
            _pendingBoundary = -1;
            DropQueued();
        });
    }

    /// <summary>
    /// Stages the next track to play once the current one ends. The feeder
    /// rolls into it the instant its samples run out, so nothing reopens and
    /// the device clock never restarts — which is the whole point, because
    /// DSD can't resume a <i>new</i> clock without an audible boundary.
    ///
    /// Returns false if it can't be queued; the caller then has to reopen.
    /// </summary>
    public bool TryQueueNext(string url, int index)
    {
        IDsdSource next;
        try { next = _openSource(url); }
        catch (Exception ex) { _log?.Invoke("[asio] queued track failed to open: " + ex.Message); return false; }
        // Returning null from the opener is treated the same as a failed open.
        if (next is null) return false;

        // Rolling only works when the stream shape doesn't change. A different
        // rate or channel count needs the device reconfigured, which the
        // feeder can't do mid-stream — so those cross via the normal stop and
        // reopen path instead.
        if (next.Rate != Rate || next.Channels != Channels) { next.Dispose(); return false; }

        Enqueue(() =>
        {
            DropQueued();
            _next = next; _nextIndex = index;
            // Clears an end-of-stream already signalled so the device keeps running into the
            // staged track.
            _output.SetEndOfStream(false);
        });
        return true;
    }

    /// <summary>
    /// Skips straight to a queued track instead of waiting the current one
    /// out. Flushes first — jumping is audible by design, unlike a boundary —
    /// so the new track starts from its own position rather than whatever was
    /// already buffered.
    ///
    /// Returns false if the track can't be opened or is a different shape, so
    /// the caller falls back to a full reopen.
    /// </summary>
    public bool TryJumpTo(string url, int index)
    {
        IDsdSource target;
        try { target = _openSource(url); }
        catch { return false; }
        if (target is null) return false;
        if (target.Rate != Rate || target.Channels != Channels) { target.Dispose(); return false; }

        Enqueue(() =>
        {
            _output.RequestFlush();
            for (int spin = 0; !_output.FlushCompleted && spin < 500; spin++) Thread.Sleep(1);

            DropQueued();
            _source.Dispose();
            _source = target;
            _currentTrackBytes = target.TotalDsdBytes;
            _output.SetEndOfStream(false);
            Interlocked.Exchange(ref _positionBase, 0L);
            // Makes the new track start at position zero from the device's current byte count.
            Interlocked.Exchange(ref _consumedAtBase, _output.BytesConsumed);
            _pendingBoundary = -1;
            // Raised on the feeder thread, not the caller's thread.
            TrackChanged?.Invoke(index);
        });
        return true;
    }

    private void Enqueue(Action command)
    {
        lock (_commandGate) _commands.Enqueue(command);
        _wake.Set();
    }

    private void DropQueued()
    {
        _next?.Dispose();
        _next = null;
    }

    // ---- feeder ----------------------------------------------------------

    private void FeederLoop()
    {
        bool drained = false;
        while (_running)
        {
            // Source commands run here and nowhere else, so the source has
            // exactly one thread and IDsd never needs its own lock — and seek
            // can never race the read that triggers the next track.
            while (true)
            {
                Action? command;
                lock (_commandGate)
                {
                    if (!_commands.TryDequeue(out command)) break;
                }
                // Any command may have staged a track, sought or jumped, so reading resumes even
                // after the source had been drained.
                try { command(); drained = false; }
                catch (Exception ex) { ReportFailure(ex.Message); }
            }

            // After a failure the feeder stops reading but keeps draining commands, so posted work
            // still runs and Dispose can still wake it.
            if (_failed) { _wake.WaitOne(100); continue; }

            // Ask for no more than the driver can take right now, so a full
            // buffer costs a sleep rather than a blocked driver callback.
            int want = Math.Min(_output.WriteAvailable, _chunk.Length);
            // Drops any partial frame so every write to the device covers whole frames.
            want -= want % Channels;
            // Once the end of stream has been signalled, the feeder only polls for commands until
            // a seek, queue or jump clears drained.
            if (want < Channels || drained) { _wake.WaitOne(10); continue; }

            int got;
            try { got = _source.Read(_chunk.AsSpan(0, want)); }
            catch (Exception ex) { ReportFailure(ex.Message); continue; }

            if (got > 0)
            {
                // A short read can end mid-frame. Pad it to a whole frame with
                // the DSD filler byte 0x69 so the output stays frame-aligned.
                int partial = got % Channels;
                if (partial != 0)
                {
                    // got never exceeds want, and want is a multiple of Channels. So padding
                    // up to the next frame always stays inside the chunk. With 2 channels, 4099
                    // bytes read become 4100.
                    int padded = got - partial + Channels;
                    _chunk.AsSpan(got, padded - got).Fill(0x69);
                    got = padded;
                }

                int offset = 0;
                while (offset < got && _running)
                {
                    int n = _output.Write(_chunk.AsSpan(offset, got - offset));
                    // The device has no room yet. The short wait lets the callback consume before
                    // retrying, and the loop gives up only when the session stops.
                    if (n == 0) _wake.WaitOne(5);
                    else offset += n;
                }
                continue;
            }

            // The source is exhausted. If a queued track is staged, hand it
            // over *now* — the next device buffer is a continuation of this
            // one, so the DSD clock never stops. The position counter is reset
            // only once the device has played out everything before it.
            var next = _next;
            if (next is not null)
            {
                // This is the device byte index where the next track's first byte will play:
                // everything consumed so far plus everything still queued in the driver. For
                // example, 1,000,000 consumed plus 40,000 buffered puts the boundary at 1,040,000.
                long consumed = _output.BytesConsumed + _output.BufferedBytes;
                _source.Dispose();
                _source = next;
                _next = null;
                _currentTrackBytes = next.TotalDsdBytes;

                // Position counting continues from the next track, measured
                // from the exact device sample where it begins.
                Interlocked.Exchange(ref _pendingBoundary, consumed);

                _log?.Invoke("[asio] rolled into queued track without reopening the stream");
                continue;
            }

            // Reached only when the source returned nothing and no track is staged.
            _output.SetEndOfStream(true);
            drained = true;
        }
    }

    /// <summary>
    /// Fires the counter rollover once the device has actually consumed every
    /// sample of the track that just ended — not when the source ran dry, which
    /// is ahead of it by the whole buffer. Checked lazily rather than from the
    /// feeder loop, because position is polled off-thread by the UI anyway and
    /// the feeder has nothing to gain from waiting on the device.
    /// </summary>
    private void MaybeCrossBoundary()
    {
        long boundary = Interlocked.Read(ref _pendingBoundary);
        if (boundary < 0 || _output.BytesConsumed < boundary) return;
        // Only the caller that swaps the pending boundary back to -1 fires the rollover. A UI poll
        // and any other reader racing past the boundary therefore raise TrackChanged once, not
        // twice.
        if (Interlocked.CompareExchange(ref _pendingBoundary, -1, boundary) != boundary) return;

        Interlocked.Exchange(ref _positionBase, 0L);
        Interlocked.Exchange(ref _consumedAtBase, boundary);
        TrackChanged?.Invoke(_nextIndex);
    }

    private void ReportFailure(string message)
    {
        // Only the first failure is logged and raised. Later errors from the same dead source are
        // ignored.
        if (_failed) return;
        _failed = true;
        // Lets the device play out what is buffered and then report the end instead of
        // underrunning.
        _output.SetEndOfStream(true);
        _log?.Invoke("[asio] source failed: " + message);
        Failed?.Invoke(message);
    }

    public void Dispose()
    {
        _running = false;
        _wake.Set();
        // A seek or chunk read can be in flight, so give the feeder a moment
        // to finish and notice rather than tearing the source out from under it.
        if (_feeder.IsAlive && !_feeder.Join(1000))
            _log?.Invoke("[asio] feeder did not stop in time");

        // Tears down the output and driver on the same apartment thread that opened them.
        AsioApartment.Shared.Run(() => { _output.Dispose(); _driver.Dispose(); });
        // The source is disposed only after the feeder has been asked to stop and given time to
        // finish its current read.
        _source.Dispose();
        DropQueued();
        _wake.Dispose();
    }
}
