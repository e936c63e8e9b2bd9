using System.Runtime.InteropServices;

namespace FenleNo.Core.Native;

/// <summary>
/// P/Invoke declarations for the libmpv client API (client.h, stream_cb.h, render.h),
/// plus the small helpers the players use on top of them.
/// </summary>
public static class MpvNative
{
    private const string Lib = "libmpv-2";

    // ------------------------------------------------------------------
    // Enumerations
    // ------------------------------------------------------------------

    /// <summary>mpv_format.</summary>
    public enum MpvFormat
    {
        None = 0,
        String = 1,
        OsdString = 2,
        Flag = 3,
        Int64 = 4,
        Double = 5,
        Node = 6,
        NodeArray = 7,
        NodeMap = 8,
        ByteArray = 9,
    }

    /// <summary>The same mpv_format values under the shorter name some callers use.</summary>
    public static class Format
    {
        public const MpvFormat None = MpvFormat.None;
        public const MpvFormat String = MpvFormat.String;
        public const MpvFormat Flag = MpvFormat.Flag;
        public const MpvFormat Int64 = MpvFormat.Int64;
        public const MpvFormat Double = MpvFormat.Double;
        public const MpvFormat Node = MpvFormat.Node;
    }

    /// <summary>
    /// mpv_event_id values. <see cref="MpvEvent.EventId"/> is a plain int, so these are int
    /// constants that compare and switch against it directly.
    /// </summary>
    public static class MpvEventId
    {
        public const int None = 0;
        public const int Shutdown = 1;
        public const int LogMessage = 2;
        public const int GetPropertyReply = 3;
        public const int SetPropertyReply = 4;
        public const int CommandReply = 5;
        public const int StartFile = 6;
        public const int EndFile = 7;
        public const int FileLoaded = 8;
        public const int ClientMessage = 16;
        public const int VideoReconfig = 17;
        public const int AudioReconfig = 18;
        public const int Seek = 20;
        public const int PlaybackRestart = 21;
        public const int PropertyChange = 22;
        public const int QueueOverflow = 24;
        public const int Hook = 25;

        public const int MPV_EVENT_SHUTDOWN = Shutdown;
        public const int MPV_EVENT_END_FILE = EndFile;
    }

    /// <summary>The same mpv_event_id values under the shorter name some callers use.</summary>
    public static class EventId
    {
        public const int None = MpvEventId.None;
        public const int Shutdown = MpvEventId.Shutdown;
        public const int LogMessage = MpvEventId.LogMessage;
        public const int EndFile = MpvEventId.EndFile;
        public const int FileLoaded = MpvEventId.FileLoaded;
        public const int PlaybackRestart = MpvEventId.PlaybackRestart;
        public const int PropertyChange = MpvEventId.PropertyChange;
    }

    // ------------------------------------------------------------------
    // Event structures
    // ------------------------------------------------------------------

    /// <summary>mpv_event.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MpvEvent
    {
        public int EventId;
        public int Error;
        public ulong ReplyUserData;
        public nint Data;
    }

    /// <summary>mpv_event_end_file.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MpvEventEndFile
    {
        public int Reason;
        public int Error;
        public long PlaylistEntryId;
        public long PlaylistInsertId;
        public int PlaylistInsertNumEntries;
    }

    /// <summary>mpv_event_property.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MpvEventProperty
    {
        public nint Name;
        public MpvFormat Format;
        public nint Data;
    }

    /// <summary>mpv_event_log_message.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MpvEventLogMessage
    {
        public nint Prefix;
        public nint Level;
        public nint Text;
        public int LogLevel;
    }

    /// <summary>mpv_node: an 8-byte union followed by its format.</summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MpvNode
    {
        public nint U;
        public MpvFormat Format;
    }

    /// <summary>One raw frame from <c>screenshot-raw</c>: BGR0, four bytes per pixel.</summary>
    public readonly record struct RawFrame(int Width, int Height, int Stride, nint Pixels);

    // ------------------------------------------------------------------
    // stream_cb.h
    // ------------------------------------------------------------------

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int MpvStreamOpenFn(nint userData, nint uri, nint info);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate long MpvStreamReadFn(nint cookie, nint buffer, ulong nbytes);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate long MpvStreamSeekFn(nint cookie, long offset);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate long MpvStreamSizeFn(nint cookie);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MpvStreamCloseFn(nint cookie);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_stream_cb_add_ro(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string protocol,
        nint userData, MpvStreamOpenFn openFn);

