/*
 * Keeps this device's playback and reading progress in step with other devices by exchanging one
 * JSON file per device in a cloud folder the user picks. App events such as start, foreground,
 * background, playback start and stop, reader close and local store changes schedule reads and
 * uploads on background tasks. A read lists the folder, downloads only files whose name, size or
 * mtime changed, and merges them into ProgressStore. An upload first reads, then writes a file
 * with a higher sequence number, waits for the backend to confirm it, and deletes this device's
 * older files. Per-account state lives in Meta, persisted as sync.json, and Publish turns it into
 * the Status snapshot.
 */
using System.Text;
using System.Text.Json;

namespace FenleNo.Core.ProgressSync;

// 进度同步:每台设备在选定云端根目录的 <账号>/progress 下写一个自己的 JSON 文件。
// 读取时合并其他设备的新文件;写入时先读一遍,再写出自己的新文件并删掉自己的旧文件。
public static class ProgressSyncService
{
    /// <summary>
    /// Snapshot handed to the UI; Publish rebuilds most fields and Update swaps it in. Devices is a
    /// list, which a record compares by reference, so every Publish builds a new list and counts as
    /// a change that raises StatusChanged.
    /// </summary>
    public sealed record Status(
        bool Enabled = false,
        Phase Phase = Phase.Off,
        string? StorageRoot = null,
        long LastSyncMs = 0,
        SyncError? Error = null,
        IReadOnlyList<SyncDevice>? Devices = null,
        Invitation? Invitation = null,
        bool SyncVideos = true,
        bool SyncDocuments = true,
        string ThisDeviceId = "",
        string ThisDeviceName = "",
        bool FolderRecreated = false,
        bool FolderMissing = false);

    /// <summary>
    /// Publish picks a phase in this priority: Off, NeedsPro, Syncing, Offline, Error, then Idle.
    /// </summary>
    public enum Phase { Off, Idle, Syncing, Offline, Error, NeedsPro }

    /// <summary>
    /// RetryAtMs is the backoff end that NoteFailure computed when the failure happened.
    /// </summary>
    public sealed record SyncError(ErrorKind Kind, string Message, string StorageRoot, long RetryAtMs);
    /// <summary>
    /// Produced by the backend's Classify. RateLimited forces a wait of at least 15 minutes, and
    /// Publish hides it until the failure streak is older than RateLimitNoticeMs.
    /// </summary>
    public enum ErrorKind { SignIn, RateLimited, Full, Folder, Other }

    /// <summary>
    /// Built by Publish from a Meta.Devices record. UnreadableSinceMs is nonzero while the device's
    /// newest file fails to parse, and NewerVersion is set when that file is in a newer format.
    /// </summary>
    public sealed record SyncDevice(
        string Id,
        string Name,
        string Kind,
        string Os,
        string App,
        long LastSyncMs,
        bool IsThisDevice,
        long UnreadableSinceMs = 0,
        bool NewerVersion = false);

    /// <summary>
    /// Another storage root that holds progress files from other devices of this account. IsMove is
    /// true when sync is already on, so accepting it moves sync away from the current root.
    /// </summary>
    public sealed record Invitation(string StorageRoot, int DeviceCount, bool IsMove);

    /// <summary>
    /// KeepsDeletedCopies is true for a cloud in RecycleBinClouds whose root cannot delete
    /// permanently. OnAllDevices comes from the backend's synced roots, and HasFolder means the
    /// account folder already exists there.
    /// </summary>
    public sealed record StorageChoice(
        string Root, string Label, string CloudName, bool KeepsDeletedCopies, bool OnAllDevices, bool HasFolder);

    /// <summary>
    /// How long UploadAsync waits for the backend to confirm the written file. A null result after
    /// this wait is treated as a failure.
    /// </summary>
    private static readonly TimeSpan UploadWait = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Cloud names are matched ordinally against RemoteRoot.CloudName. The set only feeds the
    /// KeepsDeletedCopies flag.
    /// </summary>
    private static readonly HashSet<string> RecycleBinClouds = new(StringComparer.Ordinal)
        { "115open", "123云盘", "百度网盘", "天翼云盘", "OneDrive" };
    /// <summary>
    /// Roots whose CloudName is in this set are rejected by Suitable, both in the storage choices
    /// and in the folder search.
    /// </summary>
    private static readonly HashSet<string> UnsuitableClouds = new(StringComparer.Ordinal)
        { "光鸭云盘", "迅雷云盘open", "ArchiveFolderAPI", "LocalFsAPI", "SearchAPI" };

    // ---------------------------------------------------------------- events --

    private static Status _status = new(false, Phase.Off, null, 0, null, null, null, true, true, "", "");

    /// <summary>
    /// Guards only _status. It is kept separate from Gate so that Update never waits on meta or
    /// task bookkeeping.
    /// </summary>
    private static readonly object StatusGate = new();

    /// <summary>
    /// One permit. It serializes the read, upload, device-removal and own-file-removal sequences
    /// against the remote folder. Publish treats CurrentCount == 0 as I/O in progress.
    /// </summary>
    private static readonly SemaphoreSlim Io = new(1, 1);
    /// <summary>
    /// Guards the scheduled task and cancellation handles, and the loading and saving of meta.
    /// SaveMeta also takes it, which works inside other Gate sections because Monitor locks are
    /// reentrant.
    /// </summary>
    private static readonly object Gate = new();
    private static volatile bool _foreground = true;
    private static volatile bool _started;
    private static volatile bool _playing;
    /// <summary>
    /// Sync state for the current account only. LoadMetaForCurrentAccount replaces it on an account
    /// switch. Background tasks mutate it, mostly while holding Io.
    /// </summary>
    private static Meta _meta = new();
    /// <summary>
    /// Account key the loaded _meta belongs to. Loading is skipped while the key is unchanged.
    /// </summary>
    private static string _metaAccount = "";
    /// <summary>
    /// Written through Interlocked. It decides whether foreground and open events need a fresh
    /// read.
    /// </summary>
    private static long _lastReadEndMs;
    /// <summary>
    /// RequestUpload uses it to keep upload starts at least MinUploadIntervalMs apart.
    /// </summary>
    private static long _lastUploadStartMs;
    /// <summary>
    /// The one scheduled or running upload. RequestUpload drops new requests until this task
    /// completes.
    /// </summary>
    private static Task? _uploadTask;
    /// <summary>
    /// Same single-flight handle for ReadSoon.
    /// </summary>
    private static Task? _readTask;
    private static CancellationTokenSource? _idleCts;
    private static CancellationTokenSource? _videoReadsCts;
    private static CancellationTokenSource? _retryCts;
    /// <summary>
    /// Shared completion of an "open" read, so concurrent AwaitFreshReadAsync callers join one read
    /// instead of starting several.
    /// </summary>
    private static TaskCompletionSource? _currentRead;
    private static IProgressSyncBackend? _backend;
    private static string _deviceKind = "computer";
    private static string _deviceOs = "windows";
    private static string _deviceFallbackName = "Windows PC";
    private static string _appVersion = "";
    /// <summary>
    /// Null until the backend reports a user name. ProgressDir and uploads cannot run without it.
    /// </summary>
    private static volatile string? _userName;
    private static volatile bool _shuttingDown;

    private const long MinUploadIntervalMs = 5_000;
    /// <summary>
    /// Delay for uploads triggered by urgent list actions. Further changes within the window join
    /// the same upload, because RequestUpload drops requests while one is pending.
    /// </summary>
    private const long ListActionUploadDelayMs = 20_000;
    private const int OpenReadWaitMs = 1_500;
    /// <summary>
    /// An open skips reading when the last read ended less than 30 s ago.
    /// </summary>
    private const long OpenReadFreshMs = 30_000;
    private const long ForegroundReadAfterMs = 60_000;
    private const int IdleReadIntervalMs = 600_000;
    private const long SearchIntervalMs = 24L * 3_600_000;
    private const long InvitationSnoozeMs = 30L * 24 * 3_600_000;
    /// <summary>
    /// Differences between the server mtime and the local clock up to 2 minutes count as no skew in
    /// CalibrateClock.
    /// </summary>
    private const long ClockSkewLimitMs = 120_000;
    /// <summary>
    /// Upper bound passed to DownloadTextAsync for each device file.
    /// </summary>
    private const int MaxFileBytes = 32 * 1024 * 1024;
    public const long StaleDeviceMs = 182L * 24 * 3_600_000;
    public const long UnreadableNoticeMs = 72L * 3_600_000;
    /// <summary>
    /// Rate-limit errors stay hidden in Status until the failure streak is older than 24 hours.
    /// </summary>
    public const long RateLimitNoticeMs = 24L * 3_600_000;

