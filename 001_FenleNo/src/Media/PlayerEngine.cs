/*
 * Holds the player's bindable playback state and drives one libmpv player, or a native DSD session
 * for some audio-only sources, from Start. Start resolves an audio output plan, builds mpv
 * options, wires mpv's events back into the engine and registers the SACD, DSD or Blu-ray
 * protocols it needs. It then either enters the disc menu or loads the source. For Blu-ray titles,
 * SeekDisc asks the disc protocol for a percentage to seek to. OnDiscSeekLanded, run from mpv's
 * playback restarts or from a ten-second fallback, rebuilds the title position from mpv's clock
 * plus a stored offset.
 */
using System;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Asio;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Bluray;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Sacd;
using FenleNo.Core.Services;
using Microsoft.UI.Dispatching;

namespace FenleNo.Media;

/// <summary>
/// Playback state for the UI. Forwarded from libmpv on its own thread and
/// re-raised on the Dispatcher thread, where Bindable properties are safe to
/// change.
/// </summary>
public sealed partial class PlayerEngine : ObservableObject, IDisposable
{
    /// <summary>
    /// ReleaseClockLater posts its delayed work back onto this queue, so the properties it touches
    /// are changed on the dispatcher thread.
    /// </summary>
    private readonly DispatcherQueue _dispatcher;
    /// <summary>
    /// Null until Start has initialized a player; the disc methods below check it before use and
    /// return early when it is absent.
    /// </summary>
    private MpvPlayer? _mpv;
    private MediaSource? _source;
    private bool _applyingRemote;   // suppresses write-back while pushing External state in

    [ObservableProperty] private double position;
    [ObservableProperty] private double duration;
    [ObservableProperty] private bool isPaused = true;
    [ObservableProperty] private double speed = 1.0;
    [ObservableProperty] private double volume = 100;
    [ObservableProperty] private double bufferedTo;
    [ObservableProperty] private bool isMuted;
    [ObservableProperty] private bool isSeeking;
    [ObservableProperty] private bool isBuffering;
    [ObservableProperty] private bool hasEnded;
    [ObservableProperty] private string title = "";

    // Source format facts, straight from the container and picture headers.
    [ObservableProperty] private long videoWidth;
    [ObservableProperty] private long videoHeight;
    [ObservableProperty] private double containerFps;
    [ObservableProperty] private double pictureFps;
    /// <summary>
    /// Used by UpdatePictureFps only when the container gives no rate (zero or less).
    /// </summary>
    private double _estimatedFps;

    // Picture format, from the source and the display's own EDID.
    [ObservableProperty] private string? hdrFormat;
    [ObservableProperty] private bool videoIsHdr;
    [ObservableProperty] private bool videoParamsKnown;
    [ObservableProperty] private string videoCodec = "";

    // Codecs and audio parameters, so it's clear what the current output path
    // is doing (direct, passthrough or resampling).
    [ObservableProperty] private string audioCodec = "";
    [ObservableProperty] private string audioOutFormat = "";
    [ObservableProperty] private long videoBitrate;
    [ObservableProperty] private long audioBitrate;
    [ObservableProperty] private long droppedFrames;
    [ObservableProperty] private string? mediaArtist;
    [ObservableProperty] private string? mediaAlbum;

    // Video tracks. VO vulkan is the right output for this GPU (HDR passthrough),
    // which on AMD rules out register_callback/wid GL embedding; the Composition
    // swapchain panel is the only way to render inside the app.
    [ObservableProperty] private bool hasVideoTrack;
    [ObservableProperty] private string decoderName = "";
    [ObservableProperty] private string audioFormatLabel = "";
    [ObservableProperty] private int rotation;
    [ObservableProperty] private string aspectOverride = "-1";
    [ObservableProperty] private double videoZoom;
    [ObservableProperty] private bool flipHorizontal;
    [ObservableProperty] private bool flipVertical;
    [ObservableProperty] private VideoDisplayMode displayMode;
    [ObservableProperty] private double panX;
    [ObservableProperty] private double panY;

