using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;
using System.Runtime.InteropServices;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// The stream behind a Blu-ray menu session. Each segment gets a
/// <c>bdmenu://</c> URL whose host is the session and whose path is the
/// segment, and a read callback that serves the bytes the session produces
/// for that segment.
/// </summary>
internal static class BlurayMenuProtocol
{
    private const string Scheme = "bdmenu://";

    /// <summary>How many bytes a film segment keeps for replaying a backward seek.</summary>
    private const long ReplayLimit = 16777216L;

    /// <summary>The size a film segment announces to mpv.</summary>
    private const long AnnouncedSize = 1099511627776L;

    private static readonly object Gate = new();
    private static readonly Dictionary<long, BlurayMenuSession> Sessions = new();
    private static readonly Dictionary<IntPtr, OpenSegment> Open = new();
    private static long _nextSession = 1;
    private static long _nextCookie = 1;

    /// <summary>
    /// The callbacks handed to mpv must stay reachable after the registration
    /// call returns, since native code holds pointers to them.
    /// </summary>
    private static readonly MpvNative.MpvStreamOpenFn OpenFn = OpenStream;
    private static readonly MpvNative.MpvStreamReadFn ReadFn = Read;
    private static readonly MpvNative.MpvStreamSeekFn SeekFn = Seek;
    private static readonly MpvNative.MpvStreamSizeFn SizeFn = Size;
    private static readonly MpvNative.MpvStreamCloseFn CloseFn = Close;
    private static readonly List<object> Roots = new();
    private static bool _rooted;

    /// <summary>Install the bdmenu:// protocol on a core.</summary>
    public static void Register(IntPtr ctx)
    {
        lock (Gate)
        {
            if (!_rooted)
            {
                // The delegates are rooted once for the process, however many cores register.
                Roots.AddRange(new object[] { OpenFn, ReadFn, SeekFn, SizeFn, CloseFn });
                _rooted = true;
            }
        }
        // Read-only: bdmenu:// is an input URL and must not be writable.
        var rc = MpvNative.mpv_stream_cb_add_ro(ctx, "bdmenu", IntPtr.Zero, OpenFn);
        if (rc < 0)
            MediaLog.Write("[bluray] could not register bdmenu://: " + MpvNative.ErrorString(rc));
    }

    internal static long NextSessionId()
    {
        // Session ids start at 1 and are never reused.
        lock (Gate) return _nextSession++;
    }

    internal static void Publish(BlurayMenuSession session)
    {
        lock (Gate) Sessions[session.Id] = session;
    }

    internal static void Release(long session)
    {
        lock (Gate) Sessions.Remove(session);
    }

    /// <summary>The URL a Blu-ray menu segment is served from.</summary>
    public static string BuildUrl(long session, int segment) => $"{Scheme}{session}/{segment}";

    /// <summary>
    /// The segment a menu URL names, or null when it is not one of this
    /// session's.
    /// </summary>
    public static int? SegmentOf(string url, long session)
    {
        // The trailing slash stops session 1 from matching a URL for session 12.
        var prefix = $"{Scheme}{session}/";
        return url != null && url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            && int.TryParse(url[prefix.Length..], out var s) ? s : null;
    }

    /// <summary>
    /// Where in the announced size a seek should aim for the segment: the far
    /// point while the last open handle is still in the first half, the near
    /// point otherwise.
    /// </summary>
    public static double SeekFraction(long session, int segment)
    {
        lock (Gate)
        {
            var entry = Open.Values.LastOrDefault(o => o.Session.Id == session && o.Segment == segment);
            // With no open handle for the segment the position counts as 0, which picks the far
            // fraction.
            return (entry?.Position ?? 0) < AnnouncedSize / 2
                ? FarFraction
                : NearFraction;
        }
    }

    private const double NearFraction = 0.25;

    private const double FarFraction = 0.75;

    private const int MpvErrorLoadingFailed = -13;
    private const int MpvErrorUnsupported = -18;
    private const int MpvErrorGeneric = -20;

