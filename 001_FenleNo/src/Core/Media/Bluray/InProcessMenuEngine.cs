using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// libbluray's menus driven directly in this process.
/// </summary>
internal sealed class InProcessMenuEngine : IBlurayMenuEngine
{
    private const int ReadChunk = 60 * 1024;
    /// <summary>
    /// This is libbluray's rate unit, where this value is normal speed and 0 pauses.
    /// </summary>
    private const int SpeedNormal = 90000;
    private const uint KeyPressed = 0x80000000u;
    private const uint MouseActivate = 0x11u;

    private readonly BlurayDisc _disc;
    private readonly BlurayNative.OverlayProcFn _overlayProc;
    private readonly BlurayNative.ArgbOverlayProcFn _argbOverlayProc;
    private readonly BlurayOverlayEncoder _encoder = new();
    private readonly byte[] _buffer = new byte[ReadChunk];
    private volatile bool _stopped;
    private bool _idle;
    private readonly object _offLock = new();
    private Task _offTail = Task.CompletedTask;

    public string Description => "in-process";
    public bool Starting => false;

    /// <summary>
    /// Raised from whatever thread receives the overlay.
    /// </summary>
    public event Action<BlurayOverlayMessage> Overlay
    {
        add => _encoder.Message += value;
        remove => _encoder.Message -= value;
    }

    private InProcessMenuEngine(BlurayDisc disc)
    {
        _disc = disc;
        // The delegates live in fields so that libbluray's callbacks stay reachable while
        // registered.
        _overlayProc = (_, overlay) => _encoder.Handle(overlay);
        _argbOverlayProc = (_, overlay) => _encoder.HandleArgb(overlay);
    }

    /// <returns>
    /// The engine, or <see langword="null"/> if libbluray refused to play the disc.
    /// </returns>
    public static InProcessMenuEngine? TryStart(BlurayDisc disc, BlurayPlayerSettings settings)
    {
        var engine = new InProcessMenuEngine(disc);
        if (disc.WithHandle(handle =>
        {
            settings.ApplyTo(handle);
            BlurayNative.bd_register_overlay_proc(handle, IntPtr.Zero, engine._overlayProc);
            BlurayNative.bd_register_argb_overlay_proc(
                handle, IntPtr.Zero, engine._argbOverlayProc, IntPtr.Zero);
            // Only a return of 1 counts as started; an unavailable handle gives 0.
            return BlurayNative.bd_play(handle);
        }, 0) == 1)
        {
            return engine;
        }
        MediaLog.Write("[bluray] bd_play failed; the disc will not run its own menus");
        engine.Dispose();
        return null;
    }

    /// <summary>
    /// Reads the next chunk of data or the next event from the disc.
    /// </summary>
    public unsafe BlurayItem Next()
    {
        if (_stopped)
        {
            return BlurayItem.Ended;
        }
        // After an Idle event the next call pauses 15 ms so that polling does not spin.
        if (_idle)
        {
            _idle = false;
            Thread.Sleep(15);
        }

        (int Count, BlurayNative.BD_EVENT Event, long Time) outcome;
        // The buffer is pinned only for the read itself.
        fixed (byte* buffer = _buffer)
        {
            var data = (IntPtr)buffer;
            outcome = _disc.WithHandle(handle =>
            {
                var count = BlurayNative.bd_read_ext(handle, data, ReadChunk, out var evt);
                return (count, evt, BlurayNative.bd_tell_time(handle));
            }, (-1, default, 0L));
        }
        if (outcome.Count > 0)
        {
            // The data points into the shared buffer, so it is only valid until the next call to
            // Next overwrites it.
            return new BlurayItem(BlurayItemKind.Data, outcome.Time,
                _buffer.AsMemory(0, outcome.Count), 0, 0);
        }

        if (outcome.Count < 0)
        {
            return BlurayItem.Ended;
        }

        var ev = (BlurayNative.BdEvent)outcome.Event.Event;
        if (ev != BlurayNative.BdEvent.None)
        {
            _idle = ev == BlurayNative.BdEvent.Idle;
            return new BlurayItem(BlurayItemKind.Event, outcome.Time, default,
                outcome.Event.Event, outcome.Event.Param);
        }

        // With no data and no event, this waits 10 ms before returning None.
        Thread.Sleep(10);
        return BlurayItem.None;
    }

    /// <inheritdoc cref="IBlurayMenuEngine.SendKey"/>
    public void SendKey(uint key) => Off(handle =>
        BlurayNative.bd_user_input(handle, -1, key));

    /// <inheritdoc cref="IBlurayMenuEngine.MoveMouse"/>
    public void MoveMouse(int x, int y) => Off(handle =>
        BlurayNative.bd_mouse_select(handle, -1, (ushort)Math.Max(0, x), (ushort)Math.Max(0, y)));

    /// <inheritdoc cref="IBlurayMenuEngine.ClickMouse"/>
    public void ClickMouse(int x, int y) => Off(handle =>
    {
        // Select the button under the pointer before activating it.
        if (BlurayNative.bd_mouse_select(handle, -1,
            (ushort)Math.Max(0, x), (ushort)Math.Max(0, y)) > 0)
        {
            // Activation is sent only when the selection call returned a positive result.
            BlurayNative.bd_user_input(handle, -1, KeyPressed | MouseActivate);
        }
        return 0;
    });

    /// <inheritdoc cref="IBlurayMenuEngine.SkipStill"/>
    public void SkipStill() => Off(BlurayNative.bd_read_skip_still);

    /// <inheritdoc cref="IBlurayMenuEngine.CallTopMenu"/>
    public void CallTopMenu() => Off(handle =>
        BlurayNative.bd_menu_call(handle, -1));

    public void SeekTime(ulong tick) => Off(handle =>
        (int)BlurayNative.bd_seek_time(handle, tick));

    public void SetRate(bool playing) => Off(handle =>
        BlurayNative.bd_set_rate(handle, (uint)(playing ? SpeedNormal : 0)));

    /// <summary>
    /// Runs an action against the disc's handle in the background, unless the
    /// engine has been stopped.
    /// </summary>
    private void Off(Func<IntPtr, int> action)
    {
        if (_stopped)
        {
            return;
        }
        // Each action runs on a task chained after the previous one, with its result discarded, so
        // successive keys or seeks reach the disc in the order they were sent.
        lock (_offLock)
        {
            _offTail = _offTail.ContinueWith(_ => _disc.WithHandle(action, 0), TaskScheduler.Default);
        }
    }

    public void Dispose()
    {
        if (_stopped)
        {
            return;
        }
        // This is set first so that Next and Off stop before the callbacks are unregistered.
        _stopped = true;
        _disc.WithHandle<object?>(handle =>
        {
            BlurayNative.bd_stop_bdj(handle);
            BlurayNative.bd_register_overlay_proc(handle, IntPtr.Zero, null);
            BlurayNative.bd_register_argb_overlay_proc(handle, IntPtr.Zero, null, IntPtr.Zero);
            return null;
        }, null);
        // Keep the callbacks alive until they have been unregistered.
        GC.KeepAlive(_overlayProc);
        GC.KeepAlive(_argbOverlayProc);
    }
}
