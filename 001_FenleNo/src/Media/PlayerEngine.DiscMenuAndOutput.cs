using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;

namespace FenleNo.Media;


/// <summary>
/// The player's brain: owns mpv, maps its state onto observable properties,
/// turns UI intents into commands. Callbacks arriving off the UI thread hop
/// to the dispatcher queue before they touch any state.
/// </summary>
public sealed partial class PlayerEngine : ObservableObject, IDisposable
{
    /// <summary>
    /// Leave the disc menu: the session's handlers come off first so nothing it has
    /// queued lands afterwards, then the session is disposed on a task and the
    /// engine reverts to ordinary playback buffering.
    /// </summary>
    public void LeaveDiscMenu()
    {
        // Read the session into a local and clear the field before anything else, so a callback
        // that re-enters sees no session and a second call returns at once.
        BlurayMenuSession? menu = _menu;
        if (menu == null) return;
        _menu = null;
        // Take the handlers off before the dispose: a segment the menu loaded after
        // leaving would otherwise flip InDiscMenu true again.
        menu.OverlayChanged -= OnMenuOverlay;
        menu.SegmentStarted -= OnMenuSegment;
        menu.StateChanged -= OnMenuState;
        menu.FeatureStarted -= OnMenuFeature;
        menu.FeatureEnded -= OnMenuFeatureEnded;
        menu.TracksChanged -= OnMenuTracks;
        menu.RefreshRefused -= OnDiscRefreshRefused;
        menu.Failed -= OnMenuFailed;
        // Disposal runs off the calling thread, so tearing the session down never stalls the UI;
        // nothing reads the session after this line.
        _ = Task.Run(menu.Dispose);
        // Only the plane the menu owned.
        _overlay?.Hide();
        InDiscMenu = false;
        MenuFeatureActive = false;
        MenuFeatureIsMini = false;
        MenuState = null;
        StopMenuFeatureProbe();
        _igVisible = false;
        _menuFeatureIgUnconfirmed = false;
        _menuFeatureIgScenery = false;
        _menuFeatureProbesLeft = 0;
        RecomputeMenuInteraction();
        _segmentStarts.Clear();
        _featureWatchdog = 0;
        _menuSeekInFlight = false;
        _pendingMenuSeek = null;
        // Back to ordinary buffering: a 20-second, 256 MiB window instead of the tighter windows
        // the menu and its feature set.
        _mpv?.SetString("keep-open", "yes");
        _mpv?.SetString("demuxer-readahead-secs", "20");
        _mpv?.SetString("demuxer-max-bytes", "256MiB");
    }

    /// <summary>
    /// Present — or clear — the menu's plane, and record whether its interactive
    /// graphics are visible and which generation of them is showing.
    /// </summary>
    private void OnMenuOverlay(BlurayOverlayFrame frame)
    {
        // A zero-sized frame keeps the last plane size, so pointer mapping keeps working while the
        // plane is cleared.
        if (frame.Width > 0 && frame.Height > 0) _menuPlane = (frame.Width, frame.Height);
        _overlay?.Present(frame);
        // Copy the frame's fields now; only these plain values cross to the dispatcher, not the
        // frame.
        bool visible = frame.IgVisible;
        int generation = frame.IgContentGeneration;
        _dispatcher.TryEnqueue(() =>
        {
            _igVisible = visible;
            _igContentGeneration = generation;
            // A hidden plane, or a generation other than the one present when the
            // feature started, settles the question the probe would ask.
            if (!visible || generation != _menuFeatureIgGenAtEntry)
            {
                _menuFeatureIgUnconfirmed = false;
                _menuFeatureIgScenery = false;
            }
            RecomputeMenuInteraction();
        });
    }

    /// <summary>
    /// Whether the menu owns the pointer and keys. Recomputed from the flags
    /// that decide it, never set piecemeal.
    /// </summary>
    private void RecomputeMenuInteraction()
    {
        // With no feature playing the menu always owns input; during a feature it owns input only
        // while its plane is visible and not judged leftover scenery.
        DiscMenuOwnsInput = !MenuFeatureActive || (_igVisible && !_menuFeatureIgScenery);
    }

