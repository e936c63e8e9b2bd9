using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Models;
using FenleNo.Core.Native;
using FenleNo.Core.Services;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32.SafeHandles;
using Windows.Graphics;
using Windows.Storage.Streams;

namespace FenleNo.Media;

/// <summary>
/// The video player. A WinUI window whose client area carries the auto-hiding
/// controls; the video itself is drawn into a child host window laid out behind them.
/// </summary>
public sealed partial class PlayerWindow : Window
{
    // Decorates a flat tool button with its indicator bar and count badge, without editing
    // the XAML.
    private static ToolChrome Decorate(ContentControl button)
    {
        var icon = button.Content as FrameworkElement;
        // The icon is detached before it is added to the new grid, because an element can have
        // only one parent.
        button.Content = null;

        var count = new TextBlock { Style = (Style)Application.Current.Resources["MediaCountBadgeTextStyle"] };
        var badge = new Border
        {
            Style = (Style)Application.Current.Resources["MediaCountBadgeStyle"],
            Visibility = Visibility.Collapsed,
            Child = count
        };
        var bar = new Border
        {
            Height = 2,
            Margin = new Thickness(5, 0, 5, -5),
            CornerRadius = new CornerRadius(1),
            Opacity = 0,
            VerticalAlignment = VerticalAlignment.Bottom,
            Background = (Brush)Application.Current.Resources["MediaToolAccentBrush"]
        };

        var layer = new Grid();
        if (icon != null)
        {
            layer.Children.Add(icon);
        }
        layer.Children.Add(badge);
        layer.Children.Add(bar);
        button.Content = layer;

        return new ToolChrome(badge, count, bar);
    }

    private void SetToolBadge(ButtonBase tool, int count)
    {
        if (!_tools.TryGetValue(tool, out var chrome))
        {
            return;
        }
        // The badge shows at most two digits plus a sign, so any count over 99 reads "99+".
        chrome.Count.Text = count > 99 ? "99+" : count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        // A count of 0 or 1 hides the badge; it appears only when there is more than one item.
        chrome.Badge.Visibility = count > 1 ? Visibility.Visible : Visibility.Collapsed;
        RefreshToolName(tool);
    }

    private void SetToolActive(ButtonBase tool, bool active, string state = null)
    {
        if (!_tools.TryGetValue(tool, out var chrome))
        {
            return;
        }
        chrome.Bar.Opacity = active ? 1 : 0;
        tool.Background = active ? (Brush)Application.Current.Resources["MediaToolActiveBrush"] : null;
        // An inactive tool drops its state text, so its accessible name falls back to the bare
        // label.
        _toolStates[tool] = active ? state : null;
        RefreshToolName(tool);
    }

