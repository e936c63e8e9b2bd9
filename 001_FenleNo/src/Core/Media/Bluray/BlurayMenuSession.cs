using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;
using BdEvent = FenleNo.Core.Native.BlurayNative.BdEvent;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// One run of the disc's own menus. Turns libbluray's menu/playback events
/// into a stream of parts that mpv plays back to back.
/// </summary>
/// <remarks>
/// One session per item. It feeds mpv <em>segments</em>: an open-ended run
/// that opens the moment the first aligned unit is read and ends when the
/// engine has nothing more to give.
///
/// A new segment starts where the disc changes playlist, seeks, switches
/// angle or hits a discontinuity, and where it holds a still. mpv re-detects
/// the format at the start of the next one, which is the same as a title
/// boundary.
///
/// The overlay is composed from libbluray's planes by the compositor, so the
/// client applies it as delivered.
/// </remarks>
public sealed partial class BlurayMenuSession : IDisposable
{
    public long Id { get; }
    // The scaler colour-manages in the decoded signal, so the overlays are
    // converted into the video space before mpv ever sees them.
    public void SetVideoColorSpace(BlurayOverlayColorSpace space) => _compositor.SetVideoColorSpace(space);

    public int IgContentGeneration => _compositor.IgContentGeneration;

    public event Action<BlurayOverlayFrame>? OverlayChanged
    {
        // The compositor composes once and delivers the result here.
        add => _compositor.FrameReady += value;
        remove => _compositor.FrameReady -= value;
    }

    public event Action<BlurayMenuSegment>? SegmentStarted;
    public event Action<BlurayMenuState>? StateChanged;
    public event Action<BlurayFeatureStart>? FeatureStarted;
    public event Action? FeatureEnded;
    public event Action<BlurayTrackChoice>? TracksChanged;
    public event Action<BlurayFailure>? Failed;

    // Menu loops are short and never ask mpv to seek, so they stay small.
    // A film — which is what these streams mostly carry once playback really
    // begins — gets headroom to fill while mpv holds on to its backbuffer.
    private volatile int _queueLimit = MenuQueuedBytes;
    private const int MenuQueuedBytes = 1 << 20;
    private const int FeatureQueuedBytes = 16 << 20;

    private readonly BlurayDisc _disc;
    private readonly IBlurayMenuEngine _engine;
    private readonly object _gate = new();
    private readonly Dictionary<int, Segment> _segments = new();
    private readonly BlurayOverlayCompositor _compositor = new();
    private Segment _current = new(0);
    private int _nextSegment = 1;

    private Thread? _pump;
    private volatile bool _stopping;
    private volatile bool _closing;

    private volatile bool _still;
    private DateTime _stillUntil = DateTime.MaxValue;
    private (long Time, bool Film, bool Continuing)? _pendingAnnounce;
    private BlurayMenuState _state = new(false, false, false, false, 0, 0);
    private readonly object _stateGate = new();
    // When the last overlay arrived. The watchdog measures from the later of
    // this and the last menu step.
    private DateTime _lastOverlay = DateTime.MinValue;

    // The programme's tracks, as the disc itself sets them.
    private int _audioStream;
    private int _subtitleStream;
    private bool _subtitlesVisible;
    // Set while a feature playlist is playing.
    private uint? _featurePlaylist;
    private (uint Playlist, long Time)? _pendingFeature;
    private DateTime _featureDeadline;

    private bool _pendingFeatureMini;
    // The last playlist reported as too short, so the verdict is logged once.
    private uint? _lastRejected;

    // Playlists whose length had to be read from the disc, logged once each.
    private readonly HashSet<uint> _resolved = new();

    // A playlist that draws nothing on screen is treated as a programme
    // rather than a menu. It is timed, because libbluray draws the overlay
    // only after it has announced the playlist; the verdict therefore waits
    // a moment and then asks once.
    private (uint Playlist, long Time, DateTime Due)? _contentProbe;
    private volatile bool _igDrawn;
    // What the disc said itself. A playlist that never did is simply
    // played with its own defaults, so the verdict has to carry
    // whether the choice was made or inherited.
    private bool _heardAudioChoice;
    private bool _heardSubtitleChoice;
    internal const long NominalStreamSize = 1L << 40;
    // A feature is at least FeatureThreshold long; ShortFeatureThreshold is
    // enough for a playlist that may be a film reached without a menu of its
    // own — see ThresholdFor.
    private static readonly TimeSpan ShortFeatureThreshold = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan FeatureThreshold = TimeSpan.FromMinutes(5);