    public static Status Current { get { lock (StatusGate) return _status; } }
    public static event Action<Status>? StatusChanged;

    // ------------------------------------------------------------- lifecycle --

    private static long Now() => ProgressStore.NowMs();

    private static void Log(string message) { }

    /// <summary>
    /// Runs the work on the thread pool. Cancellation is swallowed and any other exception is
    /// logged, so the returned task completes normally even when the work fails. Callers that check
    /// IsCompleted rely on this.
    /// </summary>
    private static Task Launch(Func<Task> work) => Task.Run(async () =>
    {
        try { await work().ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception e) { Log($"background work failed: {e}"); }
    });

    /// <summary>
    /// Backend and version are replaced on every call. Only the first call subscribes to
    /// ProgressStore.Changed and runs the full startup chain.
    /// </summary>
    public static void Start(IProgressSyncBackend backend, string appVersion, string deviceFallbackName)
    {
        _backend = backend;
        _appVersion = appVersion;
        if (!string.IsNullOrWhiteSpace(deviceFallbackName)) _deviceFallbackName = deviceFallbackName;
        // A repeated Start only refreshes identity and asks for a read; ReadSoon ignores the
        // request while another scheduled read is still running.
        if (_started) { Launch(async () => { await RefreshIdentityAsync().ConfigureAwait(false); ReadSoon(0); }); return; }
        _started = true;
        ProgressStore.Changed += OnLocalChange;
        // 身份和根目录必须先知道才装载本账号的格式。
        Launch(async () =>
        {
            await RefreshIdentityAsync().ConfigureAwait(false);
            await RefreshRootsAsync().ConfigureAwait(false);
            LoadMetaForCurrentAccount();
            Publish();
            await ReadAsync("start").ConfigureAwait(false);
            // Changes saved locally before the last exit but never uploaded go out right away.
            if (HasPending()) RequestUpload(0, "pending at start");
            await SearchIfDueAsync().ConfigureAwait(false);
        });
    }

    // ---------------------------------------------------- foreground / save --

    public static void OnAccountChanged()
    {
        // RefreshIdentityAsync switches the store account and loads its meta when the user name
        // changed. OnProStatusChanged then republishes and reads.
        if (!_started) return;
        Launch(async () => { await RefreshIdentityAsync().ConfigureAwait(false); OnProStatusChanged(); });
    }

    public static void OnAppForeground()
    {
        _foreground = true;
        if (!_started) return;
        Launch(async () =>
        {
            await RefreshIdentityAsync().ConfigureAwait(false);
            // Reads only when the last read ended more than a minute ago, so quick app switches
            // cost no listing.
            if (Now() - Interlocked.Read(ref _lastReadEndMs) > ForegroundReadAfterMs) await ReadAsync("foreground").ConfigureAwait(false);
            await SearchIfDueAsync().ConfigureAwait(false);
        });
        // Restarts the 10-minute idle loop, cancelling any earlier one.
        ScheduleIdleReads();
    }

    public static void Shutdown()
    {
        // The flag is set first so that in-flight work stops scheduling retries and IsActive turns
        // false. Running tasks are not awaited; only the timers are cancelled and the store
        // flushed.
        _shuttingDown = true;
        _idleCts?.Cancel();
        _videoReadsCts?.Cancel();
        _retryCts?.Cancel();
        ProgressStore.Flush();
    }

    public static void OnAppBackground()
    {
        // Idle reads stop in the background. Changes not yet uploaded are sent without delay.
        _foreground = false;
        _idleCts?.Cancel();
        ProgressStore.Flush();
        if (_started && HasPending()) RequestUpload(0, "background");
    }

    public static void OnPlaybackStarted(string path)
    {
        // _playing also suppresses list-action uploads in OnLocalChange and stops the idle loop on
        // its next pass.
        _playing = true;
        _idleCts?.Cancel();
        _videoReadsCts?.Cancel();
        if (!IsActive()) return;
        // A null key means the path has no sync identity, so no extra reads are scheduled.
        string? key = SyncNames.ItemKey(path);
        if (key is null || !ProgressStore.IsSyncable(key)) return;
        CancellationTokenSource cts = new();
        _videoReadsCts = cts;
        Launch(async () =>
        {
            // Only the delays observe the token. A read that has already started runs to the end
            // even if playback stops, and each read goes through ReadAsync's own checks.
            await Task.Delay(30_000, cts.Token).ConfigureAwait(false);
            await ReadAsync("30 s into " + key).ConfigureAwait(false);
            await Task.Delay(60_000, cts.Token).ConfigureAwait(false);
            await ReadAsync("90 s into " + key).ConfigureAwait(false);
        });
    }

    public static void OnPlaybackStopped()
    {
        // Ends the per-video reads, flushes, uploads pending changes at once and resumes idle
        // reads.
        _playing = false;
        _videoReadsCts?.Cancel();
        ProgressStore.Flush();
        if (_started && HasPending()) RequestUpload(0, "playback stopped");
        ScheduleIdleReads();
    }

    public static void OnReaderClosed()
    {
        // Flushes the store and uploads at once if the local change counter is ahead of the
        // uploaded one.
        ProgressStore.Flush();
        if (_started && HasPending()) RequestUpload(0, "reader closed");
    }

    private static void OnLocalChange()
    {
        if (!_started) return;
        // Only changes the store marks as Urgent schedule an upload here, and never during
        // playback. Other changes go out on later triggers such as backgrounding, playback stop or
        // reader close.
        if (ProgressStore.WithAccount(a => a.Urgent) && !_playing) RequestUpload(ListActionUploadDelayMs, "list action");
    }

    // ------------------------------------------------------- commands (UI) --

    public static async Task AwaitFreshReadAsync(string? path = null)
    {
        // Lets a caller about to open an item wait briefly for remote positions. With the last
        // read 20 s ago it returns at once. At 45 s it starts or joins a read and waits at most
        // 1500 ms, and a slower read keeps running in the background.
        if (!IsActive()) return;
        if (path is not null)
        {
            string? key = SyncNames.ItemKey(path);
            if (key is null || !ProgressStore.IsSyncable(key)) return;
        }
        if (Now() - Interlocked.Read(ref _lastReadEndMs) < OpenReadFreshMs) return;
        Task read;
        lock (Gate)
        {
            if (_currentRead is null)
            {
                // With RunContinuationsAsynchronously, waiters do not resume inline inside
                // TrySetResult on the background thread.
                TaskCompletionSource tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
                _currentRead = tcs;
                Launch(async () =>
                {
                    try { await ReadAsync("open").ConfigureAwait(false); }
                    finally { lock (Gate) _currentRead = null; tcs.TrySetResult(); }
                });
            }
            read = _currentRead.Task;
        }
        // The timeout only stops the waiting; it does not cancel the read.
        await Task.WhenAny(read, Task.Delay(OpenReadWaitMs)).ConfigureAwait(false);
    }

    public static void SyncNow()
    {
        if (!_started) return;
        Launch(async () =>
        {
            // Clearing the backoff keeps ReadAsync from skipping. UploadAsync and RequestUpload
            // still check IsActive themselves.
            _meta.BackoffUntilMs = 0;
            await ReadAsync("sync now").ConfigureAwait(false);
            if (HasPending()) await UploadAsync("sync now").ConfigureAwait(false); else Publish();
            // Searches for other folders whether or not the daily interval has passed.
            await SearchNowAsync().ConfigureAwait(false);
        });
    }

    public static bool IsActive()
    {
        // Every one of these must hold: started, not shutting down, enabled, a root chosen, and
        // Pro allowed by the backend.
        return _started && !_shuttingDown && _meta.Enabled
            && _meta.StorageRoot.Length > 0 && ProAllows();
    }

    /// <summary>
    /// False while no backend is set.
    /// </summary>
    private static bool ProAllows() => _backend?.ProAllowed == true;

