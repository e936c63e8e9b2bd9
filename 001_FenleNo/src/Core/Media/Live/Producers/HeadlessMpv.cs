/*
 * Wraps a libmpv handle that decodes media with no output window and hands video frames to the
 * caller through mpv's software render API. The constructor creates the handle, applies a
 * name/value option list (usually built with BaseOptions and SetOption), then initializes it.
 * EnableSoftwareRenderer must run before LoadFile. Callers then poll Pump for events and, when
 * HasNewFrame reports a frame, consume it with RenderTo or SkipRender. Instance members test _ctx
 * and _render against zero, so calls after Dispose return false, null or the fallback instead of
 * touching freed handles.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Live.Producers;

/// <summary>
/// Headless mpv instance: video + audio decoded in-process and rendered into
/// caller memory by the software renderer (BGRA). No window of its own.
/// </summary>
internal sealed class HeadlessMpv : IDisposable
{
    /// <summary>
    /// Core mpv handle. It is zero before creation and after Dispose, and that zero is what IsAlive
    /// and the guards test.
    /// </summary>
    private nint _ctx;
    /// <summary>
    /// Software render context. It stays zero until EnableSoftwareRenderer succeeds, and is freed
    /// before the core handle.
    /// </summary>
    private nint _render;

    public bool IsAlive => _ctx != nint.Zero;

    public HeadlessMpv(IEnumerable<KeyValuePair<string, string>> options)
    {
        _ctx = MpvNative.mpv_create();
        if (_ctx == nint.Zero) throw new InvalidOperationException("mpv_create failed");

        // Options go in before mpv_initialize. A rejected option is only logged, so one bad name
        // or value does not stop the instance from starting.
        foreach (var (name, value) in options)
        {
            int rc = MpvNative.mpv_set_option_string(_ctx, name, value);
            if (rc < 0) MediaLog.Write($"[live] mpv option {name}={value}: {MpvNative.ErrorString(rc)}");
        }

        int init = MpvNative.mpv_initialize(_ctx);
        if (init < 0)
        {
            string err = MpvNative.ErrorString(init);
            // The caller never receives this object when the constructor throws, so the handle has
            // to be released here before throwing.
            Dispose();
            throw new InvalidOperationException("mpv_initialize: " + err);
        }

        // The log level follows MediaLog: "v" when verbose mpv logging is on, "warn" when logging
        // is enabled, otherwise "no". The messages come back as LogMessage events through Pump.
        MpvNative.mpv_request_log_messages(_ctx, MediaLog.VerboseMpv ? "v" : (MediaLog.IsEnabled ? "warn" : "no"));
    }

    /// <summary>Runs an mpv command (post-initialize), e.g. Command("loadfile", url, "replace").</summary>
    public bool Command(params string[] args) => _ctx != nint.Zero && MpvNative.Command(_ctx, args) >= 0;

    /// <summary>
    /// "replace" drops whatever is playing and starts this source at once.
    /// </summary>
    public bool LoadFile(string url) => Command("loadfile", url, "replace");

    /// <summary>Creates the software (CPU) render context. Must happen before loadfile.</summary>
    public bool EnableSoftwareRenderer()
    {
        // A second call returns true without creating another context. Without a core handle the
        // call returns false.
        if (_ctx == nint.Zero || _render != nint.Zero) return _render != nint.Zero;
        // The parameter block must outlive the create call, and the using disposes it only after
        // mpv has read it.
        using var p = new MpvRenderParams();
        p.AddString(MpvRenderParams.ApiType, "sw");
        int rc = MpvNative.mpv_render_context_create(out nint render, _ctx, p.Pointer);
        if (rc < 0)
        {
            MediaLog.Write("[live] mpv software renderer unavailable: " + MpvNative.ErrorString(rc));
            return false;
        }
        _render = render;
        return true;
    }

    /// <summary>True when a new video frame should be rendered (consume with RenderTo or SkipRender).</summary>
    public bool HasNewFrame() => _render != nint.Zero && (MpvNative.mpv_render_context_update(_render) & MpvRenderParams.UpdateFrame) != 0;

    /// <summary>Renders the current video frame (BGRA) into the buffer.</summary>
    public bool RenderTo(nint buffer, int width, int height, int stride)
    {
        if (_render == nint.Zero) return false;
        // Each bgr0 pixel takes 4 bytes, so stride must be at least width*4 (1280 wide gives 5120)
        // and the buffer must hold stride*height bytes. The buffer pointer goes in through Add, so
        // it stays owned by the caller.
        using var p = new MpvRenderParams();
        p.AddInt2(MpvRenderParams.SwSize, width, height);
        p.AddString(MpvRenderParams.SwFormat, "bgr0");
        p.AddSize(MpvRenderParams.SwStride, stride);
        p.Add(MpvRenderParams.SwPointer, buffer);
        int rc = MpvNative.mpv_render_context_render(_render, p.Pointer);
        if (rc < 0) MediaLog.Write("[live] mpv render failed: " + MpvNative.ErrorString(rc));
        return rc >= 0;
    }

    public void SkipRender()
    {
        if (_render == nint.Zero) return;
        using var p = new MpvRenderParams();
        // This flag lets mpv advance past the pending frame without writing pixels, which counts
        // as consuming it just as RenderTo does.
        p.AddInt(MpvRenderParams.SkipRendering, 1);
        MpvNative.mpv_render_context_render(_render, p.Pointer);
    }

    /// <summary>Drops any pending video frame without drawing it.</summary>
    public void DiscardPendingFrame()
    {
        // HasNewFrame itself calls mpv_render_context_update, so the check and the skip together
        // clear the frame's update state.
        if (HasNewFrame()) SkipRender();
    }

    public string? GetString(string name)
        => _ctx == nint.Zero ? null : MpvNative.GetPropertyString(_ctx, name);

    /// <summary>
    /// The fallback covers a closed instance and any failed read, for example a property mpv cannot
    /// report yet.
    /// </summary>
    public double GetDouble(string name, double fallback = 0)
        => _ctx == nint.Zero || MpvNative.mpv_get_property(_ctx, name, MpvNative.Format.Double, out double v) < 0 ? fallback : v;

    public long GetInt(string name, long fallback = 0)
        => _ctx == nint.Zero || MpvNative.mpv_get_property(_ctx, name, MpvNative.Format.Int64, out long v) < 0 ? fallback : v;

    /// <summary>The id of the first external track of this type ("sub", "video"), or -1.</summary>
    public int ExternalTrackId(string type)
    {
        // Tracks are read by index through track-list sub-properties, so the lowest-index match
        // wins. A matching track whose id cannot be read yields -1.
        var count = (int)GetInt("track-list/count", 0);
        for (var i = 0; i < count; i++)
            if (GetString($"track-list/{i}/type") == type && GetString($"track-list/{i}/external") == "yes")
                return (int)GetInt($"track-list/{i}/id", -1);
        return -1;
    }

    public void SetFlag(string name, bool value)
    {
        if (_ctx == nint.Zero) return;
        // mpv's flag format takes 1 or 0. The value is passed by reference as the property data.
        long v = value ? 1 : 0;
        MpvNative.mpv_set_property(_ctx, name, MpvNative.Format.Flag, ref v);
    }

    /// <summary>One event-loop step. Returns the kind of pending event plus the end-file reason.</summary>
    public Pumped Pump(double timeoutSeconds, out int endFileReason)
    {
        // The reason stays 0 unless an EndFile event actually carries data.
        endFileReason = 0;
        if (_ctx == nint.Zero) return Pumped.Shutdown;

        // This blocks for at most timeoutSeconds, so the caller's loop sets how often it regains
        // control.
        nint evPtr = MpvNative.mpv_wait_event(_ctx, timeoutSeconds);
        if (evPtr == nint.Zero) return Pumped.Nothing;

        var ev = Marshal.PtrToStructure<MpvNative.MpvEvent>(evPtr);
        switch (ev.EventId)
        {
            case MpvNative.EventId.FileLoaded:
                return Pumped.FileLoaded;
            case MpvNative.EventId.PlaybackRestart:
                return Pumped.PlaybackRestart;
            case MpvNative.EventId.EndFile:
                if (ev.Data != nint.Zero)
                    endFileReason = Marshal.PtrToStructure<MpvNative.MpvEventEndFile>(ev.Data).Reason;
                return Pumped.EndOfFile;
            case MpvNative.EventId.Shutdown:
                return Pumped.Shutdown;
            case MpvNative.EventId.LogMessage:
                // The message text is read only when logging is on. Trailing newlines are trimmed
                // because each mpv log line ends with one.
                if (MediaLog.IsEnabled && ev.Data != nint.Zero)
                {
                    var lm = Marshal.PtrToStructure<MpvNative.MpvEventLogMessage>(ev.Data);
                    string text = (Marshal.PtrToStringUTF8(lm.Text) ?? "").TrimEnd('\n');
                    if (text.Length > 0) MediaLog.Write("[live:mpv] " + text);
                }
                return Pumped.Nothing;
            // Every other event kind is consumed and reported as Nothing.
            default:
                return Pumped.Nothing;
        }
    }

    public void Dispose()
    {
        nint ctx = _ctx;
        if (ctx == nint.Zero) return;
        // Zeroing _ctx first makes a repeated Dispose a no-op and turns IsAlive false.
        _ctx = nint.Zero;

        // The render context has to be freed before its core handle is destroyed.
        if (_render != nint.Zero)
        {
            MpvNative.mpv_render_context_free(_render);
            _render = nint.Zero;
        }
        MpvNative.TerminateDestroy(ctx);
    }

    internal enum Pumped { Nothing, FileLoaded, PlaybackRestart, EndOfFile, Shutdown }

    /// <summary>Sets (replaces) a single mpv option in a declarative option list.</summary>
    public static void SetOption(List<KeyValuePair<string, string>> options, string name, string value)
    {
        // Every earlier entry with this name is removed, then the new pair is appended, so the
        // list holds one value per name. For example, SetOption(list, "vid", "no") on a
        // BaseOptions list leaves a single ("vid", "no") at the end.
        options.RemoveAll(o => o.Key == name);
        options.Add(new KeyValuePair<string, string>(name, value));
    }

    /// <summary>Common throughput/latency-friendly baseline.</summary>
    public static List<KeyValuePair<string, string>> BaseOptions() =>
        new()
        {
            new("config", "no"),
            new("terminal", "no"),
            new("vo", "null"),
            new("vid", "1"),
            // Throughput over pixel-perfection: cheaper deblocking and 2 decode threads.
            new("vd-lavc-skiploopfilter", "all"),
            new("vd-lavc-threads", "2"),
            new("hwdec", "no"),
            new("osc", "no"),
            new("osd-level", "0"),
            new("input-default-bindings", "no"),
            new("input-vo-keyboard", "no"),
            new("load-scripts", "no"),
        };

    /// <summary>
    /// The "R" round-trip format with the invariant culture keeps full precision and a '.' decimal
    /// point in every locale, so 0.1 becomes "0.1" and not "0,1".
    /// </summary>
    public static string Num(double value) => value.ToString("R", CultureInfo.InvariantCulture);
}