    // The pump drives libbluray, which needs a deep stack.
    private const int JniStackBytes = 32 << 20;
    private static readonly TimeSpan StallTimeout = TimeSpan.FromSeconds(20);
    // BDJ discs sit at "Starting Title …" for a long time while genuinely
    // initialising.
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(120);
    // libbluray resumes the streams a second or two after announcing a playlist,
    // so a menu that names its continuation announces it and falls silent again
    // for that long.
    private static readonly TimeSpan ContentProbeDelay = TimeSpan.FromMilliseconds(1500);
    // The window in which the disc's own choices for a film are asked for;
    // waiting is what lets a switch made right after the start be the answer.
    private static readonly TimeSpan FeatureWindow = TimeSpan.FromMilliseconds(600);

    private BlurayMenuSession(BlurayDisc disc, IBlurayMenuEngine engine, long id)
    {
        _disc = disc;
        _engine = engine;
        Id = id;

        engine.Overlay += OnOverlay;
        _compositor.FrameReady += OnComposited;
    }

    // ---- hands the disc's own menus to mpv ------------------------------

    /// <summary>Starts driving the disc's menus. Returns null when libbluray or the disc cannot.</summary>
    public static BlurayMenuSession? Start(BlurayDisc disc, string? language, string storageRoot, bool preferInProcess = false)
    {
        var settings = BlurayPlayerSettings.For(language, storageRoot, disc.Summary.Has3D);

        // A BD-J disc's menus need the sidecar; any other disc prefers it too,
        // and falls back to the in-process native engine when it cannot start.
        var engine = StartEngine(disc, settings, preferInProcess);
        if (engine is null)
            return null;

        MediaLog.Write("[bluray] driving the disc's menus " + engine.Description);
        var session = new BlurayMenuSession(disc, engine, BlurayMenuProtocol.NextSessionId());
        BlurayMenuProtocol.Publish(session);

        session._pump = new Thread(session.Pump, JniStackBytes) { IsBackground = true, Name = "bluray-menu" };
        session._pump.Start();

        return session;
    }

    /// <summary>
    /// Tries the menu-driver sidecar first; falls back to the in-process
    /// native engine when the sidecar can't start. A BD-J disc with no
    /// sidecar returns null rather than attempt a doomed in-process run.
    /// </summary>
    private static IBlurayMenuEngine? StartEngine(BlurayDisc disc, BlurayPlayerSettings settings, bool preferInProcess)
    {
        // preferInProcess is the diagnostics toggle that skips the sidecar.
        if (preferInProcess is false)
        {
            var sidecar = BdjSidecarEngine.TryStart(disc.Target, settings, disc.ForcedStream, disc.Folder);
            if (sidecar is not null) return sidecar;
        }

        // A BD-J disc only has menus to drive via the sidecar; the in-process
        // path cannot run a XLET menu, so give up rather than attempt one.
        if (disc.Summary.UsesBdj && preferInProcess is false)
        {
            MediaLog.Write("[bluray] no sidecar, and a BD-J disc cannot run its menus in-process");
            return null;
        }

        return InProcessMenuEngine.TryStart(disc, settings);
    }

    // The first segment's URL opens the media.
    public string FirstSegmentUrl => BlurayMenuProtocol.BuildUrl(Id, 0);

    // ------------------------------------------------------------------
    // playback loop
    // ------------------------------------------------------------------

