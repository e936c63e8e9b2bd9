/*
 * Plays DSD natively over ASIO by wrapping the opened DSD stream in a NativeDsdSession built from
 * the output plan's ASIO capability, returning false at any step that fails. For a multi-track
 * SACD ISO it builds one URL per track into _nativePlaylistUrls and keeps the next one queued
 * through QueueNativeFollowUp, so the session can cross file boundaries. Session events are moved
 * onto the dispatcher and ignored once _native refers to another session. A 250 ms timer copies
 * the session position into Position until StopNative clears _native, detaches the timer and
 * disposes the session.
 */
using FenleNo.Core.Media;
using FenleNo.Core.Media.Asio;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Sacd;
using Microsoft.UI.Dispatching;

namespace FenleNo.Media;

/// <summary>
/// Native DSD over ASIO: one session owns the whole track list.
/// </summary>
public sealed partial class PlayerEngine
{
    /// <summary>
    /// Native rung for the load. Takes the file only when this machine can
    /// really play it native; otherwise the ladder carries on to DoP / PCM.
    /// </summary>
    private bool TryStartNative(MediaSource source)
    {
        var plan = OutputPlan;
        // Both Native mode and a non-null ASIO capability are required; if either is missing, the
        // method returns false before any state changes.
        if (plan is not { Mode: DsdOutputMode.Native, Asio: { } cap })
            return false;

        var playlistTitles = new List<string?>();
        // Reset so a single-file or single-track load leaves the list empty, which means the
        // Playlist loop adds nothing and nothing is queued.
        _nativePlaylistUrls = [];
        string url;
        if (source.Kind == MediaSourceKind.SacdIso)
        {
            // One queued file per track.
            if (_sacdTracks.Count > 1)
            {
                foreach (var track in _sacdTracks)
                {
                    _nativePlaylistUrls.Add(SacdProtocol.BuildUrl(source.Url, SacdMultichannel, track.Index));
                    playlistTitles.Add(track.Title);
                }
                url = _nativePlaylistUrls[0];
            }
            else
            {
                url = SacdProtocol.BuildUrl(source.Url, SacdMultichannel, 0);
            }
        }
        else
        {
            url = source.Url;
        }

        IDsdSource? dsd;
        try
        {
            // Open can throw or return null, and both end the native attempt; only the throw is
            // logged.
            dsd = DsdSourceOpener.Open(url);
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[asio] source would not open: {ex.Message}");
            dsd = null;
        }
        if (dsd is null) return false;

        var session = NativeDsdSession.TryOpen(cap, dsd, DsdSourceOpener.Open, MediaLog.Write);
        if (session is null) return false;

        // Set before the handlers run so their ReferenceEquals guards match this session; a later
        // load or StopNative changes _native and turns late callbacks into no-ops.
        _native = session;
        session.Ended += () => _dispatcher.TryEnqueue(() =>
        {
            if (!ReferenceEquals(_native, session)) return;
            // Looping a file seeks the same session back to zero instead of raising Ended.
            if (_nativeLoopFile)
            {
                session.SeekTo(0);
                Position = 0;
            }
            else
            {
                HasEnded = true;
                Ended?.Invoke(this, true);
            }
        });
        session.Failed += reason => _dispatcher.TryEnqueue(() =>
        {
            if (!ReferenceEquals(_native, session)) return;
            Failed?.Invoke(this, reason);
        });
        session.TrackChanged += index => _dispatcher.TryEnqueue(() =>
        {
            if (!ReferenceEquals(_native, session)) return;
            OnNativeTrackChanged(index);
        });

        Playlist.Clear();
        // Titles and URLs were appended in step, so playlistTitles[i] matches
        // _nativePlaylistUrls[i].
        for (var i = 0; i < _nativePlaylistUrls.Count; i++)
        {
            Playlist.Add(new PlaylistEntryInfo
            {
                Index = i,
                Title = playlistTitles[i],
                Filename = _nativePlaylistUrls[i],
                IsCurrent = i == 0,
            });
        }

        HasVideoTrack = false;
        // Grouped so the transport and badges never see the old file's length
        // against the new file's format.
        Duration = session.DurationSeconds;
        Position = 0;
        HasEnded = false;
        IsPaused = false;

        session.Play();
        ApplyNativeChrome(session);
        StartNativeTimer();
        // With three tracks, the session plays URL 0 and has URL 1 already queued.
        QueueNativeFollowUp(currentIndex: 0);

        // These steps are skipped if the session was replaced before the dispatcher runs them;
        // software volume stays off while native output runs and StopNative turns it back on.
        _dispatcher.TryEnqueue(() =>
        {
            if (!ReferenceEquals(_native, session)) return;
            UpdateMetadata();
            VolumeController.SoftwarePathAvailable = false;
            VolumeController.ApplyOnLoad(isPhysical: false);
            Loaded?.Invoke(this, EventArgs.Empty);
        });
        return true;
    }

    private void ApplyNativeChrome(NativeDsdSession session)
    {
        var rateMHz = DsdFormat.BitRate(session.Rate);
        AudioCodec = "dsd";
        AudioFormatLabel = DsdName(rateMHz);
        var badges = new List<AudioBadge> { new(DsdName(rateMHz), AudioBadgeStyle.Dsd) };
        if (session.Channels > 2)
            badges.Add(new AudioBadge(ChannelName(session.Channels), AudioBadgeStyle.Channels));
        badges.Add(new AudioBadge(OutputModeLabel, AudioBadgeStyle.Output));
        Replace(AudioBadges, badges);
    }

