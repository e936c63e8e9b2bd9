using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// A Blu-ray disc opened through libbluray.
/// All calls that touch the handle serialize on <c>_gate</c> so that no
/// two threads use the libbluray handle at the same time.
/// </summary>
public sealed partial class BlurayDisc : IDisposable
{
    readonly BlurayBlockSource? _source;      // pins the reader delegate
    readonly BlurayFolderSource? _folderSource;     // pins the file callbacks
    readonly BlurayNative.ReadBlocksFn? _readBlocks;
    readonly object _gate = new();
    IntPtr _handle;
    bool _disposed;

    // A value that changes whenever the position is moved by something
    // other than sequential reading.
    long _placement;

    public string Target { get; }
    public bool ForcedStream { get; }

    /// <summary>The folder-access source, or <c>null</c> for
    /// whole-disc and stream reads.</summary>
    public BlurayFolder? Folder => _folderSource?.Folder;

    public BlurayDiscSummary Summary { get; private set; }
        = new(null, null, false, false, false, false, true, false);

    public IReadOnlyList<BlurayTitleSummary> Titles { get; private set; } = [];
    public int MainTitleIndex { get; private set; } = -1;

    /// <summary>
    /// Playlist number to runtime. Filled only when titles are inspected.
    /// </summary>
    public IReadOnlyDictionary<uint, TimeSpan> FeaturePlaylists { get; private set; }
        = new Dictionary<uint, TimeSpan>();

    /// <summary>
    /// Playlists that belong to menus.
    /// </summary>
    public IReadOnlySet<uint> PlaylistsWithMenus { get; private set; }
        = new HashSet<uint>();

    BlurayDisc(IntPtr handle, string target, bool forcedStream,
        BlurayBlockSource? source, BlurayNative.ReadBlocksFn? readBlocks,
        BlurayFolderSource? folderSource)
    {
        _handle = handle;
        Target = target;
        ForcedStream = forcedStream;
        _source = source;
        _readBlocks = readBlocks;
        _folderSource = folderSource;
    }

    /// <summary>
    /// Opens a target and inspects its titles. <c>null</c> when libbluray
    /// or the source is unavailable, or the disc has nothing playable.
    /// </summary>
    public static BlurayDisc? Open(string target, bool forceStream = false,
        bool withTitles = true, BlurayFolder? folder = null)
    {
        if (!BlurayNative.IsAvailable)
        {
            MediaLog.Write("[bluray] libbluray.dll is not available");
            return null;
        }

        // Install the logger before bd_init so the opening messages are
        // counted.
        BlurayLog.Install();
        var handle = BlurayNative.bd_init();
        if (handle == IntPtr.Zero) return null;

        var java = BdjRuntime.JavaHome;
        if (java is not null)
            BlurayNative.bd_set_player_setting_str(handle, 514u, java);
        else
        {
            var why = BdjRuntime.Diagnosis;
            if (why is { Length: > 0 })
                MediaLog.Write("[bluray] BD-J unavailable: " + why);
        }

        BlurayBlockSource? source = null;
        BlurayFolderSource? folderSource = null;
        BlurayNative.ReadBlocksFn? readBlocks = null;
        int opened;
        // A folder always wins over stream mode; otherwise an http target or forceStream reads
        // through the block callback rather than as a local disc path.
        bool stream = folder is null &&
            (forceStream || target.StartsWith("http", StringComparison.OrdinalIgnoreCase));
        try
        {
            if (folder is not null)
            {
                folderSource = new BlurayFolderSource(folder);
                MediaLog.Write(
                    $"[bluray] opening the folder {Redact(folder.Root)} ({folder.Count} names)");
                opened = BlurayNative.bd_open_files(handle, IntPtr.Zero,
                    folderSource.OpenDir, folderSource.OpenFile);
            }
            else if (stream)
            {
                var bytes = OpenByteSource(target);
                if (bytes is null)
                {
                    MediaLog.Write("[bluray] source cannot be read as a byte stream");
                    BlurayNative.bd_close(handle);
                    return null;
                }
                source = new BlurayBlockSource(bytes);
                var captured = source;
                // The lambda closes over a local copy so the callback keeps reading from this
                // source; libbluray holds only a function pointer, so the delegate is also stored
                // in _readBlocks to stay alive as long as the handle.
                readBlocks = (_, buffer, lba, count) => captured.ReadBlocks(buffer, lba, count);
                opened = BlurayNative.bd_open_stream(handle, IntPtr.Zero, readBlocks);
            }
            else
            {
                opened = BlurayNative.bd_open_disc(handle,
                    BlurayPath.Extended(target), null);
            }
        }
        catch (Exception ex)
        {
            // A dead share or a deleted folder throws rather than failing.
            MediaLog.Write("[bluray] open threw: " + ex.Message);
            opened = 0;
        }
        // Only 1 counts as success; any other value, or an exception in the branch above, closes
        // the handle and releases whichever source was created.
        if (opened != 1)
        {
            MediaLog.Write("[bluray] could not open " + Redact(target));
            BlurayNative.bd_close(handle);
            source?.Dispose();
            folderSource?.Dispose();
            return null;
        }

        var disc = new BlurayDisc(handle, target, forceStream, source, readBlocks, folderSource);
        disc.Inspect(withTitles);
        // With titles requested, a disc that opens but lists none is disposed and reported as
        // null, so callers never get a disc with an empty title list.
        if (withTitles && disc.Titles.Count == 0)
        {
            MediaLog.Write("[bluray] opened but no playable titles were found");
            disc.Dispose();
            return null;
        }
        return disc;
    }