    public static async Task EnableAsync(string storageRoot)
    {
        // Identity and meta must belong to the current account before the new root is written into
        // that account's meta.
        await RefreshIdentityAsync().ConfigureAwait(false);
        LoadMetaForCurrentAccount();
        string oldRoot = _meta.StorageRoot;
        _meta.Enabled = true;
        // Trailing slashes are removed, so the root compares equal to the "/" + name form used by
        // StorageChoicesAsync and SearchNowAsync.
        _meta.StorageRoot = storageRoot.TrimEnd('/');
        _meta.Found = null;
        _meta.BackoffUntilMs = 0;
        _meta.Failures = 0;
        _meta.LastError = null;
        // Fingerprints, backoff, error and invitation belong to the previous folder, so they are
        // reset.
        _meta.Seen.Clear();
        _meta.FolderMissing = false;
        SaveMeta();
        // Bumping the counter makes HasPending true, so the upload writes this device's file even
        // when nothing changed locally.
        ProgressStore.WithAccount(a => a.PendingChanges++);
        Publish();
        await ReadAsync("enable").ConfigureAwait(false);
        await UploadAsync("enable").ConfigureAwait(false);
        // This device's files in the old root are deleted only after the read and upload against
        // the new root.
        if (oldRoot.Length > 0 && oldRoot != _meta.StorageRoot) await RemoveOwnFilesAsync(oldRoot).ConfigureAwait(false);
    }

    public static async Task DisableAsync(bool deleteMyFile)
    {
        LoadMetaForCurrentAccount();
        // StorageRoot is kept, so deleting files works now and re-enabling can reuse the root.
        string root = _meta.StorageRoot;
        _meta.Enabled = false;
        _meta.LastError = null;
        SaveMeta();
        Publish();
        if (deleteMyFile && root.Length > 0) await RemoveOwnFilesAsync(root).ConfigureAwait(false);
    }

    public static void SetSyncVideos(bool on)
    { _meta.SyncVideos = on; SaveMeta(); Publish(); if (on) SyncNow(); }

    public static void SetSyncDocuments(bool on)
    { _meta.SyncDocuments = on; SaveMeta(); Publish(); if (on) SyncNow(); }

    public static async Task RemoveDeviceAsync(string deviceId)
    {
        // Throws when sync was never started or has no progress folder. Otherwise every file of
        // that device is deleted under Io, and the device is dropped from Meta. A device that is
        // still active shows up again once a read finds its next file.
        IProgressSyncBackend b = _backend ?? throw new InvalidOperationException("not started");
        string dir = ProgressDir() ?? throw new InvalidOperationException("sync is off");
        await Io.WaitAsync().ConfigureAwait(false);
        // A missing folder lists as null and is treated as empty.
        try { foreach (RemoteEntry f in await ListDirAsync(dir).ConfigureAwait(false) ?? [])
                if (SyncNames.ParseFileName(f.Name)?.DeviceId == deviceId) await DeleteQuietlyAsync(b, f.FullPath).ConfigureAwait(false); }
        finally { Io.Release(); }
        _meta.Devices.Remove(deviceId);
        _meta.Seen.Remove(deviceId);
        SaveMeta();
        Publish();
    }

    public static async Task ClearEverywhereAsync()
    {
        // After the store records the clear, an upload goes out immediately instead of waiting for
        // a trigger.
        ProgressStore.ClearEverywhere();
        if (IsActive()) await UploadAsync("clear everywhere").ConfigureAwait(false);
    }

    public static void SnoozeInvitation()
    { _meta.InvitationSnoozedUntil = Now() + InvitationSnoozeMs; SaveMeta(); Publish(); }

    public static void AcknowledgeFolderRecreated()
    { _meta.FolderRecreated = false; SaveMeta(); Publish(); }

    public static async Task RenameDeviceAsync(string name)
    {
        IProgressSyncBackend b = _backend ?? throw new InvalidOperationException("not started");
        // A blank name throws before the backend is called.
        string trimmed = name.Trim();
        if (trimmed.Length == 0) throw new ArgumentException("empty name", nameof(name));
        await b.SetDeviceNameAsync(trimmed, CancellationToken.None).ConfigureAwait(false);
        Update(s => s with { ThisDeviceName = trimmed });
        if (IsActive())
        {
            // Bumping the counter forces an upload, so the new name reaches both the file label
            // and the device record.
            ProgressStore.WithAccount(a => a.PendingChanges++);
            await UploadAsync("rename").ConfigureAwait(false);
        }
    }

    // ------------------------------------------------------------- helpers --

