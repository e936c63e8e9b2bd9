using FenleNo.Core.Models;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using FenleNo.Media;
using FenleNo.Core.Media;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI.Core;


namespace FenleNo.Documents;

public sealed partial class TextReaderWindow : Window
{
    private readonly MediaSourceResolver _resolver;
    private readonly SettingsStore _settings;
    private readonly ThemeService _theme;
    private readonly MediaWindowChrome _chrome;
    private FileItem? _file;
    private byte[] _raw = Array.Empty<byte>();
    private bool _truncated;
    private int _decodedBytes;
    private bool _sanitized;
    private string _encodingKey = "auto";
    private string _detectedKey = "auto";
    private double _fontSize;
    private bool _wrap;
    private ScrollViewer? _scroller;
    private CancellationTokenSource? _loadCts;
    private bool _loadingMore;
    private bool _ready;
    private int? _pendingRestore;

    // The window is the pieces rendered end to end. ByteStart and ByteEnd are byte offsets
    // of raw, the file's own bytes; Length is the document characters the piece rendered to.
    // Descending reads new slices onto the end, and when the content grows too tall the
    // front ones are trimmed off.
    private const int ChunkSize = 128 * 1024;
    private const long MaxBytes = 64L * 1024 * 1024;

    /// <summary>
    /// How tall the scroll content may grow before the window trims slices off the front.
    /// </summary>
    private const double MaxExtentPixels = 200000;

    private const double MinFontSize = 8;
    private const double MaxFontSize = 36;
    private const double DefaultFontSize = 14;
    private const string FontSizeKey = "textReader.fontSize";
    private const string WrapKey = "textReader.wrap";
    /// <summary>The incremental decoder for the file's own encoding — holds a cut multi-byte sequence.</summary>
    private System.Text.Decoder? _decoder;
    private readonly List<Piece> _window = new();
    private bool _windowTrimmed;

    private Microsoft.UI.Xaml.DispatcherTimer? _placeTimer;

    /// <summary>
    /// Where the reader stood when it opened, as a byte offset. SavePlace skips the record
    /// when the reader never moved, so opening without scrolling — or the scroll event a
    /// window trim raises — cannot overwrite where the file was really stopped. -1 until the
    /// file's ready; -2 while a saved line is being located, the destination not yet on screen.
    /// </summary>
    private long _baselineByte = -1;

    private FrameworkElement? _syncNotice;
    private const long ScreenBytes = 1500;
    private const long SameLineBytes = 256;
    private bool _placeMoved;

    public TextReaderWindow(MediaSourceResolver resolver, SettingsStore settings, ThemeService theme)
    {
        InitializeComponent();
        _resolver = resolver;
        _settings = settings;
        _theme = theme;
        _chrome = new MediaWindowChrome(this);

        Title = Loc.T("Reader_TextReader");
        _chrome.ApplyMinimumSize(420, 320);
        _chrome.ApplyDefaultSize(920, 900);

        // An unparsable, zero or negative setting falls back to 14, then is held to 8–36; a saved
        // 50 gives 36.
        _fontSize = Math.Clamp(
            double.TryParse(settings.Get(FontSizeKey, ""), out var saved) && saved > 0 ? saved : DefaultFontSize,
            MinFontSize, MaxFontSize);
        _wrap = settings.GetBool(WrapKey, true);

        RootGrid.RequestedTheme = theme.Current;
        theme.ThemeChanged += OnThemeChanged;
        _chrome.ApplyTitleBarTheme(RootGrid.ActualTheme);
        RootGrid.ActualThemeChanged += (_, _) => _chrome.ApplyTitleBarTheme(RootGrid.ActualTheme);

        ApplyLocalization();
        ApplyFontSize();
        ApplyWrap();
        BuildEncodingMenu();

        RootGrid.PreviewKeyDown += Root_PreviewKeyDown;
        ContentBox.Loaded += (_, _) => AttachScroller();
        Closed += (_, _) => Teardown();
    }

    private void OnThemeChanged(object? sender, ElementTheme theme) => RootGrid.RequestedTheme = theme;

    public void Open(FileItem file)
    {
        BeginOpen(file, file.Name, file.SizeDisplay);
        _ = ResolveThenLoadAsync(file, _loadCts!.Token);
    }

    public void OpenResolved(string localPath)
    {
        var info = new FileInfo(localPath);
        var file = new FileItem { Name = info.Name, Path = localPath, Size = info.Length };
        BeginOpen(file, info.Name, ByteFormatter.Format(info.Length));
        _ = LoadAsync(null, localPath, _loadCts!.Token);
    }

    /// <summary>
    /// Everything a new file needs before a slow load begins.
    /// </summary>
    private void BeginOpen(FileItem file, string name, string size)
    {
        // The reader shows one file at a time and is reused, so anything being left is saved
        // first, against the file it belongs to. The canceled load below cannot — its
        // awaits resume later on a cleared buffer and a new _file.
        SavePosition();
        _file = file;
        // Every field a load reads is reset before the new load begins, so nothing of the previous
        // file shows through.
        _raw = Array.Empty<byte>();
        _decodedBytes = 0;
        _truncated = false;
        _windowTrimmed = false;
        _window.Clear();
        _ready = false;
        _pendingRestore = null;
        _baselineByte = -1;
        _placeMoved = false;
        _placeTimer?.Stop();
        HideSyncNotice();
        // The chosen encoding is kept per file path.
        _encodingKey = _settings.Get(EncodingKeyFor(file.Path), "auto");

        Title = name;
        TitleText.Text = name;
        SubtitleText.Text = size;
        SetBody("");
        ErrorText.Visibility = Visibility.Collapsed;
        Busy.IsActive = true;
        Busy.Visibility = Visibility.Visible;
        UpdateEncodingButton();
        BuildEncodingMenu();

        // Canceled after the save above; Open and OpenResolved then take the new token.
        _loadCts?.Cancel();
        _loadCts = new CancellationTokenSource();
    }