    /// <summary>
    /// The native deck crossed a file boundary. Re-point the transport at the new
    /// file's length and title, then line up the one after it.
    /// </summary>
    private void OnNativeTrackChanged(int index)
    {
        var session = _native;
        if (session is null) return;

        // An index outside the list clears every IsCurrent flag and keeps the old title.
        for (var i = 0; i < Playlist.Count; i++)
            Playlist[i].IsCurrent = i == index;
        Duration = session.DurationSeconds;
        // Taken from the session rather than reset, because playback is already under way in the
        // new file.
        Position = session.PositionSeconds;
        if (index >= 0 && index < Playlist.Count)
        {
            var title = Playlist[index].Title;
            if (!string.IsNullOrEmpty(title)) Title = title;
        }
        // Keeps one file queued ahead, so after moving to index 2, index 3 is queued if it exists.
        QueueNativeFollowUp(index);
        Loaded?.Invoke(this, EventArgs.Empty);
    }

    private void QueueNativeFollowUp(int currentIndex)
    {
        var next = currentIndex + 1;
        if (_native is { } session && next < _nativePlaylistUrls.Count)
            session.TryQueueNext(_nativePlaylistUrls[next], next);
    }

    private void StartNativeTimer()
    {
        // StopNative nulls the timer, so a start after a stop creates a fresh one.
        _nativeTimer ??= _dispatcher.CreateTimer();
        _nativeTimer.Interval = TimeSpan.FromMilliseconds(250);
        _nativeTimer.Tick += OnNativeTick;
        _nativeTimer.Start();
    }

    private void OnNativeTick(DispatcherQueueTimer sender, object args)
    {
        // A tick with no session stops its own timer.
        if (_native is not { } session) { sender.Stop(); return; }
        Position = session.PositionSeconds;
        // Fills in a duration that was still zero at load once the session reports one.
        if (Duration <= 0) Duration = session.DurationSeconds;
    }

    private void StopNative()
    {
        var session = _native;
        // Cleared before disposal so callbacks still queued from this session fail their guard.
        _native = null;
        if (_nativeTimer is not null)
        {
            _nativeTimer.Stop();
            _nativeTimer.Tick -= OnNativeTick;
            _nativeTimer = null;
        }
        session?.Dispose();
        _nativePlaylistUrls = [];
        _volumeController?.SoftwarePathAvailable = true;
    }

    private bool NativeTogglePlayPause()
    {
        if (_native is not { } session) return false;
        if (session.IsPaused) NativePlay(session);
        else NativePause(session);
        return true;
    }

    private void NativePlay(NativeDsdSession session)
    {
        session.Play();
        IsPaused = false;
    }

    private void NativePause(NativeDsdSession session)
    {
        session.Pause();
        IsPaused = true;
    }

    private bool NativeSeekTo(double seconds)
    {
        if (_native is not { } session) return false;
        // With a known length, 500 on a 300 s track seeks to 300; with an unknown length, only
        // negative values are raised to 0.
        var target = Duration > 0
            ? Math.Clamp(seconds, 0, Duration)
            : Math.Max(0, seconds);
        session.SeekTo(target);
        // Queues the entry after PlaylistPosition again, so the follow-up stays lined up after the
        // seek.
        QueueNativeFollowUp(PlaylistPosition);
        Position = target;
        HasEnded = false;
        return true;
    }

    private bool NativeGoToPlaylistEntry(int index)
    {
        if (_native is not { } session) return false;
        // An out-of-range index and a failed jump both return true, so the request counts as
        // handled by the native path and only the failure is logged.
        if (index < 0 || index >= Playlist.Count) return true;

        if (_nativePlaylistUrls.Count > index && session.TryJumpTo(_nativePlaylistUrls[index], index))
            return true;

        MediaLog.Write($"[asio] playlist jump to {index} failed");
        return true;
    }

    private bool NativeAppendToPlaylist(MediaSource source, AudioOutputPlan plan)
    {
        if (_native is not { } session) return false;
        if (_source?.Kind == MediaSourceKind.SacdIso) return false;
        if (plan == null || plan.Mode != DsdOutputMode.Native) return false;
        // An empty Playlist means one unlisted file is playing, so the new file goes in as index 1
        // and the current file is added as entry 0 below.
        var nextIndex = Playlist.Count == 0 ? 1 : Playlist.Count;
        // Neither list changes unless the session accepts the queued file, which keeps Playlist
        // and _nativePlaylistUrls the same length.
        if (!session.TryQueueNext(source.Url, nextIndex)) return false;

        if (Playlist.Count == 0)
        {
            Playlist.Add(new PlaylistEntryInfo
            {
                Index = 0,
                Title = _source?.Title,
                Filename = _source?.Url ?? "",
                IsCurrent = true,
            });
            _nativePlaylistUrls.Add(_source?.Url ?? "");
        }
        Playlist.Add(new PlaylistEntryInfo { Index = nextIndex, Title = source.Title, Filename = source.Url });
        _nativePlaylistUrls.Add(source.Url);
        return true;
    }
}