    unsafe void Inspect(bool withTitles)
    {
        var info = BlurayNative.bd_get_disc_info(_handle);
        if (info != IntPtr.Zero)
        {
            var p = (BlurayNative.BLURAY_DISC_INFO*)info;
            Summary = new BlurayDiscSummary(
                Marshal.PtrToStringUTF8((IntPtr)p->DiscName),
                Marshal.PtrToStringUTF8((IntPtr)p->UdfVolumeId),
                p->NoMenuSupport == 0 && (p->FirstPlaySupported != 0 || p->TopMenuSupported != 0),
                p->BdjDetected != 0,
                p->BdjHandled != 0,
                p->AacsDetected != 0 || p->BdplusDetected != 0,
                (p->AacsDetected == 0 || p->AacsHandled != 0) &&
                    (p->BdplusDetected == 0 || p->BdplusHandled != 0),
                p->ContentExist3D != 0);
            MediaLog.Write(
                $"[bluray] {Summary.DiscName ?? Summary.VolumeId ?? "(unnamed)"}: " +
                $"titles={p->NumTitles} hdmv={p->NumHdmvTitles} bdj={p->NumBdjTitles} " +
                $"menus={Summary.HasMenus} bdjHandled={Summary.BdjPlayable} " +
                $"aacs={p->AacsDetected}/{p->AacsHandled} bdplus={p->BdplusDetected}/{p->BdplusHandled}");
        }

        if (!withTitles) return;

        FeaturePlaylists = BuildPlaylistDurations(2);

        // Title numbers from here index bd_get_title_info and bd_select_title, so the loop below
        // must keep using the same i.
        var count = BlurayNative.bd_get_titles(_handle, 3, 0);
        int main = BlurayNative.bd_get_main_title(_handle);
        var titles = new List<BlurayTitleSummary>((int)count);
        for (uint i = 0; i < count; i++)
        {
            var ti = BlurayNative.bd_get_title_info(_handle, i, 0);
            // A title whose info cannot be read is skipped, so list positions can differ from
            // libbluray title numbers after a gap.
            if (ti == IntPtr.Zero) continue;
            var t = (BlurayNative.BLURAY_TITLE_INFO*)ti;
            titles.Add(new BlurayTitleSummary(
                i, t->Playlist, Ticks(t->Duration), (int)t->ChapterCount,
                Math.Max(1, (int)t->AngleCount), (int)i == main));
            BlurayNative.bd_free_title_info(ti);
        }

        Titles = titles;
        // libbluray's main title is used only when it is a valid list position; otherwise the
        // longest title wins, and -1 means no titles.
        MainTitleIndex = main >= 0 && main < titles.Count
            ? main
            : titles.Count == 0
                ? -1
                : titles.IndexOf(titles.MaxBy(t => t.Duration));
    }