    public static async Task<IReadOnlyList<StorageChoice>> StorageChoicesAsync()
    {
        // A failed root listing yields an empty list. A failed synced-roots query leaves
        // OnAllDevices false. HasFolder needs an account name and costs one listing per suitable
        // root.
        IProgressSyncBackend? b = _backend;
        if (b is null) return [];
        IReadOnlyList<RemoteRoot> roots;
        try { roots = await b.ListRootsAsync(CancellationToken.None).ConfigureAwait(false); }
        catch (Exception e) { Log("root listing failed: " + e.Message); return []; }
        IReadOnlySet<string>? synced;
        try { synced = await b.SyncedAccountRootsAsync(CancellationToken.None).ConfigureAwait(false); }
        catch (Exception) { synced = null; }
        // Uses the cached user name, otherwise asks the backend. With no name at all, every
        // HasFolder is false.
        string account = _userName ?? await b.UserNameAsync(CancellationToken.None).ConfigureAwait(false) ?? "";
        List<StorageChoice> choices = [];
        foreach (RemoteRoot r in roots.Where(Suitable))
        {
            string root = "/" + r.Name;
            string cloud = r.CloudName ?? "";
            bool has = account.Length > 0 && await FolderExistsAsync(SyncNames.AccountDir(root, account)).ConfigureAwait(false);
            choices.Add(new(root, r.Name, cloud, RecycleBinClouds.Contains(cloud) && !r.CanDeletePermanently,
                synced?.Contains(root) == true, has));
        }
        // Sort order: roots already holding the folder first, then roots synced to all devices,
        // then roots that do not keep deleted copies (false sorts first), then the label ignoring
        // case. For example, a root with a folder but no all-devices sync still comes before any
        // root without a folder.
        return choices.OrderByDescending(c => c.HasFolder).ThenByDescending(c => c.OnAllDevices)
            .ThenBy(c => c.KeepsDeletedCopies).ThenBy(c => c.Label.ToLowerInvariant(), StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Accepts only writable cloud-root directories that are neither local nor archive folders. A
    /// root with no cloud name passes the cloud checks.
    /// </summary>
    private static bool Suitable(RemoteRoot e) => e.IsDirectory && e.IsCloudRoot && !e.IsLocal && !e.ReadOnly
        && !e.IsArchiveFolder && (e.CloudName is null || (!e.CloudReadOnly && !UnsuitableClouds.Contains(e.CloudName)));

    /// <summary>
    /// Compares two counters. With PendingChanges 7 and UploadedChanges 5 there is work. After a
    /// confirmed upload with Target 7, UploadedChanges becomes 7 and there is none.
    /// </summary>
    private static bool HasPending() => ProgressStore.WithAccount(a => a.PendingChanges) > _meta.UploadedChanges;

    private static void RequestUpload(long delayMs, string reason)
    {
        // At most one upload is scheduled or running; a request made while one is unfinished is
        // dropped.
        if (!IsActive()) return;
        long wait;
        lock (Gate)
        {
            Task? running = _uploadTask;
            if (running is not null && !running.IsCompleted) return;
            long now = Now();
            // The wait is the largest of the requested delay, the rest of the minimum interval and
            // the rest of the backoff. With delay 0 and the last start 2 s ago it waits 3000 ms.
            // If the backoff ends in 4 minutes, it waits 240000 ms.
            wait = Math.Max(Math.Max(delayMs, Interlocked.Read(ref _lastUploadStartMs) + MinUploadIntervalMs - now),
                Math.Max(_meta.BackoffUntilMs - now, 0));
            _uploadTask = Launch(async () =>
            {
                if (wait > 0) await Task.Delay(TimeSpan.FromMilliseconds(wait)).ConfigureAwait(false);
                await UploadAsync(reason).ConfigureAwait(false);
            });
        }
    }

    private static void ReadSoon(int delayMs)
    {
        // Single-flight like RequestUpload. A request while a scheduled read is unfinished is
        // dropped.
        if (!IsActive()) return;
        lock (Gate)
        {
            Task? running = _readTask;
            if (running is not null && !running.IsCompleted) return;
            _readTask = Launch(async () =>
            {
                if (delayMs > 0) await Task.Delay(delayMs).ConfigureAwait(false);
                await ReadAsync("scheduled").ConfigureAwait(false);
            });
        }
    }

    // --------------------------------------------------------- read / write --

    private static void ScheduleIdleReads()
    {
        // Cancels any earlier loop before deciding whether a new one may run. Backgrounding,
        // playback start and Shutdown cancel it too.
        _idleCts?.Cancel();
        if (!_foreground || _playing || !IsActive()) return;
        CancellationTokenSource cts = new();
        _idleCts = cts;
        Launch(async () =>
        {
            while (true)
            {
                await Task.Delay(IdleReadIntervalMs, cts.Token).ConfigureAwait(false);
                // The flags are checked again after each 10-minute wait. The loop ends if the app
                // went to the background or playback began without cancelling it.
                if (!_foreground || _playing) break;
                await ReadAsync("idle").ConfigureAwait(false);
            }
        });
    }

    private static string? ProgressDir()
    {
        // Null until both the user name and a storage root are known.
        string? u = _userName;
        if (u is null || _meta.StorageRoot.Length == 0) return null;
        return SyncNames.ProgressDir(_meta.StorageRoot, u);
    }

    private static async Task ReadAsync(string reason)
    {
        if (!IsActive()) return;
        // While a backoff is running, reads are skipped. SyncNow and EnableAsync clear it first.
        if (Now() < _meta.BackoffUntilMs) return;
        if (_backend is null) return;
        await Io.WaitAsync().ConfigureAwait(false);
        try
        {
            string? dir = ProgressDir();
            if (dir is null) return;
            SetPhase(Phase.Syncing);
            // Success resets the failure streak. A failure goes through NoteFailure, which sets a
            // backoff and schedules a retry.
            try { await ReadLockedAsync(dir).ConfigureAwait(false); NoteSuccess(); Log($"read ({reason}) ok"); }
            catch (Exception e) { NoteFailure(e, $"read ({reason})"); }
            finally { Interlocked.Exchange(ref _lastReadEndMs, Now()); }
        }
        finally { Io.Release(); Publish(); }
    }

    private static async Task<List<Listed>?> ReadLockedAsync(string dir)
    {
        // The caller must hold Io. The result is null when the folder is missing, otherwise every
        // entry whose file name parses, this device's older files included.
        IProgressSyncBackend b = _backend!;
        IReadOnlyList<RemoteEntry>? entries = await ListDirAsync(dir).ConfigureAwait(false);
        // FolderMissing is persisted, and Publish shows it only while sync is enabled.
        if (entries is null) { _meta.FolderMissing = true; SaveMeta(); return null; } // dir may not exist yet
        _meta.FolderMissing = false;
        List<Listed> listed = entries
            .Where(e => !e.IsDirectory)
            .Select(e => { var f = SyncNames.ParseFileName(e.Name); return f is null ? null : new Listed(f, e); })
            .OfType<Listed>()
            .ToList();

        // Keeps each device's newest file: highest Seq, with a tie going to the later mtime. With
        // seq 5 and seq 7 from one device, seq 7 is processed; the older file stays in the
        // listing.
        Dictionary<string, Listed> newest = listed.GroupBy(l => l.File.DeviceId, StringComparer.Ordinal)
            .ToDictionary(g => g.Key,
                g => g.OrderBy(l => l.File.Seq).ThenBy(l => l.Entry.MtimeMs).Last(),
                StringComparer.Ordinal);

        string me = ProgressStore.DeviceId;
        List<(SyncFile File, long MtimeMs)> toMerge = [];
        long now = Now();
        foreach ((string id, Listed f) in newest)
        {
            // A file counts as unchanged only when name, size and mtime all match the stored
            // fingerprint.
            bool unchanged = _meta.Seen.TryGetValue(id, out var s)
                && s.Name == f.Entry.Name && s.Size == f.Entry.Size && s.MtimeMs == f.Entry.MtimeMs;
            // This device's newest file is skipped when it is the one this device uploaded last.
            bool mine = id == me && f.Entry.Name == _meta.LastUploadName;
            if (unchanged || mine) { TouchDevice(id, f); continue; }
            string text = await b.DownloadTextAsync(f.Entry.FullPath, MaxFileBytes, CancellationToken.None).ConfigureAwait(false);
            JsonObject meta = DeviceEntry(id);
            switch (SyncFormat.Parse(text))
            {
                // Items of disabled kinds are filtered out before the merge. The device record
                // takes the file's own description and loses any error flags.
                case SyncParseResult.Ok okResult:
                    toMerge.Add((FilterKinds(okResult.File), f.Entry.MtimeMs));
                    meta["name"] = okResult.File.Device.Name;
                    meta["kind"] = okResult.File.Device.Kind;
                    meta["os"] = okResult.File.Device.Os;
                    meta["app"] = okResult.File.Device.App;
                    meta.Remove("unreadableSince");
                    meta.Remove("newer");
                    _meta.Seen[id] = (f.Entry.Name, f.Entry.Size, f.Entry.MtimeMs);
                    break;
                // A file in a newer format is not merged, but it is fingerprinted, so it is not
                // downloaded again until it changes.
                case SyncParseResult.Newer:
                    meta["newer"] = true;
                    meta.Remove("unreadableSince");
                    _meta.Seen[id] = (f.Entry.Name, f.Entry.Size, f.Entry.MtimeMs);
                    break;
                // Invalid files get no fingerprint and are downloaded again on every read.
                // unreadableSince keeps the time of the first failure.
                case SyncParseResult.Invalid invalid:
                    if (meta.Get("unreadableSince") is null) meta["unreadableSince"] = now;
                    Log("unreadable " + f.Entry.Name + ": " + invalid.Reason);
                    break;
            }
            TouchDevice(id, f);
        }

        // Devices with no file left in the folder are forgotten, except this device. Fingerprints
        // are pruned the same way, this device's included.
        foreach (string id in _meta.Devices.Keys.Where(k => !newest.ContainsKey(k) && k != me).ToList())
        { _meta.Devices.Remove(id); }
        foreach (string id in _meta.Seen.Keys.Where(k => !newest.ContainsKey(k)).ToList()) _meta.Seen.Remove(id);
        // MySeq rises to this device's highest remote seq, so the next upload goes above it even
        // if local meta was reset.
        if (newest.TryGetValue(me, out Listed? mineListed) && mineListed.File.Seq > _meta.MySeq) _meta.MySeq = mineListed.File.Seq;
        CalibrateClock(listed);
        // Each file is merged together with its server mtime, and only when at least one file was
        // new.
        if (toMerge.Count > 0) ProgressStore.MergeFiles(toMerge);
        SaveMeta();
        return listed;
    }

    private static JsonObject DeviceEntry(string id)
    {
        // A new record goes at the end of the ordered dictionary.
        if (!_meta.Devices.TryGetValue(id, out JsonObject? d)) { d = new JsonObject(); _meta.Devices[id] = d; }
        return d;
    }

    private static void TouchDevice(string id, Listed f)
    {
        JsonObject d = DeviceEntry(id);
        // lastSync here is the server mtime of the file. UploadAsync writes the local confirmation
        // time for this device instead.
        d["lastSync"] = f.Entry.MtimeMs;
        d["file"] = f.Entry.Name;
        // Falls back to the label carried in the file name when the record has no name yet.
        if (string.IsNullOrEmpty(d.GetString("name"))) d["name"] = f.File.Label;
    }

    private static SyncFile FilterKinds(SyncFile file)
    {
        // With both kinds on, the file is returned as it is.
        if (_meta.SyncVideos && _meta.SyncDocuments) return file;
        // Items of disabled kinds are dropped. Kinds KindOn does not know are kept.
        Dictionary<string, SyncItem> kept = file.Items
            .Where(kv => KindOn(kv.Value.Kind))
            .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.Ordinal);
        return new SyncFile(file.Device,
            file.Names, file.Seq, file.Clock, file.ClearBefore, kept);
    }

    private static bool KindOn(string kind) => kind switch
    {
        "video" => _meta.SyncVideos,
        "pdf" or "text" or "book" => _meta.SyncDocuments,
        _ => true,
    };

    private static void CalibrateClock(List<Listed> listed)
    {
        // Compares the server mtime of this device's last uploaded file with the local time of its
        // confirmation. If the file is not listed, LastUploadEndMs stays and the check runs again
        // on the next read.
        Listed? mine = listed.FirstOrDefault(l => l.Entry.Name == _meta.LastUploadName);
        if (mine is null || _meta.LastUploadEndMs <= 0) return;
        long diff = mine.Entry.MtimeMs - _meta.LastUploadEndMs;
        // A difference within the limit counts as zero. An mtime 300000 ms after the local end
        // gives offset 300000; 90000 ms gives 0.
        long offset = Math.Abs(diff) > ClockSkewLimitMs ? diff : 0;
        // Reset so each confirmed upload is measured once.
        _meta.LastUploadEndMs = 0;
        if (offset == _meta.ClockOffsetMs) return;
        _meta.ClockOffsetMs = offset;
        ProgressStore.ClockOffsetMs = offset;
        // A negative offset means the local clock is ahead of the server. Only then are this
        // device's own stamps lowered, to the corrected time × 1000.
        if (offset < 0) ProgressStore.LowerOwnStamps((Now() + offset) * 1000);
        Log($"clock offset now {offset} ms");
    }

    private static async Task<IReadOnlyList<RemoteEntry>?> ListDirAsync(string path)
        => _backend is null ? null : await _backend.ListAsync(path, CancellationToken.None).ConfigureAwait(false);

    private static async Task<bool> FolderExistsAsync(string path)
    { try { return await ListDirAsync(path).ConfigureAwait(false) is not null; } catch { return false; } }

    // ------------------------------------------------------------- upload --

    private static async Task UploadAsync(string reason)
    {
        // Works in two phases. Holding Io it merges, ensures the folders and writes a new file. Io
        // is released while the backend confirms, so reads can proceed. Io is taken again to
        // finish: delete older files, advance the counter, save the device record.
        if (!IsActive()) return;
        IProgressSyncBackend? b = _backend;
        if (b is null) return;
        // The device id can still be empty when the machine id was not available at startup, and
        // then no file can be named.
        if (ProgressStore.DeviceId.Length == 0) await RefreshIdentityAsync().ConfigureAwait(false);
        if (ProgressStore.DeviceId.Length == 0) return;

        Sent sent;
        await Io.WaitAsync().ConfigureAwait(false);
        try
        {
            string? user = _userName;
            if (user is null) return;
            string dir = SyncNames.ProgressDir(_meta.StorageRoot, user);
            // The start is recorded before any I/O, so the minimum interval holds even when the
            // upload fails.
            Interlocked.Exchange(ref _lastUploadStartMs, Now());
            SetPhase(Phase.Syncing);
            try
            {
                // Reading first merges other devices' latest state into the store before this
                // device's snapshot is taken.
                List<Listed>? listed = await ReadLockedAsync(dir).ConfigureAwait(false);
                if (listed is null)
                {
                    // A folder that vanished after an earlier successful sync sets FolderRecreated
                    // for the UI.
                    bool hadSynced = _meta.LastSuccessMs > 0 && _meta.MySeq > 0;
                    await EnsureFoldersAsync(b, _meta.StorageRoot, user).ConfigureAwait(false);
                    if (hadSynced) _meta.FolderRecreated = true;
                    listed = [];
                }
                SyncDeviceInfo me = await MyDeviceInfoAsync(b).ConfigureAwait(false);
                string label = SyncNames.DeviceLabel(me.Name, _deviceFallbackName);
                (SyncState state, Dictionary<string, string> names, long pending)
                    = ProgressStore.WithAccount(a => (UploadView(a), a.Names.ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.Ordinal), a.PendingChanges));
                if (state is null) return;
                // One above the highest known seq for this device. With MySeq 4 and its own remote
                // files at seq 6, the new file uses seq 7.
                long seq = Math.Max(_meta.MySeq, listed.Where(l => l.File.DeviceId == me.Id).Select(l => l.File.Seq).DefaultIfEmpty(0).Max()) + 1;
                string name = "";
                byte[] bytes = [];
                // If the name already exists, seq is bumped and the file rebuilt, up to three
                // tries. The third failure reaches NoteFailure.
                for (int attempt = 0; ; attempt++)
                {
                    name = SyncNames.FileName(label, me.Id, seq);
                    bytes = Encoding.UTF8.GetBytes(SyncFormat.Encode(SyncFormat.Write(state, me, names, seq, Now(), SyncFormat.MaxItems)));
                    try { await b.WriteNewFileAsync(dir, name, bytes, CancellationToken.None).ConfigureAwait(false); break; }
                    catch (Exception e) when (b.IsAlreadyExists(e) && attempt < 2) { seq++; }
                }
                // Name and seq are saved before confirmation, so the next read recognizes this
                // file and skips downloading it.
                _meta.MySeq = seq;
                _meta.LastUploadName = name;
                SaveMeta();
                // Older holds this device's other files, which are deleted only after the new file
                // is confirmed.
                sent = new(name, seq, pending, bytes.Length, me,
                    listed.Where(l => l.File.DeviceId == me.Id && l.Entry.Name != name).ToList());
            }
            catch (Exception e) { NoteFailure(e, $"upload ({reason})"); return; }
        }
        finally { Io.Release(); Publish(); }

        // true means confirmed, false means failed, and null means still queued after UploadWait.
        bool? outcome = await b.AwaitUploadAsync(sent.Name, UploadWait, CancellationToken.None).ConfigureAwait(false);
        await Io.WaitAsync().ConfigureAwait(false);
        try
        {
            // Both non-true results become exceptions handled by NoteFailure below, and the older
            // files are kept.
            if (outcome != true) throw outcome is null
                ? new IOException("upload of " + sent.Name + " is still queued")
                : new IOException("upload of " + sent.Name + " failed");
            // Local confirmation time, which the next CalibrateClock compares with the server
            // mtime.
            _meta.LastUploadEndMs = Now();
            foreach (Listed o in sent.Older) await DeleteQuietlyAsync(b, o.Entry.FullPath).ConfigureAwait(false);
            // Math.Max keeps the counter from going backwards when an earlier snapshot is
            // confirmed later.
            _meta.UploadedChanges = Math.Max(_meta.UploadedChanges, sent.Target);
            // Urgent is cleared only if no change arrived since the snapshot. With Target 7 and
            // PendingChanges now 9 it stays set, and a follow-up upload is scheduled.
            ProgressStore.WithAccount(a => { if (a.PendingChanges <= sent.Target) a.Urgent = false; return true; });
            ProgressStore.MarkDirty();

            JsonObject md = DeviceEntry(sent.Me.Id);
            md["name"] = sent.Me.Name;
            md["kind"] = sent.Me.Kind;
            md["os"] = sent.Me.Os;
            md["app"] = sent.Me.App;
            md["lastSync"] = _meta.LastUploadEndMs;
            md["file"] = sent.Name;

            NoteSuccess();
            Log($"uploaded {sent.Name} ({sent.Size} bytes, {reason})");
        }
        catch (Exception e) { NoteFailure(e, $"upload ({reason})"); }
        finally { SaveMeta(); Io.Release(); Publish(); }

        // Urgent changes that arrived during this upload get another upload 20 s later.
        if (HasPending() && ProgressStore.WithAccount(a => a.Urgent))
        {
            Task? current;
            lock (Gate) current = _uploadTask;
            Launch(async () =>
            {
                // RequestUpload drops requests while _uploadTask is unfinished, and this code may
                // be running inside that task, so the follow-up waits for it first.
                if (current is not null) await current.ConfigureAwait(false);
                RequestUpload(ListActionUploadDelayMs, "after upload");
            });
        }
    }