    // Shown once, if the measured bars plainly do not match what the screen asked for. A fact,
    // not a verdict.
    [ObservableProperty] private string? letterboxHint;
    [ObservableProperty] private bool subtitlesVisible = true;
    [ObservableProperty] private double subtitleFontScale = 1.0;        // SRT/plain subtitles
    [ObservableProperty] private double subtitleAssScale = 1.0;         // animated (ASS) subtitles

    // Reading-subtitle setup: weight, outline and shadow of text subtitles, and how far
    // captions are lifted.
    [ObservableProperty] private bool subtitleTextBold = false;  // mpv sub-bold
    [ObservableProperty] private double subtitleTextOutline = PlayerPreferences.DefaultSubtitleTextOutline;        // mpv sub-border-size, 0..Max
    [ObservableProperty] private double subtitleTextShadow;         // dark underlay under the text (mpv sub-shadow-offset), 0..Max
    [ObservableProperty] private double subtitleLift;              // how far captions are lifted, in percent, -60..60
    // How far subtitles show later (+) or sooner (-), in seconds. External cues are
    // shifted here; embedded text cues are re-timed through mpv's sub-delay; bitmaps
    // cannot be re-timed without re-rasterising and are left to the track delay row.
    [ObservableProperty] private double subtitleDelay;

    // How far sound follows the picture (+) or leads it (-), in seconds. Shown on
    // the audio tracks menu beside the picture's delay control; the global part of
    // it is PlayerPreferences.GlobalAudioDelayMs.
    [ObservableProperty] private double audioDelay;

    // Blu-ray discs: title selection and the parent-supplied menu state.
    private BlurayDisc? _disc;
    private long _discSession;
    private string? _discUrl;
    private double _discDuration;
    // Where the current play link starts in the title's own timeline: the landing
    // position minus mpv's clock, re-anchored only when it moves by more than
    // DiscClockJumpThreshold.
    private double _discTimeOffset;
    /// <summary>
    /// Set by SeekDisc; cleared once a landing is read, after two restarts that bring none, or by
    /// the ten-second fallback in ReleaseClockLater.
    /// </summary>
    private bool _discLandingPending;
    /// <summary>
    /// Counts playback restarts that arrived while a landing was pending but none could be taken;
    /// at two, OnDiscSeekLanded stops waiting.
    /// </summary>
    private int _discRestartsWithoutLanding;
    private bool _handingOff;

    // Distance kept from the title's own end while asking for a position among its last
    // seconds.
    private const double DiscSeekEndMargin = 1;

    // How far a landing must move against mpv's clock before the title offset is re-anchored.
    private const double DiscClockJumpThreshold = 3;

    /// <summary>
    /// Non-null only while a menu session runs. EnterDiscMenu will not start a second one, and
    /// OnDiscSeekLanded takes landings from it instead of from the disc protocol.
    /// </summary>
    private BlurayMenuSession? _menu;
    private BlurayOverlayPresenter? _overlay;
    [ObservableProperty] private bool inDiscMenu;
    [ObservableProperty] private bool menuFeatureActive;
    [ObservableProperty] private BlurayMenuState menuState;
    [ObservableProperty] private bool menuFeatureIsMini;
    bool _igVisible;
    int _igContentGeneration;
    bool _menuFeatureIgUnconfirmed;
    private bool _menuFeatureIgScenery;
    int _menuFeatureIgGenAtEntry;
    int _menuFeatureProbesLeft;
    DispatcherQueueTimer? _menuFeatureProbe;
    const int MenuFeatureProbeMs = 300;
    const int MenuFeatureProbeAttempts = 3;
    string? _featureSegmentUrl;
    bool _zeroCopyOnScreen;
    int _featureWatchdog;
    [ObservableProperty] private string? discMenuFailure;
    int _menuSeek;
    bool _menuSeekInFlight;
    double? _pendingMenuSeek;  // latest-wins trailing edge: one feed away