    private void Pump()
    {
        var lastProgress = DateTime.UtcNow;
        var starting = _engine.Starting;
        try
        {
            while (!_stopping)
            {
                if (!WaitForRoom())
                {
                    RunContentProbe();
                    AnnounceFeature();
                    continue;
                }

                var item = _engine.Next();

                // The switch from the startup timeout to the stall timeout happens once, and the
                // clock restarts so the long startup time is not counted against the shorter
                // limit.
                if (starting && !_engine.Starting)
                {
                    starting = false;
                    lastProgress = DateTime.UtcNow;
                }

                if (item.Kind is BlurayItemKind.Ended)
                {
                    // "Ended" also comes from our own shutdown; logging it
                    // then would read as something having gone wrong every
                    // time the overlay was closed.
                    if (!_closing)
                        MediaLog.Write("[bluray] the disc's navigation ended");
                    // A normal end of navigation is reported through Fail as well. After Dispose,
                    // Fail does not raise Failed.
                    Fail(FailureReason());
                    break;
                }

                RunContentProbe();
                if (item.Kind is BlurayItemKind.Data)
                {
                    // Data means the still is over.
                    if (_still)
                    {
                        _still = false;
                        _stillUntil = DateTime.MaxValue;
                        Publish(_state with { StillActive = false });
                    }

                    Enqueue(item.Data.ToArray());
                    lastProgress = DateTime.UtcNow;
                    AnnounceFeature();
                    continue;
                }

                if (item.Kind is BlurayItemKind.Event && HandleEvent(item) is EventOutcome.Progress)
                    lastProgress = DateTime.UtcNow;

                RunContentProbe();
                AnnounceFeature();

                // A disc legitimately halts its stream while a still is
                // showing, so the stall is suppressed then: the quiet is just
                // the menu waiting rather than a menu having crashed.
                var limit = _engine.Starting ? StartupTimeout : StallTimeout;
                // The watchdog measures from the later of the two: the last
                // menu step, or the last overlay.
                var reference = lastProgress > _lastOverlay ? lastProgress : _lastOverlay;
                // No stall is declared while a still is showing, however long it lasts.
                if (!_still && DateTime.UtcNow - reference > limit)
                {
                    MediaLog.Write("[bluray] the disc stopped producing anything; giving up on its menus");
                    Fail(FailureReason());
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            MediaLog.Write($"[bluray] menu pump stopped: {ex}");
            Fail(BlurayFailure.Navigation);
        }
        finally
        {
            // Always runs, so any reader waiting in ReadSegment is released whichever way the pump
            // ends.
            CloseCurrent();
        }
    }

    /// <summary>
    /// Returns param only when it is in 1..max, and 0 otherwise. For example, StreamNumber(40, 32)
    /// is 0 and StreamNumber(3, 32) is 3.
    /// </summary>
    private static int StreamNumber(uint param, uint max)
        => param is > 0 && param <= max ? (int)param : 0;

    // Only a disc we recognised as Java and could not run becomes a clean
    // verdict; any other failure, and an ended loop, is a navigation failure.
    private BlurayFailure FailureReason()
    {
        var summary = _disc.Summary;
        // Only a BD-J disc that is known not to be playable maps to BdjUnavailable.
        return summary is { UsesBdj: true, BdjPlayable: false }
            ? BlurayFailure.BdjUnavailable
            : BlurayFailure.Navigation;
    }

    /// <summary>
    /// Blocks while the current segment is full. Waiting here stops the pump
    /// from reading the disc, which is what slows it down to the player's pace.
    /// </summary>
    private bool WaitForRoom()
    {
        lock (_gate)
        {
            // The check is against the current segment only. A closed segment that mpv has not yet
            // drained never holds back reading for the next one.
            if (_current.Bytes < _queueLimit)
                return true;

            // The wait is bounded at 50 ms, so the loop still runs the content probe and the
            // feature window while the queue is full.
            Monitor.Wait(_gate, 50);
            return false;
        }
    }

    private void Enqueue(byte[] chunk)
    {
        (int Id, long Time, bool Film, bool Continuing)? start = null;

        lock (_gate)
        {
            // A jump is in flight: drop everything that arrives until the disc
            // has landed — whatever it sends then is the destination's.
            if (_streamSeek is { } hold)
            {
                if (DateTime.UtcNow < hold.Deadline)
                    return;

                // It has not answered, and holding everything would stall the
                // film behind an answer that may never come. The stream
                // carries on from where it is.
                _streamSeek = null;
                MediaLog.Write("[bluray] the disc never answered the seek; the stream carries on from where it is");
            }

            _current.Chunks.Enqueue(chunk);
            _current.Bytes += chunk.Length;
            _current.Produced = true;
            // The first bytes of a segment cut at a still carry its pending announcement.
            // SegmentStarted is raised only then, and outside the lock, so mpv never gets a URL
            // whose segment is still empty.
            if (_pendingAnnounce is { } announce)
            {
                start = (_current.Id, announce.Time, announce.Film, announce.Continuing);
                _pendingAnnounce = null;
            }
            Monitor.PulseAll(_gate);
        }

        if (start is not { } segment) return;

        // The still is on screen and libbluray is producing more: mpv finishes
        // the current segment, then picks this one up.
        MediaLog.Write($"[bluray] segment {segment.Id} (after a still) has data; handing it to mpv");
        SegmentStarted?.Invoke(new BlurayMenuSegment(
            BlurayMenuProtocol.BuildUrl(Id, segment.Id),
            At(segment.Time),
            segment.Film,
            segment.Continuing));
    }

    /// <summary>
    /// Ends the current segment at a still image, so mpv holds its last frame
    /// instead of waiting out a stream that will not move. The disc produces
    /// nothing further until the viewer acts.
    /// </summary>
    private void CutForStill(long time90k)
    {
        lock (_gate)
        {
            // A segment that has produced nothing is not cut; otherwise mpv would be handed an
            // empty segment.
            if (!_current.Produced)
                return; // nothing has been handed over yet; the still is simply the segment's first frame

            _current.Closed = true;
            // Segment ids only ever grow from _nextSegment, so an id is never reused within a
            // session.
            var fresh = new Segment(_nextSegment++);
            _segments[fresh.Id] = fresh;
            _current = fresh;
            // The new segment is announced once its first bytes arrive.
            _pendingAnnounce = (time90k, false, false);
            Monitor.PulseAll(_gate);

            MediaLog.Write($"[bluray] the disc holds a still; segment {fresh.Id - 1} closed so mpv can show its last frame");
        }
    }

    /// <summary>
    /// Closes the current segment where the disc jumped, played on or changed
    /// playlist, so mpv takes what follows as a stream of its own. The new
    /// segment is announced once its first bytes arrive; one that has handed
    /// over nothing yet just takes the new flags.
    /// </summary>
    private void StartNewSegment(string reason, long time90k, bool film, bool continuing)
    {
        lock (_gate)
        {
            if (!_current.Produced)
            {
                _current.Film = film;
                if (_pendingAnnounce is not null)
                    _pendingAnnounce = (time90k, film, continuing);
                return;
            }

            _current.Closed = true;
            var fresh = new Segment(_nextSegment++, film);
            _segments[fresh.Id] = fresh;
            _current = fresh;
            _pendingAnnounce = (time90k, film, continuing);
            Monitor.PulseAll(_gate);

            MediaLog.Write($"[bluray] {reason}: segment {fresh.Id - 1} closed, segment {fresh.Id} follows" +
                           (film ? " (film)" : ""));
        }
    }

    private void OnComposited(BlurayOverlayFrame frame)
    {
        _igDrawn = frame.IgVisible;
        var visible = !frame.Empty;
        // The state is published only when overlay visibility changes. _igDrawn is updated on
        // every frame.
        if (visible == _state.OverlayVisible) return;
        Publish(_state with { OverlayVisible = visible });
    }

    private void OnOverlay(BlurayOverlayMessage message)
    {
        _lastOverlay = DateTime.UtcNow;
        _compositor.Apply(message);
    }

    private enum EventOutcome { Noise, Progress }

    private EventOutcome HandleEvent(in BlurayItem item)
    {
        var ev = (BdEvent)item.Event;
        var param = item.Param;
        switch (ev)
        {
            case BdEvent.Playlist:
                OnPlaylistStarted(param, item.Time90k);
                return EventOutcome.Progress;

            case BdEvent.Seek:
                // A seek that ends a stream seek in flight stays in the current segment. Any other
                // seek opens a new segment, marked as film.
                if (!LandStreamSeek(item.Time90k))
                    StartNewSegment("seek", item.Time90k, true, false);
                return EventOutcome.Progress;

            case BdEvent.Angle:
            case BdEvent.Discontinuity:
                StartNewSegment(ev.ToString(), item.Time90k, false, false);
                return EventOutcome.Progress;

            case BdEvent.EndOfTitle:
            case BdEvent.PlaylistStop:
                return EventOutcome.Noise;

            case BdEvent.Menu: Publish(_state with { MenuVisible = param != 0 }); break;
            case BdEvent.Popup: Publish(_state with { PopupAvailable = param != 0 }); break;

            case BdEvent.Still:
                Publish(_state with { StillActive = param != 0 });
                break;

            case BdEvent.StillTime:
                // Only the first StillTime of a still cuts the segment. Repeated events while the
                // still is active just keep the state published.
                if (!_still)
                {
                    // A StillTime of zero means the still lasts until the viewer acts. Any other
                    // value is a number of seconds, checked by ExpireStill on Idle events.
                    _stillUntil = param == 0
                        ? DateTime.MaxValue
                        : DateTime.UtcNow.AddSeconds(param);
                    MediaLog.Write(param == 0
                        ? "[bluray] the disc holds a still until the viewer acts"
                        : $"[bluray] the disc holds a still for {param} s");
                    // Hand the picture to mpv so it holds the last frame: the
                    // disc produces nothing further until the viewer acts.
                    CutForStill(item.Time90k);
                }
                _still = true;
                Publish(_state with { StillActive = true });
                break;

            case BdEvent.Title:
                Publish(_state with { Title = param });
                break;

            case BdEvent.AudioStream:
                // Values outside 1..32 for audio and 1..255 for subtitles are stored as 0, by way
                // of StreamNumber.
                _audioStream = StreamNumber(param, 32);
                _heardAudioChoice = true;
                AnnounceTracks();
                return EventOutcome.Noise;

            case BdEvent.PgTextstStream:
                _subtitleStream = StreamNumber(param, 255);
                AnnounceTracks();
                return EventOutcome.Noise;

            case BdEvent.PgTextst:
                _subtitlesVisible = param != 0;
                _heardSubtitleChoice = true;
                AnnounceTracks();
                return EventOutcome.Noise;
            case BdEvent.Error:
                // An error parameter of 2 is reported as BD-J being unavailable; every other value
                // is a navigation failure.
                Fail(param == 2 ? BlurayFailure.BdjUnavailable : BlurayFailure.Navigation);
                return EventOutcome.Progress;

            case BdEvent.Encrypted:
                Fail(BlurayFailure.Encrypted);
                return EventOutcome.Progress;

            case BdEvent.ReadError:
                MediaLog.Write("[bluray] aligned unit read failed; continuing");
                return EventOutcome.Noise;

            case BdEvent.Idle:
                ExpireStill();
                return EventOutcome.Noise;
            default:
                // Anything else is timing noise; the watchdog covers real loss.
                return EventOutcome.Noise;
        }
        // Menu, Popup, Still, StillTime and Title fall through to here and count as progress for
        // the watchdog.
        return EventOutcome.Progress;
    }

    /// <summary>
    /// A 90 kHz timestamp becomes a TimeSpan, with negatives clamped to zero. For example, 450,000
    /// becomes 5 s.
    /// </summary>
    private static TimeSpan At(long time90k) => TimeSpan.FromSeconds(Math.Max(0, time90k) / 90_000.0);

    private void OnPlaylistStarted(uint playlist, long time90k)
    {
        var feature = IsFeature(playlist);
        // Re-announcing the playlist that is already the feature does not enter it again, so its
        // track window and queue limit are not reset.
        var changed = feature && _featurePlaylist != playlist;
        // Any change to a different playlist leaves the current feature first, so FeatureEnded
        // always comes before the next feature is entered.
        if (_featurePlaylist is { } active && active != playlist)
            ExitFeature();

        if (changed)
            EnterFeature(playlist, time90k);

        // A playlist that is not a feature by length may still be a
        // programme; the content probe decides once it has had time to draw.
        _contentProbe = feature || !RefusedForMenuGraphicsAlone(playlist)
            ? null
            : (playlist, time90k, DateTime.UtcNow + ContentProbeDelay);

        // Both the Film and Continuing flags are true only when a new feature was entered.
        StartNewSegment($"playlist {playlist}", time90k, changed, changed);
        Publish(_state with { Playlist = playlist });
    }

    // Whether a playlist that was refused as a feature should still be
    // probed for what it draws: one in a title that takes arguments, on a
    // disc without BD-J, that has menus and is at least the short threshold
    // long.
    private bool RefusedForMenuGraphicsAlone(uint playlist)
    {
        uint title = _state.Title;
        // A title counts as taking arguments only in the range 1 to 65534. Titles 0 and 65535 and
        // above are excluded, the same range ThresholdFor uses.
        if (title is < 1 or >= 65535) return false;
        if (_disc.Summary.UsesBdj) return false;
        if (!_disc.PlaylistsWithMenus.Contains(playlist)) return false;

        var duration = _disc.FeaturePlaylists.TryGetValue(playlist, out var known)
            ? known
            : _disc.ResolvePlaylistDuration(playlist);
        return duration >= ShortFeatureThreshold;
    }

    private void RunContentProbe()
    {
        if (_contentProbe is not { } probe || DateTime.UtcNow < probe.Due) return;
        _contentProbe = null;

        // A feature already playing, or a playlist that is no longer the
        // disc's current one, leaves nothing to confirm.
        if (_featurePlaylist is not null || _state.Playlist != probe.Playlist) return;

        if (_igDrawn)
        {
            MediaLog.Write($"[bluray] playlist {probe.Playlist} drew its menu graphics; staying in the menu");
            return;
        }

        MediaLog.Write($"[bluray] playlist {probe.Playlist} runs in title {_state.Title} and has drawn " +
                       "nothing — treating it as a programme so it can be skipped");
        EnterFeature(probe.Playlist, probe.Time, mini: true);
    }

    private bool IsFeature(uint playlist)
    {
        if (!_disc.FeaturePlaylists.TryGetValue(playlist, out var duration))
        {
            duration = _disc.ResolvePlaylistDuration(playlist);
            // A length that cannot be read, zero or below, never counts as a feature.
            if (duration <= TimeSpan.Zero)
                return false;

            // HashSet.Add returns false on a repeat, so each playlist resolved from the disc is
            // logged only once.
            if (_resolved.Add(playlist))
                MediaLog.Write($"[bluray] playlist {playlist} ({duration:g}) is not in the title list; " +
                               "read from the disc directly");
        }

        if (duration >= ThresholdFor(playlist))
            return true;

        // The rejection is logged again only when a different playlist is rejected, so a menu loop
        // replaying one playlist logs once.
        if (_lastRejected != playlist)
        {
            _lastRejected = playlist;
            MediaLog.Write($"[bluray] playlist {playlist} ({duration:g}) is too short to be the feature; " +
                           "staying in the menu");
        }
        return false;
    }

    private TimeSpan ThresholdFor(uint playlist)
    {
        uint title = _state.Title;
        var takesArguments = title is >= 1 and < 65535;
        var usesBdj = _disc.Summary.UsesBdj;
        var declaredMenuLoop = _disc.PlaylistsWithMenus.Contains(playlist);
        // The 60-second threshold applies only to a non-BD-J title in 1..65534 whose playlist has
        // no declared menu. Every other case needs five minutes.
        return (takesArguments && !usesBdj && !declaredMenuLoop) ? ShortFeatureThreshold : FeatureThreshold;
    }

    // --- The disc's choices, gathered before the feature is handed to mpv.
    //     The window opens on the playlist event and runs a few hundred
    //     milliseconds. A playlist the disc announces nothing for plays once
    //     it closes, with its own defaults. ---

    private void AnnounceFeature()
    {
        // The feature is announced only once FeatureWindow has passed since EnterFeature, so track
        // events that arrive right after the playlist are counted.
        if (_pendingFeature is not { } pending || DateTime.UtcNow < _featureDeadline) return;

        var decided = _heardAudioChoice || _heardSubtitleChoice;
        _pendingFeature = null;
        var start = new BlurayFeatureStart(pending.Playlist, At(pending.Time),
            _audioStream, _subtitleStream, _subtitlesVisible, _pendingFeatureMini);
        // Recording the tracks already reported keeps AnnounceTracks from reporting the same
        // choice a second time as a mid-film change.
        _announcedTracks = new BlurayTrackChoice(_audioStream, _subtitleStream, _subtitlesVisible);

        MediaLog.Write($"[bluray] the disc is playing playlist {pending.Playlist} " +
                       $"(disc chose audio {_audioStream}, " +
                       $"subtitle {_subtitleStream} {(_subtitlesVisible ? "on" : "off")}" +
                       $"{(decided ? "" : "; the disc never said, so this is the playlist's own default")})");
        FeatureStarted?.Invoke(start);
    }

    private BlurayTrackChoice? _announcedTracks;

    private void AnnounceTracks()
    {
        // The feature's own choices travel with FeatureStarted.
        if (_featurePlaylist is null || _pendingFeature is not null) return;

        var choice = new BlurayTrackChoice(_audioStream, _subtitleStream, _subtitlesVisible);
        if (choice == _announcedTracks) return;
        _announcedTracks = choice;

        MediaLog.Write($"[bluray] the disc changed its choice mid-film: audio {choice.Audio}, " +
                       $"subtitle {(choice.SubtitlesVisible ? choice.Subtitle.ToString() : "off")}");
        TracksChanged?.Invoke(choice);
    }

    private void EnterFeature(uint playlist, long time90k, bool mini = false)
    {
        _featurePlaylist = playlist;
        // The larger queue limit takes effect on the next WaitForRoom check. ExitFeature puts the
        // 1 MiB menu limit back.
        _queueLimit = FeatureQueuedBytes;
        _pendingFeature = (playlist, time90k);
        _pendingFeatureMini = mini;
        _featureDeadline = DateTime.UtcNow + FeatureWindow;
        // The heard flags are reset so that only choices made inside this feature's window count
        // as decided.
        _heardAudioChoice = _heardSubtitleChoice = false;
        _contentProbe = null;
        Publish(_state with { OverlayVisible = false });
        MediaLog.Write($"[bluray] feature playlist {playlist} at {At(time90k):hh\\:mm\\:ss} — playing it in " +
                       "session; waiting for the disc to name its streams");
    }

    private void ExitFeature()
    {
        if (_featurePlaylist is not { } playlist) return;

        MediaLog.Write($"[bluray] the disc left playlist {playlist}; its menus have the screen again");
        _featurePlaylist = null;
        _pendingFeature = null;
        _queueLimit = MenuQueuedBytes;
        FeatureEnded?.Invoke();
    }

    private void ExpireStill()
    {
        if (!_still || DateTime.UtcNow < _stillUntil) return;
        SkipStill();
    }

    /// <summary>Skips a still image the disc is showing.</summary>
    public void SkipStill()
    {
        // Does nothing when no still is active, so keys and clicks call into the engine's
        // SkipStill only during a still.
        if (!_still) return;
        _still = false;
        _stillUntil = DateTime.MaxValue;
        _engine.SkipStill();
        Publish(_state with { StillActive = false });
    }

    private void Fail(BlurayFailure reason)
    {
        // After Dispose the viewer is shutting the film down, and whatever
        // came back in that moment is the symptom of having closed the
        // engine, not the other way round.
        var reportable = !_closing;
        _stopping = true;
        CloseCurrent();
        if (reportable) Failed?.Invoke(reason);
    }

    private void CloseCurrent()
    {
        lock (_gate)
        {
            _current.Closed = true;
            foreach (var s in _segments.Values)
                s.Closed = true;    // readers of a session being wound down are released
            Monitor.PulseAll(_gate);
        }
    }

    private void Publish(BlurayMenuState state)
    {
        lock (_stateGate)
        {
            // Equal states are dropped under the lock, and the event is raised outside it, so a
            // handler can call back into the session.
            if (state == _state)
                return;
            _state = state;
        }
        StateChanged?.Invoke(state);
    }

    // ------------------------------------------------------------------
    // the media source mpv reads
    // ------------------------------------------------------------------

    /// <summary>
    /// Copies up to <paramref name="capacity"/> bytes of one segment into
    /// native memory. Blocks until the pump has produced data, and returns
    /// zero when the segment is drained and closed.
    /// </summary>
    /// <remarks>
    /// Blocking here, on mpv's own demuxer thread, is what throttles the whole
    /// chain: the pump waits for room before reading the next chunk off the
    /// disc.
    /// </remarks>
    internal int ReadSegment(int segmentId, nint buffer, int capacity)
    {
        byte[] chunk;
        while (true)
        {
            lock (_gate)
            {
                // A segment id that is not registered is still readable when it is the current
                // segment; any other unknown id reads as drained and returns zero.
                if (!_segments.TryGetValue(segmentId, out var segment))
                {
                    if (segmentId != _current.Id)
                        return 0;
                    segment = _current;
                }

                if (segment.Chunks.Count == 0)
                {
                    // Stopping ends every blocked read with zero, even on a segment that was never
                    // closed, so mpv's demuxer thread cannot hang on a session that is winding
                    // down.
                    if (segment.Closed || _stopping)
                        return 0;

                    // The 100 ms timeout makes the reader check the stop flag again even if no
                    // pulse ever arrives.
                    Monitor.Wait(_gate, 100);
                    continue;
                }

                chunk = segment.Chunks.Peek();

                // Whatever does not fit stays queued — dropping here would
                // corrupt the transport stream rather than cost a picture.
                if (chunk.Length <= capacity)
                {
                    segment.Chunks.Dequeue();
                    segment.Bytes -= chunk.Length;
                }
                else
                {
                    // A chunk larger than the buffer is split: the head is returned now and the
                    // tail goes back to the front of the queue, so the byte order of the transport
                    // stream is kept. Example: a 6144-byte chunk read with capacity 4096 returns
                    // 4096 bytes and leaves a 2048-byte tail at the head of the queue.
                    var head = chunk.AsSpan(0, capacity).ToArray();
                    var tail = chunk.AsSpan(capacity).ToArray();
                    segment.Chunks.Dequeue();

                    // A Queue cannot replace its front in place.
                    var others = segment.Chunks.ToArray();
                    segment.Chunks.Clear();
                    segment.Chunks.Enqueue(tail);
                    foreach (var other in others)
                        segment.Chunks.Enqueue(other);
                    // Only the head leaves the queue. Bytes drops by the head's length, and the
                    // tail's bytes are still counted against the queue limit.
                    segment.Bytes -= head.Length;
                    chunk = head;
                }
                // Wakes the pump, which may be blocked in WaitForRoom now that bytes have left the
                // queue.
                Monitor.PulseAll(_gate);
            }
            break;
        }

        // The copy into native memory happens outside the lock, so a slow copy never holds up the
        // pump.
        Marshal.Copy(chunk, 0, buffer, chunk.Length);
        return chunk.Length;
    }

    /// <summary>Keeps the current segment registered while mpv reads it.</summary>
    internal void EnsureSegment(int segmentId)
    {
        lock (_gate)
        {
            // Only the current segment can be registered here. An id that is not current is
            // ignored.
            if (segmentId == _current.Id)
                _segments.TryAdd(segmentId, _current);
        }
    }

    // ------------------------------------------------------------------
    // session management
    // ------------------------------------------------------------------

    // Pointer motion is sent only when it moved, and no more often than this.
    private static readonly TimeSpan MouseInterval = TimeSpan.FromMilliseconds(50);

    private int _lastMouseX = -1, _lastMouseY = -1;
    private DateTime _lastMouseSent = DateTime.MinValue;

    /// <summary>A remote key: play/pause, stop, navigation.</summary>
    public void SendKey(uint key)
    {
        if (_stopping) return;
        SkipStill();  // a press on a still image means the viewer has seen enough
        // The high bit is set on every key before it goes to the engine.
        _engine.SendKey(key | 0x80000000u);
    }

    /// <summary>Mouse motion over the disc menu, in menu coordinates.</summary>
    public void MoveMouse(int x, int y)
    {
        if (_stopping) return;
        // Motion to the same point, or within 50 ms of the last send, is dropped. A throttled move
        // is not stored, so moving back to it later is still sent.
        if (x == _lastMouseX && y == _lastMouseY) return;
        var now = DateTime.UtcNow;
        if (now - _lastMouseSent < MouseInterval) return;
        _lastMouseX = x;
        _lastMouseY = y;
        _lastMouseSent = now;
        _engine.MoveMouse(x, y);
    }

    /// <summary>A pointer activation at a menu position.</summary>
    public void ClickMouse(int x, int y)
    {
        if (_stopping) return;
        SkipStill();  // a click on a still image advances it
        _engine.ClickMouse(x, y);
    }

    /// <summary>Calls up the disc's top menu.</summary>
    public void CallTopMenu() => _engine.CallTopMenu();

    /// <summary>Asks the disc to seek within the current title.</summary>
    public void SeekTime(TimeSpan position)
    {
        if (_stopping) return;
        // Position is converted to 90 kHz ticks, with negatives clamped to 0. For example, 90 s
        // becomes 8,100,000.
        var time90k = (ulong)Math.Max(0, position.TotalSeconds * 90_000);
        MediaLog.Write($"[bluray] asking the disc to seek to {position:hh\\:mm\\:ss}");
        _engine.SeekTime(time90k);
    }

    /// <summary>
    /// Asks for a seek on the film's stream. Only the current, open film
    /// segment accepts one; the seek itself starts in <see cref="BeginStreamSeek"/>.
    /// </summary>
    public bool RequestStreamSeek(int segmentId, TimeSpan target)
    {
        lock (_gate)
        {
            // A seek is accepted only on the current film segment while it is open; anything else
            // returns false and nothing is queued.
            if (_stopping || segmentId != _current.Id || _current.Closed || !_current.Film) return false;
            _pendingStreamSeek = (segmentId, target);
            return true;
        }
    }

    internal bool IsFilmSegment(int segmentId)
    {
        lock (_gate)
            return _segments.TryGetValue(segmentId, out var segment) ? segment.Film
                 : segmentId == _current.Id && _current.Film;
    }

    internal bool BeginStreamSeek(int segmentId)
    {
        TimeSpan target;
        lock (_gate)
        {
            // The seek begins only for the same segment that requested it and only while that
            // segment is still current.
            if (_pendingStreamSeek is not { } request || request.Id != segmentId || segmentId != _current.Id)
                return false;

            _pendingStreamSeek = null;
            target = request.Target;
            // Nothing queued is still wanted.
            _current.Chunks.Clear();
            _current.Bytes = 0;
            // Until the deadline (StreamSeekTimeout, four seconds), Enqueue drops incoming data.
            // LandStreamSeek ends the hold earlier when the disc reports the seek.
            _streamSeek = (segmentId, DateTime.UtcNow + StreamSeekTimeout);
            _streamSeekLanding = null;
            Monitor.PulseAll(_gate);
        }
        // SeekTime is called outside the gate so the engine call never runs under the lock.
        SeekTime(target);
        return true;
    }

    public event Action? RefreshRefused;

    internal void OnRefreshRefused() => RefreshRefused?.Invoke();

    /// <summary>
    /// Releases the queue once the disc has landed, and keeps the landing
    /// point for the player.
    /// </summary>
    private bool LandStreamSeek(long time90k)
    {
        lock (_gate)
        {
            if (_streamSeek is null) return false;
            _streamSeek = null;
            _streamSeekLanding = At(time90k);
            Monitor.PulseAll(_gate);
        }
        MediaLog.Write($"[bluray] the disc landed at {At(time90k):hh\\:mm\\:ss\\.ff} inside the film's stream");
        return true;
    }

    /// <summary>The position the last seek actually landed on, consumed once.</summary>
    public TimeSpan? TakeStreamSeekLanding()
    {
        lock (_gate)
        {
            var landing = _streamSeekLanding;
            _streamSeekLanding = null;
            return landing;
        }
    }

    public void SetRate(bool playing) => _engine.SetRate(playing);

    public void Dispose()
    {
        // _closing is set before the engine is closed, so the Ended item and failures caused by
        // the shutdown are neither logged nor reported.
        _closing = true;
        _stopping = true;
        CloseCurrent();

        BlurayMenuProtocol.Release(Id);
        _engine.Overlay -= OnOverlay;
        _engine.Dispose();
        // Join is limited to two seconds, so Dispose returns even if the pump is stuck inside the
        // engine.
        _pump?.Join(TimeSpan.FromSeconds(2));
        _pump = null;
        _compositor.FrameReady -= OnComposited;
        _compositor.Reset();

        MediaLog.Write("[bluray] menu session closed");
    }

    private sealed class Segment(int id, bool film = false)
    {
        public readonly int Id = id;
        // Whether the segment carries a film.
        public bool Film = film;
        public readonly Queue<byte[]> Chunks = new();
        public int Bytes;
        public bool Closed;
        public bool Produced;
    }

    private static readonly TimeSpan StreamSeekTimeout = TimeSpan.FromSeconds(4);
    private (int Id, DateTime Deadline)? _streamSeek;
    private (int Id, TimeSpan Target)? _pendingStreamSeek;
    private TimeSpan? _streamSeekLanding;
}