    private void StopMenuFeatureProbe()
    {
        _menuFeatureProbe?.Stop();
        _menuFeatureProbe = null;
    }

    /// <summary>
    /// While the feature plays under a menu plane whose liveness is unconfirmed, send
    /// one key to the menu and watch whether the plane redraws within 300 ms. A redraw
    /// means the menu is live and keeps the input; no redraw means the plane is
    /// leftover scenery: it is hidden, input goes back to the transport and
    /// <paramref name="fallback"/> runs.
    /// </summary>
    /// <returns>True when a probe was started.</returns>
    public bool ProbeUnconfirmedMenuKey(uint key, Action fallback)
    {
        // A probe only makes sense for a visible plane whose liveness is still open, so every
        // other state declines and the caller handles the key itself.
        if (!MenuFeatureActive || !_menuFeatureIgUnconfirmed || _menuFeatureIgScenery) return false;
        // At most three probes per feature (set when it starts), and only one at a time.
        if (_menuFeatureProbesLeft <= 0 || _menuFeatureProbe != null || !_igVisible) return false;
        _menuFeatureProbesLeft--;
        // Take the generation from the live session when there is one; the cached value may lag
        // behind a redraw still queued on the dispatcher.
        int before = _menu?.IgContentGeneration ?? _igContentGeneration;
        SendMenuKey(key);
        var timer = _dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromMilliseconds(MenuFeatureProbeMs);
        timer.IsRepeating = false;
        timer.Tick += (sender, _) =>
        {
            sender.Stop();
            // A newer probe, or StopMenuFeatureProbe, replaced or cleared the field, so this tick
            // belongs to a probe nobody is waiting on.
            if (_menuFeatureProbe != sender) return; // superseded or the feature moved on
            _menuFeatureProbe = null;
            int after = _menu?.IgContentGeneration ?? _igContentGeneration;
            if (after != before)
            {
                MediaLog.Write($"[bluray] the menu redrew after a key while the feature plays (plane generation {before} -> {after}) — it is live, and keeps them");
                // With the plane confirmed live, no further probes are spent on it.
                _menuFeatureIgUnconfirmed = false; // it answers in kind; later plane
                _menuFeatureProbesLeft = 0;        // generations are its own redraws
                return;
            }
            MediaLog.Write($"[bluray] the menu ignored a key while the feature plays (plane generation still {before}) — leftovers; the transport takes over");
            // Marked as scenery, the plane no longer holds input, and later generation changes
            // cannot be read as the probe's answer.
            _menuFeatureIgScenery = true;
            _overlay?.Hide();
            RecomputeMenuInteraction();
            fallback();
        };
        // Stored before Start, so the tick's identity check finds this timer.
        _menuFeatureProbe = timer;
        timer.Start();
        return true;
    }

    /// <summary>
    /// A segment the disc declared: replace the playing one, or append it to
    /// mpv's playlist — unless it was already appended.
    /// </summary>
    private void OnMenuSegment(BlurayMenuSegment segment)
    {
        _dispatcher.TryEnqueue(() =>
        {
            // Segment events can still arrive after LeaveDiscMenu has run; once the menu is gone
            // they are dropped.
            if (!InDiscMenu) return;
            // Bounded, one entry per segment URL: a sequence that never returns to
            // the main menu would otherwise keep every URL it decoded.
            if (_segmentStarts.Count > 64) _segmentStarts.Clear();
            // Checked before the write below, which always records the latest start position for
            // the URL.
            bool alreadyAppended = _segmentStarts.ContainsKey(segment.Url);
            _segmentStarts[segment.Url] = segment.Position.TotalSeconds;
            if (segment.Feature) _featureSegmentUrl = segment.Url;
            // Feature segments, and anything appended while a full (not mini)
            // feature plays, are treated as film.
            bool filmLike = segment.Feature || (MenuFeatureActive && !MenuFeatureIsMini);
            if (segment.Replace)
            {
                // A replacing segment sets the disc-time offset, so positions mpv reports inside
                // it map onto the disc's timeline.
                _discTimeOffset = segment.Position.TotalSeconds;
                if (MenuFeatureActive) Position = _discTimeOffset; // the jump, before mpv catches up
                LoadMenuSegment(segment.Url, "replace", filmLike);
                ReleaseHeldFrame();
            }
            else if (alreadyAppended) { }
            else if (_mpv != null && (IsPaused && !_pauseAsked))
            {
                // mpv is paused without the user asking and will never roll off the
                // tail on its own: an appended segment would sit unplayed.
                LoadMenuSegment(segment.Url, "replace", filmLike);
                ReleaseHeldFrame();
            }
            else
            {
                LoadMenuSegment(segment.Url, "append-play", filmLike);
            }
        });
    }

