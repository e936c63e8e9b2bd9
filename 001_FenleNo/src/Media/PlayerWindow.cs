/*
 * Builds the media player window and keeps the state the rest of the partial class shares. The
 * constructor creates the playback engine, the live-translation controller and the chrome helpers,
 * then subscribes to their events. Handlers that touch the UI are posted onto the window's
 * DispatcherQueue. The many expression-bodied properties re-expose named controls from the
 * PlayerChrome instance, so other code can use them as if they were the window's own. A source
 * handed over before RootGrid has loaded waits in _pendingSource and is started from the Loaded
 * handler. Closing the window runs Teardown.
 */
using System.Runtime.InteropServices;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Live;
using FenleNo.Core.Models;
using FenleNo.Core.Native;
using FenleNo.Core.Services;
using Google.Protobuf;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using WinRT.Interop;
using Path = System.IO.Path;

namespace FenleNo.Media;

public sealed partial class PlayerWindow : Window
{
    /// <summary>
    /// The live-translation controller is built from the engine, so _engine is assigned before
    /// _live. The handlers wired below read both fields, so they are attached only after both
    /// objects exist.
    /// </summary>
    public PlayerWindow(MediaSourceResolver resolver, GrpcClientService grpc, LiveTranslationSettings liveSettings)
    {
        // InitializeComponent is called before anything else touches the window or its content.
        InitializeComponent();
        _resolver = resolver;
        _grpc = grpc;
        _liveSettings = liveSettings;
        _chrome = new MediaWindowChrome(this);
        _chromeUi = new PlayerChrome { Owner = this };
        // The engine receives the window's DispatcherQueue at construction. The handlers below
        // still post their own work through DispatcherQueue.TryEnqueue before touching the live
        // controller or UI.
        _engine = new PlayerEngine(DispatcherQueue);
        _live = new LiveTranslationController(_engine, liveSettings, grpc, resolver, DispatcherQueue);
        // Each engine seek is forwarded to the live-translation controller with the seek target,
        // through the dispatcher queue rather than inline in the Seeked callback.
        _engine.Seeked += target => DispatcherQueue.TryEnqueue(() => _live.HandleSeek(target));
        // A model notice appears twice. It is shown as on-screen text for ModelNoticeMilliseconds,
        // and it is raised as an automation notification. That notification uses MostRecent
        // processing under one fixed activity id, so a newer notice supersedes an older one still
        // waiting to be read.
        _live.ModelNotice += text => DispatcherQueue.TryEnqueue(() =>
        {
            _engine.ShowOsdText(text, LiveTranslationController.ModelNoticeMilliseconds);
            Announce(text, AutomationNotificationKind.Other, AutomationNotificationProcessing.MostRecent, "FenleNo.AiSubtitleModels");
        });
        // The sender and property name are ignored. Any property change on the live controller
        // rebuilds the whole subtitle list and refreshes the AI ring.
        _live.PropertyChanged += (_, _) => DispatcherQueue.TryEnqueue(() =>
        {
            BuildSubtitleList();
            RefreshSubtitleAiRing();
        });

        // The title comes from the localization lookup rather than a literal, so it follows the UI
        // language.
        Title = Loc.T("Media_Player");
        _chrome.ApplyTitleBarTheme(ElementTheme.Dark);
        // The default size is 1180 by 720 and the minimum is 940 by 420. The minimum is applied
        // after the default.
        _chrome.ApplyDefaultSize(1180, 720);
        _chrome.ApplyMinimumSize(940, 420);
        // The pattern both checks AppWindow for null and captures it. No Changed handler is
        // attached when there is no AppWindow.
        if (_chrome.AppWindow is { } appWindow)
        {
            appWindow.Changed += (_, args) =>
            {
                // Only position changes retrigger display matching; a resize alone returns here. A
                // move while the current UTC tick count is below _displaySettlingUntil is also
                // ignored. Example: the field defaults to 0, so before anything sets it, every
                // move passes this check and calls UpdateDisplayMatch(DisplayAsk.Automatic).
                if (!args.DidPositionChange) return;
                if (DateTime.UtcNow.Ticks < Volatile.Read(ref _displaySettlingUntil)) return;
                UpdateDisplayMatch(DisplayAsk.Automatic);
            };
        }
        // DisplaysSettled is a static event. This subscription keeps the window reachable from
        // DisplayMatch until the handler is removed.
        DisplayMatch.DisplaysSettled += OnDisplaysSettled;

        // These setup steps run once, here, after the title bar and sizes are applied.
        // DecorateTools fills _tools before localization and the menus are built.
        DecorateTools();
        ApplyLocalization();
        BuildStaticMenus();
        BuildHelp();
        SetupOverflow();
        SetupLyrics();

        // The video host is laid out again whenever the top or bottom bar changes size.
        TopBar.SizeChanged += (_, _) => LayoutHost();
        BottomBar.SizeChanged += (_, _) => LayoutHost();
        // A size change of the chrome redraws the buffered bar and the chapter tick marks against
        // the new size.
        _chromeUi.SizeChanged += (_, _) => { SyncBuffered(); BuildChapterTicks(); };
        // The window's own root takes the keys and pointer the same way the chrome does.
        RootGrid.KeyDown += Root_KeyDown;
        // PreviewKeyDown tunnels, so it sees a key before the focused element does. KeyDown
        // bubbles, so it sees only keys that nothing inside the grid marked handled.
        RootGrid.PreviewKeyDown += Root_PreviewKeyDown;
        RootGrid.PointerMoved += Root_PointerMoved;

        // The Loaded handler does four things in order. It marks the content ready, gives
        // KeyboardSink focus programmatically, ensures the chrome island exists, and only then
        // starts any source parked before load.
        RootGrid.Loaded += (_, _) =>
        {
            _contentReady = true;
            KeyboardSink.Focus(FocusState.Programmatic);
            EnsureChromeIsland();
            // The parked source is copied to a local and the field is cleared before Start runs,
            // so Start never sees the same source still pending. The disc-menu flag is passed
            // along and then reset.
            if (_pendingSource is { } source)
            {
                _pendingSource = null;
                Start(source, _pendingDiscMenu);
                _pendingDiscMenu = false;
            }
        };

        // All five collections share one handler that ignores what changed. Any add, remove or
        // reset in subtitle, audio or video tracks, chapters or the playlist only queues a track
        // refresh.
        _engine.PropertyChanged += Engine_PropertyChanged;
        foreach (var c in new System.Collections.Specialized.INotifyCollectionChanged[]
                 {
                     _engine.SubtitleTracks, _engine.AudioTracks, _engine.VideoTracks, _engine.Chapters,
                     _engine.Playlist,
                 })
        {
            c.CollectionChanged += (_, _) => QueueTrackRefresh();
        }
        // The screen-saver guard is installed against this window's handle, which comes from
        // MediaWindowChrome. The instance is kept in _screenSaverGuard.
        _screenSaverGuard = ScreenSaverGuard.Install(_chrome.Hwnd);
        _engine.Loaded += (_, _) => OnEngineLoaded();
        _engine.Ended += (_, played) => OnEnded(played);
        // The engine's failure message goes straight to ShowError.
        _engine.Failed += (_, message) => ShowError(message);
        _engine.OutputDeviceChangeRequested += OnOutputDeviceChangeRequested;
        _engine.VolumeController.Changed += OnVolumeRoutingChanged;
        // AudioSettings.Changed is static, like DisplaysSettled. The subscription ties the window
        // to it until the handler is detached.
        Core.Media.Audio.AudioSettings.Changed += OnAudioSettingsChanged;
        // Subtitle speech, system media controls and progress tracking are started last, after
        // every engine and collection handler is attached.
        StartSubtitleSpeech();
        StartMediaControls();
        StartProgressTracking();
        // Every cleanup for the subscriptions made above goes through Teardown, which runs when
        // the window closes.
        Closed += (_, _) => Teardown();
    }
    /// <summary>
    /// Decorates 19 chrome and track tool buttons and keys each resulting ToolChrome by its button
    /// in _tools. The indexer assignment means a second call overwrites entries instead of throwing
    /// on duplicate keys. The transport, mute and close buttons are not in this list, so this
    /// method gives them no entry.
    /// </summary>
    private void DecorateTools()
    {
        foreach (var b in new ButtonBase[]
                 {
                     DiscMenuButton, DiscTitlesButton, SubtitleButton, VideoTrackButton, AudioTrackButton,
                     ChaptersButton, PlaylistButton, OutputDeviceButton, AudioVolumeButton,
                     SpeedButton, VideoSettingsButton,
                     AudioSyncButton, RepeatButton, InfoButton, FullscreenButton, PinButton, HelpButton,
                     OverflowButton, LyricsButton,
                 })
        {
            _tools[b] = Decorate(b);
        }
    }

