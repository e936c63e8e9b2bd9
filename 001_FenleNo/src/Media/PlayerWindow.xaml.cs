/*
 * Fits the toolbar to its cell by moving buttons into an overflow flyout, runs a ten-second
 * playback demo for Pro-only content while Pro is known to be off, and handles per-file position
 * memory with a timed resume prompt. ReflowToolBar chooses which buttons to stash, ApplyOverflow
 * moves them between the groups and OverflowStash, and the flyout menu is rebuilt from _overflowed
 * each time it opens. ApplyLocalResume starts file tracking through BeginFileProgress, which
 * resets per-file state only when the path changes. It then either starts a sync session at zero
 * or asks the user whether to resume.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using FenleNo.Core;
using FenleNo.Core.Media;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace FenleNo.Media;

public sealed partial class PlayerWindow : Window
{
    /// <summary>
    /// The row order matters: BarWidth and RefreshOverflowChrome treat row 0 as the track group
    /// that the divider follows. The menu is rebuilt on every open, so it reflects the current
    /// visibility of the tools.
    /// </summary>
    private void SetupOverflow()
    {
        _toolRows =
        [
            (TrackToolGroup, [DiscMenuButton, DiscTitlesButton, SubtitleButton, VideoTrackButton, AudioTrackButton, ChaptersButton, PlaylistButton]),
            (ChromeToolGroup, [OutputDeviceButton, AudioVolumeButton, SpeedButton, VideoSettingsButton, AudioSyncButton, RepeatButton, InfoButton, FullscreenButton, PinButton, HelpButton]),
        ];

        OverflowFlyout.Opened += (_, _) => BuildOverflowMenu();
    }

    internal void ToolCell_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e) => ReflowToolBar();

    private void ReflowToolBar()
    {
        // Does nothing under the audio chrome or before SetupOverflow has filled _toolRows.
        if (_audioChromeApplied || _toolRows.Length == 0) return;
        var available = ToolCell.ActualWidth - 2;
        if (available <= 0) return;

        // Only visible tools take space. Collapsed tools are not in onBar, so Remove fails for
        // them and they are never stashed.
        var onBar = _toolRows.SelectMany(row => row.Tools).Where(tool => tool.Visibility == Visibility.Visible).ToList();
        var stash = new List<Button>();
        // Tools are stashed in OverflowOrder until the estimate fits. If the order runs out first,
        // the rest stay on the bar. With nine visible tools, stashing the first adds the 37-pixel
        // overflow button, so the width only drops once a second tool goes.
        foreach (var tool in OverflowOrder)
        {
            if (BarWidth(onBar, overflowShown: stash.Count > 0) <= available) break;
            if (onBar.Remove(tool)) stash.Add(tool);
        }

        ApplyOverflow(stash);
    }

    private double BarWidth(List<Button> onBar, bool overflowShown)
    {
        // Every tool is estimated at a fixed 37 pixels, not measured.
        var width = onBar.Count * 37.0;
        // The divider counts only while at least one track-row tool remains on the bar.
        if (onBar.Any(tool => _toolRows[0].Tools.Contains(tool))) width += DividerWidth;
        if (overflowShown) width += 37.0;
        return width;
    }

    private void ApplyOverflow(List<Button> stash)
    {
        // When the set is unchanged, the panels are left as they are. The chrome is still
        // refreshed, because a tool's visibility can change without the set changing.
        if (stash.Count == _overflowed.Count && stash.All(_overflowed.Contains))
        {
            RefreshOverflowChrome();
            return;
        }

        // Checked before any reparenting: if the focused button is going into the stash, focus
        // moves to OverflowButton so it stays on a control the user can see.
        var focusMoves = _chromeUi.XamlRoot is { } xamlRoot
            && FocusManager.GetFocusedElement(xamlRoot) is Button focused
            && stash.Contains(focused);

        _overflowed.Clear();
        _overflowed.AddRange(stash);

        OverflowStash.Children.Clear();
        // All groups are emptied first so each kept tool is re-added in its row order, and no
        // button is ever a child of two panels at once.
        foreach (var (group, _) in _toolRows) group.Children.Clear();
        foreach (var (group, tools) in _toolRows)
        {
            foreach (var tool in tools)
            {
                if (!_overflowed.Contains(tool)) group.Children.Add(tool);
            }
        }
        foreach (var tool in _overflowed) OverflowStash.Children.Add(tool);

        if (focusMoves) OverflowButton.Focus(FocusState.Programmatic);
        RefreshOverflowChrome();
    }

    private void RefreshOverflowChrome()
    {
        // The badge and the button count only visible stashed tools, so a stash that holds only
        // collapsed buttons hides the overflow button.
        var stashed = _overflowed.Count(tool => tool.Visibility == Visibility.Visible);
        OverflowButton.Visibility = stashed > 0 ? Visibility.Visible : Visibility.Collapsed;
        SetToolBadge(OverflowButton, stashed);
        ToolDivider.Visibility = TrackToolGroup.Children.Any(child => child is FrameworkElement && child.Visibility == Visibility.Visible)
            ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// A stashed tool sits in a panel that is not on screen, so its flyout anchors to the overflow
    /// button instead.
    /// </summary>
    private FrameworkElement AnchorFor(Button tool) => _overflowed.Contains(tool) ? OverflowButton : tool;

    private void BuildOverflowMenu()
    {
        OverflowList.Children.Clear();
        foreach (var tool in _overflowed)
        {
            if (tool.Visibility != Visibility.Visible) continue;
            OverflowList.Children.Add(OverflowRow(tool));
        }
    }

    private Button OverflowRow(Button tool)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        // The row copies the glyph of the first FontIcon found in the tool's content and takes its
        // text from the tool's automation name.
        if (FirstIcon(tool.Content as DependencyObject) is { } icon)
            row.Children.Add(new FontIcon { Glyph = icon.Glyph, FontSize = DividerWidth, VerticalAlignment = VerticalAlignment.Center });
        var title = AutomationProperties.GetName(tool);
        row.Children.Add(new TextBlock { Text = title, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis });

        var item = new Button
        {
            Content = row,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(10, 7, 14, 7),
        };
        AutomationProperties.SetName(item, title);
        item.Click += (_, _) => OpenFromOverflow(tool);
        return item;
    }

    private void OpenFromOverflow(Button tool)
    {
        // A tool with its own flyout opens only after the overflow flyout has closed. The Closed
        // handler unsubscribes itself, so it runs once. A tool without a flyout is invoked right
        // away.
        var flyout = tool.Flyout;
        if (flyout is null)
        {
            OverflowFlyout.Hide();
            InvokeTool(tool);
            return;
        }

        // Declared before assignment so the lambda can refer to itself when it unsubscribes.
        EventHandler<object>? onClosed = null;
        onClosed = (_, _) =>
        {
            OverflowFlyout.Closed -= onClosed;
            flyout.ShowAt(AnchorFor(tool));
        };

        OverflowFlyout.Closed += onClosed;
        OverflowFlyout.Hide();
    }

    private void InvokeTool(Button tool)
    {
        // Only these five tools have a direct action here. Any other flyout-less tool just closes
        // the menu.
        if (tool == RepeatButton) Repeat_Click(tool, new());
        else if (tool == InfoButton) ToggleInfoPanel();
        else if (tool == PinButton) Pin_Click(tool, new());
        else if (tool == FullscreenButton) ToggleFullscreen();
        else if (tool == DiscMenuButton) ToggleDiscMenu();
    }

    /// <summary>Repeat steps through off, the whole queue, and this file.</summary>
    internal void Repeat_Click(object sender, RoutedEventArgs e)
    {
        // Cycles Off to All to One and back to Off. Only One turns on file looping in the engine.
        _repeat = _repeat switch { RepeatMode.Off => RepeatMode.All, RepeatMode.All => RepeatMode.One, _ => RepeatMode.Off };
        _engine.SetLoopFile(_repeat == RepeatMode.One);
        RepeatIcon.Glyph = _repeat == RepeatMode.One ? "\uE8ED" : "\uE8EE";
        RefreshToolStates();
    }

    internal void Info_Click(object sender, RoutedEventArgs e) => ToggleInfoPanel();

    internal void InfoPanelClose_Click(object sender, RoutedEventArgs e)
    {
        // Guarded because the toggle would otherwise open a closed panel.
        if (InfoPanel.Visibility == Visibility.Visible) ToggleInfoPanel();
    }

    /// <summary>Opens the Information panel with fresh figures, or closes it.</summary>
    private void ToggleInfoPanel()
    {
        bool show = InfoPanel.Visibility != Visibility.Visible;
        // The panel is rebuilt only when opening, so the figures are current each time it appears.
        if (show) BuildInfoPanel();
        InfoPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        RefreshToolStates();
        UpdateChromeHitRegion();
    }

    /// <summary>
    /// Depth-first search through panels, borders and content controls. Any other element type ends
    /// that branch with null.
    /// </summary>
    private static FontIcon? FirstIcon(DependencyObject? node) => node switch
    {
        FontIcon icon => icon,
        Panel panel => panel.Children.Select(child => FirstIcon(child)).FirstOrDefault(found => found is not null),
        Border border => FirstIcon(border.Child),
        ContentControl content => FirstIcon(content.Content as DependencyObject),
        _ => null,
    };

    private void ApplyProGate()
    {
        // No demo while the Pro status is unknown or Pro is on. Any demo already running is
        // stopped.
        if (!ProFeatureGate.Shared.IsKnown || ProFeatureGate.Shared.IsProEnabled) { StopProDemo(); return; }
        var feature = ProFeatureFor(_source, _engine);
        if (feature is null) { StopProDemo(); return; }
        // The key prefers the cloud path, then the URL, then an empty string.
        var sourceKey = _source?.CloudPath is { Length: > 0 } path ? path : (_source?.Url ?? "");
        // Re-entry for the same source while the countdown runs leaves it running rather than
        // restarting it.
        if (_proDemoTimer is not null && _proDemoSourceKey == sourceKey) return;

        StopProDemo();
        _proDemoSourceKey = sourceKey;
        _proDemoFeature = feature;
        _proDemoRemaining = 10;
        ProDemoTitle.Text = Loc.T("Media_ProDemoTitle");
        ((ContentControl)ProDemoUpgradeButton).Content = Loc.T("Live_Upgrade");
        AutomationProperties.SetName(ProDemoUpgradeButton, Loc.T("Live_Upgrade"));
        ProDemoBanner.Visibility = Visibility.Visible;
        UpdateProDemoText();
        _proDemoTimer = DispatcherQueue.CreateTimer();
        _proDemoTimer.Interval = TimeSpan.FromSeconds(1);
        // The countdown only advances while playing and not on a disc menu. At zero, EndProDemo
        // pauses playback.
        _proDemoTimer.Tick += (_, _) =>
        {
            if (_engine.IsPaused || _engine.DiscMenuIsPlaying) return;
            _proDemoRemaining--;
            if (_proDemoRemaining > 0) UpdateProDemoText();
            else EndProDemo();
        };
        _proDemoTimer.Start();
        LayoutHost();
    }

    /// <summary>
    /// Checks run in order and the first match wins: disc kinds, SACD, disc-image paths, the DSD
    /// extensions, then HDR reported by the engine.
    /// </summary>
    private static string? ProFeatureFor(MediaSource? source, PlayerEngine engine)
    {
        if (source is null) return null;
        if (source.Kind is MediaSourceKind.BlurayDisc or MediaSourceKind.DvdDisc)
            return Loc.T("Media_ProFeatureBluray");
        if (source.Kind == MediaSourceKind.SacdIso) return Loc.T("Media_ProFeatureSacd");
        if (MediaSource.IsDiscImagePath(source.CloudPath) || MediaSource.IsDiscImagePath(source.Url))
            return Loc.T("Media_ProFeatureBluray");
        var extension = Path.GetExtension(source.CloudPath);
        if (extension.Equals(".dsf", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".dff", StringComparison.OrdinalIgnoreCase))
            return Loc.T("Media_ProFeatureDsd");
        if (!string.IsNullOrEmpty(engine.HdrFormat)) return Loc.T("Media_ProFeatureHdr");
        return null;
    }

    private void UpdateProDemoText()
    {
        ProDemoBody.Text = string.Format(CultureInfo.CurrentCulture, Loc.T("Media_ProDemoBody"), _proDemoFeature, _proDemoRemaining);
    }

    /// <summary>
    /// Unlike StopProDemo, this leaves the banner visible and swaps in the ended message.
    /// </summary>
    private void EndProDemo()
    {
        _proDemoTimer?.Stop(); _proDemoTimer = null;
        _engine.Pause(); ShowControls();
        ProDemoBody.Text = string.Format(CultureInfo.CurrentCulture, Loc.T("Media_ProDemoEnded"), _proDemoFeature);
    }

    private void StopProDemo()
    {
        _proDemoTimer?.Stop(); _proDemoTimer = null;
        _proDemoFeature = null; _proDemoSourceKey = null;
        ProDemoBanner.Visibility = Visibility.Collapsed;
    }

    internal void ProDemoUpgrade_Click(object sender, RoutedEventArgs e)
    {
        // Ends the demo (pausing playback) before bringing the settings forward.
        EndProDemo(); RequestProUpgrade();
    }

    /// <summary>Opens the plans where the app keeps them: the main window's settings on the Account tab, brought forward.</summary>
    private static void RequestProUpgrade()
    {
        var state = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<AppState>(App.Services);
        // The tab is set before navigating, so Settings opens on Account.
        state.SettingsInitialTab = "Account";
        state.NavigateTo("Settings");
        App.MainWindow?.Activate();
    }

    // MARK: - Position progress

    private static bool KeepsProgress(MediaSource? source)
        => source is { IsMediaClient: false, CloudPath.Length: > 0 } && PlayerPreferences.RememberPlaybackPosition;

    private void StartProgressTracking()
    {
        // Saves only while playing. StopProgressTracking undoes both the timer and the Incoming
        // subscription, so the two must be called in pairs.
        _progressTimer = new DispatcherTimer { Interval = ProgressSaveInterval };
        _progressTimer.Tick += (_, _) => { if (!_engine.IsPaused) SaveLocalResume(); };
        _progressTimer.Start();
        ProgressStore.Incoming += OnIncomingProgress;
    }

    private void StopProgressTracking()
    {
        _progressTimer?.Stop();
        _progressTimer = null;
        ProgressStore.Incoming -= OnIncomingProgress;
        HideJumpBanner();
    }

    private void ApplyLocalResume()
    {
        if (_source is not { } source) return;
        // newFile is true only on the first call for a path, so StartsAt opens at most one sync
        // session per file.
        var newFile = BeginFileProgress(source);
        void StartsAt(double seconds) { if (newFile) BeginSyncSession(source.CloudPath, seconds); }

        if (source.IsMediaClient) return;
        if (string.IsNullOrEmpty(source.CloudPath)) return;
        // A resume is considered once, and only for the track the window opened with. Later tracks
        // start at zero.
        if (_resumeConsidered || source.CloudPath != _openingTrackPath) { StartsAt(0); return; }

        _resumeConsidered = true;
        if (_resumeAppliedFor == source.CloudPath) { StartsAt(0); return; }
        _resumeAppliedFor = source.CloudPath;

        // For discs the resume question was already asked, so any stored answer is applied
        // directly.
        if (_discResumeAsked)
        {
            if (_pendingDiscResume is { } seconds) _engine.SeekTo(seconds);
            _syncOpenStamp = _discResumeStamp;
            StartsAt(_pendingDiscResume ?? 0);
            return;
        }
        if (_engine.DiscMenuIsPlaying) { StartsAt(0); return; }

        var record = ResumeRecordFor(source);
        if (record is null) { StartsAt(0); return; }
        _syncOpenStamp = record.State.PositionStamp;
        // Positions within five seconds of the end restart instead. With a duration of 3600 and a
        // saved 3597, 3597 ≥ 3595, so the file starts at zero.
        if (_engine.Duration > 0 && record.Seconds >= _engine.Duration - 5) { StartsAt(0); return; }

        // The prompt opens its own sync session after the dialog, so StartsAt is not called on
        // this path.
        _ = PromptResumeAsync(record);
    }

    private static ResumeRecord? ResumeRecordFor(MediaSource source)
    {
        if (!KeepsProgress(source)) return null;
        if (ProgressStore.Video(source.CloudPath) is not { PositionMs: > 0 } state) return null;
        // Milliseconds become seconds: 90500 gives 90.5.
        return new ResumeRecord((double)state.PositionMs / 1000.0, state);
    }

    private static long SyncStampOf(MediaSource? source)
        => KeepsProgress(source) ? ProgressStore.Video(source!.CloudPath)?.PositionStamp ?? 0 : 0;

    private async Task PromptResumeAsync(ResumeRecord record)
    {
        // Playback pauses while asking, and resumes afterwards only if it was playing before.
        var wasPaused = _engine.IsPaused;
        _engine.Pause();
        // Captured before the await, so the session starts for the path that was current when the
        // prompt opened.
        var path = _progressPath;

        var content = new StackPanel { Spacing = 8 };
        if (record.State.PositionOrigin is { IsThisDevice: false } origin)
        {
            var name = origin.DeviceName.Length > 0 ? origin.DeviceName : Loc.T("Progress_AnotherDevice");
            content.Children.Add(new TextBlock
            {
                Text = string.Format(CultureInfo.CurrentCulture, Loc.T("Progress_WatchedOn"), name, TimeAgo(origin.AtMs)),
                TextWrapping = TextWrapping.Wrap,
            });
        }
        var countdown = new TextBlock { TextWrapping = TextWrapping.Wrap };
        AutomationProperties.SetLiveSetting(countdown, AutomationLiveSetting.Polite);
        content.Children.Add(countdown);
        // When five seconds pass, the dialog is hidden with no button result. That result is not
        // Secondary, so it counts as resume. Only Start over declines.
        var remaining = 5;
        void Refresh() => countdown.Text = string.Format(CultureInfo.CurrentCulture, Loc.T("Media_ResumeCountdown"), remaining);
        Refresh();

        var dialog = new ContentDialog
        {
            RequestedTheme = ThemeService.Effective,
            Title = string.Format(CultureInfo.CurrentCulture, Loc.T("Media_ResumeTitle"), PlayerEngine.FormatTime(record.Seconds)),
            Content = content,
            PrimaryButtonText = Loc.T("Media_Resume"),
            SecondaryButtonText = Loc.T("Media_StartOver"),
            DefaultButton = ContentDialogButton.Primary,
        };

        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        timer.Tick += (_, _) =>
        {
            remaining--;
            if (remaining <= 0)
            {
                timer.Stop();
                dialog.Hide();
            }
            else Refresh();
        };
        timer.Start();

        var result = await ShowPlayerDialogAsync(dialog);
        timer.Stop();
        var resume = result != ContentDialogResult.Secondary;
        if (resume) _engine.SeekTo(record.Seconds);
        else StartOver();
        if (!wasPaused) _engine.Play();
        BeginSyncSession(path, resume ? record.Seconds : 0);
    }

    private static string TimeAgo(long atMs)
    {
        // Clamped at zero, so a stamp in the future reads as now. Counts are truncated: 150
        // minutes gives 2 hours ago.
        var elapsed = TimeSpan.FromMilliseconds(Math.Max(0, ProgressStore.NowMs() - atMs));
        if (elapsed.TotalMinutes < 1) return Loc.T("Files_Time_Now");
        if (elapsed.TotalHours < 1) return string.Format(CultureInfo.CurrentCulture, Loc.T("Files_Time_MinutesAgo"), (int)elapsed.TotalMinutes);
        if (elapsed.TotalDays < 1) return string.Format(CultureInfo.CurrentCulture, Loc.T("Files_Time_HoursAgo"), (int)elapsed.TotalHours);
        return string.Format(CultureInfo.CurrentCulture, Loc.T("Files_Time_DaysAgo"), (int)elapsed.TotalDays);
    }

    private void StartOver()
    {
        // Clears the stored position, re-reads the stamp, and drops subtitles that were sideloaded
        // for this file.
        if (KeepsProgress(_source)) ProgressStore.StartOver(_source!.CloudPath);
        _syncOpenStamp = SyncStampOf(_source);
        ForgetSideloadedSubtitles();
    }

    private void ForgetSideloadedSubtitles()
    {
        var path = _source?.CloudPath ?? "";
        // Matched by title against the stored names, ignoring case. A selected track is deselected
        // before removal, and ToList snapshots the list because removal changes the engine's track
        // list.
        var ours = SideloadedSubtitles.For(path).Select(sub => sub.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (ours.Count == 0) return;
        foreach (var track in _engine.SubtitleTracks.Where(track => track.IsExternal && ours.Contains(track.Title ?? "")).ToList())
        {
            if (_engine.SelectedSubtitleId == track.Id) _engine.SelectSubtitleTrack(-1);
            _engine.RemoveSubtitleTrack(track.Id);
        }
        SideloadedSubtitles.Forget(path);
        _engine.RefreshTracks();
    }

    private bool BeginFileProgress(MediaSource source)
    {
        // Media-client sources all map to the empty key. Returning false for the same path tells
        // the caller not to start another sync session.
        var path = source.IsMediaClient ? "" : source.CloudPath ?? "";
        if (path == _progressPath) return false;
        _progressPath = path;
        _progressStartedAt = null;
        _userPickedTrack = false;
        _pendingSubtitleRef = null;
        _leftByQueueMove = false;
        HideJumpBanner();
        // A new file still returns true when progress is not kept, but then skips the merge,
        // restore and sync start.
        if (!KeepsProgress(source)) return true;
        SideloadedSubtitlesSync.MergeSynced(path);
        RestoreFileChoices(source, late: false);
        ProgressSyncService.OnPlaybackStarted(path);
        return true;
    }
}