    /// <summary>
    /// Every playlist bd_get_titles lists under <paramref name="flags"/> with its
    /// playable length, and into <see cref="PlaylistsWithMenus"/> those whose
    /// clips carry interactive graphics. Runs before the title list is read,
    /// since each bd_get_titles call renumbers the titles.
    /// </summary>
    unsafe IReadOnlyDictionary<uint, TimeSpan> BuildPlaylistDurations(byte flags)
    {
        var durations = new Dictionary<uint, TimeSpan>();
        var withMenus = new HashSet<uint>();
        var count = BlurayNative.bd_get_titles(_handle, flags, 0);
        for (uint i = 0; i < count; i++)
        {
            var ptr = BlurayNative.bd_get_title_info(_handle, i, 0);
            if (ptr == IntPtr.Zero) continue;
            try
            {
                var info = (BlurayNative.BLURAY_TITLE_INFO*)ptr;
                durations[info->Playlist] = IsMenuLoopPlaylist(info) ? TimeSpan.Zero : Ticks(info->Duration);
                for (uint c = 0; c < info->ClipCount; c++)
                {
                    if (info->Clips[c].IgStreamCount > 0)
                    {
                        withMenus.Add(info->Playlist);
                        break;
                    }
                }
            }
            finally { BlurayNative.bd_free_title_info(ptr); }
        }
        PlaylistsWithMenus = withMenus;
        return durations;
    }

    // The clip's file name without its extension, such as "00001".
    static unsafe string ClipIdOf(BlurayNative.BLURAY_CLIP_INFO* clip)
    {
        var length = 0;
        while (length < 6 && clip->ClipId[length] != 0) length++;
        return System.Text.Encoding.ASCII.GetString(clip->ClipId, length);
    }

    /// <summary>
    /// The playable length of one playlist - zero when it plays nothing
    /// or is a loop of the same clip. Takes the handle's gate.
    /// </summary>
    public unsafe TimeSpan ResolvePlaylistDuration(uint playlist)
    {
        lock (_gate)
        {
            if (_disposed) return TimeSpan.Zero;
            var ptr = BlurayNative.bd_get_playlist_info(_handle, playlist, 0);
            if (ptr == IntPtr.Zero) return TimeSpan.Zero;
            try
            {
                var info = (BlurayNative.BLURAY_TITLE_INFO*)ptr;
                return IsMenuLoopPlaylist(info) ? TimeSpan.Zero : Ticks(info->Duration);
            }
            finally { BlurayNative.bd_free_title_info(ptr); }
        }
    }

    /// <summary>
    /// A playlist of several clips that repeats one clip: either every
    /// clip is the same file, or the same clip with the same in and out
    /// points runs three or more times in a row.
    /// </summary>
    static unsafe bool IsMenuLoopPlaylist(BlurayNative.BLURAY_TITLE_INFO* info)
    {
        // A single clip is never treated as a loop, even if it is short.
        if (info->ClipCount <= 1) return false;

        var identities = new HashSet<string>();
        int longestRun = 1, run = 1;
        (string id, ulong inTime, ulong outTime)? previous = null;
        for (uint i = 0; i < info->ClipCount; i++)
        {
            // Clips are laid out as an array of BLURAY_CLIP_INFO, so entry i sits i struct sizes
            // past the start.
            var clip = (BlurayNative.BLURAY_CLIP_INFO*)((IntPtr)info->Clips + i * sizeof(BlurayNative.BLURAY_CLIP_INFO));
            var triple = (id: ClipIdOf(clip), inTime: clip->InTime, outTime: clip->OutTime);
            identities.Add(triple.id);

            // A run grows only while id, in time and out time all match the clip before; for
            // example A A A B gives a longest run of 3.
            run = previous is { } prev && prev.id == triple.id &&
                prev.inTime == triple.inTime && prev.outTime == triple.outTime
                    ? run + 1
                    : 1;
            if (run > longestRun) longestRun = run;
            previous = triple;
        }
        // One distinct clip over several entries, or three identical entries in a row, marks the
        // playlist as a menu loop.
        return identities.Count <= 1 || longestRun >= 3;
    }

