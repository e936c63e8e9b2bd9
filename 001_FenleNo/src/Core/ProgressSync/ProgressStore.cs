using System.Linq;

namespace FenleNo.Core.ProgressSync;

// Per-item resume positions and watched marks, shared between devices through
// the cloud-attached state file.
//
// A stored position is a (byte offset, scroll fraction, size) triple for text
// items and (page, fraction, pages) for PDFs; the fraction is what gets
// restored once the file's new layout is known, so "the same content, a
// different layout" lands where it belonged.
public static class ProgressStore
{
    public const string KindVideo = "video";
    public const string KindPdf = "pdf";
    public const string KindText = "text";
    public const string KindBook = "book";

    public const string FPos = "pos";
    public const string FPlayed = "played";
    public const string FAudio = "audio";
    public const string FSub = "sub";
    public const string FSubFiles = "subFiles";
    public const string FAudioDelay = "audioDelay";
    public const string FSubDelay = "subDelay";
    public const string FRotate = "rotate";
    public const string FAspect = "aspect";
    public const string FProjection = "projection";

    // The stored value for "subtitles off".
    public const string SubOff = "off";

    // Moving at least CountedMoveMs away from where the session started counts
    // as real playback; a position within EndZoneMs of the end marks the item
    // watched, and positions within StartZoneMs of the start are not saved.
    private const long CountedMoveMs = 30_000L;
    private const long EndZoneMs = 30_000L;
    private const long StartZoneMs = 5_000L;

    // A pause this long starts a new session.
    private const long SessionGapMs = 15L * 60 * 1000;

    // Items kept before the least recently stamped ones are trimmed.
    private const int LocalMaxItems = 20_000;

    /// <summary>
    /// Every change inside this window joins one write of the whole account file. The first change
    /// arms the timer and later ones only ride along.
    /// </summary>
    private const int PersistDelayMs = 2000;

    /// <summary>
    /// Guards every static field below. Changed and Incoming are raised only after the lock is
    /// released, so a handler may call back into the store.
    /// </summary>
    private static readonly object Gate = new();

    private static string _dir;
    private static Account _account;

    // (set when the last LoadAccount could not read the account file)
    private static bool _accountUnread;

    // (debounced write of the account file)
    private static System.Threading.Timer _pendingWrite;

    // (the current video session - guarded by Gate)
    private static Session _session;

    // (track picked before the session could be judged)
    private static bool _pendingUserAudio;
    private static bool _pendingUserSubtitle;

    /// <summary>
    /// Increments on every Bump. Readers can compare it with a remembered value instead of
    /// subscribing to Changed.
    /// </summary>
    private static long _revision;

    // (newest remote position stamp already reported, per key)
    private static readonly System.Collections.Generic.Dictionary<string, long> RemoteSeen = new(System.StringComparer.Ordinal);

    private static readonly Global GlobalState = new();

    // (fires when a newer position arrives from another device, so an open
    // player can offer to reopen there)
    public sealed record IncomingPosition(string Key, string DeviceName, long PositionMs, long Stamp);

    // (who saved a position, for the finish-screen row)
    public sealed record Origin(string DeviceId, string DeviceName, long AtMs, bool IsThisDevice);

    public abstract record SubtitleChoice
    {
        public sealed record Off : SubtitleChoice
        {
            public static readonly Off Instance = new();
        }

        public sealed record Track(int Index, TrackRef Ref) : SubtitleChoice;
    }

    public sealed record AudioChoice(int Index, TrackRef Ref);

    public sealed record VideoState(
        string Key,
        long? PositionMs,
        long DurationMs,
        JsonObject Disc,
        Origin PositionOrigin,
        long? PlayedAtMs,
        int PlayCount,
        Origin PlayedOrigin,
        AudioChoice Audio,
        SubtitleChoice Subtitle,
        int Rotation,
        bool FlipHorizontal,
        bool FlipVertical,
        string Aspect,
        string Projection,
        long UpdatedAtMs,
        long PositionStamp);

    public sealed record PdfPosition(int Page, double? Fraction, int Pages, Origin Origin, int? OwnPage, double? OwnFraction);

    public sealed record TextPosition(long Byte, double Fraction, long Size, string Text, Origin Origin, long? OwnByte, double? OwnFraction, string OwnText);

    public sealed record BookPosition(int Sec, long Byte, double Fraction, string Text, Origin Origin, int? OwnSec, long? OwnByte, double? OwnFraction, string OwnText);

    public sealed record VideoSummary(long? PositionMs, long DurationMs, bool Played, long UpdatedAtMs);

    public sealed record Adjustments(
        System.Collections.Generic.IReadOnlyDictionary<string, long> AudioDelayMs,
        System.Collections.Generic.IReadOnlyDictionary<string, long> SubtitleDelayMs,
        long UpdatedAtMs);

    /// <summary>
    /// The revision is read with Interlocked because Bump increments it outside the lock.
    /// </summary>
    public static long Revision => System.Threading.Interlocked.Read(ref _revision);

    public static event System.Action Changed;

    // A newer position from another device. Fires at most once per
    // (key, stamp).
    public static event System.Action<IncomingPosition> Incoming;

    // Claims the previous version's progress for the given account once - existing installs
    // must not lose resume points on update. Invoked while the store lock is
    // held, right after the account file is opened.
    public static System.Action<Account, string> LegacyImport { get; set; }

    // milliseconds added to the clock before every stamp this device writes
    public static long ClockOffsetMs
    {
        // The offset is held as a long so reads and writes are atomic on every platform without
        // taking Gate.
        get => System.Threading.Interlocked.Read(ref _clockOffsetMs);
        set => System.Threading.Interlocked.Exchange(ref _clockOffsetMs, value);
    }

    private static long _clockOffsetMs;

    // (the account being read and written)
    public static string AccountKey()
    {
        lock (Gate)
        {
            // An empty string means no folder has been initialised yet.
            return EnsureAccountLocked()?.Key ?? "";
        }
    }

    // Store folder at <DataDir>/progress_sync/.
    public static void Init(string dataDir)
    {
        lock (Gate)
        {
            // Init is idempotent. A second call keeps the first folder, and ResetForTests clears
            // _dir to allow reopening.
            if (_dir != null) return;
            _dir = System.IO.Path.Combine(dataDir, "progress_sync");
            System.IO.Directory.CreateDirectory(_dir);
            LoadGlobal();
        }
    }

    // (every sync operation acts on the account current at that moment.
    // Called on each login and registration.)
    //
    // An unstamped "_" folder is adopted by the account's new key instead of
    // left behind, so an anonymous-mode install's signed-out progress is not
    // lost.
    public static void SwitchAccount(string userName)
    {
        if (string.IsNullOrWhiteSpace(userName)) return;
        var key = SyncNames.AccountFolder(userName);
        lock (Gate)
        {
            // Switching to the account that is already open keeps its session and pending timer
            // untouched.
            if (_account?.Key == key) return;
            // The previous account's pending changes must reach its own file before _account is
            // replaced. Otherwise the next timed flush would write them into the new account's
            // file.
            FlushLocked();
            _account = null;
            if (_dir != null)
            {
                var wanted = System.IO.Path.Combine(_dir, key);
                var legacy = System.IO.Path.Combine(_dir, "_");
                try
                {
                    // The folder is adopted only when the new account has no folder yet, so an
                    // existing account's state is never overwritten. A failed move leaves the "_"
                    // folder in place and opens an empty account.
                    if (!System.IO.Directory.Exists(wanted) && System.IO.Directory.Exists(legacy))
                        System.IO.Directory.Move(legacy, wanted);
                }
                catch (System.IO.IOException) { }
            }
            GlobalState.LastAccount = key;
            SaveGlobal();
            EnsureAccountLocked();
        }
        // Bump runs outside the lock so Changed handlers can read the new account's state.
        Bump();
    }

    public static string StoreDirectory

