using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Media;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Media;

public sealed partial class PlayerWindow
{
    // Progress sync

    private void BeginSyncSession(string path, double seconds)
    {
        // Calls for a file other than the one currently tracking progress are ignored.
        if (_closed || path == null || path != _progressPath || !KeepsProgress(_source)) return;
        _progressStartedAt = Environment.TickCount64;
        // Seconds become whole milliseconds, and a negative start counts as 0. For example,
        // 12.3456 s is stored as 12346 ms.
        var positionMs = (long)Math.Round(Math.Max(0, seconds) * 1000);
        ProgressStore.BeginVideo(path, positionMs, _syncOpenStamp);

        var stored = ProgressStore.Video(path);
        // An offer is made only for a stored position that came from another device and is newer
        // than this opening's stamp. The requested start is passed as the playhead, because the
        // engine may not have reached it yet.
        if (stored?.PositionMs is { } storedMs && stored.PositionOrigin is { IsThisDevice: false } origin
            && stored.PositionStamp > _syncOpenStamp)
            ConsiderJumpOffer(new ProgressStore.IncomingPosition(stored.Key, origin.DeviceName, storedMs, stored.PositionStamp), positionMs);
    }

    private void LeaveFileProgress()
    {
        SaveLocalResume();
        ProgressSyncService.OnPlaybackStopped();
    }

    /// <summary>Reaching the last moments of a finished file marks it as played.</summary>
    private void MarkPlayedThrough(MediaSource source)
    {
        if (!KeepsProgress(source) || source.IsAudioOnly || _engine.DiscMenuIsPlaying) return;
        // Only the file whose progress is being tracked can be marked as played.
        if (source.CloudPath != _progressPath) return;
        ProgressStore.FinishVideo(source.CloudPath);
    }

    private void SaveLocalResume()
    {
        var source = _source;
        // A position of 0 or less is not saved as a resume point.
        if (!KeepsProgress(source) || _engine.Position <= 0) return;
        // Menu playback never advances the runtime: only the title resumes on it.
        if (_engine.DiscMenuIsPlaying) return;
        var path = source.CloudPath;
        if (path != _progressPath) return;

        ProgressStore.SaveVideo(path,
            (long)Math.Round(_engine.Position * 1000), (long)Math.Round(_engine.Duration * 1000));
        // The choices are restored from the CURRENT file, so a disc title
        // remembers its own languages as well.
        SaveFileChoices(source);
    }

    private List<PlayerTrack> SyncAudioTracks() =>
        _engine.AudioTracks.Select(t => new PlayerTrack(t.Id, false, t.Language,
            t.Codec, t.Channels, t.Title, false, t.DemuxerId, "")).ToList();

    private List<PlayerTrack> SyncSubtitleTracks() =>
        _engine.SubtitleTracks.Select(t => new PlayerTrack(t.Id, t.IsExternal, t.Language,
            t.Codec, 0, t.Title, t.IsForced, t.DemuxerId, t.ExternalFilename)).ToList();

    private static bool IsTransportStream(MediaSource? source) =>
        source?.IsDisc == true || PlayerTracks.IsTransportStream(source?.CloudPath);

    private static TrackRef? RefOf(List<PlayerTrack> tracks, long id, bool transportStream)
    {
        var idx = tracks.FindIndex(t => t.Id == id);
        // The Describe result is indexed in step with the list, so the track's list index picks
        // its description.
        return idx < 0 ? null : PlayerTracks.Describe(tracks, transportStream)[idx];
    }

