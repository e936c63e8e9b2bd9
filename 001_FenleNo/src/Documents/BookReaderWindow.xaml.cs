/*
 * Opens a book from a FileItem or from a local path or stream URL, loads it through a BookClient,
 * and shows it in a continuous strip of typeset chunks. Each open goes through BeginOpen, which
 * saves the previous place, cancels the previous load and clears all book state, then resolves or
 * opens the book and loads its first chunk. A fresh CancellationTokenSource per open, the _closed
 * flag and a check on the current client make results from a superseded open fall away. The strip
 * keeps _strip in reading order while StripStack holds the same pieces in screen order.
 * ExtendStripAsync adds neighbouring chunks near the view, DropFarStrips removes distant ones, and
 * _stripGeneration invalidates queued work after ClearStrip.
 */
#nullable enable

using System.IO;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using FenleNo.Core.Documents;
using FenleNo.Core.Models;
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using FenleNo.Media;
using Windows.UI.ViewManagement;
using proto = FenleNo.Books.Proto;

namespace FenleNo.Documents;

public sealed partial class BookReaderWindow : Window
{
    // ------------------------------------------------------ fixed layout

    private readonly Dictionary<int, proto.Chunk> _fixedChunks = new();
    private readonly Dictionary<string, ReaderPageState> _pictureTexts = new();

    // --------------------------------------------- fixed layout, one column

    private readonly Dictionary<int, Grid> _columnPages = new();
    private readonly Dictionary<int, double> _aspects = new();
    private int _columnAspectRow = -1;

    private readonly List<BookChunkLayout> _layouts = [];
    private readonly Dictionary<(int Sec, ulong First), proto.Chunk> _chunks = new();
    private readonly List<(int Sec, ulong First)> _chunkOrder = [];
    /// <summary>
    /// Holds chunk loads still in progress, keyed like _chunks; CloseBook clears it together with
    /// the cache so a new book starts with none.
    /// </summary>
    private readonly Dictionary<(int Sec, ulong First), Task<proto.Chunk>> _chunkLoads = new();
    private readonly Dictionary<int, ulong> _chunkFloor = new();
    private double _topBarHeight = 52;

    private double _bottomBarHeight = 56;

    // ---------------------------------------------------- scrolled layout

    private readonly List<ScrollPiece> _pieces = [];
    /// <summary>
    /// Half of long.MinValue marks a time far in the past while leaving room to subtract from it
    /// without overflowing a long.
    /// </summary>
    private long _userScrollAt = long.MinValue / 2;

    // ------------------------------------------------ continuous scrolling
    //
    // The book is typeset one chunk at a time; continuous mode puts the
    // neighbouring chunks before and after the current one so scrolling
    // crosses into the next or previous chunk.

    private readonly List<VerticalStripPiece> _strip = [];

    // Whether the strip reads right to left.
    private bool _stripRtl = true;
    private readonly UISettings _uiSettings = new();

    private List<proto.TocItem> _toc = [];
    private List<proto.TocItem> _pageList = [];

    // Two pages side by side by default.
    private bool _dualPage = true;

    // On by default.
    private bool _coverSeparate = true;
    private bool _barsVisible = true;
    private BookPalette _palette = BookPalette.White;

    // ---------------------------------------------------------- controls

    private long _wheelTurnAt = long.MinValue / 2;
    private long _wheelGestureUntil = long.MinValue / 2;
    private int _chapterIndex = -1;

    // ------------------------------------------------------- construction