    private static SyncState UploadView(ProgressStore.Account acct)
    {
        // Builds the view to upload, keeping the store's clock and clear marker.
        SyncState view = new() { Clock = acct.State.Clock, ClearBefore = acct.State.ClearBefore };
        string me = ProgressStore.DeviceId;
        foreach ((string key, SyncItem item) in acct.State.Items)
        {
            // Items of disabled kinds are never uploaded.
            if (!KindOn(item.Kind)) continue;
            // A non-syncable item is left out when every field came from this device or has no
            // device. An item with no fields is left out too, since All is true on an empty set.
            if (!ProgressStore.IsSyncable(key))
                if (item.Fields.Values.All(f => f.Device == me || f.Device.Length == 0)) continue;
            view.Items[key] = item.Copy();
        }
        return view;
    }

    private static async Task EnsureFoldersAsync(IProgressSyncBackend b, string root, string user)
    {
        // Each level is created only when missing. A listing exception propagates to UploadAsync's
        // failure handling.
        string rootDir = SyncNames.RootDir(root), accountDir = SyncNames.AccountDir(root, user);
        IReadOnlyList<RemoteEntry>? entries = await ListDirAsync(rootDir).ConfigureAwait(false);
        if (entries is null)
        {
            await b.CreateFolderAsync(root, "FenleNo2 Sync", CancellationToken.None).ConfigureAwait(false);
            await WriteReadmeAsync(b, rootDir).ConfigureAwait(false);
        }
        else if (!entries.Any(e => !e.IsDirectory && e.Name == "README.txt")) await WriteReadmeAsync(b, rootDir).ConfigureAwait(false);
        var accountList = await ListDirAsync(accountDir).ConfigureAwait(false);
        // When the account folder is missing it is created, and the progress folder after it,
        // because a null listing also satisfies the next condition.
        if (accountList is null) await b.CreateFolderAsync(rootDir, SyncNames.AccountFolder(user), CancellationToken.None).ConfigureAwait(false);
        if (accountList is null || !accountList.Any(e => e.IsDirectory && e.Name == "progress"))
            await b.CreateFolderAsync(accountDir, "progress", CancellationToken.None).ConfigureAwait(false);
    }

