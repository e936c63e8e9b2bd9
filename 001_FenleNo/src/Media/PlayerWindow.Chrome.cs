using System.Globalization;
using System.Runtime.InteropServices;
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.System;

namespace FenleNo.Media;

/// <summary>
/// The player's chrome: showing and hiding the controls, where the video host and the chrome's
/// island sit, the tool buttons' badges and states, and the menus the tools open.
/// </summary>
public sealed partial class PlayerWindow
{
    // Sizes of the audio view and the lyrics, in layout pixels.
    private const double CoverArtMinSize = 160;
    private const double CoverArtMaxSize = 320;
    private const double AudioLayoutTop = 40;
    private const double AudioLayoutBottom = 100;
    private const double AudioFunctionWidth = 72;
    private const double SplitLyricsFontSize = 26;
    private const double StackedLyricsFontSize = 22;
    private const double LyricsSplitMinWidth = 900;
    private const double LyricsScrimOpacity = 0.35;
    private const double LyricsCoverScrimOpacity = 0.7;
    /// <summary>Where the followed lyric line sits, as a share of the viewport from its top.</summary>
    private const double LyricsFollowMark = 0.35;
    private const int LyricsArtDecodeWidth = 480;
    private const int LyricsLeadMs = 250;
    private const int LyricsDocCacheSize = 32;
    /// <summary>How long after its own ChangeView a lyrics scroll is still taken as the window's.</summary>
    private const int LyricsOwnScrollWindowMs = 600;
    /// <summary>The tool bar's divider between the track tools and the window tools.</summary>
    private const double DividerWidth = 16;
    /// <summary>How long a pointer move cannot bring the controls back after they were hidden.</summary>
    private const int RevealSuppressionMs = 700;
    /// <summary>How long after opening a file a newer position from another device is offered.</summary>
    private const long JumpOfferWindowMs = 10 * 60 * 1000;

    private long _revealSuppressedUntil;
    private PlayerChromeIsland? _chromeIsland;
    private Win32Point _lastCursor = new() { X = int.MinValue, Y = int.MinValue };

    // ---- Controls shown and hidden

    private void ShowControls()
    {
        if (!_controlsVisible)
        {
            _controlsVisible = true;
            TopBar.Visibility = Visibility.Visible;
            BottomBar.Visibility = Visibility.Visible;
            UpdateChromeHitRegion();
        }
        SetCursorHidden(false);
        RestartHideTimer();
    }

    /// <summary>
    /// Hides the bars. The timer's hide (<paramref name="asked"/> false) also leaves them for a pin
    /// or a pause; a click or H asks for it and is refused only for what must stay reachable.
    /// </summary>
    private void HideControls(bool asked = false)
    {
        _hideTimer?.Stop();
        // Controls stay while anything needs them: a scrub, an error, an open flyout, audio (its
        // view is the controls) or a disc menu's own screen.
        if (!_controlsVisible || (!asked && (_pinned || _engine.IsPaused)) || _scrubbing || _closed
            || ErrorPanel.Visibility == Visibility.Visible || _source?.IsAudioOnly == true
            || DiscOwnsScreen || AnyPopupOpen()) return;
        _controlsVisible = false;
        TopBar.Visibility = Visibility.Collapsed;
        BottomBar.Visibility = Visibility.Collapsed;
        HideSeekPreview();
        _revealSuppressedUntil = Environment.TickCount64 + RevealSuppressionMs;
        if (_host != null && _hostShown) SetCursorHidden(true);
        UpdateChromeHitRegion();
    }

    private bool AnyPopupOpen() =>
        _chromeUi.XamlRoot is { } root && VisualTreeHelper.GetOpenPopupsForXamlRoot(root).Count > 0;

    private void ToggleControls()
    {
        if (_controlsVisible) HideControls(asked: true);
        else ShowControls();
    }

    /// <summary>H: hides the controls at once (no pointer jitter brings them back) or shows them.</summary>
    private void ToggleControlsFromKeyboard()
    {
        if (!_controlsVisible)
        {
            ShowControls();
            return;
        }
        HideControls(asked: true);
    }

    private void RestartHideTimer()
    {
        if (_hideTimer == null)
        {
            _hideTimer = new DispatcherTimer { Interval = HideDelay };
            _hideTimer.Tick += (_, _) => HideControls();
        }
        _hideTimer.Stop();
        if (!_pinned && !_engine.IsPaused) _hideTimer.Start();
    }

    private void SetCursorHidden(bool hidden)
    {
        if (hidden == _cursorHidden) return;
        _cursorHidden = hidden;
        // ShowCursor keeps a counter, so every hide here is matched by one show.
        ShowCursor(!hidden);
    }

    /// <summary>True when the cursor is somewhere else than at the last look; a window that moves or
    /// redraws under a still pointer raises moves that are not the user's.</summary>
    private bool PointerReallyMoved()
    {
        if (!GetCursorPos(out var now)) return true;
        var moved = now.X != _lastCursor.X || now.Y != _lastCursor.Y;
        _lastCursor = now;
        return moved;
    }