    {
        get { lock (Gate) return _dir; }
    }
    public static string DeviceId
    {
        get { lock (Gate) return GlobalState.DeviceId; }
    }

    // Fields stamped without a device id take the adopted one.
    public static void AdoptDeviceId(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return;
        lock (Gate)
        {
            // The same id again is a no-op, so repeated calls at startup do not rewrite
            // global.json.
            if (GlobalState.DeviceId == id) return;
            GlobalState.DeviceId = id;
            SaveGlobal();
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            var schedule = false;
            foreach (var item in acct.State.Items.Values)
                foreach (var (name, f) in item.Fields.ToList())
                    if (f.Device.Length == 0)
                    {
                        item.Fields[name] = new SyncField(f.Stamp, id, f.Value, f.Extra);
                        schedule = true;
                    }
            if (schedule) SchedulePersistLocked();
        }
    }

    // Video library v2: the two roots a device supplies from configuration.
    // Video progress syncs only inside the cloud root; the local root never
    // produces a progress record, so a file with the same name on two devices
    // cannot overwrite another device's position. Unconfigured cloud roots
    // accept any key - the desktop player passes a file path that was never
    // configured.
    public static void SetRoots(System.Collections.Generic.IEnumerable<string> cloudRoots, System.Collections.Generic.IEnumerable<string> localRoots)
    {
        var cloud = new System.Collections.Generic.HashSet<string>(cloudRoots, System.StringComparer.Ordinal);
        var local = new System.Collections.Generic.HashSet<string>(localRoots, System.StringComparer.Ordinal);
        lock (Gate)
        {
            // An unchanged configuration does not touch global.json. Set comparison ignores order,
            // so the same roots listed differently are equal.
            if (GlobalState.CloudRoots.SetEquals(cloud) && GlobalState.LocalRoots.SetEquals(local))
                return;
            GlobalState.CloudRoots = cloud;
            GlobalState.LocalRoots = local;
            SaveGlobal();
        }
    }

    // (a key whose source root configuration cannot prove is cloud-backed is
    // treated as local-only)
    public static bool IsSyncable(string key)
    {
        // Keys must be absolute, and anything under /external/ or carrying a URL scheme is never
        // synced.
        if (!key.StartsWith('/') || key.StartsWith("/external/", System.StringComparison.Ordinal) ||
            key.Contains("://", System.StringComparison.Ordinal)) return false;
        // The first path segment is the root. For "/Movies/a.mkv" the root is "Movies"; for
        // "/Movies" it is "Movies" as well.
        var cut = key.IndexOf('/', 1);
        var root = cut < 0 ? key[1..] : key.Substring(1, cut - 1);
        if (root.Length == 0) return false;
        lock (Gate)
        {
            // Local roots win over cloud roots when a name is in both sets.
            if (GlobalState.LocalRoots.Contains(root)) return false;
            return GlobalState.CloudRoots.Count == 0 || GlobalState.CloudRoots.Contains(root);
        }
    }