    // ------------------------------------------------------------------
    // client.h
    // ------------------------------------------------------------------

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint mpv_create();

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_initialize(nint ctx);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void mpv_terminate_destroy(nint ctx);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint mpv_error_string(int error);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void mpv_free(nint data);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern void mpv_free_node_contents(ref MpvNode node);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_set_option_string(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string data);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_command(nint ctx, nint[] args);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    private static extern int mpv_command_ret(nint ctx, nint[] args, out MpvNode result);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_set_property_string(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string data);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_set_property(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        MpvFormat format, ref long data);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_set_property(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        MpvFormat format, ref double data);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_get_property(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        MpvFormat format, out long data);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_get_property(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        MpvFormat format, out double data);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint mpv_get_property_string(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_observe_property(nint ctx, ulong replyUserData,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name, MpvFormat format);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_request_log_messages(nint ctx, [MarshalAs(UnmanagedType.LPUTF8Str)] string minLevel);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern nint mpv_wait_event(nint ctx, double timeout);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void mpv_wakeup(nint ctx);

    // ------------------------------------------------------------------
    // render.h
    // ------------------------------------------------------------------

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_render_context_create(out nint result, nint mpv, nint parameters);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern ulong mpv_render_context_update(nint ctx);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern int mpv_render_context_render(nint ctx, nint parameters);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void mpv_render_context_free(nint ctx);

    // ------------------------------------------------------------------
    // Helpers
    // ------------------------------------------------------------------

    /// <summary>mpv's text for an error code.</summary>
    public static string ErrorString(int error)
        => Marshal.PtrToStringUTF8(mpv_error_string(error)) ?? $"error {error}";

    /// <summary>A property as a string, or null when mpv has no value for it.</summary>
    public static string? GetPropertyString(nint ctx, string name)
    {
        var p = mpv_get_property_string(ctx, name);
        if (p == nint.Zero) return null;
        try { return Marshal.PtrToStringUTF8(p); }
        finally { mpv_free(p); }
    }

    /// <summary>Stops playback and frees the core; a zero handle is ignored.</summary>
    public static void TerminateDestroy(nint ctx)
    {
        if (ctx != nint.Zero) mpv_terminate_destroy(ctx);
    }

    /// <summary>Runs a command given as separate arguments; returns mpv's error code.</summary>
    public static int Command(nint ctx, params string[] args)
    {
        var argv = ToUtf8Array(args);
        try { return mpv_command(ctx, argv); }
        finally { FreeAll(argv); }
    }

    /// <summary>
    /// Takes a <c>screenshot-raw</c> with the given flags ("video", "subtitles", ...) and hands
    /// the frame to <paramref name="use"/> while mpv's copy is alive. Returns mpv's error code.
    /// </summary>
    public static int WithRawVideoFrame(nint ctx, Action<RawFrame> use, string flags = "video")
    {
        var argv = ToUtf8Array(["screenshot-raw", flags]);
        try
        {
            var rc = mpv_command_ret(ctx, argv, out var node);
            if (rc < 0) return rc;
            try
            {
                if (node.Format != MpvFormat.NodeMap || node.U == nint.Zero) return -1;
                int w = 0, h = 0, stride = 0;
                nint pixels = nint.Zero;
                // mpv_node_list: int num; mpv_node* values; char** keys.
                var num = Marshal.ReadInt32(node.U);
                var values = Marshal.ReadIntPtr(node.U, 8);
                var keys = Marshal.ReadIntPtr(node.U, 16);
                var size = Marshal.SizeOf<MpvNode>();
                for (var i = 0; i < num; i++)
                {
                    var key = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(keys, i * nint.Size));
                    var value = Marshal.PtrToStructure<MpvNode>(values + i * size);
                    switch (key)
                    {
                        case "w": w = (int)value.U; break;
                        case "h": h = (int)value.U; break;
                        case "stride": stride = (int)value.U; break;
                        // mpv_byte_array: void* data; size_t size.
                        case "data" when value.Format == MpvFormat.ByteArray && value.U != nint.Zero:
                            pixels = Marshal.ReadIntPtr(value.U);
                            break;
                    }
                }
                if (w <= 0 || h <= 0 || stride <= 0 || pixels == nint.Zero) return -1;
                use(new RawFrame(w, h, stride, pixels));
                return rc;
            }
            finally { mpv_free_node_contents(ref node); }
        }
        finally { FreeAll(argv); }
    }

    /// <summary>A NULL-terminated array of UTF-8 strings in unmanaged memory.</summary>
    private static nint[] ToUtf8Array(string[] args)
    {
        var argv = new nint[args.Length + 1];
        for (var i = 0; i < args.Length; i++) argv[i] = Marshal.StringToCoTaskMemUTF8(args[i]);
        return argv;
    }

    private static void FreeAll(nint[] argv)
    {
        foreach (var p in argv)
            if (p != nint.Zero) Marshal.FreeCoTaskMem(p);
    }
}