    public BookReaderWindow(
        MediaSourceResolver resolver,
        SettingsStore settings,
        FenleNo.Core.Services.ThemeService theme)
    {
        InitializeComponent();
        _resolver = resolver;
        _theme = theme;
        _prefs = new BookReaderPrefs(settings);
        _chrome = new MediaWindowChrome(this);
        Title = Loc.T("Book_ReaderTitle");
        _chrome.ApplyMinimumSize(480, 400);
        _chrome.ApplyDefaultSize(1100, 880);
        // Themed on construction, not just when activated, so the reader
        // never paints the light application theme first.
        RootGrid.RequestedTheme = theme.Current;
        theme.ThemeChanged += OnAppThemeChanged;
        // When the reader follows the app theme, a theme switch reskins
        // the reading surface too.
        RootGrid.ActualThemeChanged += (_, _) =>
        {
            // Only the Auto choice follows the app; an explicit reader theme is left alone when
            // the app theme changes.
            if (_prefs.Theme == BookThemeChoice.Auto) ApplyTheme(true);
        };
        ApplyLocalization();
        ApplyTheme(false);
        // Localization, theme and direction are applied before any book is open, so the empty
        // window is already in its final state.
        ApplyDirection();

        RootGrid.PreviewKeyDown += Root_PreviewKeyDown;
        foreach (UIElement surface in new UIElement[] { PageCanvas, FixedHost, ScrollHost })
        {
            // Registering with handledEventsToo set to true lets the reader see taps and presses
            // even when a child control has already handled them.
            surface.AddHandler(UIElement.TappedEvent,
                new TappedEventHandler(Surface_Tapped), true);
            surface.AddHandler(UIElement.PointerPressedEvent,
                new PointerEventHandler(Surface_PointerPressed), true);
        }
        // Fixed-layout canvases scroll internally and do not bubble wheel
        // events to the reader surface.
        PageCanvas.AddHandler(UIElement.PointerWheelChangedEvent,
            new PointerEventHandler(Surface_PointerWheelChanged), true);
        FixedHost.AddHandler(UIElement.PointerWheelChangedEvent,
            new PointerEventHandler(Surface_PointerWheelChanged), true);
        WireScrolling();
        _settingsFlyout = new Flyout { Placement = FlyoutPlacementMode.BottomEdgeAlignedRight };
        // Rebuilt on each opening.
        _settingsFlyout.Opening += (_, _) => _settingsFlyout.Content = BuildSettingsPanel();
        SettingsButton.Flyout = _settingsFlyout;

        // Keyboard focus starts on the reading stage.
        PageArea.IsTabStop = true;
        PageArea.UseSystemFocusVisuals = true;
        // Passing false leaves focus alone if something in the window already has it, so
        // reactivation does not pull focus away from a control the user chose.
        Activated += (_, args) =>
        {
            if (args.WindowActivationState != WindowActivationState.Deactivated)
                FocusReadingSurface(false);
        };
        // A text-scale change resizes the book; reflow it.
        _uiSettings.TextScaleFactorChanged += OnTextScaleChanged;
        Closed += (_, _) => Teardown();
    }

    private void FocusReadingSurface(bool force)
    {
        // Returns with nothing done after the window has closed or before it has a XamlRoot.
        if (_closed || RootGrid.XamlRoot is null) return;
        if (!force && FocusManager.GetFocusedElement(RootGrid.XamlRoot) is UIElement) return;
        PageArea.Focus(FocusState.Programmatic);
    }

    // ---------------------------------------------------------- opening

    /// <summary>Opens a book this window does not own.</summary>
    public void Open(FileItem file)
    {
        BeginOpen(file, file.Name, file.SizeDisplay);

        // Clearing the stored path makes Retry reopen through Open(file) rather than OpenResolved.
        _reopenResolved = null;
        // BeginOpen has just created _loadCts, so the token is never null here.
        _ = ResolveThenOpenAsync(file, _loadCts!.Token);
    }

    /// <summary>
    /// Try-again entry point. Replays the way the window opened.
    /// </summary>
    private void RetryButton_Click(object sender, RoutedEventArgs e)
    {
        // A stored path or URL takes priority, so a retry repeats whichever of the two open calls
        // was used last.
        if (_reopenResolved is { } resolved)
        {
            OpenResolved(resolved);
            return;
        }
        if (_file is { } file) Open(file);
    }