    /// <summary>
    /// Load one menu segment. Film segments use the configured decoding; menu
    /// segments under hardware decoding use copy-back decoding, or software once
    /// zero-copy decoding is on screen.
    /// </summary>
    private void LoadMenuSegment(string url, string mode, bool film)
    {
        var player = _mpv;
        if (player is null) return;
        bool hw = PlayerPreferences.HardwareDecoding;
        // Film segments, and every segment under software decoding, take the configured decoding
        // with no per-file option.
        if (film || !hw) player.Command("loadfile", url, mode);
        else if (_zeroCopyOnScreen) player.Command("loadfile", url, mode, "-1", "hwdec=no");
        else player.Command("loadfile", url, mode, "-1", "hwdec=d3d11va-copy");
        // A film segment under hardware decoding puts zero-copy on screen.
        if (film && hw) _zeroCopyOnScreen = true;
    }

    /// <summary>
    /// mpv refreshed its streams under the disc: seek the disc back to the
    /// position the picture shows.
    /// </summary>
    private void OnDiscRefreshRefused()
    {
        _dispatcher.TryEnqueue(() =>
        {
            if (MenuFeatureActive)
            {
                MediaLog.Write($"[player] mpv refreshed its streams at {Position:F0}s into the disc's film: " +
                               "seeking the disc back to the picture");
                SeekMenuFeature(Position);
                return;
            }
            if (!InDiscMenu && _disc != null && _discUrl != null)
            {
                MediaLog.Write($"[player] mpv refreshed its streams at {Position:F0}s into the disc: " +
                               "seeking the disc back to the picture");
                SeekDisc(Position);
            }
        });
    }

    /// <summary>
    /// After a segment is shown: if it is not one of the session's film segments,
    /// zero-copy decoding is no longer on screen.
    /// </summary>
    private void NoteMenuSegmentShown()
    {
        // Only worth checking while zero-copy is on screen and a session and player both exist.
        if (!_zeroCopyOnScreen || _menu is not { } menu || _mpv is not { } player) return;
        // A path that is not one of this session's segments leaves the flag unchanged.
        if (BlurayMenuProtocol.SegmentOf(player.GetString("path"), menu.Id) is not { } number) return;
        if (!menu.IsFilmSegment(number)) _zeroCopyOnScreen = false;
    }

    private void OnMenuState(BlurayMenuState state)
    {
        _dispatcher.TryEnqueue(() => MenuState = state);
    }

