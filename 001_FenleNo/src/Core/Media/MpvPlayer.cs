using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Sacd;
using FenleNo.Core.Native;
using Microsoft.UI.Dispatching;

namespace FenleNo.Core.Media;

/// <summary>One mpv observed-property change, already decoded to its managed type.</summary>
public readonly record struct MpvPropertyChange(string Name, object? Value)
{
    /// <summary>
    /// The As* readers never convert between types: a long value read with AsDouble returns the
    /// fallback.
    /// </summary>
    public bool AsBool(bool fallback = false) => Value is bool b ? b : fallback;
    public long AsLong(long fallback = 0) => Value is long l ? l : fallback;
    public double AsDouble(double fallback = 0) => Value is double d ? d : fallback;
    public string? AsString() => Value as string;
}

/// <summary>
/// Handle on a libmpv core.
/// <para>
/// Threading: <see cref="Dispose"/> flips the stopping flag, wakes the dedicated
/// event-pump thread and joins it BEFORE <c>mpv_terminate_destroy</c>. Observable events
/// surface on the caller-supplied dispatcher queue.
/// </para>
/// </summary>
public sealed class MpvPlayer : IDisposable
{
    private readonly DispatcherQueue _dispatcher;
    private readonly object _gate = new();
    /// <summary>
    /// Zero means not yet created or already disposed. Methods copy it into a local first, so one
    /// check and one native call see the same handle even if Dispose clears the field in between.
    /// </summary>
    private nint _ctx;
    private Thread? _pump;
    /// <summary>
    /// Written by Dispose and read by the pump thread and by dispatcher callbacks, so it must be
    /// volatile.
    /// </summary>
    private volatile bool _stopping;

    /// <summary>
    /// Every observation shares this one reply tag, so changes are told apart only by property
    /// name.
    /// </summary>
    private const ulong ObserveTag = 1;
    /// <summary>
    /// Frame width in pixels above which subtitle grabs sample every second pixel in both
    /// directions.
    /// </summary>
    private const int SubtitleGrabHalveAbove = 2400;
    /// <summary>
    /// Minimum per-channel difference (0–255) between the video and subtitle frames for a pixel to
    /// count as ink.
    /// </summary>
    private const int SubtitleInk = 48;
    /// <summary>
    /// Largest per-channel change between the two video grabs that still counts as a still picture.
    /// </summary>
    private const int SubtitleStill = 24;
    /// <summary>
    /// The brightest channel of an ink pixel in the subtitle frame must reach this value.
    /// </summary>
    private const int SubtitleFill = 128;
    /// <summary>
    /// Inked pixels a row needs before it can start or extend a text band.
    /// </summary>
    private const int SubtitleRowInk = 3;
    /// <summary>
    /// Uninked rows a band may contain before it ends.
    /// </summary>
    private const int SubtitleLineGap = 40;
    /// <summary>
    /// Inked neighbours, out of eight, a pixel needs to survive speck removal.
    /// </summary>
    private const int SubtitleNeighbours = 2;

    /// <summary>
    /// Binds the player to the dispatcher queue its events are posted to.
    /// </summary>
    public MpvPlayer(DispatcherQueue dispatcher)
    {
        _dispatcher = dispatcher;
    }

    /// <summary>True until <see cref="Dispose"/> starts tearing the handle down.</summary>
    public bool IsAlive => _ctx != nint.Zero && !_stopping;

    // Events from the event-pump thread are posted to the dispatcher queue. Once Dispose
    // has started, nothing further is delivered: an event already handed to the
    // dispatcher is dropped by the check inside Post().
    public event EventHandler<MpvPropertyChange>? PropertyChanged;
    public event EventHandler? FileLoaded;
    public event EventHandler<MpvEndFile>? EndFile;
    public event EventHandler? PlaybackRestart;
    public event EventHandler? Shutdown;
    public event EventHandler<string>? LogMessage;
    public event EventHandler<string[]>? ClientMessage;