    /// <summary>
    /// Selects a playlist and returns its runtime with chapters and
    /// streams.
    /// </summary>
    public (TimeSpan duration, IReadOnlyList<BlurayChapter> chapters,
        IReadOnlyList<BlurayStream> audio, IReadOnlyList<BlurayStream> subtitles) SelectPlaylist(uint playlist)
    {
        lock (_gate)
        {
            if (_disposed) return (TimeSpan.Zero, [], [], []);
            // Selecting moves the read position, so the counter is bumped even when the select
            // fails; a reader holding the old value then gets 0 instead of bytes from the wrong
            // place.
            _placement++;
            if (BlurayNative.bd_select_playlist(_handle, playlist) != 1)
            {
                MediaLog.Write($"[bluray] bd_select_playlist({playlist}) failed");
                return (TimeSpan.Zero, [], [], []);
            }
            var ptr = BlurayNative.bd_get_playlist_info(_handle, playlist, 0);
            if (ptr == IntPtr.Zero) return (TimeSpan.Zero, [], [], []);
            try { return ReadTablesLocked(ptr); }
            finally { BlurayNative.bd_free_title_info(ptr); }
        }
    }

    /// <summary>Reads a playlist's chapters and streams without
    /// selecting it.</summary>
    public (TimeSpan duration, IReadOnlyList<BlurayChapter> chapters,
        IReadOnlyList<BlurayStream> audio, IReadOnlyList<BlurayStream> subtitles) DescribePlaylist(uint playlist)
    {
        lock (_gate)
        {
            if (_disposed) return (TimeSpan.Zero, [], [], []);
            var ptr = BlurayNative.bd_get_playlist_info(_handle, playlist, 0);
            if (ptr == IntPtr.Zero)
            {
                MediaLog.Write($"[bluray] no playlist info for {playlist}");
                return (TimeSpan.Zero, [], [], []);
            }
            try { return ReadTablesLocked(ptr); }
            finally { BlurayNative.bd_free_title_info(ptr); }
        }
    }

    /// <summary>
    /// Selects a title and returns its chapters and streams.
    /// </summary>
    public (IReadOnlyList<BlurayChapter> chapters,
        IReadOnlyList<BlurayStream> audio, IReadOnlyList<BlurayStream> subtitles) SelectTitle(uint index)
    {
        lock (_gate)
        {
            if (_disposed) return ([], [], []);
            _placement++;
            if (BlurayNative.bd_select_title(_handle, index) != 1)
                MediaLog.Write($"[bluray] bd_select_title({index}) failed");
            return ReadTitleTablesLocked(index);
        }
    }

    public (IReadOnlyList<BlurayChapter> chapters,
        IReadOnlyList<BlurayStream> audio, IReadOnlyList<BlurayStream> subtitles) DescribeTitle(uint index)
    {
        lock (_gate)
            return _disposed ? ([], [], []) : ReadTitleTablesLocked(index);
    }

    (IReadOnlyList<BlurayChapter> chapters,
        IReadOnlyList<BlurayStream> audio, IReadOnlyList<BlurayStream> subtitles) ReadTitleTablesLocked(uint index)
    {
        var ptr = BlurayNative.bd_get_title_info(_handle, index, 0);
        if (ptr == IntPtr.Zero) return ([], [], []);
        try
        {
            var (_, chapters, audio, subs) = ReadTablesLocked(ptr);
            return (chapters, audio, subs);
        }
        finally { BlurayNative.bd_free_title_info(ptr); }
    }