    private void OnMenuFeature(BlurayFeatureStart start)
    {
        _dispatcher.TryEnqueue(() =>
        {
            if (_disc == null || _menu == null) return;
            // DescribePlaylist only describes; unlike SelectPlaylist in the fallback it does not
            // switch what the disc plays.
            var (duration, chapters, audio, subs) = _disc.DescribePlaylist(start.Playlist);
            // A zero or negative duration means the playlist cannot be timed or chaptered here.
            if (duration <= TimeSpan.Zero)
            {
                // No clip information describes the playlist: play it directly instead.
                FallBackToDirectFeature(start);
                return;
            }
            _discAudioStreams = audio;
            _discSubtitleStreams = subs;
            _discDuration = duration.TotalSeconds;
            _discChapters = chapters
                .Select(c => new ChapterInfo { Index = c.Number - 1, Start = c.Start.TotalSeconds })
                .ToList();
            // Which title this session plays.
            DiscTitleIndex = _disc.Titles.ToList().FindIndex(t => t.PlaylistId == start.Playlist);
            Duration = _discDuration;
            Replace(Chapters, _discChapters);

            StopMenuFeatureProbe();
            // A plane still visible when the feature starts is unconfirmed until probed.
            _menuFeatureIgScenery = false;
            // A visible plane at feature start may be live or left over; the probe settles which.
            _menuFeatureIgUnconfirmed = _igVisible;
            // The generation at entry: OnMenuOverlay clears the question as soon as a different
            // generation shows.
            _menuFeatureIgGenAtEntry = _menu?.IgContentGeneration ?? _igContentGeneration;
            _menuFeatureProbesLeft = _igVisible ? MenuFeatureProbeAttempts : 0;
            if (!_igVisible) _overlay?.Hide();
            // Set directly rather than recomputed: MenuFeatureActive is not yet true here, and
            // RecomputeMenuInteraction would always grant the menu input.
            DiscMenuOwnsInput = _igVisible;

            MenuFeatureIsMini = start.Mini;
            MenuFeatureActive = true;
            ResetLetterbox();
            RearmRenderPassReads();
            // A feature needs only its own streaming window.
            _mpv?.SetString("demuxer-readahead-secs", "8");
            _mpv?.SetString("demuxer-max-bytes", "96MiB");
            _discTracks = start;
            // Tracks are applied only when mpv already shows the feature segment; otherwise there
            // is nothing yet to apply them to.
            if (_mpv?.GetString("path") == _featureSegmentUrl)
                ApplyDiscTrackChoice();

            // The watchdog arms for a full feature only.
            if (!start.Mini) ArmFeatureWatchdog(start);
        });
    }

    /// <summary>
    /// The disc changed its track choice while the feature plays. When the shown
    /// segment is a film segment nothing more is done; otherwise the disc restarts
    /// at the current position so the named streams are delivered.
    /// </summary>
    private void OnMenuTracks(BlurayTrackChoice choice)
    {
        _dispatcher.TryEnqueue(() =>
        {
            // During a seek the disc is restarting anyway, so track changes are ignored.
            if (!MenuFeatureActive || IsSeeking) return;
            // False means nothing about the selection changed, so no restart is needed.
            if (!ApplyDiscTracks(choice.Audio, choice.Subtitle, choice.SubtitlesVisible)) return;
            var player = _mpv;
            if (player is not null && _menu is { } menu
                && BlurayMenuProtocol.SegmentOf(player.GetString("path"), menu.Id) is { } shown
                && menu.IsFilmSegment(shown))
                return;
            MediaLog.Write("[bluray] the disc's track choice changed mid-stream; restarting the disc here so the streams it named are actually delivered");
            SeekMenuFeature(Position);
        });
    }

    private void OnMenuFeatureEnded()
    {
        _dispatcher.TryEnqueue(() =>
        {
            // An end arriving after LeaveDiscMenu has run is ignored.
            if (!InDiscMenu) return;
            MenuFeatureIsMini = false;
            MenuFeatureActive = false;
            RearmRenderPassReads();
            StopMenuFeatureProbe();
            _menuFeatureIgUnconfirmed = false;
            _menuFeatureIgScenery = false;
            _menuFeatureProbesLeft = 0;
            RecomputeMenuInteraction();
            _featureWatchdog = 0;
            _discTracks = null;
            _discDuration = 0;
            _discTimeOffset = 0;
            _discChapters = [];
            Duration = 0;
            Position = 0;
            Replace(Chapters, []);
            // Back to the menu's tight window of 1 s / 32 MiB, the smallest of the three presets.
            _mpv?.SetString("demuxer-readahead-secs", "1");
            _mpv?.SetString("demuxer-max-bytes", "32MiB");
        });
    }

