using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Composition.SystemBackdrops;
using Windows.Graphics.Effects;
using Windows.Foundation.Metadata;
using Windows.System.Power;
using Windows.System.Display;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;
using Windows.System.UserProfile;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.ViewManagement;

namespace FenleNo.Media;

/// <summary>The media player: a bottom control bar for transport, seek and volume, optional panels for track
/// lists, the disc menu and lyrics, and full keyboard control, since a player is driven from the keyboard as
/// much as from the mouse.</summary>
public sealed partial class PlayerWindow
{
    private static readonly TimeSpan LyricsBrowseHold = TimeSpan.FromSeconds(4);
    private static readonly HttpClient LyricsHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
    private static readonly TimeSpan ProgressSaveInterval = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan SubtitleSpeechPoll = TimeSpan.FromMilliseconds(200);
    private static readonly string[] SubtitleFileExtensions = { "srt", "ass", "ssa", "vtt", "sub", "sup" };
    private static readonly double[] SpeedChoices = { 0.5, 0.75, 1, 1.25, 1.5, 1.75, 2 };
    private static readonly (string Value, string Key)[] AspectChoices =
    {
        ("-1", "Media_AspectAuto"),
        ("16:9", "Media_Aspect169"),
        ("4:3", "Media_Aspect43"),
        ("2.35:1", "Media_Aspect235"),
        ("1:1", "Media_Aspect11"),
    };
    private static readonly TimeSpan HideDelay = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan DisplayChangeWatch = TimeSpan.FromSeconds(75);
    private static readonly TimeSpan DisplayChangePoll = TimeSpan.FromMilliseconds(400);
    private static readonly TimeSpan DisplayChangeQuiet = TimeSpan.FromMilliseconds(1500);
    private static readonly TimeSpan DisplayChangeSettle = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan DisplayChangeGrace = TimeSpan.FromMilliseconds(1200);
    private static readonly TimeSpan DisplayMatchSettle = TimeSpan.FromMilliseconds(400);
    private static readonly TimeSpan DisplayMatchFpsWait = TimeSpan.FromMilliseconds(2500);
    private static readonly TimeSpan ReturnSettle = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan DiscKeyHintDelay = TimeSpan.FromSeconds(6);
    private static readonly HttpClient CoverHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

    // Punctuation keys that Windows.System.VirtualKey leaves unnamed.
    private const VirtualKey CommaKey = (VirtualKey)188;
    private const VirtualKey PeriodKey = (VirtualKey)190;
    private const VirtualKey SlashKey = (VirtualKey)191;