    /// <summary>
    /// Reads the runtime and chapters of a title info block, and the
    /// streams of the clip that carries the most of them.
    /// </summary>
    static unsafe (TimeSpan duration, IReadOnlyList<BlurayChapter> chapters,
        IReadOnlyList<BlurayStream> audio, IReadOnlyList<BlurayStream> subtitles) ReadTablesLocked(IntPtr ptr)
    {
        var info = (BlurayNative.BLURAY_TITLE_INFO*)ptr;

        var chapters = new List<BlurayChapter>((int)info->ChapterCount);
        for (uint i = 0; i < info->ChapterCount; i++)
        {
            var c = ((BlurayNative.BLURAY_TITLE_CHAPTER*)((IntPtr)info->Chapters + i * sizeof(BlurayNative.BLURAY_TITLE_CHAPTER)))[0];
            // Chapter numbers shown to users start at 1, while libbluray's Idx starts at 0.
            chapters.Add(new BlurayChapter((int)c.Idx + 1, Ticks(c.Start), Ticks(c.Duration)));
        }

        // The clip carrying the most streams.
        var clip = RichestClip(info);
        var audio = clip is not null ? ReadStreams(clip->AudioStreams, clip->AudioStreamCount) : [];
        var subtitles = clip is not null ? ReadStreams(clip->PgStreams, clip->PgStreamCount) : [];

        return (Ticks(info->Duration), chapters, audio, subtitles);
    }

    static unsafe BlurayNative.BLURAY_CLIP_INFO* RichestClip(BlurayNative.BLURAY_TITLE_INFO* info)
    {
        if (info->Clips is null || info->ClipCount == 0) return null;
        var best = info->Clips;
        for (uint i = 1; i < info->ClipCount; i++)
        {
            var clip = info->Clips + i;
            int total(BlurayNative.BLURAY_CLIP_INFO* c) => c->AudioStreamCount + c->PgStreamCount;
            if (total(clip) > total(best)) best = clip;
        }
        return best;
    }

    static unsafe IReadOnlyList<BlurayStream> ReadStreams(BlurayNative.BLURAY_STREAM_INFO* streams, byte count)
    {
        if (streams is null || count == 0) return [];
        var result = new List<BlurayStream>(count);
        for (int i = 0; i < count; i++)
        {
            var s = streams[i];
            // Stream numbers are 1-based positions in the clip's table, which is the numbering
            // SelectAudioStream and SelectSubtitleStream pass on.
            result.Add(new BlurayStream(i + 1, s.Pid, s.Language, s.CodingType));
        }
        return result;
    }

    /// <summary>
    /// Bytes of the selected title.
    /// </summary>
    public long TitleSize
    {
        get { lock (_gate) return _disposed ? 0 : BlurayNative.bd_get_title_size(_handle); }
    }

    public long Position
    {
        get { lock (_gate) return _disposed ? 0 : BlurayNative.bd_tell(_handle); }
    }

    public int Read(IntPtr buffer, int length)
    {
        lock (_gate) return _disposed ? 0 : BlurayNative.bd_read(_handle, buffer, length);
    }

    /// <summary>
    /// A counter of position changes made by selecting or seeking.
    /// </summary>
    public long Placement { get { lock (_gate) return _placement; } }

    /// <summary>
    /// A read that only happens if the placement has not moved since the
    /// caller saw it.
    /// </summary>
    public int Read(IntPtr buffer, int length, long placement)
    {
        lock (_gate)
        {
            // A mismatch means a select or seek happened after the caller sampled Placement, so
            // the read is dropped rather than returning bytes from the new position.
            if (_disposed || placement != _placement) return 0;
            return BlurayNative.bd_read(_handle, buffer, length);
        }
    }

    public long Seek(long position)
    {
        lock (_gate)
        {
            if (_disposed) return 0;
            _placement++;
            return BlurayNative.bd_seek(_handle, (ulong)Math.Max(0, position));
        }
    }

    public TimeSpan SeekTime(TimeSpan position)
    {
        lock (_gate)
        {
            if (_disposed) return TimeSpan.Zero;
            _placement++;
            // Negative positions clamp to 0 before the cast; 2.5 seconds becomes 225000 ticks.
            var ticks = (ulong)Math.Max(0, position.TotalSeconds * 90_000);
            BlurayNative.bd_seek_time(_handle, ticks);
            // The time is read back under the same lock, so it reflects where libbluray actually
            // landed rather than the requested time.
            return CurrentTimeLocked();
        }
    }