    private static int OpenStream(IntPtr userData, IntPtr uriPtr, IntPtr info)
    {
        var uri = Marshal.PtrToStringUTF8(uriPtr) ?? "";
        var path = uri.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase)
            ? uri[Scheme.Length..]
            : uri;
        var parts = path.Split('/');
        // Only the exact form session/segment is accepted. A missing or extra path part fails the
        // open.
        if (parts.Length != 2 || !long.TryParse(parts[0], out var sessionId) || !int.TryParse(parts[1], out var segment))
        {
            MediaLog.Write($"[bluray] malformed menu url '{uri}'");
            return MpvErrorLoadingFailed;
        }

        IntPtr cookie;
        OpenSegment entry;
        lock (Gate)
        {
            if (!Sessions.TryGetValue(sessionId, out var session))
            {
                MediaLog.Write($"[bluray] menu session {sessionId} has ended");
                return MpvErrorLoadingFailed;
            }
            session.EnsureSegment(segment);
            // Cookies come from a counter starting at 1, so none is zero and none is reused while
            // the process runs.
            cookie = new IntPtr(_nextCookie++);
            entry = new OpenSegment(session, segment, session.IsFilmSegment(segment));
            Open[cookie] = entry;
        }

        // The info struct is filled as consecutive 8-byte slots: cookie at 0, then read, seek,
        // size and close callbacks at 8, 16, 24 and 32.
        Marshal.WriteIntPtr(info, 0, cookie);
        Marshal.WriteIntPtr(info, 8, Marshal.GetFunctionPointerForDelegate(ReadFn));
        Marshal.WriteIntPtr(info, 32, Marshal.GetFunctionPointerForDelegate(CloseFn));
        // Only a film segment answers the seek and size callbacks.
        Marshal.WriteIntPtr(info, 16, entry.Film ? Marshal.GetFunctionPointerForDelegate(SeekFn) : IntPtr.Zero);
        Marshal.WriteIntPtr(info, 24, entry.Film ? Marshal.GetFunctionPointerForDelegate(SizeFn) : IntPtr.Zero);
        return 0;
    }

    private sealed class OpenSegment(BlurayMenuSession session, int segment, bool film)
    {
        public BlurayMenuSession Session { get; } = session;
        public int Segment { get; } = segment;
        public bool Film { get; } = film;
        public long Position;
        public long Delivered;
        public List<byte[]>? Kept = film ? new List<byte[]>() : null;
        public long KeptBytes;
        public bool Settled;
        public bool RefreshRefused;
    }

    private static long Read(IntPtr cookie, IntPtr buffer, ulong nbytes)
    {
        OpenSegment? entry;
        lock (Gate)
        {
            // A cookie that is no longer open reads as end of stream.
            if (!Open.TryGetValue(cookie, out entry))
                return 0;
        }
        try
        {
            // The request is capped at int.MaxValue because the byte counts passed on from here
            // are ints.
            var want = (int)Math.Min(nbytes, int.MaxValue);
            lock (Gate)
            {
                // A replay serves the bytes again, so it must start where mpv
                // asked rather than where this handle got to.
                if (entry.Position < entry.Delivered && entry.Kept is { } held)
                    return Replay(entry, held, buffer, want);
            }
            // The segment read happens outside Gate, so a slow read does not block other callbacks
            // or session bookkeeping.
            var got = entry.Session.ReadSegment(entry.Segment, buffer, want);
            if (got <= 0)
                return got;
            lock (Gate)
            {
                entry.RefreshRefused = false;
                // Bytes are kept only while the total stays within ReplayLimit (16 MiB). The first
                // read that would cross it drops everything kept, and Kept stays null for the rest
                // of this handle's life.
                if (entry.Kept is { } kept && !entry.Settled
                    && entry.KeptBytes + got <= ReplayLimit)
                {
                    var copy = new byte[got];
                    Marshal.Copy(buffer, copy, 0, got);
                    kept.Add(copy);
                    entry.KeptBytes += got;
                }
                else
                {
                    // The clip has lasted longer than anything replay can
                    // cover, so a seek answers the way a pipe does.
                    entry.Kept = null;
                    entry.KeptBytes = 0;
                }
                entry.Position += got;
                entry.Delivered = entry.Position;
            }
            return got;
        }
        catch { return 0; }
    }

    /// <summary>
    /// The bytes already handed to this handle, from the current position, as if
    /// the player had been holding them. Only a film segment keeps any: a menu
    /// segment has nothing to replay.
    /// </summary>
    private static int Replay(OpenSegment entry, List<byte[]> kept, IntPtr buffer, int capacity)
    {
        var skip = entry.Position;
        foreach (var chunk in kept)
        {
            if (skip >= chunk.Length)
            {
                skip -= chunk.Length;
                continue;
            }
            // Only the part of one chunk is copied per call. With chunks of 100 and 100 bytes and
            // Position 150, the first chunk is skipped, and at most 50 bytes come from offset 50
            // of the second, further capped by capacity and by Delivered minus Position.
            var n = (int)Math.Min(chunk.Length - skip, Math.Min(capacity,
                entry.Delivered - entry.Position));
            Marshal.Copy(chunk, (int)skip, buffer, n);
            entry.Position += n;
            return n;
        }
        return 0;
    }

    /// <summary>
    /// Whether an offset is one of the percent seeks mpv makes against a film
    /// segment's announced size.
    /// </summary>
    private static bool IsPlayerSeek(long offset) =>
        offset == BlurayProtocol.PercentSeekOffset(NearFraction, AnnouncedSize)
        || offset == BlurayProtocol.PercentSeekOffset(FarFraction, AnnouncedSize);

    /// <summary>
    /// Stop keeping bytes for a session that is about to be discarded.
    /// </summary>
    public static void Settle(long session)
    {
        // Once settled, a handle keeps no more bytes and refuses backward seeks.
        lock (Gate)
            foreach (var entry in Open.Values)
                if (entry.Session.Id == session)
                    entry.Settled = true;
    }

    private static long Seek(IntPtr cookie, long offset)
    {
        OpenSegment? entry;
        lock (Gate)
        {
            if (!Open.TryGetValue(cookie, out entry))
                return MpvErrorGeneric;
        }
        try
        {
            // A percent seek restarts the stream at a new place, so the held bytes no longer line
            // up with offsets. Position and Delivered both move to the seek target.
            if (IsPlayerSeek(offset) && entry.Session.BeginStreamSeek(entry.Segment))
            {
                lock (Gate)
                {
                    entry.Kept = null;
                    entry.KeptBytes = 0;
                    entry.Position = offset;
                    entry.Delivered = offset;
                }
                return offset;
            }

            lock (Gate)
            {
                // Kept starts at offset zero of the segment, so a seek is only honoured when the
                // target lies within bytes still held. Beyond that, replay would have nothing to
                // index into.
                if (entry.Kept is not null && !entry.Settled
                    && offset >= 0 && offset <= entry.Delivered && offset <= entry.KeptBytes)
                {
                    entry.Position = offset;
                    return offset;
                }
            }

            // The refusal is reported after Gate is released, so the session callback never runs
            // under the lock.
            var refuse = false;
            lock (Gate)
                if (entry.Settled && !entry.RefreshRefused)
                {
                    entry.RefreshRefused = true;
                    refuse = true;
                }
            // RefreshRefused is cleared by a successful read, so repeated refusals
            // before the next read report only once.
            if (refuse)
                entry.Session.OnRefreshRefused();
            return MpvErrorGeneric;
        }
        catch { return MpvErrorGeneric; }
    }

    private static long Size(IntPtr cookie)
    {
        OpenSegment? entry;
        lock (Gate)
        {
            if (!Open.TryGetValue(cookie, out entry))
                return MpvErrorUnsupported;
        }
        // A menu segment has no size callback installed, so this branch is only reached for a film
        // segment.
        return entry.Film ? AnnouncedSize : (MpvErrorUnsupported);
    }

    private static void Close(IntPtr cookie)
    {
        // After removal, further reads return 0 and seeks fail for this cookie.
        lock (Gate) Open.Remove(cookie);
    }
}