    internal void Root_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!PointerReallyMoved()) return;
        SetCursorHidden(false);
        if (Environment.TickCount64 >= _revealSuppressedUntil) ShowControls();
    }

    // ---- Where the host and the chrome sit

    /// <summary>Puts the video host over the client area, and the chrome's island above it.</summary>
    private void LayoutHost()
    {
        if (_chrome.Hwnd == 0 || !GetClientRect(_chrome.Hwnd, out var client)) return;
        var origin = new Win32Point();
        if (!ClientToScreen(_chrome.Hwnd, ref origin)) return;
        var bounds = (origin.X, origin.Y, client.right - client.left, client.bottom - client.top);
        if (_host is { Handle: not 0 } host && bounds != _hostBounds)
        {
            _hostBounds = bounds;
            SetWindowPos(host.Handle, 0, bounds.Item1, bounds.Item2, bounds.Item3, bounds.Item4, SwpNoActivate | SwpNoOwnerZOrder);
        }
        _chromeIsland?.Place(bounds.Item1, bounds.Item2, bounds.Item3, bounds.Item4, _host?.Handle ?? 0);
        UpdateChromeHitRegion();
        FitAudioFunctionRow();
    }

    private void SetHostShown(bool display)
    {
        _hostShown = display;
        if (_host is { Handle: not 0 } host) ShowWindow(host.Handle, display ? SwShowNoActivate : SwHide);
        // Without the picture the chrome keeps the pointer.
        if (!display) SetCursorHidden(false);
    }

    /// <summary>Hosts the chrome in its island once the window has a handle and content.</summary>
    private void EnsureChromeIsland()
    {
        if (_chromeIsland != null || _chrome.Hwnd == 0) return;
        _chromeIsland = new PlayerChromeIsland(_chrome.Hwnd, _chromeUi, 0, 0, 1, 1);
        _clipWatching = true;
        RootGrid.LayoutUpdated += Root_LayoutUpdated;
        _chromeUi.LayoutUpdated += Chrome_LayoutUpdated;
        VisibilityChanged += OnChromeVisibilityChanged;
        Activated += OnChromeActivated;
        if (_chrome.AppWindow is { } appWindow) appWindow.Changed += OnChromeWindowChanged;
        LayoutHost();
    }

    private void Root_LayoutUpdated(object? sender, object e) => LayoutHost();

    private void Chrome_LayoutUpdated(object? sender, object e) => UpdateChromeHitRegion();

    private void OnChromeVisibilityChanged(object sender, WindowVisibilityChangedEventArgs args)
    {
        _chromeIsland?.SetShown(args.Visible);
        if (_host is { Handle: not 0 } host) ShowWindow(host.Handle, args.Visible && _hostShown ? SwShowNoActivate : SwHide);
    }

    private void OnChromeActivated(object sender, WindowActivatedEventArgs args)
    {
        if (args.WindowActivationState != WindowActivationState.Deactivated) LayoutHost();
    }

    private void OnChromeWindowChanged(Microsoft.UI.Windowing.AppWindow sender, Microsoft.UI.Windowing.AppWindowChangedEventArgs args)
    {
        if (args.DidPositionChange || args.DidSizeChange || args.DidPresenterChange) LayoutHost();
    }

    /// <summary>Cuts the island to the chrome that is on screen, so the picture shows everywhere else.</summary>
    private void UpdateChromeHitRegion()
    {
        if (_chromeIsland == null || _chromeUi.XamlRoot == null) return;
        var scale = ChromeScale;
        var rects = new List<(int X, int Y, int W, int H)>();
        // Open flyouts and menus show inside the island too, so they are cut in with the bars.
        var popups = VisualTreeHelper.GetOpenPopupsForXamlRoot(_chromeUi.XamlRoot).Select(p => p.Child).OfType<FrameworkElement>();
        foreach (var part in new FrameworkElement[]
                 {
                     TopBar, BottomBar, InfoPanel, ErrorPanel, OsdPill, LyricsPanel, LyricLine, DiscNavigator, ProDemoBanner, SeekPreview,
                 }.Concat(popups))
        {
            if (part.Visibility != Visibility.Visible || part.ActualWidth <= 0 || part.ActualHeight <= 0) continue;
            try
            {
                var at = part.TransformToVisual(null).TransformPoint(new Windows.Foundation.Point(0, 0));
                rects.Add(((int)Math.Floor(at.X * scale), (int)Math.Floor(at.Y * scale),
                    (int)Math.Ceiling(part.ActualWidth * scale), (int)Math.Ceiling(part.ActualHeight * scale)));
            }
            catch (ArgumentException)
            {
                // Not in the chrome's tree at the moment.
            }
        }
        if (rects.SequenceEqual(_chromeHitRects)) return;
        _chromeHitRects = rects;
        _chromeIsland.SetRegion(rects);
    }

    /// <summary>The video window's shape follows the source: none for audio, kept for video.</summary>
    private void UpdatePlayerShape()
    {
        _hostBounds = (-1, -1, -1, -1);
        _chromeHitRects = new();
        UpdateChromeHitRegion();
    }

    /// <summary>Audio gets its own bar: the function row with the lyrics and volume, no video tools.</summary>
    private void ApplyAudioChrome(bool audioOnly)
    {
        _audioChromeApplied = audioOnly;
        var video = audioOnly ? Visibility.Collapsed : Visibility.Visible;
        AudioFunctionRow.Visibility = audioOnly ? Visibility.Visible : Visibility.Collapsed;
        OutputDeviceButton.Visibility = audioOnly ? Visibility.Visible : Visibility.Collapsed;
        AudioVolumeButton.Visibility = audioOnly ? Visibility.Visible : Visibility.Collapsed;
        VolumeGroup.Visibility = video;
        VideoTrackButton.Visibility = video;
        VideoSettingsButton.Visibility = video;
        AudioSyncButton.Visibility = video;
        SubtitleButton.Visibility = video;
        FullscreenButton.Visibility = video;
        PinButton.Visibility = video;
        // The forward step is 10 s for audio and 30 s for video; its label follows.
        SetLabel(ForwardButton, audioOnly ? "Media_Forward10" : "Media_Forward30");
        if (audioOnly)
        {
            BuildOutputDeviceList();
            RefreshVolumeUi();
            ShowControls();
        }
        ReflowToolBar();
        UpdateChromeHitRegion();
    }

    // ---- Tools

    private void RefreshToolBadges()
    {
        SetToolBadge(SubtitleButton, _engine.SubtitleTracks.Count);
        SetToolBadge(AudioTrackButton, _engine.AudioTracks.Count);
        SetToolBadge(VideoTrackButton, _engine.VideoTracks.Count);
        SetToolBadge(ChaptersButton, _engine.Chapters.Count);
        SetToolBadge(PlaylistButton, CueAlbumActive ? _engine.Chapters.Count : Math.Max(QueueCount, _engine.Playlist.Count));
        SetToolBadge(DiscTitlesButton, _engine.DiscTitles.Count);
        // A tool with nothing to choose from leaves the bar.
        AudioTrackButton.Visibility = _engine.AudioTracks.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        if (!_audioChromeApplied)
            VideoTrackButton.Visibility = _engine.VideoTracks.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        ChaptersButton.Visibility = _engine.Chapters.Count > 1 && !CueAlbumActive ? Visibility.Visible : Visibility.Collapsed;
        PlaylistButton.Visibility = QueueCount > 1 || _engine.Playlist.Count > 1 || CueAlbumActive ? Visibility.Visible : Visibility.Collapsed;
        ReflowToolBar();
        RefreshOverflowChrome();
    }

    private void RefreshToolStates()
    {
        var subtitle = _engine.SubtitlesVisible && _engine.SelectedSubtitleId >= 0;
        SetToolActive(SubtitleButton, subtitle || _live.IsActive,
            subtitle ? _engine.SubtitleTracks.FirstOrDefault(t => t.Id == _engine.SelectedSubtitleId)?.Display : null);
        SetToolActive(SpeedButton, Math.Abs(_engine.Speed - 1) > 0.001, $"{_engine.Speed:0.##}×");
        SetToolActive(VideoSettingsButton, _engine.AspectOverride != "-1" || Math.Abs(_engine.VideoZoom) > 0.001
            || _engine.Rotation != 0 || _engine.FlipHorizontal || _engine.FlipVertical);
        var delays = Math.Abs(_engine.AudioDelay) > 0.0005 || Math.Abs(_engine.SubtitleDelay) > 0.0005;
        SetToolActive(AudioSyncButton, delays, delays
            ? $"{Loc.T("Media_AudioDelay")} {FormatDelay(_engine.AudioDelay)}, {Loc.T("Media_SubtitleDelay")} {FormatDelay(_engine.SubtitleDelay)}"
            : null);
        SetToolActive(RepeatButton, _repeat != RepeatMode.Off);
        SetToolActive(InfoButton, InfoPanel.Visibility == Visibility.Visible);
        SetToolActive(FullscreenButton, _chrome.IsFullscreen);
        SetToolActive(PinButton, _pinned);
        SetToolActive(DiscMenuButton, _engine.InDiscMenu);
        RefreshLyricsButtonState();
    }

    private void RefreshCodecBadges()
    {
        PlayerCodecBadges.Render(CodecBadgeRow, _source?.IsAudioOnly == true
            ? new List<CodecBadge>()
            : PlayerCodecBadges.Build(_engine));
    }

    /// <summary>The line under the title: the track or chapter playing, and where it stands in the queue.</summary>
    private void RefreshSubtitleLine()
    {
        var parts = new List<string>();
        if (CueAlbumActive)
        {
            var (index, total) = CueTrackCounter();
            parts.Add(string.Format(CultureInfo.CurrentCulture, "{0} / {1}", index, total));
            if (CueTrackTitle() is { } title) parts.Add(title);
        }
        else if (CurrentChapter is { } chapter && _engine.Chapters.Count > 1)
        {
            parts.Add(chapter.Display);
        }
        if (QueueCount > 1) parts.Add(string.Format(CultureInfo.CurrentCulture, "{0} / {1}", _queueIndex + 1, QueueCount));
        SubtitleLineText.Text = string.Join("  ·  ", parts);
        SubtitleLineText.Visibility = parts.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The chapter the position is in: the last one starting at or before it.</summary>
    private ChapterInfo? CurrentChapter =>
        _engine.Chapters.LastOrDefault(c => c.Start <= _engine.Position + 0.001);

    /// <summary>A cue album: one audio file whose tracks are the sheet's chapters.</summary>
    private bool CueAlbumActive => _source?.Sheet != null && _engine.Chapters.Count > 0;

    /// <summary>The cue track playing: its index, its start and its end (the next track's start or the file's end).</summary>
    private (int Index, double Start, double End) CurrentCueTrack()
    {
        var chapters = _engine.Chapters;
        var index = 0;
        for (var i = 0; i < chapters.Count; i++)
            if (chapters[i].Start <= _engine.Position + 0.001) index = i;
        var end = index + 1 < chapters.Count ? chapters[index + 1].Start : _engine.Duration;
        return (index, chapters.Count > 0 ? chapters[index].Start : 0, end);
    }

    private void BuildChapterTicks()
    {
        ChapterTicks.Children.Clear();
        var (_, duration, origin) = TransportWindow();
        var width = ChapterTicks.ActualWidth > 0 ? ChapterTicks.ActualWidth : Scrubber.ActualWidth;
        // A cue album's bar spans one track, so its chapters are not marked on it.
        if (duration <= 0 || width <= 0 || CueAlbumActive) return;
        foreach (var chapter in _engine.Chapters)
        {
            var at = chapter.Start - origin;
            if (at <= 0 || at >= duration) continue;
            var tick = new Border { Width = 2, Height = 6, Background = new SolidColorBrush(Microsoft.UI.Colors.White), Opacity = 0.7 };
            Canvas.SetLeft(tick, Math.Round(at / duration * width) - 1);
            ChapterTicks.Children.Add(tick);
        }
    }

    // ---- Track menus

    private void BuildAudioTrackList()
    {
        AudioTrackList.Children.Clear();
        foreach (var track in _engine.AudioTracks)
        {
            long id = track.Id;
            AudioTrackList.Children.Add(MenuItem(track.Display, () =>
            {
                _engine.SelectAudioTrack(id);
                NoteUserPickedAudio();
                CapturePlaylistTrackPreference();
            }, id == _engine.SelectedAudioId));
        }
        if (_engine.AudioTracks.Count == 0) AudioTrackList.Children.Add(EmptyNote("Media_NoAudioTracks"));
        // Video carries the audio delay beside the tracks, where a track out of sync is noticed.
        if (_source?.IsAudioOnly == true) return;
        AudioTrackList.Children.Add(Separator());
        AudioTrackList.Children.Add(StepperRow(Loc.T("Media_AudioDelay"), FormatDelay(_engine.AudioDelay),
            () => NudgeAudioDelay(-50), () => NudgeAudioDelay(50),
            () => NudgeAudioDelay((int)Math.Round(-_engine.AudioDelay * 1000))));
    }

    private void BuildVideoTrackList()
    {
        VideoTrackList.Children.Clear();
        foreach (var track in _engine.VideoTracks)
        {
            long id = track.Id;
            VideoTrackList.Children.Add(MenuItem(track.Display, () => _engine.SelectVideoTrack(id), id == _engine.SelectedVideoId));
        }
        if (_engine.VideoTracks.Count == 0) VideoTrackList.Children.Add(EmptyNote("Media_NoVideoTracks"));
    }

    private void BuildChapterList()
    {
        ChapterList.Children.Clear();
        var current = CurrentChapter?.Index ?? -1;
        foreach (var chapter in _engine.Chapters)
        {
            int index = chapter.Index;
            ChapterList.Children.Add(MenuItem(chapter.Display, () => _engine.GoToChapter(index), index == current));
        }
        if (_engine.Chapters.Count == 0) ChapterList.Children.Add(EmptyNote("Media_NoChapters"));
    }

    private void BuildPlaylist()
    {
        PlaylistItems.Children.Clear();
        if (CueAlbumActive)
        {
            BuildCueTrackList();
            return;
        }
        if (QueueCount > 1)
        {
            for (var i = 0; i < QueueCount; i++)
            {
                int index = i;
                PlaylistItems.Children.Add(MenuItem($"{i + 1}. {QueueName(i)}", () => GoToQueueIndex(index), i == _queueIndex));
            }
            return;
        }
        foreach (var entry in _engine.Playlist)
        {
            int index = entry.Index;
            PlaylistItems.Children.Add(MenuItem(entry.Display, () => _engine.GoToPlaylistEntry(index), entry.IsCurrent));
        }
        if (_engine.Playlist.Count == 0) PlaylistItems.Children.Add(EmptyNote("Media_PlaylistEmpty"));
    }

    private void BuildSpeedList()
    {
        SpeedList.Children.Clear();
        // Bit-perfect and native DSD output cannot change speed; the menu says why.
        if (_engine.SpeedLocked && _engine.SpeedUnavailableReason is { } reason)
        {
            SpeedList.Children.Add(new TextBlock { Text = reason, FontSize = 12, Opacity = 0.6, Margin = new Thickness(8, 4, 8, 4), TextWrapping = TextWrapping.Wrap, MaxWidth = 240 });
            return;
        }
        foreach (var speed in SpeedChoices)
        {
            double value = speed;
            SpeedList.Children.Add(MenuItem($"{value:0.##}×", () => _engine.SetSpeed(value), Math.Abs(_engine.Speed - value) < 0.001));
        }
    }

    private void BuildVideoSettings()
    {
        VideoSettingsPanel.Children.Clear();
        VideoSettingsPanel.Children.Add(SectionHeader("Media_AspectRatio"));
        foreach (var (value, key) in AspectChoices)
        {
            string aspect = value;
            VideoSettingsPanel.Children.Add(MenuItem(Loc.T(key), () => ApplyVideoSetting(() => _engine.SetAspect(aspect)), _engine.AspectOverride == aspect));
        }
        VideoSettingsPanel.Children.Add(Separator());
        VideoSettingsPanel.Children.Add(SectionHeader("Media_DisplayMode"));
        foreach (var mode in Enum.GetValues<VideoDisplayMode>())
        {
            var pick = mode;
            VideoSettingsPanel.Children.Add(MenuItem(Loc.T("Media_DisplayMode" + pick), () => ApplyVideoSetting(() => _engine.SetDisplayMode(pick)), _engine.DisplayMode == pick));
        }
        VideoSettingsPanel.Children.Add(Separator());
        VideoSettingsPanel.Children.Add(StepperRow(Loc.T("Media_Zoom"), $"{_engine.VideoZoom:+0.0;-0.0;0.0}",
            () => ApplyVideoSetting(() => _engine.SetZoom(_engine.VideoZoom - 0.1)),
            () => ApplyVideoSetting(() => _engine.SetZoom(_engine.VideoZoom + 0.1)),
            () => ApplyVideoSetting(() => _engine.SetZoom(0))));
        VideoSettingsPanel.Children.Add(StepperRow(Loc.T("Media_Rotate"), $"{_engine.Rotation}°",
            () => ApplyVideoSetting(() => _engine.SetRotation((_engine.Rotation + 270) % 360)),
            () => ApplyVideoSetting(() => _engine.SetRotation((_engine.Rotation + 90) % 360)),
            () => ApplyVideoSetting(() => _engine.SetRotation(0))));
        VideoSettingsPanel.Children.Add(ToggleRow(Loc.T("Media_FlipHorizontal"), _engine.FlipHorizontal, _ => ApplyVideoSetting(_engine.ToggleFlipHorizontal)));
        VideoSettingsPanel.Children.Add(ToggleRow(Loc.T("Media_FlipVertical"), _engine.FlipVertical, _ => ApplyVideoSetting(_engine.ToggleFlipVertical)));
    }

    private void BuildSyncPanel()
    {
        SyncPanel.Children.Clear();
        SyncPanel.Children.Add(StepperRow(Loc.T("Media_AudioDelay"), FormatDelay(_engine.AudioDelay),
            () => NudgeAudioDelay(-50), () => NudgeAudioDelay(50),
            () => NudgeAudioDelay((int)Math.Round(-_engine.AudioDelay * 1000))));
        SyncPanel.Children.Add(StepperRow(Loc.T("Media_SubtitleDelay"), FormatDelay(_engine.SubtitleDelay),
            () => NudgeSubtitleDelay(-50), () => NudgeSubtitleDelay(50),
            () => NudgeSubtitleDelay((int)Math.Round(-_engine.SubtitleDelay * 1000))));

        void NudgeSubtitleDelay(int ms)
        {
            ApplySubtitleSetting(() => _engine.AdjustSubtitleDelay(ms));
            BuildSyncPanel();
        }
    }

    /// <summary>The subtitle menu's AI tab: the live subtitles' state and what can be done with them.</summary>
    private void BuildAiSubtitleSection(Panel panel)
    {
        var state = _live.Problem is { Length: > 0 } problem ? problem
            : _live.IsComplete ? Loc.T("Media_AiSubtitlesComplete")
            : _live.IsActive ? string.Format(CultureInfo.CurrentCulture, "{0} {1:P0}", Loc.T("Media_AiSubtitlesRunning"), _live.Progress)
            : Loc.T("Media_AiSubtitlesOff");
        panel.Children.Add(new TextBlock { Text = state, FontSize = 12, Opacity = 0.8, Margin = new Thickness(8, 4, 8, 4), TextWrapping = TextWrapping.Wrap, MaxWidth = CoverArtMaxSize });
        if (_live.IsActive)
            panel.Children.Add(MenuItem(Loc.T("Media_AiSubtitlesStop"), _live.Stop));
        else
            panel.Children.Add(MenuItem(Loc.T("Media_AiSubtitlesStart"), () => _ = OpenAiWizardAsync(Dialogs.AiWizardMode.Player)));
        if (_live.CanEdit)
        {
            panel.Children.Add(MenuItem(Loc.T("Live_EditSettingsTitle"), () => _ = OpenAiWizardAsync(Dialogs.AiWizardMode.PlayerEdit)));
            panel.Children.Add(MenuItem(Loc.T("Media_AiSubtitlesRegenerate"), _live.Regenerate));
            panel.Children.Add(MenuItem(Loc.T("Media_AiSubtitlesRemove"), _live.RemoveTranslation));
        }
    }

    /// <summary>
    /// The AI subtitle wizard over the player, on this video's tracks and choices: what it keeps goes
    /// into the settings and becomes this video's choice; the Player mode starts the run, the edit
    /// mode restarts one that is running.
    /// </summary>
    private async Task OpenAiWizardAsync(Dialogs.AiWizardMode mode)
    {
        var wizard = new Dialogs.AiSubtitleWizardDialog(_liveSettings,
            _engine.SubtitleTracks.Select(t => (t.Id, t.Display)).ToList(), mode,
            new Dialogs.AiWizardVideoChoices(_live.SpokenLanguage, _live.TargetLanguage, _live.SourceMode, _live.SubtitleSourceTrackId));
        if (await ShowPlayerDialogAsync(wizard) != ContentDialogResult.Primary) return;
        wizard.Persist();
        _live.ApplyPanelChoices(_liveSettings.SpokenLanguage, _liveSettings.TargetLanguage,
            _liveSettings.SourceMode, _liveSettings.SubtitleSourceTrackId, start: mode == Dialogs.AiWizardMode.Player);
    }

    /// <summary>The Information panel: what is playing and how.</summary>
    private void BuildInfoPanel()
    {
        InfoPanelBody.Children.Clear();
        void Row(string key, string? value, bool mono = false, string? tag = null)
        {
            if (!string.IsNullOrEmpty(value)) AddInfoRow(key, value, mono, tag);
        }
        Row("Media_InfoTitle", _engine.DisplayTitle(_source));
        Row("Media_InfoPosition", $"{PlayerEngine.FormatTime(_engine.Position)} / {PlayerEngine.FormatTime(_engine.Duration)}", mono: true);
        if (_engine.HasVideoTrack)
        {
            Row("Media_InfoVideo", $"{_engine.VideoCodec} {_engine.VideoWidth}×{_engine.VideoHeight}", tag: _engine.HdrFormat);
            Row("Media_InfoFrameRate", _engine.PictureFps > 0 ? $"{_engine.PictureFps:0.###} fps" : null, mono: true);
            Row("Media_InfoVideoBitrate", _engine.VideoBitrate > 0 ? $"{_engine.VideoBitrate / 1000} kbps" : null, mono: true);
            Row("Media_InfoDecoder", _engine.DecoderName);
            Row("Media_InfoDroppedFrames", _engine.DroppedFrames.ToString(CultureInfo.CurrentCulture), mono: true);
        }
        Row("Media_InfoAudio", _engine.AudioCodec);
        Row("Media_InfoAudioBitrate", _engine.AudioBitrate > 0 ? $"{_engine.AudioBitrate / 1000} kbps" : null, mono: true);
        Row("Media_InfoAudioOutput", _engine.OutputSummary);
    }

    /// <summary>The keyboard shortcuts, in the help flyout.</summary>
    private void BuildHelp()
    {
        HelpPanel.Children.Clear();
        AddHelpSection("Media_HelpPlayback",
            ("Space · K", "Media_HelpPlayPause"),
            ("← →", "Media_HelpSeek5"),
            ("Shift + ← →", "Media_HelpSeek10"),
            ("J · L", "Media_HelpSeek10"),
            ("Home", "Media_HelpSeekStart"),
            ("End", "Media_HelpSeekEnd"),
            (", .", "Media_HelpFrameStep"),
            ("PgUp · PgDn", "Media_HelpChapter"),
            ("P · N", "Media_HelpFile"));
        AddHelpSection("Media_HelpSound",
            ("↑ ↓", "Media_HelpVolume"),
            ("M", "Media_HelpMute"),
            ("A", "Media_HelpAudioTrack"));
        AddHelpSection("Media_HelpSubtitles",
            ("C", "Media_HelpSubtitleTrack"),
            ("V", "Media_HelpSubtitleToggle"),
            ("Z · X", "Media_HelpSubtitleDelay"),
            ("Shift + Z · X", "Media_HelpAudioDelay"));
        AddHelpSection("Media_HelpWindow",
            ("F · F11", "Media_HelpFullscreen"),
            ("I", "Media_HelpInfo"),
            ("H", "Media_HelpControls"),
            ("D", "Media_HelpDiscMenu"),
            ("Y", "Media_HelpLyrics"),
            ("Esc", "Media_HelpClose"));
    }

    // ---- Audio view

    private void BuildAudioBadges()
    {
        AudioBadgeRow.Children.Clear();
        foreach (var badge in _engine.AudioBadges)
        {
            AudioBadgeRow.Children.Add(PlayerCodecBadges.CreatePill(new CodecBadge(badge.Text, badge.Style switch
            {
                AudioBadgeStyle.HiRes or AudioBadgeStyle.Dsd => CodecBadgeStyle.Hdr10,
                AudioBadgeStyle.Lossless => CodecBadgeStyle.Resolution,
                AudioBadgeStyle.Output => CodecBadgeStyle.DirectStream,
                _ => CodecBadgeStyle.Codec,
            })));
        }
        AudioBadgeRow.Visibility = AudioBadgeRow.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        AutomationProperties.SetName(AudioBadgeRow, string.Join(", ", _engine.AudioBadges.Select(b => b.Text)));
    }

    /// <summary>Title, artist and album of the audio playing (a cue album's track titles its own).</summary>
    private void UpdateAudioMetadata()
    {
        var title = CueTrackTitle() ?? _engine.DisplayTitle(_source);
        if (!string.IsNullOrEmpty(title))
        {
            AudioTitleText.Text = title;
            TitleText.Text = title;
        }
        SetOptionalText(AudioArtistText, _engine.MediaArtist);
        SetOptionalText(AudioAlbumText, _engine.MediaAlbum);
        SyncLyricsHeader();
        RefreshMediaControls();
    }

    /// <summary>The artwork frame eases in when a track starts.</summary>
    private void AnimateArtwork()
    {
        var fade = new DoubleAnimation { From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(300) };
        Storyboard.SetTarget(fade, CoverArtFrame);
        Storyboard.SetTargetProperty(fade, "Opacity");
        new Storyboard { Children = { fade } }.Begin();
    }

    private void FadeInBackdrop()
    {
        var fade = new DoubleAnimation { From = 0, To = 0.5, Duration = TimeSpan.FromMilliseconds(600) };
        Storyboard.SetTarget(fade, CoverArtBackdrop);
        Storyboard.SetTargetProperty(fade, "Opacity");
        new Storyboard { Children = { fade } }.Begin();
    }

    /// <summary>The folder's artwork for the audio playing, shown once fetched; a later track wins.</summary>
    private async void LoadCoverArtAsync()
    {
        var source = _source;
        if (source == null) return;
        try
        {
            var found = await _resolver.FindSiblingArtworkAsync(source.CloudPath, source.IsLocalPath);
            if (found == null || _source != source) return;
            var picture = source.IsLocalPath
                ? await File.ReadAllBytesAsync(found)
                : await CoverHttp.GetByteArrayAsync(found);
            if (_source != source || _closed) return;
            await ShowCoverArtAsync(picture);
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }

    // ---- Discs

    /// <summary>A disc's menu has the screen: the pointer and keys go to it.</summary>
    private bool DiscOwnsScreen => _engine.InDiscMenu && _engine.DiscMenuOwnsInput;

    internal void DiscMenu_Click(object sender, RoutedEventArgs e) => ToggleDiscMenu();

    private void ToggleDiscMenu()
    {
        if (_engine.InDiscMenu) _engine.LeaveDiscMenu();
        else EnterDiscMenu();
    }

    private void EnterDiscMenu()
    {
        // The engine may already be in the menu when it was started there.
        if (!_engine.InDiscMenu) _engine.EnterDiscMenu();
        ApplyDiscMenuChrome();
        RefreshDiscChrome(bringControlsUp: true);
        RefreshDiscMenuButton();
    }

    private void RefreshDiscMenuButton()
    {
        DiscMenuButton.Visibility = _source?.IsDisc == true && _engine.DiscHasMenus ? Visibility.Visible : Visibility.Collapsed;
        SetLabel(DiscMenuButton, _engine.InDiscMenu ? "Media_DiscLeaveMenu" : "Media_DiscRootMenu", "D");
        SetToolActive(DiscMenuButton, _engine.InDiscMenu);
        ReflowToolBar();
    }

    /// <summary>While a disc menu plays on its own there is no timeline to show.</summary>
    private void ApplyDiscMenuChrome()
    {
        var menu = _engine.DiscMenuIsPlaying;
        TimeRow.Visibility = menu ? Visibility.Collapsed : Visibility.Visible;
        ScrubberArea.Visibility = menu ? Visibility.Collapsed : Visibility.Visible;
        if (menu) HideSeekPreview();
    }

    /// <summary>The disc navigator: shown while the menu has the input; <paramref name="bringControlsUp"/> also brings the controls up.</summary>
    private void RefreshDiscChrome(bool bringControlsUp)
    {
        var owns = DiscOwnsScreen;
        DiscNavigator.Visibility = owns ? Visibility.Visible : Visibility.Collapsed;
        // The colour keys a remote has, for menus that ask for them.
        if (DiscColourKeys.Children.Count == 0)
        {
            foreach (var (name, colour, key) in new[]
                     {
                         ("Red", Microsoft.UI.Colors.Red, BdVkRed), ("Green", Microsoft.UI.Colors.Green, BdVkGreen),
                         ("Yellow", Microsoft.UI.Colors.Yellow, BdVkYellow), ("Blue", Microsoft.UI.Colors.Blue, BdVkBlue),
                     })
            {
                var button = new Button { Width = 28, Height = 18, Padding = new Thickness(0), Background = new SolidColorBrush(colour) };
                button.Click += (_, _) => _engine.SendMenuKey(key);
                AutomationProperties.SetName(button, Loc.T("Media_DiscColourKey" + name));
                DiscColourKeys.Children.Add(button);
            }
        }
        if (bringControlsUp && owns)
        {
            // The key hint shows for a while when the menu takes over, then leaves the keys alone.
            DiscKeyHint.Visibility = Visibility.Visible;
            var hint = DispatcherQueue.CreateTimer();
            hint.Interval = DiscKeyHintDelay;
            hint.IsRepeating = false;
            hint.Tick += (_, _) => DiscKeyHint.Visibility = Visibility.Collapsed;
            hint.Start();
            ShowControls();
        }
        UpdateChromeHitRegion();
    }

    private void BuildDiscTitles()
    {
        DiscTitleList.Children.Clear();
        if (_engine.DiscMenuFailure is { Length: > 0 } failure)
            DiscTitleList.Children.Add(new TextBlock { Text = failure, FontSize = 12, Opacity = 0.6, Margin = new Thickness(8, 4, 8, 4), TextWrapping = TextWrapping.Wrap, MaxWidth = 280 });
        var titles = _engine.DiscTitles;
        for (var i = 0; i < titles.Count; i++)
        {
            var title = titles[i];
            int index = i;
            var label = string.Format(CultureInfo.CurrentCulture, "{0}. {1}{2}", i + 1,
                PlayerEngine.FormatTime(title.Duration.TotalSeconds), title.IsMain ? "  ·  " + Loc.T("Media_DiscMainTitle") : "");
            DiscTitleList.Children.Add(MenuItem(label, () => _engine.SelectDiscTitle(index), index == _engine.DiscTitleIndex));
        }
        if (titles.Count == 0) DiscTitleList.Children.Add(EmptyNote("Media_DiscNoTitles"));
    }

    /// <summary>While a disc menu has the input, the arrows, Enter and digits go to the menu before any button takes them.</summary>
    internal void Root_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (!_engine.InDiscMenu) return;
        uint? key = e.Key switch
        {
            >= VirtualKey.Number0 and <= VirtualKey.Number9 => (uint)(e.Key - VirtualKey.Number0),
            VirtualKey.Up => BdVkUp,
            VirtualKey.Down => BdVkDown,
            VirtualKey.Left => BdVkLeft,
            VirtualKey.Right => BdVkRight,
            VirtualKey.Enter => BdVkEnter,
            _ => null,
        };
        if (key is not { } bdKey) return;
        if (!_engine.DiscMenuOwnsInput)
        {
            // A menu plane over the feature may be leftover scenery; a probe finds out, and the
            // key falls back to the transport when it is.
            if (_engine.ProbeUnconfirmedMenuKey(bdKey, () => { })) e.Handled = true;
            return;
        }
        _engine.SendMenuKey(bdKey);
        e.Handled = true;
    }

    // libbluray's BD_VK_* key codes.
    private const uint BdVkUp = 12, BdVkDown = 13, BdVkLeft = 14, BdVkRight = 15, BdVkEnter = 16;
    private const uint BdVkRed = 403, BdVkGreen = 404, BdVkYellow = 405, BdVkBlue = 406;

    // ---- Win32: the host's placement

    private const uint SwpNoActivate = 0x0010, SwpNoOwnerZOrder = 0x0200;
    private const int SwHide = 0, SwShowNoActivate = 4;

    [DllImport("user32.dll")]
    private static extern bool GetClientRect(nint hwnd, out Win32Rect rect);

    [DllImport("user32.dll")]
    private static extern bool ClientToScreen(nint hwnd, ref Win32Point point);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(nint hwnd, nint after, int x, int y, int cx, int cy, uint flags);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint hwnd, int command);
}
