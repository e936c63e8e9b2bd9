using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Extensions.DependencyInjection;
using Windows.Foundation;
using Windows.Graphics;
using Windows.System;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Subtitles;

namespace FenleNo.Media;

public sealed partial class PlayerWindow : Window
{
    private void NoteSubtitleChosen() => _subtitleChosenFor = _source?.CloudPath;

    /// <summary>
    /// Whether this media's default subtitle has already been settled (see <see cref="_subtitleChosenFor"/>).
    /// Empty path means no media yet — nothing settled, so callers' own guards still apply.
    /// </summary>
    private bool SubtitleAlreadyChosen
        => _source?.CloudPath is { Length: > 0 } path && _subtitleChosenFor == path;

    /// <summary>
    /// Scans for sibling subtitle sidecars of the current file and adds them to mpv,
    /// then restores side-loaded subtitles and the choices made for this file.
    /// </summary>
    private async Task LoadSiblingSubtitlesAsync()
    {
        try
        {
            // The set is cleared before the scan, so a scan that returns early leaves no paths
            // from the previous source.
            _scannedSubtitlePaths.Clear();
            // Scan first, then restore — the two must not run concurrently.
            await ScanSiblingSubtitlesAsync();
            // Side-loaded subtitles are restored after the scan has registered the sidecars, so
            // the two do not race on the engine's track list.
            await AddSideloadedSubtitlesAsync();
            // Restore *after* the scan so the external track already exists.
            ReselectDiscRestartSubtitle();
            // A disc can still walk the playlist after the restart and the selection
            // above is a one-shot, so never record it as "chosen" while that is possible.
            if (!_discRestarting) RestoreFileChoicesAfterScan();
        }
        catch (Exception ex) { App.LogException(ex); }
        finally
        {
            // The restart flag is cleared in finally, so it is reset even when the scan or restore
            // throws. This keeps a failed disc restart from suppressing default selection for
            // later sources.
            _discRestarting = false;
            // Nothing left to add / no subtitles at all → live transcription can start (idempotent).
            _live.AutoStartIfNoSubtitles();
        }
    }

    private async Task ScanSiblingSubtitlesAsync()
    {
        var source = _source;
        if (source == null || source.IsMediaClient) return;
        // A disc that is not a disc image file has no sibling files to scan.
        if (source.IsDisc && !MediaSource.IsDiscImagePath(source.CloudPath)) return;
        if (string.IsNullOrEmpty(source.CloudPath)) return;
        // The scan runs once per path. A repeat call for the same source returns here and keeps
        // the sidecars already added.
        if (_siblingSubtitlesScannedFor == source.CloudPath) return;
        _siblingSubtitlesScannedFor = source.CloudPath;

        var sidecars = await App.Services.GetRequiredService<MediaSourceResolver>()
                                .FindSiblingSubtitlesAsync(
                                    source.CloudPath,
                                    source.IsLocalPath && source.OpenedFromShell);
        // Only non-empty paths are kept, so a sidecar without a local source path never enters the
        // set. Case is ignored, so "A.srt" and "a.srt" count as one entry.
        _scannedSubtitlePaths = new HashSet<string>(
            sidecars.Select(s => s.SourcePath).Where(p => p.Length > 0),
            StringComparer.OrdinalIgnoreCase);
        if (sidecars.Count == 0) return;

        // The player may have moved on to another source while the scan ran.
        if (_source?.CloudPath != source.CloudPath) return;
        foreach (var sidecar in sidecars)
        {
            // sub-add ignores existing sidecars, so a previously repaired file would stay broken;
            // swap in the repaired copy if one exists. Compare with the repaired (returned)
            // variant too so it's not reloaded on every scan (a different location).
            var loaded = LoadedSubtitleFile(sidecar.Url);
            // The sidecar's current track is looked up before repair. If the loaded file already
            // equals the repaired result, SameFile matches and the track is left alone, so nothing
            // is reloaded.
            var effective = await AssSubtitleRepair.PrepareAsync(sidecar.Url);
            // The source may have changed while the repair ran.
            if (_source?.CloudPath != source.CloudPath) return;
            if (loaded == null) _engine.AddSubtitleFileWithoutSelecting(effective, sidecar.Title, sidecar.Language);
            else if (!SameFile(loaded.ExternalFilename, effective))
            {
                // The selection state is read before removal, because removing the track drops it.
                // After the re-add, the new track has a new id, so it must be found again by URL.
                var wasSelected = _engine.SelectedSubtitleId == loaded.Id;
                _engine.RemoveSubtitleTrack(loaded.Id);
                _engine.AddSubtitleFileWithoutSelecting(effective, sidecar.Title, sidecar.Language);
                if (wasSelected)
                {
                    // Tracks are refreshed before the lookup so the track that was just added is
                    // visible to LoadedSubtitleFile.
                    _engine.RefreshTracks();
                    var selectedFix = LoadedSubtitleFile(sidecar.Url);
                    if (selectedFix != null) _engine.SelectSubtitleTrack(selectedFix.Id);
                }
            }
        }
        // Use the fonts directory of the first sidecar that has one.
        foreach (var sidecar in sidecars)
        {
            var fonts = AssSubtitleRepair.FontsDirectory(sidecar.Url);
            if (fonts != null) { _engine.UseSubtitleFontsFrom(fonts); break; }
        }
        _engine.RefreshTracks();
        // The default choice reads track flags, which are only complete once every
        // external file is attached — hence here, not at load.
        // A disc walk may have gone on to the next playlist item by now, so the choice
        // here is not reliably this media's any longer.
        if (!_discRestarting)
        {
            ApplyPlaylistTrackPreference();
            SelectDefaultSubtitle();
        }
        BuildSubtitleList();
        RefreshToolBadges();
    }