    /// <summary>
    /// Twelve seconds after a feature starts, check that its clock has moved. A paused
    /// feature keeps being watched; one that is playing but has not moved is taken off
    /// the disc directly.
    /// </summary>
    private void ArmFeatureWatchdog(BlurayFeatureStart start)
    {
        // Each arm bumps the generation, so a newer feature, a re-arm or LeaveDiscMenu (which
        // zeroes it) makes older timers return without acting.
        int generation = ++_featureWatchdog;
        double from = Position;
        _ = Task.Delay(TimeSpan.FromSeconds(12)).ContinueWith(_ => _dispatcher.TryEnqueue(() =>
        {
            if (_featureWatchdog != generation || !MenuFeatureActive) return;
            // "Started" is the clock having moved, not its being unpaused.
            if (Position > from + 0.5) return;
            if (IsPaused)
            {
                // A paused feature re-arms with a fresh start position and generation, so the
                // watch keeps repeating for as long as it stays paused.
                ArmFeatureWatchdog(start); // never unpaused at all: keep watching
                return;
            }
            MediaLog.Write("[bluray] the feature never started playing in session; taking it off the disc directly");
            FallBackToDirectFeature(start);
        }), TaskScheduler.Default);
    }

    private void FallBackToDirectFeature(BlurayFeatureStart start)
    {
        // Copied out first: LeaveDiscMenu below resets the session state these handlers rely on.
        uint playlist = start.Playlist;
        TimeSpan position = start.Position;
        // Set before leaving the menu, so the teardown is taken as a handoff and does not end
        // playback.
        _handingOff = true;
        LeaveDiscMenu();
        // LeaveDiscMenu has already run even when there is no disc to fall back to.
        if (_disc == null || _discUrl == null) return;
        _discTracks = start;
        var (duration, chapters, audio, subs) = _disc.SelectPlaylist(playlist);
        _discAudioStreams = audio;
        _discSubtitleStreams = subs;
        _discDuration = duration.TotalSeconds;
        _discChapters = [.. chapters.Select(c => new ChapterInfo { Index = c.Number - 1, Start = c.Start.TotalSeconds })];
        DiscTitleIndex = _disc.Titles.ToList().FindIndex(t => t.PlaylistId == playlist);
        Duration = _discDuration;
        Replace(Chapters, _discChapters);
        _discTimeOffset = 0;
        // Positions of one second or less start from the top, with the offset left at 0.
        if (position > TimeSpan.FromSeconds(1))
        {
            // The offset is wherever the disc actually lands, which may differ from the requested
            // position.
            _discTimeOffset = _disc.SeekTime(position).TotalSeconds;
            Position = _discTimeOffset;
        }
        _mpv?.LoadFile(_discUrl);
    }

    private void OnMenuFailed(BlurayFailure reason)
    {
        _dispatcher.TryEnqueue(() =>
        {
            // While the feature plays, the menu simply goes and playback finishes.
            if (MenuFeatureActive)
            {
                MediaLog.Write($"[bluray] the disc stopped during its feature ({reason}); letting playback finish");
                LeaveDiscMenu();
                return;
            }
            // The ownership bit first, so the teardown below cannot end playback.
            _handingOff = true;
            // Each reason gets its own message: an encrypted disc fails playback,
            // anything else falls back to the main title.
            LeaveDiscMenu();
            string message;
            string key;
            if (reason == BlurayFailure.Encrypted) key = "Media_ErrorBlurayEncrypted";
            else if (reason == BlurayFailure.BdjUnavailable) key = "Media_ErrorBlurayBdjMissing";
            else key = "Media_ErrorBlurayNavigation";
            message = Loc.T(key);
            // Only an encrypted disc is fatal; every other reason shows its message beside the
            // main title.
            if (reason == BlurayFailure.Encrypted) Failed?.Invoke(this, message);
            else
            {
                DiscMenuFailure = message;
                PlayMainTitle();
            }
        });
    }

