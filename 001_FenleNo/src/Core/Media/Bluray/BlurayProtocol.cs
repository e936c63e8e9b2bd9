using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Serves an open disc to libmpv as <c>cdbd://&lt;session&gt;</c>.
/// </summary>
/// <remarks>
/// Registration is process-wide and never removed, so the callbacks are rooted
/// once. A seek requested through <see cref="RequestSeek"/> is recorded and
/// resolved on the disc's clock when mpv issues the matching byte seek; once
/// <see cref="LockSeeks"/> has been called, any other byte seek is refused.
/// </remarks>
internal static class BlurayProtocol
{
    private const string Name = "cdbd";
    private const string Scheme = Name + "://";
    /// <summary>
    /// This marks a recorded seek whose byte offset could not be predicted.
    /// </summary>
    private const long AnyOffset = -1L;
    private const long BufferClearance = 16L * 1024 * 1024;

    // mpv_error values returned from the callbacks:
    // loading failed, unsupported, generic.
    private const int MpvErrorLoadingFailed = -13;
    private const int MpvErrorUnsupported = -18;
    private const int MpvErrorGeneric = -20;

    private static readonly Dictionary<long, BlurayDisc> Sessions = [];
    private static readonly Dictionary<IntPtr, DiscStream> Streams = [];
    private static readonly Dictionary<BlurayDisc, (TimeSpan Target, long Offset)> PendingSeeks = [];
    private static readonly Dictionary<BlurayDisc, TimeSpan> Landings = [];
    private static readonly Dictionary<BlurayDisc, Action> RefreshHandlers = [];
    private static readonly object Gate = new();
    private static long _nextSession = 1;
    private static long _nextCookie = 1;

    private static readonly MpvNative.MpvStreamOpenFn OpenFn = OpenStream;
    private static readonly MpvNative.MpvStreamReadFn ReadFn = Read;
    private static readonly MpvNative.MpvStreamSeekFn SeekFn = Seek;
    private static readonly MpvNative.MpvStreamSizeFn SizeFn = Size;
    private static readonly MpvNative.MpvStreamCloseFn CloseFn = Close;
    private static readonly List<object> Roots = [];
    private static bool _rooted;

    public static void Register(IntPtr ctx)
    {
        lock (Gate)
        {
            if (!_rooted)
            {
                // Native code holds these delegates for the life of the process, because the
                // registration is never removed. Rooting them once covers every context
                // registered.
                Roots.AddRange([OpenFn, ReadFn, SeekFn, SizeFn, CloseFn]);
                _rooted = true;
            }
        }

        var result = MpvNative.mpv_stream_cb_add_ro(ctx, Name, IntPtr.Zero, OpenFn);
        if (result < 0)
        {
            MediaLog.Write($"[bluray] could not register {Scheme}: " + MpvNative.ErrorString(result));
        }
    }

    /// <summary>Publishes an open disc and returns <c>cdbd://&lt;session&gt;</c>.</summary>
    public static (long Session, string Url) Publish(BlurayDisc disc, Action? refreshRefused = null)
    {
        lock (Gate)
        {
            // Session numbers only increase and are never reused, so a stale URL fails in
            // OpenStream instead of opening another disc.
            var session = _nextSession++;
            Sessions[session] = disc;
            if (refreshRefused is not null)
            {
                RefreshHandlers[disc] = refreshRefused;
            }
            return (session, Scheme + session);
        }
    }

    /// <summary>Releases a session at teardown.</summary>
    public static void Release(long session)
    {
        lock (Gate)
        {
            // Streams that mpv still holds stay in Streams until Close. Their seeks then find no
            // pending entry or refresh handler.
            if (Sessions.Remove(session, out var disc))
            {
                PendingSeeks.Remove(disc);
                Landings.Remove(disc);
                RefreshHandlers.Remove(disc);
            }
        }
    }