    /// <summary>
    /// Finishes this window's disc-menu restart: re-selects the subtitle the user had chosen,
    /// once the MPV that replaced the one that was closed has loaded the file again. One-shot,
    /// so a later source never inherits it.
    /// </summary>
    private void ReselectDiscRestartSubtitle()
    {
        var wanted = _discRestartSubtitleFile;
        // A null or empty value means no restart is pending. The value is cleared before the
        // lookup, so a failed match still consumes it.
        if (wanted is not { Length: > 0 }) return;
        _discRestartSubtitleFile = null;
        var track = _engine.SubtitleTracks.FirstOrDefault(
            t => t.IsExternal && string.Equals(t.Title, wanted, StringComparison.OrdinalIgnoreCase));
        if (track == null) return;
        _engine.SelectSubtitleTrack(track.Id);
        // Selecting a track does not by itself make subtitles visible when they were hidden, so
        // visibility is turned on separately.
        if (!_engine.SubtitlesVisible) _engine.ToggleSubtitles();
        NoteSubtitleChosen();
        BuildSubtitleList();
        RefreshToolBadges();
    }

    private void SelectDefaultSubtitle()
    {
        // An earlier choice for this path, or running live transcription, wins over the default.
        // The picker's result is an index into internalTracks, so the same list must be used to
        // resolve the id.
        if (SubtitleAlreadyChosen || _live.IsActive) return;
        var internalTracks = _engine.SubtitleTracks;
        var match = SubtitleDefaultPicker.Pick(internalTracks,
            PlayerPreferences.DefaultSubtitle,
            isExternal: t => t.IsExternal,
            isDefault: t => t.IsDefault,
            language: t => t.Language,
            title: t => t.Title);

        if (match is null)
        {
            // Nothing appropriate to show. Drop any subtitle still selected in the engine
            // (for instance one mpv auto-selected at load), since the selection is engine
            // state and would otherwise carry over.
            if (_engine.SelectedSubtitleId >= 0) _engine.SelectSubtitleTrack(-1);
            return;
        }
        _engine.SelectSubtitleTrack(internalTracks[match.Value].Id);
    }

    /// <summary>
    /// Last-chance subtitle default for embedded tracks: waits out everything that could still
    /// pick one, then applies it only if nothing else has.
    /// </summary>
    private void SelectDefaultEmbeddedSubtitle()
    {
        var source = _source;
        if (source == null || source.IsDisc || source.IsMediaClient) return;
        // This is the same guard as SelectDefaultSubtitle, so a path already settled is never
        // overridden here.
        if (SubtitleAlreadyChosen || _live.IsActive) return;
        // Something already picked one.
        if (_engine.SelectedSubtitleId >= 0) return;
        // A pending subtitle reference still has to be applied; it makes the choice.
        if (_pendingSubtitleRef != null) return;

        // Only embedded tracks are passed to the picker, and the returned index is resolved
        // against this filtered list, not the full track list.
        var embedded = _engine.SubtitleTracks.Where(t => !t.IsExternal).ToList();
        if (embedded.Count == 0) return;
        var match = SubtitleDefaultPicker.Pick(embedded,
            PlayerPreferences.DefaultSubtitle,
            isExternal: _ => false,
            isDefault: t => t.IsDefault,
            language: t => t.Language,
            title: t => t.Title);
        if (match is null) return;
        _engine.SelectSubtitleTrack(embedded[match.Value].Id);
    }