    private string? _planDeviceId;
    private bool _parsedDsdSource;
    private AudioSourceProfile _sourceProfile;
    [ObservableProperty] private bool sacdMultichannel;
    private string? _sacdAlbum;
    private string? _sacdAlbumArtist;
    private const string AudioOutputLostMarker = "Failed to initialize audio driver";
    private int _audioRecovering;
    private const int AudioRecoveryAttempts = 16;
    private bool _pauseAsked;
    private bool _spdifHeldForSpeed;
    private PlayerVolumeController? _volumeController;
    private bool _seekableCacheSuspended;
    private const double MinimumCacheLeadToRefill = 3;
    private const double MinimumSubtitleEdgeClearance = 2;
    private const double SubtitleTopPadding = 1;
    private const double MaximumSubtitlePosition = 150;
    private const double ScriptBottomMarginAllowance = 4;
    private const double PictureSubtitleAnchor = 87;
    private const double SmallestUsefulBar = 1;
    private const double SubtitleLineHeight = 8;
    private const double ControlsGap = 1;
    private bool? _dialogueBandAware;
    private bool? _dialogueMarginAware;
    private bool? _dialogueFitAware;
    private bool? _coverAware;
    private bool? _feetAware;
    private bool? _headAware;
    private const double PicturePlaneAspect = 16.0 / 9.0;
    private string? _subtitleBlending;

    private const int LetterboxProbeTickMs = 300;
    private const double LetterboxProbeQuickSpacing = 0.3;
    private const double LetterboxProbeSpacing = 1;
    private const int LetterboxProbeQuickReadings = 12;
    private const int LetterboxProbeMinReadings = 6;
    private const double LetterboxProbeStableSeconds = 2.5;
    private const double LetterboxProbeGiveUpSeconds = 90;
    private const double LetterboxProbeMaxStep = 2;
    private const int LetterboxProbeMaxErrors = 10;
    private const double LetterboxMinActiveFraction = 0.5;
    private const double LetterboxSymmetryTolerance = 0.02;
    private const int LetterboxBlackLevel = 9;
    private bool _letterboxProbeActive;
    private DispatcherQueueTimer? _letterboxProbeTimer;
    private int _letterboxReadings;
    private double? _letterboxLastAt;
    private double _letterboxSeen;
    private double _letterboxStableSeen;
    private int _letterboxErrors;
    private bool _letterboxProbeReading;
    private int _letterboxProbeGeneration;
    private string? _letterboxProbeLastError;
    private (int, int, int, int, int, int)? _letterboxUnion;
    private (double Top, double Bottom, double Left, double Right)? _letterbox;
    private bool _letterboxUnavailable;

    private DispatcherQueueTimer? _renderPassTimer;
    private BlurayFeatureStart? _discTracks;
    private string? _externalSubtitleShowing;
    private const string ColorspaceHint = "target-colorspace-hint";
    private int _colorspaceGeneration;
    private string? _colorspaceHintWanted;
    private bool _dolbyVisionSeen;
    private int _renderPassStable;
    private const int RenderPassSettleTicks = 5;
    private (bool, bool) _renderPassReading;
    private (bool, bool)? _renderPassBaseline;
    private int _renderPassLooks;
    private const string EnhancementLayerPass = "enhancement layer";
    private const string ReshapingPass = "reshaping";

    private const string ChannelPlacementLabel = "cdplace";
    private const string ChannelListenLabel = "cdlisten";
    private string? _placedLayout;
    private int _channelListenGeneration;
    private const int ChannelListenRetries = 6;
    private const double SilentChannelDb = -70;
    private const double LeastJudgedDb = -40;
    private const double LeastSoundEntropy = 0.3;
    private const double MostSoundFlatness = 1;
    private const double SurroundLevel = 0.707;

    private NativeDsdSession? _native;
    private DispatcherQueueTimer? _nativeTimer;
    private bool _nativeLoopFile;            // mpv loop-file, held by the native path too

    public ObservableCollection<VideoTrackInfo> VideoTracks { get; } = new();
    public ObservableCollection<AudioTrackInfo> AudioTracks { get; } = new();
    public ObservableCollection<SubtitleTrackInfo> SubtitleTracks { get; } = new();
    public ObservableCollection<ChapterInfo> Chapters { get; } = new();
    public ObservableCollection<PlaylistEntryInfo> Playlist { get; } = new();

    [ObservableProperty] private long selectedVideoId = -1;
    [ObservableProperty] private long selectedAudioId = -1;
    [ObservableProperty] private long selectedSubtitleId = -1;