    internal void Root_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Commands that answer on screen set this flag, so the overlay is not woken a second time
        // after the switch.
        _keyAnsweredOnScreen = false;
        switch (e.Key)
        {
            case VirtualKey.Space:
            case VirtualKey.K:
                _engine.TogglePlayPause();
                break;

            // Escape backs out of the player. Leaving full screen first is what "exit the player" means to
            // someone already full screen, so the second press lands on the player rather than on whatever
            // window was behind it.
            case VirtualKey.Escape:
                if (_chrome.IsFullscreen) ToggleFullscreen();
                else Close();
                break;

            // Shift widens the arrow step from 5 s to 10 s; J and L always jump 10 s.
            case VirtualKey.Left:
                // Left seeks back 5 seconds, or 10 with Shift.
                SeekAndSay(IsDown(VirtualKey.Shift) ? -10 : -5);
                break;
            case VirtualKey.Right:
                SeekAndSay(IsDown(VirtualKey.Shift) ? 10 : 5);
                break;
            case VirtualKey.J:
                SeekAndSay(-10);
                break;
            case VirtualKey.L:
                SeekAndSay(10);
                break;
            case VirtualKey.Home:
                _engine.SeekTo(0);
                ShowOsd(Loc.T("Media_HelpSeekStart"));
                break;
            case VirtualKey.End:
                // With an unknown or zero duration there is no end to seek to, but the printout
                // still appears.
                if (_engine.Duration > 0) _engine.SeekTo(_engine.Duration);
                ShowOsd(Loc.T("Media_HelpSeekEnd"));
                break;

            // Frame stepping only makes sense on a paused picture; otherwise the key is left unhandled.
            case CommaKey:
                // Returning before setting Handled lets the key continue to other handlers while
                // playing.
                if (!_engine.IsPaused) return;
                _engine.FrameStep(-1);
                break;
            case PeriodKey:
                if (!_engine.IsPaused) return;
                _engine.FrameStep(1);
                break;

            case VirtualKey.Up:
                // Volume moves in steps of 5. Any bounds are whatever SetVolume enforces.
                _engine.SetVolume(_engine.Volume + 5);
                SayVolume();
                break;
            case VirtualKey.Down:
                _engine.SetVolume(_engine.Volume - 5);
                SayVolume();
                break;
            case VirtualKey.M:
                _engine.ToggleMute();
                ShowOsd(Loc.T(_engine.IsMuted ? "Media_Muted" : "Media_Unmuted"));
                break;

            case VirtualKey.F:
            case VirtualKey.F11:
                ToggleFullscreen();
                break;
            case VirtualKey.I:
                ToggleInfoPanel();
                break;
            case VirtualKey.A:
                CycleAudioTrack();
                break;
            case VirtualKey.C:
                CycleSubtitleTrack();
                break;
            case VirtualKey.V:
                _engine.ToggleSubtitles();
                NoteUserPickedSubtitle();
                ShowOsd(Loc.T(_engine.SubtitlesVisible ? "Media_SubtitlesOn" : "Media_SubtitlesOff"));
                break;
            // D and Y only act while their buttons are shown; otherwise the key is left unhandled.
            case VirtualKey.D:
                if (DiscMenuButton.Visibility != Visibility.Visible) return;
                ToggleDiscMenu();
                break;
            case VirtualKey.Y:
                if (LyricsButton.Visibility != Visibility.Visible) return;
                ToggleLyrics();
                break;

            // Z and X shift the subtitle delay (with Shift, the audio delay) in steps of 50 ms.
            case VirtualKey.Z:
                // Shift picks the audio delay; without it the subtitle delay is adjusted.
                Delay(audio: IsDown(VirtualKey.Shift), deltaMs: -50);
                break;
            case VirtualKey.X:
                Delay(audio: IsDown(VirtualKey.Shift), deltaMs: 50);
                break;

            // PgUp/PgDn step the chapter selection, as the chapter buttons' tips say.
            case VirtualKey.PageDown:
                _engine.StepChapter(1);
                break;
            case VirtualKey.PageUp:
                _engine.StepChapter(-1);
                break;

            case VirtualKey.N:
                MoveInQueue(1);
                break;
            case VirtualKey.P:
                MoveInQueue(-1);
                break;

            // Shift+/ is "?", the key the help button's tip names.
            case SlashKey:
                // A bare slash is left unhandled, so only "?" opens the help.
                if (!IsDown(VirtualKey.Shift)) return;
                ShowHelp();
                break;

            // H shows or hides the controls itself, so it skips the usual wake of the overlay below.
            case VirtualKey.H:
                ToggleControlsFromKeyboard();
                e.Handled = true;
                return;

            default:
                return;
        }

        // A keyboard command keeps the overlay up, because the printout or overlay it changed appears there.
        if (!_keyAnsweredOnScreen) ShowControls();
        e.Handled = true;

