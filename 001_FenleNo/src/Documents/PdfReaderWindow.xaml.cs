using System.Runtime.InteropServices.WindowsRuntime;
using FenleNo.Core.Documents;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Media;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.System;

namespace FenleNo.Documents;

/// <summary>
/// Reads a PDF page by page through <see cref="StreamingPdfDocument"/>: a local file directly, a
/// cloud file by range reads of its download URL. The last page read is kept per file.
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
            if (file.HasLocalPath)
            {
                document = await StreamingPdfDocument.OpenLocalAsync(file.LocalPath);
            }
            else
            {
                var (url, path, error) = await _resolver.ResolveDocumentAsync(file, ct);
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
            _page = Math.Clamp(_prefs.LoadLastPage(file.Path), 0, document.PageCount - 1);
            await ShowPageAsync();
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

        var scale = RootGrid.XamlRoot?.RasterizationScale ?? 1.0;
        var width = Math.Max(200, PageScroller.ActualWidth - 24) * scale;
        var rendered = await document.RenderPageAsync(page, width);
        if (rendered is null || seq != _renderSeq || !ReferenceEquals(document, _document)) return;

        var bitmap = new WriteableBitmap(rendered.Width, rendered.Height);
        using (var stream = bitmap.PixelBuffer.AsStream())
        {
            await stream.WriteAsync(rendered.Pixels);
        }
        bitmap.Invalidate();
        PageImage.Source = bitmap;
        PageImage.Width = rendered.Width / scale;
        PageScroller.ChangeView(null, 0, null, disableAnimation: true);
    }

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
        switch (e.Key)
        {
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
        _renderSeq++;
        _document?.Dispose();
        _document = null;
    }
}