    List<ChapterInfo> _discChapters = new();
    IReadOnlyList<BlurayStream> _discAudioStreams = Array.Empty<BlurayStream>();
    IReadOnlyList<BlurayStream> _discSubtitleStreams = Array.Empty<BlurayStream>();
    [ObservableProperty] private int discTitleIndex = -1;
    private (int Width, int Height) _menuPlane = (1920, 1080);
    [ObservableProperty] private bool discMenuOwnsInput = true;
    private readonly Dictionary<string, double> _segmentStarts = new(StringComparer.Ordinal);
    private int _dopContainerBits = 32;
    private readonly ConcurrentDictionary<string, (AudioSourceProfile Profile, bool DsdByContent)> _probedSources = new();
    public ObservableCollection<SacdAreaOption> SacdAreas { get; } = new();
    private List<SacdTrack> _sacdTracks = new();
    private long _audioIdPlaying = -1;
    /// <summary>
    /// The last audio-spdif value Start handed to mpv, or empty when the options held none.
    /// </summary>
    private string _spdifOffered = "";
    public string SubtitleEncoding { get; private set; } = "auto";
    public DolbyVisionRendering DolbyVisionRendering { get; private set; } = DefaultDolbyVisionRendering;
    private DateTime _renderPassWatchDue = DateTime.MinValue;
    public ObservableCollection<AudioBadge> AudioBadges { get; } = new();
    private List<string> _nativePlaylistUrls = new();

    public PlayerEngine(DispatcherQueue dispatcher)
    {
        _dispatcher = dispatcher;
        // Subscribed here and again in every Start, which removes each handler first, so each
        // handler stays attached at most once.
        PlayerPreferences.GlobalAudioDelayChanged += ApplyAudioDelay;
        PlayerPreferences.DeinterlaceChanged += ApplyDeinterlace;
    }

    private void UpdatePictureFps()
    {
        // The container rate wins when positive; otherwise the estimate is used. For example, a
        // container rate of 0 and an estimate of 23.976 give 23.976.
        double fps = ContainerFps > 0 ? ContainerFps : _estimatedFps;
        // Differences under 0.01 fps are dropped, so small estimate jitter raises no
        // PropertyChanged.
        if (Math.Abs(fps - PictureFps) < 0.01) return;
        PictureFps = fps;
    }

    /// <summary>
    /// True while mpv reports an output format beginning with "spdif", which means the audio is
    /// passed through rather than decoded.
    /// </summary>
    public bool IsBitstreaming => AudioOutFormat.StartsWith("spdif", StringComparison.Ordinal);

    private static double GlobalAudioDelay => PlayerPreferences.GlobalAudioDelayMs / 1000.0;

    /// <summary>
    /// Adds the per-file delay to the global one in seconds, rounded to milliseconds. For example,
    /// 0.1 s plus a global 40 ms gives 0.14.
    /// </summary>
    public double EffectiveAudioDelay => Math.Round(AudioDelay + GlobalAudioDelay, 3);

    public event EventHandler<bool>? Ended;
    public event EventHandler<string>? Failed;
    public event EventHandler? Loaded;

    public MediaSource? Source => _source;

    /// <summary>
    /// A session counts as alive with a running mpv player or with a native DSD session, since the
    /// native path can run without mpv.
    /// </summary>
    public bool IsAlive => _mpv is { IsAlive: true } || _native != null;

