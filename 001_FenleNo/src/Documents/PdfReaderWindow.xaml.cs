using System.Runtime.InteropServices.WindowsRuntime;
using FenleNo.Core.Documents;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using FenleNo.Media;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;
using Windows.UI.Core;

namespace FenleNo.Documents;

/// <summary>
/// Reads a PDF page by page through <see cref="StreamingPdfDocument"/>: a local file directly, a
/// cloud file by range reads of its download URL. The last page read is kept per file (and with the
/// reading positions progress sync carries to other devices). The
/// document's bookmarks open from the top bar, its links follow a tap, and each page's text
/// (<see cref="PdfTextLoader"/>: the book engine's, or OCR of the page) lies over the page for
/// selection, screen readers and the search.
/// </summary>
public sealed partial class PdfReaderWindow : Window
{
    private readonly MediaSourceResolver _resolver;
    private readonly PdfViewerPrefs _prefs;
    private readonly MediaWindowChrome _chrome;
    private CancellationTokenSource? _loadCts;
    private StreamingPdfDocument? _document;
    private FileItem? _file;
    private int _page;
    /// <summary>Counts renders so a slow one finishing after a newer one is dropped.</summary>
    private int _renderSeq;
    private PdfTextLoader? _text;
    /// <summary>The shown page's links and its size on screen (device-independent pixels).</summary>
    private IReadOnlyList<PdfLinkInfo> _links = [];
    private double _shownWidth, _shownHeight;
    /// <summary>The text searched for, and the page whose text the search waits on.</summary>
    private string _query = "";
    private int? _searchPage;
    private CancellationTokenSource? _searchCts;

    public PdfReaderWindow(MediaSourceResolver resolver, SettingsStore settings)
    {
        InitializeComponent();
        _resolver = resolver;
        _prefs = new PdfViewerPrefs(settings);
        _chrome = new MediaWindowChrome(this);
        _chrome.ApplyMinimumSize(420, 320);
        _chrome.ApplyDefaultSize(960, 1000);
        _chrome.ApplyTitleBarTheme(RootGrid.ActualTheme);
        RootGrid.ActualThemeChanged += (_, _) => _chrome.ApplyTitleBarTheme(RootGrid.ActualTheme);
        RootGrid.KeyDown += Root_KeyDown;
        // Handled taps too: a tap on the selectable text over a link still follows the link.
        PageHost.AddHandler(UIElement.TappedEvent, new TappedEventHandler(PageHost_Tapped), true);
        Closed += (_, _) => CloseDocument();
    }

    public void Open(FileItem file)
    {
        CloseDocument();
        _file = file;
        Title = file.Name;
        TitleText.Text = file.Name;
        PageImage.Source = null;
        PageText.Text = "";
        SearchBox.Text = "";
        ErrorText.Visibility = Visibility.Collapsed;
        _loadCts = new CancellationTokenSource();
        _ = LoadAsync(file, _loadCts.Token);
    }

