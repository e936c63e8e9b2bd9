using FenleNo.Core.Media;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Subtitles;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Media;
using WinRT.Interop;
using UiTimer = Microsoft.UI.Xaml.DispatcherTimer;

namespace FenleNo.Media;

public sealed partial class PlayerWindow
{
    // ================================================================== lyrics

    /// <summary>
    /// The playback clock used for lyrics: the anchored position advanced by the real time
    /// elapsed since the anchor (at most one second) times the playback speed. Held at the
    /// anchor while paused, buffering, seeking or ended.
    /// </summary>
    private double LyricsClock()
    {
        // While paused, buffering, seeking or ended the position is not moving, so the anchor
        // alone is the answer.
        if (_engine.IsPaused || _engine.IsBuffering || _engine.IsSeeking || _engine.HasEnded)
            return _lyricsAnchor;
        double dt = Stopwatch.GetElapsedTime(_lyricsAnchorAt).TotalSeconds;
        // The elapsed time is capped at one second, so a missed anchor refresh can run ahead by at
        // most one second times the speed. A negative speed is treated as zero so the clock never
        // runs backwards.
        return _lyricsAnchor + Math.Min(dt, 1.0) * Math.Max(0.0, _engine.Speed);
    }

    private void RefreshLyricsClock()
    {
        // The timer runs only while synced lyrics are on screen in the panel or the playback line
        // and playback is not paused; otherwise it is stopped, not discarded.
        bool needs = !_closed
            && (LyricsPanel.Visibility == Visibility.Visible || LyricLine.Visibility == Visibility.Visible)
            && _lyricsDoc is { Synced: true } && !_engine.IsPaused;
        if (!needs) { _lyricsClockTimer?.Stop(); return; }
        if (_lyricsClockTimer is null)
        {
            // Ticks every 50 ms, so the active line trails the clock by at most about 50 ms plus
            // the dispatcher delay.
            _lyricsClockTimer = new UiTimer { Interval = TimeSpan.FromMilliseconds(50) };
            _lyricsClockTimer.Tick += (_, _) => UpdateLyricsActive();
        }
        if (!_lyricsClockTimer.IsEnabled) _lyricsClockTimer.Start();
    }

    /// <summary>Resolves the current moment against the document and, when something changed,
    /// restyles the affected rows and follows the text. The playback line is updated whenever
    /// it is shown, independently of the panel.</summary>
    private void UpdateLyricsActive(bool force = false, bool animate = true)
    {
        bool panel = LyricsPanel.Visibility == Visibility.Visible;
        bool osd = LyricLine.Visibility == Visibility.Visible;
        LyricsDocument doc = _lyricsDoc;
        if (doc is not { Synced: true })
        {
            // Without a synced document the playback line is blanked rather than left showing a
            // stale line.
            if (osd) ShowLyricLine(LyricsActive.None, false);
            return;
        }
        if (!panel && !osd) return;
        // Milliseconds into the document's timeline: the clock minus LyricsBaseSeconds, plus
        // LyricsLeadMs so a line lights up slightly before it is sung. With base 0 and a 250 ms
        // lead, a clock of 12.3 s resolves as 12550 ms.
        int t = (int)Math.Round((LyricsClock() - LyricsBaseSeconds) * 1000.0) + LyricsLeadMs;
        _lyricsLastMs = t;
        LyricsActive active = doc.Active(t);
        if (active.Kind == LyricsActiveKind.Gap)
        {
            // Fraction of the gap already elapsed, clamped to 0..1. A zero-length or inverted gap
            // counts as complete. For a gap from 10000 to 14000 at t = 11000 this gives 0.25.
            _lyricsGapProgress = active.To > active.From
                ? Math.Clamp((double)(t - active.From) / (active.To - active.From), 0, 1)
                : 1;
            // Gap progress is pushed on every tick, before the change check below, so the dots
            // fill smoothly even when the active span stays the same.
            if (panel) DotsFor(active.Index)?.SetProgress(_lyricsGapProgress, true);
        }
        // Unless forced, restyling and scrolling happen only when the active span changes, not on
        // every tick.
        if (!force && active == _lyricsActive) return;

        LyricsActive previous = _lyricsActive;
        _lyricsActive = active;
        if (osd) ShowLyricLine(active, animate);
        if (!panel) return;

        // Leaving the lead-in gap resets its bar.
        if (!(active.Kind == LyricsActiveKind.Gap && active.Index < 0)
            && (force || (previous.Kind == LyricsActiveKind.Gap && previous.Index < 0)))
            LyricsLeadDots.SetProgress(0, false);

        // A forced update restyles every row; otherwise only the row that lost and the row that
        // gained the active state change.
        if (force) RestyleAllLyricsRows(); else { RestyleLyricsRow(previous.Index); RestyleLyricsRow(active.Index); }
        if (!_lyricsBrowsing) FollowLyrics(animate);
        RefreshLyricsBreathing();
    }