    /// <summary>
    /// Creates the mpv core with the given options applied (in order, before
    /// <c>mpv_initialize</c>).
    /// </summary>
    public void Create(IReadOnlyList<KeyValuePair<string, string>> options)
    {
        if (_ctx != nint.Zero)
            throw new InvalidOperationException("mpv already created");

        nint ctx;
        try
        {
            ctx = MpvNative.mpv_create();
        }
        catch (DllNotFoundException ex)
        {
            // A missing native library surfaces as the same exception type as a failed create.
            throw new InvalidOperationException(
                "libmpv-2.dll is missing from the application folder.", ex);
        }

        if (ctx == nint.Zero)
            throw new InvalidOperationException("mpv_create failed");

        _ctx = ctx;

        // Rejected options are logged and skipped, not fatal. This log fires on the calling
        // thread, not through the dispatcher.
        foreach (var (name, value) in options)
        {
            var rc = MpvNative.mpv_set_option_string(ctx, name, value);
            if (rc < 0)
                LogMessage?.Invoke(this, $"mpv option {name}={value}: {MpvNative.ErrorString(rc)}");
        }
    }

    /// <summary>Finishes mpv_initialize and starts the event pump.</summary>
    /// <remarks>
    /// Throws if mpv_initialize fails.
    /// </remarks>
    public void Initialize()
    {
        // Must follow Create. On failure it throws, and the event pump is never started.
        Check(MpvNative.mpv_initialize(_ctx), nameof(MpvNative.mpv_initialize));

        // In verbose mode ask for the full stream; otherwise warnings and above.
        MpvNative.mpv_request_log_messages(_ctx, MediaLog.VerboseMpv ? "v" : "warn");

        // A background thread, so it cannot keep the process alive.
        _pump = new Thread(Pump) { IsBackground = true, Name = "mpv-events" };
        _pump.Start();
    }

    public void Dispose()
    {
        nint ctx;
        lock (_gate)
        {
            // A second Dispose is a no-op. The handle is cleared and the flag set under the lock
            // before the wakeup, so the woken pump sees them.
            if (_ctx == nint.Zero) return;
            ctx = _ctx;
            _ctx = nint.Zero;
            _stopping = true;
        }

        // Wake the pump out of its blocking mpv_wait_event, let it observe the flag and
        // exit, and join BEFORE mpv_terminate_destroy. The join waits at most two seconds.
        MpvNative.mpv_wakeup(ctx);
        var pump = _pump;
        // _pump is null if Initialize never ran. After a timed-out join the handle is destroyed
        // anyway.
        if (pump is not null && pump.IsAlive && !pump.Join(TimeSpan.FromSeconds(2)))
            LogMessage?.Invoke(this, "mpv event pump did not exit; destroying anyway");

        MpvNative.TerminateDestroy(ctx);
    }

    /// <summary>Sends an mpv command.</summary>
    public bool Command(params string[] args)
    {
        var ctx = _ctx;
        if (ctx == nint.Zero) return false;

        var rc = MpvNative.Command(ctx, args);
        if (rc < 0)
            LogMessage?.Invoke(this, $"mpv {string.Join(' ', args)}: {MpvNative.ErrorString(rc)}");
        // Negative mpv codes are errors. They are logged with their text and reported as false.
        return rc >= 0;
    }

    /// <summary>
    /// Routes <c>sacd://</c> URLs through the in-process demuxer; see
    /// <see cref="Sacd.SacdProtocol"/>.
    /// </summary>
    public void RegisterSacdProtocol()
    {
        if (_ctx != nint.Zero)
            Sacd.SacdProtocol.Register(_ctx);
    }

    /// <summary>
    /// Routes <c>dsf://</c> and <c>dop://</c> URLs through the in-process DSD readers; see
    /// <see cref="DsfProtocol"/> and <see cref="DopProtocol"/>.
    /// </summary>
    public void RegisterDsdProtocols()
    {
        if (_ctx == nint.Zero)
            return;

        DopProtocol.Register(_ctx);
        DsfProtocol.Register(_ctx);
    }

    /// <summary>
    /// Routes <c>bluray://</c> URLs through the in-process libbluray reader; see
    /// <see cref="Bluray.BlurayProtocol"/>.
    /// </summary>
    public void RegisterBlurayProtocol()
    {
        if (_ctx != nint.Zero)
            Bluray.BlurayProtocol.Register(_ctx);
    }