    private async Task LoadAsync(FileItem file, CancellationToken ct)
    {
        SetBusy(true);
        try
        {
            StreamingPdfDocument? document;
            // Where the document was read from, for the book engine that gives its text.
            string? url = null, path = null;
            if (file.HasLocalPath)
            {
                path = file.LocalPath;
                document = await StreamingPdfDocument.OpenLocalAsync(file.LocalPath);
            }
            else
            {
                string? error;
                (url, path, error) = await _resolver.ResolveDocumentAsync(file, ct);
                if (ct.IsCancellationRequested) return;
                if (error is not null)
                {
                    ShowError(error);
                    return;
                }
                if (path is not null)
                {
                    document = await StreamingPdfDocument.OpenLocalAsync(path);
                }
                else
                {
                    var opened = await StreamingPdfDocument.OpenRemoteAsync(url!);
                    document = opened.Document;
                    if (opened.TooLarge)
                    {
                        ShowError(Loc.T("Book_ErrorUnsupported"));
                        return;
                    }
                }
            }
            if (ct.IsCancellationRequested)
            {
                document?.Dispose();
                return;
            }
            if (document is null)
            {
                ShowError(Loc.T("Book_ErrorDamaged"));
                return;
            }
            _document = document;
            _text = new PdfTextLoader(url ?? "", path ?? "", file.Name,
                document.RenderPageAsync, document.PageAspect, DispatcherQueue);
            _text.Changed += Text_Changed;
            // A write this app made to the synced positions is waited out before the page is read.
            await ProgressSyncService.AwaitFreshReadAsync(file.Path);
            if (ct.IsCancellationRequested) return;
            var saved = ProgressStore.GetPdfPosition(file.Path)?.Page ?? _prefs.LoadLastPage(file.Path);
            _page = Math.Clamp(saved, 0, document.PageCount - 1);
            await ShowPageAsync();
            await ShowOutlineAsync(document);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            if (!ct.IsCancellationRequested)
            {
                App.LogException(ex);
                ShowError(Loc.T("Book_ErrorIo"));
            }
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>Renders the current page at the body's pixel width and shows it.</summary>
    private async Task ShowPageAsync()
    {
        if (_document is not { } document || _file is null) return;
        var seq = ++_renderSeq;
        var page = _page;
        PageText.Text = $"{page + 1} / {document.PageCount}";
        PreviousButton.IsEnabled = page > 0;
        NextButton.IsEnabled = page < document.PageCount - 1;
        _prefs.SaveLastPage(_file.Path, page);
        ProgressStore.SavePdfPosition(_file.Path, page, null, document.PageCount);
        WantText();

        var scale = RootGrid.XamlRoot?.RasterizationScale ?? 1.0;
        var width = Math.Max(200, PageScroller.ActualWidth - 24) * scale;
        var rendered = await document.RenderPageAsync(page, width);
        var links = await Task.Run(() => document.PageLinks(page));
        if (rendered is null || seq != _renderSeq || !ReferenceEquals(document, _document)) return;

        var bitmap = new WriteableBitmap(rendered.Width, rendered.Height);
        using (var stream = bitmap.PixelBuffer.AsStream())
        {
            await stream.WriteAsync(rendered.Pixels);
        }
        bitmap.Invalidate();
        PageImage.Source = bitmap;
        PageImage.Width = _shownWidth = rendered.Width / scale;
        _shownHeight = rendered.Height / scale;
        _links = links;
        ShowText();
        PageScroller.ChangeView(null, 0, null, disableAnimation: true);
    }

    /// <summary>The bookmarks, indented by level; the button shows only for a document that has some.</summary>
    private async Task ShowOutlineAsync(StreamingPdfDocument document)
    {
        // The first read fetches the outline's blocks under the PDFium gate, so it runs off the UI thread.
        var outline = await Task.Run(document.Outline);
        if (!ReferenceEquals(document, _document)) return;
        OutlinePanel.Children.Clear();
        foreach (var mark in outline)
        {
            var item = new Button
            {
                Content = mark.Title,
                Margin = new Thickness(16 * mark.Level, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Background = null,
                BorderThickness = new Thickness(0),
            };
            item.Click += (_, _) =>
            {
                OutlineFlyout.Hide();
                GoTo(mark.PageIndex);
            };
            OutlinePanel.Children.Add(item);
        }
        OutlineButton.Visibility = outline.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The shown page's text is wanted, and the page a running search waits on.</summary>
    private void WantText()
        => _text?.Want(_searchPage is { } search && search != _page ? [_page, search] : [_page]);

    private void Text_Changed(object? sender, int page)
    {
        if (page == _page) ShowText();
    }

    /// <summary>
    /// Lays the shown page's text over it; ready text can be selected, the notices (reading,
    /// recognising, failed) are for screen readers only.
    /// </summary>
    private void ShowText()
    {
        if (_text is not { } text) return;
        var state = text.State(_page);
        ReaderTextOverlay.Fill(TextLayer, state, _page + 1, _shownWidth, _shownHeight);
        var ready = state.Kind == ReaderTextKind.Ready;
        TextLayer.IsHitTestVisible = ready;
        foreach (var block in TextLayer.Children.OfType<TextBlock>())
        {
            block.IsHitTestVisible = ready;
            block.IsTextSelectionEnabled = ready;
        }
        ShowHits(ready ? state.Text : null);
    }

    /// <summary>Marks the lines (or, where the text runs across lines, the block) holding the query.</summary>
    private void ShowHits(ReaderPageText? text)
    {
        HitLayer.Children.Clear();
        if (text is null || _query.Length == 0) return;
        HitLayer.Width = _shownWidth;
        HitLayer.Height = _shownHeight;
        foreach (var block in text.Blocks.Where(b => Holds(b.Text, _query)))
        {
            var lines = block.Lines.Where(l => Holds(l.Text, _query)).Select(l => l.Rect).ToList();
            foreach (var rect in lines.Count > 0 ? lines : [block.Rect])
            {
                var mark = new Rectangle
                {
                    Width = rect.Width * _shownWidth,
                    Height = rect.Height * _shownHeight,
                    Fill = (Brush)Application.Current.Resources["CDAccentAmberBrush"],
                    Opacity = 0.35,
                };
                Canvas.SetLeft(mark, rect.Left * _shownWidth);
                Canvas.SetTop(mark, rect.Top * _shownHeight);
                HitLayer.Children.Add(mark);
            }
        }
    }

    private static bool Holds(string text, string query) => text.Contains(query, StringComparison.CurrentCultureIgnoreCase);

    private async void SearchBox_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
        => await FindAsync(args.QueryText.Trim());

    /// <summary>
    /// Goes to the next page whose text holds the query: from the shown page for a new query,
    /// from the one after it when the same query is asked again, round to the start.
    /// </summary>
    private async Task FindAsync(string query)
    {
        if (_document is not { } document || _text is not { } text) return;
        _searchCts?.Cancel();
        var cts = _searchCts = new CancellationTokenSource();
        var again = query.Length > 0 && query.Equals(_query, StringComparison.CurrentCultureIgnoreCase);
        _query = query;
        ShowText();
        if (query.Length == 0) return;

        SetBusy(true);
        try
        {
            var first = again ? 1 : 0;
            for (var step = first; step < first + document.PageCount; step++)
            {
                var page = (_page + step) % document.PageCount;
                var pageText = await PageTextAsync(text, page, cts.Token);
                if (cts.IsCancellationRequested) return;
                if (pageText?.Blocks.Any(b => Holds(b.Text, query)) == true)
                {
                    GoTo(page);
                    return;
                }
            }
            new Flyout { Content = new TextBlock { Text = string.Format(Loc.T("Reader_FindNoMatch"), query) } }.ShowAt(SearchBox);
        }
        finally
        {
            if (_searchCts == cts)
            {
                _searchPage = null;
                SetBusy(false);
            }
        }
    }

    /// <summary>A page's text once the loader has it; null where it has none or the search stopped.</summary>
    private async Task<ReaderPageText?> PageTextAsync(PdfTextLoader text, int page, CancellationToken ct)
    {
        using var changed = new SemaphoreSlim(0);
        void OnChanged(object? sender, int changedPage)
        {
            if (changedPage == page) changed.Release();
        }
        text.Changed += OnChanged;
        try
        {
            _searchPage = page;
            WantText();
            while (true)
            {
                var state = text.State(page);
                if (state.Kind == ReaderTextKind.Ready) return state.Text;
                if (state.Kind is ReaderTextKind.Failed or ReaderTextKind.Unavailable) return null;
                await changed.WaitAsync(ct);
            }
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        finally
        {
            text.Changed -= OnChanged;
        }
    }

    /// <summary>A link to a page goes there; a web or mail address opens outside.</summary>
    private async void PageHost_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (_shownWidth <= 0 || _shownHeight <= 0) return;
        var at = e.GetPosition(PageImage);
        if (PdfLinkHit.Hit(at.X, at.Y, 0, 0, _shownWidth, _shownHeight, _shownWidth / _shownHeight, _links) is not { } link)
            return;
        e.Handled = true;
        if (link.DestinationPage is { } page)
            GoTo(page);
        else if (Uri.TryCreate(link.Uri, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" or "mailto")
            await Launcher.LaunchUriAsync(uri);
    }

    private void GoTo(int page) => Turn(page - _page);

    private void Turn(int by)
    {
        if (_document is null) return;
        var next = Math.Clamp(_page + by, 0, _document.PageCount - 1);
        if (next == _page) return;
        _page = next;
        _ = ShowPageAsync();
    }

    private void PreviousButton_Click(object sender, RoutedEventArgs e) => Turn(-1);

    private void NextButton_Click(object sender, RoutedEventArgs e) => Turn(1);

    private void PageScroller_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A new width renders the page again so it stays sharp.
        if (e.PreviousSize.Width != e.NewSize.Width) _ = ShowPageAsync();
    }

    private void Root_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Keys typed into the search box stay there.
        if (e.OriginalSource is TextBox) return;
        switch (e.Key)
        {
            case VirtualKey.F when InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control).HasFlag(CoreVirtualKeyStates.Down):
                SearchBox.Focus(FocusState.Keyboard);
                break;
            case VirtualKey.Left or VirtualKey.PageUp:
                Turn(-1);
                break;
            case VirtualKey.Right or VirtualKey.PageDown:
                Turn(1);
                break;
            case VirtualKey.Home:
                Turn(-_page);
                break;
            case VirtualKey.End when _document is not null:
                Turn(_document.PageCount - 1 - _page);
                break;
            default:
                return;
        }
        e.Handled = true;
    }

    private void SetBusy(bool on)
    {
        Busy.IsActive = on;
        Busy.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void CloseDocument()
    {
        _loadCts?.Cancel();
        _loadCts = null;
        _searchCts?.Cancel();
        _searchCts = null;
        _searchPage = null;
        _query = "";
        _renderSeq++;
        _text?.Dispose();
        _text = null;
        _links = [];
        TextLayer.Children.Clear();
        HitLayer.Children.Clear();
        OutlinePanel.Children.Clear();
        OutlineButton.Visibility = Visibility.Collapsed;
        if (_document is not null) ProgressSyncService.OnReaderClosed();
        _document?.Dispose();
        _document = null;
    }
}