    private static async Task WriteReadmeAsync(IProgressSyncBackend b, string dir)
    {
        // A failed README write is only logged and does not fail the upload.
        try { await b.WriteNewFileAsync(dir, "README.txt", Encoding.UTF8.GetBytes(
            "FenleNo2 Sync\r\n\r\nThis folder is where FenleNo keeps playback and reading progress, so that your devices\r\ncan continue where another one stopped. Each device keeps one file in\r\n<FenleNo user name>/progress/. The files are plain JSON: they list the files you opened\r\nand where you stopped, so anyone who can open this storage can read them.\r\n\r\nDeleting this folder removes the synced copy. Devices with sync turned on write their own\r\ncopies again. To stop syncing, turn off Settings > Sync progress on each device.\r\n\r\n这个文件夹用来保存 FenleNo 的播放和阅读进度，让你的设备从另一台设备停下的地方继续。\r\n每台设备在 <FenleNo 用户名>/progress/ 里保存一个文件。文件是普通 JSON，\r\n列出了你打开过的文件和停下的位置，所以能打开这个存储的人都能读到。\r\n\r\n删除这个文件夹会删除同步的副本，开着同步的设备会重新写入自己的副本。\r\n要停止同步，请在每台设备的“设置 > 同步进度”里关闭。\r\n")
            , CancellationToken.None).ConfigureAwait(false); }
        catch (Exception e) { Log("README not written: " + e.Message); }
    }

    private static async Task RemoveOwnFilesAsync(string root)
    {
        // Deletes this device's files in a given root, under Io. A listing failure or a missing
        // folder leaves nothing to delete.
        IProgressSyncBackend? b = _backend; string? user = _userName;
        if (b is null || user is null) return;
        string me = ProgressStore.DeviceId;
        await Io.WaitAsync().ConfigureAwait(false);
        try
        {
            IReadOnlyList<RemoteEntry>? entries = null;
            try { entries = await ListDirAsync(SyncNames.ProgressDir(root, user)).ConfigureAwait(false); } catch { }
            foreach (RemoteEntry f in entries ?? [])
                if (SyncNames.ParseFileName(f.Name)?.DeviceId == me)
                    await DeleteQuietlyAsync(b, f.FullPath).ConfigureAwait(false);
        }
        finally { Io.Release(); }
    }

    private static async Task DeleteQuietlyAsync(IProgressSyncBackend b, string path)
    { try { await b.DeletePermanentlyAsync(path, CancellationToken.None).ConfigureAwait(false); } catch (Exception e) { Log("delete " + path + " failed: " + e.Message); } }

    private static async Task<SyncDeviceInfo> MyDeviceInfoAsync(IProgressSyncBackend b)
    {
        string? name;
        // A failing or blank backend device name falls back to _deviceFallbackName. The name is
        // also pushed into Status.
        try { name = await b.DeviceNameAsync(CancellationToken.None).ConfigureAwait(false); } catch { name = null; }
        if (string.IsNullOrWhiteSpace(name)) name = _deviceFallbackName;
        Update(s => s with { ThisDeviceName = name! });
        return new(ProgressStore.DeviceId, name!, _deviceKind, _deviceOs, _appVersion);
    }

    // --------------------------------------------- folder search / invitation -

    private static async Task SearchIfDueAsync()
    {
        // LastSearchMs is persisted in meta, so the search runs at most once a day across restarts
        // unless SyncNow forces it.
        if (Now() - _meta.LastSearchMs > SearchIntervalMs) await SearchNowAsync().ConfigureAwait(false);
    }

    public static async Task SearchNowAsync()
    {
        IProgressSyncBackend? b = _backend; string? user = _userName;
        // The search needs a backend, a user name and ProAllowed.
        if (b is null || user is null || !b.ProAllowed) return;
        try
        {
            List<RemoteRoot> suitable = (await b.ListRootsAsync(CancellationToken.None)
                .ConfigureAwait(false)).Where(Suitable).ToList();
            Invitation? best = null;
            string me = ProgressStore.DeviceId;
            foreach (RemoteRoot r in suitable)
            {
                string root = "/" + r.Name;
                // The root sync already uses is not offered as an invitation.
                if (_meta.Enabled && root == _meta.StorageRoot) continue;
                IReadOnlyList<RemoteEntry>? entries;
                try { entries = await ListDirAsync(SyncNames.ProgressDir(root, user)).ConfigureAwait(false); } catch { entries = null; }
                if (entries is null) continue;
                // Counts distinct other devices whose file names parse. Entries that do not parse,
                // directories included, are ignored.
                HashSet<string> devices = entries.Select(e => SyncNames.ParseFileName(e.Name)?.DeviceId)
                    .OfType<string>().Where(id => id != me).ToHashSet(StringComparer.Ordinal);
                if (devices.Count == 0) continue;
                // Only a strictly larger count replaces the candidate, so on a tie the root listed
                // first wins. With 2 devices in one root and 3 in another, the second root is
                // offered.
                if (best is null || devices.Count > best.DeviceCount) best = new(root, devices.Count, _meta.Enabled);
            }
            // Stored even when null, which clears an invitation whose root no longer qualifies. If
            // the root listing fails, Found and LastSearchMs stay unchanged.
            _meta.Found = best;
            _meta.LastSearchMs = Now();
            SaveMeta();
            Publish();
        }
        catch (Exception e) { Log("folder search failed: " + e.Message); }
    }

    // -------------------------------------------------------------- identity -

