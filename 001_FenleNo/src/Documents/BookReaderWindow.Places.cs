using System.Globalization;
using System.Runtime.CompilerServices;
using FenleNo.Core.Documents;
using FenleNo.Core.Models;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using FenleNo.Books.Proto;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics;
using Windows.System;
using Windows.UI.Core;
using Layout = FenleNo.Books.Proto.Layout;

namespace FenleNo.Documents;

public sealed partial class BookReaderWindow : Window
{
    /// <summary>往后翻：从右页（单页时为本页）前进一页；双页模式下再取下一页配成一对，封面单独显示。</summary>
    private async Task NextPagedAsync()
    {
        // A turn already in flight makes this one a no-op, so quick repeated presses never
        // overlap.
        if (_first is not { } now || _navBusy) return;
        // Every navigation takes a fresh sequence number. Any later navigation bumps it, and each
        // await below re-checks it so a superseded turn never draws.
        var seq = ++_navSeq;
        _navBusy = true;
        try
        {
            // Steps from the right face when two pages are shown, so the new spread starts after
            // the last visible page.
            var next = await StepAsync(_second ?? now, +1, seq);
            if (next is not { } to || _closed || seq != _navSeq) return;
            PageRef? partner = null;
            // The cover always stands alone. Any other page in two-up mode takes the following
            // page as its partner, which may be null at the book's end.
            if (EnsureGeometry().TwoUp && !IsCover(to))
            {
                partner = await StepAsync(to, +1, seq);
                if (_closed || seq != _navSeq) return;
            }
            ShowSpread(to, partner);
            MarkMoved();
        }
        catch (BookException ex) when (ex.IsCancelled) { }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            _navBusy = false;
            // Only the newest navigation clears the busy state; an older one finishing late leaves
            // it alone.
            if (seq == _navSeq) SetBusy(false);
        }
    }

    /// <summary>往回翻一页；双页模式下再取前一页配成一对，封面单独显示。</summary>
    private async Task PreviousPagedAsync()
    {
        // The same guard and sequence rules as NextPagedAsync apply here.
        if (_first is not { } faceL || _navBusy) return;
        var seq = ++_navSeq;
        _navBusy = true;
        try
        {
            // Steps back from the left face, so in two-up mode the whole visible spread is left
            // behind.
            var step = await StepAsync(faceL, -1, seq);
            if (step is not { } shown || _closed || seq != _navSeq) return;
            PageRef? partner = null;
            if (EnsureGeometry().TwoUp && !IsCover(shown))
            {
                var back = await StepAsync(shown, -1, seq);
                if (_closed || seq != _navSeq) return;
                // The cover is never pulled in as a partner. A cover just before the shown page
                // leaves that page alone rather than pairing the two.
                if (back is { } candidate && !IsCover(candidate)) partner = candidate;
            }
            if (partner is { } pair)
            {
                // The earlier page takes the left face and the stepped-to page the right, keeping
                // spreads in reading order.
                ShowSpread(pair, shown);
            }
            else
            {
                ShowSpread(shown);
            }
            MarkMoved();
        }
        catch (BookException ex) when (ex.IsCancelled) { }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            _navBusy = false;
            if (seq == _navSeq) SetBusy(false);
        }
    }

    /// <summary>
    /// Asks the service where a place falls and shows it there; a user move is remembered.
    /// </summary>
    private async Task JumpToPlaceAsync(int sec, ulong byteOffset, string text, bool userMove, double fraction = 0d)
    {
        var client = _client;
        if (client is null || _book is null) return;
        // A jump supersedes any paged turn in flight. Clearing the busy flag lets new turns start
        // at once, while the stale turn drops itself on the sequence check.
        var seq = ++_navSeq;
        _navBusy = false;
        SetBusy(true);
        try
        {
            var located = await client.LocateAsync(sec, byteOffset, text, fraction);
            if (_closed || seq != _navSeq) return;
            await ShowLocatedAsync(located, seq);
            // The position is marked only if no newer navigation took over while the place was
            // laid out.
            if (userMove && seq == _navSeq) MarkMoved();
        }
        catch (BookException ex) when (ex.IsCancelled) { }
        catch (Exception ex)
        {
            App.LogException(ex);
        }
        finally
        {
            if (seq == _navSeq) SetBusy(false);
        }
    }

    /// <summary>
    /// Lays out a located place. An anchor past the last block of its chunk moves on to the
    /// start of the following chunk.
    /// </summary>
    private async Task ShowLocatedAsync(Located located, int seq)
    {
        // A missing place falls back to section 0. In fixed form the section number doubles as the
        // page number.
        var sec = (int)(located.Place?.Sec ?? 0);
        var place = new ChunkPlace((int)located.Block, (int)located.Run, (int)located.Offset);
        if (IsFixedMode)
        {
            await ShowFixedPageAsync(sec, false);
            return;
        }
        var chunk = await LoadChunkAsync(sec, located.ChunkFirst);
        if (_closed || seq != _navSeq) return;
        // A block index at or past the chunk's block count means the anchor sits after the chunk's
        // content.
        if (place.Block >= chunk.Blocks.Count && NextChunkStart(chunk) is var (successorSec, successorFirst))
        {
            var successor = await LoadChunkAsync(successorSec, successorFirst);
            if (_closed || seq != _navSeq) return;
            // If the following chunk comes back as the same chunk, the original place is kept
            // rather than resetting to its start.
            if (successor.Sec != chunk.Sec || successor.First != chunk.First)
            {
                chunk = successor;
                place = new ChunkPlace(0, 0, 0);
            }
        }
        await ShowChunkAsync(chunk, place, false, seq);
    }

    /// <summary>Draws a chunk in whichever mode is current.</summary>
    private async Task ShowChunkAsync(Chunk chunk, ChunkPlace? place, bool atEnd, int seq)
    {
        switch (_mode)
        {
            case ViewMode.Scrolled:
                ShowScrolled(chunk, place, atEnd);
                break;
            case ViewMode.Strip:
                ShowStrip(chunk, place, atEnd);
                break;
            default:
                await ShowPagedAtAsync(chunk, place, atEnd, seq);
                break;
        }
    }

    /// <summary>Fixed-form reading: a page stream (Fixed) or a vertical pile of whole pages (FixedColumn).</summary>
    private bool IsFixedMode => _mode is ViewMode.Fixed or ViewMode.FixedColumn;

    /// <summary>Draws one fixed page in whichever fixed mode is current.</summary>
    private Task ShowFixedPageAsync(int page, bool userMove)
    {
        if (_mode == ViewMode.FixedColumn)
        {
            ShowFixedColumn(page, userMove);
            return Task.CompletedTask;
        }
        return ShowFixedAsync(page, userMove);
    }

    /// <summary>Fixed form jumps to the first page; reflowable text jumps to the start of the first linear section.</summary>
    private async Task GoToStartAsync()
    {
        if (_book == null) return;
        // An empty text with byte 0 targets the very start of the first linear section.
        if (IsFixedMode) await ShowFixedPageAsync(0, true);
        else await JumpToPlaceAsync(FirstLinear(), 0, "", true);
    }

    /// <summary>Fixed form jumps to the last page; reflowable text jumps to the book's end.</summary>
    private async Task GoToEndAsync()
    {
        if (_book == null) return;
        if (IsFixedMode)
        {
            await ShowFixedPageAsync(_book.Sections.Count - 1, true);
            return;
        }
        var sectionIndex = LastLinear();
        var length = _book.Sections[sectionIndex].Length;
        var seq = ++_navSeq;
        // The same supersede rules as JumpToPlaceAsync apply here.
        _navBusy = false;
        SetBusy(true);
        try
        {
            // The section's last byte is loaded, or byte 0 for an empty section, so the chunk
            // holding the end is fetched.
            var chunk = await LoadChunkAsync(sectionIndex, length > 0 ? length - 1 : 0);
            if (_closed || seq != _navSeq) return;
            // A null place with atEnd set asks the view to show the chunk's end rather than a
            // specific block.
            await ShowChunkAsync(chunk, null, true, seq);
            MarkMoved();
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException) { }
        finally
        {
            if (seq == _navSeq) SetBusy(false);
        }
    }

    /// <summary>
    /// Re-lays out after a setting that changes the reading mode, keeping the current place
    /// (page number for fixed form, chunk place for reflowable text).
    /// </summary>
    private async Task SwitchModeAsync()
    {
        if (_book == null || !_ready) return;
        // The place must be captured before the views are cleared, because CurrentPlace reads the
        // current mode's view.
        var stayed = CurrentPlace();
        var mode = DesiredMode();
        ClearPaged();
        ClearScrolled();
        ClearStrip();
        ClearFixedColumn();
        _mode = mode;
        ApplyModeVisibility();
        ApplyDirection();
        UpdateLayoutToggles();
        // With nothing laid out before the switch, the new mode stays empty.
        if (stayed == null) return;
        var seq = ++_navSeq;
        _navBusy = false;
        try
        {
            if (IsFixedMode)
            {
                // In fixed form the Sec of the captured place is the page number.
                await ShowFixedPageAsync(stayed.Sec, false);
            }
            else if (stayed.Chunk is { } chunk)
            {
                await ShowChunkAsync(chunk, stayed.Place, false, seq);
            }
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException) { }
    }

    /// <summary>
    /// The mode the current settings call for, given a book is open. Fixed-page formats (PDF/CBZ)
    /// use a page stream or, when continuous, a column of pages; reflowable text uses paged,
    /// scrolled or, for vertical books, a strip.
    /// </summary>
    private ViewMode DesiredMode()
    {
        if (_book == null) return ViewMode.Paged;
        if (_book.Layout is Layout.Pdf or Layout.Cbz)
        {
            if (!_continuous) return ViewMode.Fixed;
            return ViewMode.FixedColumn;
        }
        if (!_continuous) return ViewMode.Paged;
        if (!BookIsVertical) return ViewMode.Scrolled;
        return ViewMode.Strip;
    }

    /// <summary>Loads images around the shown pages; layouts without a shown page release all their images.</summary>
    private void LoadImagesNear()
    {
        // Iterates over a snapshot of the layout list.
        foreach (var layout in _layouts.ToList())
        {
            var pages = new List<int>();
            if (_first is { } first && first.Layout == layout) pages.Add(first.Page);
            if (_second is { } second && second.Layout == layout) pages.Add(second.Page);
            // A layout with neither face in it holds no images at all.
            if (pages.Count == 0)
            {
                layout.ReleaseAllImages();
                continue;
            }
            LoadImagesOf(layout, pages.Min(), pages.Max());
        }
    }

    /// <summary>
    /// Releases images far from the given pages, then fetches and decodes the nearby images that
    /// were not requested yet.
    /// </summary>
    private async void LoadImagesOf(BookChunkLayout layout, int first, int last)
    {
        var client = _client;
        if (client == null) return;
        // Far images are released before new requests start. A released slot is expected to lose
        // its Requested flag, which the checks after each await rely on.
        layout.ReleaseFarImages(first, last);
        // Decoding at the display scale keeps images sharp. A 200-wide slot at scale 1.5 decodes
        // to 300 pixels.
        var raster = RootGrid.XamlRoot?.RasterizationScale ?? 1.0;
        var slots = layout.ImagesNear(first, last).Where(s => !s.Requested).ToList();
        foreach (var slot in slots)
        {
            // The slot is flagged before the first await, so an overlapping call skips it instead
            // of fetching it twice.
            slot.Requested = true;
            try
            {
                var resource = await client.ResourceAsync(slot.Id);
                // The layout may have been dropped, or the slot released, while the fetch ran. The
                // result is then discarded and the remaining slots are left alone.
                if (_closed || !_layouts.Contains(layout) || !slot.Requested) return;
                var image = await BookImages.DecodeAsync(resource, slot.Width * raster);
                if (_closed || !_layouts.Contains(layout) || !slot.Requested) return;
                slot.Control.Source = image;
                layout.ImagesChanged();
            }
            catch (BookException ex) when (ex.IsCancelled)
            {
                // A cancelled fetch clears the flag so a later pass can request the slot again.
                slot.Requested = false;
                return;
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Whether two places differ by more than a screen of text, or in fixed form by more than one page.
    /// </summary>
    private bool PlacesDiffer(int sec, long byteOffset, int ownSec, long ownByte)
    {
        // In fixed form, neighbouring pages count as the same place. Text places differ by
        // section, or by more than ScreenBytes within one section.
        return IsFixedMode
            ? Math.Abs(sec - ownSec) > 1
            : sec != ownSec || Math.Abs(byteOffset - ownByte) > ScreenBytes;
    }

    /// <summary>Whole percent, floored: a book reads `99%` until it reaches its end.</summary>
    private static int Percent(double fraction) => (int)Math.Floor(Math.Clamp(fraction, 0, 1) * 100 + 1e-9);

    /// <summary>
    /// The current position: the left face when paged, the scrolled or strip place when
    /// continuous, and the current page in fixed form.
    /// </summary>
    private PlaceNow? CurrentPlace()
    {
        switch (_mode)
        {
            case ViewMode.Paged when _first is { } face:
                return PlaceIn(face.Layout.Chunk, face.Layout.PlaceOfPage(face.Page));
            case ViewMode.Scrolled when ScrollPlace() is var (piece, place):
                return PlaceIn(piece.Chunk, place);
            case ViewMode.Strip when StripPlace() is var (piece, place):
                return PlaceIn(piece.Chunk, place);
            case ViewMode.Fixed or ViewMode.FixedColumn when _book is not null && _book.Sections.Count > 0:
                // Fixed places carry run -1 as their marker, and whatever chunk is cached for the
                // page, if any.
                return new PlaceNow(_fixedPage, 0, _fixedChunks.GetValueOrDefault(_fixedPage), new ChunkPlace(0, -1, 0));
            default:
                return null;
        }
    }

    private static PlaceNow PlaceIn(Chunk chunk, ChunkPlace place) =>
        new((int)chunk.Sec, BookMath.ByteOf(chunk, place.Block, place.Run, place.Offset), chunk, place);

    /// <summary>
    /// Chapter, whole percent and page label under the present view; with nothing laid out the old
    /// labels stand.
    /// </summary>
    private void UpdatePlaceDisplay()
    {
        if (_book is null || CurrentPlace() is not { } now) return;
        // The percent, the chapter and the slider all come from the same fraction, so they agree.
        var fraction = BookMath.Fraction(_book, now.Sec, now.Byte);
        var percent = Percent(fraction);
        PercentText.Text = $"{percent}%";
        var chapterIndex = ChapterIndexAt(now.Sec, now.Byte);
        var chapter = chapterIndex >= 0 ? _toc[chapterIndex].Title.Trim() : "";
        ChapterText.Text = chapter;
        ToolTipService.SetToolTip(ChapterText, chapter.Length > 0 ? chapter : null);
        // the page label the book itself carries, when one sits under the view.
        PageLabelText.Text = PageLabelAt(now.Sec, now.Byte) is { } label ? string.Format(CultureInfo.CurrentCulture, Loc.T("Book_PageLabel"), label) : "";
        SetSlider(fraction * 100);
        // Separators left dangling when the chapter is empty are trimmed from the spoken text.
        var announce = string.Format(CultureInfo.CurrentCulture, Loc.T("Book_PositionA11y"), percent, chapter).TrimEnd(' ', ',', '，', '、');
        AutomationProperties.SetName(PositionSlider, announce);
        AutomationProperties.SetName(PercentText, announce);
        // The chapter index may be -1 here, when no contents entry sits at or before the place.
        MarkChapter(chapterIndex, _ready);
    }

    private int ChapterIndexAt(int sec, ulong byteOffset) => EntryAt(_toc, sec, byteOffset);

    /// <summary>The page label at a place, when one sits there.</summary>
    private string? PageLabelAt(int sec, ulong byteOffset)
    {
        var index = EntryAt(_pageList, sec, byteOffset);
        return index < 0 || string.IsNullOrWhiteSpace(_pageList[index].Title) ? null : _pageList[index].Title.Trim();
    }

    /// <summary>Last entry at or before the place.</summary>
    private static int EntryAt(List<TocItem> entries, int sec, ulong byteOffset)
    {
        // The result is -1 when no entry sits at or before the place. Entries without a place are
        // skipped.
        var index = -1;
        var bestSec = -1;
        ulong bestByte = 0;
        for (var i = 0; i < entries.Count; i++)
        {
            var place = entries[i].Place;
            if (place is null) continue;
            var isec = (int)place.Sec;
            if (isec > sec || (isec == sec && place.Byte > byteOffset)) continue;
            // Ties resolve with >=, so of two entries at the same place the later one in the list
            // wins.
            if (index < 0 || isec > bestSec || (isec == bestSec && place.Byte >= bestByte))
            {
                index = i;
                bestSec = isec;
                bestByte = place.Byte;
            }
        }
        return index;
    }

    /// <summary>Chapter at a scrubbed fraction: the last entry at or before that fraction.</summary>
    private string ChapterAtFraction(double fraction)
    {
        if (_book is null) return "";
        var best = -1;
        var bestFraction = -1.0;
        for (var i = 0; i < _toc.Count; i++)
        {
            if (_toc[i].Place is not { } place) continue;
            var f = BookMath.Fraction(_book, (int)place.Sec, place.Byte);
            // The 0.00005 tolerance keeps a chapter starting exactly at the scrubbed point from
            // being missed through rounding.
            if (f <= fraction + 0.00005 && f >= bestFraction)
            {
                best = i;
                bestFraction = f;
            }
        }
        return best < 0 ? "" : _toc[best].Title.Trim();
    }

    /// <summary>Remembers the position once movement settles; nothing is remembered before the reader is ready.</summary>
    private void MarkMoved()
    {
        if (!_ready) return;
        // The count lets a save already in flight notice that a newer move happened.
        _moveCount++;
        _placeMoved = true;
        HideSyncNotice();
        if (_placeTimer == null)
        {
            _placeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            _placeTimer.Tick += (_, _) =>
            {
                _placeTimer.Stop();
                _ = SavePlaceAsync();
            };
        }
        // Restarting the timer on every move debounces the save: only 1.5 seconds without movement
        // triggers it.
        _placeTimer.Stop();
        _placeTimer.Start();
    }

    /// <summary>
    /// Writes the current place into the shared sync with the service's text and fraction at that
    /// byte, falling back to the local text when the service can't answer. A newer move or another
    /// book in the meantime drops the write.
    /// </summary>
    private async Task SavePlaceAsync()
    {
        if (!_placeMoved || _closed || _file is not { } file || _book is not { } book || _client is not { } client) return;
        if (CurrentPlace() is not { } now) return;
        // This records which move the save belongs to. A move during the service call makes the
        // result stale.
        var armed = _moveCount;
        string text;
        double frac;
        try
        {
            var found = await client.TextAtAsync(now.Sec, now.Byte);
            text = found.Text;
            frac = found.Frac;
        }
        catch (Exception ex) when (ex is BookException or OperationCanceledException)
        {
            // When the service cannot answer, local data fills in so the position is still saved.
            text = LocalText(now);
            frac = BookMath.Fraction(book, now.Sec, now.Byte);
        }
        // The checks against the file and book references drop a save if another book was opened
        // during the await.
        if (_closed || armed != _moveCount || !ReferenceEquals(file, _file) || !ReferenceEquals(book, _book)) return;
        ProgressStore.SaveBookPosition(file.Path, now.Sec, (long)now.Byte, frac, file.Size, text);
    }

    /// <summary>
    /// Saves the place at once from local data when the reader is left.
    /// </summary>
    private void SavePlaceOnLeaving()
    {
        // Stopping the timer keeps a debounced save from firing after this one.
        _placeTimer?.Stop();
        if (!_placeMoved || _file is null || _book is null || CurrentPlace() is not { } now) return;
        ProgressStore.SaveBookPosition(_file.Path, now.Sec, (long)now.Byte, BookMath.Fraction(_book, now.Sec, now.Byte), _file.Size, LocalText(now));
    }

    /// <summary>The phrase at the current place, from whichever chunk the laid-out face cites.</summary>
    private static string LocalText(PlaceNow now) =>
        now.Chunk != null ? BookMath.TextFrom(now.Chunk, now.Place!.Block, Math.Max(0, now.Place.Run), now.Place.Offset, max: 64) : "";

    private void ShowSyncNotice(string message, string action, Action apply)
    {
        // Only one notice is ever shown; a new one replaces the old.
        HideSyncNotice();
        SetBarsVisible(true);
        var text = new TextBlock
        {
            Text = message,
            Foreground = new SolidColorBrush(Colors.White),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var button = new Button { Content = action, FontSize = 12, Padding = new Thickness(10, 3, 10, 3), VerticalAlignment = VerticalAlignment.Center };
        button.Click += (_, _) =>
        {
            HideSyncNotice();
            apply();
        };
        var dismiss = new Button
        {
            Content = new FontIcon { Glyph = "\uE711", FontSize = 10 },
            Padding = new Thickness(6),
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetName(dismiss, Loc.T("Progress_Dismiss"));
        ToolTipService.SetToolTip(dismiss, Loc.T("Progress_Dismiss"));
        dismiss.Click += (_, _) => HideSyncNotice();
        // Polite live region: a status, not an alert.
        var notice = new Grid { ColumnSpacing = 8, Margin = new(0, 6, 0, 0) };
        notice.ColumnDefinitions.Add(new() { Width = new GridLength(1, GridUnitType.Star) });
        notice.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        notice.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        notice.Children.Add(text);
        Grid.SetColumn(button, 1);
        notice.Children.Add(button);
        Grid.SetColumn(dismiss, 2);
        notice.Children.Add(dismiss);
        AutomationProperties.SetName(notice, message);
        AutomationProperties.SetLiveSetting(notice, AutomationLiveSetting.Polite);
        TitleStack.Children.Add(notice);
        _syncNotice = notice;
        (FrameworkElementAutomationPeer.FromElement(notice) ?? FrameworkElementAutomationPeer.CreatePeerForElement(notice))
            ?.RaiseNotificationEvent(
                AutomationNotificationKind.Other,
                AutomationNotificationProcessing.MostRecent,
                message,
                "FenleNo.ReaderSyncNotice");
    }

    private void HideSyncNotice()
    {
        if (_syncNotice == null) return;
        TitleStack.Children.Remove(_syncNotice);
        _syncNotice = null;
    }

    /// <summary>Moves the scrubber without feeding the result back into a jump.</summary>
    private void SetSlider(double value)
    {
        // The flag makes PositionSlider_ValueChanged ignore this programmatic change, so updating
        // the display never triggers a jump.
        _sliderSetting = true;
        try { PositionSlider.Value = Math.Clamp(value, 0, 100); }
        finally { _sliderSetting = false; }
    }

    /// <summary>Shows the scrubbed percent and chapter, and jumps there once the slider rests.</summary>
    private void PositionSlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Changes before the reader is ready, or without a book, are ignored.
        if (_sliderSetting || !_ready || _book is null) return;
        _scrubFraction = Math.Clamp(e.NewValue / 100, 0, 1);
        ScrubPercent.Text = $"{Percent(_scrubFraction)}%";
        ScrubChapter.Text = ChapterAtFraction(_scrubFraction);
        ScrubPill.Visibility = Visibility.Visible;
        // The jump waits until the slider has rested for 350 ms. The pill shows the target
        // meanwhile.
        if (_scrubTimer == null)
        {
            _scrubTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
            _scrubTimer.Tick += (_, _) =>
            {
                _scrubTimer.Stop();
                ScrubPill.Visibility = Visibility.Collapsed;
                _ = JumpToFractionAsync(_scrubFraction);
            };
        }
        _scrubTimer.Stop();
        _scrubTimer.Start();
    }

    /// <summary>Jumps to a fraction: fixed form picks the page whose section starts at or before it; reflowable text asks the service.</summary>
    private async Task JumpToFractionAsync(double fraction)
    {
        if (_book is null) return;
        if (IsFixedMode)
        {
            // The target is the fraction's byte across the whole book: a length of 1000 at 0.5
            // gives 500. The last section starting at or before that byte wins.
            var target = (ulong)(fraction * _book.Length);
            var page = 0;
            for (var i = 0; i < _book.Sections.Count; i++)
            {
                if (_book.Sections[i].Start <= target) page = i;
            }
            await ShowFixedPageAsync(page, true);
            return;
        }
        // The fraction carries the target here. The section argument is set one past the last
        // index and the byte to 0.
        await JumpToPlaceAsync(_book.Sections.Count, 0, "", true, fraction);
    }
}