    /// <summary>Routes <c>blurayhdmv://</c> URLs through the in-process menu renderer.</summary>
    public void RegisterBlurayMenuProtocol()
    {
        if (_ctx != nint.Zero)
            Bluray.BlurayMenuProtocol.Register(_ctx);
    }

    /// <summary>
    /// "replace" stops the current file and plays this one. "append" adds it to the end of the
    /// playlist.
    /// </summary>
    public bool LoadFile(string url) => Command("loadfile", url, "replace");
    public bool AppendFile(string url) => Command("loadfile", url, "append");

    /// <summary>Seek by <paramref name="seconds"/>, absolute or relative; <paramref name="exact"/>
    /// asks for the exact frame (true) or the nearest keyframe (false) instead of mpv's default.</summary>
    public bool Seek(double seconds, bool relative = false, bool? exact = null)
        => Command("seek",
            seconds.ToString("R", CultureInfo.InvariantCulture),
            (relative ? "relative" : "absolute") + exact switch { true => "+exact", false => "+keyframes", null => "" });

    public void SetString(string name, string value)
    {
        var ctx = _ctx;
        if (ctx != nint.Zero)
            MpvNative.mpv_set_property_string(ctx, name, value);
    }

    public void SetFlag(string name, bool value)
    {
        var ctx = _ctx;
        if (ctx == nint.Zero) return;
        // mpv flags are 0 or 1.
        long flag = value ? 1 : 0;
        MpvNative.mpv_set_property(ctx, name, MpvNative.MpvFormat.Flag, ref flag);
    }

    public void SetInt(string name, long value)
    {
        var ctx = _ctx;
        if (ctx == nint.Zero) return;
        MpvNative.mpv_set_property(ctx, name, MpvNative.MpvFormat.Int64, ref value);
    }

    public void SetDouble(string name, double value)
    {
        var ctx = _ctx;
        if (ctx == nint.Zero) return;
        MpvNative.mpv_set_property(ctx, name, MpvNative.MpvFormat.Double, ref value);
    }

    public string? GetString(string name)
    {
        var ctx = _ctx;
        return ctx == nint.Zero ? null : MpvNative.GetPropertyString(ctx, name);
    }

    public bool GetFlag(string name, bool fallback = false)
    {
        var ctx = _ctx;
        if (ctx == nint.Zero) return fallback;
        // A read error and a missing handle both yield the fallback, indistinguishable from a real
        // value equal to it.
        return MpvNative.mpv_get_property(ctx, name, MpvNative.MpvFormat.Flag, out long value) < 0
            ? fallback
            : value != 0;
    }

    public long GetInt(string name, long fallback = 0)
    {
        var ctx = _ctx;
        if (ctx == nint.Zero) return fallback;
        return MpvNative.mpv_get_property(ctx, name, MpvNative.MpvFormat.Int64, out long value) < 0
            ? fallback
            : value;
    }

    public double GetDouble(string name, double fallback = 0)
    {
        var ctx = _ctx;
        if (ctx == nint.Zero) return fallback;
        return MpvNative.mpv_get_property(ctx, name, MpvNative.MpvFormat.Double, out double value) < 0
            ? fallback
            : value;
    }

    /// <summary>
    /// The picture's actual rectangle inside the frame, found from pixel content.
    /// </summary>
    /// <remarks>
    /// The picture is everything in the frame that is not the surrounding black: lit rows
    /// and columns are those whose sampled brightness averages above
    /// <paramref name="blackLevel"/>. A frame holding no lit row returns null.
    /// </remarks>
    public (int Width, int Height, int X, int Y)? MeasurePictureBounds(int blackLevel, out string? error)
    {
        var ctx = _ctx;
        error = null;
        if (ctx == nint.Zero) return null;

        (int Width, int Height, int X, int Y)? bounds = null;
        // A failed grab sets error and returns null. A successful grab with no lit row returns
        // null with error still null.
        var rc = MpvNative.WithRawVideoFrame(ctx, frame => bounds = FindLitRectangle(frame, blackLevel), "video");
        if (rc < 0) error = MpvNative.ErrorString(rc);
        return bounds;
    }