    /// <summary>
    /// Opens something that is not a `FileItem` — a local file or a direct
    /// stream URL. The title and the saved reading position are keyed on
    /// the path.
    /// </summary>
    public void OpenResolved(string pathOrUrl)
    {
        var stream = pathOrUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            || pathOrUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

        string name;
        if (stream)
        {
            var localName = Path.GetFileName(new Uri(pathOrUrl).LocalPath);
            // A URL whose path has no file name, such as one ending in a slash, shows the whole
            // URL as its name.
            name = string.IsNullOrEmpty(localName) ? pathOrUrl : localName;
        }
        else
        {
            name = Path.GetFileName(pathOrUrl);
        }

        var size = 0L;
        if (!stream)
        {
            // An unreadable file keeps size 0 here and is still passed on to be opened, so the
            // error shown is the one the open produces.
            try { size = new FileInfo(pathOrUrl).Length; }
            catch { /* unreadable — the core will say why */ }
        }

        var file = new FileItem
        {
            Name = name,
            Path = pathOrUrl,
            Size = size,
        };
        BeginOpen(file, name, stream ? "" : ByteFormatter.Format(size));

        _reopenResolved = pathOrUrl;
        // Exactly one of the two arguments is non-null: the path for a local file, the URL for a
        // stream.
        _ = OpenBookAsync(stream ? null : pathOrUrl,
            stream ? pathOrUrl : null, _loadCts!.Token);
    }

    private void BeginOpen(FileItem file, string name, string size)
    {
        // The previous place is saved only when a book was fully loaded, so a failed or
        // half-finished open never overwrites a saved position.
        if (_file is not null && _ready)
        {
            SavePlaceOnLeaving();
            FenleNo.Core.ProgressSync.ProgressSyncService.OnReaderClosed();
        }
        // The old token is cancelled before it is disposed so that awaits still running on it
        // stop; the new source serves the open that follows.
        _loadCts?.Cancel();
        _loadCts?.Dispose();
        _loadCts = new CancellationTokenSource();
        // CloseBook runs before _file is replaced and after the place has been saved, since saving
        // needs the old file and book.
        CloseBook();
        _file = file;

        Title = name;
        TitleText.Text = name;
        SubtitleText.Text = size;

        // Hide an earlier failure before the new book loads.
        ErrorPanel.Visibility = Visibility.Collapsed;
        RetryButton.Visibility = Visibility.Collapsed;

        BottomBar.Visibility = _barsVisible ? Visibility.Visible : Visibility.Collapsed;
        ContentsButton.IsEnabled = false;
        SettingsButton.IsEnabled = false;
        SetBusy(true);
    }

    /// <summary>
    /// Resolves a drive-hosted book first, then opens the result.
    /// </summary>
    private async Task ResolveThenOpenAsync(FileItem file, CancellationToken ct)
    {
        try
        {
            var (url, localPath, error) = await _resolver.ResolveDocumentAsync(file, ct);
            // Cancellation is checked after every await because a newer open may have started
            // while this one waited.
            if (ct.IsCancellationRequested) return;
            await FenleNo.Core.ProgressSync.ProgressSyncService.
                AwaitFreshReadAsync(file.Path);
            if (ct.IsCancellationRequested) return;
            if (error is not null)
            {
                ShowError(error, retry: true);
                return;
            }
            await OpenBookAsync(localPath, url, ct);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // A failure after cancellation belongs to an open that has been replaced, so it shows
            // no error.
            if (!ct.IsCancellationRequested)
                ShowError(MessageFor(ex), CanRetry(ex));
        }
    }

    private async Task OpenBookAsync(string? localPath, string? url, CancellationToken ct)
    {
        try
        {
            BookClient client;
            try
            {
                // A missing native library or entry point makes constructing the client throw;
                // that is logged and shown as a plain I/O error without a retry, since trying
                // again cannot help.
                client = new BookClient();
            }
            catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
            {
                App.LogException(ex);
                ShowError(Loc.T("Book_ErrorIo"), retry: false);
                return;
            }

            // The client is stored before OpenAsync so that CloseBook can dispose it during the
            // load.
            _client = client;
            _openPath = localPath;
            _openUrl = url;

            var book = await client.OpenAsync(localPath, url, _file?.Name ?? "",
                                              _file?.Size ?? 0, ct);
            // Comparing with _client detects a later open that replaced the client while this one
            // was awaited.
            if (ct.IsCancellationRequested || _closed || client != _client) return;

            SetUpBook(book);
            await LoadFirstChunkAsync(ct);
            if (ct.IsCancellationRequested || _closed) return;

            // _ready becomes true only after the first chunk is shown; BeginOpen relies on it to
            // decide whether to save a place.
            _ready = true;
            SettingsButton.IsEnabled = true;
            UpdateLayoutToggles();
            FocusReadingSurface(true);

            // The table of contents is resolved after the window is already usable, and its result
            // is not awaited here.
            ResolveTocAsync(ct);
        }
        catch (OperationCanceledException) { }
        catch (BookException ex) when (ex.IsCancelled) { }
        catch (Exception ex)
        {
            if (!ct.IsCancellationRequested && !_closed)
            {
                // BookExceptions are expected failures and are only shown; any other exception is
                // also logged.
                if (ex is not BookException) App.LogException(ex);
                ShowError(MessageFor(ex), CanRetry(ex));
            }
        }
    }