    public void Start(MediaSource source, nint videoHostHandle, BlurayDisc? disc = null, bool startInDiscMenu = false)
    {
        // The window ends the previous session with Dispose, which also lets these go, so each
        // session takes them again (removed first, so they are never held twice).
        PlayerPreferences.GlobalAudioDelayChanged -= ApplyAudioDelay;
        PlayerPreferences.GlobalAudioDelayChanged += ApplyAudioDelay;
        PlayerPreferences.DeinterlaceChanged -= ApplyDeinterlace;
        PlayerPreferences.DeinterlaceChanged += ApplyDeinterlace;
        // Per-source state is reset before anything loads, so values from the previous source
        // never appear beside the new one.
        _source = source;
        _disc = disc;
        DiscMenuFailure = null;
        Title = source.Title;
        _externalSubtitleShowing = null;
        ExternalSubtitleBeforeLoad = null;
        _sourceProfile = default;
        OutputPlan = null;
        TitleFromMetadata = false;
        // A zero window handle means there is no video surface, and the session is treated as
        // audio only.
        bool audioOnly = videoHostHandle == IntPtr.Zero;
        // The SACD table of contents is read before the output plan is resolved, so
        // SacdMultichannel and _sacdTracks are ready for LoadSource.
        if (source.Kind == MediaSourceKind.SacdIso)
            ReadSacdToc(source);
        if (audioOnly)
        {
            // Only audio-only sessions try the native path first. If the native session cannot
            // start, the plan is resolved again with false, and the session goes on through mpv.
            ResolveOutputPlan(source, true);
            if (OutputPlan is { Mode: DsdOutputMode.Native })
            {
                if (TryStartNative(source)) return;
                ResolveOutputPlan(source, false);
            }
        }

        var options = BuildOptions(source, videoHostHandle, audioOnly, OutputPlan, _disc != null);
        // Keeps the audio-spdif value actually offered. When the options contain no such key, the
        // default pair yields a null Value and the result becomes "".
        _spdifOffered = options.LastOrDefault(o => o.Key == "audio-spdif").Value ?? "";
        _spdifHeldForSpeed = false;

        var mpv = new MpvPlayer(_dispatcher);
        mpv.LogMessage += (_, text) => OnMpvLog(text);
        mpv.PropertyChanged += OnMpvProperty;
        mpv.FileLoaded += OnFileLoaded;
        mpv.EndFile += OnEndFile;
        // After each restart, seeking and buffering flags are cleared, then any pending disc
        // landing and the menu segment bookkeeping are given a chance to run.
        mpv.PlaybackRestart += (_, _) =>
        {
            IsSeeking = false;
            IsBuffering = false;
            OnDiscSeekLanded();
            NoteMenuSegmentShown();
        };
        // An engine shutdown is reported to listeners as a playback failure.
        mpv.Shutdown += (_, _) => Failed?.Invoke(this, Loc.T("Media_ErrorEngineStopped"));
        mpv.Create(options);
        // The protocols are registered after Create and before Initialize, and _mpv is assigned
        // only once Initialize has returned.
        if (source.Kind == MediaSourceKind.SacdIso)
            mpv.RegisterSacdProtocol();
        if (audioOnly)
            mpv.RegisterDsdProtocols();
        if (_disc != null)
        {
            mpv.RegisterBlurayProtocol();
            mpv.RegisterBlurayMenuProtocol();
        }
        mpv.Initialize();
        _mpv = mpv;
        _colorspaceHintWanted = null;
        _placedLayout = null;
        // The generation is bumped so it differs from any value captured before this Start.
        _channelListenGeneration++;
        ObserveAll(mpv);
        // PrepareDisc picks a title without loading it, because the load happens just below.
        if (_disc != null)
            PrepareDisc();
        // When the menu cannot start, the code falls through and plays the source as a plain title
        // instead.
        if (startInDiscMenu && EnterDiscMenu()) return;
        LoadSource(mpv, source, SacdMultichannel, _sacdTracks, OutputPlan);
    }

    public BlurayDisc? Disc => _disc;

    public IReadOnlyList<BlurayTitleSummary> DiscTitles =>
        _disc?.Titles ?? Array.Empty<BlurayTitleSummary>();

    private void PrepareDisc()
    {
        if (_disc == null) return;
        (_discSession, _discUrl) = BlurayProtocol.Publish(_disc, OnDiscRefreshRefused);
        // The disc's main title is used when it has one (a non-negative index); otherwise the
        // first title is used.
        SelectDiscTitle(_disc.MainTitleIndex >= 0 ? _disc.MainTitleIndex : 0, reload: false);
    }