    private static async Task RefreshIdentityAsync()
    {
        IProgressSyncBackend? b = _backend;
        if (b is null) return;
        try
        {
            // Each of the three steps tolerates failure on its own. The lowercased machine id is
            // adopted as the device id.
            string? mac = await b.MachineIdAsync(CancellationToken.None).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(mac)) ProgressStore.AdoptDeviceId(mac.ToLowerInvariant());
        }
        catch (Exception e) { Log("machine id unavailable: " + e.Message); }
        string? u;
        try { u = await b.UserNameAsync(CancellationToken.None).ConfigureAwait(false); } catch { u = null; }
        // A blank or failing user name keeps the previous one. Only a real change switches the
        // store account and loads that account's meta.
        if (!string.IsNullOrWhiteSpace(u) && u != _userName)
        {
            _userName = u;
            ProgressStore.SwitchAccount(u);
            LoadMetaForCurrentAccount();
        }
        try
        {
            string? name = await b.DeviceNameAsync(CancellationToken.None).ConfigureAwait(false);
            // ThisDeviceId is refreshed only when a device name comes back.
            if (!string.IsNullOrWhiteSpace(name)) Update(s => s with { ThisDeviceName = name, ThisDeviceId = ProgressStore.DeviceId });
        }
        catch { }
    }

    public static async Task RefreshRootsAsync()
    {
        IProgressSyncBackend? b = _backend;
        if (b is null) return;
        try
        {
            var roots = (await b.ListRootsAsync(CancellationToken.None).ConfigureAwait(false))
                .Where(r => r.IsDirectory).ToList();
            // Roots flagged local, or whose cloud name is LocalFsAPI, count as local and are kept
            // out of the cloud list.
            var local = roots.Where(r => r.IsLocal || r.CloudName == "LocalFsAPI")
                .Select(r => r.Name).ToHashSet(StringComparer.Ordinal);

            var cloud = roots.Where(r => r.IsCloudRoot && !local.Contains(r.Name))
                .Select(r => r.Name).ToList();
            // The sets are passed on only when something was found, so an empty listing keeps what
            // the store already has.
            if (cloud.Count > 0 || local.Count > 0) ProgressStore.SetRoots(cloud, local);
        }
        catch (Exception e) { Log("roots unavailable: " + e.Message); }
    }

    // ------------------------------------------------------------ metadata --

    private static string? MetaFile()
    {
        // Resolves sync.json inside the account's folder of the store directory, creating that
        // folder. It is null when the store directory or the account key is unknown.
        string? dir = ProgressStore.StoreDirectory;
        string key = ProgressStore.AccountKey();
        if (dir is null || key.Length == 0) return null;
        string account = Path.Combine(dir, key);
        Directory.CreateDirectory(account);
        return Path.Combine(account, "sync.json");
    }

    private static void LoadMetaForCurrentAccount()
    {
        lock (Gate)
        {
            // Reloads only when the account key changed. A missing or unreadable file leaves a
            // fresh default Meta, and the stored clock offset is handed to ProgressStore.
            string key = ProgressStore.AccountKey();
            if (key == _metaAccount) return;
            _metaAccount = key;
            _meta = new Meta();
            string? file = MetaFile();
            if (file is not null && File.Exists(file))
            {
                try { if (SyncJson.Parse(File.ReadAllText(file)) is JsonObject m) ReadMeta(m); }
                catch (Exception e) { Log("unreadable sync.json: " + e.Message); }
            }
            ProgressStore.ClockOffsetMs = _meta.ClockOffsetMs;
        }
    }

    private static void ReadMeta(JsonObject m)
    {
        // Missing keys fall back to the same defaults as the Meta initializers.
        _meta.Enabled = m.GetBool("enabled") ?? false;
        _meta.StorageRoot = m.GetString("storageRoot") ?? "";
        _meta.SyncVideos = m.GetBool("syncVideos") ?? true;
        _meta.SyncDocuments = m.GetBool("syncDocuments") ?? true;
        _meta.MySeq = m.GetLong("mySeq") ?? 0;
        // A fingerprint with no size or mtime is stored with -1 in those places.
        if (m.GetObject("seen") is { } seen) foreach (var p in seen)
            if (p.Value is JsonObject f) _meta.Seen[p.Key] = (f.GetString("name") ?? "", f.GetLong("size") ?? -1, f.GetLong("mtime") ?? -1);
        if (m.GetObject("devices") is { } devices) foreach (var p in devices)
            if (p.Value is JsonObject d) _meta.Devices[p.Key] = d;
        _meta.UploadedChanges = m.GetLong("uploadedChanges") ?? 0;
        _meta.LastUploadName = m.GetString("lastUploadName") ?? "";
        _meta.LastUploadEndMs = m.GetLong("lastUploadEndMs") ?? 0;
        _meta.ClockOffsetMs = m.GetLong("clockOffsetMs") ?? 0;
        _meta.LastSuccessMs = m.GetLong("lastSuccessMs") ?? 0;
        _meta.Failures = (int)(m.GetLong("failures") ?? 0);
        _meta.FirstFailureMs = m.GetLong("firstFailureMs") ?? 0;
        _meta.BackoffUntilMs = m.GetLong("backoffUntilMs") ?? 0;
        _meta.InvitationSnoozedUntil = m.GetLong("invitationSnoozedUntil") ?? 0;
        _meta.LastSearchMs = m.GetLong("lastSearchMs") ?? 0;
        _meta.FolderRecreated = m.GetBool("folderRecreated") ?? false;
        _meta.FolderMissing = m.GetBool("folderMissing") ?? false;
        // An invitation is restored only when both its root and its device count are present.
        if (m.GetObject("found") is { } found && found.GetString("storageRoot") is { } root
            && found.GetLong("deviceCount") is { } count)
            _meta.Found = new(root, (int)count, found.GetBool("isMove") ?? false);
        // The last error is restored only when its kind parses as an ErrorKind.
        if (m.GetObject("lastError") is { } err && Enum.TryParse(err.GetString("kind"), out ErrorKind kind))
            _meta.LastError = new(kind, err.GetString("message") ?? "", err.GetString("storageRoot") ?? "", err.GetLong("retryAtMs") ?? 0);
    }

    private static void SaveMeta()
    {
        // The whole of Meta is written on every save. It is skipped when no account file path can
        // be resolved.
        lock (Gate)
        {
            string? file = MetaFile();
            if (file is null) return;
            var j = new JsonObject();
            foreach (var p in _meta.Seen)
                j[p.Key] = new JsonObject { ["name"] = p.Value.Name, ["size"] = p.Value.Size, ["mtime"] = p.Value.MtimeMs };
            var devices = new JsonObject();
            foreach (var p in _meta.Devices) devices[p.Key] = p.Value;
            var o = new JsonObject
            {
                ["enabled"] = _meta.Enabled,
                ["storageRoot"] = _meta.StorageRoot,
                ["syncVideos"] = _meta.SyncVideos,
                ["syncDocuments"] = _meta.SyncDocuments,
                ["mySeq"] = _meta.MySeq,
                ["seen"] = j,
                ["devices"] = devices,
                ["uploadedChanges"] = _meta.UploadedChanges,
                ["lastUploadName"] = _meta.LastUploadName,
                ["lastUploadEndMs"] = _meta.LastUploadEndMs,
                ["clockOffsetMs"] = _meta.ClockOffsetMs,
                ["lastSuccessMs"] = _meta.LastSuccessMs,
                ["failures"] = (long)_meta.Failures,
                ["firstFailureMs"] = _meta.FirstFailureMs,
                ["backoffUntilMs"] = _meta.BackoffUntilMs,
                ["invitationSnoozedUntil"] = _meta.InvitationSnoozedUntil,
                ["lastSearchMs"] = _meta.LastSearchMs,
                ["folderRecreated"] = _meta.FolderRecreated,
                ["folderMissing"] = _meta.FolderMissing,
            };
            if (_meta.Found is { } found)
                o["found"] = new JsonObject { ["storageRoot"] = found.StorageRoot, ["deviceCount"] = (long)found.DeviceCount, ["isMove"] = found.IsMove };
            if (_meta.LastError is { } err)
                o["lastError"] = new JsonObject
                {
                    ["kind"] = err.Kind.ToString(),
                    ["message"] = err.Message,
                    ["storageRoot"] = err.StorageRoot,
                    ["retryAtMs"] = err.RetryAtMs,
                };
            // The JSON text goes to disk through ProgressStore.WriteAtomically.
            ProgressStore.WriteAtomically(file, SyncJson.Write(o));
        }
    }

    private sealed class Meta
    {
        public bool Enabled;
        public string StorageRoot = "";
        public bool SyncVideos = true, SyncDocuments = true;
        public long MySeq;
        /// <summary>
        /// Per device, the fingerprint of the newest file last processed. ReadLockedAsync compares
        /// it to skip downloads.
        /// </summary>
        public readonly Dictionary<string, (string Name, long Size, long MtimeMs)> Seen = new(StringComparer.Ordinal);
        /// <summary>
        /// Records keyed by device id, holding name, kind, os, app, lastSync and file, plus
        /// optional unreadableSince and newer. The order of insertion is kept.
        /// </summary>
        public readonly OrderedDictionary<string, JsonObject> Devices = new(StringComparer.Ordinal);
        /// <summary>
        /// The value of PendingChanges covered by the last confirmed upload. HasPending compares
        /// against it.
        /// </summary>
        public long UploadedChanges;
        public string LastUploadName = "";
        /// <summary>
        /// Local time of the last confirmed upload. It is zero once CalibrateClock has used it.
        /// </summary>
        public long LastUploadEndMs;
        public long ClockOffsetMs;
        public long LastSuccessMs;
        public int Failures;
        /// <summary>
        /// Start of the current failure streak, zero when there is none. Publish measures the
        /// rate-limit notice delay from it.
        /// </summary>
        public long FirstFailureMs;
        public long BackoffUntilMs;
        public SyncError? LastError;
        public long InvitationSnoozedUntil;
        public long LastSearchMs;
        public Invitation? Found;
        public bool FolderRecreated, FolderMissing;
    }

    /// <summary>
    /// A device file from the listing: its parsed name together with the remote entry.
    /// </summary>
    private sealed record Listed(SyncNames.DeviceFile File, RemoteEntry Entry);

    /// <summary>
    /// Target is the PendingChanges value captured with the uploaded state.
    /// </summary>
    private sealed record Sent(string Name, long Seq, long Target, int Size, SyncDeviceInfo Me, List<Listed> Older);

    private static void SetPhase(Phase phase) => Update(s => s with { Phase = phase });

    // ------------------------------------------------------- finite backoff --

    private static void NoteSuccess()
    {
        // Clears the streak and backoff. Nothing is saved here; the change is persisted by the
        // next SaveMeta.
        _meta.LastSuccessMs = Now();
        _meta.Failures = 0;
        _meta.FirstFailureMs = 0;
        _meta.BackoffUntilMs = 0;
        _meta.LastError = null;
    }

    /// <summary>
    /// Wait in minutes: 1, 2, 4, 8, 16, 32 for failures 1 to 6, then 60 from the seventh on. Rate
    /// limits wait at least 15, so a third failure that is rate-limited waits 15 instead of 4.
    /// During shutdown the failure is only logged.
    /// </summary>
    private static void NoteFailure(Exception e, string what)
    {
        Log($"{what} failed: {e}");
        if (_shuttingDown) return;
        IProgressSyncBackend? b = _backend;
        long now = Now();
        ErrorKind kind = b is null ? ErrorKind.Other : b.Classify(e);
        _meta.Failures++;
        if (_meta.FirstFailureMs == 0) _meta.FirstFailureMs = now;
        long waitMin = Math.Min(60L, 1L << Math.Min(_meta.Failures - 1, 6));
        if (kind == ErrorKind.RateLimited) waitMin = Math.Max(waitMin, 15);
        _meta.BackoffUntilMs = now + waitMin * 60_000;
        _meta.LastError = new(kind, b?.MessageOf(e) ?? e.Message, _meta.StorageRoot, _meta.BackoffUntilMs);
        SaveMeta();

        lock (Gate)
        {
            // Any earlier retry is cancelled, so only one retry is pending at a time.
            _retryCts?.Cancel();
            CancellationTokenSource cts = new();
            _retryCts = cts;
            Launch(async () =>
            {
                await Task.Delay(TimeSpan.FromMinutes(waitMin), cts.Token).ConfigureAwait(false);
                // At retry time the backoff has run out, so RequestUpload adds no wait. Without
                // pending changes the retry is a plain read.
                if (HasPending()) RequestUpload(0, "retry"); else await ReadAsync("retry").ConfigureAwait(false);
            });
        }
    }

    // -------------------------------------------------------------- events --

    private static void Update(Func<Status, Status> change)
    {
        Status status;
        lock (StatusGate)
        {
            // The change runs under StatusGate. The event is raised outside the lock, on the
            // calling thread, and only when the new record differs from the old one.
            status = change(_status);
            if (status == _status) return;
            _status = status;
        }
        StatusChanged?.Invoke(status);
    }

    private static void Publish()
    {
        // This device comes first in the list, then the other devices by most recent lastSync.
        string me = ProgressStore.DeviceId;
        long now = Now();
        List<SyncDevice> devices = _meta.Devices.Select(kv => new SyncDevice(
            kv.Key, kv.Value.GetString("name") ?? "", kv.Value.GetString("kind") ?? "",
            kv.Value.GetString("os") ?? "", kv.Value.GetString("app") ?? "", kv.Value.GetLong("lastSync") ?? 0,
            kv.Key == me,
            kv.Value.GetLong("unreadableSince") ?? 0, kv.Value.GetBool("newer") ?? false))
            .OrderByDescending(d => d.IsThisDevice).ThenByDescending(d => d.LastSyncMs).ToList();

        Phase phase;
        if (!_meta.Enabled || _meta.StorageRoot.Length == 0) phase = Phase.Off;
        else if (!ProAllows()) phase = Phase.NeedsPro;
        else if (Current.Phase == Phase.Syncing && Io.CurrentCount == 0) phase = Phase.Syncing;
        else if (_backend?.IsOnline == false) phase = Phase.Offline;
        else if (_meta.LastError is not null) phase = Phase.Error;
        else phase = Phase.Idle;

        // Rate-limit errors appear only once the streak is older than RateLimitNoticeMs. Any error
        // is shown only in the Error phase.
        SyncError? error = _meta.LastError is { } e
            && (e.Kind != ErrorKind.RateLimited || now - _meta.FirstFailureMs > RateLimitNoticeMs)
            ? e : null;
        // The invitation shows when it is not snoozed, the backend reports ProEnabled, and it
        // points somewhere other than the active root.
        Invitation? invitation = _meta.Found is { } f && now >= _meta.InvitationSnoozedUntil
            && _backend?.ProEnabled == true && (!_meta.Enabled || f.StorageRoot != _meta.StorageRoot)
            ? f : null;

        Update(s => s with
        {
            Enabled = _meta.Enabled,
            Phase = phase,
            StorageRoot = _meta.StorageRoot.Length > 0 ? _meta.StorageRoot : null,
            LastSyncMs = _meta.LastSuccessMs,
            Error = phase == Phase.Error ? error : null,
            Devices = devices,
            Invitation = invitation,
            SyncVideos = _meta.SyncVideos,
            SyncDocuments = _meta.SyncDocuments,
            ThisDeviceId = me,
            FolderRecreated = _meta.FolderRecreated,
            FolderMissing = _meta.Enabled && _meta.FolderMissing,
        });
    }

    public static void OnProStatusChanged()
    {
        // The status is republished first, so a lost Pro state shows NeedsPro even though no I/O
        // follows.
        Publish();
        if (!IsActive()) return;
        // When active, reads first and then uploads any pending changes.
        Launch(async () => { await ReadAsync("pro").ConfigureAwait(false); if (HasPending()) RequestUpload(0, "pro"); });
    }

    // ------------------------------------------------------------- testing --

    internal static void ResetForTests()
    {
        // Returns the static state to its defaults between tests and cancels the timers.
        ProgressStore.Changed -= OnLocalChange;
        _started = false;
        _shuttingDown = false;
        _backend = null;
        _meta = new Meta();
        _metaAccount = "";
        _userName = null;
        Interlocked.Exchange(ref _lastReadEndMs, 0);
        Interlocked.Exchange(ref _lastUploadStartMs, 0);
        _uploadTask = null; _readTask = null;
        _idleCts?.Cancel(); _videoReadsCts?.Cancel(); _retryCts?.Cancel();
        _currentRead = null;
        _playing = false;
        _foreground = true;
        lock (StatusGate) _status = new();
    }

    internal static async Task StartForTestsAsync(IProgressSyncBackend backend)
    {
        // Runs Start's setup awaited, without the startup read, upload and search, so a test
        // controls when I/O happens.
        _backend = backend;
        _started = true;
        ProgressStore.Changed += OnLocalChange;
        await RefreshIdentityAsync().ConfigureAwait(false);
        await RefreshRootsAsync().ConfigureAwait(false);
        LoadMetaForCurrentAccount();
        Publish();
    }

    internal static Task UploadForTestsAsync() => UploadAsync("test");
    internal static Task ReadForTestsAsync() => ReadAsync("test");
}