    private void SetUpBook(proto.Book book)
    {
        _book = book;
        _toc = book.Toc.ToList();
        _pageList = book.PageList.ToList();

        // An empty or absent metadata title falls back to the file name, then to an empty string.
        var title = book.Metadata?.Title is { Length: > 0 } t ? t : _file?.Name ?? "";
        Title = title;
        TitleText.Text = title;
        // Authors are joined with commas after blank names are skipped; when nothing is left, the
        // subtitle shows the file size instead.
        SubtitleText.Text = book.Metadata is { } m
            && string.Join(", ", m.Authors.Where(a => a.Length > 0)) is { Length: > 0 } authors
            ? authors
            : _file?.SizeDisplay ?? "";
        AutomationProperties.SetName(PageArea, title);

        var path = _file?.Path ?? "";
        // Layout choices are stored per book path, so each book reopens in the layout it was last
        // read in.
        _continuous = _prefs.LoadContinuous(path);
        _dualPage = _prefs.LoadDualPage(path);
        _coverSeparate = _prefs.LoadCoverSeparate(path);

        // DesiredMode reads the preferences loaded just above, so it must run after them.
        _mode = DesiredMode();
        ApplyDirection();
        ApplyModeVisibility();
        BuildContents();
        UpdateLayoutToggles();
    }

    private void CloseBook()
    {
        _ready = false;
        _placeTimer?.Stop();
        _scrubTimer?.Stop();
        _placeMoved = false;
        _navSeq++;
        _moveCount++;
        _navBusy = false;
        _chunkLoads.Clear();
        HideSyncNotice();
        ClearPaged();
        ClearScrolled();
        ClearStrip();
        ClearFixed();
        ClearFixedColumn();
        _aspects.Clear();
        _chunks.Clear();
        _chunkOrder.Clear();
        _chunkFloor.Clear();
        _book = null;
        _toc = [];
        _pageList = [];
        _chapterIndex = -1;
        ContentsList.Items.Clear();

        // Both clients are disposed and set to null; a later OpenBookAsync will create a new one.
        _client?.Dispose();
        _client = null;
        _tocClient?.Dispose();
        _tocClient = null;
    }

    private static string MessageFor(Exception ex)
    {
        if (ex is BookException be)
        {
            // Book errors map to a message by kind, with any unlisted kind shown as an I/O error.
            return be.Kind switch
            {
                proto.ErrorKind.KindPasswordRequired => Loc.T("Book_ErrorProtected"),
                proto.ErrorKind.KindKfx => Loc.T("Book_ErrorKfx"),
                proto.ErrorKind.KindUnsupported => Loc.T("Book_ErrorUnsupported"),
                proto.ErrorKind.KindMalformed => Loc.T("Book_ErrorDamaged"),
                proto.ErrorKind.KindResourceMissing => Loc.T("Book_ErrorNotFound"),
                _ => Loc.T("Book_ErrorIo"),
            };
        }
        // Other exceptions only distinguish a missing file or folder from a general I/O error.
        return ex is FileNotFoundException or DirectoryNotFoundException
            ? Loc.T("Book_ErrorNotFound") : Loc.T("Book_ErrorIo");
    }

    // ------------------------------------------------ continuous scrolling