    private async Task ResolveThenLoadAsync(FileItem file, CancellationToken ct)
    {
        try
        {
            var (url, localPath, error) = await _resolver.ResolveDocumentAsync(file, ct);
            if (ct.IsCancellationRequested)
                return;
            // Waits out a write this app made to the file.
            await ProgressSyncService.AwaitFreshReadAsync(file.Path);
            if (ct.IsCancellationRequested)
                return;
            if (error is not null)
            {
                ShowError(error);
                return;
            }
            await LoadAsync(url, localPath, ct);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (!ct.IsCancellationRequested)
                ShowError(ex.Message);
        }
    }

    private async Task LoadAsync(string? url, string? localPath, CancellationToken ct)
    {
        try
        {
            byte[] data;
            if (localPath is not null)
            {
                data = await Task.Run(() => ReadCapped(localPath), ct);
            }
            else
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
                // Reading headers first lets the body stream, so reading stops at the cap instead
                // of taking in the whole response.
                using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
                response.EnsureSuccessStatusCode();
                await using var body = await response.Content.ReadAsStreamAsync(ct);
                data = await ReadCappedAsync(body, ct);
            }

            if (ct.IsCancellationRequested)
                return;

            _raw = data;
            // A file of 64 MB or more is read only to the cap.
            _truncated = data.Length >= MaxBytes;

            await ShowFirstChunkAsync();
            if (ct.IsCancellationRequested)
                return;
            _ready = true;
            Busy.IsActive = false;
            Busy.Visibility = Visibility.Collapsed;

            // Locating the saved place reads further slices, so this runs once the reader
            // is ready.
            if (_file is { } file)
                await RestorePositionAsync(file);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (!ct.IsCancellationRequested)
                ShowError(ex.Message);
        }
    }

    private static byte[] ReadCapped(string path)
    {
        using var stream = File.OpenRead(path);
        // Cast is within range, as the count never exceeds 67,108,864.
        var count = (int)Math.Min(stream.Length, MaxBytes);
        var data = new byte[count];
        stream.ReadExactly(data, 0, count);
        return data;
    }

    private static async Task<byte[]> ReadCappedAsync(Stream body, CancellationToken ct)
    {
        using var memory = new MemoryStream();
        var buffer = new byte[80 * 1024];
        while (memory.Length < MaxBytes)
        {
            // The last read asks only for what is left under the cap: with 40 KB left, 40 KB.
            var want = (int)Math.Min(buffer.Length, MaxBytes - memory.Length);
            var read = await body.ReadAsync(buffer.AsMemory(0, want), ct);
            if (read <= 0)
                break;
            memory.Write(buffer, 0, read);
        }
        return memory.ToArray();
    }

    /// <summary>
    /// Detection runs over at most the file's own first 64 KB, and the rest decodes a chunk
    /// at a time as the control descends — never the file whole.
    /// </summary>
    private async Task ShowFirstChunkAsync()
    {
        // The key is taken on the UI thread; the background work sets `start`, which is read only
        // after the await.
        var key = _encodingKey;
        var ct = _loadCts?.Token ?? CancellationToken.None;
        int start = 0;
        var decoded = await Task.Run(() =>
        {
            var resolved = ResolveEncoding(key);
            start = BomOffset(resolved);
            return DecodeChunk(start, resolved);
        });
        if (ct.IsCancellationRequested)
            return;

        // Nothing decoded from a non-empty file shows the error. Marking every byte decoded stops
        // LoadMoreAsync, and the window stays empty, so SavePlace records nothing.
        if (decoded.Text.Length == 0 && _raw.Length > 0)
        {
            SetBody(Loc.T("Reader_ErrorDecode"));
            _decodedBytes = _raw.Length;
            UpdateSubtitle();
            return;
        }

        _detectedKey = decoded.EncodingKey;
        _sanitized = decoded.Sanitized;
        _decodedBytes = decoded.EndOffset;
        _window.Clear();
        SetBody(decoded.Text);
        // The first piece starts after the byte order mark; its Length is the control's count
        // after SetBody.
        _window.Add(new Piece(start, decoded.EndOffset) { Length = DocumentLength });
        UpdateSubtitle();
        UpdateEncodingButton();
    }

    /// <summary>
    /// Resolves the encoding key used from here on, and creates a fresh decoder for it.
    /// </summary>
    private string ResolveEncoding(string key)
    {
        string resolvedKey = key;
        if (key == "auto")
        {
            // Detection samples at most 65,536 bytes, trimmed so no UTF-8 sequence is cut at the
            // sample's end; if it finds nothing, UTF-8 is used.
            var length = Math.Min(_raw.Length, 65536);
            var result = TextDecoding.Decode(
                TextDecoding.TrimToUtf8Boundary(_raw.AsSpan(0, length)),
                TextPreferences.DefaultEncoding);
            resolvedKey = result?.EncodingKey ?? "utf8";
        }

        TextDecoding.EnsureProvider();
        var codePage = TextDecoding.FindOption(resolvedKey) is { } option
            ? option.CodePage
            : 65001;
        // Each resolve replaces the decoder, so a decode from the start holds no bytes from an
        // earlier pass.
        _decoder = Encoding.GetEncoding(codePage).GetDecoder();
        return resolvedKey;
    }

    /// <summary>
    /// How many bytes of byte order mark precede the first character — counted for the
    /// Unicode encodings only; none for the others.
    /// </summary>
    private int BomOffset(string key)
    {
        var hasBom = key is "utf8" or "utf16le" or "utf16be"
            or "utf32le" or "utf32be";
        return hasBom ? TextDecoding.BomLength(_raw) : 0;
    }

    /// <summary>
    /// One decoded slice: its text, the byte offset of the file it ended at, the encoding
    /// used, and whether any bytes had to be replaced.
    /// </summary>
    private readonly record struct Decoded(string Text, int EndOffset, string EncodingKey, bool Sanitized);

    /// <summary>One slice of the file the window holds, and the characters it rendered to.</summary>
    private sealed record Piece(int ByteStart, int ByteEnd)
    {
        public int Length { get; set; }
    }

    private Decoded DecodeChunk(int offset, string key)
    {
        var decoder = _decoder;
        if (decoder is null || offset >= _raw.Length)
            return new Decoded("", offset, key, false);

        // Convert stops when the output fills and reports what it consumed, so the slice may end
        // before `end`; EndOffset, not `end`, is where the next one begins.
        var chunk = new char[ChunkSize + 8];  // bytes of a cut multi-byte character to hold over
        var end = (int)Math.Min((long)offset + ChunkSize, _raw.Length);
        var finalBlock = end >= _raw.Length;
        decoder.Convert(_raw, offset, end - offset, chunk, 0, chunk.Length,
            finalBlock, out var usedBytes, out var usedChars, out _);
        // usedBytes counts every byte the decoder took in, including the lead bytes of a character
        // cut at the slice's end, which it holds and emits at the start of the next slice. Slices
        // must therefore go through this one decoder strictly in order, each starting where the
        // last ended.
        offset += usedBytes;
        var text = new string(chunk, 0, usedChars);
        return new Decoded(text, offset, key, text.Contains('\uFFFD'));
    }

    /// <summary>Reads the next slice onto the end, or every slice left when reading to the end.</summary>
    private async Task LoadMoreAsync(bool toEnd)
    {
        // The scroll handler starts this without awaiting, so _loadingMore keeps two reads from
        // running over the shared decoder at once.
        if (_loadingMore || !_ready || _decodedBytes >= _raw.Length)
            return;

        _loadingMore = true;
        RefreshStatusBar();
        try
        {
            while (_decodedBytes < _raw.Length)
            {
                var from = _decodedBytes;
                var detected = _detectedKey;
                var decoder = _decoder;
                var chunk = await Task.Run(() => DecodeChunk(from, detected));
                // A decode restarted from the start while this slice was read leaves it stale.
                if (_decodedBytes != from || !ReferenceEquals(decoder, _decoder))
                    break;
                // No bytes consumed means no progress; stopping here keeps a read to the end from
                // spinning forever.
                if (chunk.EndOffset <= from)
                    break;

                var added = AppendBody(chunk.Text);
                _window.Add(new Piece(from, chunk.EndOffset) { Length = added });
                _decodedBytes = chunk.EndOffset;
                _sanitized |= chunk.Sanitized;

                TrimWindow();
                UpdateSubtitle();
                // One slice is enough unless reading to the end.
                if (!toEnd)
                    break;
            }
        }
        finally
        {
            _loadingMore = false;
            RefreshStatusBar();
        }
    }

    /// <summary>
    /// A read-only RichEditBox rejects edits, so it is opened for the edit only and closed again
    /// even if the edit throws.
    /// </summary>
    private void EditDocument(Action edit)
    {
        ContentBox.IsReadOnly = false;
        try
        {
            edit();
        }
        finally
        {
            ContentBox.IsReadOnly = true;
        }
    }

    private void SetBody(string text)
    {
        EditDocument(() =>
        {
            // Programmatic text keeps no undo history.
            ContentBox.Document.UndoLimit = 0;
            ContentBox.Document.SetText(TextSetOptions.None, text);
            ApplyCharacterFormat();
        });
        RefreshStatusBar();
    }

    private int AppendBody(string text)
    {
        if (text.Length == 0)
            return 0;
        var added = 0;
        EditDocument(() =>
        {
            // The range runs to the document's end so it covers exactly the appended text. `added`
            // is the control's own count, which Piece.Length must hold because a trim removes that
            // many positions, and the control's positions need not match the string's length.
            var before = DocumentLength;
            ContentBox.Document.GetRange(before, before).SetText(TextSetOptions.None, text);
            Format(ContentBox.Document.GetRange(before, TextConstants.MaxUnitCount));
            added = DocumentLength - before;
        });
        RefreshStatusBar();
        return added;
    }

    private int DocumentLength => ContentBox.Document.GetRange(0, TextConstants.MaxUnitCount).EndPosition;

    /// <summary>
    /// The point size, font, and colour — set after each change of text because new text
    /// takes its format from where it lands.
    /// </summary>
    private void ApplyCharacterFormat()
    {
        Format(ContentBox.Document.GetRange(0, TextConstants.MaxUnitCount));
    }

    private void Format(ITextRange range)
    {
        range.CharacterFormat.Size = (float)_fontSize;
        range.CharacterFormat.Name = "Consolas";
        range.CharacterFormat.ForegroundColor =
            RootGrid.ActualTheme == ElementTheme.Dark
                ? Microsoft.UI.Colors.White
                : Microsoft.UI.Colors.Black;
    }

    private void RefreshStatusBar()
    {
        // The loading notice takes precedence over the truncation notice.
        if (_loadingMore)
        {
            MoreRing.IsActive = true;
            MoreRing.Visibility = Visibility.Visible;
            MoreText.Text = Loc.T("Reader_LoadingMore");
            MoreBar.Visibility = Visibility.Visible;
        }
        else if (_truncated)
        {
            MoreRing.IsActive = false;
            MoreRing.Visibility = Visibility.Collapsed;
            MoreText.Text = string.Format(Loc.T("Reader_Truncated"), ByteFormatter.Format(_raw.Length));
            MoreBar.Visibility = Visibility.Visible;
        }
        else
        {
            MoreRing.IsActive = false;
            MoreBar.Visibility = Visibility.Collapsed;
        }
    }

    private void ShowError(string message)
    {
        Busy.IsActive = false;
        Busy.Visibility = Visibility.Collapsed;
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    // --- encoding ---

    private void BuildEncodingMenu()
    {
        EncodingMenu.Items.Clear();
        foreach (var option in TextDecoding.Options)
        {
            var item = new ToggleMenuFlyoutItem
            {
                Text = option.Key == "auto" ? Loc.T("Reader_EncodingAuto") : option.Name,
                Tag = option.Key,
                IsChecked = option.Key == _encodingKey
            };
            item.Click += Encoding_Click;
            EncodingMenu.Items.Add(item);
        }
    }

    private async void Encoding_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not ToggleMenuFlyoutItem { Tag: string key })
            return;
        _encodingKey = key;
        if (_file is not null)
            _settings.Set(EncodingKeyFor(_file.Path), key);
        foreach (var item in EncodingMenu.Items.OfType<ToggleMenuFlyoutItem>())
            item.IsChecked = (string)item.Tag == key;

        if (_raw.Length > 0)
        {
            // Both offsets restart at zero; with "auto", ShowFirstChunkAsync replaces the detected
            // key with what it finds.
            _decodedBytes = 0;  // re-decode from the start with the chosen encoding
            _detectedKey = key;
            await ShowFirstChunkAsync();
            ScrollToStart();
            // While the reader has not moved, the jump to the start is measured against the start,
            // so it is not saved.
            _baselineByte = BomOffset(_detectedKey);
        }
        UpdateEncodingButton();
    }

    private void UpdateEncodingButton()
    {
        var shown = TextDecoding.DisplayName(_encodingKey == "auto" ? _detectedKey : _encodingKey);
        EncodingButton.Content = _encodingKey == "auto"
            ? string.Format(Loc.T("Reader_EncodingAutoAs"), shown)
            : shown;
        var tip = string.Format(Loc.T("Reader_EncodingIs"), shown);
        AutomationProperties.SetName(EncodingButton, tip);
        ToolTipService.SetToolTip(EncodingButton, tip);
    }

    private static string EncodingKeyFor(string path) => "textReader.encoding:" + path;

    private void UpdateSubtitle()
    {
        if (_file is null)
            return;
        var parts = new List<string> { _file.SizeDisplay };
        if (_decodedBytes < _raw.Length)
            parts.Add(string.Format(Loc.T("Reader_ShownPercent"), 100.0 * _decodedBytes / _raw.Length));
        if (_sanitized)
            parts.Add(Loc.T("Reader_DecodeImperfect"));
        SubtitleText.Text = string.Join("  ·  ", parts);
    }

    /// <summary>
    /// Keeps the scroll content within MaxExtentPixels by dropping slices off the front,
    /// always keeping at least one.
    /// </summary>
    private void TrimWindow()
    {
        if (_scroller is null || _window.Count <= 1)
            return;
        // ExtentHeight is stale until layout runs, so the appended text is measured before the
        // check.
        ContentBox.UpdateLayout();
        var trimmed = false;
        while (_window.Count > 1 && _scroller.ExtentHeight > MaxExtentPixels)
        {
            var front = _window[0];
            _window.RemoveAt(0);
            trimmed = true;
            EditDocument(() =>
            {
                // Removes exactly the front piece's positions. If a Length differs from what the
                // control holds, text from the next piece is cut too, and every later offset
                // shifts.
                ContentBox.Document.GetRange(0, front.Length).SetText(TextSetOptions.None, "");
            });
            // Measures again so the next pass sees the new height.
            ContentBox.UpdateLayout();
        }
        if (trimmed)
            _windowTrimmed = true;
    }

    /// <summary>Reads the slice before a trimmed window back onto its front.</summary>
    private async Task ExtendWindowBackAsync()
    {
        if (_loadingMore || !_windowTrimmed || WindowStartByte <= 0)
            return;

        _loadingMore = true;
        RefreshStatusBar();
        try
        {
            var end = WindowStartByte;
            // Decodes at most one slice back, and never into the byte order mark. A front piece
            // starting at byte 393,216 gets 262,144 to 393,216. A separate decode is used because
            // _decoder's state belongs to the window's end.
            var start = Math.Max(BomOffset(_detectedKey), end - ChunkSize);
            var key = _detectedKey;
            var text = await Task.Run(() =>
            {
                TextDecoding.EnsureProvider();
                var codePage = TextDecoding.FindOption(key)?.CodePage ?? 65001;
                return Encoding.GetEncoding(codePage).GetString(_raw, start, end - start);
            });

            var added = 0;
            EditDocument(() =>
            {
                var before = DocumentLength;
                ContentBox.Document.GetRange(0, 0).SetText(TextSetOptions.None, text);
                added = DocumentLength - before;
                Format(ContentBox.Document.GetRange(0, added));
            });
            _window.Insert(0, new Piece(start, end) { Length = added });
            // With the file's first character back in the window, nothing lies before it, so
            // scrolling up stops extending.
            if (start <= BomOffset(_detectedKey))
                _windowTrimmed = false;
            // Keeps the text that was on screen in view.
            ScrollToCharacter(added);
            UpdateSubtitle();
        }
        finally
        {
            _loadingMore = false;
            RefreshStatusBar();
        }
    }

    // --- scrolling ---

    private void AttachScroller()
    {
        if (_scroller is not null)
            return;
        // The ScrollViewer sits in the control's template, found once the control has loaded.
        _scroller = FindDescendant<ScrollViewer>(ContentBox);
        if (_scroller is null)
            return;
        _scroller.ViewChanged += Scroller_ViewChanged;
    }

    private void Scroller_ViewChanged(object? sender, ScrollViewerViewChangedEventArgs e)
    {
        if (_scroller is null || e.IsIntermediate)
            return;
        // The restore scroll waits for a settled view change, and this return keeps that change
        // from scheduling a save or loading more.
        if (_pendingRestore is { } character)
        {
            _pendingRestore = null;
            ScrollToCharacter(character);
            return;
        }
        SchedulePlaceSave();
        // Within 400 pixels of the bottom reads the next slice; failing that, within 400 of the
        // top reads back. Near both, only the read forward runs.
        if (_scroller.ScrollableHeight - _scroller.VerticalOffset < 400)
            _ = LoadMoreAsync(false);
        else if (_scroller.VerticalOffset < 400)
            _ = ExtendWindowBackAsync();
    }

    /// <summary>Brings a character's line into view.</summary>
    private void ScrollToCharacter(int character)
    {
        try
        {
            // Positions are held to 0 through MaxUnitCount before the range is made.
            ContentBox.Document.GetRange(Math.Clamp(character, 0, TextConstants.MaxUnitCount), Math.Clamp(character, 0, TextConstants.MaxUnitCount)).ScrollIntoView(PointOptions.Start);
        }
        catch
        {
            // Teardown clears the control while a deferred scroll is still queued.
        }
    }

    private void ScrollToStart() => ScrollToCharacter(0);

    private void ScrollToEnd() => ScrollToCharacter(TextConstants.MaxUnitCount);

    private int TopVisibleCharacter()
    {
        try
        {
            // Just inside the padding, so the point falls on the first visible line's text, not
            // the border.
            var point = new Windows.Foundation.Point(ContentBox.Padding.Left + 2, ContentBox.Padding.Top + 2);
            return ContentBox.Document.GetRangeFromPoint(point, PointOptions.ClientCoordinates)?.StartPosition ?? 0;
        }
        catch
        {
            return 0;
        }
    }

    private static T? FindDescendant<T>(DependencyObject root) where T : DependencyObject
    {
        var count = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, i);
            if (child is T found)
                return found;
            if (FindDescendant<T>(child) is { } deeper)
                return deeper;
        }
        return null;
    }

    private async Task RestorePositionAsync(FileItem file)
    {
        var position = ProgressStore.GetTextPosition(file.Path);
        if (position is null)
        {
            await RestoreLegacyPositionAsync(file);
            return;
        }

        var byteOffset = position.Byte;
        var fraction = position.Fraction;
        var snippet = position.Text;

        // Where another device's place differs from this one's by more than a screen, the
        // reader opens at the later of the two and offers the other.
        if (position is { Origin: { IsThisDevice: false } origin, OwnByte: { } own } && Math.Abs(position.Byte - own) > ScreenBytes)
        {
            var name = origin.DeviceName.Length > 0 ? origin.DeviceName : Loc.T("Progress_AnotherDevice");
            if (position.Byte > own)
            {
                var ownFraction = position.OwnFraction ?? 0;
                var ownText = position.OwnText ?? "";
                ShowSyncNotice(
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                            Loc.T("Progress_OpenedWhereStopped"), name),
                    Loc.T("Progress_BackToMine"),
                    () => _ = GoToPlaceAsync(own, ownFraction, ownText));
            }
            else
            {
                var theirs = position.Byte;
                var theirFraction = position.Fraction;
                var theirText = position.Text;
                byteOffset = own;
                fraction = position.OwnFraction ?? 0;
                snippet = position.OwnText ?? "";
                ShowSyncNotice(
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                            Loc.T("Progress_DeviceBehind"), name),
                    Loc.T("Progress_GoThere"),
                    () => _ = GoToPlaceAsync(theirs, theirFraction, theirText));
            }
        }

        var start = await LocateAsync(byteOffset, fraction, snippet);
        // The opened place becomes the baseline, so only a move of more than SameLineBytes from it
        // is saved.
        _baselineByte = ByteOffsetOfPosition(start);
        if (start > 0)
            _pendingRestore = start;
    }

    /// <summary>A position saved before syncing, kept in local settings.</summary>
    private async Task RestoreLegacyPositionAsync(FileItem file)
    {
        var savedBytes = _settings.GetInt(ByteKeyFor(file.Path), 0);
        var savedCharacter = _settings.GetInt(CharacterKeyFor(file.Path), 0);
        // Reads on until the saved offset has been decoded, stopping if a read makes no progress.
        while (_decodedBytes < savedBytes && _decodedBytes < _raw.Length)
        {
            var before = _decodedBytes;
            await LoadMoreAsync(false);
            if (_decodedBytes <= before)
                break;
        }
        if (savedCharacter > 0)
        {
            _pendingRestore = savedCharacter;
            // The legacy record holds only a character, so its byte offset is taken at the first
            // save after the destination is shown.
            _baselineByte = -2;
        }
        else
            _baselineByte = BomOffset(_detectedKey);
    }

    /// <summary>
    /// Reads the file in far enough that the wanted place is in the window, then finds the
    /// character to open on — by the line's own text where it is found, else by the byte
    /// offset, or by the fraction where the offset lies past the file.
    /// </summary>
    private async Task<int> LocateAsync(long byteOffset, double fraction, string snippet)
    {
        var exact = byteOffset <= _raw.Length;
        // An offset past the file's end uses the fraction instead: 0.25 of 10,000,000 bytes gives
        // 2,500,000.
        var target = exact ? byteOffset : (long)(_raw.Length * Math.Clamp(fraction, 0.0, 1.0));
        // `<=` reads until the target lies inside the decoded bytes, not just at their end.
        while (_decodedBytes <= target && _decodedBytes < _raw.Length)
        {
            var before = _decodedBytes;
            await LoadMoreAsync(false);
            if (_decodedBytes <= before)
                break;
        }

        var byteAt = PositionOfByte(target) ?? 0;
        ContentBox.Document.GetText(TextGetOptions.None, out var all);
        // The control marks line ends with '\r', so both sides are matched with '\n'.
        return TextPositions.Locate(snippet.TrimEnd('\r'), byteAt, exact, all.Replace('\r', '\n'));
    }

    private async Task GoToPlaceAsync(long byteOffset, double fraction, string snippet)
    {
        // Set first so the jump is saved even when it lands within SameLineBytes of the baseline.
        _placeMoved = true;
        HideSyncNotice();
        // A destination before the window's start cannot be reached by reading forward, so the
        // file is decoded again from the beginning; LocateAsync handles destinations further on.
        if (_windowTrimmed && byteOffset < WindowStartByte)
        {
            _decodedBytes = 0;
            _windowTrimmed = false;
            _window.Clear();
            await ShowFirstChunkAsync();
        }
        ScrollToCharacter(await LocateAsync(byteOffset, fraction, snippet));
        SchedulePlaceSave();
    }

    /// <summary>The detected encoding, for working from an offset in the file's own bytes.</summary>
    private Encoding DetectedEncoding()
    {
        TextDecoding.EnsureProvider();
        var codePage = TextDecoding.FindOption(_detectedKey)?.CodePage ?? 65001;
        return Encoding.GetEncoding(codePage);
    }

    /// <summary>
    /// The offset in the file's own bytes of a character in the window, counted from the
    /// start of the piece it falls in.
    /// </summary>
    private long ByteOffsetOfPosition(int position)
    {
        if (_window.Count == 0)
            return 0;
        var encoding = DetectedEncoding();
        var character = 0;
        foreach (var piece in _window)
        {
            // A position past every piece is counted within the last one.
            if (position < character + piece.Length || ReferenceEquals(piece, _window[_window.Count - 1]))
            {
                // The piece is decoded on its own, and IndexAfter turns the control position into
                // an index in that text. Ten characters of ASCII into a UTF-8 piece starting at
                // 262,144 give 262,154.
                var pieceText = encoding.GetString(_raw, piece.ByteStart, piece.ByteEnd - piece.ByteStart);
                var lead = RichTextPositions.IndexAfter(pieceText, Math.Max(0, position - character));
                return piece.ByteStart + encoding.GetByteCount(pieceText.AsSpan(0, lead));
            }
            character += piece.Length;
        }
        return _window[_window.Count - 1].ByteEnd;
    }

    /// <summary>The current character for a byte offset inside the window, or null outside it.</summary>
    private int? PositionOfByte(long byteOffset)
    {
        var encoding = DetectedEncoding();
        var character = 0;
        foreach (var piece in _window)
        {
            if (byteOffset >= piece.ByteStart && (byteOffset < piece.ByteEnd
                    || ReferenceEquals(piece, _window[_window.Count - 1]) && byteOffset <= piece.ByteEnd))
            {
                // The last piece also accepts its own end offset, so the end of the decoded text
                // maps to a position.
                var inside = (int)(Math.Min(byteOffset, piece.ByteEnd) - piece.ByteStart);
                // With flush off, a sequence cut at `inside` adds no character.
                var characters = encoding.GetDecoder().GetCharCount(_raw, piece.ByteStart, inside, false);
                // Converts the character count within the piece's text to the control's
                // own positions.
                var pieceText = encoding.GetString(_raw, piece.ByteStart, piece.ByteEnd - piece.ByteStart);
                return character + RichTextPositions.PositionsBefore(pieceText, Math.Min(characters, pieceText.Length));
            }
            character += piece.Length;
        }
        return null;
    }

    /// <summary>
    /// The byte offset the window's front piece starts at.
    /// </summary>
    private int WindowStartByte => _window.Count > 0 ? _window[0].ByteStart : 0;
    private void SchedulePlaceSave()
    {
        if (_placeTimer is null)
        {
            // Each view change restarts the timer, so the place is saved 1.5 seconds after
            // scrolling stops.
            _placeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            _placeTimer.Tick += (_, _) => SavePlace();
        }
        _placeTimer.Stop();
        _placeTimer.Start();
    }

    private void SavePlace()
    {
        _placeTimer?.Stop();
        // -1 means no file is ready, so nothing is saved.
        if (_file is null || !_ready || _window.Count == 0 || _baselineByte == -1)
            return;
        var character = TopVisibleCharacter();
        var byteOffset = ByteOffsetOfPosition(character);

        // A saved line is being opened to: the window may not have arrived there yet, and the
        // place is what was opened — saved only once shown, and only by a move.
        if (_baselineByte == -2)
        {
            _baselineByte = byteOffset;
            return;
        }

        if (!_placeMoved)
        {
            // A move of 256 bytes or less from the baseline is not saved. Once past it,
            // _placeMoved stays set, every later save records, and the notice goes, since the
            // reader has chosen a place.
            if (Math.Abs(byteOffset - _baselineByte) <= SameLineBytes)
                return;
            _placeMoved = true;
            HideSyncNotice();
        }

        // _raw stops at 64 MB, so the fraction is taken against the whole file's size where known:
        // byte 5,000,000 of 200,000,000 gives 0.025.
        var totalBytes = _file.Size > 0 ? _file.Size : _raw.Length;
        var fraction = totalBytes > 0 ? (double)byteOffset / totalBytes : 0;
        ProgressStore.SaveTextPosition(_file.Path, byteOffset, fraction, totalBytes, SnippetAt(character));

        // Clears the local records kept from before syncing.
        _settings.Set(CharacterKeyFor(_file.Path), "");
        _settings.Set(ByteKeyFor(_file.Path), "");
    }

    /// <summary>What is on a character's line — the words the position is recognized by elsewhere.</summary>
    private string SnippetAt(int position)
    {
        try
        {
            // Up to 64 characters from the position serve as the line's text.
            ContentBox.Document.GetRange(position, position + 64).GetText(TextGetOptions.None, out var line);
            return TextPositions.Snippet(line.Replace('\r', '\n'), 0);
        }
        catch
        {
            return "";
        }
    }

    private void SavePosition()
    {
        // Before the first slice is shown there is no place to save.
        if (_file is null || !_ready)
            return;
        SavePlace();
        ProgressSyncService.OnReaderClosed();
    }

    /// <summary>
    /// Shows a dismissible notice under the title with one action, announced to screen readers.
    /// </summary>
    private void ShowSyncNotice(string message, string action, Action apply)
    {
        HideSyncNotice();
        var text = new TextBlock
        {
            Text = message,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        var applyButton = new Button
        {
            Content = action,
            FontSize = 12,
            Padding = new Thickness(10, 3, 10, 3),
            VerticalAlignment = VerticalAlignment.Center
        };
        applyButton.Click += (_, _) => apply();
        var close = new Button
        {
            Content = new FontIcon { Glyph = "\uE711", FontSize = 10 },
            Padding = new Thickness(6),
            VerticalAlignment = VerticalAlignment.Center
        };
        AutomationProperties.SetName(close, Loc.T("Progress_Dismiss"));
        close.Click += (_, _) => HideSyncNotice();
        var grid = new Grid
        {
            ColumnSpacing = 8,
            Margin = new Thickness(0, 6, 0, 0),
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto }
            }
        };
        grid.Children.Add(text);
        Grid.SetColumn(applyButton, 1);
        grid.Children.Add(applyButton);
        Grid.SetColumn(close, 2);
        grid.Children.Add(close);
        AutomationProperties.SetName(grid, message);
        AutomationProperties.SetLiveSetting(grid, AutomationLiveSetting.Polite);

        // The notice joins the title's panel; without one, none is shown.
        if (TitleText.Parent is not Panel titleBar)
            return;
        titleBar.Children.Add(grid);
        _syncNotice = grid;
        var peer = FrameworkElementAutomationPeer.FromElement(grid)
            ?? FrameworkElementAutomationPeer.CreatePeerForElement(grid);
        // Raised as well as the live setting so the new notice is announced; MostRecent replaces a
        // pending one with the same activity id.
        peer?.RaiseNotificationEvent(
            AutomationNotificationKind.Other,
            AutomationNotificationProcessing.MostRecent,
            message,
            "FenleNo.ReaderSyncNotice");
    }

    private void HideSyncNotice()
    {
        if (_syncNotice is null)
            return;
        if (_syncNotice.Parent is Panel titleBar)
            titleBar.Children.Remove(_syncNotice);
        _syncNotice = null;
    }

    private static string CharacterKeyFor(string path) => "textReader.character:" + path;

    private static string ByteKeyFor(string path) => "textReader.byteOffset:" + path;

    // --- toolbar ---

    private async void ScrollTop_Click(object sender, RoutedEventArgs e) => await GoToStartAsync();

    private async Task GoToStartAsync()
    {
        // A trimmed window has lost the file's start, so it is decoded again from the beginning.
        if (_windowTrimmed && _raw.Length > 0)
        {
            _decodedBytes = 0;
            _windowTrimmed = false;
            _window.Clear();
            await ShowFirstChunkAsync();
        }
        ScrollToStart();
        // Waits for layout as well as the trim; asking earlier answers from the stale one.
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, ScrollToStart);
    }

    private async void ScrollBottom_Click(object sender, RoutedEventArgs e) => await GoToEndAsync();

    private async Task GoToEndAsync()
    {
        // Reads every remaining slice, trimming the front as it goes, before the scroll is queued.
        await LoadMoreAsync(toEnd: true);
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, ScrollToEnd);
    }

    private void FontSmaller_Click(object sender, RoutedEventArgs e) => AdjustFontSize(-2);
    private void FontLarger_Click(object sender, RoutedEventArgs e) => AdjustFontSize(2);

    private void AdjustFontSize(double delta)
    {
        var clamped = Math.Clamp(_fontSize + delta, MinFontSize, MaxFontSize);
        // At a limit nothing changes and nothing is saved.
        if (Math.Abs(clamped - _fontSize) < 0.01)
            return;
        _fontSize = clamped;
        _settings.Set(FontSizeKey, _fontSize.ToString("0.#"));
        ApplyFontSize();
    }

    private void ApplyFontSize()
    {
        ContentBox.FontSize = _fontSize;
        // Before loading only the control's FontSize is set; the document is formatted once text
        // arrives.
        if (ContentBox.IsLoaded)
            EditDocument(ApplyCharacterFormat);
        FontSizeText.Text = ((int)_fontSize).ToString();
        FontSmallerButton.IsEnabled = _fontSize > MinFontSize;
        FontLargerButton.IsEnabled = _fontSize < MaxFontSize;
        // The readout is a plain text element, so its automation name carries the value.
        AutomationProperties.SetName(FontSizeText, string.Format(Loc.T("Reader_FontSizeIs"), (int)_fontSize));
    }

    private void Wrap_Click(object sender, RoutedEventArgs e)
    {
        // The toggle has already flipped by the time Click runs.
        _wrap = WrapButton.IsChecked ?? false;
        _settings.Set(WrapKey, _wrap);
        ApplyWrap();
    }

    private void ApplyWrap()
    {
        WrapButton.IsChecked = _wrap;
        ContentBox.TextWrapping = _wrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
        var tip = _wrap ? Loc.T("Reader_WrapOn") : Loc.T("Reader_WrapOff");
        AutomationProperties.SetName(WrapButton, tip);
        ToolTipService.SetToolTip(WrapButton, tip);
    }

    // --- keyboard ---

    private void Root_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Handled on the root's preview pass so the shortcuts work while the text box has focus.
        var ctrl = IsDown(VirtualKey.Control);
        switch (e.Key)
        {
            case VirtualKey.Escape:
                // Escape leaves fullscreen first and closes only when not fullscreen.
                if (_chrome.IsFullscreen)
                    _chrome.ToggleFullscreen();
                else
                    Close();
                break;
            case VirtualKey.Add when ctrl:
            case (VirtualKey)0xBB when ctrl:  // Ctrl+= or Ctrl++
                AdjustFontSize(2);
                break;
            case VirtualKey.Subtract when ctrl:
            case (VirtualKey)0xBD when ctrl:  // Ctrl+-
                AdjustFontSize(-2);
                break;
            case VirtualKey.Number0 when ctrl:
            case VirtualKey.NumberPad0 when ctrl:
                // Moves back to 14 by the difference: from 20 the delta is -6.
                AdjustFontSize(DefaultFontSize - _fontSize);
                break;
            case VirtualKey.Home when ctrl:
                _ = GoToStartAsync();
                break;
            case VirtualKey.End when ctrl:
                _ = GoToEndAsync();
                break;
            case VirtualKey.F11:
                _chrome.ToggleFullscreen();
                break;
            default:
                return;
        }

        e.Handled = true;
    }

    private static bool IsDown(VirtualKey key) =>
        InputKeyboardSource.GetKeyStateForCurrentThread(key).HasFlag(CoreVirtualKeyStates.Down);

    // --- accessibility ---

    private void ApplyLocalization()
    {
        // SetToolTip alone does not label a control for a screen reader.
        Label(TopButton, "Reader_ScrollTop", "Ctrl+Home");
        Label(BottomButton, "Reader_ScrollBottom", "Ctrl+End");
        Label(FontSmallerButton, "Reader_FontSmaller", "Ctrl+-");
        Label(FontLargerButton, "Reader_FontLarger", "Ctrl++");
        AutomationProperties.SetName(ContentBox, Loc.T("Reader_Content"));
        AutomationProperties.SetLiveSetting(ErrorText, AutomationLiveSetting.Assertive);
        AutomationProperties.SetLiveSetting(SubtitleText, AutomationLiveSetting.Polite);
        AutomationProperties.SetLiveSetting(MoreText, AutomationLiveSetting.Polite);
    }

    private static void Label(FrameworkElement element, string key, string? shortcut = null)
    {
        var tip = shortcut is null ? Loc.T(key) : Loc.T(key) + " (" + shortcut + ")";
        AutomationProperties.SetName(element, tip);
        ToolTipService.SetToolTip(element, tip);
    }

    private void Teardown()
    {
        // Saved before the buffer is cleared and the load canceled, since the save reads both the
        // window and _raw.
        SavePosition();
        _placeTimer?.Stop();
        _theme.ThemeChanged -= OnThemeChanged;
        _loadCts?.Cancel();
        _loadCts?.Dispose();
        _loadCts = null;
        if (_scroller is not null)
            _scroller.ViewChanged -= Scroller_ViewChanged;
        _raw = Array.Empty<byte>();
    }
}
