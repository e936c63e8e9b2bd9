/*
 * Reads the showing subtitle aloud to a screen reader and builds the subtitle flyout menu of the
 * player window. A dispatcher timer polls the engine. Text cues are split into lines and only
 * lines not already announced are sent as notifications. Picture cues are cropped and run through
 * OCR on a background task, and the result is queued back to the UI thread and kept only if the
 * same cue is still showing. The flyout is cleared and rebuilt on every change (tab strip, then
 * the tracks, AI or options tab), so its values always follow the engine.
 */
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using FenleNo.Core.Media.Diagnostics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
namespace FenleNo.Media;
public sealed partial class PlayerWindow : Microsoft.UI.Xaml.Window
{
    /// <summary>
    /// Cancels pending preview work before disposing its token source, resets the slot to -1 and
    /// hides the preview with its frame cleared.
    /// </summary>
    void HideSeekPreview()
    {
        _seekPreviewCts?.Cancel();
        _seekPreviewCts?.Dispose();
        _seekPreviewCts = null;
        _seekPreviewSlot = -1;
        SeekPreview.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        SetSeekPreviewFrame(null, false);
    }
    void StartSubtitleSpeech()
    {
        // DispatcherTimer ticks on the UI thread, so the tick and the OCR continuation touch the
        // same speech fields from one thread.
        _speechTimer = new global::Microsoft.UI.Xaml.DispatcherTimer { Interval = SubtitleSpeechPoll };
        _speechTimer.Tick += (_, _) => SubtitleSpeechTick();
        _speechTimer.Start();
    }
    void StopSubtitleSpeech()
    {
        // Stops and drops the timer; calling it with no timer running does nothing.
        _speechTimer?.Stop();
        _speechTimer = null;
    }
    void SubtitleSpeechTick()
    {
        if (_closed) return;
        // The screen-reader check runs only every tenth tick: the post-increment makes ticks 0,
        // 10, 20 … refresh it, so the very first tick checks, and the others reuse the cached
        // answer.
        if (_speechTicks++ % 10 == 0) _speechReaderOn = IsScreenReaderRunning();
        // A track is looked up only when a reader runs, subtitles are visible and the source is
        // not audio-only; a null source passes because the test is "!= true".
        var track = _speechReaderOn && _source?.IsAudioOnly != true && _engine.SubtitlesVisible
            ? _engine.SubtitleTracks.FirstOrDefault(t => t.Id == _engine.SelectedSubtitleId)
            : null;
        if (track is null)
        {
            // Clearing the memory means that once speech resumes, the lines showing then count as
            // fresh and are announced again.
            ForgetSpokenSubtitle();
            return;
        }
        if (track.IsBitmap)
        {
            SpeakPictureSubtitle(track);
            return;
        }
        // Polled every tick, but SpeakShowing drops lines already announced, so a cue is spoken
        // once while it stays on screen.
        SpeakShowing(Lines(_engine.CurrentSubtitleText));
    }
    void SpeakPictureSubtitle(SubtitleTrackInfo track)
    {
        // Picture cues are told apart by their start time; NaN means no cue is showing.
        var start = _engine.CurrentSubtitleStart;
        if (double.IsNaN(start))
        {
            _speechPictureStart = double.NaN;
            _speechPictureTriesLeft = 0;
            // An empty list resets the remembered lines, so the next cue's text is treated as new.
            SpeakShowing(new global::System.Collections.Generic.List<string>());
            return;
        }
        // A new cue start grants three OCR attempts; e.g. a cue at 12.5 s gets tries 3, 2, 1 on
        // successive free ticks unless one succeeds first.
        if (start != _speechPictureStart)
        {
            _speechPictureStart = start;
            _speechPictureTriesLeft = 3;
        }
        // Only one OCR read runs at a time; ticks that arrive while it is busy spend no attempt.
        if (_speechPictureTriesLeft == 0 || _speechOcrBusy) return;
        _speechPictureTriesLeft--;
        ReadPictureSubtitle(track, start);
    }
    void ReadPictureSubtitle(SubtitleTrackInfo track, double cue)
    {
        var ocr = SubtitleSpeechOcr(track.Language);
        if (ocr is null) return;
        _speechOcrBusy = true;
        // Copied to a local so the background task uses this engine instance rather than whatever
        // _engine holds when the task runs.
        var engine = _engine;
        global::System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                var grab = engine.GrabSubtitlePicture();
                if (grab is null) return null;
                // A crop of null means nothing was found in the grabbed picture, which yields no
                // text.
                var crop = global::FenleNo.Core.Media.Live.Producers.SubtitleOcr.Crop(grab.Pixels, grab.Width, grab.Height, grab.Stride);
                return crop is null ? null : ocr.Recognize(crop.Pixels, crop.Width, crop.Height);
            }
            catch (global::System.Exception ex)
            {
                // Failures are logged and turned into a null result, so read.Result in the
                // continuation does not rethrow them.
                global::FenleNo.Core.Media.Diagnostics.MediaLog.Write("[a11y] subtitle OCR failed: " + ex.Message);
                return null;
            }
        }).ContinueWith(read => DispatcherQueue.TryEnqueue(() =>
        {
            // Runs on the UI thread; the busy flag is cleared before any early return so a stale
            // or empty read still frees the next attempt.
            _speechOcrBusy = false;
            // The result is dropped if the window closed or a different cue started while OCR ran.
            if (_closed || cue != _speechPictureStart) return;
            var text = read.Result;
            // Empty text leaves the remaining attempts, so a later tick may read the same cue
            // again.
            if (string.IsNullOrWhiteSpace(text)) return;
            // Success ends further reads of this cue.
            _speechPictureTriesLeft = 0;
            SpeakShowing(Lines(text));
        }), global::System.Threading.Tasks.TaskScheduler.Default);
    }
    global::FenleNo.Core.Media.Live.Producers.SubtitleOcr.Engine? SubtitleSpeechOcr(string language)
    {
        // Once creation has failed, the flag stays set and no language is tried again, since
        // nothing here clears it.
        if (_speechOcrUnavailable) return null;
        // One engine is cached for the last language; asking for another language creates a new
        // one.
        if (_speechOcr is not null && _speechOcrLanguage == language) return _speechOcr;
        var engine = global::FenleNo.Core.Media.Live.Producers.SubtitleOcr.Create(language, out var err);
        // The error is logged whether or not an engine came back.
        if (err is not null) MediaLog.Write($"[a11y] subtitle OCR for '{language}': {err}");
        if (engine is null)
        {
            _speechOcrUnavailable = true;
            return null;
        }
        _speechOcr = engine;
        _speechOcrLanguage = language;
        return engine;
    }
    void SpeakShowing(global::System.Collections.Generic.List<string> lines)
    {
        // Announces only lines absent from the previous set, without duplicates; e.g. showing
        // ["A","B"] then ["B","C"] announces just "C".
        var fresh = lines.Where(line => !_speechShowing.Contains(line)).Distinct().ToList();
        // The whole new set is remembered, so a line leaving and returning later is spoken again.
        _speechShowing = lines;
        if (fresh.Count == 0) return;
        Announce(string.Join('\n', fresh), global::Microsoft.UI.Xaml.Automation.Peers.AutomationNotificationKind.Other,
            global::Microsoft.UI.Xaml.Automation.Peers.AutomationNotificationProcessing.All, "FenleNo.Subtitle");
    }
    void ForgetSpokenSubtitle()
    {
        _speechShowing = new();
        _speechPictureStart = double.NaN;
        _speechPictureTriesLeft = 0;
    }
    /// <summary>
    /// Null counts as empty; lines split on '\n' are trimmed (removing a trailing '\r') and blanks
    /// dropped, so "Hi \r\n\nthere" gives ["Hi","there"].
    /// </summary>
    static global::System.Collections.Generic.List<string> Lines(string text) =>
        [.. (text ?? "").Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0)];
    bool HasSubtitleTracks => _engine.SubtitleTracks.Count > 0;
    bool AiSubtitleTabAvailable => _live!.IsAvailable;
    bool HasSelectableSubtitles => _source?.IsAudioOnly != true;
    /// <summary>
    /// Tracks and Options are always offered; the AI tab only when the source is not audio-only and
    /// live subtitles are available.
    /// </summary>
    global::System.Collections.Generic.IReadOnlyList<SubtitleTab> AvailableSubtitleTabs =>
        HasSelectableSubtitles && AiSubtitleTabAvailable
            ? new[] { SubtitleTab.Tracks, SubtitleTab.Ai, SubtitleTab.Options }
            : new[] { SubtitleTab.Tracks, SubtitleTab.Options };
    /// <summary>
    /// Falls back to the first tab without overwriting _subtitleTab, so the remembered choice
    /// returns once that tab is offered again.
    /// </summary>
    SubtitleTab EffectiveSubtitleTab =>
        AvailableSubtitleTabs.Contains(_subtitleTab) ? _subtitleTab : AvailableSubtitleTabs[0];
    void OnSubtitleFlyoutOpened()
    {
        _subtitleTabChosenForThisOpen = false;
        // Each opening jumps to the AI tab when live subtitles are active; otherwise the last
        // chosen tab is kept.
        if (!_subtitleTabChosenForThisOpen && AiSubtitleTabAvailable && _live!.IsActive)
            _subtitleTab = SubtitleTab.Ai;
        _subtitleTabChosenForThisOpen = true;
        BuildSubtitleList();
    }
    void BuildSubtitleList()
    {
        // Every rebuild starts from an empty list; callers rely on this after each change.
        SubtitleList.Children.Clear();
        var tabs = AvailableSubtitleTabs;
        if (tabs.Count > 1) SubtitleList.Children.Add(SubtitleTabStrip(tabs));
        switch (EffectiveSubtitleTab)
        {
            case SubtitleTab.Tracks: BuildSubtitleTracksTab(); break;
            case SubtitleTab.Ai: BuildAiSubtitleSection(SubtitleList); break;
            // Anything other than Tracks or AI shows the options tab.
            default: BuildSubtitleOptionsTab(); break;
        }
    }
    FrameworkElement SubtitleTabStrip(global::System.Collections.Generic.IReadOnlyList<SubtitleTab> tabs)
    {
        var row = new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 2, Margin = new Thickness(6, 2, 6, 8) };
        foreach (var tab in tabs)
        {
            bool selected = tab == EffectiveSubtitleTab;
            string name = Loc.T(tab == SubtitleTab.Tracks ? "Media_SubtitleTabTracks"
                : tab == SubtitleTab.Ai ? "Media_SubtitleTabAi" : "Media_SubtitleTabOptions");
            var button = new Microsoft.UI.Xaml.Controls.Button
            {
                Content = new Microsoft.UI.Xaml.Controls.TextBlock { Text = name, FontSize = 12 },
                Padding = new Thickness(10, 5, 10, 5), BorderThickness = new Thickness(0),
                Background = selected ? (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["AccentFillColorDefaultBrush"] : null,
            };
            var pick = tab;
            // Clicking a tab stores it and rebuilds the whole menu, which also redraws the strip's
            // highlight.
            button.Click += (_, _) => { _subtitleTab = pick; BuildSubtitleList(); };
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, name);
            // Gives ids such as "SubtitleTabAi", taken from the enum name.
            button.SetValue(Microsoft.UI.Xaml.Automation.AutomationProperties.AutomationIdProperty, $"SubtitleTab{pick}");
            // Buttons carry no selection state, so the selected tab is exposed to assistive tools
            // through the item status.
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetItemStatus(button, Loc.T(selected ? "Media_Selected" : "Media_NotSelected"));
            row.Children.Add(button);
        }
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(row, Loc.T("Media_Subtitles"));
        return row;
    }
    void BuildSubtitleTracksTab()
    {
        // "Off" shows as checked whenever the selected id is negative and picks id -1.
        SubtitleList.Children.Add(MenuItem(Loc.T("Media_SubtitlesOff"), () => PickSubtitle(-1), _engine.SelectedSubtitleId < 0));
        AddTrackGroup("Media_SubtitlesExternal", external: true);
        AddTrackGroup("Media_SubtitlesEmbedded", external: false);
        // The note appears only when there are no tracks at all, external or embedded.
        if (!HasSubtitleTracks) SubtitleList.Children.Add(EmptyNote("Media_NoSubtitleTracks"));
        SubtitleList.Children.Add(Separator());
        SubtitleList.Children.Add(MenuItem(Loc.T("Media_SubtitleAddFromCloud"), () => _ = PickSubtitleFromCloudAsync()));
        SubtitleList.Children.Add(MenuItem(Loc.T("Media_SubtitleAddFile"), () => _ = PickSubtitleFileAsync()));
        void AddTrackGroup(string headerKey, bool external)
        {
            var tracks = _engine.SubtitleTracks.Where(t => t.IsExternal == external).ToList();
            // An empty group gets no header.
            if (tracks.Count == 0) return;
            SubtitleList.Children.Add(SectionHeader(headerKey));
            foreach (var track in tracks)
            {
                long id = track.Id;
                // A track shows as checked only when it is selected and subtitles are visible.
                SubtitleList.Children.Add(DetailedMenuItem(track.Display, track.Detail,
                    () => PickSubtitle(id), id == _engine.SelectedSubtitleId && _engine.SubtitlesVisible));
            }
        }
        SubtitleList.Children.Add(KeepTrackAcrossPlaylistRow());
    }
    void PickSubtitle(long id)
    {
        _engine.SelectSubtitleTrack(id);
        // Records the choice under the cloud path ("" without a source) and the track title, which
        // is null when no track has that id, as for -1.
        SideloadedSubtitles.NoteShowing(_source?.CloudPath ?? "", _engine.SubtitleTracks.FirstOrDefault(t => t.Id == id)?.Title);
        // Picking a real track while subtitles are hidden turns them on.
        if (id >= 0 && !_engine.SubtitlesVisible) _engine.ToggleSubtitles();
        NoteSubtitleChosen();
        NoteUserPickedSubtitle();
        CapturePlaylistTrackPreference();
    }
    FrameworkElement KeepTrackAcrossPlaylistRow()
    {
        var section = new StackPanel { Spacing = 0, Children = { Separator(), SectionHeader("Media_TrackPlaylistSection") } };
        var toggle = new CheckBox { IsChecked = PlayerPreferences.KeepTrackAcrossPlaylist, Margin = new Thickness(8, 0, 8, 0), MinWidth = 0, Content = new StackPanel
        {
            Spacing = 1,
            Children =
            {
                new TextBlock { Text = Loc.T("Media_KeepTrackAcrossPlaylist"), FontSize = 12 },
                new TextBlock { Text = Loc.T("Media_KeepTrackAcrossPlaylistHint"), FontSize = 11, Opacity = 0.6, TextWrapping = TextWrapping.Wrap, MaxWidth = CoverArtMaxSize },
            },
        }};
        toggle.Click += (_, _) =>
        {
            // Saves the preference on every click; turning it on also captures the current track
            // straight away.
            PlayerPreferences.KeepTrackAcrossPlaylist = toggle.IsChecked == true;
            if (toggle.IsChecked == true) CapturePlaylistTrackPreference();
        };
        AutomationProperties.SetName(toggle, Loc.T("Media_KeepTrackAcrossPlaylist"));
        AutomationProperties.SetHelpText(toggle, Loc.T("Media_KeepTrackAcrossPlaylistHint"));
        section.Children.Add(toggle);
        return section;
    }
    void BuildSubtitleOptionsTab()
    {
        SubtitleList.Children.Add(SectionHeader("Media_SubtitleStyle"));
        // Each stepper offers minus, plus and reset; font scale moves by 0.05, so 1.00 becomes
        // 1.05, shown as "×1.05".
        SubtitleList.Children.Add(StepperRow(Loc.T("Media_SubtitleFontSize"), $"×{_engine.SubtitleFontScale:0.00}",
            () => Edit(() => _engine.SetSubtitleFontScale(_engine.SubtitleFontScale - 0.05)),
            () => Edit(() => _engine.SetSubtitleFontScale(_engine.SubtitleFontScale + 0.05)),
            () => Edit(() => _engine.SetSubtitleFontScale(1.0))));
        SubtitleList.Children.Add(StepperRow(Loc.T("Media_SubtitleAssScale"), $"×{_engine.SubtitleAssScale:0.00}",
            () => Edit(() => _engine.SetSubtitleAssScale(_engine.SubtitleAssScale - 0.05)),
            () => Edit(() => _engine.SetSubtitleAssScale(_engine.SubtitleAssScale + 0.05)),
            () => Edit(() => _engine.SetSubtitleAssScale(1.0))));
        // The format shows a sign, e.g. "+3 %", "-2 %" or "0 %".
        SubtitleList.Children.Add(StepperRow(Loc.T("Media_SubtitleVerticalPosition"), $"{_engine.SubtitleLift:+0;-0;0} %",
            () => Edit(() => _engine.SetSubtitleLift(_engine.SubtitleLift - 1.0)),
            () => Edit(() => _engine.SetSubtitleLift(_engine.SubtitleLift + 1.0)),
            () => Edit(() => _engine.SetSubtitleLift(0)),
            Loc.T("Media_SubtitleVerticalPositionHint")));
        SubtitleList.Children.Add(ToggleRow(Loc.T("Media_SubtitleTextBold"), _engine.SubtitleTextBold,
            on => Edit(() => _engine.SetSubtitleTextBold(on))));
        SubtitleList.Children.Add(StepperRow(Loc.T("Media_SubtitleTextOutline"), $"{_engine.SubtitleTextOutline:0.0}",
            () => Edit(() => _engine.SetSubtitleTextOutline(_engine.SubtitleTextOutline - 0.5)),
            () => Edit(() => _engine.SetSubtitleTextOutline(_engine.SubtitleTextOutline + 0.5)),
            () => Edit(() => _engine.SetSubtitleTextOutline(PlayerPreferences.DefaultSubtitleTextOutline))));
        SubtitleList.Children.Add(StepperRow(Loc.T("Media_SubtitleTextShadow"), $"{_engine.SubtitleTextShadow:0.0}",
            () => Edit(() => _engine.SetSubtitleTextShadow(_engine.SubtitleTextShadow - 0.5)),
            () => Edit(() => _engine.SetSubtitleTextShadow(_engine.SubtitleTextShadow + 0.5)),
            () => Edit(() => _engine.SetSubtitleTextShadow(PlayerPreferences.DefaultSubtitleTextShadow))));
        SubtitleList.Children.Add(Separator());
        SubtitleList.Children.Add(SectionHeader("Media_SubtitleDelay"));
        // Steps by 50 either way; reset passes the current delay scaled by 1000 and negated, so
        // 0.35 becomes -350 and the delay returns to zero.
        SubtitleList.Children.Add(StepperRow(Loc.T("Media_SubtitleDelay"), FormatDelay(_engine.SubtitleDelay),
            () => Edit(() => _engine.AdjustSubtitleDelay(-50)),
            () => Edit(() => _engine.AdjustSubtitleDelay(50)),
            () => Edit(() => _engine.AdjustSubtitleDelay((int)Math.Round(-_engine.SubtitleDelay * 1000)))));
        BuildSubtitleEncodingSection();
    }
    /// <summary>Applies a change from the subtitle options and rebuilds them, so the shown values follow.</summary>
    void Edit(Action change)
    {
        change();
        BuildSubtitleList();
    }
    void BuildSubtitleEncodingSection()
    {
        // The pattern also returns when no track matches the selected id, so encodings appear only
        // for a selected text track.
        if (_engine.SubtitleTracks.FirstOrDefault(t => t.Id == _engine.SelectedSubtitleId) is not { IsBitmap: false })
            return;
        SubtitleList.Children.Add(Separator());
        SubtitleList.Children.Add(SectionHeader("Media_SubtitleEncoding"));
        foreach (var option in global::FenleNo.Core.Utilities.TextDecoding.Options)
        {
            // These encodings are left out of the menu.
            if (option.Key is "utf16le" or "utf16be" or "ascii")
                continue;
            string? key = option.Key;
            // The "auto" entry gets a localized label; others use the option's own name.
            string name = key == "auto" ? Loc.T("Media_SubtitleEncodingAuto") : option.Name;
            SubtitleList.Children.Add(MenuItem(name, () =>
            {
                // Changing the encoding rebuilds the menu so the check mark moves to the chosen
                // entry.
                _engine.SetSubtitleEncoding(key);
                BuildSubtitleList();
            }, _engine.SubtitleEncoding == key));
        }
        SubtitleList.Children.Add(new TextBlock
        {
            Text = Loc.T("Media_SubtitleEncodingHint"),
            TextWrapping = TextWrapping.Wrap, MaxWidth = CoverArtMaxSize, FontSize = 11, Opacity = 0.6,
            Margin = new Thickness(8, 2, 8, 6),
        });
    }
}