    public void SendMenuKey(uint key)
    {
        _menu?.SendKey(key);
    }

    /// <summary>Jump the disc to its top menu.</summary>
    public void CallDiscTopMenu()
    {
        _menu?.CallTopMenu();
    }

    /// <summary>The player's own menu key: the disc's popup menu when it has one,
    /// the top menu otherwise.</summary>
    public void CallDiscMenu()
    {
        if (_menu == null) return;
        // Discs using BD-J always get the popup key, whether or not the menu state reports a
        // popup.
        if ((_disc?.Summary.UsesBdj ?? false) || (MenuState?.PopupAvailable ?? false))
            _menu.SendKey(11u); // the popup key
        else
            _menu.CallTopMenu();
    }

    /// <summary>
    /// A timeline move while the disc drives: a percentage seek inside the shown
    /// segment when mpv can seek it and the session accepts, otherwise the disc's
    /// own SeekTime, with a timeout that gives the clock back if it never answers.
    /// </summary>
    private void SeekMenuFeature(double seconds)
    {
        if (_menu == null) return;
        // The target is clamped to [0, duration - 1]; with a duration below one second the upper
        // bound is 0. For example, 7205 s on a 7200 s disc becomes 7199 s.
        TimeSpan target = TimeSpan.FromSeconds(Math.Clamp(seconds, 0, Math.Max(0, _discDuration - DiscSeekEndMargin)));
        if (_mpv is { } player
            && BlurayMenuProtocol.SegmentOf(player.GetString("path"), _menu.Id) is { } current
            && player.GetFlag("seekable", false)
            && _menu.RequestStreamSeek(current, target))
        {
            IsSeeking = true;
            Position = target.TotalSeconds;
            // A landing is now expected; the restart count since the last landing starts at zero.
            _discLandingPending = true;
            _discRestartsWithoutLanding = 0;
            // "R" round-trips the exact fraction.
            string percent = (BlurayMenuProtocol.SeekFraction(_menu.Id, current) * 100).ToString("R", CultureInfo.InvariantCulture);
            bool applied = player.Command("seek", percent, "absolute-percent+keyframes");
            MediaLog.Write($"[bluray] seeking the disc to {target:hh\\:mm\\:ss\\.ff} inside segment {current}" + (applied ? "" : " (mpv refused)"));
            // This path gets a timed clock release of its own rather than the 6-second watchdog
            // below.
            ReleaseClockLater(target);
        }
        else if (_menuSeekInFlight)
        {
            // A seek is still landing: keep the newest target for later.
            _pendingMenuSeek = target.TotalSeconds;
            Position = target.TotalSeconds;
        }
        else
        {
            // The generation lets the timeout below ignore seeks that have since been superseded.
            int generation = ++_menuSeek;
            _menuSeekInFlight = true;
            IsSeeking = true;
            Position = target.TotalSeconds;
            _menu.SeekTime(target);
            // Without this timeout a seek the disc never answers pins IsSeeking.
            _ = Task.Delay(TimeSpan.FromSeconds(6)).ContinueWith(_ => _dispatcher.TryEnqueue(() =>
            {
                // A newer seek, or a seek that has already landed and cleared IsSeeking, leaves
                // this timeout with nothing to do.
                if (_menuSeek != generation || !IsSeeking) return;
                MediaLog.Write("[bluray] the disc never answered the seek; giving the clock back");
                _pendingMenuSeek = null;
                IsSeeking = false;
            }), TaskScheduler.Default);
        }
    }

    public void MenuPointerMoved(double x, double y)
    {
        if (_menu == null || _overlay == null) return;
        // Points outside the disc plane map to null and are dropped.
        if (_overlay.ToDiscSpace(x, y, _menuPlane.Width, _menuPlane.Height) is { } p) _menu.MoveMouse(p.X, p.Y);
    }