    /// <summary>Shows the active line's words and the first line of its translation, and
    /// announces them as the item status.</summary>
    private void ShowLyricLine(LyricsActive active, bool animate)
    {
        IReadOnlyList<LyricsDocument.Line> lines = _lyricsDoc?.Lines;
        LyricsDocument.Line line = active.Kind == LyricsActiveKind.Line && active.Index >= 0
            && lines is not null && active.Index < lines.Count ? lines[active.Index] : null;
        string words = line?.Text ?? "";
        // Only the first line of a multi-line translation is shown.
        string translation = line?.Translation?.Split('\n')[0] ?? "";
        // Skipped when nothing visible changed, so the line does not re-animate and screen readers
        // are not re-notified.
        if (words == LyricLine.ShownWords && translation == LyricLine.ShownTranslation) return;
        LyricLine.Show(words, translation, animate && AnimationsEnabled);
        AutomationProperties.SetItemStatus(LyricLine,
            translation.Length == 0 ? words : words + ", " + translation);
    }

    /// <summary>The dots visual for row <paramref name="index"/>, or the lead-in bar for a
    /// negative index. Null when that row is not realized or its dots are hidden.</summary>
    private LyricsDots DotsFor(int index)
    {
        if (index >= 0)
        {
            // Rows are kept only while realized, so a row that has scrolled out of the repeater
            // yields no dots.
            if (!_lyricsRows.TryGetValue(index, out LyricsLineButton row) || row.Dots.Visibility != Visibility.Visible) return null;
            return row.Dots;
        }
        return LyricsLeadDots;
    }

    private bool AnimationsEnabled => _lyricsUiSettings.AnimationsEnabled;

    /// <summary>Scrolls the active line (or the lead-in bar) to the follow mark of the
    /// viewport. Only for synced lyrics and while the user is not browsing. Element lookups
    /// that fail leave the scroll position as it is.</summary>
    private void FollowLyrics(bool animate)
    {
        LyricsDocument doc = _lyricsDoc;
        if (doc is not { Synced: true } || _lyricsBrowsing) return;
        if (LyricsPanel.Visibility != Visibility.Visible || LyricsRepeater.ItemsSource is null) return;
        double viewport = LyricsScroller.ViewportHeight;
        if (viewport <= 0) return;
        double target;
        try
        {
            LyricsActive a = _lyricsActive;
            // A negative gap index is the lead-in bar. A gap or line row is realized through the
            // repeater so an off-screen row still has a position. Anything else, including an
            // index past the end, falls back to the top-of-list rule.
            FrameworkElement item = a.Kind switch
            {
                LyricsActiveKind.Gap when a.Index < 0 => LyricsLeadDots,
                LyricsActiveKind.Gap or LyricsActiveKind.Line when a.Index < doc.Lines.Count =>
                    LyricsRepeater.GetOrCreateElement(a.Index) as FrameworkElement,
                _ => null,
            };
            if (item is null)
            {
                // Before the first line the top of the list is the target.
                if (doc.Lines.Count == 0 || _lyricsLastMs >= (doc.Lines[0].Time ?? 0)) return;
                target = 0;
            }
            else
            {
                // Translate from the repeater content into the scroll content and place the
                // target row at the follow mark.
                LyricsRepeater.UpdateLayout();
                // With a follow mark of 0.3 and a 600-pixel viewport, the row lands 180 pixels
                // below the top of the viewport.
                target = item.TransformToVisual(LyricsContent).TransformPoint(new Point(0, 0)).Y
                         - viewport * LyricsFollowMark;
            }
        }
        catch (Exception)
        {
            return;
        }

        // Clamped to the scrollable range. With an extent of 2000 and a viewport of 600, the
        // target lies within 0..1400.
        target = Math.Clamp(target, 0, Math.Max(0, LyricsScroller.ExtentHeight - viewport));
        // Offsets under half a pixel away are not worth a view change and its ViewChanged events.
        if (Math.Abs(target - LyricsScroller.VerticalOffset) < 0.5) return;
        // ChangeView raises ViewChanged with IsIntermediate while the animation runs - remember
        // what we asked for so those notifications are not taken for the user's own scrolling.
        _lyricsScrollTarget = target;
        _lyricsScrollAt = Environment.TickCount64;
        LyricsScroller.ChangeView(null, target, null, !animate || !AnimationsEnabled);
    }