    /// <summary>
    /// Records where the disc is to be positioned, and returns the byte fraction
    /// mpv should seek to so that the recorded seek is matched.
    /// </summary>
    public static double RequestSeek(BlurayDisc disc, TimeSpan target, TimeSpan duration)
    {
        lock (Gate)
        {
            // A zero or negative duration aims at the middle (0.5). The clamp to 0.999 keeps a
            // percent seek short of the end. A 30-minute target in a 2-hour title gives 0.25.
            var fraction = duration > TimeSpan.Zero
                ? Math.Clamp(target / duration, 0d, 0.999) : 0.5;

            // The lookup uses the stream found last for this disc. Without a stream or a known
            // size, any byte offset will serve the seek.
            var stream = Streams.Values.LastOrDefault(s => ReferenceEquals(s.Disc, disc));
            var size = stream?.Size ?? 0L;
            if (stream is null || size <= 0)
            {
                PendingSeeks[disc] = (target, AnyOffset);
                return fraction;
            }

            var landing = (long)(fraction * size);
            // A byte seek this close to the current position might be served without reaching
            // Seek, so the recorded seek would never match. With a 1 GiB stream at 100 MiB, a
            // landing at 105 MiB moves to 132 MiB; near the end it moves 32 MiB back instead.
            if (Math.Abs(landing - stream.Position) < BufferClearance)
            {
                // Aim well clear of the current position.
                landing = stream.Position + BufferClearance * 2 < size
                    ? stream.Position + BufferClearance * 2
                    : Math.Max(0L, stream.Position - BufferClearance * 2);
            }
            fraction = Math.Clamp((double)landing / size, 0d, 0.999);
            // Seek matches offsets by exact equality. The offset therefore goes through the same
            // percent arithmetic that mpv's byte seek will produce, rather than a plain fraction
            // times size.
            PendingSeeks[disc] = (target, PercentSeekOffset(fraction, size));
            return fraction;
        }
    }

    /// <summary>
    /// The stream offset a percent seek to <paramref name="fraction"/> of
    /// <paramref name="size"/> lands on.
    /// </summary>
    internal static long PercentSeekOffset(double fraction, long size)
    {
        // Keep the multiply and divide by 100 as they are; rounding differences would stop the
        // recorded offset from matching.
        return (long)(size * (fraction * 100d / 100d));
    }

    /// <summary>The frame time the demuxer should land on, once.</summary>
    public static TimeSpan? TakeLanding(BlurayDisc disc)
    {
        lock (Gate)
        {
            // A landing is handed out once; a second call returns null until another recorded seek
            // lands.
            return Landings.Remove(disc, out var landing) ? landing : null;
        }
    }

    /// <summary>
    /// Refuses further byte seeks on the disc's open streams. After this only a
    /// recorded seek is served.
    /// </summary>
    public static void LockSeeks(BlurayDisc disc)
    {
        lock (Gate)
        {
            foreach (var stream in Streams.Values)
            {
                if (ReferenceEquals(stream.Disc, disc))
                {
                    stream.SeeksLocked = true;
                }
            }
        }
    }

    private static int OpenStream(IntPtr userData, IntPtr uriPtr, IntPtr info)
    {
        var uri = Marshal.PtrToStringUTF8(uriPtr) ?? "";
        // The prefix match ignores case. A URL without the prefix is parsed whole.
        var name = uri.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase)
            ? uri[Scheme.Length..] : uri;

        if (!long.TryParse(name, out var session))
        {
            MediaLog.Write($"[bluray] malformed stream url '{uri}'");
            return MpvErrorLoadingFailed;
        }

        BlurayDisc disc;
        lock (Gate)
        {
            if (!Sessions.TryGetValue(session, out disc!))
            {
                MediaLog.Write($"[bluray] session {session} is no longer open");
                return MpvErrorLoadingFailed;
            }
        }

        var placement = disc.Placement;
        var origin = disc.Position;
        // Stream offset 0 is the disc's position at open time, and the size is whatever remains of
        // the title. Seek adds Origin back.
        var stream = new DiscStream(disc, placement, origin, disc.TitleSize - origin);

        IntPtr cookie;
        lock (Gate)
        {
            cookie = new IntPtr(_nextCookie++);
            Streams[cookie] = stream;

            // A seek recorded before this open must not fire against it.
            PendingSeeks.Remove(disc);
            Landings.Remove(disc);
        }