    /// <summary>
    /// Seeks only if the placement still matches what the caller saw -
    /// and reads the landing time under the same lock, so nothing can
    /// move it in between.
    /// </summary>
    public TimeSpan? SeekTimeInStream(TimeSpan position, long placement)
    {
        lock (_gate)
        {
            // Unlike SeekTime, this does not bump the counter, so a caller's own seek keeps its
            // placement valid for the reads that follow.
            if (_disposed || placement != _placement) return null;
            var ticks = (ulong)Math.Max(0, position.TotalSeconds * 90_000);
            BlurayNative.bd_seek_time(_handle, ticks);
            return CurrentTimeLocked();
        }
    }

    public bool SeekInStream(long position, long placement)
    {
        lock (_gate)
        {
            // Also leaves the counter unchanged; only seeks and selects that are not gated on a
            // placement invalidate other readers.
            if (_disposed || placement != _placement) return false;
            BlurayNative.bd_seek(_handle, (ulong)Math.Max(0, position));
            return true;
        }
    }

    /// <summary>
    /// The playback position, as libbluray reports it.
    /// </summary>
    public TimeSpan CurrentTime
    {
        get { lock (_gate) return _disposed ? TimeSpan.Zero : CurrentTimeLocked(); }
    }

    TimeSpan CurrentTimeLocked() =>
        TimeSpan.FromSeconds(Math.Max(0, BlurayNative.bd_tell_time(_handle)) / 90_000d);

    public void SelectAudioStream(int number)
    {
        lock (_gate)
        {
            if (_disposed) return;
            // The stream is always enabled; audio cannot be switched off through this call.
            BlurayNative.bd_select_stream(_handle, 0u, (uint)number, 1);
        }
    }

    public void SelectSubtitleStream(int number, bool enable)
    {
        lock (_gate)
        {
            if (_disposed) return;
            // The number is raised to at least 1, so disabling subtitles with 0 still passes a
            // valid stream number.
            BlurayNative.bd_select_stream(_handle, 1u,
                (uint)Math.Max(1, number), (uint)(enable ? 1 : 0));
        }
    }

    /// <summary>
    /// Calls libbluray while holding the handle's gate, which keeps the
    /// handle from being closed underneath the call.
    /// </summary>
    internal T WithHandle<T>(Func<IntPtr, T> action, T fallback)
    {
        // The action runs inside the gate, so it must not call back into members of this class
        // that take the gate from another thread while waiting on it.
        lock (_gate) return _disposed ? fallback : action(_handle);
    }

    static Stream? OpenByteSource(string target)
    {
        // Any target beginning with http goes through range requests; everything else is opened as
        // a local file, such as a disc image.
        if (target.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            return HttpRangeStream.TryOpen(target);
        try
        {
            // Random access tells the cache manager that readahead is
            // wasted.
            return new FileStream(target, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite, 64 * 1024, FileOptions.RandomAccess);
        }
        catch (Exception ex)
        {
            MediaLog.Write("[bluray] " + ex.Message);
            return null;
        }
    }

    // libbluray counts time in 90 kHz ticks.
    static TimeSpan Ticks(ulong ticks90k) => TimeSpan.FromSeconds(ticks90k / 90_000d);

    static string Redact(string target)
    {
        if (!target.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return target;
        // The query part is dropped before logging, so parameters carried after '?' never reach
        // the log.
        return target.Split('?', 2)[0];
    }

    public void Dispose()
    {
        lock (_gate)
        {
            // A second Dispose returns early, and every other member checks _disposed under the
            // same gate, so none of them can use a closed handle.
            if (_disposed) return;
            _disposed = true;
            if (_handle != IntPtr.Zero)
            {
                BlurayNative.bd_close(_handle);
                _handle = IntPtr.Zero;
            }
        }
        // The sources are disposed only after the handle is closed and outside the gate, so no
        // libbluray callback can reach a disposed reader.
        _source?.Dispose();
        _folderSource?.Dispose();
        // Keeps the read delegate reachable until after bd_close, since libbluray may call back
        // through it right up to the close.
        GC.KeepAlive(_readBlocks);
    }
}