    /// <summary>
    /// Remembers the chosen audio and subtitles, with the signature that will
    /// recognise them in any file — the list survives every project version,
    /// and the preferred language catches the rest.
    /// </summary>
    private void SaveFileChoices(MediaSource source)
    {
        var path = source.CloudPath;
        var transport = IsTransportStream(source);

        var audio = SyncAudioTracks();
        var audioRef = RefOf(audio, _engine.SelectedAudioId, transport);
        // A subtitle counts as chosen only when one is selected and shown. Otherwise it is stored
        // as index -1 with no reference.
        var subOn = _engine.SelectedSubtitleId >= 0 && _engine.SubtitlesVisible;
        var subTracks = SyncSubtitleTracks();
        var subRef = subOn ? RefOf(subTracks, _engine.SelectedSubtitleId, transport) : null;

        ProgressStore.SaveTracks(path,
            audioIndex: (int)_engine.SelectedAudioId, audioRef: audioRef,
            subtitleIndex: subOn ? (int)_engine.SelectedSubtitleId : -1, subtitleRef: subRef);

        // The old per-path entry loses to the list though, so it cannot be
        // left behind to haunt a changed file list.
        ProgressStore.SetLocalExtra(path, "wtracks", null);

        // Delays are bound to the same signature as the track.
        var delays = ProgressStore.GetAdjustments(path);
        // The stored delays are copied, so the values kept for other tracks of this file survive.
        // Only the current tracks' entries are replaced below.
        var audioDelays = delays == null ? new(StringComparer.Ordinal) :
            new Dictionary<string, long>(delays.AudioDelayMs, StringComparer.Ordinal);
        var textDelays = delays == null ? new(StringComparer.Ordinal) :
            new Dictionary<string, long>(delays.SubtitleDelayMs, StringComparer.Ordinal);
        // Delays are stored in whole milliseconds.
        if (audioRef?.DelayKey is { } aKey)
            audioDelays[aKey] = (long)Math.Round(_engine.AudioDelay * 1000);
        if (subRef?.DelayKey is { } sKey)
            textDelays[sKey] = (long)Math.Round(_engine.SubtitleDelay * 1000);
        ProgressStore.SaveAdjustments(path, audioDelays, textDelays);
    }

    /// <summary>
    /// Brings back the audio and subtitles chosen for this file, before the
    /// player panels are first drawn. The stored track is found again by its
    /// evidence, not by bare id — so it survives changes in the project that
    /// would have shifted the found-position order.
    ///
    /// <paramref name="late"/> repeats it once MKV scanning has listed the
    /// tracks: new title markup used not to have the old track list, so the
    /// first pass often found nothing to match against.
    /// </summary>
    private void RestoreFileChoices(MediaSource source, bool late)
    {
        // A late pass is for tracks still pending; what the user chose by
        // hand in the meantime is not their business.
        if (late && (_userPickedTrack || !KeepsProgress(source) || source.CloudPath != _progressPath)) return;

        var path = source.CloudPath;
        var saved = ProgressStore.Video(path);
        var wanted = ProgressStore.LocalExtra(path, "wtracks") as JsonObject;  // legacy entries
        var transport = IsTransportStream(source);

        // Audio: the list wins; a legacy entry keeps its old matching as the
        // fallback, so a file first played before this version still gets its
        // track back.
        if (saved?.Audio is { } audio)
        {
            if (PlayerTracks.Find(audio.Index, audio.Ref, SyncAudioTracks(), transport) is { } id
                && id != _engine.SelectedAudioId) _engine.SelectAudioTrack(id);
        }
        else if (wanted?.GetString("a") is { Length: > 0 } lang)
        {
            if (MatchTrack(_engine.AudioTracks.Select(t => (t.Id, t.Language, t.Title)), lang)
                is { } id) _engine.SelectAudioTrack(id);
        }

        // An external subtitle file may not be in the list yet at this stage:
        // it is remembered as the list's answer instead, and applied the
        // moment it appears (OnTracksChanged).
        var appliedExternal = false;
        switch (saved?.Subtitle)
        {
            case ProgressStore.SubtitleChoice.Off:
                _engine.SelectSubtitleTrack(-1);
                NoteSubtitleChosen();  // later auto-selection must not pick a track by language
                appliedExternal = true;
                break;
            case ProgressStore.SubtitleChoice.Track track:
                // An external track is matched by its reference alone, since its list position
                // says nothing.
                var id = PlayerTracks.Find(track.Ref?.IsExternal == true ? -1 : track.Index, track.Ref,
                    SyncSubtitleTracks(), transport);
                if (id is { } sid) { ShowSubtitle(sid); appliedExternal = true; }
                else if (track.Ref is { IsExternal: true } ext) _pendingSubtitleRef = ext;
                break;
            default:
                if (wanted?.GetString("s") is { Length: > 0 } wantedSub)
                {
                    if (wantedSub == "off")
                    {
                        _engine.SelectSubtitleTrack(-1);
                        NoteSubtitleChosen();
                        appliedExternal = true;
                    }
                    else if (MatchTrack(_engine.SubtitleTracks.Select(t => (t.Id, t.Language, t.Title)), wantedSub)
                        is { } matchedSub)
                    {
                        ShowSubtitle(matchedSub);
                        appliedExternal = true;
                    }
                }
                break;
        }
        // A late pass that settled the subtitle has nothing left pending.
        if (late && appliedExternal) _pendingSubtitleRef = null;

        RestoreDelays(path);
    }