    private void RefreshToolName(FrameworkElement tool)
    {
        // Only tools that have a registered label get a name; any other tool keeps the name it
        // already has.
        if (!_toolLabels.TryGetValue(tool, out var label))
        {
            return;
        }
        var parts = new List<string> { label };
        // The count is part of the name only while the badge is visible, so what a screen reader
        // announces matches what is shown.
        if (tool is ButtonBase b && _tools.TryGetValue(b, out var badge) && badge.Badge.Visibility == Visibility.Visible)
        {
            parts.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Loc.T("Media_CountAvailable"), badge.Count.Text));
        }
        var state = _toolStates.GetValueOrDefault(tool);
        if (!string.IsNullOrEmpty(state))
        {
            parts.Add(state);
        }
        var name = string.Join(", ", parts);
        // The same text is used as both the automation name and the tooltip, so the two always
        // agree.
        AutomationProperties.SetName(tool, name);
        ToolTipService.SetToolTip(tool, name);
    }

    public async Task OpenAsync(FileItem file, IReadOnlyList<FileItem> siblings)
    {
        // Cancelling the earlier token makes every await in an open still running return early, so
        // only the newest OpenAsync gets to reach Start.
        _openCts?.Cancel();
        _openCts = new CancellationTokenSource();
        var ct = _openCts.Token;
        _openingTrackPath = null;
        _resumeConsidered = false;
        _discResumeAsked = false;
        ResetLyricsSession();

        ErrorPanel.Visibility = Visibility.Collapsed;
        ShowBuffering(true);

        // Pull a freshly written progress record before resolving the position it feeds.
        await Core.ProgressSync.ProgressSyncService.AwaitFreshReadAsync(file.Path);
        // A newer OpenAsync may have started while this one waited; once its token is cancelled
        // this open stops here and changes nothing more.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        var (source, error) = await _resolver.ResolveAsync(file, siblings, ct);
        if (ct.IsCancellationRequested)
        {
            return;
        }
        if (source == null)
        {
            ShowError(error ?? Loc.T("Media_ErrorLoadFailed"));
            return;
        }
        if (source.Kind == MediaSourceKind.BlurayDisc && !await OpenDiscAsync(source, ct))
        {
            return;
        }

        var (startInDiscMenu, discResume) = await AskDiscPlayModeAsync(source);
        if (ct.IsCancellationRequested)
        {
            return;
        }
        _pendingDiscResume = discResume;

        // Sibling files in the folder give the previous / next file buttons.
        _queue = source.Siblings.ToList();
        _queueIndex = source.SiblingIndex;
        _queueTitles = source.PlaylistTitles;
        PlayerPreferences.OnPlaylistScope(_queue.Select(f => f.Path).ToList());

        Start(source, startInDiscMenu);
    }

    /// <summary>Reads and validates the disc. The caller has already set the buffering
    /// overlay. False means the open was abandoned — an error was shown, or the
    /// player moved on to another file.</summary>
    private async Task<bool> OpenDiscAsync(MediaSource source, CancellationToken ct)
    {
        // Drop a disc left open by a previous file before the new scan.
        _disc?.Dispose();
        _disc = null;

        // The disc scan runs on a pool thread. The token only stops the task from starting; a scan
        // already running is not interrupted, so its result is disposed if the open was cancelled
        // meanwhile.
        var disc = await System.Threading.Tasks.Task.Run(() =>
            BlurayDisc.Open(source.Url, false, true, source.DiscFolder), ct);
        if (ct.IsCancellationRequested)
        {
            disc?.Dispose();
            return false;
        }
        if (disc == null)
        {
            // A local path is handed to the player as it is.
            if (source.IsLocalPath)
            {
                return true;
            }
            ShowError(Loc.T("Media_ErrorBlurayUnreadable"));
            return false;
        }
        var summary = disc.Summary;
        // A disc that is encrypted and not handled is rejected here, before it can become _disc.
        if (summary is { Encrypted: true, EncryptionHandled: false })
        {
            disc.Dispose();
            ShowError(Loc.T("Media_ErrorBlurayEncrypted"));
            return false;
        }
        _disc = disc;
        return true;
    }

    private void Start(MediaSource source, bool startInDiscMenu = false)
    {
        // Until the window's content is ready there is no host to draw into; the source and its
        // disc-menu flag are parked in _pendingSource and _pendingDiscMenu, and the method stops
        // here.
        if (!_contentReady)
        {
            _pendingSource = source;
            _pendingDiscMenu = startInDiscMenu;
            return;
        }

        ResetMediaClientState(source);

        // Hand the title's recorded position to the resume baseline (whole milliseconds),
        // unless a restart already carries one.
        if (_resumeAfterRestart == null
            && source.ResumePositionMs is { } resumeMs and > 1000)
        {
            _resumeAfterRestart = (resumeMs / 1000.0, false);
        }

        var previous = _source;
        if (previous != null && previous.CloudPath != source.CloudPath)
        {
            // A finished file saves its progress before the next one opens.
            LeaveFileProgress();
        }
        // The sync stamp is taken only when the path differs from the one whose progress is being
        // tracked, so a restart of the same file keeps its original open stamp.
        if (source.CloudPath != _progressPath)
        {
            _syncOpenStamp = SyncStampOf(source);
        }

        // The engine and the old host window are torn down before the new host is created, so a
        // new host never shares the screen with the old one.
        _engine.Dispose();
        _host?.Dispose();
        _host = null;
        UpdatePlayerShape();

        // New media starts a new playlist window.
        _queueBase = _queueIndex;
        _queuedThrough = _queueIndex;
        _queuedSources.Clear();
        _queuedSources[_queueIndex] = source;
        _lastPlaylistPosition = 0;
        _live.AttachMedia(source);

        ApplyTrackPresentation(source);

        var hwnd = IntPtr.Zero;
        var audioOnly = source.IsAudioOnly;
        ApplyAudioChrome(audioOnly);
        if (!audioOnly)
        {
            GetWindowRect(_chrome.Hwnd, out var rect);
            _host = new MpvVideoHost(_chrome.Hwnd, rect.left, rect.top,
                rect.right - rect.left, rect.bottom - rect.top);
            // A brand-new host window: the LayoutHost guard must not skip it.
            _hostBounds = (-1, -1, -1, -1);
            _hostShown = true;
            // Host input is marshalled to the UI thread.
            _host.PointerMoved += (_, point) => DispatcherQueue.TryEnqueue(() =>
            {
                var realMove = PointerReallyMoved();
                if (realMove)
                {
                    SetCursorHidden(false);
                }
                // A move counts only if PointerReallyMoved says so. Controls stay hidden until
                // _revealSuppressedUntil has passed, even when the cursor comes back.
                if (realMove && Environment.TickCount64 >= _revealSuppressedUntil)
                {
                    ShowControls();
                }
                if (DiscOwnsScreen)
                {
                    _engine.MenuPointerMoved(point.X, point.Y);
                }
            });
            _host.Clicked += (_, point) => DispatcherQueue.TryEnqueue(() =>
            {
                if (DiscOwnsScreen)
                {
                    _engine.MenuPointerPressed(point.X, point.Y);
                    return;
                }
                ToggleControls();
            });
            _host.DragStarted += (_, _) => DispatcherQueue.TryEnqueue(() =>
            {
                if (!DiscOwnsScreen)
                {
                    ToggleControls();
                }
            });
            _host.DoubleClicked += (_, _) => DispatcherQueue.TryEnqueue(() =>
            {
                // A disc menu owns the input outright; the double-click still toggles fullscreen
                if (DiscOwnsScreen)
                {
                    ToggleFullscreen();
                    return;
                }
                ToggleControls();
                ToggleFullscreen();
            });
            _host.WheelChanged += (_, notches) => DispatcherQueue.TryEnqueue(() =>
            {
                // Each wheel notch changes the volume by 5. For example, a volume of 40 turned by
                // -2 notches becomes 30.
                _engine.SetVolume(_engine.Volume + notches * 5);
                SayVolume();
            });
            hwnd = _host.Handle;
        }

        // A failed start leaves an error panel and returns before the buffering, layout and
        // disc-menu steps that follow.
        try
        {
            _engine.Start(source, hwnd,
                source.Kind == MediaSourceKind.BlurayDisc ? _disc : null, startInDiscMenu);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
            return;
        }

        ShowBuffering(true);
        LayoutHost();
        RestartHideTimer();
        if (startInDiscMenu)
        {
            EnterDiscMenu();
        }
        if (source.IsDisc)
        {
            BuildDiscTitles();
        }
    }

    private void ClearArtwork()
    {
        CoverArt.Source = null;
        CoverArt.Visibility = Visibility.Collapsed;
        CoverArtBackdrop.Source = null;
        CoverArtBackdrop.Opacity = 0;
        AudioPlaceholderIcon.Visibility = Visibility.Visible;
        SetLyricsArtwork(null);
    }

    private void ApplyTrackPresentation(MediaSource source)
    {
        _source = source;
        _openingTrackPath ??= source.CloudPath;
        Title = source.Title; // the window's own title
        TitleText.Text = source.Title;
        AudioTitleText.Text = source.Title;
        RefreshMediaControls();
        ClearArtwork();
        AudioBadgeRow.Children.Clear();
        var audio = source.IsAudioOnly;
        AudioBackdrop.Visibility = audio ? Visibility.Visible : Visibility.Collapsed;
        AudioLayout.Visibility = audio ? Visibility.Visible : Visibility.Collapsed;
        DiscTitlesButton.Visibility = source.IsDisc ? Visibility.Visible : Visibility.Collapsed;
        RefreshDiscMenuButton();
        RefreshCodecBadges();
        RefreshSubtitleLine();
        UpdateIdleSleepKeep();
        RefreshLyricsSong(false);
    }

    /// <summary>
    /// Keeps the system awake while the player is actually playing: video also keeps
    /// the display on, audio only keeps the system from sleeping.
    /// </summary>
    private void UpdateIdleSleepKeep()
    {
        // A hold is wanted only while media is actually playing in an open window: not closed,
        // engine alive, not paused and not ended.
        IdleSleepKeeper.Hold? wanted = !_closed && _engine.IsAlive && !_engine.IsPaused
            && !_engine.HasEnded && _source is not null
            ? (_source.IsAudioOnly ? IdleSleepKeeper.Hold.SystemOnly : IdleSleepKeeper.Hold.SystemAndDisplay)
            : null;
        // Acquire and Release calls stay paired because nothing changes when the wanted hold is
        // the same as the one already held; otherwise the old hold is released before the new one
        // is taken.
        if (wanted == _idleSleepHold)
        {
            return;
        }
        if (_idleSleepHold is { } old)
        {
            IdleSleepKeeper.Instance.Release(old);
        }
        _idleSleepHold = wanted;
        if (wanted is { } now)
        {
            IdleSleepKeeper.Instance.Acquire(now);
        }
        if (_screenSaverGuard is { } guard)
        {
            guard.Active = wanted == IdleSleepKeeper.Hold.SystemAndDisplay;
        }
    }

    /// <summary>
    /// Is the display this player is on showing HDR right now. False on any uncertainty.
    /// </summary>
    private bool DisplayShowsHdr()
    {
        if (_closed)
        {
            return false;
        }
        var hwnd = _chrome.Hwnd;
        if (hwnd == IntPtr.Zero)
        {
            return false;
        }
        var target = DisplayHdr.FindForWindow(hwnd);
        return target is { } t && DisplayHdr.Query(t).Enabled;
    }

    /// <summary>
    /// HDR passthrough is on exactly when the display is showing HDR.
    /// </summary>
    private void SyncHdrPassthrough()
    {
        // A display switch is still pending, and that switch sets the passthrough itself, so this
        // call leaves it alone.
        if (_displayMatchPending != null)
        {
            return;
        }
        _engine.SetHdrPassthrough(DisplayShowsHdr(), false);
    }

    /// <summary>
    /// Compares what the playing video wants from the display (HDR, refresh rate) with
    /// what this player asked for last time, and schedules or releases a display switch.
    /// </summary>
    private void UpdateDisplayMatch(DisplayAsk ask = DisplayAsk.Automatic)
    {
        bool fullscreenVideo = !_closed && _source is { IsAudioOnly: false } && _chrome.IsFullscreen;
        bool knows = _engine.VideoParamsKnown && _engine.PictureFps > 0;

        // Video parameters not known yet while a request stands: leave it alone.
        if (fullscreenVideo && !knows && (_displayHdrWanted || _displayFpsWanted > 0))
        {
            return;
        }

        bool hdrWanted = fullscreenVideo
            && _engine.VideoIsHdr && PlayerPreferences.MatchDisplayHdr;
        double fpsWanted = fullscreenVideo && PlayerPreferences.MatchDisplayRate
            ? _engine.PictureFps : 0;
        string device = fullscreenVideo ? DisplayMode.DeviceForWindow(_chrome.Hwnd) : "";

        // When the display this player chose has gone, or the window has left it, nothing is
        // decided while the displays are unsettled. OnDisplaysSettled re-evaluates once they
        // settle.
        if (ask == DisplayAsk.Automatic && !_closed
            && _displayDeviceWanted.Length > 0)
        {
            bool leftChosenDisplay = !fullscreenVideo || device != _displayDeviceWanted;
            if (leftChosenDisplay && MovedByDesktopChange())
            {
                return;
            }
        }

        // The same wants on the same display are the standing answer.
        if (hdrWanted == _displayHdrWanted
            && Math.Abs(fpsWanted - _displayFpsWanted) < 0.01
            && device == _displayDeviceWanted)
        {
            SyncHdrPassthrough();
            return;
        }
        _displayHdrWanted = hdrWanted;
        _displayFpsWanted = fpsWanted;
        _displayDeviceWanted = device;

        // Nothing asked for: release whatever switch this player made earlier.
        if (!hdrWanted && fpsWanted <= 0)
        {
            _displayMatchPending?.Cancel();
            _displayMatchPending = null;
            _displayHdrHeld = false;
            DisplayMatch.Release(this);
            _engine.SetHdrPassthrough(DisplayShowsHdr(), false);
            ResumeFromDisplayHold();
            return;
        }

        ScheduleDisplayMatch();
    }

    /// <summary>Runs a pending display request in the background after a settle wait.</summary>
    private void ScheduleDisplayMatch()
    {
        _displayMatchPending?.Cancel();
        var pending = new CancellationTokenSource();
        _displayMatchPending = pending;
        bool wantHdr = _displayHdrWanted;
        double wantFps = _displayFpsWanted;
        var hwnd = _chrome.Hwnd;
        // When a frame rate is wanted the wait is DisplayMatchSettle; when only HDR is wanted it
        // is DisplayMatchFpsWait.
        TimeSpan wait = wantFps > 0 ? DisplayMatchSettle : DisplayMatchFpsWait;

        System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                if (wait > TimeSpan.Zero)
                {
                    await System.Threading.Tasks.Task.Delay(wait, pending.Token);
                }
                // The device is read after the wait, so a display change during the settle time is
                // followed.
                var device = _displayDeviceWanted;
                var placement = await CaptureWindowPlacementAsync(pending.Token);
                await ScheduleDisplayMatch(wantFps, wantHdr, device, hwnd, placement, pending.Token);
            }
            catch (OperationCanceledException)
            {
            }
        });
    }

    /// <summary>
    /// Switches <paramref name="device"/> to the wanted rate and HDR with playback paused, keeps the
    /// window on its display while the mode settles, then resumes. Runs off the UI thread.
    /// </summary>
    private async Task ScheduleDisplayMatch(double fps, bool hdr, string device, IntPtr hwnd,
        Windows.Graphics.RectInt32? placement, CancellationToken token)
    {
        bool paused = await PauseForDisplayChangeAsync(token);
        token.ThrowIfCancellationRequested();
        SettleWindowMoves(DisplayChangeSettle);
        bool held = DisplayMatch.Match(this, device, fps, hdr);
        DispatcherQueue.TryEnqueue(() =>
        {
            // Only the newest request clears the pending mark and sets the passthrough. A match
            // that finished after its request was dropped gives the display back if nothing
            // wants it now.
            if (_closed)
            {
                DisplayMatch.Release(this);
                return;
            }
            if (_displayMatchPending?.Token != token)
            {
                new DisplayMatchRequest { owner = this }.ReleaseIfIdle();
                return;
            }
            _displayMatchPending = null;
            _displayHdrHeld = held && hdr;
            _engine.SetHdrPassthrough(DisplayShowsHdr(), true);
        });
        if (held)
        {
            await RestoreWindowPlacementAsync(placement, device, hwnd, token);
            GuardWindowPlacement(placement, device, hwnd, token);
        }
        if (paused) await ResumeAfterDisplayChangeAsync(token);
    }

    /// <summary>True when the display this player chose is unplugged or the desktop's
    /// displays have not settled yet.</summary>
    private bool MovedByDesktopChange()
    {
        if (_displayDeviceWanted.Length == 0)
        {
            return false;
        }
        if (!DisplayMode.IsAttached(_displayDeviceWanted))
        {
            return true;
        }
        return DisplayMatch.DisplaysUnsettled();
    }

    /// <summary>
    /// The desktop's displays settled: follow the held display back, or re-evaluate the
    /// request when that display is gone.
    /// </summary>
    private void OnDisplaysSettled()
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_closed || _displayDeviceWanted.Length == 0)
            {
                return;
            }
            var held = _displayDeviceWanted;
            if (!DisplayMode.IsAttached(held))
            {
                SetFullscreen(_chrome.IsFullscreen, false);
                UpdateDisplayMatch(DisplayAsk.DesktopSettled);
                return;
            }
            if (DisplayMode.DeviceForWindow(_chrome.Hwnd) != held || !_chrome.IsFullscreen)
            {
                ReturnToHeldDisplay(held);
            }
            if (DisplayMatch.LostRate(this))
            {
                ScheduleDisplayMatch();
            }
            else
            {
                SyncHdrPassthrough();
            }
        });
    }

    /// <summary>Marks window moves as settling for the given time from now.</summary>
    private void SettleWindowMoves(TimeSpan window)
    {
        // The deadline is stored as ticks with a volatile write, because background tasks set it
        // while other code reads it.
        System.Threading.Volatile.Write(ref _displaySettlingUntil, DateTime.UtcNow.Add(window).Ticks);
    }

    /// <summary>Where the window is right now, or null when it is fullscreen, closed or
    /// could not be asked.</summary>
    private async Task<Windows.Graphics.RectInt32?> CaptureWindowPlacementAsync(
        CancellationToken token)
    {
        // AppWindow is read on the UI thread. The background caller waits for the result, and
        // cancelling the wait returns null.
        var captured = new System.Threading.Tasks.TaskCompletionSource<Windows.Graphics.RectInt32?>();
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_closed || _chrome.IsFullscreen || _chrome.AppWindow is not { } appWindow)
            {
                captured.TrySetResult(null);
                return;
            }
            var position = appWindow.Position;
            var size = appWindow.Size;
            captured.TrySetResult(new Windows.Graphics.RectInt32(
                position.X, position.Y, size.Width, size.Height));
        });
        try
        {
            return await captured.Task.WaitAsync(token);
        }
        catch (OperationCanceledException)
        {
            return null;
        }
    }

    /// <summary>Puts the window back where it was if a mode switch moved it to
    /// another display.</summary>
    private async Task RestoreWindowPlacementAsync(
        Windows.Graphics.RectInt32? placement, string device, IntPtr hwnd,
        CancellationToken token)
    {
        if (placement is not { } bounds || device.Length == 0)
        {
            return;
        }
        // The wait gives the mode change time to move the window before checking whether it is
        // still on its display.
        await System.Threading.Tasks.Task.Delay(
            TimeSpan.FromMilliseconds(RevealSuppressionMs), token);
        if (DisplayMode.DeviceForWindow(hwnd) == device)
        {
            SettleWindowMoves(DisplayChangeGrace);
            return;
        }
        MediaLog.Write($"[display] the mode change moved the window off {device} — putting it back");
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_closed && !_chrome.IsFullscreen && _chrome.AppWindow is not null)
            {
                _chrome.AppWindow.MoveAndResize(bounds);
            }
        });
        // And hold it there while the mode change's own movement settles
        await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(300), token);
        SettleWindowMoves(DisplayChangeGrace);
    }

    /// <summary>
    /// A mode change can keep moving the window after it was put back; for a few
    /// seconds the window is returned to its display each time it leaves it.
    /// </summary>
    private void GuardWindowPlacement(
        Windows.Graphics.RectInt32? placement, string device, IntPtr hwnd,
        CancellationToken token)
    {
        if (placement is not { } bounds || device.Length == 0)
        {
            return;
        }

        System.Threading.Tasks.Task.Run(async () =>
        {
            try
            {
                DateTime until = DateTime.UtcNow + DisplayChangeGrace
                    + TimeSpan.FromSeconds(1);
                // For DisplayChangeGrace plus one second, the display is checked every 300 ms, and
                // the window is moved back whenever it is on another one.
                while (DateTime.UtcNow < until && !token.IsCancellationRequested)
                {
                    await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(300), token);
                    if (DisplayMode.DeviceForWindow(hwnd) == device)
                    {
                        continue;
                    }
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        if (!_closed && !_chrome.IsFullscreen && _chrome.AppWindow is not null)
                        {
                            _chrome.AppWindow.MoveAndResize(bounds);
                        }
                    });
                }
                SettleWindowMoves(DisplayChangeGrace);
            }
            catch (OperationCanceledException)
            {
            }
        });
    }

    /// <summary>Pauses playback while the display mode changes. False when the player
    /// is closed or was already paused by the user.</summary>
    private async Task<bool> PauseForDisplayChangeAsync(CancellationToken token)
    {
        var resume = new System.Threading.Tasks.TaskCompletionSource<bool>();
        DispatcherQueue.TryEnqueue(() =>
        {
            if (_closed)
            {
                resume.TrySetResult(false);
                return;
            }
            // A hold already in place counts as paused by this player, so a second switch resumes
            // it too.
            if (_displayHoldPaused)
            {
                resume.TrySetResult(true);
                return;
            }
            // A video the user had already paused is left paused; returning false tells the caller
            // not to resume it afterwards.
            if (_engine.IsPaused)
            {
                resume.TrySetResult(false);
                return;
            }
            _engine.Pause();
            _displayHoldPaused = true;
            resume.TrySetResult(true);
        });
        if (!await resume.Task.WaitAsync(token))
        {
            return false;
        }
        // The short delay lets the pause take effect before the display mode changes.
        await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(250), token);
        return true;
    }

    private async Task ResumeAfterDisplayChangeAsync(CancellationToken token)
    {
        // Playback resumes 1.2 s after the change, once the display has had time to come back.
        await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(1200), token);
        DispatcherQueue.TryEnqueue(() => ResumeFromDisplayHold());
    }

    private void ResumeFromDisplayHold()
    {
        // Only a pause made by this player for a display change is resumed here; a pause made by
        // the user is kept.
        if (_closed || !_displayHoldPaused)
        {
            return;
        }
        _displayHoldPaused = false;
        _engine.Play();
    }

    private async Task ResumeFromDisplayHoldAsync(CancellationToken token)
    {
        var done = new System.Threading.Tasks.TaskCompletionSource<bool>();
        DispatcherQueue.TryEnqueue(() =>
        {
            ResumeFromDisplayHold();
            done.TrySetResult(true);
        });
        await done.Task.WaitAsync(token);
    }

    /// <summary>Entry for a source that was already resolved elsewhere.</summary>
    internal async void StartResolved(MediaSource source)
    {
        // This path uses no cancellation token, so a disc open started here always runs to its
        // end.
        if (source.Kind == MediaSourceKind.BlurayDisc
            && !await OpenDiscAsync(source, CancellationToken.None))
        {
            return;
        }
        var (mode, resume) = await AskDiscPlayModeAsync(source);
        _pendingDiscResume = resume;
        Start(source, mode);
    }

    /// <summary>
    /// Plays a list of already resolved sources, so the player's own next / previous
    /// buttons work across them.
    /// </summary>
    internal void StartResolvedQueue(IReadOnlyList<MediaSource> sources, int startIndex = 0)
    {
        if (sources.Count == 0)
        {
            return;
        }
        _localQueue = sources.ToList();
        // The start index is clamped into the list's range. For example, index 7 in a list of 3
        // sources starts at index 2.
        _queueIndex = Math.Clamp(startIndex, 0, sources.Count - 1);
        Start(sources[_queueIndex]);
    }

    private static string FolderLabel(string path)
    {
        var slash = path.LastIndexOf('/');
        // A slash at position 0 or no slash at all returns the whole path, so "/a" stays "/a"
        // while "x/y/z" becomes "x/y".
        return slash > 0 ? path.Substring(0, slash) : path;
    }

    // ---- Win32: window and cursor geometry, the mouse buttons, the window's DPI.

    private const int SmSwapButton = 23;
    private const int VkLButton = 0x01;
    private const int VkRButton = 0x02;

    [StructLayout(LayoutKind.Sequential)]
    private struct Win32Rect { public int left, top, right, bottom; }

    [StructLayout(LayoutKind.Sequential)]
    private struct Win32Point { public int X, Y; }

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint hwnd, out Win32Rect rect);

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out Win32Point point);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int key);

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    [DllImport("user32.dll")]
    private static extern int ShowCursor(bool show);

    /// <summary>Physical pixels per layout pixel on the window's display.</summary>
    private double ChromeScale => _chrome.Hwnd != 0 && GetDpiForWindow(_chrome.Hwnd) is var dpi and > 0 ? dpi / 96.0 : 1.0;
}