    internal void LyricsScroller_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
    {
        // Intermediate changes with unchanged extent and viewport are scrolling, not layout.
        (double, double) metric = (LyricsScroller.ExtentHeight, LyricsScroller.ViewportHeight);
        // Within LyricsOwnScrollWindowMs of our own ChangeView, events are attributed to it. A later
        // event falls through, so a lost final event cannot suppress browsing forever.
        if (_lyricsScrollTarget is { } aim && Environment.TickCount64 - _lyricsScrollAt < LyricsOwnScrollWindowMs)
        {
            // Our own animation: its final event releases the target.
            if (!e.IsIntermediate) _lyricsScrollTarget = null;
        }
        else if (e.IsIntermediate && metric == _lyricsLastView)
        {
            BeginLyricsBrowsing();
        }
        // Recorded on every event, so the next comparison is against the latest layout.
        _lyricsLastView = metric;
    }

    // A mouse press counts as browsing only on the scroll bar; any other device counts from
    // first contact.
    private void LyricsScroller_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Touch and pen start browsing on any press because they scroll by panning the content
        // directly.
        if (e.Pointer.PointerDeviceType != Microsoft.UI.Input.PointerDeviceType.Mouse)
        {
            BeginLyricsBrowsing();
            return;
        }
        // Walks up from the pressed element to the scroller; a mouse press counts only when it
        // lands inside a ScrollBar.
        for (DependencyObject node = e.OriginalSource as DependencyObject;
             node is not null && node != LyricsScroller;
             node = VisualTreeHelper.GetParent(node))
        {
            if (node is ScrollBar) { BeginLyricsBrowsing(); return; }
        }
    }

    private void BeginLyricsBrowsing()
    {
        // Browsing only means something while the panel shows synced lyrics.
        if (_lyricsDoc is not { Synced: true } || LyricsPanel.Visibility != Visibility.Visible) return;
        // Another input interrupts our animation the same way the user does.
        _lyricsScrollTarget = null;
        if (_lyricsBrowseTimer is null)
        {
            _lyricsBrowseTimer = new UiTimer { Interval = LyricsBrowseHold };
            _lyricsBrowseTimer.Tick += (_, _) => EndLyricsBrowsing(follow: true);
        }
        // Stop and Start restarts the hold interval from this signal.
        _lyricsBrowseTimer.Stop();
        _lyricsBrowseTimer.Start();
        // The timer always starts from the last signal, so continuous scrolling keeps
        // pushing the deadline - only the first one in a run actually flips anything.
        if (_lyricsBrowsing) return;
        _lyricsBrowsing = true;
        // Rows are restyled so browsing can look different from following.
        RestyleAllLyricsRows();
    }

    private void EndLyricsBrowsing(bool follow)
    {
        _lyricsBrowseTimer?.Stop();
        if (!_lyricsBrowsing) return;
        _lyricsBrowsing = false;
        RestyleAllLyricsRows();
        // When the hold expires the view returns to the active line; callers passing false keep
        // the current scroll.
        if (follow) FollowLyrics(animate: true);
    }

    // ================================================================== count-in breathing

    /// <summary>The dots of the active gap swell in and out while it lasts. Runs forever, so
    /// it is held by a single field and stopped whenever the target changes.</summary>
    private void RefreshLyricsBreathing()
    {
        LyricsDots target = _lyricsActive.Kind == LyricsActiveKind.Gap ? DotsFor(_lyricsActive.Index) : null;
        // The same target keeps its running animation rather than restarting it.
        if (ReferenceEquals(target, _lyricsBreathing)) return;

        StopLyricsBreathing();
        // Nothing breathes when animations are off, but the previous target has still been stopped
        // and reset.
        if (target is null || !AnimationsEnabled) return;

        // Each half cycle takes 1300 ms and auto-reverses, so one full swell-and-shrink takes 2.6
        // s.
        Storyboard board = new() { RepeatBehavior = RepeatBehavior.Forever, AutoReverse = true };
        foreach (string axis in new[] { "ScaleX", "ScaleY" })
        {
            DoubleAnimation swell = new() { From = 1, To = 1.12, Duration = new Duration(TimeSpan.FromMilliseconds(1300)),
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } };
            Storyboard.SetTarget(swell, target.BreathScale);
            Storyboard.SetTargetProperty(swell, axis);
            board.Children.Add(swell);
        }
        board.Begin();
        _lyricsBreath = board;
        _lyricsBreathing = target;
    }

    private void StopLyricsBreathing()
    {
        _lyricsBreath?.Stop();
        _lyricsBreath = null;
        // Stopping a storyboard does not promise the scale returns to rest, so it is set back to 1
        // explicitly.
        if (_lyricsBreathing is { } stale) { stale.BreathScale.ScaleX = 1; stale.BreathScale.ScaleY = 1; }
        _lyricsBreathing = null;
    }

    // ------------------------------------------------------------------ terminal actions

    private void ApplyMediaClientSource()
    {
        MediaSource source = _source;
        if (source is null) return;
        ApplyTitleLogo(source);
        // Not awaited; the source checks inside the method guard against a newer source arriving
        // meanwhile.
        _ = SideloadSubtitlesAsync(source);
        ApplyInitialAudioTrack(source);
        BeginReporting(source);
    }

    private async void ApplyTitleLogo(MediaSource source)
    {
        string url = source.LogoUrl;
        if (url is null || url.Length == 0)
        {
            TitleLogo.Source = null;
            TitleLogo.Visibility = Visibility.Collapsed;
            TitleText.Visibility = Visibility.Visible;
            return;
        }
        try
        {
            BitmapImage image = await FenleNo.Core.MediaClient.MediaImageCache.LoadAsync(url);
            // Another source may have been loaded while the image was awaited; its title area must
            // not be overwritten.
            if (!ReferenceEquals(_source, source)) return;
            // A failed load keeps the text title visible.
            if (image is null) { TitleText.Visibility = Visibility.Visible; return; }
            TitleLogo.Source = image;
            TitleLogo.Visibility = Visibility.Visible;
            TitleText.Visibility = Visibility.Collapsed;
            // The logo carries the name for sighted users; give screen readers the title.
            AutomationProperties.SetName(TitleLogo, source.Title);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }

    private async Task SideloadSubtitlesAsync(MediaSource source)
    {
        // Only one sideload run at a time; a second call returns without selecting any subtitle
        // track.
        if (_sideloadingSubtitles) return;

        int? wanted = source.InitialSubtitleStreamIndex;
        if (source.ExternalSubtitles.Count == 0)
        {
            ApplyInitialSubtitleTrack(source);
            return;
        }

        _sideloadingSubtitles = true;
        try
        {
            long selected = -1;
            foreach (ExternalSubtitle ext in source.ExternalSubtitles)
            {
                string path = await AssSubtitleRepair.PrepareAsync(ext.Url);
                // Checked after each await, because the source can change while a file is being
                // prepared.
                if (!ReferenceEquals(_source, source)) return;

                long id = _engine.AddAndSelectSubtitleFile(path, ext.Name);
                // A negative id means the engine did not add the file; it is skipped and not
                // recorded.
                if (id < 0) continue;
                // Ids are appended in ExternalSubtitles order, and ReportedSubtitleIndex depends
                // on that order for its mapping.
                _sideloadedSubtitleIds.Add(id);
                if (wanted == ext.StreamIndex) selected = id;
                // Yields between files so the UI stays responsive while many files are added.
                await Task.Yield();
                if (!ReferenceEquals(_source, source)) return;
            }

            // Each add also selects its file, so the final selection is made explicitly
            // afterwards.
            if (selected >= 0)
                _engine.SelectSubtitleTrack(selected);
            else
                ApplyInitialSubtitleTrack(source);
        }
        finally
        {
            _sideloadingSubtitles = false;
        }

        // Runs only when every file was processed; the early returns for a changed source skip it.
        BuildSubtitleList();
    }

    private void ApplyInitialAudioTrack(MediaSource source)
    {
        if (source.InitialAudioOrdinal is not { } ordinal) return;
        var tracks = _engine.AudioTracks;
        // The ordinal is 1-based. Out-of-range values leave the engine's choice alone.
        if (ordinal < 1 || ordinal > tracks.Count) return;
        _engine.SelectAudioTrack(tracks[ordinal - 1].Id);
    }

    private void ApplyInitialSubtitleTrack(MediaSource source)
    {
        // No requested index while the source has subtitle streams means subtitles are turned off.
        if (source.InitialSubtitleStreamIndex is null && source.SubtitleStreamIndices.Count > 0)
        {
            _engine.SelectSubtitleTrack(-1);
            return;
        }

        if (source.InitialSubtitleOrdinal is not { } ordinal) return;
        // Ordinals count only embedded tracks, so sideloaded files do not shift them.
        var tracks = _engine.SubtitleTracks.Where(t => !t.IsExternal).ToList();
        if (ordinal < 1 || ordinal > tracks.Count) return;
        _engine.SelectSubtitleTrack(tracks[ordinal - 1].Id);
    }

    private void BeginReporting(MediaSource source)
    {
        // Starting the same source again does not repeat OnStarted.
        if (ReferenceEquals(_reportedSource, source) && _reportedStart) return;
        // Any previous source gets its stop report before the new one starts.
        StopReporting(report: true);
        if (source.Observer is null) return;

        _reportedSource = source;
        _reportedStart = true;
        source.Observer.OnStarted(
            source,
            _engine.Position,
            ReportedAudioIndex(),
            ReportedSubtitleIndex());

        _reportTimer ??= new UiTimer { Interval = TimeSpan.FromSeconds(10) };
        // Removed before adding, so the handler is attached once however often reporting begins.
        _reportTimer.Tick -= ReportTimer_Tick;
        _reportTimer.Tick += ReportTimer_Tick;
        _reportTimer.Start();
    }

    private void ReportTimer_Tick(object sender, object e)
    {
        MediaSource source = _reportedSource;
        if (source?.Observer is null) return;
        source.Observer.OnProgress(
            source,
            _engine.Position,
            _engine.IsPaused,
            ReportedAudioIndex(),
            ReportedSubtitleIndex());
    }

    private void StopReporting(bool report)
    {
        _reportTimer?.Stop();
        MediaSource source = _reportedSource;
        if (source is not null)
        {
            if (report)
                source.Observer?.OnStopped(
                    source,
                    _engine.Position,
                    ReportedAudioIndex(),
                    ReportedSubtitleIndex());
            _reportedSource = null;
        }
        _reportedStart = false;
    }

    private int? ReportedAudioIndex()
    {
        MediaSource source = _reportedSource;
        if (source is null) return null;
        var tracks = _engine.AudioTracks;
        for (int i = 0; i < tracks.Count; i++)
            if (tracks[i].Id == _engine.SelectedAudioId)
                return source.ServerAudioStreamIndex(i + 1);
        // When the selected track is not among the audio tracks, the initially requested index is
        // reported.
        return source.InitialAudioStreamIndex;
    }

    private int? ReportedSubtitleIndex()
    {
        MediaSource source = _reportedSource;
        if (source is null) return null;
        // A negative selected id means subtitles are off, reported as null.
        if (_engine.SelectedSubtitleId < 0) return null;

        var selected = _engine.SubtitleTracks.FirstOrDefault(t => t.Id == _engine.SelectedSubtitleId);
        if (selected is null) return source.InitialSubtitleStreamIndex;

        if (selected.IsExternal)
        {
            // The position among the sideloaded ids matches the position in ExternalSubtitles.
            int external = _sideloadedSubtitleIds.IndexOf(selected.Id);
            if (external < 0 || external >= source.ExternalSubtitles.Count) return null;
            return source.ExternalSubtitles[external].StreamIndex;
        }

        int embedded = _engine.SubtitleTracks.Where(t => !t.IsExternal).ToList()
            .FindIndex(t => t.Id == selected.Id) + 1;
        return embedded < 1 ? null : source.ServerSubtitleStreamIndex(embedded);
    }

    private void ResetMediaClientState(MediaSource next)
    {
        // Reporting stops only when the next source differs, so reloading the same source keeps
        // its session.
        if (!ReferenceEquals(_reportedSource, next)) StopReporting(report: true);
        _sideloadedSubtitleIds.Clear();
        // Clearing the flag lets a new source sideload right away, even while the old run is still
        // ending at its next source check.
        _sideloadingSubtitles = false;
        TitleLogo.Source = null;
        TitleLogo.Visibility = Visibility.Collapsed;
        TitleText.Visibility = Visibility.Visible;
    }

    private void TeardownMediaClient()
    {
        StopReporting(report: true);
        _reportTimer?.Stop();
        _reportTimer = null;
    }

    private void StartMediaControls()
    {
        SystemMediaTransportControls controls;
        try
        {
            controls = SystemMediaTransportControlsInterop.GetForWindow(_chrome.Hwnd);
        }
        catch (Exception ex)
        {
            // The window is fully usable without SMTC; say why there are no media keys
            // rather than just lacking them.
            MediaLog.Write("[media controls] not available: " + ex.Message);
            return;
        }

        _mediaControls = controls;
        // Controls are enabled at once with status Changing until the engine state is synced.
        controls.IsEnabled = true;
        controls.IsPlayEnabled = true;
        controls.IsPauseEnabled = true;
        controls.IsStopEnabled = true;
        controls.PlaybackStatus = MediaPlaybackStatus.Changing;

        controls.ButtonPressed += OnMediaButtonPressed;
        controls.PlaybackPositionChangeRequested += OnMediaPositionRequested;
        _engine.PropertyChanged += OnEngineChangedForMediaControls;
        _engine.Seeked += OnEngineSeekedForMediaControls;
    }

    private void StopMediaControls()
    {
        var controls = _mediaControls;
        if (controls is null) return;
        _mediaControls = null;

        _engine.PropertyChanged -= OnEngineChangedForMediaControls;
        _engine.Seeked -= OnEngineSeekedForMediaControls;
        controls.ButtonPressed -= OnMediaButtonPressed;
        controls.PlaybackPositionChangeRequested -= OnMediaPositionRequested;

        // Blank the display and let go, so finished playback does not linger as
        // "now playing".
        try
        {
            // Failures while releasing are ignored because the window is closing either way.
            controls.PlaybackStatus = MediaPlaybackStatus.Closed;
            controls.DisplayUpdater.ClearAll();
            controls.DisplayUpdater.Update();
            controls.IsEnabled = false;
        }
        catch (Exception) { }
    }

    /// <summary>Publishes the title, the media type and the queue buttons to the system media
    /// controls.</summary>
    private void RefreshMediaControls()
    {
        if (_closed || _mediaControls is not { } controls) return;

        // Next and previous are both tied to the next-file button's state.
        bool hasQueue = NextFileButton.IsEnabled;
        controls.IsNextEnabled = hasQueue;
        controls.IsPreviousEnabled = hasQueue;

        var display = controls.DisplayUpdater;
        // The display is cleared first so artist and album from earlier media do not remain.
        display.ClearAll();

        if (_source?.IsAudioOnly == true)
        {
            display.Type = MediaPlaybackType.Music;
            display.MusicProperties.Title = Title;
            if (_engine.MediaArtist is { Length: > 0 } artist) display.MusicProperties.Artist = artist;
            if (_engine.MediaAlbum is { Length: > 0 } album) display.MusicProperties.AlbumTitle = album;
        }
        else
        {
            display.Type = MediaPlaybackType.Video;
            display.VideoProperties.Title = Title;
        }
        display.Update();

        SyncMediaControlsState();
    }

    /// <summary>Playback status, rate and timeline.</summary>
    private void SyncMediaControlsState()
    {
        var controls = _mediaControls;
        if (controls is null) return;

        controls.PlaybackStatus = _engine.HasEnded ? MediaPlaybackStatus.Stopped
            : _engine.IsPaused ? MediaPlaybackStatus.Paused
            : MediaPlaybackStatus.Playing;
        controls.PlaybackRate = _engine.Speed;

        double duration = _engine.Duration;
        // Without a known duration the timeline is not published.
        if (duration <= 0) return;
        TimeSpan end = TimeSpan.FromSeconds(duration);
        controls.UpdateTimelineProperties(new SystemMediaTransportControlsTimelineProperties
        {
            StartTime = TimeSpan.Zero,
            MinSeekTime = TimeSpan.Zero,
            EndTime = end,
            MaxSeekTime = end,
            Position = TimeSpan.FromSeconds(Math.Clamp(_engine.Position, 0, duration)),
        });
    }

    private void OnEngineChangedForMediaControls(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(PlayerEngine.IsPaused):
            case nameof(PlayerEngine.HasEnded):
            case nameof(PlayerEngine.Speed):
            case nameof(PlayerEngine.Duration):
                SyncMediaControlsState();
                break;
            case nameof(PlayerEngine.MediaArtist):
            case nameof(PlayerEngine.MediaAlbum):
                // Artist and album changes may arrive off the UI thread, so the display refresh is
                // queued on the dispatcher.
                DispatcherQueue.TryEnqueue(RefreshMediaControls);
                break;
        }
    }

    /// <summary>Seeks move the position without a property change, so the timeline is
    /// restated.</summary>
    private void OnEngineSeekedForMediaControls(double target) => SyncMediaControlsState();

    /// <summary>Button presses do not arrive on the UI thread, so they go through the
    /// dispatcher before touching the window.</summary>
    private void OnMediaButtonPressed(SystemMediaTransportControls sender,
        SystemMediaTransportControlsButtonPressedEventArgs args)
    {
        SystemMediaTransportControlsButton button = args.Button;
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_closed) return;
            switch (button)
            {
                case SystemMediaTransportControlsButton.Play: _engine.Play(); break;
                case SystemMediaTransportControlsButton.Pause:
                // Stop is handled as a pause, keeping the position.
                case SystemMediaTransportControlsButton.Stop: _engine.Pause(); break;

                case SystemMediaTransportControlsButton.Next:
                    // The enabled check is repeated here because the state may have changed while
                    // the press was queued.
                    if (NextFileButton.IsEnabled) NextFile_Click(this, new RoutedEventArgs());
                    break;
                case SystemMediaTransportControlsButton.Previous:
                    if (PrevFileButton.IsEnabled) PreviousFile_Click(this, new RoutedEventArgs());
                    break;
            }
        });
    }

    private void OnMediaPositionRequested(SystemMediaTransportControls sender,
        PlaybackPositionChangeRequestedEventArgs args)
    {
        // The position is read now, outside the queued work.
        double target = args.RequestedPlaybackPosition.TotalSeconds;
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_closed) _engine.SeekTo(target);
        });
    }

    // ================================================================== control-bar overflow

    /// <summary>The bar's buttons that can overflow, in order.</summary>
    private Button[] OverflowOrder => [HelpButton, PinButton, RepeatButton, InfoButton, AudioSyncButton,
        SpeedButton, VideoSettingsButton, VideoTrackButton, DiscTitlesButton, PlaylistButton, ChaptersButton,
        AudioTrackButton, SubtitleButton];
}