    /// <summary>
    /// The second chance for a file whose subtitle list arrived after playback
    /// began: first load scanned the MKV and now knows the tracks it was keeping
    /// quiet about. Without this the stored preference waited on tracks that
    /// had been there all along — the reason the language changed only at the
    /// next opening.
    /// </summary>
    private void RestoreFileChoicesAfterScan()
    {
        var source = _source;
        if (source == null) return;
        RestoreFileChoices(source, late: true);
        // The menus were last built with the scan still in progress.
        BuildSubtitleList();
        BuildAudioTrackList();
        RefreshToolBadges();
    }

    /// <summary>Turns a subtitle choice on, the way the user would turn it on.</summary>
    private void ShowSubtitle(long id)
    {
        _engine.SelectSubtitleTrack(id);
        if (!_engine.SubtitlesVisible)
            _engine.ToggleSubtitles();
        NoteSubtitleChosen();
    }

    /// <summary>
    /// Each track keeps its own timing fix; what was set for one is discarded
    /// when another is chosen, with no global offset.
    /// </summary>
    private void RestoreDelays(string path)
    {
        var delays = ProgressStore.GetAdjustments(path);
        var transport = IsTransportStream(_source);
        long audioMs = 0, subMs = 0;
        if (delays != null)
        {
            if (RefOf(SyncAudioTracks(), _engine.SelectedAudioId, transport)?.DelayKey is { } aKey)
                delays.AudioDelayMs.TryGetValue(aKey, out audioMs);
            if (_engine.SelectedSubtitleId >= 0)
            {
                var sub = SyncSubtitleTracks();
                if (RefOf(sub, _engine.SelectedSubtitleId, transport)?.DelayKey is { } sKey)
                    delays.SubtitleDelayMs.TryGetValue(sKey, out subMs);
            }
        }
        // A track with no stored delay gets 0, so an offset set for the previous track is not
        // carried over.
        _engine.AudioDelay = audioMs / 1000.0;
        _engine.ApplyAudioDelay();
        _engine.SubtitleDelay = subMs / 1000.0;
        _engine.ApplySubtitleDelay();
    }

    private void NoteUserPickedAudio()
    {
        _userPickedTrack = true;
        ProgressStore.NoteUserPickedAudio();  // later titles keep this language
    }

    private void NoteUserPickedSubtitle()
    {
        _userPickedTrack = true;
        // A subtitle picked by hand must not be replaced when a pending external file shows up.
        _pendingSubtitleRef = null;
        ProgressStore.NoteUserPickedSubtitle();
    }

    private void OnIncomingProgress(ProgressStore.IncomingPosition position)
    {
        // The core posts this from a worker thread; the window is UI.
        DispatcherQueue.TryEnqueue(() => ConsiderJumpOffer(position));
    }