    private SubtitleTrackInfo? LoadedSubtitleFile(string url)
        => _engine.SubtitleTracks.FirstOrDefault(t => t.IsExternal &&
                                                      (SameFile(t.ExternalFilename, url) ||
                                                       SameFile(t.ExternalFilename, AssSubtitleRepair.Resolve(url))));

    /// <summary>
    /// Separators are normalized and case is ignored, so "C:\x\A.srt" and "c:/x/a.srt" match. A
    /// null on either side never matches.
    /// </summary>
    private static bool SameFile(string? a, string? b)
        => a != null && b != null && string.Equals(a.Replace('\\', '/'), b.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase);

    internal void SubtitleFlyout_Opened(object sender, object e)
    {
        OnSubtitleFlyoutOpened();
    }

    private void RefreshSubtitleAiRing()
    {
        var running = _live.IsActive && !_live.IsComplete;
        SubtitleAiRing.Visibility = running ? Visibility.Visible : Visibility.Collapsed;
        var problem = _live.Problem;
        var failing = problem is { Length: > 0 };
        SubtitleAiWarning.Visibility = failing ? Visibility.Visible : Visibility.Collapsed;
        var buttonName = Loc.T("Media_Subtitles");
        if (failing) buttonName = $"{buttonName} — {Loc.T("Live_ProblemBadge")}: {problem}";
        AutomationProperties.SetName(SubtitleButton, buttonName);
        // The tooltip is set only while failing, and is cleared otherwise.
        ToolTipService.SetToolTip(SubtitleButton, failing ? buttonName : null);
        if (!running) return;
        // The ring is floored at 4 so some progress is always visible while running. For example,
        // a progress of 0.01 shows 4, and 0.5 shows 50.
        SubtitleAiRing.Value = Math.Max(4, _live.Progress * 100);
    }

    private void CapturePlaylistTrackPreference()
    {
        // track language + title is stable across files, so it is the playlist preference signature.
        // Off is stored as its own marker.
        var subtitle = _engine.SubtitleTracks.FirstOrDefault(t => t.Id == _engine.SelectedSubtitleId);
        // The leading "\0" keeps the off marker from colliding with any real "lang|title" key. A
        // selected track with subtitles hidden also counts as off.
        PlayerPreferences.PreferredSubtitle = _engine.SelectedSubtitleId < 0 || !_engine.SubtitlesVisible
            ? "\0off" : TrackKey(subtitle?.Language, subtitle?.Title);
        var audio = _engine.AudioTracks.FirstOrDefault(t => t.Id == _engine.SelectedAudioId);
        PlayerPreferences.PreferredAudio = TrackKey(audio?.Language, audio?.Title);
    }

    /// <summary>
    /// A missing language or title becomes empty. For example, ("en", null) gives "en|" and (null,
    /// null) gives "|".
    /// </summary>
    private static string TrackKey(string? language, string? title) => $"{language}|{title}";

    private void ApplyPlaylistTrackPreference()
    {
        // When playlist keeping is off, nothing is applied, and the default picker alone decides.
        if (!PlayerPreferences.KeepTrackAcrossPlaylist) return;
        var subtitleKey = PlayerPreferences.PreferredSubtitle;
        // Off is recorded as chosen, so SelectDefaultSubtitle will not turn a track back on.
        if (subtitleKey == "\0off")
        {
            _engine.SelectSubtitleTrack(-1);
            NoteSubtitleChosen();
        }
        else if (subtitleKey.Length > 0 &&
            MatchTrack(_engine.SubtitleTracks.Select(t => (t.Id, t.Language, t.Title)), subtitleKey) is { } subtitleId)
        {
            _engine.SelectSubtitleTrack(subtitleId);
            NoteSubtitleChosen();
        }
        var audioKey = PlayerPreferences.PreferredAudio;
        if (audioKey.Length > 0 &&
            MatchTrack(_engine.AudioTracks.Select(t => (t.Id, t.Language, t.Title)), audioKey) is { } audioId)
            _engine.SelectAudioTrack(audioId);
    }

    /// <summary>Exact "lang|title" hit first, then the same language — track ids do not carry over files.</summary>
    private static long? MatchTrack(IEnumerable<(long Id, string? Language, string? Title)> tracks, string wanted)
    {
        var list = tracks.ToList();
        // The first exact key match wins. If none matches, the first track with the same language,
        // ignoring case, is used.
        foreach (var t in list)
            if (TrackKey(t.Language, t.Title) == wanted) return t.Id;
        // The language is the part before the first '|'. A key like "|Commentary" has no language,
        // so there is no fallback match.
        var language = wanted.Split('|')[0];
        if (language.Length == 0) return null;
        foreach (var t in list)
            if (string.Equals(t.Language, language, StringComparison.OrdinalIgnoreCase)) return t.Id;
        return null;
    }