    private void ShowStrip(proto.Chunk chunk, ChunkPlace? place, bool atEnd = false)
    {
        ClearStrip();
        // Without a book, or in any writing mode other than vertical left to right, the strip
        // reads right to left.
        _stripRtl = _book is null || _book.WritingMode != proto.WritingMode.VerticalLr;
        _stripGeometry = Geometry(true);
        var piece = BuildStripPiece(chunk);
        // A chunk that cannot be built as a strip piece makes the window fall back to the mode
        // DesiredMode chooses and show the chunk scrolled instead.
        if (piece is null)
        {
            _mode = DesiredMode();
            ApplyModeVisibility();
            ShowScrolled(chunk, place, atEnd);
            return;
        }

        // The stack is aligned to the edge where reading starts, so a strip narrower than the
        // window begins at that edge.
        StripStack.HorizontalAlignment = _stripRtl ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        StripStack.Margin = new Thickness(0, _stripGeometry.First.Y, 0, 0);
        _strip.Add(piece);
        StripStack.Children.Add(piece);
        SetBusy(false);

        // The generation is captured so that a ClearStrip run before the queued callback, which
        // increments it, makes the callback do nothing.
        var generation = _stripGeneration;
        // Low priority lets the new piece be laid out first, so its width and the viewport are
        // known when the target is computed.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            if (_closed || _mode != ViewMode.Strip || generation != _stripGeneration
                || !_strip.Contains(piece))
                return;
            StripScroller.UpdateLayout();
            // With atEnd, the view shows the last viewport of the piece: a piece 3000 wide in a
            // 1000-wide viewport scrolls to 2000; otherwise it goes to the saved place, or to 0.
            var target = atEnd
                ? Math.Max(0, piece.StripWidth - StripScroller.ViewportWidth)
                : place is { } at ? piece.PositionOf(at) : 0;
            StripScrollToReading(target);
            UpdateStripView();
            UpdatePlaceDisplay();
            // After the first piece is placed, the neighbouring chunks are loaded on both sides.
            _ = ExtendStripAsync();
        });
    }

    private (VerticalStripPiece Piece, ChunkPlace Place)? StripPlace()
    {
        if (_strip.Count == 0) return null;

        // The place is probed two units into the view, so a view starting just before a piece
        // boundary counts as the next piece: with a first piece 1000 wide, reading 998 becomes
        // 1000 and resolves to the start of the second piece.
        var reading = StripViewReading + 2;
        var start = 0.0;
        foreach (var piece in _strip)
        {
            if (reading < start + piece.StripWidth)
                return (piece, piece.PlaceAt(reading - start));
            start += piece.StripWidth;
        }
        // A reading offset past every piece resolves to the last unit of the last piece.
        var last = _strip[^1];
        return (last, last.PlaceAt(Math.Max(0, last.StripWidth - 1)));
    }

    private void UpdateStripView()
    {
        if (_strip.Count == 0) return;

        // A viewport of at least 1 keeps the distance limits below positive before layout has
        // given the scroller a size.
        var viewport = Math.Max(1, StripScroller.ViewportWidth);
        var viewStart = StripViewReading;
        var viewEnd = viewStart + viewport;
        var pieceStart = 0.0;
        var requested = 0;
        foreach (var piece in _strip)
        {
            piece.SetView(viewStart - pieceStart, viewEnd - pieceStart);
            foreach (var (slot, start, end) in piece.Pictures())
            {
                var from = pieceStart + start;
                var to = pieceStart + end;
                // Distance is zero for a picture that overlaps the view, and otherwise is its gap
                // to the nearer view edge.
                var distance = to < viewStart ? viewStart - to
                    : from > viewEnd ? from - viewEnd : 0;
                // Pictures within one viewport of the view are loaded, and released only once more
                // than three viewports away, so a picture near the limit does not load and unload
                // repeatedly; with a viewport of 800, one 1000 away is not requested but is kept
                // if already loaded until it is more than 2400 away.
                if (distance <= viewport && !slot.Requested && requested < MaxPieces)
                {
                    LoadStripPicture(piece, slot);
                }
                else if (distance > viewport * 3 && slot.Requested)
                {
                    slot.Requested = false;
                    slot.Control.Source = null;
                }
                // Counting only requested slots caps how many pictures the whole strip loads at
                // once at MaxPieces.
                if (slot.Requested) requested++;
            }
            pieceStart += piece.StripWidth;
        }
    }

    private async void LoadStripPicture(VerticalStripPiece piece, BookImageSlot slot)
    {
        var client = _client;
        if (client is null) return;

        // Requested is set before the first await so that a later UpdateStripView does not request
        // the same slot again.
        slot.Requested = true;
        // Pictures are decoded at the slot width times the display scale, so they stay sharp on
        // scaled screens.
        var raster = RootGrid.XamlRoot?.RasterizationScale ?? 1;
        try
        {
            var resource = await client.ResourceAsync(slot.Id, CancellationToken.None);
            // After each await the piece may have been removed or the slot released far from the
            // view; either case discards the result.
            if (_closed || !_strip.Contains(piece) || !slot.Requested) return;
            var image = await BookImages.DecodeAsync(resource, slot.Width * raster);
            if (_closed || !_strip.Contains(piece) || !slot.Requested) return;
            slot.Control.Source = image;
        }
        catch (BookException ex) when (ex.IsCancelled)
        {
            // A cancelled load clears the flag so the slot can be requested again when it comes
            // back into range.
            slot.Requested = false;
        }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
    }

    private void StripScroller_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
    {
        if (_mode != ViewMode.Strip || _strip.Count == 0) return;

        // Intermediate views during a scroll only try to extend the strip; the place, picture
        // loading and display are updated once the scroll settles.
        if (!e.IsIntermediate)
        {
            _stripPendingOffset = null;
            // A place counts as moved only when the reader is scrolling the view, not when the
            // code repositions it.
            if (ReaderIsScrolling) MarkMoved();
            UpdateStripView();
            UpdatePlaceDisplay();
        }
        _ = ExtendStripAsync();
    }

    private void StripStack_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        if (_mode != ViewMode.Strip) return;

        PointerPointProperties props = e.GetCurrentPoint(StripScroller).Properties;
        // Horizontal wheels and zero deltas are left to the scroller; vertical wheel turns become
        // strip scrolls, so a delta of 120 scrolls by -96.
        if (props.IsHorizontalMouseWheel || props.MouseWheelDelta == 0) return;
        StripScrollBy(-props.MouseWheelDelta * 0.8);
        e.Handled = true;
    }

    private async Task ExtendStripAsync()
    {
        // The flag stops overlapping runs, since view changes call this repeatedly while a chunk
        // is still loading.
        if (_stripExtending || _strip.Count == 0 || _book is null) return;

        _stripExtending = true;
        var generation = _stripGeneration;
        try
        {
            var added = 0;
            // Each call adds at most MaxPieces chunks, preferring the chunk ahead before the one
            // behind.
            while (added < MaxPieces)
            {
                StripScroller.UpdateLayout();
                var viewport = Math.Max(1, StripScroller.ViewportWidth);
                var offset = StripOffset;
                var total = StripTotal;
                // In a right-to-left strip, reading forward moves toward offset 0, so the space
                // ahead is the offset itself; with a total of 5000, an offset of 1000 and a
                // viewport of 1000, 1000 lies ahead, which is under 1.5 viewports, so the next
                // chunk is loaded.
                var ahead = _stripRtl ? offset : total - (offset + viewport);
                var behind = _stripRtl ? total - (offset + viewport) : offset;

                if (ahead < viewport * 1.5 && NextChunkStart(_strip[^1].Chunk) is { } next)
                {
                    var chunk = await LoadChunkAsync(next.Item1, next.Item2);
                    if (_closed || _mode != ViewMode.Strip || generation != _stripGeneration
                        || _strip.Count == 0)
                        return;
                    // A chunk that is already present means the neighbours have met, so extending
                    // stops.
                    if (_strip.Any(p => p.Chunk.Sec == chunk.Sec && p.Chunk.First == chunk.First))
                        break;
                    var piece = BuildStripPiece(chunk);
                    if (piece is null) break;
                    _strip.Add(piece);
                    if (_stripRtl)
                    {
                        // In a right-to-left strip, the next chunk goes on the left; the offset
                        // grows by its width so the content in view does not jump.
                        StripStack.Children.Insert(0, piece);
                        StripScrollTo(offset + piece.StripWidth);
                    }
                    else
                    {
                        StripStack.Children.Add(piece);
                    }
                }
                else
                {
                    // The loop ends once neither side is within 1.5 viewports of the view edge or
                    // no neighbouring chunk exists.
                    if (!(behind < viewport * 1.5)) break;
                    if (PreviousChunkEnd(_strip[0].Chunk) is not { } previous) break;

                    var chunk = await LoadChunkAsync(previous.Item1, previous.Item2);
                    if (_closed || _mode != ViewMode.Strip || generation != _stripGeneration
                        || _strip.Count == 0)
                        return;
                    if (_strip.Any(p => p.Chunk.Sec == chunk.Sec && p.Chunk.First == chunk.First))
                    {
                        // A previous chunk already in the strip is recorded as the floor for its
                        // section in _chunkFloor, and the loop continues without adding a piece.
                        _chunkFloor[(int)chunk.Sec] = chunk.First;
                    }
                    else
                    {
                        var piece = BuildStripPiece(chunk);
                        if (piece is null) break;
                        _strip.Insert(0, piece);
                        if (_stripRtl)
                        {
                            StripStack.Children.Add(piece);
                        }
                        else
                        {
                            // In a left-to-right strip, earlier chunks go on the left, which needs
                            // the same offset shift as the right-to-left case above.
                            StripStack.Children.Insert(0, piece);
                            StripScrollTo(offset + piece.StripWidth);
                        }
                    }
                }
                added++;
            }
            // Trimming runs once after all additions, so the far pieces are measured against the
            // final offset.
            DropFarStrips();
            UpdateStripView();
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException) { }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            // The flag is reset in finally so a failure cannot block all later extension.
            _stripExtending = false;
        }
    }

    private void DropFarStrips()
    {
        if (_strip.Count <= 1) return;

        var viewport = Math.Max(1, StripScroller.ViewportWidth);
        var viewStart = StripViewReading;
        var viewEnd = viewStart + viewport;
        // The first piece starts at reading offset 0, so its width is its end; it is dropped when
        // it ends more than three viewports behind, and the view bounds shift by its width because
        // every later piece moves that much closer to the start.
        while (_strip.Count > 1 && _strip[0].StripWidth < viewStart - viewport * 3)
        {
            var first = _strip[0];
            viewStart -= first.StripWidth;
            viewEnd -= first.StripWidth;
            // The earliest piece sits on the left only in a left-to-right strip, which is when the
            // scroll offset must be corrected.
            RemoveStrip(first, !_stripRtl);
        }
        while (_strip.Count > 1 && StripReadingStart(_strip[^1]) > viewEnd + viewport * 3)
            RemoveStrip(_strip[^1], _stripRtl);
    }

    private void RemoveStrip(VerticalStripPiece piece, bool onTheLeft)
    {
        var width = piece.StripWidth;
        var offset = StripOffset;
        _strip.Remove(piece);
        StripStack.Children.Remove(piece);
        piece.Detach();
        // Removing a piece on the left shifts the remaining content left, so the offset is reduced
        // by its width to keep the same content in view.
        if (onTheLeft) StripScrollTo(offset - width);
    }

    private void RelayoutStrip(bool onlyIfGeometryChanged)
    {
        // The current place is read before any rebuild, so the reader returns to the same spot.
        if (StripPlace() is not { } place) return;

        var geometry = Geometry(true);
        // When the content size changed by less than half a unit in both directions, the pieces
        // are kept and only the view is refreshed.
        if (onlyIfGeometryChanged && _stripGeometry is { } old
            && Math.Abs(old.Type.ContentHeight - geometry.Type.ContentHeight) < 0.5
            && Math.Abs(old.Type.ContentWidth - geometry.Type.ContentWidth) < 0.5)
        {
            UpdateStripView();
            _ = ExtendStripAsync();
            return;
        }
        ShowStrip(place.Piece.Chunk, place.Place, false);
    }

    private void ClearStrip()
    {
        // Incrementing the generation makes any queued ShowStrip callback or running extension
        // from the cleared strip stop.
        _stripGeneration++;
        _stripPendingOffset = null;
        foreach (var piece in _strip) piece.Detach();
        _strip.Clear();
        StripStack.Children.Clear();
    }
}