    private void ConsiderJumpOffer(ProgressStore.IncomingPosition position, double? playheadMs = null)
    {
        if (_closed || !KeepsProgress(_source) || string.IsNullOrEmpty(_progressPath)) return;
        // Positions reported for any other file are ignored.
        if (SyncNames.ItemKey(_progressPath) != position.Key) return;
        // Only shortly after opening: an offer during viewing would appear at
        // any moment, at a time of the other device's choosing
        if (_progressStartedAt is not { } started
            || Environment.TickCount64 - started > JumpOfferWindowMs) return;
        // A position within 60 s of the playhead is not worth offering. For example, 600000 ms
        // against a playhead at 630000 ms shows nothing.
        if (Math.Abs(position.PositionMs - (playheadMs ?? _engine.Position * 1000)) < 60000) return;

        ShowJumpBanner(position);
    }

    private void ShowJumpBanner(ProgressStore.IncomingPosition position)
    {
        // Only one banner exists at a time, and its timer goes with it.
        HideJumpBanner();
        var seconds = position.PositionMs / 1000.0;
        var device = position.DeviceName.Length > 0 ? position.DeviceName : Loc.T("Progress_AnotherDevice");
        var time = PlayerEngine.FormatTime(seconds);
        var text = string.Format(CultureInfo.CurrentCulture, Loc.T("Progress_JumpBanner"), device, time);

        var label = new TextBlock
        {
            Text = text,
            Foreground = new SolidColorBrush(Colors.White),
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var jump = new Button { Content = Loc.T("Progress_Jump"), VerticalAlignment = VerticalAlignment.Center };
        AutomationProperties.SetName(jump, string.Format(CultureInfo.CurrentCulture, Loc.T("Progress_JumpA11y"), time, device));
        // The seek target is captured when the banner is built, not read when it is clicked.
        jump.Click += (_, _) => { _engine.SeekTo(seconds); HideJumpBanner(); };
        var dismiss = new Button
        {
            Content = new FontIcon { Glyph = "\uE711", FontSize = 12 },
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(8),
        };
        AutomationProperties.SetName(dismiss, Loc.T("Progress_Dismiss"));
        dismiss.Click += (_, _) => HideJumpBanner();

        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(label);
        Grid.SetColumn(jump, 1); grid.Children.Add(jump);
        Grid.SetColumn(dismiss, 2); grid.Children.Add(dismiss);

        _jumpBanner = new Border
        {
            Background = new SolidColorBrush(ColorHelper.FromArgb(230, 32, 32, 32)),
            BorderBrush = new SolidColorBrush(ColorHelper.FromArgb(102, 255, 255, 255)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(12, 6, 6, 6),
            HorizontalAlignment = HorizontalAlignment.Left,
            MaxWidth = 560,
            Child = grid,
        };
        // The offer is an announcement, not merely a picture: it names the
        // other place and the position, and leaves the choice to the user
        AutomationProperties.SetName(_jumpBanner, text);
        AutomationProperties.SetLiveSetting(_jumpBanner, AutomationLiveSetting.Polite);
        // The banner goes first in the top bar.
        if (TopBar.Child is StackPanel sp) sp.Children.Insert(0, _jumpBanner);
        ShowControls();
        UpdateChromeHitRegion();
        Announce(text, AutomationNotificationKind.Other,
            AutomationNotificationProcessing.MostRecent, "FenleNo.ProgressJump");

        // A sighted person can glance and dismiss; one who cannot stops here,
        // and the offer must not slip away inside ten seconds. Left standing,
        // it becomes what it is meant to be rather than a visual nicety: not
        // acting on it is a deliberate choice they can make in their own time,
        // by dismissing it or simply ignoring it.
        if (IsScreenReaderRunning()) return;
        _jumpBannerTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
        _jumpBannerTimer.Tick += (_, _) => HideJumpBanner();
        _jumpBannerTimer.Start();
    }

    private void HideJumpBanner()
    {
        _jumpBannerTimer?.Stop();
        _jumpBannerTimer = null;
        if (_jumpBanner == null) return;
        if (TopBar.Child is StackPanel sp) sp.Children.Remove(_jumpBanner);
        _jumpBanner = null;
        // After closing, the hit region is no longer updated.
        if (!_closed) UpdateChromeHitRegion();
    }

    private void StartSeekPreview()
    {
        // The thumbnail state is reset for every file, even one that gets no preview, and slot -1
        // makes the first hover request a frame.
        _seekThumbs.BeginMedia(_source?.Url ?? "");
        _seekPreviewSlot = -1;
        // Disc titles are partial MPLS extracts: sparse sampling that may have
        // no frame over the label.
        var source = _source;
        if (source == null || source.IsDisc || !_engine.HasVideoTrack || _engine.Duration <= 0 || _engine.InDiscMenu) return;
        // The cloud path is sent when there is one; otherwise the URL is used.
        var sendUrl = !string.IsNullOrEmpty(source.CloudPath) ? source.CloudPath : source.Url;
        _seekThumbs.Open(source.Url, sendUrl, _engine.Duration);
    }

    /// <summary>
    /// Drive a preview straight from this window's own pointer events: a control
    /// hosted in the chrome island's window does not hit-test reliably inside it.
    /// </summary>
    internal void SeekPreview_PointerMoved(double screenX, double screenY)
    {
        if (_engine.Duration <= 0 || !_controlsVisible)
        {
            HideSeekPreview();
            return;
        }
        var screen = ScrubberScreenRect();
        // A right edge at or before the left edge means there is no usable bar.
        if (screen is not { } s || s.Width <= s.X) { HideSeekPreview(); return; }
        // The tuple's Width and Height hold the right and bottom screen edges, not sizes. There
        // are 20 px of vertical slack above and below the bar, and while scrubbing the preview
        // keeps following a pointer that has left the bar.
        if ((screenX < s.X || screenX > s.Width || screenY < s.Y - 20 || screenY > s.Height + 20) && !_scrubbing)
        {
            HideSeekPreview();
            return;
        }

        var scale = ChromeScale;
        // Physical pixels are divided by the chrome scale to get layout units, and the result is
        // clamped so the ratio stays within 0..1. For example, with the bar at x=100, scale 1.5
        // and the cursor at 400, the pointer is at 200; on a 400-wide bar that gives ratio 0.5, so
        // 1800 s of a 3600 s file.
        var pointer = Math.Clamp((screenX - s.X) / scale, 0, ScrubberArea.ActualWidth);
        var ratio = ScrubberArea.ActualWidth > 0 ? pointer / ScrubberArea.ActualWidth : 0;
        ShowSeekPreview(ratio * _engine.Duration, pointer, ScrubberArea.ActualWidth);
    }

    /// <summary>The scrubber's extent in screen physical pixels; null when it is not laid out.</summary>
    private (double X, double Y, double Width, double Height)? ScrubberScreenRect()
    {
        var hwnd = _chromeIsland?.Handle ?? IntPtr.Zero;
        if (hwnd == IntPtr.Zero || ScrubberArea.ActualWidth <= 0) return null;
        if (!GetWindowRect(hwnd, out var window)) return null;
        try
        {
            var origin = ScrubberArea.TransformToVisual(_chromeUi).TransformPoint(new Windows.Foundation.Point(0, 0));
            var scale = ChromeScale;
            return (window.left + origin.X * scale,
                    window.top + origin.Y * scale,
                    window.left + (origin.X + ScrubberArea.ActualWidth) * scale,
                    window.top + (origin.Y + ScrubberArea.ActualHeight) * scale);
        }
        catch (Exception)
        {
            // The chrome may be mid-teardown; hiding the preview is all a failed
            // layout read should cost.
            return null;
        }
    }

    private void StartSeekPreviewPolling()
    {
        // The timer is created once and restarted on later calls.
        if (_seekPreviewPoll == null)
        {
            _seekPreviewPoll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
            _seekPreviewPoll.Tick += (_, _) => PollSeekPreviewPointer();
        }
        _seekPreviewPoll.Start();
    }

    private void StopSeekPreviewPolling()
    {
        _seekPreviewPoll?.Stop();
    }

    private void PollSeekPreviewPointer()
    {
        if (!_controlsVisible || _engine.Duration <= 0)
        {
            HideSeekPreview();
            return;
        }
        if (!GetCursorPos(out var cursor)) return;

        // No pointer event arrives while the button is held: keep following the cursor.
        if (_scrubbing) FollowScrub(cursor.X);
        // While scrubbing this also keeps the preview moving, since pointer events stop.
        SeekPreview_PointerMoved(cursor.X, cursor.Y);
    }

    private void ShowSeekPreview(double time, double pointerX, double barWidth)
    {
        SeekPreviewTime.Text = PlayerEngine.FormatTime(time);
        SeekPreview.Visibility = Visibility.Visible;

        var width = SeekPreview.ActualWidth > 0 ? SeekPreview.ActualWidth : SeekPreviewImage.Width;
        // The preview is centred on the pointer but kept inside the bar. For example, with the
        // pointer at 10 and a width of 160, the offset is clamped to 0.
        SeekPreviewOffset.X = Math.Clamp(pointerX - width / 2, 0, Math.Max(0, barWidth - width));
        var height = SeekPreview.ActualHeight > 0 ? SeekPreview.ActualHeight : 130;
        // A negative top margin lifts the preview above the scrubber with a 10-unit gap. The 130
        // fallback covers the time before its first layout.
        SeekPreview.Margin = new Thickness(0, -(height + 10), 0, 0);

        // The ready per-file index serves it locally; until then the scrub carries on without one.
        if (!_seekThumbs.IsAvailable)
        {
            // Without an index the time label still shows, with no frame and no spinner.
            SetSeekPreviewFrame(null, false);
            return;
        }

        var slot = _seekThumbs.SlotFor(time);
        // Times inside the same slot share one thumbnail, so no new request is made.
        if (slot == _seekPreviewSlot) return;
        _seekPreviewSlot = slot;
        SetSeekPreviewFrame(null, true);
        // Cancelling the previous request means only the latest slot's load can set the frame.
        _seekPreviewCts?.Cancel();
        _seekPreviewCts?.Dispose();
        var cts = _seekPreviewCts = new CancellationTokenSource();
        _ = LoadSeekPreviewAsync(time, slot, cts.Token);
    }

    private async Task LoadSeekPreviewAsync(double time, int slot, CancellationToken ct)
    {
        var image = await _seekThumbs.RequestAsync(time, ct);
        if (ct.IsCancellationRequested) return;
        // A result that arrives after the pointer moved to another slot, or after the preview was
        // hidden, is dropped.
        if (_seekPreviewSlot != slot || SeekPreview.Visibility != Visibility.Visible) return;
        SetSeekPreviewFrame(image, false);
    }

    private void SetSeekPreviewFrame(Microsoft.UI.Xaml.Media.Imaging.BitmapImage? image, bool loading)
    {
        SeekPreviewImage.Source = image;
        SeekPreviewSpinner.IsActive = loading;
        SeekPreviewSpinner.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        // A frame only appears once there is a picture for it: an empty backing
        // behind a spinner read as an unfinished picture, not as loading.
        SeekPreviewFrame.Visibility = image != null || loading ? Visibility.Visible : Visibility.Collapsed;

        if (image == null) return;
        if (image.PixelWidth > 0) ApplySeekPreviewAspect(image);
        else image.ImageOpened += (_, _) => ApplySeekPreviewAspect(image);
    }

    private void ApplySeekPreviewAspect(Microsoft.UI.Xaml.Media.Imaging.BitmapImage image)
    {
        // This can run from ImageOpened after another image has replaced the source, so only the
        // current one may resize.
        if (image.PixelWidth <= 0 || SeekPreviewImage.Source != image) return;
        // The height follows the picture's aspect within 60..160. For example, a 1920x1080 frame
        // at width 160 gives 90.
        SeekPreviewImage.Height = Math.Clamp(
            SeekPreviewImage.Width * image.PixelHeight / image.PixelWidth,
            60, 160);
    }

}