        // This fills the cookie and the read, seek, size and close slots in 8-byte steps, so it
        // assumes 64-bit pointers.
        Marshal.WriteIntPtr(info, 0, cookie);
        Marshal.WriteIntPtr(info, 8, Marshal.GetFunctionPointerForDelegate(ReadFn));
        Marshal.WriteIntPtr(info, 16, Marshal.GetFunctionPointerForDelegate(SeekFn));
        Marshal.WriteIntPtr(info, 24, Marshal.GetFunctionPointerForDelegate(SizeFn));
        Marshal.WriteIntPtr(info, 32, Marshal.GetFunctionPointerForDelegate(CloseFn));
        return 0;
    }

    private static long Read(IntPtr cookie, IntPtr buffer, ulong nbytes)
    {
        var stream = Find(cookie);
        if (stream is null || nbytes == 0)
        {
            return 0;
        }
        try
        {
            // A read is capped at int.MaxValue bytes. A failure or an exception returns 0, so mpv
            // sees end of data rather than an error code.
            var read = stream.Disc.Read(buffer, (int)Math.Min(nbytes, int.MaxValue), stream.Placement);
            if (read > 0)
            {
                lock (Gate)
                {
                    stream.Position += read;
                    stream.RefreshRefused = false; // The disc is being read again
                }
            }
            return read > 0 ? read : 0;
        }
        catch
        {
            return 0;
        }
    }

    private static long Seek(IntPtr cookie, long offset)
    {
        var stream = Find(cookie);
        if (stream is null)
        {
            return MpvErrorGeneric;
        }

        (TimeSpan Target, long Offset)? pending;
        bool locked;
        lock (Gate)
        {
            // A recorded seek matches any offset when the size was unknown, otherwise only its own
            // offset. It is removed under the lock so that only one Seek serves it.
            pending = PendingSeeks.TryGetValue(stream.Disc, out var recorded)
                   && (recorded.Offset == AnyOffset || recorded.Offset == offset) ? recorded : null;
            if (pending is not null)
            {
                PendingSeeks.Remove(stream.Disc);
            }
            locked = stream.SeeksLocked;
        }

        try
        {
            if (pending is { } seek)
            {
                // A recorded seek is resolved on the disc's clock.
                var landed = stream.Disc.SeekTimeInStream(seek.Target, stream.Placement);
                if (landed is null)
                {
                    return MpvErrorGeneric;
                }

                lock (Gate)
                {
                    Landings[stream.Disc] = landed.Value;
                    // The disc was positioned by time, but the stream position follows mpv's
                    // offset so later reads and seeks stay consistent with mpv.
                    stream.Position = offset;
                }
                MediaLog.Write($"[bluray] seek to {seek.Target:hh\\:mm\\:ss\\.ff} landed at {landed.Value:hh\\:mm\\:ss\\.ff}");
            }
            else if (locked)
            {
                // A refused seek notifies the host at most once until the stream is read again.
                RefuseRefresh(stream);
                return MpvErrorGeneric;
            }
            else if (!stream.Disc.SeekInStream(stream.Origin + offset, stream.Placement))
            {
                return MpvErrorGeneric;
            }
            else
            {
                lock (Gate)
                {
                    stream.Position = offset;
                }
            }
            return offset;
        }
        catch
        {
            return MpvErrorGeneric;
        }
    }

    /// <summary>
    /// Tells the host that a byte seek was refused, once per stream until the
    /// stream is read again.
    /// </summary>
    private static void RefuseRefresh(DiscStream stream)
    {
        Action? handler;
        lock (Gate)
        {
            if (stream.RefreshRefused)
            {
                return;
            }
            stream.RefreshRefused = true;
            handler = RefreshHandlers.GetValueOrDefault(stream.Disc);
        }
        // The handler runs outside the lock.
        handler?.Invoke();
    }

    private static long Size(IntPtr cookie)
    {
        var stream = Find(cookie);
        if (stream is null)
        {
            return MpvErrorUnsupported;
        }
        // A size of 0 or less is reported as unsupported, so mpv treats the size as unknown.
        return stream.Size > 0 ? stream.Size : MpvErrorUnsupported;
    }

    private static void Close(IntPtr cookie)
    {
        lock (Gate)
        {
            Streams.Remove(cookie);
        }
    }

    private static DiscStream? Find(IntPtr cookie)
    {
        lock (Gate)
        {
            return Streams.GetValueOrDefault(cookie);
        }
    }

    private sealed class DiscStream
    {
        public DiscStream(BlurayDisc disc, long placement, long origin, long size)
        {
            Disc = disc;
            Placement = placement;
            Origin = origin;
            Size = size;
        }

        public BlurayDisc Disc { get; }

        public long Placement { get; }

        public long Origin { get; }

        public long Size { get; }

        public long Position;

        /// <summary>Set once byte seeks on this stream are to be refused.</summary>
        public bool SeeksLocked;

        /// <summary>
        /// Whether this stream's refusal of a seek has already been reported. It
        /// clears when the stream is read again.
        /// </summary>
        public bool RefreshRefused;
    }
}