    /// <summary>
    /// Lit rows and columns of one frame's picture.
    /// </summary>
    /// <remarks>
    /// Samples every fourth pixel along a row or column rather than all of them.
    /// </remarks>
    private static unsafe (int Width, int Height, int X, int Y)? FindLitRectangle(
        MpvNative.RawFrame frame, int blackLevel)
    {
        var pixels = (byte*)frame.Pixels;
        int width = frame.Width, height = frame.Height, stride = frame.Stride;

        bool RowLit(int y)
        {
            // The long casts keep byte offsets from overflowing int on large frames. Pixels are
            // four bytes each.
            var row = pixels + (long)y * stride;
            long total = 0;
            int samples = 0;
            for (int x = 0; x < width; x += 4)
            {
                total += Brightness(row + (long)x * 4);
                samples++;
            }
            // Sum against blackLevel × samples means average above blackLevel, without division.
            // Example: 1920 wide gives 480 samples; with blackLevel 16 the row is lit when total >
            // 7680.
            return samples > 0 && total > (long)blackLevel * samples;
        }

        bool ColumnLit(int x)
        {
            long total = 0;
            int samples = 0;
            for (int y = 0; y < height; y += 4)
            {
                total += Brightness(pixels + (long)y * stride + (long)x * 4);
                samples++;
            }
            return samples > 0 && total > (long)blackLevel * samples;
        }

        int top = 0;
        while (top < height && !RowLit(top)) top++;
        if (top == height) return null;

        // The scan stops at top, which is known lit, so the height is at least 1.
        int bottom = height - 1;
        while (bottom > top && !RowLit(bottom)) bottom--;

        int left = 0;
        while (left < width && !ColumnLit(left)) left++;

        int right = width - 1;
        while (right > left && !ColumnLit(right)) right--;

        // Bounds are inclusive. Example: left 240, right 1679 gives width 1440.
        return (right - left + 1, bottom - top + 1, left, top);
    }

    /// <summary>
    /// The value of one pixel's brightest channel.
    /// </summary>
    internal static unsafe int Brightness(byte* pixel)
        => Math.Max(*pixel, Math.Max(pixel[1], pixel[2]));

    /// <summary>
    /// The last frame's picture with the subtitle isolated from the picture under it — or
    /// null when mpv has nothing to grab.
    /// </summary>
    /// <remarks>
    /// Grabs the video frame, the frame with subtitles drawn, and the video frame again.
    /// A pixel is kept when the video stayed still between the two video grabs while the
    /// subtitle frame differs from it and is bright enough to be ink.
    /// </remarks>
    public SubtitleGrab? GrabSubtitleOverBlack()
    {
        var ctx = _ctx;
        if (ctx == nint.Zero) return null;

        byte[]? before = null, drawn = null, cut = null;
        int w = 0, h = 0, step = 1;
        // The first grab fixes w, h and step. Later grabs reuse them, and a size change between
        // grabs makes the whole result null.
        if (MpvNative.WithRawVideoFrame(ctx, f => before = Sample(f, out w, out h, out step), "video") < 0 || before is null)
            return null;

        // The subtitle grab sits between two video grabs, so picture motion during it shows up as
        // a difference between the video grabs.
        if (MpvNative.WithRawVideoFrame(ctx, f => drawn = SampleLike(f, w, h, step), "subtitles") < 0 || drawn is null)
            return null;

        if (MpvNative.WithRawVideoFrame(ctx, f => cut = CutSubtitle(f, before, drawn, w, h, step), "video") < 0 || cut is null)
            return null;

        // Rows are packed, hence stride w × 4. Specks are dropped first so stray pixels don't
        // inflate row counts during band selection.
        return new SubtitleGrab(KeepTextBand(DropSpecks(cut, w, h), w, h), w, h, w * 4);
    }