    public void SelectDiscTitle(int index, bool reload = true)
    {
        // Indexes outside the title list are ignored silently, leaving the current title in place.
        if (_disc == null || index < 0 || index >= _disc.Titles.Count) return;
        // Cleared so that track details from the previous title are not applied to this one.
        _discTracks = null;
        var summary = _disc.Titles[index];
        var (chapters, audioStreams, subtitleStreams) = _disc.SelectTitle(summary.Index);
        _discAudioStreams = audioStreams;
        _discSubtitleStreams = subtitleStreams;
        DiscTitleIndex = index;
        _discDuration = summary.Duration.TotalSeconds;
        // A new title starts with no clock offset; OnDiscSeekLanded re-anchors it after the first
        // seek.
        _discTimeOffset = 0;
        // Disc chapter numbers start at 1 and are turned into 0-based indexes. For example,
        // chapter 3 becomes Index 2.
        _discChapters = chapters
            .Select(c => new ChapterInfo { Index = c.Number - 1, Start = c.Start.TotalSeconds })
            .ToList();
        Duration = _discDuration;
        Replace(Chapters, _discChapters);
        // Reloading needs a published URL, which PrepareDisc sets up; without one, only the
        // title's metadata changes.
        if (reload && _discUrl != null)
            _mpv?.LoadFile(_discUrl);
    }

    private void SeekDisc(double seconds)
    {
        if (_disc == null || _discUrl == null || _mpv is not { } mpv) return;
        // The target is clamped between zero and DiscSeekEndMargin before the end. For example, a
        // request for 3605 s in a 3600 s title becomes 3599 s, and a negative request becomes 0.
        var target = TimeSpan.FromSeconds(Math.Clamp(seconds, 0, Math.Max(0, _discDuration - DiscSeekEndMargin)));
        IsSeeking = true;
        // Position jumps to the target at once; OnDiscSeekLanded corrects it when the picture
        // actually lands.
        Position = target.TotalSeconds;
        _discLandingPending = true;
        _discRestartsWithoutLanding = 0;
        // The disc protocol returns a fraction of the stream, which is scaled to a percentage. For
        // example, 0.25 becomes 25.
        double percent = BlurayProtocol.RequestSeek(_disc, target, TimeSpan.FromSeconds(_discDuration)) * 100;
        // Round-trip formatting with the invariant culture keeps a dot as the decimal separator
        // whatever the user's locale is.
        string at = percent.ToString("R", CultureInfo.InvariantCulture);
        bool accepted = mpv.Command(new[] { "seek", at, "absolute-percent+keyframes" });
        MediaLog.Write($"[bluray] seeking the disc to {target:hh\\:mm\\:ss\\.ff} (mpv at {at}%{(accepted ? "" : ", refused")})");
        // Starts the fallback in case no landing is ever reported for this seek.
        ReleaseClockLater(target);
    }

    private void ReleaseClockLater(TimeSpan target)
    {
        // After ten seconds, the check is posted back to the dispatcher so it runs beside the
        // other UI-thread state changes.
        Task.Delay(TimeSpan.FromSeconds(10)).ContinueWith(_ => _dispatcher.TryEnqueue(() =>
        {
            // It acts only if the landing is still pending and nothing has moved Position away
            // from the seek target since.
            if (_discLandingPending && Position == target.TotalSeconds)
            {
                // Setting the count to 1 means one more failed attempt inside OnDiscSeekLanded
                // reaches the limit of two. Pending is then cleared here in any case.
                _discRestartsWithoutLanding = 1;
                OnDiscSeekLanded();
                _discLandingPending = false;
            }
        }));
    }