    /// <returns>True when the click belonged to the disc's plane.</returns>
    public bool MenuPointerPressed(double x, double y)
    {
        if (_menu == null || _overlay == null) return false;
        if (_overlay.ToDiscSpace(x, y, _menuPlane.Width, _menuPlane.Height) is not { } p) return false;
        _menu.ClickMouse(p.X, p.Y);
        return true;
    }

    /// <summary>The device and format plan for the current source; null when
    /// nothing is playing.</summary>
    public AudioOutputPlan? OutputPlan { get; private set; }

    /// <summary>
    /// Resolve the output plan for a source against the current device. The DoP
    /// container width is 24 bits on a device whose maximum depth is 24, else 32.
    /// </summary>
    private void ResolveOutputPlan(MediaSource source, bool allowNative = true)
    {
        var manager = AudioDeviceManager.Shared;
        manager.EnsureCurrentProbed();
        var device = manager.Current;
        _planDeviceId = device?.Id;
        // Devices with no reported depth, or any depth other than 24, get the 32-bit container.
        _dopContainerBits = device?.MaxBitDepth == 24 ? 24 : 32;
        // ProbeSource only sets this on the cached or probed path, so an SACD image keeps false.
        _parsedDsdSource = false; // pre-assignment; ProbeSource sets the truth
        var profile = ProbeSource(source);
        _sourceProfile = profile;
        // The plan depends on both the source profile and the device, so it is resolved against
        // the device read just above.
        OutputPlan = AudioOutputPlan.Resolve(profile, device, allowNative);
        MediaLog.Write($"[audio] {(profile.IsDsd ? DsdFormat.DisplayName(profile.Rate) : "PCM")} " +
                       $"× {profile.Channels}ch → {OutputPlan.Mode} ({OutputPlan.Reason})" +
                       (device is null ? " — no device" : $" on {device.Name}"));
    }

    /// <summary>
    /// Warms the profile cache ahead of the resolve, so it finds the result in place;
    /// a miss falls back to the probe exactly as before.
    /// </summary>
    public void PrewarmSourceProfile(MediaSource source)
    {
        string? key = ProbeKey(source);
        if (key is null || _probedSources.ContainsKey(key)) return;
        // The probe runs before the cache write, so a failing probe leaves no entry and the
        // resolve will probe again.
        try { _probedSources[key] = ReadSourceProfile(source); }
        catch { /* the resolve's own probe will report what the file holds */ }
    }

    /// <summary>
    /// A gapless follow-on track has no resolve of its own: take its profile from the
    /// cache when it was probed, otherwise treat it as unprobed, then refresh the label.
    /// </summary>
    public void FollowGaplessTrack(MediaSource source)
    {
        string? key = ProbeKey(source);
        if (key is not null && _probedSources.TryGetValue(key, out var cached))
        {
            _sourceProfile = cached.Profile;
            _parsedDsdSource = cached.DsdByContent;
        }
        else
        {
            // Default means unprobed: nothing cached speaks for this track.
            _sourceProfile = default; // unprobed
            _parsedDsdSource = false;
        }
        UpdateAudioLabel();
    }

    /// <summary>Whether the source's cached probe found DSD by its content.</summary>
    private bool WasParsedAsDsd(MediaSource source)
    {
        string? key = ProbeKey(source);
        return key is not null && _probedSources.TryGetValue(key, out var p) && p.DsdByContent;
    }

    /// <summary>Cache key for one file's probe result: the cloud path when there is
    /// one, the URL otherwise; none for SACD images and discs.</summary>
    private static string? ProbeKey(MediaSource source)
    {
        // Caching is keyed per file: SACD images take their profile from the selected area, and
        // discs are never probed.
        if (source.Kind == MediaSourceKind.SacdIso || source.IsDisc) return null; // the selected area's own trait, never a cached result
        string key = source.CloudPath.Length > 0 ? source.CloudPath : source.Url;
        // An empty path and an empty URL give no key, so the source is probed every time.
        return key.Length > 0 ? key : null;
    }