    /// <summary>
    /// Keeps the band of rows that holds the most ink and clears every other row.
    /// </summary>
    /// <remarks>
    /// A row counts as inked when it holds at least <see cref="SubtitleRowInk"/> inked
    /// pixels; a band ends after more than <see cref="SubtitleLineGap"/> rows without ink.
    /// </remarks>
    private static byte[] KeepTextBand(byte[] cut, int w, int h)
    {
        var rows = new int[h];
        for (int y = 0; y < h; y++)
        {
            int p = y * w * 4;
            for (int x = 0; x < w; x++, p += 4)
                if ((cut[p] | cut[p + 1] | cut[p + 2]) != 0) rows[y]++;
        }

        int bestTop = -1, bestBottom = -1;
        long best = 0;
        for (int y = 0; y < h;)
        {
            // A row below the threshold never starts a band.
            if (rows[y] < SubtitleRowInk) { y++; continue; }
            int runTop = y, runBottom = y, uninkedRows = 0;
            long ink = 0;
            // The band ends once uninkedRows exceeds the gap, i.e. after SubtitleLineGap + 1 consecutive
            // uninked rows. Those rows are consumed, not rescanned.
            for (; y < h && uninkedRows <= SubtitleLineGap; y++)
            {
                if (rows[y] >= SubtitleRowInk) { runBottom = y; uninkedRows = 0; ink += rows[y]; }
                else uninkedRows++;
            }
            // Strict comparison: on equal ink the earlier band wins.
            if (ink > best) { best = ink; bestTop = runTop; bestBottom = runBottom; }
        }
        // No row reached the threshold, so the cut is returned untouched.
        if (bestTop < 0) return cut;

        // Clears in place. Example: h = 1080 and band 900–980 clears rows 0–899 and 981–1079.
        Array.Clear(cut, 0, bestTop * w * 4);
        Array.Clear(cut, (bestBottom + 1) * w * 4, (h - bestBottom - 1) * w * 4);
        return cut;
    }

    /// <summary>
    /// Samples one frame, at every second pixel once it is wider than
    /// <see cref="SubtitleGrabHalveAbove"/>.
    /// </summary>
    private static byte[]? Sample(MpvNative.RawFrame f, out int w, out int h, out int step)
    {
        // Example: 3840 × 2160 gives step 2 and 1920 × 1080; a 1920-wide frame keeps step 1. With
        // step 2 an odd last row or column is dropped.
        step = f.Width > SubtitleGrabHalveAbove ? 2 : 1;
        w = f.Width / step;
        h = f.Height / step;
        return SampleLike(f, w, h, step);
    }

    /// <summary>
    /// Copies one frame in the geometry an earlier grab picked, or <c>null</c> when the two
    /// frames disagree.
    /// </summary>
    private static byte[]? SampleLike(MpvNative.RawFrame f, int w, int h, int step)
    {
        // Compared after the same integer division, so both frames must reduce to the same sampled
        // size.
        if (f.Width / step != w || f.Height / step != h) return null;

        var px = new byte[w * h * 4];
        unsafe
        {
            var src = (byte*)f.Pixels;
            for (int y = 0; y < h; y++)
            {
                // Multiplying by step picks every step-th source row; x × step does the same for
                // columns.
                var row = src + (long)y * step * f.Stride;
                int o = y * w * 4;
                for (int x = 0; x < w; x++)
                {
                    var p = row + x * step * 4;
                    // Only the first three bytes are copied; the fourth is always zero.
                    px[o++] = p[0]; px[o++] = p[1]; px[o++] = p[2]; px[o++] = 0;
                }
            }
        }
        return px;
    }