    private static Button DetailedMenuItem(string title, string detail, Action action, bool selected)
    {
        var text = new StackPanel { Spacing = 1 };
        text.Children.Add(new TextBlock { Text = title, TextTrimming = TextTrimming.CharacterEllipsis });
        text.Children.Add(new TextBlock { Text = detail, FontSize = 11, Opacity = 0.6 });
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // The check glyph is always added and hidden with opacity, so selected and unselected rows
        // keep the same text indent.
        row.Children.Add(new FontIcon { Glyph = "\uE73E", FontSize = 12, Opacity = selected ? 1 : 0, VerticalAlignment = VerticalAlignment.Center });
        row.Children.Add(text);
        var button = new Button
        {
            Content = row, HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0), Padding = new Thickness(8, 6, 12, 6),
        };
        // The row closes its own flyout after the action runs, so menu actions do not each have to
        // close it.
        button.Click += (_, _) => { action(); CloseParentFlyout(button); };
        // Selection is spoken through the automation name, because the check mark is only visual.
        AutomationProperties.SetName(button, selected ? $"{title} ({Loc.T("Media_Selected")}). {detail}" : $"{title}. {detail}");
        return button;
    }

    /// <summary>
    /// 數值步進器（- 數值 +）。<paramref name="caption"/> 非空時在下方加一行說明文字。
    /// </summary>
    private static FrameworkElement StepperRow(string label, string valueText, Action onMinus, Action onPlus, Action onReset, string? caption = null)
    {
        // A fixed-width centre keeps the +/- controls from hopping as values change
        // width, and the automation name lets screen readers announce the value.
        var value = new TextBlock
        {
            Text = valueText,
            MinWidth = 68,
            TextAlignment = TextAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = new FontFamily("Consolas,Cascadia Mono,Segoe UI"),
            Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["MediaPropertyValueStyle"],
        };
        // The name is set once, from the value at build time. The row is expected to be rebuilt
        // when the value changes.
        AutomationProperties.SetName(value, label + " " + valueText);
        AutomationProperties.SetLiveSetting(value, AutomationLiveSetting.Polite);
        var minus = IconAction("\uE949", "Media_Decrease", onMinus);
        var plus = IconAction("\uE948", "Media_Increase", onPlus);
        var reset = IconAction("\uE777", "Media_Reset", onReset);
        AutomationProperties.SetName(minus, label + ", " + Loc.T("Media_Decrease"));
        AutomationProperties.SetName(plus, label + ", " + Loc.T("Media_Increase"));
        AutomationProperties.SetName(reset, label + ", " + Loc.T("Media_Reset"));
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(4, 2, 4, 2), Children =
        {
            new TextBlock { Text = label, MinWidth = 120, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["MediaPropertyLabelStyle"] },
            minus, value, plus, reset,
        } };
        // Without a caption, the bare row is returned. With one, the row is wrapped with the
        // caption below it.
        if (caption == null) return row;
        return new StackPanel { Spacing = 0, Children = { row, new TextBlock { Text = caption, FontSize = 11, Opacity = 0.6, TextWrapping = TextWrapping.Wrap, MaxWidth = 320, Margin = new Thickness(8, 0, 8, 4) } } };
    }

    /// <summary>開關列（標籤 + Toggle）。</summary>
    private static FrameworkElement ToggleRow(string label, bool isOn, Action<bool> onToggle)
    {
        // Empty On/Off content and a zero minimum width keep the switch compact next to the label.
        var toggle = new ToggleSwitch { IsOn = isOn, MinWidth = 0, OnContent = null, OffContent = null, VerticalAlignment = VerticalAlignment.Center };
        toggle.Toggled += (_, _) => onToggle(toggle.IsOn);
        // the label sits in a sibling TextBlock, so without this the switch reads as unnamed
        AutomationProperties.SetName(toggle, label);
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(4, 2, 4, 2), Children =
        {
            new TextBlock { Text = label, MinWidth = 120, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["MediaPropertyLabelStyle"] },
            toggle,
        } };
    }

    /// <summary>A plain menu row: a check mark when selected, the title, and the action, after which its flyout closes.</summary>
    private static Button MenuItem(string title, Action action, bool selected = false)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        row.Children.Add(new FontIcon { Glyph = "\uE73E", FontSize = 12, Opacity = selected ? 1 : 0, VerticalAlignment = VerticalAlignment.Center });
        row.Children.Add(new TextBlock { Text = title, TextTrimming = TextTrimming.CharacterEllipsis });
        var button = new Button
        {
            Content = row, HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0), Padding = new Thickness(8, 6, 12, 6),
        };
        button.Click += (_, _) => { action(); CloseParentFlyout(button); };
        AutomationProperties.SetName(button, selected ? $"{title} ({Loc.T("Media_Selected")})" : title);
        return button;
    }

    /// <summary>A thin line between groups of menu rows.</summary>
    private static FrameworkElement Separator() => new Border
    {
        Height = 1, Margin = new Thickness(8, 4, 8, 4), Opacity = 0.2,
        Background = new SolidColorBrush(Microsoft.UI.Colors.White),
    };

    /// <summary>The title of a group of menu rows, from its resource key.</summary>
    private static FrameworkElement SectionHeader(string key)
    {
        var header = new TextBlock { Text = Loc.T(key), FontSize = 11, Opacity = 0.6, Margin = new Thickness(8, 6, 8, 2) };
        AutomationProperties.SetHeadingLevel(header, AutomationHeadingLevel.Level2);
        return header;
    }

    /// <summary>The line a menu shows when it has nothing to list.</summary>
    private static FrameworkElement EmptyNote(string key) =>
        new TextBlock { Text = Loc.T(key), FontSize = 12, Opacity = 0.6, Margin = new Thickness(8, 4, 8, 4), TextWrapping = TextWrapping.Wrap };

    /// <summary>A small glyph button named from its resource key.</summary>
    private static Button IconAction(string glyph, string nameKey, Action action)
    {
        var button = new Button
        {
            Content = new FontIcon { Glyph = glyph, FontSize = 12 },
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0), Padding = new Thickness(6), VerticalAlignment = VerticalAlignment.Center,
        };
        button.Click += (_, _) => action();
        AutomationProperties.SetName(button, Loc.T(nameKey));
        return button;
    }

    /// <summary>Closes the flyout (popup) the element sits in, if any.</summary>
    private static void CloseParentFlyout(FrameworkElement element)
    {
        if (element.XamlRoot is null) return;
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(element.XamlRoot))
        {
            if (popup.Child is FlyoutPresenter or MenuFlyoutPresenter && IsInside(element, popup.Child)) popup.IsOpen = false;
        }

        static bool IsInside(DependencyObject node, DependencyObject root)
        {
            for (var at = node; at is not null; at = VisualTreeHelper.GetParent(at))
                if (ReferenceEquals(at, root)) return true;
            return false;
        }
    }

    /// <summary>A delay in seconds as the menus show it: signed milliseconds.</summary>
    private static string FormatDelay(double seconds) =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:+0;-0;0} ms", Math.Round(seconds * 1000));

    // ---- What the player says: the on-screen line and the screen reader.

    /// <summary>Shows a short line over the picture and says it to a screen reader.</summary>
    private void ShowOsd(string text)
    {
        _engine.ShowOsdText(text);
        Announce(text, AutomationNotificationKind.Other, AutomationNotificationProcessing.MostRecent, "FenleNo.PlayerOsd");
    }

    /// <summary>Hands a line to assistive technology through the window's root.</summary>
    private void Announce(string text, AutomationNotificationKind kind, AutomationNotificationProcessing processing, string activityId)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        var peer = FrameworkElementAutomationPeer.FromElement(RootGrid) ?? FrameworkElementAutomationPeer.CreatePeerForElement(RootGrid);
        peer?.RaiseNotificationEvent(kind, processing, text, activityId);
    }

    private void SayVolume() => ShowOsd($"{Loc.T("Media_Volume")} {_engine.Volume:F0}%");

    /// <summary>A keyboard seek, with where it lands said.</summary>
    private void SeekAndSay(double seconds)
    {
        var target = Math.Max(0, _engine.Position + seconds);
        _engine.SeekBy(seconds);
        ShowOsd(PlayerEngine.FormatTime(target));
    }

    private const uint SpiGetScreenReader = 0x0046;

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(uint action, uint param, out bool value, uint winIni);

    /// <summary>Whether Windows reports a screen reader running.</summary>
    private static bool IsScreenReaderRunning()
    {
        try { return SystemParametersInfo(SpiGetScreenReader, 0, out var on, 0) && on; }
        catch (DllNotFoundException) { return false; }
    }
}