    /// <summary>
    /// Each property below is expression-bodied and reads the control from _chromeUi on every
    /// access. These controls belong to the PlayerChrome instance, not to the window's own markup.
    /// </summary>
    private Microsoft.UI.Xaml.Controls.Border ErrorPanel => _chromeUi.ErrorPanel;
    private Microsoft.UI.Xaml.Controls.TextBlock ErrorText => _chromeUi.ErrorText;
    private Microsoft.UI.Xaml.Controls.Border OsdPill => _chromeUi.OsdPill;
    private Microsoft.UI.Xaml.Controls.TextBlock OsdText => _chromeUi.OsdText;
    private Microsoft.UI.Xaml.Controls.TextBlock Announcer => _chromeUi.Announcer;
    private Microsoft.UI.Xaml.Controls.Border InfoPanel => _chromeUi.InfoPanel;
    private Microsoft.UI.Xaml.Controls.TextBlock InfoPanelTitle => _chromeUi.InfoPanelTitle;
    private Microsoft.UI.Xaml.Controls.Button InfoPanelCloseButton => _chromeUi.InfoPanelCloseButton;
    private Microsoft.UI.Xaml.Controls.StackPanel InfoPanelBody => _chromeUi.InfoPanelBody;
    private Microsoft.UI.Xaml.Controls.Border TopBar => _chromeUi.TopBar;
    private Microsoft.UI.Xaml.Controls.Border ProDemoBanner => _chromeUi.ProDemoBanner;
    private Microsoft.UI.Xaml.Controls.TextBlock ProDemoTitle => _chromeUi.ProDemoTitle;
    private Microsoft.UI.Xaml.Controls.TextBlock ProDemoBody => _chromeUi.ProDemoBody;
    private Microsoft.UI.Xaml.Controls.Button ProDemoUpgradeButton => _chromeUi.ProDemoUpgradeButton;
    private Microsoft.UI.Xaml.Controls.StackPanel FullscreenChromeGroup => _chromeUi.FullscreenChromeGroup;
    private Microsoft.UI.Xaml.Controls.Button ExitFullscreenButton => _chromeUi.ExitFullscreenButton;
    private Microsoft.UI.Xaml.Controls.Button CloseButton => _chromeUi.CloseButton;
    private Microsoft.UI.Xaml.Controls.StackPanel TitleGroup => _chromeUi.TitleGroup;
    private Microsoft.UI.Xaml.Controls.Image TitleLogo => _chromeUi.TitleLogo;
    private Microsoft.UI.Xaml.Controls.TextBlock TitleText => _chromeUi.TitleText;
    private Microsoft.UI.Xaml.Controls.TextBlock SubtitleLineText => _chromeUi.SubtitleLineText;
    private Microsoft.UI.Xaml.Controls.StackPanel CodecBadgeRow => _chromeUi.CodecBadgeRow;
    private Microsoft.UI.Xaml.Controls.Border BottomBar => _chromeUi.BottomBar;
    private Microsoft.UI.Xaml.Controls.Border DiscNavigator => _chromeUi.DiscNavigator;
    private Microsoft.UI.Xaml.Controls.TextBlock DiscKeyHint => _chromeUi.DiscKeyHint;
    private Microsoft.UI.Xaml.Controls.StackPanel DiscColourKeys => _chromeUi.DiscColourKeys;
    private Microsoft.UI.Xaml.Controls.Grid TimeRow => _chromeUi.TimeRow;
    private Microsoft.UI.Xaml.Controls.TextBlock PositionText => _chromeUi.PositionText;
    private Microsoft.UI.Xaml.Controls.TextBlock RemainingText => _chromeUi.RemainingText;
    private Microsoft.UI.Xaml.Controls.TextBlock DurationText => _chromeUi.DurationText;
    private Microsoft.UI.Xaml.Controls.Grid ScrubberArea => _chromeUi.ScrubberArea;
    private Microsoft.UI.Xaml.Controls.Border BufferedBar => _chromeUi.BufferedBar;
    private Microsoft.UI.Xaml.Controls.Canvas ChapterTicks => _chromeUi.ChapterTicks;
    private Microsoft.UI.Xaml.Controls.Slider Scrubber => _chromeUi.Scrubber;
    private Microsoft.UI.Xaml.Controls.Border SeekPreview => _chromeUi.SeekPreview;
    private Microsoft.UI.Xaml.Media.TranslateTransform SeekPreviewOffset => _chromeUi.SeekPreviewOffset;
    private Microsoft.UI.Xaml.Controls.Border SeekPreviewFrame => _chromeUi.SeekPreviewFrame;
    private Microsoft.UI.Xaml.Controls.Image SeekPreviewImage => _chromeUi.SeekPreviewImage;
    private Microsoft.UI.Xaml.Controls.ProgressRing SeekPreviewSpinner => _chromeUi.SeekPreviewSpinner;
    private Microsoft.UI.Xaml.Controls.TextBlock SeekPreviewTime => _chromeUi.SeekPreviewTime;
    private Microsoft.UI.Xaml.Controls.StackPanel VolumeGroup => _chromeUi.VolumeGroup;
    private Microsoft.UI.Xaml.Controls.ProgressRing BufferingRing => _chromeUi.BufferingRing;
    private Microsoft.UI.Xaml.Controls.Button MuteButton => _chromeUi.MuteButton;
    private Microsoft.UI.Xaml.Controls.FontIcon MuteIcon => _chromeUi.MuteIcon;
    private Microsoft.UI.Xaml.Controls.StackPanel TransportGroup => _chromeUi.TransportGroup;
    private Microsoft.UI.Xaml.Controls.Button PrevFileButton => _chromeUi.PrevFileButton;
    private Microsoft.UI.Xaml.Controls.Button PrevChapterButton => _chromeUi.PrevChapterButton;
    private Microsoft.UI.Xaml.Controls.Button Back10Button => _chromeUi.Back10Button;
    private Microsoft.UI.Xaml.Controls.FontIcon Back10Icon => _chromeUi.Back10Icon;
    private Microsoft.UI.Xaml.Controls.Button PlayPauseButton => _chromeUi.PlayPauseButton;
    private Microsoft.UI.Xaml.Controls.FontIcon PlayPauseIcon => _chromeUi.PlayPauseIcon;
    private Microsoft.UI.Xaml.Controls.Button ForwardButton => _chromeUi.ForwardButton;
    private Microsoft.UI.Xaml.Controls.FontIcon ForwardIcon => _chromeUi.ForwardIcon;
    private Microsoft.UI.Xaml.Controls.Button NextChapterButton => _chromeUi.NextChapterButton;
    private Microsoft.UI.Xaml.Controls.Button NextFileButton => _chromeUi.NextFileButton;
    private Microsoft.UI.Xaml.Controls.Border ToolCell => _chromeUi.ToolCell;
    private Microsoft.UI.Xaml.Controls.StackPanel TrackToolGroup => _chromeUi.TrackToolGroup;
    private Microsoft.UI.Xaml.Controls.Button DiscMenuButton => _chromeUi.DiscMenuButton;
    private Microsoft.UI.Xaml.Controls.Button DiscTitlesButton => _chromeUi.DiscTitlesButton;
    private Microsoft.UI.Xaml.Controls.StackPanel DiscTitleList => _chromeUi.DiscTitleList;
    private Microsoft.UI.Xaml.Controls.Button SubtitleButton => _chromeUi.SubtitleButton;
    private Microsoft.UI.Xaml.Controls.ProgressRing SubtitleAiRing => _chromeUi.SubtitleAiRing;
    private Microsoft.UI.Xaml.Controls.Border SubtitleAiWarning => _chromeUi.SubtitleAiWarning;
    private Microsoft.UI.Xaml.Controls.StackPanel SubtitleList => _chromeUi.SubtitleList;
    private Microsoft.UI.Xaml.Controls.Button VideoTrackButton => _chromeUi.VideoTrackButton;
    private Microsoft.UI.Xaml.Controls.StackPanel VideoTrackList => _chromeUi.VideoTrackList;
    private Microsoft.UI.Xaml.Controls.Button AudioTrackButton => _chromeUi.AudioTrackButton;
    private Microsoft.UI.Xaml.Controls.StackPanel AudioTrackList => _chromeUi.AudioTrackList;
    private Microsoft.UI.Xaml.Controls.Button ChaptersButton => _chromeUi.ChaptersButton;
    private Microsoft.UI.Xaml.Controls.StackPanel ChapterList => _chromeUi.ChapterList;
    private Microsoft.UI.Xaml.Controls.Button PlaylistButton => _chromeUi.PlaylistButton;
    private Microsoft.UI.Xaml.Controls.StackPanel PlaylistItems => _chromeUi.PlaylistItems;
    private Microsoft.UI.Xaml.Controls.Border ToolDivider => _chromeUi.ToolDivider;
    private Microsoft.UI.Xaml.Controls.StackPanel ChromeToolGroup => _chromeUi.ChromeToolGroup;
    private Microsoft.UI.Xaml.Controls.Button OutputDeviceButton => _chromeUi.OutputDeviceButton;
    private Microsoft.UI.Xaml.Controls.FontIcon OutputDeviceIcon => _chromeUi.OutputDeviceIcon;
    private Microsoft.UI.Xaml.Controls.TextBlock OutputModeText => _chromeUi.OutputModeText;
    private Microsoft.UI.Xaml.Controls.StackPanel OutputDeviceList => _chromeUi.OutputDeviceList;
    private Microsoft.UI.Xaml.Controls.Button AudioVolumeButton => _chromeUi.AudioVolumeButton;
    private Microsoft.UI.Xaml.Controls.FontIcon AudioVolumeIcon => _chromeUi.AudioVolumeIcon;
    private Microsoft.UI.Xaml.Controls.Slider AudioVolumeSlider => _chromeUi.AudioVolumeSlider;
    private Microsoft.UI.Xaml.Controls.TextBlock AudioVolumeNote => _chromeUi.AudioVolumeNote;
    private Microsoft.UI.Xaml.Controls.Button AudioMuteButton => _chromeUi.AudioMuteButton;
    private Microsoft.UI.Xaml.Controls.Button SpeedButton => _chromeUi.SpeedButton;
    private Microsoft.UI.Xaml.Controls.Flyout SpeedFlyout => _chromeUi.SpeedFlyout;
    private Microsoft.UI.Xaml.Controls.StackPanel SpeedList => _chromeUi.SpeedList;
    private Microsoft.UI.Xaml.Controls.Button VideoSettingsButton => _chromeUi.VideoSettingsButton;
    private Microsoft.UI.Xaml.Controls.StackPanel VideoSettingsPanel => _chromeUi.VideoSettingsPanel;
    private Microsoft.UI.Xaml.Controls.Button AudioSyncButton => _chromeUi.AudioSyncButton;
    private Microsoft.UI.Xaml.Controls.StackPanel SyncPanel => _chromeUi.SyncPanel;
    private Microsoft.UI.Xaml.Controls.Button RepeatButton => _chromeUi.RepeatButton;
    private Microsoft.UI.Xaml.Controls.FontIcon RepeatIcon => _chromeUi.RepeatIcon;
    private Microsoft.UI.Xaml.Controls.Button InfoButton => _chromeUi.InfoButton;
    private Microsoft.UI.Xaml.Controls.Button FullscreenButton => _chromeUi.FullscreenButton;
    private Microsoft.UI.Xaml.Controls.FontIcon FullscreenIcon => _chromeUi.FullscreenIcon;
    private Microsoft.UI.Xaml.Controls.Button PinButton => _chromeUi.PinButton;
    private Microsoft.UI.Xaml.Controls.FontIcon PinIcon => _chromeUi.PinIcon;
    private Microsoft.UI.Xaml.Controls.Button HelpButton => _chromeUi.HelpButton;
    private Microsoft.UI.Xaml.Controls.Flyout HelpFlyout => _chromeUi.HelpFlyout;
    private Microsoft.UI.Xaml.Controls.StackPanel HelpPanel => _chromeUi.HelpPanel;