    /// <summary>
    /// Copies one grab's subtitle-only pixels and leaves every other pixel at zero.
    /// </summary>
    private static unsafe byte[]? CutSubtitle(MpvNative.RawFrame after, byte[] before, byte[] drawn, int w, int h, int step)
    {
        static int Apart(int b0, int g0, int r0, int b1, int g1, int r1)
            => Math.Max(Math.Abs(b0 - b1), Math.Max(Math.Abs(g0 - g1), Math.Abs(r0 - r1)));

        if (after.Width / step != w || after.Height / step != h) return null;
        // Pixels that fail the test stay zero, which later stages treat as no ink.
        var px = new byte[w * h * 4];
        var src = (byte*)after.Pixels;
        for (int y = 0; y < h; y++)
        {
            var row = src + (long)y * step * after.Stride;
            int o = y * w * 4;
            for (int x = 0; x < w; x++, o += 4)
            {
                byte* p = row + x * step * 4;
                // Kept only if the video held still (before vs after), the subtitle changed the
                // pixel (before vs drawn), and the drawn pixel is bright.
                if (Apart(before[o], before[o + 1], before[o + 2], *p, p[1], p[2]) <= SubtitleStill
                    && Apart(before[o], before[o + 1], before[o + 2], drawn[o], drawn[o + 1], drawn[o + 2]) >= SubtitleInk
                    && Math.Max(drawn[o], Math.Max(drawn[o + 1], drawn[o + 2])) >= SubtitleFill)
                {
                    // The subtitle frame's own colour.
                    px[o] = drawn[o]; px[o + 1] = drawn[o + 1]; px[o + 2] = drawn[o + 2];
                }
            }
        }
        return px;
    }

    /// <summary>
    /// Turns specks back into blank.
    /// </summary>
    /// <remarks>
    /// An inked pixel is kept only when at least <see cref="SubtitleNeighbours"/> of its
    /// eight neighbours are inked; the outermost rows and columns are cleared.
    /// </remarks>
    private static byte[] DropSpecks(byte[] cut, int w, int h)
    {
        // A pixel is inked when any of its three channels is nonzero.
        var ink = new bool[w * h];
        for (int i = 0, p = 0; i < ink.Length; i++, p += 4)
            ink[i] = (cut[p] | cut[p + 1] | cut[p + 2]) != 0;

        var kept = new byte[cut.Length];
        // Skipping the border keeps every neighbour index in range. The fresh array leaves the
        // border zero, and frames under 3 pixels in either direction come out blank.
        for (int y = 1; y < h - 1; y++)
            for (int x = 1; x < w - 1; x++)
            {
                int i = y * w + x;
                if (!ink[i]) continue;
                int inkedNeighbours = 0;
                // dy steps a whole row (w entries), dx one pixel, giving the eight neighbours.
                for (int dy = -w; dy <= w; dy += w)
                    for (int dx = -1; dx <= 1; dx++)
                        if ((dx | dy) != 0 && ink[i + dy + dx]) inkedNeighbours++;
                if (inkedNeighbours >= SubtitleNeighbours) { int p = i * 4; kept[p] = cut[p]; kept[p + 1] = cut[p + 1]; kept[p + 2] = cut[p + 2]; }
            }
        return kept;
    }

    /// <summary>A subtitle grab: four bytes per pixel at the sampled size.</summary>
    public sealed record SubtitleGrab(byte[] Pixels, int Width, int Height, int Stride);

    public void Observe(string name, MpvNative.MpvFormat format)
    {
        var ctx = _ctx;
        if (ctx != nint.Zero)
            MpvNative.mpv_observe_property(ctx, ObserveTag, name, format);
    }

    // ------------------------------------------------------------------
    // Event pump (dedicated thread)
    // ------------------------------------------------------------------