    private void OnDiscSeekLanded()
    {
        // Restarts that do not follow a SeekDisc are ignored.
        if (!_discLandingPending) return;
        if (_disc == null || _mpv is not { } mpv)
        {
            _discLandingPending = false;
            return;
        }
        // While mpv still reports seeking, the check waits for a later restart.
        if (mpv.GetFlag("seeking", false)) return;

        // During a menu session the landing comes from the menu; otherwise it comes from the disc
        // protocol.
        TimeSpan? landing = _menu != null ? _menu.TakeStreamSeekLanding() : BlurayProtocol.TakeLanding(_disc);
        if (landing is not { } landed)
        {
            // Two restarts without a landing end the wait, so Position keeps the value SeekDisc
            // gave it.
            if (++_discRestartsWithoutLanding >= 2)
                _discLandingPending = false;
            return;
        }

        _discLandingPending = false;
        double clock = mpv.GetDouble("time-pos", double.NaN);
        // Without a readable mpv clock, Position stays at the seek target.
        if (double.IsNaN(clock)) return;
        // Example: a landing at 125.0 s with mpv's clock at 5.0 s gives an offset of 120. Starting
        // from 0, that moves by more than 3, so the offset is re-anchored and Position becomes
        // 125. A later offset of 121.5 moves by only 1.5, so 120 is kept.
        double offset = landed.TotalSeconds - clock;
        if (Math.Abs(offset - _discTimeOffset) > DiscClockJumpThreshold)
            _discTimeOffset = offset;
        Position = clock + _discTimeOffset;
        MediaLog.Write($"[bluray] picture back at {Position:F2}s in the title (landed at {landed.TotalSeconds:F2}s, mpv clock {clock:F2}s)");
        // The subtitle delay is applied again now that the title position is known.
        ApplySubtitleDelay();
    }

    /// <summary>
    /// True while a menu is showing and no feature has been started from it.
    /// </summary>
    public bool DiscMenuIsPlaying => InDiscMenu && !MenuFeatureActive;

    public bool DiscHasMenus => _disc?.Summary?.MenusRunnable ?? false;

    public bool EnterDiscMenu()
    {
        // Fails without a disc or a player, and when a menu session is already running.
        if (_disc == null || _mpv == null || _menu != null) return false;
        // The reported reason depends on whether the disc uses BD-J.
        if (!_disc.Summary.MenusRunnable)
        {
            Failed?.Invoke(this, Loc.T(_disc.Summary.UsesBdj ? "Media_ErrorBlurayBdjMissing" : "Media_ErrorBlurayMenusUnavailable"));
            return false;
        }

        // The menu session is given a per-user folder under local application data.
        string cacheDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenleNo.WinUI", "bluray");
        var menu = BlurayMenuSession.Start(_disc, Loc.I.EffectiveLanguage, cacheDir, false);
        if (menu == null)
        {
            Failed?.Invoke(this, Loc.T("Media_ErrorBlurayMenusUnavailable"));
            return false;
        }

        _menu = menu;
        // The overlay presenter is created once and reused by later menu sessions.
        _overlay ??= new BlurayOverlayPresenter(_mpv);
        // The menu's colour space follows the current video gamma, or an empty string when mpv
        // reports none.
        UpdateMenuColorSpace(_mpv.GetString("video-params/gamma") ?? "");
        menu.OverlayChanged += OnMenuOverlay;
        menu.SegmentStarted += OnMenuSegment;
        menu.StateChanged += OnMenuState;
        menu.FeatureStarted += OnMenuFeature;
        menu.FeatureEnded += OnMenuFeatureEnded;
        menu.TracksChanged += OnMenuTracks;
        menu.RefreshRefused += OnDiscRefreshRefused;
        menu.Failed += OnMenuFailed;

        // The player is kept open at the end of each menu segment, and read-ahead is held to one
        // second and 32 MiB.
        _mpv.SetString("keep-open", "yes");
        _mpv.SetString("demuxer-readahead-secs", "1");
        _mpv.SetString("demuxer-max-bytes", "32MiB");
        // A menu has no title timeline, so duration, position, offset and chapters are emptied
        // until a feature starts.
        _discDuration = 0;
        _discTimeOffset = 0;
        _discChapters = new List<ChapterInfo>();
        Duration = 0;
        Position = 0;
        Replace(Chapters, new List<ChapterInfo>());
        // Menu segments are played at normal speed.
        if (Speed != 1)
            SetSpeed(1);
        InDiscMenu = true;
        string? hwdec = _mpv.GetString("hwdec-current");
        // Decoding counts as zero-copy only when a hardware decoder is named, is not "no", and
        // does not end in "-copy".
        _zeroCopyOnScreen = !string.IsNullOrEmpty(hwdec) && hwdec != "no"
                            && !hwdec.EndsWith("-copy", StringComparison.Ordinal);
        // The first menu segment replaces whatever mpv had loaded. Returning true tells Start not
        // to load the source.
        LoadMenuSegment(menu.FirstSegmentUrl, "replace", false);
        return true;
    }
}