    private Microsoft.UI.Xaml.Controls.Button OverflowButton => _chromeUi.OverflowButton;
    private Microsoft.UI.Xaml.Controls.Flyout OverflowFlyout => _chromeUi.OverflowFlyout;
    private Microsoft.UI.Xaml.Controls.StackPanel OverflowList => _chromeUi.OverflowList;
    private Microsoft.UI.Xaml.Controls.StackPanel OverflowStash => _chromeUi.OverflowStash;
    private Microsoft.UI.Xaml.Controls.StackPanel AudioFunctionRow => _chromeUi.AudioFunctionRow;

    private Microsoft.UI.Xaml.Controls.Button LyricsButton => _chromeUi.LyricsButton;
    private Microsoft.UI.Xaml.Controls.Grid LyricsPanel => _chromeUi.LyricsPanel;
    private Microsoft.UI.Xaml.Controls.ColumnDefinition LyricsSideColumn => _chromeUi.LyricsSideColumn;
    private Microsoft.UI.Xaml.Controls.StackPanel LyricsSide => _chromeUi.LyricsSide;
    private Microsoft.UI.Xaml.Controls.Border LyricsSideArtFrame => _chromeUi.LyricsSideArtFrame;
    private Microsoft.UI.Xaml.Controls.Image LyricsSideArt => _chromeUi.LyricsSideArt;
    private Microsoft.UI.Xaml.Controls.TextBlock LyricsSideTitle => _chromeUi.LyricsSideTitle;
    private Microsoft.UI.Xaml.Controls.TextBlock LyricsSideArtist => _chromeUi.LyricsSideArtist;
    private Microsoft.UI.Xaml.Controls.TextBlock LyricsSideAlbum => _chromeUi.LyricsSideAlbum;
    private Microsoft.UI.Xaml.Controls.Grid LyricsHeader => _chromeUi.LyricsHeader;
    private Microsoft.UI.Xaml.Controls.Image LyricsHeaderArt => _chromeUi.LyricsHeaderArt;
    private Microsoft.UI.Xaml.Controls.TextBlock LyricsHeaderTitle => _chromeUi.LyricsHeaderTitle;
    private Microsoft.UI.Xaml.Controls.TextBlock LyricsHeaderArtist => _chromeUi.LyricsHeaderArtist;
    private Microsoft.UI.Xaml.Controls.TextBlock LyricsPlainCaption => _chromeUi.LyricsPlainCaption;
    private Microsoft.UI.Xaml.Controls.ScrollViewer LyricsScroller => _chromeUi.LyricsScroller;
    private Microsoft.UI.Xaml.Controls.StackPanel LyricsContent => _chromeUi.LyricsContent;
    private Microsoft.UI.Xaml.Controls.Border LyricsTopSpacer => _chromeUi.LyricsTopSpacer;
    private LyricsDots LyricsLeadDots => _chromeUi.LyricsLeadDots;
    private LyricsListHost LyricsList => _chromeUi.LyricsList;
    private Microsoft.UI.Xaml.Controls.ItemsRepeater LyricsRepeater => _chromeUi.LyricsRepeater;
    private Microsoft.UI.Xaml.Controls.Border LyricsBottomSpacer => _chromeUi.LyricsBottomSpacer;
    private LyricsCurrentLine LyricLine => _chromeUi.LyricLine;
    /// <summary>
    /// Remembers which cue track was shown last, starting at -1.
    /// </summary>
    private int _shownCueTrack = -1;
    /// <summary>
    /// UISettings is created with the field initializer, once per window.
    /// </summary>
    private readonly Windows.UI.ViewManagement.UISettings _lyricsUiSettings = new();
    private LyricsActive _lyricsActive = LyricsActive.None;
    private double _lyricsFontSize = StackedLyricsFontSize;
    /// <summary>
    /// Lyric rows are looked up by an int key rather than by list position.
    /// </summary>
    private readonly Dictionary<int, LyricsLineButton> _lyricsRows = new();
    /// <summary>
    /// Starts as a shared empty array rather than null, so code can read its length or enumerate it
    /// before any lyrics load.
    /// </summary>
    private int[] _lyricsOrdinals = Array.Empty<int>();
    /// <summary>
    /// The brush cache is keyed by an exact double value. Two values that differ in the smallest
    /// digit get separate brushes.
    /// </summary>
    private readonly Dictionary<double, Microsoft.UI.Xaml.Media.SolidColorBrush> _lyricsBrushes = new();
    /// <summary>
    /// The cache stores the Task itself, not its result, so a lookup can hand back a load that is
    /// still running. Keys compare ordinally, so two paths differing only in letter case are
    /// separate entries here.
    /// </summary>
    private readonly Dictionary<string, Task<Dictionary<string, string>>> _lyricsFolders = new(StringComparer.Ordinal);
    private readonly Dictionary<string, LyricsDocument> _lyricsDocs = new(StringComparer.Ordinal);
    /// <summary>
    /// Unlike the two caches above, cue sheets are keyed case-insensitively.
    /// </summary>
    private readonly Dictionary<string, CueSheet> _lyricsCueSheets = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<long> _sideloadedSubtitleIds = new();
    /// <summary>
    /// Pairs each tool panel with the buttons it holds. It starts as an empty array so iterating it
    /// before the rows are set does nothing.
    /// </summary>
    private (Microsoft.UI.Xaml.Controls.Panel Group, Microsoft.UI.Xaml.Controls.Button[] Tools)[] _toolRows = Array.Empty<(Microsoft.UI.Xaml.Controls.Panel, Microsoft.UI.Xaml.Controls.Button[])>();