    private void Pump()
    {
        while (true)
        {
            var ctx = _ctx;
            if (ctx == nint.Zero || _stopping)
                return;

            // A timeout of -1 blocks until an event arrives or mpv_wakeup is called.
            var evtPtr = MpvNative.mpv_wait_event(ctx, -1);
            if (evtPtr == nint.Zero) continue;
            // Checked again after waking, because Dispose sets the flag just before mpv_wakeup.
            if (_stopping) return;

            var evt = Marshal.PtrToStructure<MpvNative.MpvEvent>(evtPtr);
            switch (evt.EventId)
            {
                case MpvNative.MpvEventId.None:
                    continue;

                case MpvNative.MpvEventId.Shutdown:
                    Post(() => Shutdown?.Invoke(this, EventArgs.Empty));
                    return; // Dispose calls mpv_terminate_destroy; nothing legal to wait on.

                case MpvNative.MpvEventId.FileLoaded:
                    Post(() => FileLoaded?.Invoke(this, EventArgs.Empty));
                    break;

                case MpvNative.MpvEventId.EndFile:
                    // A missing payload yields the default reason and error.
                    var end = evt.Data != nint.Zero
                        ? Marshal.PtrToStructure<MpvNative.MpvEventEndFile>(evt.Data)
                        : default;
                    var ef = new MpvEndFile(end.Reason, end.Error);
                    Post(() => EndFile?.Invoke(this, ef));
                    break;

                case MpvNative.MpvEventId.PlaybackRestart:
                    Post(() => PlaybackRestart?.Invoke(this, EventArgs.Empty));
                    break;

                case MpvNative.MpvEventId.PropertyChange:
                    // Properties without data are posted with a null Value.
                    if (evt.Data != nint.Zero && ReadPropertyChange(evt.Data) is { } prop)
                        Post(() => PropertyChanged?.Invoke(this, prop));
                    break;

                case MpvNative.MpvEventId.LogMessage:
                    if (evt.Data == nint.Zero) continue;
                    var log = Marshal.PtrToStructure<MpvNative.MpvEventLogMessage>(evt.Data);
                    var text = $"{Marshal.PtrToStringUTF8(log.Prefix)}: {(Marshal.PtrToStringUTF8(log.Text) ?? "").TrimEnd('\n')}";
                    Post(() => LogMessage?.Invoke(this, text));
                    break;

                case MpvNative.MpvEventId.ClientMessage:
                    // Decoded here on the pump thread because the payload is only valid until the
                    // next wait.
                    var args = ReadClientMessage(evt.Data);
                    if (args.Length > 0)
                        Post(() => ClientMessage?.Invoke(this, args));
                    break;
            }
        }
    }

    /// <summary>
    /// Decodes an MpvEventProperty payload into managed values; the native payload is only
    /// valid until the next wait_event.
    /// </summary>
    private static MpvPropertyChange? ReadPropertyChange(nint data)
    {
        var prop = Marshal.PtrToStructure<MpvNative.MpvEventProperty>(data);
        var name = Marshal.PtrToStringUTF8(prop.Name);
        if (string.IsNullOrEmpty(name)) return null;
        if (prop.Data == nint.Zero) return new MpvPropertyChange(name, null);

        object? value = prop.Format switch
        {
            MpvNative.MpvFormat.Flag => Marshal.ReadInt32(prop.Data) != 0,
            MpvNative.MpvFormat.Int64 => Marshal.ReadInt64(prop.Data),
            MpvNative.MpvFormat.Double => BitConverter.Int64BitsToDouble(Marshal.ReadInt64(prop.Data)),
            MpvNative.MpvFormat.String or MpvNative.MpvFormat.OsdString => Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(prop.Data)),
            _ => null,
        };

        return new MpvPropertyChange(name, value);
    }

    /// <summary>
    /// mpv_event_client_message: { int num_args; const char** args; }. Both the
    /// struct pointer and the args array are event storage (valid only until the
    /// next wait_event), so copy everything out inside the callback.
    /// </summary>
    private static string[] ReadClientMessage(nint data)
    {
        if (data == nint.Zero) return [];

        // Layout is an int followed by a pointer. The pointer starts at nint.Size, which covers
        // the padding on 64-bit.
        var n = Marshal.ReadInt32(data);
        if (n <= 0) return [];
        var argsPtr = Marshal.ReadIntPtr(data, nint.Size);
        if (argsPtr == nint.Zero) return [];

        var args = new string[n];
        for (var i = 0; i < n; i++)
            args[i] = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(argsPtr, i * nint.Size)) ?? "";
        return args;
    }

    private void Post(Action action)
    {
        // Checked again inside the queued action, because Dispose may start after enqueueing. A
        // failed TryEnqueue drops the event silently.
        if (_stopping) return;
        // Lost post-back after Dispose is acceptable.
        _dispatcher.TryEnqueue(() =>
        {
            if (!_stopping)
                action();
        });
    }

    private static void Check(int rc, string what)
    {
        if (rc < 0)
            throw new InvalidOperationException($"{what}: {MpvNative.ErrorString(rc)}");
    }
}