    private AudioSourceProfile ProbeSource(MediaSource source)
    {
        if (source.Kind == MediaSourceKind.SacdIso)
        {
            // DSD64 with the selected area's channel count.
            var area = SacdAreas.FirstOrDefault(a => a.IsMultichannel == SacdMultichannel);
            // Six channels for multichannel and two for stereo, when no matching area is listed.
            int ch = area?.Channels ?? (SacdMultichannel ? 6 : 2);
            return AudioSourceProfile.Dsd(DsdRate.Dsd64, ch);
        }

        string? key = ProbeKey(source);
        if (key is not null)
        {
            // GetOrAdd can run the probe more than once under contention; only one result is
            // stored.
            var cached = _probedSources.GetOrAdd(key, _ => ReadSourceProfile(source));
            _parsedDsdSource = cached.DsdByContent;
            return cached.Profile;
        }
        var probed = ReadSourceProfile(source);
        _parsedDsdSource = probed.DsdByContent;
        return probed.Profile;
    }

    /// <summary>
    /// One full source probe: only names that look like DSD are opened and parsed,
    /// and the container's own headers decide DSD. Everything else is PCM with the
    /// bit depth its header reports.
    /// </summary>
    private static (AudioSourceProfile Profile, bool DsdByContent) ReadSourceProfile(MediaSource source)
    {
        // Each probe of a cloud file costs a range read, so names that cannot be
        // DSD never reach the container parser.
        string probed = source.CloudPath.Length > 0 ? source.CloudPath : source.Title;
        // The cloud path wins over the title, since the title may not carry the file's extension.
        if (!DsdSourceOpener.LooksLikeDsd(probed))
            return (AudioSourceProfile.Pcm(0, 2)
                   with { BitDepth = ProbeBitDepth(source, probed) }, false);
        try
        {
            // The probe reads through its own stream, never the playback's.
            Stream probe = source.IsLocalPath
                ? new FileStream(source.Url, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : HttpRangeStream.TryOpen(source.Url) ?? throw new IOException("no range support");
            using var parsed = DsdSourceOpener.Parse(probe);
            // A file named like DSD whose headers do not parse as DSD is reported as PCM.
            return parsed is null
                ? (AudioSourceProfile.Pcm(0, 2), false)
                : (AudioSourceProfile.Dsd(parsed.Rate, parsed.Channels), true);
        }
        catch { return (AudioSourceProfile.Pcm(0, 2), false); }
    }

    /// <summary>
    /// PCM bit depth read from the container header, for the containers whose names
    /// say it can be read; 0 when it cannot.
    /// </summary>
    private static int ProbeBitDepth(MediaSource source, string name)
    {
        // Only containers whose names say the depth can be read cost a read; the rest report 0
        // (unknown).
        if (!SourceAudioFormat.CanReadBitDepth(name)) return 0;
        try
        {
            using Stream source_stream = source.IsLocalPath
                ? new FileStream(source.Url, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
                : HttpRangeStream.TryOpen(source.Url) ?? throw new IOException("no range support");
            return SourceAudioFormat.TryReadBitDepth(source_stream);
        }
        catch { return 0; }
    }

    /// <summary>
    /// The default endpoint changed while a play is alive: when the current device
    /// differs from the one the plan was resolved against, ask for the output to be
    /// rebuilt.
    /// </summary>
    public void RebindOutputDevice()
    {
        // Nothing plays, so no plan needs rebuilding.
        if (_source == null || (_mpv == null && _native == null)) return;
        // The same device raising the callback again is not a change.
        if (AudioDeviceManager.Shared.Current?.Id == _planDeviceId) return;
        OutputDeviceChangeRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Plan for a source about to play, against the current device.
    /// Sources that are not audio-only get no plan.</summary>
    public AudioOutputPlan? PlanFor(MediaSource source)
    {
        if (!source.IsAudioOnly) return null;
        // The resulting plan is returned but not stored in OutputPlan.
        return AudioOutputPlan.Resolve(ProbeSource(source), AudioDeviceManager.Shared.Current);
    }
}