    private readonly List<Microsoft.UI.Xaml.Controls.Button> _overflowed = new();
    /// <summary>
    /// Field initializers run before the constructor body. GetForCurrentThread therefore takes the
    /// queue of the thread constructing the window, before InitializeComponent runs.
    /// </summary>
    private readonly SeekThumbnailService _seekThumbs = new(Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
    private int _seekPreviewSlot = -1;
    private List<string> _speechShowing = new();
    /// <summary>
    /// NaN compares unequal to every value, itself included. A check for "no start recorded" has to
    /// use double.IsNaN, not equality.
    /// </summary>
    private double _speechPictureStart = double.NaN;
    /// <summary>
    /// Subtitle paths already scanned are matched case-insensitively, so the same file in another
    /// letter case counts as seen.
    /// </summary>
    private HashSet<string> _scannedSubtitlePaths = new(StringComparer.OrdinalIgnoreCase);

    private List<FileItem> _queue = new();

    // Whether the chrome is currently on screen.
    private bool _controlsVisible = true;
    /// <summary>
    /// Filled by DecorateTools, one entry per decorated button.
    /// </summary>
    private readonly Dictionary<Microsoft.UI.Xaml.Controls.Primitives.ButtonBase, ToolChrome> _tools = new();
    private readonly Dictionary<FrameworkElement, string> _toolLabels = new();
    private int _shownChapter = -1;
    private readonly Dictionary<FrameworkElement, string> _toolStates = new();
    // What the operator asked for, as distinct from what the renderer currently is
    private string _displayDeviceWanted = "";
    /// <summary>
    /// Starts at -1.
    /// </summary>
    private int _queuedThrough = -1;
    /// <summary>
    /// Sources are kept by an int key.
    /// </summary>
    private readonly Dictionary<int, MediaSource> _queuedSources = new();
    private IReadOnlyList<string> _queueTitles = Array.Empty<string>();
    // Where the host was last placed.
    private (int X, int Y, int W, int H) _hostBounds = (-1, -1, -1, -1);
    private bool _hostShown = true;
    /// <summary>
    /// Rectangles are stored as integer X, Y, width and height, the same shape as _hostBounds.
    /// </summary>
    private List<(int X, int Y, int W, int H)> _chromeHitRects = new();

    // Set by the constructor.
    private readonly MediaSourceResolver _resolver;
    private readonly GrpcClientService _grpc;
    private readonly LiveTranslationSettings _liveSettings;
    private readonly MediaWindowChrome _chrome;
    private readonly PlayerChrome _chromeUi;
    private readonly PlayerEngine _engine;
    private readonly LiveTranslationController _live;

    // What is open.
    private MediaSource? _source;
    private MediaSource? _pendingSource;
    private List<MediaSource>? _localQueue;
    private int _queueIndex;
    private int _queueBase;
    private bool _queueingAhead;
    private int _lastPlaylistPosition;
    private bool _leftByQueueMove;
    private bool _finishedOnItsOwn;
    /// <summary>
    /// A cancellation source for the open in progress. It is nullable, so there is none until one
    /// is created.
    /// </summary>
    private CancellationTokenSource? _openCts;
    private string? _openingTrackPath;
    private bool _closed;
    private bool _contentReady;
    /// <summary>
    /// Repeat starts off for every new window.
    /// </summary>
    private RepeatMode _repeat = RepeatMode.Off;
    private bool _pinned;

    // Discs.
    private FenleNo.Core.Media.Bluray.BlurayDisc? _disc;
    private bool _pendingDiscMenu;
    /// <summary>
    /// Nullable, so "no resume position" is distinct from a resume at 0 seconds.
    /// </summary>
    private double? _pendingDiscResume;
    /// <summary>
    /// A long stamp kept with the disc resume state.
    /// </summary>
    private long _discResumeStamp;
    private bool _discResumeAsked;
    private bool _discRestarting;
    private string? _discRestartSubtitleFile;
    private bool _dvdMenuActive;

    // The trial of a Pro feature.
    private DispatcherQueueTimer? _proDemoTimer;
    private string? _proDemoFeature;
    private string? _proDemoSourceKey;
    private int _proDemoRemaining;

    // Position, resume and progress reports.
    private string? _progressPath;
    private long? _progressStartedAt;
    private DispatcherTimer? _progressTimer;
    private long _syncOpenStamp;
    private bool _resumeConsidered;
    private string? _resumeAppliedFor;
    /// <summary>
    /// Holds a position together with whether playback was paused. Null means there is nothing to
    /// restore.
    /// </summary>
    private (double position, bool wasPaused)? _resumeAfterRestart;
    private bool _userPickedTrack;
    private MediaSource? _reportedSource;
    private bool _reportedStart;
    private DispatcherTimer? _reportTimer;

    // Tracks and subtitles.
    private bool _updatingFromEngine;
    private bool _trackRefreshQueued;
    /// <summary>
    /// A subtitle track reference from the progress-sync models.
    /// </summary>
    private FenleNo.Core.ProgressSync.TrackRef? _pendingSubtitleRef;
    private string? _subtitleChosenFor;
    /// <summary>
    /// The subtitle panel opens on the Tracks tab by default.
    /// </summary>
    private SubtitleTab _subtitleTab = SubtitleTab.Tracks;
    private bool _subtitleTabChosenForThisOpen;
    private string? _siblingSubtitlesScannedFor;
    private bool _sideloadingSubtitles;

    // Chrome, pointer and keyboard.
    private bool _audioChromeApplied;
    private DispatcherTimer? _hideTimer;
    private bool _cursorHidden;
    private bool _keyAnsweredOnScreen;
    private bool _scrubbing;
    private bool _scrubByMouse;
    private bool _clipWatching;
    /// <summary>
    /// Seek previews have their own cancellation source, separate from _openCts.
    /// </summary>
    private CancellationTokenSource? _seekPreviewCts;
    private DispatcherTimer? _seekPreviewPoll;
    private Microsoft.UI.Xaml.Controls.Border? _jumpBanner;
    private DispatcherTimer? _jumpBannerTimer;
    /// <summary>
    /// Nullable until the system media transport controls are set up.
    /// </summary>
    private Windows.Media.SystemMediaTransportControls? _mediaControls;
    private IdleSleepKeeper.Hold? _idleSleepHold;
    private ScreenSaverGuard? _screenSaverGuard;
    // The window mpv draws into; null for audio.
    private MpvVideoHost? _host;

    // Display matching.
    private CancellationTokenSource? _displayMatchPending;
    private bool _displayHdrWanted;
    /// <summary>
    /// The wanted refresh rate is a double, so fractional rates can be represented.
    /// </summary>
    private double _displayFpsWanted;
    private bool _displayHdrHeld;
    private bool _displayHoldPaused;
    /// <summary>
    /// Holds a deadline in UTC ticks; the window-move handler compares it with
    /// DateTime.UtcNow.Ticks. At its default of 0 every move is past the deadline and can start a
    /// display match.
    /// </summary>
    private long _displaySettlingUntil;

    // Subtitles read aloud.
    private DispatcherTimer? _speechTimer;
    private int _speechTicks;
    private bool _speechReaderOn;
    /// <summary>
    /// Counts remaining attempts as an int.
    /// </summary>
    private int _speechPictureTriesLeft;
    private bool _speechOcrBusy;
    private bool _speechOcrUnavailable;
    /// <summary>
    /// The OCR engine is nullable, and a separate flag records that OCR is unavailable.
    /// </summary>
    private FenleNo.Core.Media.Live.Producers.SubtitleOcr.Engine? _speechOcr;
    private string? _speechOcrLanguage;

    // Lyrics.
    private LyricsSong? _lyricsSong;
    private LyricsDocument? _lyricsDoc;
    private string? _lyricsDocLocation;
    private string? _lyricsLoadedPath;
    private LyricsScope _lyricsScope;
    private bool _lyricsHoldLayout;
    /// <summary>
    /// An int generation counter for lyrics.
    /// </summary>
    private int _lyricsGeneration;
    /// <summary>
    /// The anchor is a double position paired with a long stamp in _lyricsAnchorAt.
    /// </summary>
    private double _lyricsAnchor;
    private long _lyricsAnchorAt;
    private double _lyricsLastMs;
    private double _lyricsGapProgress;
    private int _lyricsWordCount;
    private DispatcherTimer? _lyricsClockTimer;
    private DispatcherTimer? _lyricsBrowseTimer;
    private bool _lyricsBrowsing;
    /// <summary>
    /// Nullable, so having no scroll target differs from a target of 0.
    /// </summary>
    private double? _lyricsScrollTarget;
    private long _lyricsScrollAt;
    /// <summary>
    /// An unnamed pair of doubles.
    /// </summary>
    private (double, double) _lyricsLastView;
    /// <summary>
    /// A nullable bool with three states. It stays null, equal to neither layout, until first
    /// assigned.
    /// </summary>
    private bool? _lyricsModeWide;
    private bool _lyricsSplit;
    private bool _narrowLyricsOn;
    private Microsoft.UI.Xaml.Media.Animation.Storyboard? _lyricsBreath;
    private LyricsDots? _lyricsBreathing;
    /// <summary>
    /// The bottom edge of the lyric line, kept as a double.
    /// </summary>
    private double _lyricLineBottom;
}
