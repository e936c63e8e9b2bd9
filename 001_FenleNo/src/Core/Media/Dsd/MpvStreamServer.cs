using System.Runtime.InteropServices;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// Serves .NET streams to libmpv through its stream_cb API (read-only protocols such as
/// dop://, dsf:// and sacd://).
/// </summary>
internal static class MpvStreamServer
{
    private const int MpvErrorLoadingFailed = -13;

    private static readonly Dictionary<string, Func<string, Stream?>> Openers = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<nint, Stream> Streams = [];
    private static readonly object Gate = new();
    private static long _nextCookie = 1;

    private static readonly MpvNative.MpvStreamOpenFn OpenFn = Open;
    private static readonly MpvNative.MpvStreamReadFn ReadFn = Read;
    private static readonly MpvNative.MpvStreamSeekFn SeekFn = Seek;
    private static readonly MpvNative.MpvStreamSizeFn SizeFn = Size;
    private static readonly MpvNative.MpvStreamCloseFn CloseFn = Close;

    /// <summary>Registers <paramref name="scheme"/> on a core; <paramref name="open"/> turns a URL into a stream.</summary>
    public static int Register(nint ctx, string scheme, Func<string, Stream?> open)
    {
        lock (Gate) Openers[scheme] = open;
        var rc = MpvNative.mpv_stream_cb_add_ro(ctx, scheme, nint.Zero, OpenFn);
        if (rc < 0) Diagnostics.MediaLog.Write($"[dsd] could not register {scheme}://: " + MpvNative.ErrorString(rc));
        return rc;
    }

    private static int Open(nint userData, nint uriPtr, nint info)
    {
        var uri = Marshal.PtrToStringUTF8(uriPtr) ?? "";
        var colon = uri.IndexOf("://", StringComparison.Ordinal);
        Func<string, Stream?>? opener = null;
        lock (Gate) if (colon > 0) Openers.TryGetValue(uri[..colon], out opener);
        Stream? stream;
        try { stream = opener?.Invoke(uri); }
        catch (Exception ex)
        {
            Diagnostics.MediaLog.Write($"[dsd] {uri}: {ex.Message}");
            stream = null;
        }
        if (stream is null) return MpvErrorLoadingFailed;

        nint cookie;
        lock (Gate)
        {
            cookie = (nint)_nextCookie++;
            Streams[cookie] = stream;
        }
        // mpv_stream_cb_info: cookie, read_fn, seek_fn, size_fn, close_fn, cancel_fn.
        Marshal.WriteIntPtr(info, 0, cookie);
        Marshal.WriteIntPtr(info, 8, Marshal.GetFunctionPointerForDelegate(ReadFn));
        Marshal.WriteIntPtr(info, 16, stream.CanSeek ? Marshal.GetFunctionPointerForDelegate(SeekFn) : nint.Zero);
        Marshal.WriteIntPtr(info, 24, stream.CanSeek ? Marshal.GetFunctionPointerForDelegate(SizeFn) : nint.Zero);
        Marshal.WriteIntPtr(info, 32, Marshal.GetFunctionPointerForDelegate(CloseFn));
        return 0;
    }

    private static Stream? Find(nint cookie)
    {
        lock (Gate) return Streams.GetValueOrDefault(cookie);
    }

    private static unsafe long Read(nint cookie, nint buffer, ulong nbytes)
    {
        try
        {
            return Find(cookie)?.Read(new Span<byte>((void*)buffer, (int)Math.Min(nbytes, int.MaxValue))) ?? -1;
        }
        catch { return -1; }
    }

    private static long Seek(nint cookie, long offset)
    {
        try { return Find(cookie)?.Seek(offset, SeekOrigin.Begin) ?? -1; }
        catch { return -1; }
    }

    private static long Size(nint cookie)
    {
        try { return Find(cookie)?.Length ?? -1; }
        catch { return -1; }
    }

    private static void Close(nint cookie)
    {
        Stream? stream;
        lock (Gate) Streams.Remove(cookie, out stream);
        stream?.Dispose();
    }
}