    // The per-item state together with where each part of it came from. The
    // shared-item resume sheet compares the two positions, so it needs devices
    // and times, not just the winning value.
    public static VideoState Video(string path)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return null;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return null;
            acct.State.Items.TryGetValue(key, out var item);
            acct.Local.TryGetValue(key, out var local);
            if (item == null && local == null) return null;
            var me = GlobalState.DeviceId;
            SyncField pos = null;
            item?.Fields.TryGetValue(FPos, out pos);
            var l = local?.GetObject(FPos);
            var at = l?.GetLong("at") ?? 0L;
            long? ms = null;
            long dur = 0L;
            JsonObject disc = null;
            Origin posOrigin = null;
            // The local position wins only while no newer synced stamp arrived after it was saved
            // (see LocalWins). A local win carries no origin, because it came from this device.
            if (l != null && LocalWins(l, pos))
            {
                ms = l.GetLong("ms");
                dur = l.GetLong("dur") ?? 0L;
                disc = l.GetObject("disc");
            }
            else if (pos != null)
            {
                if (pos.Value is JsonObject r)
                {
                    ms = r.GetLong("ms");
                    dur = r.GetLong("dur") ?? 0L;
                    disc = r.GetObject("disc");
                }
                posOrigin = OriginOf(acct, pos, me);
            }
            // a position outside the file is no position
            if (ms.HasValue && (ms.Value < 0 || (dur > 0 && ms.Value > dur))) ms = null;
            SyncField played = null;
            item?.Fields.TryGetValue(FPlayed, out played);
            var p = played?.Value as JsonObject;
            var rot = FieldValue(item, FRotate) as JsonObject;
            return new VideoState(key, ms, dur, disc, posOrigin,
                p != null ? (p.GetLong("at") ?? played.Stamp / 1000) : null,
                (int)(p?.GetLong("n") ?? 0),
                played != null && played.Value != null ? OriginOf(acct, played, me) : null,
                AudioChoiceOf(item, local),
                SubtitleChoiceOf(item, local),
                (int)(rot?.GetLong("deg") ?? 0),
                rot?.GetBool("flipH") ?? false,
                rot?.GetBool("flipV") ?? false,
                FieldValue(item, FAspect) as string,
                FieldValue(item, FProjection) as string,
                System.Math.Max(at, (item?.NewestStamp() ?? 0) / 1000),
                PositionStampLocked(acct, key));
        }
    }

    private static object FieldValue(SyncItem item, string field)
    {
        return item != null && item.Fields.TryGetValue(field, out var f) ? f.Value : null;
    }

    // (a local choice is the list [stamp, index]; a missing entry reads as -1)
    private static (long, int)? LocalChoice(JsonObject local, string name)
    {
        var parts = local?.GetList(name);
        if (parts == null) return null;
        // A list that is too short, or holds non-long entries, reads as stamp -1 or index -1. A
        // stamp of -1 never equals a real field stamp.
        var stamp = parts.Count > 0 && parts[0] is long l ? l : -1L;
        var index = parts.Count > 1 && parts[1] is long i ? (int)i : -1;
        return (stamp, index);
    }

    // (prefer the synced value; the local list's index applies only while its
    // stamp matches the synced one, otherwise the index is -1)
    private static AudioChoice AudioChoiceOf(SyncItem item, JsonObject local)
    {
        SyncField f = null;
        item?.Fields.TryGetValue(FAudio, out f);
        var l = LocalChoice(local, FAudio);
        var r = TrackRef.FromTree(f?.Value);
        // The local index is trusted only when it was saved beside this exact synced stamp. After
        // another device changes the track, the index reads -1 and the caller must resolve the
        // TrackRef.
        if (f != null && l.HasValue && l.Value.Item1 == f.Stamp)
            return new AudioChoice(l.Value.Item2, r);
        if (f != null && f.Value != null) return new AudioChoice(-1, r);
        // A local choice without any synced field is used as long as it names a real track.
        if (l.HasValue && l.Value.Item2 >= 0) return new AudioChoice(l.Value.Item2, null);
        return null;
    }

    // (a synced "off" is an explicit Off, distinct from never choosing; a
    // local list with no index but a stamp is an explicit Off too)
    private static SubtitleChoice SubtitleChoiceOf(SyncItem item, JsonObject local)
    {
        SyncField f = null;
        item?.Fields.TryGetValue(FSub, out f);
        var l = LocalChoice(local, FSub);
        if (f != null && f.Value != null)
        {
            if (f.Value is string s && s == SubOff) return SubtitleChoice.Off.Instance;
            var r = TrackRef.FromTree(f.Value);
            // This is the same stamp-matching rule as for audio. A mismatched local index would
            // point at a track chosen for a different synced value.
            if (!l.HasValue || l.Value.Item1 != f.Stamp)
                return new SubtitleChoice.Track(-1, r);
            return new SubtitleChoice.Track(l.Value.Item2, r);
        }
        if (l.HasValue)
        {
            if (l.Value.Item2 >= 0) return new SubtitleChoice.Track(l.Value.Item2, null);
            // A local list of [stamp > 0, -1] is an Off that was stamped. [0, -1] falls through to
            // null, meaning never chosen.
            if (l.Value.Item1 > 0) return SubtitleChoice.Off.Instance;
        }
        return null;
    }

    // (playback start)
    public static void BeginVideo(string path, long startMs, long baseStamp)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            var duration = acct != null ? CurrentDuration(acct, key) : 0L;
            // A negative start is treated as 0. With an unknown duration (0) the session never
            // starts in the end zone. A session starting within the last 30 s cannot mark the item
            // played until it moves 30 s.
            NewSession(key, System.Math.Max(0L, startMs), duration > 0 && startMs >= duration - EndZoneMs, baseStamp);
        }
    }

    private static Session SessionFor(Account acct, string key, long durationMs)
    {
        var s = _session;
        var now = System.Environment.TickCount64;
        // The same item touched again within SessionGapMs continues the session. LastAt is
        // refreshed, so steady saves keep it alive indefinitely.
        if (s != null && s.Key == key && now - s.LastAt <= SessionGapMs)
        {
            s.LastAt = now;
            return s;
        }
        // A new session starts from the position currently shown and from its base stamp, so a
        // later uncounted local save records what it was saved beside.
        var current = EffectivePositionLocked(acct, key) ?? 0L;
        return NewSession(key, current, durationMs > 0 && current >= durationMs - EndZoneMs, PositionStampLocked(acct, key));
    }

    private static Session NewSession(string key, long startMs, bool inEndZone, long baseStamp)
    {
        // Track picks made while no live session existed are transferred here and then consumed,
        // so they apply to exactly one session.
        var s = new Session(key, startMs, inEndZone, baseStamp) { UserAudio = _pendingUserAudio, UserSubtitle = _pendingUserSubtitle };
        _pendingUserAudio = false;
        _pendingUserSubtitle = false;
        _session = s;
        return s;
    }

    public static void SaveVideo(string path, long positionMs, long durationMs, JsonObject disc = null)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        // An unknown duration, a negative position, or anything in the first 5 s is never saved.
        // Opening an item and closing it immediately leaves its old position intact.
        if (durationMs <= 0 || positionMs < 0) return;
        if (positionMs <= StartZoneMs) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            var s = SessionFor(acct, key, durationMs);
            var now = NowMs();
            // With a 600,000 ms duration, any position at or after 570,000 ms counts as the end.
            var end = positionMs >= durationMs - EndZoneMs;
            // Counted is sticky. Once the playhead has been 30 s or more from the session start,
            // every later save in this session is stamped.
            if (System.Math.Abs(positionMs - s.StartMs) >= CountedMoveMs) s.Counted = true;
            var syncable = IsSyncable(key);
            if (end)
            {
                // One session marks the item finished at most once, so the play count grows by one
                // per viewing rather than per save in the end zone.
                if (s.Finished) return;
                // started in the end zone without moving - no playback, so it
                // must not mark played
                if (s.StartedInEndZone && !s.Counted) return;
                s.Finished = true;
                MarkFinishedLocked(acct, key, now, syncable);
            }
            else if (s.Counted)
            {
                // a counted change stamps the whole item
                RemoveLocal(acct, key, FPos);
                var v = new JsonObject { ["ms"] = positionMs, ["dur"] = durationMs };
                if (disc != null) v["disc"] = disc;
                StampLocked(acct, key, KindVideo, FPos, v, now, syncable);
            }
            else
            {
                // Uncounted moves stay on this device. "base" records the synced stamp the session
                // started from, and a newer remote stamp than that replaces this value.
                var local = new JsonObject { ["ms"] = positionMs, ["dur"] = durationMs, ["at"] = now, ["base"] = s.Base };
                if (disc != null) local["disc"] = disc;
                LocalOf(acct, key)[FPos] = local;
                // The kind is set only for an item that already exists. A purely local position
                // creates no synced item.
                SetKindIfMissing(acct, key, KindVideo);
                SchedulePersistLocked();
            }
        }
        Bump();
    }

    public static void FinishVideo(string path)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            // A stale or different-item session is replaced with a fresh one starting at 0, so a
            // finish call always marks once for a new viewing.
            var s = _session?.Key == key && System.Environment.TickCount64 - _session.LastAt <= SessionGapMs ? _session : null;
            s ??= NewSession(key, 0, false, PositionStampLocked(acct, key));
            if (s.Finished) return;
            s.Finished = true;
            MarkFinishedLocked(acct, key, NowMs(), IsSyncable(key));
        }
        Bump();
    }

    private static void MarkFinishedLocked(Account acct, string key, long now, bool syncable)
    {
        RemoveLocal(acct, key, FPos);
        acct.State.Items.TryGetValue(key, out var item);
        // The count continues from the synced "n", so plays on other devices add up. For an
        // existing n of 2 the new record is n = 3.
        var count = ((FieldValue(item, FPlayed) as JsonObject)?.GetLong("n") ?? 0) + 1;
        // The position is removed before played is stamped, so the played stamp is the newer of
        // the two.
        StampLocked(acct, key, KindVideo, FPos, null, now, syncable);
        StampLocked(acct, key, KindVideo, FPlayed, new JsonObject { ["at"] = now, ["n"] = count }, now, syncable);
    }

    // (Start over writes an explicit removal)
    public static void StartOver(string path)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            RemoveLocal(acct, key, FPos);
            acct.State.Items.TryGetValue(key, out var item);
            // A removal is stamped only when a synced position exists to override. Otherwise
            // clearing the local position is enough and nothing is published.
            if (FieldValue(item, FPos) != null)
                StampLocked(acct, key, KindVideo, FPos, null, NowMs(), IsSyncable(key));
            else
                SchedulePersistLocked();
            // The new session starts at 0 from the current stamp. A following uncounted save is
            // then based on the removal just written.
            NewSession(key, 0, false, PositionStampLocked(acct, key));
        }
        Bump();
    }

    // (Mark as watched / unwatched)
    public static void SetWatched(string path, bool watched)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            var now = NowMs();
            var syncable = IsSyncable(key);
            if (watched) MarkFinishedLocked(acct, key, now, syncable);
            else StampLocked(acct, key, KindVideo, FPlayed, null, now, syncable);
            // Urgent is persisted with the account file, so the flag survives a restart until
            // something clears it.
            if (syncable) acct.Urgent = true;
        }
        Bump();
    }

    // The current session counts once the user changes audio or subtitles -
    // "picked before the session could be judged" is held until the session
    // exists.
    public static void NoteUserPickedAudio()
    {
        lock (Gate)
        {
            var s = _session;
            // A session idle longer than SessionGapMs would be replaced by the next save, so the
            // pick is parked for that next session instead.
            if (s != null && System.Environment.TickCount64 - s.LastAt <= SessionGapMs) s.UserAudio = true;
            else _pendingUserAudio = true;
        }
    }
    public static void NoteUserPickedSubtitle()
    {
        lock (Gate)
        {
            var s = _session;
            if (s != null && System.Environment.TickCount64 - s.LastAt <= SessionGapMs) s.UserSubtitle = true;
            else _pendingUserSubtitle = true;
        }
    }

    // (a stamped change comes only from the user's own pick in the current
    // session)
    public static void SaveTracks(
        string path,
        int audioIndex,
        TrackRef audioRef,
        int subtitleIndex,
        TrackRef subtitleRef)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            // Only a session for this item is considered. Its age is not checked here.
            var s = _session?.Key == key ? _session : null;
            var now = NowMs();
            var syncable = IsSyncable(key);
            acct.State.Items.TryGetValue(key, out var item);
            acct.Local.TryGetValue(key, out var local);
            var dirty = false;
            if (audioIndex >= 0)
            {
                SyncField f = null;
                item?.Fields.TryGetValue(FAudio, out f);
                var l = LocalChoice(local, FAudio);
                var r = audioRef?.ToTree();
                // Only a pick the user made in this session, with a resolvable TrackRef, may write
                // a synced audio stamp. Automatic selections never overwrite another device's
                // choice.
                if (s?.UserAudio == true && r != null)
                {
                    // a changed choice advances the item
                    if (f == null || !SameValue(f.Value, r))
                    {
                        var stamp = StampLocked(acct, key, KindVideo, FAudio, r, now, syncable);
                        // The local list records the stamp it belongs to, so AudioChoiceOf can
                        // trust the index until that stamp is superseded.
                        LocalOf(acct, key)[FAudio] = new System.Collections.Generic.List<object> { stamp, (long)audioIndex };
                    }
                    else if (l?.Item1 != f.Stamp || l?.Item2 != audioIndex)
                    {
                        LocalOf(acct, key)[FAudio] = new System.Collections.Generic.List<object> { f.Stamp, (long)audioIndex };
                        dirty = true;
                    }
                }
                else if (f != null && l?.Item1 == f.Stamp)
                {
                    // a local change beside a stamped value is written to
                    // the local part only
                    if (l?.Item2 != audioIndex)
                    {
                        LocalOf(acct, key)[FAudio] = new System.Collections.Generic.List<object> { f.Stamp, (long)audioIndex };
                        dirty = true;
                    }
                }
                else if (f == null || f.Value == null)
                {
                    // an unsynced choice is kept locally with stamp 0
                    if (l?.Item1 != 0 || l?.Item2 != audioIndex)
                    {
                        LocalOf(acct, key)[FAudio] = new System.Collections.Generic.List<object> { 0L, (long)audioIndex };
                        dirty = true;
                    }
                }
            }

            SyncField sf = null;
            item?.Fields.TryGetValue(FSub, out sf);
            var ls = LocalChoice(local, FSub);
            if (s?.UserSubtitle == true)
            {
                // a "Subtitles off" choice becomes an explicit off stamp,
                // distinct from "never chose"
                object r = subtitleIndex >= 0 ? subtitleRef?.ToTree() : SubOff;
                if (r == null)
                {
                    if (ls?.Item1 != 0 || ls?.Item2 != subtitleIndex)
                    {
                        LocalOf(acct, key)[FSub] = new System.Collections.Generic.List<object> { 0L, (long)subtitleIndex };
                        dirty = true;
                    }
                }
                else if (sf == null || !SameValue(sf.Value, r))
                {
                    var stamp = StampLocked(acct, key, KindVideo, FSub, r, now, syncable);
                    LocalOf(acct, key)[FSub] = new System.Collections.Generic.List<object> { stamp, (long)subtitleIndex };
                }
                else if (ls?.Item1 != sf.Stamp || ls?.Item2 != subtitleIndex)
                {
                    LocalOf(acct, key)[FSub] = new System.Collections.Generic.List<object> { sf.Stamp, (long)subtitleIndex };
                    dirty = true;
                }
            }
            else if (sf != null && ls?.Item1 == sf.Stamp)
            {
                // A non-user change to "no subtitle" is ignored here, so an automatic off never
                // hides a track chosen before.
                if (ls?.Item2 != subtitleIndex && subtitleIndex >= 0)
                {
                    LocalOf(acct, key)[FSub] = new System.Collections.Generic.List<object> { sf.Stamp, (long)subtitleIndex };
                    dirty = true;
                }
            }
            else if (sf == null || sf.Value == null)
            {
                // without a user pick only a track index is kept locally
                if (subtitleIndex >= 0)
                {
                    if (ls?.Item1 != 0 || ls?.Item2 != subtitleIndex)
                    {
                        LocalOf(acct, key)[FSub] = new System.Collections.Generic.List<object> { 0L, (long)subtitleIndex };
                        dirty = true;
                    }
                }
            }

            if (dirty)
            {
                // An item is created for local-only track data so the key has an entry carrying
                // the video kind.
                if (!acct.State.Items.ContainsKey(key))
                    acct.State.Items[key] = new SyncItem(new JsonObject { ["kind"] = KindVideo });
                SchedulePersistLocked();
            }
        }
        Bump();
    }

    // No rotation and neither flip is stored as null.
    public static void SetRotation(string path, int degrees, bool flipHorizontal, bool flipVertical)
    {
        object value = null;
        if (degrees != 0 || flipHorizontal || flipVertical)
        {
            value = new JsonObject
            {
                ["deg"] = (long)(((degrees % 360) + 360) % 360),
                ["flipH"] = flipHorizontal,
                ["flipV"] = flipVertical,
            };
        }
        SetFieldIfChanged(path, FRotate, value);
    }

    public static void SetAspect(string path, string aspect) => SetFieldIfChanged(path, FAspect, aspect);

    // the stored projection mode
    public static void SetProjection(string path, string projection) => SetFieldIfChanged(path, FProjection, projection);

    private static void SetFieldIfChanged(string path, string field, object value)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            SyncField existing = null;
            if (acct.State.Items.TryGetValue(key, out var item)) item.Fields.TryGetValue(field, out existing);
            // Clearing a field that was never set writes nothing, so no empty stamp is published.
            if (existing == null && value == null) return;
            // Values are compared in canonical JSON form, so an unchanged setting creates no new
            // stamp.
            if (existing != null && SameValue(existing.Value, value)) return;
            StampLocked(acct, key, KindVideo, field, value, NowMs(), IsSyncable(key));
        }
        Bump();
    }

    // Downloaded subtitle files play through the same player, and the player
    // should open with the subtitle that was showing rather than with none.
    public static (System.Collections.Generic.IReadOnlyList<string> Files, string Showing) SubtitleFiles(string video)
    {
        var key = SyncNames.ItemKey(video);
        if (key == null) return (System.Array.Empty<string>(), null);
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null || !acct.State.Items.TryGetValue(key, out var item) ||
                FieldValue(item, FSubFiles) is not JsonObject o)
                return (System.Array.Empty<string>(), null);
            var files = o.GetList("files")?.OfType<string>().ToList() ?? new System.Collections.Generic.List<string>();
            return (files, o.GetString("showing"));
        }
    }

    // Origin of the synced subtitle file list: "added elsewhere" has to mean
    // added *elsewhere*, so a device's own additions are not announced to
    // itself on the next replay.
    public static Origin SubtitleFilesOrigin(string video)
    {
        var key = SyncNames.ItemKey(video);
        if (key == null) return null;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            return acct != null && acct.State.Items.TryGetValue(key, out var item) &&
                   item.Fields.TryGetValue(FSubFiles, out var f)
                ? OriginOf(acct, f, GlobalState.DeviceId)
                : null;
        }
    }

    public static void SetSubtitleFiles(string video, System.Collections.Generic.IReadOnlyList<string> files, string showing)
    {
        // An empty list clears the field. A "showing" entry that is not one of the files is stored
        // as null, so the player is never pointed at a missing file.
        var value = files.Count == 0
            ? null
            : new JsonObject
            {
                ["files"] = files.Select(f => (object)f).ToList(),
                ["showing"] = showing != null && files.Contains(showing) ? showing : null,
            };
        SetFieldIfChanged(video, FSubFiles, value);
    }

    // Device-local playback data that deliberately never leaves this device.
    public static object LocalExtra(string path, string name)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return null;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            return acct != null && acct.Local.TryGetValue(key, out var l) ? l.Get(name) : null;
        }
    }

    public static void SetLocalExtra(string path, string name, object value)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            // Setting null removes the entry, and the item's local record disappears once it is
            // empty.
            if (value == null) { RemoveLocal(acct, key, name); return; }
            LocalOf(acct, key)[name] = value;
            SchedulePersistLocked();
        }
    }

    // per-track delay maps, milliseconds
    public static Adjustments GetAdjustments(string path)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return null;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return null;
            acct.Local.TryGetValue(key, out var local);
            var l = local?.GetObject("adj");
            var at = l?.GetLong("at") ?? 0;
            var audio = LongMap(l?.Get("a"));
            var subtitle = LongMap(l?.Get("s"));
            // a newer synced stamp wins; otherwise the local value stands
            acct.State.Items.TryGetValue(key, out var item);
            SyncField fa = null;
            SyncField fs = null;
            item?.Fields.TryGetValue(FAudioDelay, out fa);
            item?.Fields.TryGetValue(FSubDelay, out fs);
            // The local "at" is in milliseconds and the stamps are in a unit 1000 times finer,
            // hence the multiplication. A local save at 1,000 ms loses to any stamp above
            // 1,000,000.
            if (fa != null && fa.Stamp > at * 1000) audio = LongMap(fa.Value);
            if (fs != null && fs.Stamp > at * 1000) subtitle = LongMap(fs.Value);
            // Returns null only when neither a local nor a synced adjustment exists. Empty maps
            // are still returned when a field exists but holds nothing.
            if (l == null && fa == null && fs == null) return null;
            return new Adjustments(audio, subtitle, at);
        }
    }

    public static void SaveAdjustments(
        string path,
        System.Collections.Generic.IReadOnlyDictionary<string, long> audioDelayMs,
        System.Collections.Generic.IReadOnlyDictionary<string, long> subtitleDelayMs)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            var now = NowMs();
            var syncable = IsSyncable(key);
            acct.Local.TryGetValue(key, out var l);
            var existing = l?.GetObject("adj");
            // A zero delay is the same as no entry, so resetting a track to 0 removes it rather
            // than storing 0.
            var audio = audioDelayMs.Where(kv => kv.Value != 0).ToDictionary(kv => kv.Key, kv => kv.Value, System.StringComparer.Ordinal);
            var subtitle = subtitleDelayMs.Where(kv => kv.Value != 0).ToDictionary(kv => kv.Key, kv => kv.Value, System.StringComparer.Ordinal);
            // An unchanged local map skips both the local write and any stamping.
            if (existing != null && SameMap(LongMap(existing.Get("a")), audio) &&
                SameMap(LongMap(existing.Get("s")), subtitle)) return;
            if (audio.Count == 0 && subtitle.Count == 0)
                l?.Remove("adj");
            else
                LocalOf(acct, key)["adj"] = new JsonObject
                {
                    ["a"] = ToJson(audio),
                    ["s"] = ToJson(subtitle),
                    ["at"] = now,
                };
            // only file: tokens and numeric index keys sync; any other
            // token stays local-only
            var syncedAudio = SyncedDelays(audio);
            var syncedSub = SyncedDelays(subtitle);
            acct.State.Items.TryGetValue(key, out var item);
            // A null synced field and an empty object compare equal, so removing the last delay
            // does not stamp again when nothing was synced.
            if (!SameValue(FieldValue(item, FAudioDelay) ?? new JsonObject(), syncedAudio ?? new JsonObject()))
                StampLocked(acct, key, KindVideo, FAudioDelay, syncedAudio, now, syncable);
            if (!SameValue(FieldValue(item, FSubDelay) ?? new JsonObject(), syncedSub ?? new JsonObject()))
                StampLocked(acct, key, KindVideo, FSubDelay, syncedSub, now, syncable);
            SchedulePersistLocked();
        }
        Bump();
    }

    // tokens the synced delay object may carry: file:<id> and numeric index keys
    private static JsonObject SyncedDelays(System.Collections.Generic.Dictionary<string, long> byKey)
    {
        var o = new JsonObject();
        foreach (var (k, v) in byKey)
            if (k.StartsWith("file:", System.StringComparison.Ordinal) || int.TryParse(k, out _)) o[k] = v;
        return o.Count > 0 ? o : null;
    }

    private static JsonObject ToJson(System.Collections.Generic.Dictionary<string, long> map)
    {
        var o = new JsonObject();
        foreach (var (k, v) in map) o[k] = v;
        return o;
    }

    private static bool SameMap(System.Collections.Generic.IReadOnlyDictionary<string, long> a, System.Collections.Generic.IReadOnlyDictionary<string, long> b)
        => a.Count == b.Count && a.All(kv => b.TryGetValue(kv.Key, out var v) && v == kv.Value);

    public static PdfPosition GetPdfPosition(string path)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return null;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null || !acct.State.Items.TryGetValue(key, out var item) ||
                !item.Fields.TryGetValue(FPos, out var f) || f.Value is not JsonObject o ||
                o.GetLong("page") is not { } page) return null;
            acct.Local.TryGetValue(key, out var l);
            var own = l?.GetObject("own");
            // The fraction is clamped below 1 so a restore never lands past the last page. A
            // negative page reads as 0.
            return new PdfPosition((int)System.Math.Max(0, page),
                o.GetDouble("frac") is { } fr ? System.Math.Clamp(fr, 0, 0.999) : null,
                (int)(o.GetLong("pages") ?? 0),
                OriginOf(acct, f, GlobalState.DeviceId),
                own?.GetLong("page") is { } op ? (int)op : null,
                own?.GetDouble("frac"));
        }
    }

    public static void SavePdfPosition(string path, int page, double? fraction, int pages)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            var o = new JsonObject { ["page"] = (long)System.Math.Max(0, page) };
            if (fraction is { } fr)
                o["frac"] = System.Math.Round(System.Math.Clamp(fr, 0, 0.999) * 10000) / 10000;
            if (pages > 0) o["pages"] = (long)pages;
            // "own" always keeps this device's latest spot, even when nothing is stamped. The
            // caller can then offer both this device's place and the synced one.
            LocalOf(acct, key)["own"] = new JsonObject { ["page"] = o["page"], ["frac"] = o.Get("frac") };
            acct.State.Items.TryGetValue(key, out var item);
            // Page and fraction together decide whether a new stamp is needed. A changed page
            // count alone publishes nothing.
            if (FieldValue(item, FPos) is JsonObject cur && SameValue(cur.Get("page"), o.Get("page")) &&
                SameValue(cur.Get("frac"), o.Get("frac")))
            {
                // same place as the last real stamp: nothing to push
                SchedulePersistLocked();
                return;
            }
            StampLocked(acct, key, KindPdf, FPos, o, NowMs(), IsSyncable(key));
        }
        Bump();
    }

    // Text resumes where the user stopped. Position is the UTF-8 byte offset
    // of the reveal cursor plus where that was on screen as a 0-1 fraction -
    // the byte count is what survives a different reflow layout, the fraction
    // is what restores within one frame. Size guards against the same offset
    // meaning something else after the file changed.
    //
    // null when nothing has been saved, or the saved value is not what this
    // method writes
    public static TextPosition GetTextPosition(string path)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return null;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null || !acct.State.Items.TryGetValue(key, out var item) ||
                !item.Fields.TryGetValue(FPos, out var f) || f.Value is not JsonObject o ||
                o.GetLong("byte") is not { } bo) return null;
            acct.Local.TryGetValue(key, out var l);
            var own = l?.GetObject("own");
            return new TextPosition(System.Math.Max(0, bo),
                System.Math.Clamp(o.GetDouble("frac") ?? 0, 0, 1),
                o.GetLong("size") ?? 0,
                o.GetString(KindText) ?? "",
                OriginOf(acct, f, GlobalState.DeviceId),
                own?.GetLong("byte"),
                own?.GetDouble("frac"),
                own?.GetString(KindText));
        }
    }

    public static void SaveTextPosition(string path, long byteOffset, double fraction, long size, string text)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            var off = System.Math.Max(0, byteOffset);
            var o = new JsonObject
            {
                ["byte"] = off,
                // four places - enough that 3000 characters loses no
                // screen-height detail, small enough that the state file
                // does not grow a digit per second of listening
                ["frac"] = System.Math.Round(System.Math.Clamp(fraction, 0, 1) * 10000) / 10000,
                ["size"] = System.Math.Max(0L, size),
                [KindText] = text.Length > TextPositions.SnippetLength ? text[..TextPositions.SnippetLength] : text,
            };
            LocalOf(acct, key)["own"] = new JsonObject { ["byte"] = o["byte"], ["frac"] = o["frac"], [KindText] = o[KindText] };
            acct.State.Items.TryGetValue(key, out var item);
            // Only the byte offset decides whether to stamp. A scroll within the same offset
            // updates just this device's own copy.
            if (FieldValue(item, FPos) is JsonObject cur && cur.GetLong("byte") == off)
            {
                // Same offset as the last real stamp: nothing worth pushing to
                // other devices
                SchedulePersistLocked();
                return;
            }
            else
            {
                StampLocked(acct, key, KindText, FPos, o, NowMs(), IsSyncable(key));
            }
        }
        Bump();
    }

    // Resume for audiobooks: the byte offset into the text and the timecode of
    // the audio the user was listening to.
    public static BookPosition GetBookPosition(string path)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return null;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null || !acct.State.Items.TryGetValue(key, out var item) ||
                !item.Fields.TryGetValue(FPos, out var f) || f.Value is not JsonObject o ||
                o.GetLong("sec") is not { } sec || o.GetLong("byte") is not { } bo) return null;
            acct.Local.TryGetValue(key, out var l);
            var own = l?.GetObject("own");
            // The seconds value is a long in JSON, so it is clamped into int range before the
            // cast.
            return new BookPosition((int)System.Math.Clamp(sec, 0, int.MaxValue),
                System.Math.Max(0, bo),
                System.Math.Clamp(o.GetDouble("frac") ?? 0, 0, 1),
                o.GetString(KindText) ?? "",
                OriginOf(acct, f, GlobalState.DeviceId),
                own?.GetLong("sec") is { } os ? (int)System.Math.Clamp(os, 0, int.MaxValue) : null,
                own?.GetLong("byte"),
                own?.GetDouble("frac"),
                own?.GetString(KindText));
        }
    }

    public static void SaveBookPosition(string path, int sec, long byteOffset, double fraction, long size, string text)
    {
        var key = SyncNames.ItemKey(path);
        if (key == null) return;
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            var secs = (long)System.Math.Max(0, sec);
            var off = System.Math.Max(0, byteOffset);
            var o = new JsonObject
            {
                ["sec"] = secs,
                ["byte"] = off,
                ["frac"] = System.Math.Round(System.Math.Clamp(fraction, 0, 1) * 10000) / 10000,
                [KindText] = Clip64(text),
                ["size"] = System.Math.Max(0L, size),
            };
            LocalOf(acct, key)["own"] = new JsonObject { ["sec"] = o["sec"], ["byte"] = o["byte"], ["frac"] = o["frac"], [KindText] = o[KindText] };
            acct.State.Items.TryGetValue(key, out var item);
            // The same second and byte offset are not re-stamped, even if the fraction or excerpt
            // moved.
            if (FieldValue(item, FPos) is JsonObject cur && cur.GetLong("sec") == secs &&
                cur.GetLong("byte") == off) { SchedulePersistLocked(); return; }
            else StampLocked(acct, key, KindBook, FPos, o, NowMs(), IsSyncable(key));
        }
        Bump();
    }

    // Clips the excerpt to 64 UTF-16 units without splitting a surrogate pair.
    private static string Clip64(string text)
    {
        if (text.Length <= 64) return text;
        // If unit 63 starts a surrogate pair, the cut falls before it. The result is then 63
        // units, never half a character.
        var cut = char.IsHighSurrogate(text[63]) ? 63 : 64;
        return text[..cut];
    }

    // The synced reading fraction of every book item.
    public static System.Collections.Generic.IReadOnlyDictionary<string, double> BookFractions()
    {
        lock (Gate)
        {
            var result = new System.Collections.Generic.Dictionary<string, double>(System.StringComparer.Ordinal);
            var acct = EnsureAccountLocked();
            if (acct == null) return result;
            // Only items whose kind is exactly "book" are listed. The fraction is clamped into
            // 0-1.
            foreach (var (key, item) in acct.State.Items)
                if (item.Kind == KindBook && FieldValue(item, FPos) is JsonObject o &&
                    o.GetDouble("frac") is { } f)
                    result[key] = System.Math.Clamp(f, 0, 1);
            return result;
        }
    }

    // (positions exist for videos before the player has ever been opened, and
    // the browser shows them without opening it)
    public static System.Collections.Generic.Dictionary<string, VideoSummary> VideoSummaries()
    {
        lock (Gate)
        {
            var all = new System.Collections.Generic.Dictionary<string, VideoSummary>(System.StringComparer.Ordinal);
            var acct = EnsureAccountLocked();
            if (acct == null) return all;
            var keys = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
            foreach (var (k, it) in acct.State.Items)
                if (it.Kind == null || it.Kind == KindVideo) keys.Add(k);
            foreach (var (k, l) in acct.Local)
                if (l.ContainsKey(FPos)) keys.Add(k);
            foreach (var key in keys)
            {
                acct.State.Items.TryGetValue(key, out var item);
                // A key picked up through its local position is still skipped when the synced item
                // says it is another kind.
                if (item?.Kind != null && item.Kind != KindVideo) continue;
                acct.Local.TryGetValue(key, out var local);
                var l = local?.GetObject(FPos);
                SyncField f = null;
                item?.Fields.TryGetValue(FPos, out f);
                // the same rule as Video: the local value wins only while
                // this device saved it beside the current remote
                var at = l?.GetLong("at") ?? 0L;
                var pos = l != null && LocalWins(l, f) ? l : f?.Value as JsonObject;
                var played = FieldValue(item, FPlayed) != null;
                var ms = pos?.GetLong("ms");
                // An item with neither a position nor a played mark is not listed.
                if (ms == null && !played) continue;
                all[key] = new VideoSummary(ms, pos?.GetLong("dur") ?? 0L, played,
                    System.Math.Max(at, (item?.NewestStamp() ?? 0) / 1000));
            }
            return all;
        }
    }

    // Runs the block with the store lock held.
    public static T WithAccount<T>(System.Func<Account, T> block)
    {
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            // Returns default(T) when no account can be opened. The block runs under Gate, so it
            // must not wait on anything that needs the store.
            return acct != null ? block(acct) : default;
        }
    }

    public static void MarkDirty()
    {
        // Used after external edits through WithAccount. Only a write is scheduled, and no Changed
        // event fires.
        lock (Gate) SchedulePersistLocked();
    }

    // All new synced state arrives through here as read-merge-write of the
    // whole file, so the state file converges to the union of all devices'
    // visible progress.
    // Returns whether local state changed (the player then reloads from disk).
    public static bool MergeFiles(System.Collections.Generic.IReadOnlyList<(SyncFile File, long Modified)> files)
    {
        var changed = false;
        var incoming = new System.Collections.Generic.List<IncomingPosition>();
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return false;
            var me = GlobalState.DeviceId;
            foreach (var (f, modified) in files)
            {
                // display names travel with the file so the finish sheet can
                // name a remote device
                if (f.Device.Name.Length > 0) acct.Names[f.Device.Id] = f.Device.Name;
                foreach (var (id, name) in f.Names) if (name.Length > 0)
                    acct.Names.TryAdd(id, name);
                foreach (var (key, item) in f.Items)
                {
                    // a newer video position from another device is reported
                    // once per stamp
                    {
                        // Only video positions written by another identified device are reported.
                        // Fields without a device id come from this install.
                        if (item.Fields.TryGetValue(FPos, out var p) && p.Device != me && p.Device.Length != 0 &&
                            item.Kind == KindVideo)
                        {
                            var stamp = SyncState.Clamp(p.Stamp, modified);
                            if (stamp > RemoteSeen.GetValueOrDefault(key))
                            {
                                RemoteSeen[key] = stamp;
                                // A removal still advances RemoteSeen but produces no event, since
                                // it has no position to offer.
                                if ((p.Value as JsonObject)?.GetLong("ms") is { } ms)
                                    incoming.Add(new IncomingPosition(key,
                                        acct.Names.GetValueOrDefault(p.Device) ?? "", ms, stamp));
                            }
                        }
                    }
                }
                var r = acct.State.Merge(f, modified);
                if (r.Count > 0) changed = true;
            }
            // A clear boundary received in any file is applied once after all merges, so items
            // merged from a later file are cleared too.
            if (acct.State.ApplyClear().Count > 0) changed = true;
            if (changed)
            {
                TrimLocked(acct);
                SchedulePersistLocked();
            }
        }
        // Handlers run after the lock is released and after the state has been merged, so they see
        // the merged state.
        foreach (var p in incoming) Incoming?.Invoke(p);
        if (changed) Bump();
        return changed;
    }

    public static void ClearEverywhere()
    {
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            // later than every stamp this device has written
            acct.State.ClearBefore = acct.State.NextStamp(NowMs());
            acct.State.ApplyClear();
            acct.Local.Clear();
            // PendingChanges is raised even when no item changed, so the clear itself is
            // published.
            acct.PendingChanges++;
            acct.Urgent = true;
            SchedulePersistLocked();
        }
        Bump();
    }

    // assistance reset: lowers this device's own stamps to a boundary so
    // the next reconnect publishes the current visible value at or above it
    public static void LowerOwnStamps(long maxStamp)
    {
        lock (Gate)
        {
            var acct = EnsureAccountLocked();
            if (acct == null) return;
            var me = GlobalState.DeviceId;
            var any = false;
            foreach (var item in acct.State.Items.Values)
                foreach (var (name, f) in item.Fields.ToList())
                    if (f.Device == me && f.Stamp > maxStamp)
                    {
                        // Only this device's own fields above the boundary are lowered. Values and
                        // other devices' fields stay as they are.
                        item.Fields[name] = f.WithStamp(maxStamp);
                        any = true;
                    }
            // so the next edit here stamps strictly above the lowered values
            if (acct.State.Clock > maxStamp && any) acct.State.Clock = maxStamp;
            if (any) SchedulePersistLocked();
        }
    }

    // Flush the pending state file to disk now - call on app teardown, since
    // the debounced writer won't run once the process exits
    public static void Flush()
    {
        lock (Gate)
        {
            FlushLocked();
        }
    }

    public static long NowMs() => System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    private static bool SameValue(object a, object b) => SyncJson.Canonical(a) == SyncJson.Canonical(b);

    private static System.Collections.Generic.Dictionary<string, long> LongMap(object v)
    {
        var m = new System.Collections.Generic.Dictionary<string, long>(System.StringComparer.Ordinal);
        if (v is not JsonObject o) return m;
        foreach (var (k, val) in o)
            if (val is long x) m[k] = x;
            else if (val is double d) m[k] = (long)d;
        return m;
    }

    private static Origin OriginOf(Account acct, SyncField f, string me)
    {
        // A field without a device id is counted as this device's own.
        var mine = f.Device.Length == 0 || f.Device == me;
        return new Origin(f.Device, mine ? "" : acct.Names.GetValueOrDefault(f.Device) ?? "", f.Stamp / 1000, mine);
    }

    private static long? EffectivePositionLocked(Account acct, string key)
    {
        acct.State.Items.TryGetValue(key, out var item);
        SyncField f = null;
        item?.Fields.TryGetValue(FPos, out f);
        acct.Local.TryGetValue(key, out var local);
        var l = local?.GetObject(FPos);
        return (l != null && LocalWins(l, f) ? l : f?.Value as JsonObject)?.GetLong("ms");
    }

    private static long PositionStampLocked(Account acct, string key)
    {
        acct.State.Items.TryGetValue(key, out var item);
        SyncField f = null;
        item?.Fields.TryGetValue(FPos, out f);
        acct.Local.TryGetValue(key, out var local);
        var l = local?.GetObject(FPos);
        // A winning local position has its "base" as the stamp. A local entry without "base" falls
        // back to the synced stamp.
        if (l != null && LocalWins(l, f) && l.GetLong("base") is { } b) return b;
        return f?.Stamp ?? 0;
    }

    // (the locally saved position wins while the synced stamp is no newer
    // than the one it was saved beside)
    private static bool LocalWins(JsonObject l, SyncField f)
    {
        if (f == null) return true;
        // With no synced field the local value always wins. With one, a local entry lacking "base"
        // always loses.
        return l.GetLong("base") is { } b && f.Stamp <= b;
    }

    private static long CurrentDuration(Account acct, string key)
    {
        acct.State.Items.TryGetValue(key, out var item);
        acct.Local.TryGetValue(key, out var local);
        // The local duration is preferred because it is the most recent figure the player reported
        // on this device.
        return local?.GetObject(FPos)?.GetLong("dur") is { } d
            ? d
            : (FieldValue(item, FPos) as JsonObject)?.GetLong("dur") ?? 0;
    }

    private static JsonObject LocalOf(Account acct, string key)
    {
        if (!acct.Local.TryGetValue(key, out var l)) acct.Local[key] = l = new JsonObject();
        return l;
    }

    private static void RemoveLocal(Account acct, string key, string name)
    {
        if (!acct.Local.TryGetValue(key, out var l)) return;
        if (l.Remove(name))
        {
            if (l.Count == 0) acct.Local.Remove(key);
            SchedulePersistLocked();
        }
    }

    private static void SetKindIfMissing(Account acct, string key, string kind)
    {
        // This never creates an item. It only fills in a kind for an item that lacks one.
        if (acct.State.Items.TryGetValue(key, out var item) && item.Attrs.Get("kind") == null)
            item.Attrs["kind"] = kind;
    }

    private static long StampLocked(Account acct, string key, string kind, string field, object value, long nowMs, bool syncable)
    {
        // The clock offset is added before the stamp is taken, and NextStamp produces the stamp
        // from that adjusted time.
        var stamp = acct.State.NextStamp(nowMs + ClockOffsetMs);
        if (!acct.State.Items.TryGetValue(key, out var item))
            acct.State.Items[key] = item = new SyncItem(null);
        // An existing kind is never overwritten, so a key first stored as a book stays a book.
        if (item.Attrs.Get("kind") == null) item.Attrs["kind"] = kind;
        item.Fields[field] = new SyncField(stamp, GlobalState.DeviceId, value);
        // a locally-only file never produces a progress record
        if (syncable) acct.PendingChanges++;
        TrimLocked(acct);
        SchedulePersistLocked();
        return stamp;
    }

    // (drops the least recently stamped items beyond LocalMaxItems)
    private static void TrimLocked(Account acct)
    {
        // With 20,005 items the 5 with the oldest newest stamp are removed, together with their
        // local data.
        if (acct.State.Items.Count <= LocalMaxItems) return;
        foreach (var key in acct.State.Items
            .OrderBy(kv => kv.Value.NewestStamp())
            .Take(acct.State.Items.Count - LocalMaxItems)
            .Select(kv => kv.Key).ToList())
        {
            acct.State.Items.Remove(key);
            acct.Local.Remove(key);
        }
    }

    // (events, not polling)
    private static void Bump()
    {
        System.Threading.Interlocked.Increment(ref _revision);
        Changed?.Invoke();
    }

    // Opens the current account's state file; the first open on this install
    // also runs the one-time legacy import.
    private static Account EnsureAccountLocked()
    {
        // The account is opened lazily. Before Init no account exists and every public call
        // returns empty.
        if (_account != null) return _account;
        if (_dir == null) return null;
        var key = GlobalState.LastAccount.Length > 0 ? GlobalState.LastAccount : "_";
        var folder = System.IO.Path.Combine(_dir, key);
        System.IO.Directory.CreateDirectory(folder);
        var acct = new Account(key, System.IO.Path.Combine(folder, "state.json"));
        LoadAccount(acct);
        // An account whose file could not be read is not kept, so no flush overwrites that file
        // and the next call tries to open it again.
        if (_accountUnread) return acct;
        _account = acct;
        // one claim per installation, ever - a user who logs out and back in
        // under another name must not find old progress still unclaimed.
        if (!GlobalState.LegacyImported)
        {
            // The flag is saved before the import runs. An import that throws is therefore not
            // retried on every start.
            GlobalState.LegacyImported = true;
            SaveGlobal();
            try
            {
                LegacyImport?.Invoke(acct, GlobalState.DeviceId);
                SchedulePersistLocked();
            }
            catch (System.Exception) { }
        }
        return acct;
    }

    private static void LoadAccount(Account acct)
    {
        _accountUnread = false;
        if (!System.IO.File.Exists(acct.File)) return;
        try
        {
            // A malformed file leaves the account empty rather than failing the caller. The next
            // flush then overwrites that file. A file that cannot be read right now is retried.
            if (SyncJson.Parse(System.IO.File.ReadAllText(acct.File)) is not JsonObject root) return;
            acct.State = SyncState.FromTree(root.Get("state"));
            if (root.GetObject("local") is { } local)
                foreach (var (k, v) in local)
                    if (v is JsonObject l) acct.Local[k] = l;
            if (root.GetObject("names") is { } names)
                foreach (var (k, v) in names)
                    if (v is string s) acct.Names[k] = s;
            acct.PendingChanges = root.GetLong("pendingChanges") ?? 0;
            acct.Urgent = root.GetBool("urgent") ?? false;
        }
        catch (System.IO.IOException) { _accountUnread = true; }
        catch (System.UnauthorizedAccessException) { _accountUnread = true; }
        catch (System.Exception) { }
    }

    // (write the whole file once after a burst of changes)
    private static void SchedulePersistLocked()
    {
        // An armed timer is not pushed back. A steady stream of changes is still written every
        // PersistDelayMs.
        if (_pendingWrite != null) return;
        _pendingWrite = new System.Threading.Timer(_ =>
        {
            // The timer callback takes Gate. FlushLocked must never be called in a way that waits
            // on this timer.
            lock (Gate) FlushLocked();
        }, null, PersistDelayMs, System.Threading.Timeout.Infinite);
    }

    private static void FlushLocked()
    {
        // Disposing first means a flush that runs now also cancels the timed one, so the file is
        // not written twice.
        _pendingWrite?.Dispose();
        _pendingWrite = null;
        var acct = _account;
        if (acct == null) return;
        var local = new JsonObject();
        foreach (var (k, v) in acct.Local) local[k] = v;
        var names = new JsonObject();
        foreach (var (k, v) in acct.Names) names[k] = v;
        var root = new JsonObject
        {
            ["version"] = 1L,
            ["state"] = acct.State.ToTree(),
            ["local"] = local,
            ["names"] = names,
            ["pendingChanges"] = acct.PendingChanges,
            ["urgent"] = acct.Urgent,
        };
        // The whole account file is rewritten each time. "local" and "names" keep their insertion
        // order, because both dictionaries are ordered.
        WriteAtomically(acct.File, SyncJson.Write(root));
    }

    private static void LoadGlobal()
    {
        if (_dir == null) return;
        var f = System.IO.Path.Combine(_dir, "global.json");
        if (!System.IO.File.Exists(f)) return;
        try
        {
            if (SyncJson.Parse(System.IO.File.ReadAllText(f)) is not JsonObject root) return;
            // Missing entries fall back to empty values. A blank device id stays blank until
            // AdoptDeviceId supplies one.
            GlobalState.DeviceId = root.GetString("deviceId") ?? "";
            GlobalState.LastAccount = root.GetString("lastAccount") ?? "";
            GlobalState.LegacyImported = root.GetBool("legacyImported") ?? false;
            GlobalState.CloudRoots = new System.Collections.Generic.HashSet<string>(
                root.GetList("cloudRoots")?.OfType<string>() ?? Enumerable.Empty<string>(), System.StringComparer.Ordinal);
            GlobalState.LocalRoots = new System.Collections.Generic.HashSet<string>(
                root.GetList("localRoots")?.OfType<string>() ?? Enumerable.Empty<string>(), System.StringComparer.Ordinal);
        }
        catch (System.Exception) { }
    }

    private static void SaveGlobal()
    {
        if (_dir == null) return;
        var o = new JsonObject
        {
            ["deviceId"] = GlobalState.DeviceId,
            ["lastAccount"] = GlobalState.LastAccount,
            ["legacyImported"] = GlobalState.LegacyImported,
            ["cloudRoots"] = GlobalState.CloudRoots.OrderBy(s => s, System.StringComparer.Ordinal).Select(s => (object)s).ToList(),
            ["localRoots"] = GlobalState.LocalRoots.OrderBy(s => s, System.StringComparer.Ordinal).Select(s => (object)s).ToList(),
        };
        WriteAtomically(System.IO.Path.Combine(_dir, "global.json"), SyncJson.Write(o));
    }

    // (temp file + replace)
    public static void WriteAtomically(string file, string text)
    {
        try
        {
            // A crash mid-write leaves only the .tmp file, and the previous file stays whole.
            // Errors are swallowed, so a failed write is silent.
            var tmp = file + ".tmp";
            System.IO.File.WriteAllText(tmp, text);
            System.IO.File.Move(tmp, file, true);
        }
        catch (System.Exception) { }
    }

    // Drops all in-memory state and reopens the store over the given folder.
    internal static void ResetForTests(string dataDir)
    {
        lock (Gate)
        {
            _pendingWrite?.Dispose();
            _pendingWrite = null;
            _dir = null;
            _account = null;
            _session = null;
            _pendingUserAudio = false;
            _pendingUserSubtitle = false;
            RemoteSeen.Clear();
            GlobalState.DeviceId = "";
            GlobalState.LastAccount = "";
            GlobalState.LegacyImported = false;
            GlobalState.CloudRoots = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
            GlobalState.LocalRoots = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
        }
        // Init runs outside the lock it just released. It takes Gate again itself, which is valid
        // because the lock is re-entrant.
        Init(dataDir);
    }

    private sealed class Global
    {
        public string DeviceId = "";
        public string LastAccount = "";
        public bool LegacyImported;
        public System.Collections.Generic.HashSet<string> CloudRoots = new(System.StringComparer.Ordinal);
        public System.Collections.Generic.HashSet<string> LocalRoots = new(System.StringComparer.Ordinal);
    }

    public sealed class Account(string key, string file)
    {
        public string Key { get; } = key;
        public string File { get; } = file;

        // (the merged synced state)
        public SyncState State { get; set; } = new();

        // (this machine's resume: item key -> local marks)
        public System.Collections.Generic.OrderedDictionary<string, JsonObject> Local { get; } = new(System.StringComparer.Ordinal);

        // (device id -> last display name seen)
        public System.Collections.Generic.OrderedDictionary<string, string> Names { get; } = new(System.StringComparer.Ordinal);

        public long PendingChanges { get; set; }
        public bool Urgent { get; set; }
    }

    // One open video playback; Base is the position stamp it started from.
    private sealed class Session(string key, long startMs, bool startedInEndZone, long baseStamp)
    {
        public string Key { get; } = key;
        public long StartMs { get; set; } = startMs;
        public bool StartedInEndZone { get; } = startedInEndZone;
        public long Base { get; } = baseStamp;
        /// <summary>
        /// TickCount64 is monotonic, so session gaps are unaffected by changes to the wall clock.
        /// </summary>
        public long LastAt { get; set; } = System.Environment.TickCount64;
        public bool Counted { get; set; }
        public bool Finished { get; set; }
        public bool UserAudio { get; set; }
        public bool UserSubtitle { get; set; }
    }
}
