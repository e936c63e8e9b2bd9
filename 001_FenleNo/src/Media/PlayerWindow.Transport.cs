using FenleNo.Core.Media;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace FenleNo.Media;

public sealed partial class PlayerWindow : Window
{
    /// <summary>
    /// Engine change notifications are applied with _updatingFromEngine raised, so slider and list
    /// handlers that fire while the UI is being synced do not send the value back to the engine as
    /// if the user had changed it.
    /// </summary>
    private void Engine_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        _updatingFromEngine = true;
        try
        {
            switch (e.PropertyName)
            {
            case "Position":
                // While the user is dragging, the thumb belongs to the pointer; moving it to the
                // engine's position would make it jump back under the cursor.
                if (!_scrubbing)
                    SyncScrubber();
                FollowChapter();
                RefreshCueTrackIfChanged();
                OnLyricsPosition();
                break;
            case "Duration":
                SyncScrubber();
                BuildChapterTicks();
                StartSeekPreview();
                break;
            case "BufferedTo":
                SyncBuffered();
                break;
            case "Rotation":
            case "AudioDelay":
            case "Speed":
            case "AspectOverride":
            case "VideoZoom":
            case "SubtitleDelay":
                RefreshToolStates();
                if (e.PropertyName == "Speed") OnLyricsClockChanged();
                break;
            case "VideoWidth":
            case "VideoCodec":
            case "AudioCodec":
            case "HdrFormat":
            case "HasVideoTrack":
            case "VideoHeight":
                RefreshCodecBadges();
                RefreshSubtitleLine();
                break;
            case "VideoIsHdr":
            case "PictureFps":
            case "VideoParamsKnown":
                UpdateDisplayMatch(DisplayAsk.Automatic);
                break;
            case "InDiscMenu":
                // Any disc menu selection in progress is dropped when the engine enters or leaves
                // a menu, before the menu chrome is rebuilt.
                _dvdMenuActive = false;
                ApplyDiscMenuChrome();
                RefreshDiscChrome(bringControlsUp: true);
                BuildDiscTitles();
                RefreshDiscMenuButton();
                break;
            case "MenuFeatureActive":
                ApplyDiscMenuChrome();
                RefreshDiscChrome(bringControlsUp: true);
                BuildDiscTitles();
                RefreshDiscMenuButton();
                break;
            case "MenuState":
                RefreshDiscChrome(bringControlsUp: false);
                RefreshDiscMenuButton();
                break;
            case "DiscMenuOwnsInput":
                RefreshDiscChrome(bringControlsUp: false);
                break;
            case "DiscMenuFailure":
                BuildDiscTitles();
                break;
            case "IsPaused":
                PlayPauseIcon.Glyph = _engine.IsPaused ? "\uE768" : "\uE769";
                SetLabel(PlayPauseButton, _engine.IsPaused ? "Media_Play" : "Media_Pause");
                if (_engine.IsPaused) ShowControls(); else RestartHideTimer();
                UpdateIdleSleepKeep();
                OnLyricsClockChanged();
                break;
            case "HasEnded":
                UpdateIdleSleepKeep();      // the keep rule changes when it ends or is reset
                // Audio-only sources and disc menus return early in OnVideoReachedEnd, so this
                // path only advances the queue for ordinary video.
                if (_engine.HasEnded) OnVideoReachedEnd();   // a video nothing else watches: advance the queue, or close
                break;
            case "IsMuted":
            case "Volume":
                SyncVolume();
                break;
            case "IsBuffering":
                ShowBuffering(_engine.IsBuffering);
                OnLyricsClockChanged();
                break;
            case "AudioFormatLabel":
                BuildAudioBadges();
                break;
            case "Title":
                UpdateAudioMetadata();
                break;
            case "SelectedAudioId":
                BuildAudioTrackList();
                RefreshCodecBadges();    // the badge names the track actually playing
                _live.HandleAudioTrackChanged(_engine.SelectedAudioId);
                break;
            case "SelectedVideoId":
            case "DolbyVisionRendering":
                BuildVideoTrackList();
                break;
            case "DolbyVisionRenderings":
                BuildVideoTrackList();
                RefreshToolBadges();
                break;
            case "SelectedSubtitleId":
            case "SubtitlesVisible":
                BuildSubtitleList();
                RefreshToolStates();
                break;
            }
            // This runs after the switch, so the panel is rebuilt on every engine property change,
            // including each position tick, but only while it is open.
            if (InfoPanel.Visibility == Visibility.Visible) BuildInfoPanel();   // keep the Information panel's figures live while it is open
        }
        finally { _updatingFromEngine = false; }
    }

    /// <summary>Refreshes the subtitle line whenever playback crosses into another chapter.</summary>
    private void FollowChapter()
    {
        // Without a current chapter the value is -1, so a file without chapters settles on -1 and
        // refreshes the subtitle line once.
        int now = CurrentChapter?.Index ?? -1;
        if (now == _shownChapter) return;
        _shownChapter = now;
        RefreshSubtitleLine();
    }

    /// <summary>Coalesces the track refreshes a load or restart asks for into one rebuild on the next dispatch.</summary>
    private void QueueTrackRefresh()
    {
        // Only one rebuild is pending at a time; more requests before the dispatcher runs are
        // covered by that one rebuild.
        if (_trackRefreshQueued) return;
        _trackRefreshQueued = true;
        DispatcherQueue.TryEnqueue(() =>
        {
            // The flag is cleared before rebuilding, so a request raised during the rebuild queues
            // a fresh pass instead of being lost.
            _trackRefreshQueued = false;
            BuildSubtitleList();
            BuildAudioTrackList();
            BuildVideoTrackList();
            BuildChapterList();
            BuildPlaylist();
            BuildDiscTitles();
            // The chapter reported now may be the one already followed, so force the follow to run again.
            _shownChapter = -1;
            FollowChapter();
            RefreshToolBadges();
            RefreshToolStates();
            BuildChapterTicks();
            RefreshLyricsSong(engineLoaded: false);
        });
    }

    /// <summary>
    /// Runs when the engine has opened a source, whether it is a new file, a gapless hand-off or a
    /// restart of the same media.
    /// </summary>
    private void OnEngineLoaded()
    {
        ShowBuffering(false);
        ErrorPanel.Visibility = Visibility.Collapsed;
        SetHostShown(true);
        UpdateIdleSleepKeep();
        // This must run before the playlist preference, resume and subtitle defaults, because it
        // may change _queueIndex and the presentation to the track that actually began.
        FollowGaplessAdvance();                  // a prepared track began in the engine; the window's view follows it first
        ApplyPlaylistTrackPreference();
        ApplyLocalResume();
        SelectDefaultEmbeddedSubtitle();
        StartSeekPreview();
        if (_source?.IsDisc == true)
        {
            // A restart of the same disc title has already scanned its sibling subtitles.
            _discRestarting = _siblingSubtitlesScannedFor == _source.CloudPath;
            if (_discRestarting) _siblingSubtitlesScannedFor = null;
            // Recorded before the asynchronous scan below.
            _discRestartSubtitleFile = _engine.ExternalSubtitleBeforeLoad;
        }
        // Not awaited, so the track lists built below may not yet include sibling subtitles.
        LoadSiblingSubtitlesAsync();
        ApplyProGate();
        BuildAudioTrackList();
        BuildVideoTrackList();
        BuildSubtitleList();
        BuildChapterList();
        BuildPlaylist();
        SyncVolume();
        SyncScrubber();
        // File looping is reapplied on every load, because each load may start a fresh engine
        // session.
        _engine.SetLoopFile(_repeat == RepeatMode.One);
        RefreshToolBadges();
        RefreshToolStates();
        RefreshCodecBadges();
        RefreshSubtitleLine();
        BuildChapterTicks();
        bool hasChapters = _engine.Chapters.Count > 1;
        PrevChapterButton.IsEnabled = hasChapters;
        NextChapterButton.IsEnabled = hasChapters;
        // The file buttons are enabled for a queue of more than one entry, an engine playlist of
        // more than one entry, or a cue album, which steps between its own tracks.
        bool hasQueue = QueueCount > 1 || _engine.Playlist.Count > 1 || CueAlbumActive;
        PrevFileButton.IsEnabled = hasQueue;
        NextFileButton.IsEnabled = hasQueue;
        RefreshMediaControls();
        if (_source?.IsAudioOnly == true)
        {
            BuildAudioBadges();
            UpdateAudioMetadata();
            AnimateArtwork();
            LoadCoverArtAsync();
            RefreshVolumeUi();
            // Not awaited: the next track is queued in the background while this one plays.
            QueueNextForGaplessAsync();
            RefreshLyricsSong(engineLoaded: true);
        }
        // A restart reopens the same media; carry on from the moment it had reached, paused if it was paused.
        if (_resumeAfterRestart is { } resume)
        {
            _resumeAfterRestart = null;
            // Positions of one second or less are not sought; playback starts from the beginning.
            if (resume.position > 1) _engine.SeekTo(resume.position);
            if (resume.wasPaused) _engine.Pause();
        }
        _live.ResumeCachedTranslation();
        ApplyMediaClientSource();
    }

    /// <summary>Reopens the current media in the engine at the moment it had reached. While a disc menu is playing
    /// no position is carried over.</summary>
    private void RestartEngine(double position, bool wasPaused)
    {
        if (_source is not { } source) return;
        bool menu = _engine.DiscMenuIsPlaying;
        // A disc menu has no position worth resuming, so a restart during the menu reopens it from
        // the menu.
        _resumeAfterRestart = menu ? null : (position, wasPaused);
        Start(source, menu);
    }

    /// <summary>
    /// playedThrough separates a natural end from other stops. Only a natural end advances, repeats
    /// or closes; otherwise the controls are just shown.
    /// </summary>
    private void OnEnded(bool playedThrough)
    {
        // The engine is still moving to its next playlist entry, and FollowGaplessAdvance will
        // pick up that change.
        if (_engine.HasNextInPlaylist) return;   // the engine continues within its own playlist
        if (playedThrough) MarkPlayedThrough(_source);
        if (playedThrough && MoveInQueue(1)) return;
        // Repeat All wraps to the first entry only when MoveInQueue(1) failed at the end of a
        // queue with more than one entry.
        if (playedThrough && _repeat == RepeatMode.All && QueueCount > 1) { GoToQueueIndex(0); return; }
        if (playedThrough && _repeat == RepeatMode.Off) { CloseWhenFinished(); return; }
        ShowControls();                          // end of list: keep the player open for replay
    }

    /// <summary>A video that reached its end outside a disc menu is handled as played through: the queue advances,
    /// repeats, or the window closes.</summary>
    private void OnVideoReachedEnd()
    {
        // Also returns when there is no source, because a null IsAudioOnly is not false.
        if (_source?.IsAudioOnly != false) return;
        if (_engine.InDiscMenu) return;
        OnEnded(playedThrough: true);
    }

    /// <summary>Closes the window once, posted to the dispatcher.</summary>
    private void CloseWhenFinished()
    {
        // The window closes at most once. A second end event, or one that arrives after the user
        // closed the window, is ignored.
        if (_closed || _finishedOnItsOwn) return;
        _finishedOnItsOwn = true;
        // The check is repeated inside the callback, because the window may close between posting
        // and running.
        DispatcherQueue.TryEnqueue(() => { if (!_closed) Close(); });
    }

    // ---- Queue navigation ------------------------------------------------

    /// <summary>The number of entries in the play queue.</summary>
    private int QueueCount => _localQueue?.Count ?? _queue.Count;

    /// <summary>True when the engine's own playlist carries the queue: an SACD image or a disc.</summary>
    private bool UsesEnginePlaylist => _source?.Kind == MediaSourceKind.SacdIso || _source?.IsDisc == true;

    /// <summary>The display name of a queue entry, whichever queue shape is loaded.</summary>
    private string QueueName(int index)
    {
        // The local list wins when loaded; otherwise a cloud title is used if one exists for the
        // index, falling back to the entry name.
        if (_localQueue != null) return _localQueue[index].Title;
        return index < _queueTitles.Count ? _queueTitles[index] : _queue[index].Name;
    }

    /// <summary>Routes to whichever queue is loaded: the local entries, or the cloud queue through the resolver, which
    /// shows an error when an entry cannot be resolved.</summary>
    private async Task<MediaSource?> ResolveQueueItemAsync(int index, System.Threading.CancellationToken ct)
    {
        // Out-of-range indices give null for local queues; the cloud path indexes _queue directly,
        // so callers must pass a valid index.
        if (_localQueue != null) return index >= 0 && index < _localQueue.Count ? _localQueue[index] : null;
        var (resolved, error) = await _resolver.ResolveAsync(_queue[index], _queue, ct);
        // A cancelled resolve means a newer navigation took over, so no error is shown for it.
        if (resolved == null && !ct.IsCancellationRequested)
            ShowError(error ?? Core.Services.Loc.T("Media_ErrorLoadFailed"));
        return resolved;
    }

    /// <summary>Queues the next audio track into the engine's playlist while the current one plays, so the hand-off happens
    /// inside the engine with no teardown between them. Nothing is queued when the following track is already queued, is
    /// not audio, or needs a different output mode than the one running. Failures are logged and change nothing.</summary>
    private async Task QueueNextForGaplessAsync()
    {
        // Only one look-ahead runs at a time. The guard is checked before any await, so calls from
        // the UI thread cannot overlap.
        if (_queueingAhead) return;
        if (_source?.IsAudioOnly != true || UsesEnginePlaylist) return;
        if (QueueCount <= 1) return;
        // _queuedThrough is the highest queue index placed in the engine's playlist. When it is
        // already past the current track, the next track is already queued.
        if (_queuedThrough > _queueIndex) return;        // the following track is already queued
        int next = _queuedThrough + 1;
        if (next < 0 || next >= QueueCount) return;
        _queueingAhead = true;
        try
        {
            var source = await ResolveQueueItemAsync(next, System.Threading.CancellationToken.None);
            if (source == null || !source.IsAudioOnly) return;
            // This is checked again after each await, because the user may have moved the queue or
            // the engine may have died meanwhile. A changed _queuedThrough means the planned slot
            // is gone.
            if (_queuedThrough != next - 1 || !_engine.IsAlive) return;
            // Profile prewarming runs off the UI thread, since it may block.
            await Task.Run(() => _engine.PrewarmSourceProfile(source));
            if (_queuedThrough != next - 1 || !_engine.IsAlive) return;
            var nextPlan = _engine.PlanFor(source);
            var outputPlan = _engine.OutputPlan;
            // The hand-off happens inside one output session, so a track needing a different mode
            // or exclusivity cannot join it. Example: a track planned exclusive behind a shared
            // session is skipped and opened normally when reached.
            if (outputPlan is not null && nextPlan is not null &&
                (nextPlan.Mode != outputPlan.Mode || nextPlan.Exclusive != outputPlan.Exclusive))
            {
                FenleNo.Core.Media.Diagnostics.MediaLog.Write(
                    $"[gapless] not queueing {source.Title}: needs {nextPlan.Mode}" +
                    $"{(nextPlan.Exclusive ? " exclusive" : "")}, running {outputPlan.Mode}" +
                    $"{(outputPlan.Exclusive ? " exclusive" : "")}");
                return;
            }
            if (!_engine.AppendToPlaylist(source, nextPlan)) return;
            // The recorded source lets FollowGaplessAdvance and GoToQueueIndex recognize this
            // playlist entry later.
            _queuedSources[next] = source;
            _queuedThrough = next;
        }
        catch (Exception ex) { FenleNo.Core.Media.Diagnostics.MediaLog.Write("[gapless] look-ahead failed: " + ex.Message); }
        finally { _queueingAhead = false; }
    }

    /// <summary>Keeps the window's view in step with gapless advances the engine made by itself. The engine's playlist
    /// position is mapped to the queue; a position the window did not queue resets the presentation from the engine.</summary>
    private bool FollowGaplessAdvance()
    {
        int position = _engine.PlaylistPosition;
        // Returns when there is no position yet (negative), or when the position was already
        // handled; each advance is processed once.
        if (position < 0 || position == _lastPlaylistPosition) return false;
        _lastPlaylistPosition = position;
        int index = _queueBase + position;       // base: a disc's first program is playlist entry 0 yet queue slot N
        if (!_queuedSources.TryGetValue(index, out var source))
        {
            FenleNo.Core.Media.Diagnostics.MediaLog.Write(
                $"[queue] advanced to playlist position {position} (queue index {index}), " +
                $"which was not queued here — presentation reset from the engine");
            // With no known source, the title comes from the engine and the artwork is cleared so
            // stale cover art is not shown.
            Title = _engine.Title;
            TitleText.Text = _engine.Title;
            RefreshMediaControls();
            ClearArtwork();
            return false;
        }
        _queueIndex = index;
        // A queue move already recorded leaving the previous track.
        if (!_leftByQueueMove)
        {
            MarkPlayedThrough(_source);
            // A natural gapless advance never went through MoveInQueue, so leaving the previous
            // track is recorded here.
            FenleNo.Core.ProgressSync.ProgressSyncService.OnPlaybackStopped();
        }
        _leftByQueueMove = false;
        // Taken from the new source before the engine switches, so sync for the new track starts
        // with its own stamp.
        _syncOpenStamp = SyncStampOf(source);
        _engine.FollowGaplessTrack(source);
        ApplyTrackPresentation(source);
        return true;
    }

    /// <summary>Moves through the queue by a delta, playlist-internally whenever the current entry has playlist neighbors.</summary>
    private bool MoveInQueue(int delta)
    {
        // Progress and pending resume state are cleared before moving, so they do not carry over
        // to the next entry.
        LeaveFileProgress();
        _leftByQueueMove = true;                 // FollowGaplessAdvance must not record leaving it a second time
        _resumeAppliedFor = null;
        _pendingDiscResume = null;
        _discResumeAsked = false;
        // Disc and SACD images step inside the engine first. If that fails, a multi-entry queue is
        // used. Other sources only fall back to the engine playlist when the queue has a single
        // entry.
        if (UsesEnginePlaylist && _engine.MoveInPlaylist(delta)) return true;
        if (QueueCount > 1) return GoToQueueIndex(_queueIndex + delta);
        return !UsesEnginePlaylist && _engine.MoveInPlaylist(delta);
    }

    /// <summary>An entry already queued in the engine's playlist is jumped to in place; any other entry is reopened
    /// through the resolver.</summary>
    private bool GoToQueueIndex(int target)
    {
        if (target < 0 || target >= QueueCount) return false;
        // The current entry counts as success without reopening it.
        if (target == _queueIndex) return true;
        int within = target - _queueBase;        // a disc's first program is playlist entry 0 yet queue slot N
        // An entry both present in the engine's playlist and queued by this window is jumped to in
        // place. The gapless follow then updates _queueIndex when the engine reports the new
        // position.
        if (within >= 0 && within < _engine.Playlist.Count && _queuedSources.ContainsKey(target))
        {
            _engine.GoToPlaylistEntry(within);
            return true;
        }
        // Set before the asynchronous open, so further presses count from the target rather than
        // the old index.
        _queueIndex = target;
        OpenQueueItemAsync(target);
        return true;
    }

    private async Task OpenQueueItemAsync(int index)
    {
        // Cancels an open still in flight, so only the latest navigation reaches Start.
        _openCts?.Cancel();
        _openCts = new System.Threading.CancellationTokenSource();
        var ct = _openCts.Token;
        ShowBuffering(true);           // resolving can take a moment on cloud sources — show that the click registered
        var resolved = await ResolveQueueItemAsync(index, ct);
        if (ct.IsCancellationRequested || resolved == null) return;   // a newer navigation took over, or the entry had no source
        // The cancellation token is also passed to Task.Run, but only stops the prewarm if it has
        // not started yet.
        await Task.Run(() => _engine.PrewarmSourceProfile(resolved), ct);
        if (ct.IsCancellationRequested) return;
        Start(resolved, false);
    }

    // ---- Control handlers ------------------------------------------------

    internal void PlayPause_Click(object sender, RoutedEventArgs e) => _engine.TogglePlayPause();
    internal void Back10_Click(object sender, RoutedEventArgs e) => _engine.SeekBy(-10);
    /// <summary>
    /// Audio steps forward 10 seconds, video 30; stepping back is always 10.
    /// </summary>
    internal void Forward_Click(object sender, RoutedEventArgs e) => _engine.SeekBy(_audioChromeApplied ? 10 : 30);
    internal void PreviousChapter_Click(object sender, RoutedEventArgs e) => _engine.StepChapter(-1);
    internal void NextChapter_Click(object sender, RoutedEventArgs e) => _engine.StepChapter(1);
    /// <summary>
    /// Inside a cue album the buttons step cue tracks; only when that declines does the queue move.
    /// </summary>
    internal void PreviousFile_Click(object sender, RoutedEventArgs e) { if (!TryStepCueTrack(-1)) MoveInQueue(-1); }
    internal void NextFile_Click(object sender, RoutedEventArgs e) { if (!TryStepCueTrack(+1)) MoveInQueue(+1); }
    internal void Mute_Click(object sender, RoutedEventArgs e) => _engine.ToggleMute();
    internal void Close_Click(object sender, RoutedEventArgs e) => Close();

    internal void Pin_Click(object sender, RoutedEventArgs e)
    {
        _pinned = !_pinned;
        if (_pinned) ShowControls(); else RestartHideTimer();
        PinIcon.Glyph = _pinned ? "\uE840" : "\uE718";     // pinned / auto-hide
        SetLabel(PinButton, _pinned ? "Media_UnpinControls" : "Media_PinControls");
        RefreshToolStates();
    }

    internal void Fullscreen_Click(object sender, RoutedEventArgs e) => ToggleFullscreen();

    private void ToggleFullscreen() => SetFullscreen(!_chrome.IsFullscreen);

    private void SetFullscreen(bool full, bool rematch = true)
    {
        // This is a no-op when the window is already in the requested state; the icons and layout
        // below are refreshed either way.
        if (_chrome.IsFullscreen != full) _chrome.ToggleFullscreen();
        FullscreenIcon.Glyph = full ? "\uE73F" : "\uE740";   // exit fullscreen / enter fullscreen
        SetLabel(FullscreenButton, full ? "Media_FullscreenExit" : "Media_FullscreenEnter");
        FullscreenChromeGroup.Visibility = full ? Visibility.Visible : Visibility.Collapsed;
        RefreshToolStates();
        RefreshSubtitleLine();
        LayoutHost();
        // ReturnToHeldDisplay passes rematch false, so its own fullscreen changes do not start
        // another display match.
        if (rematch) UpdateDisplayMatch(DisplayAsk.Viewer);
    }

    /// <summary>When the window is not on the display a match held the device on, it moves there before going
    /// fullscreen. It is placed inside that display by eighths of its size; a window already there is left where it is.</summary>
    private void ReturnToHeldDisplay(string device)
    {
        // Returns when the display's bounds are unknown or there is no app window to move.
        if (FenleNo.Core.Native.DisplayMode.Bounds(device) is not var (hx, hy, hw, hh)
            || _chrome.AppWindow is not { } appWindow) return;
        SettleWindowMoves(ReturnSettle);
        if (FenleNo.Core.Native.DisplayMode.DeviceForWindow(_chrome.Hwnd) != device)
        {
            // Fullscreen is left first, because a fullscreen window cannot be moved to another
            // display.
            if (_chrome.IsFullscreen) SetFullscreen(false, rematch: false);
            // Example: a display at 0,0 that is 1920×1080 puts the window's corner at 240,135.
            appWindow.Move(new Windows.Graphics.PointInt32(hx + hw / 8, hy + hh / 8));
        }
        SetFullscreen(true, rematch: false);
    }

    private void SyncScrubber()
    {
        if (_scrubbing) return;
        var (position, duration, origin) = TransportWindow();
        SetTimes(position, duration);
        Scrubber.IsEnabled = duration > 0;
        if (duration <= 0) return;
        // The previous flag is saved and restored, because this may be called from inside
        // Engine_PropertyChanged, which already holds it.
        bool was = _updatingFromEngine; _updatingFromEngine = true;
        // The scrubber runs from 0 to 1000. Example: 30 s of 120 s gives 250.
        try { Scrubber.Value = Math.Clamp(position / duration * 1000.0, 0, 1000); }
        finally { _updatingFromEngine = was; }
        SyncBuffered();
    }

    private void SetTimes(double position, double duration)
    {
        PositionText.Text = PlayerEngine.FormatTime(position);
        DurationText.Text = PlayerEngine.FormatTime(duration);
        // The remaining time uses a minus sign and never goes below zero. It is blank when the
        // duration is unknown.
        RemainingText.Text = duration > 0 ? "−" + PlayerEngine.FormatTime(Math.Max(0, duration - position)) : "";
        AutomationProperties.SetName(TimeRow, $"{PositionText.Text} / {DurationText.Text}");
    }

    private void SyncBuffered()
    {
        var (position, duration, _) = TransportWindow();
        double width = Scrubber.ActualWidth;
        if (duration <= 0 || width <= 0) { BufferedBar.Width = 0; return; }
        double buffered = Math.Max(0, _engine.BufferedTo);
        // BufferedTo is treated as an amount ahead of the position. Example: 100 s into a 200 s
        // file with 50 s buffered draws the bar at 75% of the width.
        double end = Math.Min(duration, position + buffered);
        BufferedBar.Width = Math.Clamp(end / duration, 0, 1) * width;
    }

    // The track handles its own pointer input and captures the pointer while scrubbing; the engine only seeks when the
    // scrub is committed.

    /// <summary>A press anywhere on the track grabs the scrub, moves the knob there, and captures the pointer so the drag
    /// is tracked deterministically.</summary>
    internal void ScrubberArea_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var pointer = e.GetCurrentPoint(ScrubberArea);
        if (!pointer.Properties.IsLeftButtonPressed || !Scrubber.IsEnabled) return;
        // Handled so the Slider does not start its own drag as well.
        e.Handled = true;
        _scrubbing = true;
        // Only a mouse scrub is later checked against the physical button, in FollowScrub.
        _scrubByMouse = e.Pointer.PointerDeviceType == PointerDeviceType.Mouse;
        ScrubberArea.CapturePointer(e.Pointer);
        _hideTimer?.Stop();
        StartSeekPreviewPolling();
        ScrubTo(pointer.Position.X);
    }

    internal void ScrubberArea_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (_scrubbing) ScrubTo(e.GetCurrentPoint(ScrubberArea).Position.X);
    }

    internal void ScrubberArea_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (!_scrubbing) return;
        e.Handled = true;
        ScrubTo(e.GetCurrentPoint(ScrubberArea).Position.X);
        EndScrub(commit: true);
    }

    /// <summary>
    /// Losing capture commits like a release; EndScrub ignores the second call after a normal
    /// release.
    /// </summary>
    internal void ScrubberArea_PointerCaptureLost(object sender, PointerRoutedEventArgs e) => EndScrub(commit: true);

    /// <summary>Large, rapid mouse travel can make the normal input path miss a button-up. This confirms the button via
    /// Win32 button state, not by synthesizing input or moving the cursor.</summary>
    private void FollowScrub(double screenX)
    {
        if (_scrubByMouse && !IsPrimaryMouseButtonDown())
        {
            EndScrub(commit: true);
            return;
        }
        if (ScrubberScreenRect() is not var (left, _, right, _) || right <= left) return;
        // Screen pixels are converted to track units by the chrome scale. Example: 300 px past the
        // left edge at scale 1.5 is x 200.
        double scale = ChromeScale;
        ScrubTo((screenX - left) / scale);
    }

    /// <summary>Maps a track-relative X to the scrubber value, clamped to the track.</summary>
    private void ScrubTo(double x)
    {
        double width = ScrubberArea.ActualWidth;
        if (width <= 0) return;
        Scrubber.Value = Math.Clamp(x / width, 0, 1) * 1000;
    }

    /// <summary>Ends the scrub, releases the pointer and, when committing, seeks to the scrubber's position.</summary>
    private void EndScrub(bool commit)
    {
        if (!_scrubbing) return;
        _scrubbing = false;
        // The flag is cleared before capture is released, so the capture-lost event this triggers
        // finds the scrub already ended and does not commit twice.
        ScrubberArea.ReleasePointerCaptures();
        if (commit) CommitScrub();
        RestartHideTimer();
    }

    /// <summary>A scrub started by a mouse button is only valid while that original button remains down.
    /// The primary-button mapping follows Windows left/right-hand configuration.</summary>
    private static bool IsPrimaryMouseButtonDown()
    {
        // When buttons are swapped, the primary button is the right one.
        int primary = GetSystemMetrics(SmSwapButton) != 0 ? VkRButton : VkLButton;
        // The high bit of GetAsyncKeyState means the key is down now.
        return (GetAsyncKeyState(primary) & 0x8000) != 0;
    }

    internal void Scrubber_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // While scrubbing, the time shown tracks the thumb; the video itself waits for the commit on release.
        if (_updatingFromEngine) return;
        var (_, duration, origin) = TransportWindow();
        // Scrubber values are relative to the transport window: the seek target adds its origin.
        // Example: value 500 of a 60 s window at origin 600 gives 630 s.
        double seconds = duration * (e.NewValue / 1000.0);
        SetTimes(seconds, duration);
        // Keyboard or automation changes seek immediately; a pointer scrub waits for EndScrub.
        if (!_scrubbing) _engine.SeekTo(origin + seconds);
    }

    /// <summary>Applies the scrubber's current (track-relative) value as an engine seek.</summary>
    private void CommitScrub()
    {
        var (_, duration, origin) = TransportWindow();
        _engine.SeekTo(origin + duration * (Scrubber.Value / 1000.0));
    }

    internal void Volume_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Values set by the engine's property-changed sync are ignored; only a user change is passed on.
        if (_updatingFromEngine) return;
        _engine.SetVolume(e.NewValue);
    }

    private void SyncVolume()
    {
        // The icon shows muted for mute or zero volume, low below 50, and full otherwise.
        MuteIcon.Glyph = _engine.IsMuted || _engine.Volume <= 0 ? "\uE74F" : _engine.Volume < 50 ? "\uE993" : "\uE767";
        _toolStates[MuteButton] = $"{_engine.Volume:F0}%";
        SetLabel(MuteButton, _engine.IsMuted ? "Media_Unmute" : "Media_Mute", "M · ↑ ↓");
        if (_audioChromeApplied) RefreshVolumeUi();
    }

    private void OnVolumeRoutingChanged(object? sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(RefreshVolumeUi);

    /// <summary>The audio output settings changed: the engine reconfigures the running session and the buttons follow.</summary>
    private void OnAudioSettingsChanged(object? sender, EventArgs e) => DispatcherQueue.TryEnqueue(() =>
    {
        // Before anything that reads the setting, so the volume controls reflect the new configuration.
        _engine.ReapplyOutputSettings();
        RefreshVolumeUi();
    });

    private void RefreshVolumeUi()
    {
        if (!_audioChromeApplied) return;
        var controller = _engine.VolumeController;
        bool bitPerfect = controller.Routing == Core.Media.Audio.VolumeRouting.DisabledBitPerfect;
        bool was = _updatingFromEngine; _updatingFromEngine = true;
        try { AudioVolumeSlider.Value = _engine.Volume; }
        finally { _updatingFromEngine = was; }
        // In bit-perfect output, volume cannot be changed in software, so its controls are
        // disabled.
        AudioVolumeSlider.IsEnabled = !bitPerfect;
        AudioMuteButton.IsEnabled = !bitPerfect;
        AudioMuteButton.Content = Core.Services.Loc.T(_engine.IsMuted ? "Media_Unmute" : "Media_Mute");
        AudioVolumeIcon.Glyph = bitPerfect ? "\uE7BA"
            : _engine.IsMuted || _engine.Volume <= 0 ? "\uE74F" : _engine.Volume < 50 ? "\uE993" : "\uE767";
        AudioVolumeNote.Text = controller.Routing switch
        {
            Core.Media.Audio.VolumeRouting.Hardware => Core.Services.Loc.T("Audio_VolumeOnDac"),
            Core.Media.Audio.VolumeRouting.DisabledBitPerfect => Core.Services.Loc.T("Audio_VolumeBitPerfect"),
            _ => "",
        };
        AudioVolumeNote.Visibility = AudioVolumeNote.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        AutomationProperties.SetName(AudioVolumeSlider, $"{Core.Services.Loc.T("Media_Volume")} {_engine.Volume:F0}%");
        AutomationProperties.SetName(AudioVolumeButton, AudioVolumeNote.Text.Length > 0
            ? $"{Core.Services.Loc.T("Media_Volume")} — {AudioVolumeNote.Text}"
            : Core.Services.Loc.T("Media_Volume"));
    }

    private void BuildOutputDeviceList()
    {
        OutputDeviceList.Children.Clear();
        var audio = Core.Media.Audio.AudioDeviceManager.Shared;
        // Probing happens before Devices is read, so the list is populated on first open.
        audio.EnsureProbed();
        OutputModeText.Text = _engine.OutputSummary;
        string? selected = Core.Media.Audio.AudioSettings.OutputDeviceId;
        // System default first, then the enumerated devices, with their DoP rates in the label where supported.
        OutputDeviceList.Children.Add(MenuItem(Core.Services.Loc.T("Audio_SystemDefault"),
            () => PinOutputDevice(null), selected == null));
        foreach (var device in audio.Devices)
        {
            string label = device.SupportsDop ? device.Name + "  ·  " + device.DopRatesDisplay : device.Name;
            // Copied into a local so each menu item captures its own device id.
            string id = device.Id;
            OutputDeviceList.Children.Add(MenuItem(label, () => PinOutputDevice(id), selected == id));
        }
        AutomationProperties.SetName(OutputDeviceList, Core.Services.Loc.T("Audio_OutputDevice"));
    }

    /// <summary>Stores the chosen output device and moves the engine's output there.</summary>
    private void PinOutputDevice(string? deviceId)
    {
        Core.Media.Audio.AudioSettings.OutputDeviceId = deviceId;
        _engine.RebindOutputDevice();
    }

    /// <summary>The engine asked to be restarted for a device change; reopen the media at the current position.</summary>
    private void OnOutputDeviceChangeRequested(object? sender, EventArgs e) =>
        DispatcherQueue.TryEnqueue(() =>
        {
            // Read on the UI thread when the callback runs, not when the event was raised.
            var position = _engine.Position;
            bool paused = _engine.IsPaused;
            RestartEngine(position, paused);
        });

    private void BuildStaticMenus()
    {
        BuildSpeedList();
        // Rebuilt on every opening so the checked speed matches the current one.
        SpeedFlyout.Opening += (_, _) => BuildSpeedList();
        BuildVideoSettings();
        BuildSyncPanel();
    }
}