        void Delay(bool audio, int deltaMs)
        {
            if (audio)
            {
                // Audio-only sources have no picture to line audio up against, so the audio delay
                // is left alone and nothing is shown.
                if (_source?.IsAudioOnly ?? false) return;
                _engine.AdjustAudioDelay(deltaMs);
                ShowOsd(Loc.T("Media_AudioDelay") + "  " + FormatDelay(_engine.AudioDelay));
            }
            else
            {
                _engine.AdjustSubtitleDelay(deltaMs);
                ShowOsd(Loc.T("Media_SubtitleDelay") + "  " + FormatDelay(_engine.SubtitleDelay));
            }
            // The sync panel and tool states are rebuilt so that open menus show the new delay
            // values.
            BuildSyncPanel();
            RefreshToolStates();
        }
    }

    private static bool IsDown(VirtualKey key) =>
        InputKeyboardSource.GetKeyStateForCurrentThread(key).HasFlag(CoreVirtualKeyStates.Down);

    // Keyboard help is a flyout anchored on its button.
    private void ShowHelp()
    {
        HelpFlyout.ShowAt(AnchorFor(HelpButton));
    }

    /// <summary>Switches to the next audio track, announced by name.</summary>
    private void CycleAudioTrack()
    {
        var tracks = _engine.AudioTracks;
        // With fewer than two tracks there is nothing to switch to, so no announcement is made.
        if (tracks.Count < 2) return;
        // FindIndex returns -1 when the selected id matches no track, so the modulo below lands on
        // the first track. With 3 tracks and current at 2, (2 + 1 + 3) % 3 gives 0, wrapping back
        // to the start.
        var current = tracks.ToList().FindIndex(t => t.Id == _engine.SelectedAudioId);
        var next = tracks[(current + 1 + tracks.Count) % tracks.Count];
        _engine.SelectAudioTrack(next.Id);
        NoteUserPickedAudio();
        ShowOsd(Loc.T("Media_AudioTrack") + "  ·  " + next.Display);
    }

    /// <summary>Steps through the subtitle tracks, then off, then around again. Picking a track shows the
    /// subtitles, since selecting one that is hidden renders nothing and reads as broken.</summary>
    private void CycleSubtitleTrack()
    {
        var tracks = _engine.SubtitleTracks;
        if (tracks.Count == 0) return;
        // A hidden track counts as off, so the next press starts from the first track rather than
        // skipping past the one already selected.
        var current = _engine.SelectedSubtitleId < 0 || !_engine.SubtitlesVisible
            ? -1
            : tracks.ToList().FindIndex(t => t.Id == _engine.SelectedSubtitleId);
        NoteUserPickedSubtitle();            // A keypress is as deliberate as a menu pick.
        // Off sits after the last track. With 2 tracks the order is 0, 1, off, 0, and so on. If
        // the selected id is not in the list, FindIndex gives -1 and the first track comes next.
        if (current + 1 >= tracks.Count)
        {
            _engine.SelectSubtitleTrack(-1);
            ShowOsd(Loc.T("Media_SubtitlesOff"));
        }
        else
        {
            var next = tracks[current + 1];
            _engine.SelectSubtitleTrack(next.Id);
            // Toggling only when hidden keeps an already-visible track from being switched off by
            // the toggle.
            if (!_engine.SubtitlesVisible) _engine.ToggleSubtitles();
            ShowOsd(Loc.T("Media_Subtitles") + "  ·  " + next.Display);
        }
    }

    private void ShowBuffering(bool active)
    {
        BufferingRing.IsActive = active;
        // The ring is collapsed as well as stopped, so it takes no space while idle.
        BufferingRing.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
    }

    // Errors land in a text panel over the video area rather than a modal dialog.
    private void ShowError(string message)
    {
        // Buffering is stopped because the error replaces any load in progress.
        ShowBuffering(false);
        ErrorText.Text = message;
        ErrorPanel.Visibility = Visibility.Visible;
        // The video host is hidden so the error panel is not covered by the picture.
        SetHostShown(false);
        ShowControls();       // keep the controls reachable while the error is shown.
    }

    private async Task<Microsoft.UI.Xaml.XamlRoot?> EnsureXamlRootAsync()
    {
        // Null is returned only when the content is not a FrameworkElement, or when no root has
        // attached once the wait ends.
        if (Content?.XamlRoot is { } haveRoot) return haveRoot;
        if (Content is not FrameworkElement element) return null;
        var loaded = new TaskCompletionSource();
        element.Loaded += OnLoaded;
        try
        {
            // Re-check after subscribing: the root may have attached between the first read and the
            // subscription, in which case Loaded has already fired and the completion source will remain unsignalled.
            if (Content.XamlRoot is { } arrivedRoot) return arrivedRoot;
            // The five-second cap keeps the caller from waiting forever when the content never
            // loads. The root is read again afterwards and may still be null.
            await Task.WhenAny(loaded.Task, Task.Delay(TimeSpan.FromSeconds(5)));
        }
        finally
        {
            element.Loaded -= OnLoaded;
        }
        return Content?.XamlRoot;

        void OnLoaded(object s, RoutedEventArgs _) => loaded.TrySetResult();
    }

    /// <summary>Puts the player's own strings on the controls and their tooltips.</summary>
    private void ApplyLocalization()
    {
        SetLabel(CloseButton, "Media_Close", shortcut: "Esc");
        SetLabel(ExitFullscreenButton, "Media_FullscreenExit", "F");
        SetLabel(PinButton, "Media_PinControls");
        SetLabel(SpeedButton, "Media_PlaybackSpeed");
        SetLabel(VideoSettingsButton, "Media_VideoSettings");
        SetLabel(AudioSyncButton, "Media_SyncAdjust");
        SetLabel(RepeatButton, "Media_Repeat");
        SetLabel(InfoButton, "Media_VideoInfo", "I");
        SetLabel(InfoPanelCloseButton, "Media_Close");
        SetLabel(HelpButton, "Media_KeyboardShortcuts", "?");
        SetLabel(FullscreenButton, "Media_FullscreenEnter", "F");
        SetLabel(PlayPauseButton, "Media_Play", "Space");
        SetLabel(Back10Button, "Media_Back10");
        // The forward step label depends on whether the audio chrome is applied, so this method
        // must run after that flag is settled to pick the right text.
        SetLabel(ForwardButton, _audioChromeApplied ? "Media_Forward10" : "Media_Forward30");
        SetLabel(PrevChapterButton, "Media_PreviousChapter", "PgUp");
        SetLabel(NextChapterButton, "Media_NextChapter", "PgDn");
        SetLabel(PrevFileButton, "Media_PreviousFile", "P");
        SetLabel(NextFileButton, "Media_NextFile", "N");
        SetLabel(MuteButton, "Media_Mute", "M");
        SetLabel(AudioTrackButton, "Media_AudioTrack", "A");
        SetLabel(VideoTrackButton, "Media_VideoTrack");
        SetLabel(SubtitleButton, "Media_Subtitles", "C");
        SetLabel(ChaptersButton, "Media_Chapters");
        SetLabel(PlaylistButton, "Media_Playlist");
        SetLabel(DiscMenuButton, "Media_DiscRootMenu", "D");
        SetLabel(DiscTitlesButton, "Media_DiscTitles");
        SetLabel(OverflowButton, "Media_MoreTools");
        SetLabel(LyricsButton, "Media_Lyrics", "Y");
        LyricsPlainCaption.Text = Loc.T("Media_LyricsNotTimed");
        AutomationProperties.SetName(LyricsList, Loc.T("Media_Lyrics"));
        AutomationProperties.SetName(LyricLine, Loc.T("Media_Lyrics"));
        AutomationProperties.SetHelpText(LyricLine, Loc.T("Media_LyricsLineHint"));
        InfoPanelTitle.Text = Loc.T("Media_VideoInfo");
        AutomationProperties.SetName(InfoPanel, Loc.T("Media_VideoInfo"));
        DiscKeyHint.Text = Loc.T("Media_DiscKeyHint");
        AutomationProperties.SetName(DiscNavigator, Loc.T("Media_DiscNavigator"));
        AutomationProperties.SetLiveSetting(DiscNavigator, AutomationLiveSetting.Polite);
        AutomationProperties.SetName(DiscColourKeys, Loc.T("Media_DiscColourKeys"));
        AutomationProperties.SetName(Scrubber, Loc.T("Media_SeekPosition"));
        AutomationProperties.SetLiveSetting(ErrorText, AutomationLiveSetting.Assertive);
    }

    private void SetLabel(FrameworkElement element, string key, string? shortcut = null)
    {
        // The shortcut is appended in brackets, for example "Close (Esc)", and stored per element
        // so RefreshToolName can rebuild the name later.
        _toolLabels[element] = shortcut is null ? Loc.T(key) : Loc.T(key) + " (" + shortcut + ")";
        RefreshToolName(element);
    }

    private void ApplySubtitleSetting(Action apply)
    {
        apply();
        BuildSubtitleList();
        RefreshToolStates();
    }

    private void ApplyVideoSetting(Action apply)
    {
        apply();
        BuildVideoSettings();
        RefreshToolStates();
    }

    private void AddHelpSection(string titleKey, params (string Keys, string TextKey)[] rows)
    {
        // The separator goes only between sections, never before the first one.
        if (HelpPanel.Children.Count > 0) HelpPanel.Children.Add(Separator());
        HelpPanel.Children.Add(SectionHeader(titleKey));
        foreach (var (keys, textKey) in rows)
        {
            HelpPanel.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Margin = new Thickness(8, 3, 8, 3),
                Children =
                {
                    new TextBlock
                    {
                        Text = keys,
                        Style = (Style)Application.Current.Resources["MediaShortcutKeyStyle"],
                    },
                    new TextBlock
                    {
                        Text = Loc.T(textKey),
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 200,
                        Style = (Style)Application.Current.Resources["MediaPropertyValueStyle"],
                    },
                },
            });
        }
    }

    private void Teardown()
    {
        // The closed flag is set first, so any callbacks that are still in flight can see that the
        // window is going away.
        _closed = true;
        DisplayMatch.DisplaysSettled -= OnDisplaysSettled;
        Core.Media.Audio.AudioSettings.Changed -= OnAudioSettingsChanged;
        StopSubtitleSpeech();
        StopMediaControls();
        UpdateIdleSleepKeep();
        // This must run before the engine is disposed below, while the display-match state still
        // reflects playback.
        UpdateDisplayMatch(DisplayAsk.Viewer);   // Lets the mode we're playing at go, if we're still holding it.
        _screenSaverGuard?.Dispose();
        _screenSaverGuard = null;

        // The cursor is restored only if this window hid it, so the show and hide calls stay
        // balanced.
        if (_cursorHidden)
        {
            _cursorHidden = false;
            ShowCursor(true);
        }

        if (_clipWatching)
        {
            _clipWatching = false;
            RootGrid.LayoutUpdated -= Root_LayoutUpdated;
            _chromeUi.LayoutUpdated -= Chrome_LayoutUpdated;
            VisibilityChanged -= OnChromeVisibilityChanged;
            Activated -= OnChromeActivated;
            // The window may already be gone during close, so a failure to unsubscribe is ignored.
            try { _chrome.AppWindow.Changed -= OnChromeWindowChanged; } catch (Exception) { }
        }

        // The open is cancelled before the client and engine are torn down, so a pending open does
        // not continue on disposed objects.
        _openCts?.Cancel();
        _openCts?.Dispose();
        _openCts = null;

        TeardownMediaClient();
        // Progress is left before tracking stops, so a final position can still be recorded.
        LeaveFileProgress();
        StopProgressTracking();
        _hideTimer?.Stop();
        _hideTimer = null;
        StopLyrics();
        _live.Dispose();
        _seekThumbs.Dispose();
        _engine.Dispose();
        _host?.Dispose();
        _host = null;
        _chromeIsland?.Dispose();
        _chromeIsland = null;
        _disc?.Dispose();
        _disc = null;
        // The reveal runs last, after every resource is released, because it navigates and
        // activates the main window.
        RevealPlayedItem();
    }

    // An item opened from the Files page is revealed there when the player closes; one from the media client
    // or opened from the shell has no folder to return to.
    private void RevealPlayedItem()
    {
        // When playback finished on its own, the Files page is not moved.
        if (_finishedOnItsOwn) return;
        var source = _source;
        if (source == null || source.IsMediaClient || source.OpenedFromShell) return;
        var path = source.CloudPath;
        if (string.IsNullOrEmpty(path)) return;
        var cut = path.LastIndexOf('/');
        // A cut at 0 or -1 means the item sits at the root or the path has no slash, so there is
        // no parent folder to show. For example, "/a/b.mkv" gives the folder "/a" and the name
        // "b.mkv", while "/b.mkv" gives 0 and stops here.
        if (cut <= 0) return;
        var folder = path[..cut];
        var state = App.Services.GetRequiredService<AppState>();
        // The paths are compared ordinally, so a difference in case counts as a different folder
        // and triggers a navigation.
        if (string.Equals(state.FilesVisiblePath, folder, StringComparison.Ordinal))
        {
            // Already showing the item's folder, so there's nothing to reveal; the window still comes back
            // for the user.
            App.MainWindow?.Activate();
            return;
        }
        // The path and name are set before NavigateTo, so the Files page can read them when it
        // loads.
        state.FilesInitialPath = folder;
        state.FilesRevealName = path[(cut + 1)..];
        state.NavigateTo("Files");
        App.MainWindow?.Activate();
    }
}
