using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Windows.Foundation;
using Windows.System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using FenleNo.Core.Media;
using FenleNo.Core.Services;
using Windows.UI;
using WinUiDragEventArgs = Microsoft.UI.Xaml.DragEventArgs;
using RoutedEventArgs = Microsoft.UI.Xaml.RoutedEventArgs;
using SelectionChangedEventArgs = Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs;

namespace FenleNo.Media;

/// <summary>
/// Display layer and sync for the lyrics view of a music source (<see cref="PlayerWindow"/> partial).
/// The clock reads the position the engine has already published rather than querying it every tick,
/// and the highlight moves only when the index changes.
/// </summary>
public sealed partial class PlayerWindow
{
    /// <summary>
    /// Decides which lyrics surface shows — the full panel, the one-line label, or neither — and moves
    /// keyboard focus out of a view that is about to be hidden.
    /// </summary>
    private void RefreshLyricsMode()
    {
        var audio = _source?.IsAudioOnly ?? false;
        var available = LyricsAvailable;
        var wide = LyricsWide;
        // The wide pane IS the lyrics preference: wide and the toggle off means nobody wants the
        // layout change, so they get the ordinary window.
        // The narrow pane keeps its own sticky toggle.
        _lyricsModeWide = wide;
        var lyrics = available && (wide ? PlayerPreferences.ShowLyrics : _narrowLyricsOn);
        // The one-line label shows only for an audio source whose full panel is hidden, and only
        // when the lyrics are synced, or when no document has loaded yet and the layout is being
        // held. Plain lyrics never get the label.
        var split = audio && !lyrics && (_lyricsDoc is { Synced: true } || _lyricsDoc == null && _lyricsHoldLayout);

        // A hidden view that holds the keyboard would keep handling keys for something not on screen.
        if (!lyrics && LyricsPanel.Visibility == Visibility.Visible && FocusIsIn(LyricsPanel))
        {
            // Focus goes to the toggle while it is still on screen. Otherwise it goes to the sink,
            // so the keys still reach the window.
            if (available) LyricsButton.Focus(FocusState.Keyboard);
            else KeyboardSink.Focus(FocusState.Programmatic);
        }
        if (!split && LyricLine.Visibility == Visibility.Visible && FocusIsIn(LyricLine))
        {
            // Keep the keyboard focus visual only if the label was reached by keyboard. A pointer
            // focus moves quietly.
            if (available)
                LyricsButton.Focus(LyricLine.FocusState == FocusState.Keyboard ? FocusState.Keyboard : FocusState.Programmatic);
            else KeyboardSink.Focus(FocusState.Programmatic);
        }

        LyricsButton.Visibility = available ? Visibility.Visible : Visibility.Collapsed;
        LyricsPanel.Visibility = lyrics ? Visibility.Visible : Visibility.Collapsed;
        LyricLine.Visibility = split ? Visibility.Visible : Visibility.Collapsed;
        AudioLayout.Visibility = audio && !lyrics ? Visibility.Visible : Visibility.Collapsed;
        SyncLyricsHeader();
        RefreshLyricsButtonState();
        ApplyLyricsLayout();
        RefreshLyricsClock();
        // Force the update because the surfaces just changed. A row or label that has become
        // visible must be styled for the current line even if the active index did not move.
        if (lyrics || split) UpdateLyricsActive(force: true, animate: true);
        if (!lyrics) StopLyricsBreathing();
        LayoutHost();
    }

    /// <summary>Pressed while its view is on screen, greyed otherwise.</summary>
    private void RefreshLyricsButtonState()
    {
        if (!_tools.ContainsKey(LyricsButton)) return;          // not built for a non-audio window
        var on = LyricsShowing;
        SetToolActive(LyricsButton, on);
        _toolStates[LyricsButton] = Loc.T(on ? "Media_LyricsOn" : "Media_LyricsOff");
        RefreshToolName(LyricsButton);
    }

    /// <summary>
    /// Copies the info card's header rather than keeping its own: one source of truth for the title,
    /// artist and album.
    /// </summary>
    private void SyncLyricsHeader()
    {
        void Copy(TextBlock from, TextBlock to)
        {
            to.Text = from.Text;
            to.Visibility = from.Visibility;
        }
        var title = AudioTitleText.Text;
        LyricsHeaderTitle.Text = title;
        LyricsSideTitle.Text = title;
        Copy(AudioArtistText, LyricsHeaderArtist);
        Copy(AudioArtistText, LyricsSideArtist);
        Copy(AudioAlbumText, LyricsSideAlbum);
    }

    private void SetLyricsArtwork(ImageSource? art)
    {
        LyricsHeaderArt.Source = art;
        LyricsSideArt.Source = art;
        RefreshLyricsBackdrop();
    }

    /// <summary>True when keyboard focus is inside <paramref name="container"/>'s visual tree.</summary>
    private bool FocusIsIn(DependencyObject container)
    {
        var xamlRoot = _chromeUi.XamlRoot;
        if (xamlRoot == null) return false;
        for (var element = FocusManager.GetFocusedElement(xamlRoot) as DependencyObject;
             element != null; element = VisualTreeHelper.GetParent(element))
            if (ReferenceEquals(element, container)) return true;
        return false;
    }

    /// <summary>
    /// The whole lyrics surface from measured values. The wide layout splits one row: the cover fills
    /// the left pane and carries artist and album, the text fills the right.
    /// </summary>
    private void ApplyLyricsLayout()
    {
        var wide = LyricsWide;
        // When the measured width disagrees with the choice the mode was made under, the choice is
        // void: re-run it (and its focus repair) against what is actually on screen.
        if (_lyricsModeWide is { } committed && committed != wide && LyricsAvailable)
        {
            // RefreshLyricsMode stores the current width choice in _lyricsModeWide and then calls
            // back into this method. On that second pass committed equals wide, so the recursion
            // stops after one round.
            RefreshLyricsMode();
            return;
        }
        // Every reconciling pass must settle on the line label: its position rests on the
        // visibility and height of the chrome around it.
        PlaceLyricLine();
        RefreshLyricsBackdrop();
        if (LyricsPanel.Visibility != Visibility.Visible) return;

        LyricsPanel.Margin = new Thickness(0, TopBar.ActualHeight, 0, BottomBar.ActualHeight);
        if (wide)
        {
            // The cover is capped by the pane's width share and by the height between the bars.
            LyricsSideColumn.Width = new GridLength(1, GridUnitType.Star);
            var chromeHeight = _chromeUi.ActualHeight - TopBar.ActualHeight - BottomBar.ActualHeight;
            // Example: a window 1000 wide gives 1000 / 2.3 - 56 ≈ 378.8. That is capped at 360
            // unless the height between the bars is smaller.
            var art = Math.Clamp(
                Math.Min(_chromeUi.ActualWidth / 2.3 - 56, chromeHeight - AudioLayoutBottom),
                CoverArtMinSize, 360);
            // Skip writes within half a pixel, so the frame is not re-measured for the same size.
            if (Math.Abs(LyricsSideArtFrame.Width - art) > 0.5)
            {
                LyricsSideArtFrame.Width = art;
                LyricsSideArtFrame.Height = art;
            }
            LyricsSide.Visibility = Visibility.Visible;
            LyricsHeader.Visibility = Visibility.Collapsed;
        }
        else
        {
            LyricsSideColumn.Width = new GridLength(0);
            LyricsSide.Visibility = Visibility.Collapsed;
            LyricsHeader.Visibility = Visibility.Visible;
        }
        // Font size, spacing and restyling are reapplied only when the layout flips between split
        // and stacked, not on every resize.
        if (wide == _lyricsSplit) return;
        _lyricsSplit = wide;
        _lyricsFontSize = wide ? SplitLyricsFontSize : StackedLyricsFontSize;
        if (LyricsRepeater.Layout is StackLayout stack) stack.Spacing = LyricsLineSpacing(_lyricsFontSize);
        RestyleAllLyricsRows();
        // Re-follow: the row heights and spacing all changed.
        DispatcherQueue.TryEnqueue(() => FollowLyrics(animate: false));
    }

    /// <summary>Places the one-line label above the bottom bar and sizes the cover to what is left.</summary>
    private void PlaceLyricLine()
    {
        // Keep the last chrome height measured while BottomBar was visible; a Collapsed bar reports
        // ActualHeight zero, and baking that into the margin would strand the label until a later resize.
        if (BottomBar.Visibility == Visibility.Visible && BottomBar.ActualHeight > 0)
            _lyricLineBottom = BottomBar.ActualHeight;
        var show = LyricLine.Visibility == Visibility.Visible;
        // The margin is only written while the label is shown. A hidden label keeps its last
        // placement.
        if (show) LyricLine.Margin = new Thickness(20, 0, 20, _lyricLineBottom);
        if (_source?.IsAudioOnly != true) return;

        // The layout's floor — the default clearance or the label above the bottom bar, whichever
        // is taller.
        var floor = show
            ? Math.Max(AudioLayoutBottom, Math.Ceiling((_lyricLineBottom + LyricLine.Height)
                * ChromeScale / (RootGrid.XamlRoot?.RasterizationScale is { } r and > 0 ? r : ChromeScale)))
            : AudioLayoutBottom;
        if (Math.Abs(AudioLayout.Margin.Bottom - floor) > .5)
            AudioLayout.Margin = new Thickness(0, AudioLayoutTop, 0, floor);

        // Before the first measure the heights are zero, and sizing the cover from them would
        // collapse it to the minimum.
        if (RootGrid.ActualHeight <= 0 || AudioStack.ActualHeight <= 0) return;
        // The padding is everything in the stack that is not the art; the art gets what is left of
        // the window between the top margin and the floor.
        var padding = AudioStack.ActualHeight - CoverArtFrame.ActualHeight;
        // Example: root 800, top 40, floor 100, padding 200 gives 460, clamped to the cover's size
        // range.
        var art = Math.Clamp(Math.Floor(RootGrid.ActualHeight - AudioLayoutTop - floor - padding),
            CoverArtMinSize, CoverArtMaxSize);
        if (Math.Abs(CoverArtFrame.Width - art) > .5)
        {
            CoverArtFrame.Width = art;
            CoverArtFrame.Height = art;
        }
    }

    private void RefreshLyricsBackdrop()
    {
        var visible = LyricsPanel.Visibility == Visibility.Visible;
        // The cover backdrop shows only in the stacked layout, and only for a bitmap that has
        // decoded to a nonzero width.
        var cover = visible && !LyricsWide && CoverArt.Source is BitmapImage { PixelWidth: > 0 } art ? art : null;
        // Only reassign when the bitmap differs, so the backdrop image is not reloaded on every
        // layout pass.
        if (!ReferenceEquals(LyricsCoverImage.Source, cover)) LyricsCoverImage.Source = cover;
        LyricsCoverBackdrop.Visibility = cover == null ? Visibility.Collapsed : Visibility.Visible;
        LyricsScrim.Opacity = !visible ? 0 : cover == null ? LyricsScrimOpacity : LyricsCoverScrimOpacity;
    }

    /// <summary>
    /// Spreads the function buttons across the row's whole width instead of hugging the icons. The
    /// gap is re-derived from the visible children and the bar's content width.
    /// </summary>
    private void FitAudioFunctionRow()
    {
        if (!_audioChromeApplied) return;
        var present = AudioFunctionRow.Children.Count(child => child is FrameworkElement
            && child.Visibility == Visibility.Visible);
        var width = BottomBar.ActualWidth - BottomBar.Padding.Left - BottomBar.Padding.Right;
        // With fewer than two visible buttons there is no gap to size. An unmeasured bar reports
        // width zero.
        if (present < 2 || width <= 0) return;
        // Example: width 400 with five buttons of 72 gives (400 - 360) / 4 = 10, clamped to 8. Too
        // little room clamps to 2.
        var gap = Math.Clamp(Math.Floor((width - present * AudioFunctionWidth) / (present - 1)),
            2, 8);
        if (Math.Abs(AudioFunctionRow.Spacing - gap) > .1) AudioFunctionRow.Spacing = gap;
    }

    /// <summary>Inter-line spacing for a face size. Pure and idempotent: spacing is sized from the font
    /// size, never incremented.</summary>
    private static double LyricsLineSpacing(double fontSize) => Math.Max(0, Math.Round(fontSize * .8 - 12));

    internal void LyricsScroller_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateLyricsSpacers();
        // While the user browses, the list is not pulled back to the sung line.
        if (!_lyricsBrowsing) DispatcherQueue.TryEnqueue(() => FollowLyrics(animate: false));
    }

    /// <summary>Spacers let the first and last lines be centred; without them the list just stops
    /// scrolling and the sung line sits below centre for the whole end of the song.</summary>
    private void UpdateLyricsSpacers()
    {
        var height = LyricsScroller.ActualHeight;
        var synced = _lyricsDoc?.Synced == true;
        // Plain lyrics have no followed line, so they only get small fixed margins.
        LyricsTopSpacer.Height = synced ? Math.Round(height * LyricsFollowMark) : 8;
        LyricsBottomSpacer.Height = synced ? Math.Round(height * .7) : 24;
    }

    /// <summary>
    /// Rebuilds the list for a new document. Rows are virtualised, so only the ordinal cache and the item
    /// count are per-line; the realised-row map is dropped so no row of the previous file lingers.
    /// </summary>
    private void RebuildLyricsList()
    {
        StopLyricsBreathing();
        _lyricsRows.Clear();
        var doc = _lyricsDoc;
        var lines = doc?.Lines ?? System.Array.Empty<LyricsDocument.Line>();
        _lyricsOrdinals = new int[lines.Count];
        _lyricsWordCount = 0;
        for (var i = 0; i < lines.Count; i++)
            if (lines[i].Text.Length > 0) _lyricsOrdinals[i] = ++_lyricsWordCount;
        var synced = doc?.Synced == true;
        LyricsPlainCaption.Visibility = doc is { Synced: false } ? Visibility.Visible : Visibility.Collapsed;
        // The lead dots show only when the first synced line starts at 3 seconds or later.
        LyricsLeadDots.Visibility = synced && lines.Count > 0 && lines[0].Time is >= 3000
            ? Visibility.Visible : Visibility.Collapsed;
        LyricsLeadDots.SetProgress(0, shown: true);
        UpdateLyricsSpacers();
        // Items are line indices; each row reads its line from the document when it is prepared.
        LyricsRepeater.ItemsSource = lines.Count == 0 ? null : Enumerable.Range(0, lines.Count).Cast<object>().ToList();
        _lyricsScrollTarget = null;
        // Start the new file at the top; a pending scroll target of the old file is dropped first.
        LyricsScroller.ChangeView(null, 0, null, disableAnimation: true);
    }

    /// <summary>
    /// Wires a realised row once, maps it to its line index and styles it for that line.
    /// </summary>
    internal void LyricsRepeater_ElementPrepared(ItemsRepeater sender, ItemsRepeaterElementPreparedEventArgs args)
    {
        if (args.Element is not LyricsLineButton row)
            return;
        if (!row.Wired)
        {
            row.Wired = true;
            row.Click += LyricsLine_Click;
            row.EffectiveViewportChanged += LyricsItem_EffectiveViewportChanged;
        }
        // A recycled element may still be mapped under its earlier index, so evict only that exact
        // earlier mapping before recording the new one.
        if (row.LineIndex >= 0 && _lyricsRows.TryGetValue(row.LineIndex, out var prev) && ReferenceEquals(prev, row))
            _lyricsRows.Remove(row.LineIndex);
        // The row is always recorded under its new index, even if another row was mapped there.
        _lyricsRows[args.Index] = row;
        PrepareLyricsRow(row, args.Index);
        if (_lyricsActive is { Kind: LyricsActiveKind.Gap } gap && gap.Index == args.Index)
            RefreshLyricsBreathing();                               // a mid-gap line scrolls in
    }

    /// <summary>Unmaps a row being recycled — only if the map still points at this very row — and stops
    /// its breathing dots if they were the active ones.</summary>
    internal void LyricsRepeater_ElementClearing(ItemsRepeater sender, ItemsRepeaterElementClearingEventArgs args)
    {
        if (args.Element is not LyricsLineButton row)
            return;
        if (row.LineIndex >= 0 && _lyricsRows.TryGetValue(row.LineIndex, out var mapped) && ReferenceEquals(mapped, row))
            _lyricsRows.Remove(row.LineIndex);
        if (ReferenceEquals(_lyricsBreathing, row.Dots))
            StopLyricsBreathing();
        // -1 marks the row unmapped, so the eviction checks above skip it if it is prepared again.
        row.LineIndex = -1;
    }

    /// <summary>Recolours one mapped row in place.</summary>
    private void RestyleLyricsRow(int index)
    {
        if (index >= 0 && _lyricsRows.TryGetValue(index, out var row))
            PrepareLyricsRow(row, index);
    }

    private void RestyleAllLyricsRows()
    {
        foreach (var (index, row) in _lyricsRows)
            PrepareLyricsRow(row, index);
    }

    /// <summary>
    /// Styles one row for its line: plain text for unsynced lyrics, breathing dots for a long gap,
    /// and a pressable, announced line for synced words.
    /// </summary>
    private void PrepareLyricsRow(LyricsLineButton row, int index)
    {
        // The index is recorded before the bounds check, so the row stays mapped even when there
        // is no document to style it from.
        row.LineIndex = index;
        var doc = _lyricsDoc;
        if (doc == null || index < 0 || index >= doc.Lines.Count) return;
        var line = doc.Lines[index];
        var size = _lyricsFontSize;
        row.Words.FontSize = size;
        row.TranslationText.FontSize = Math.Round(size * .65);
        // Rows are recycled, so MinHeight is reset before any branch sets it again.
        row.MinHeight = 0;
        if (!doc.Synced)
        {
            Inert(row, readAsText: true);
            row.Dots.Visibility = Visibility.Collapsed;
            row.TranslationText.Visibility = Visibility.Collapsed;
            row.Words.Text = line.Text;
            row.Words.Visibility = line.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            row.Words.Foreground = LyricsBrush(.85);
            // An empty plain line keeps a blank stanza gap of 0.6 × the font size.
            if (line.Text.Length == 0) row.MinHeight = Math.Round(size * .6);
            return;
        }
        if (line.Text.Length == 0)
        {
            Inert(row, readAsText: false);
            row.Words.Visibility = Visibility.Collapsed;
            row.TranslationText.Visibility = Visibility.Collapsed;
            // Example: a gap at 10000 ms followed by a line at 13500 ms spans 3500 ms and shows
            // dots. The last line has no next line and never shows them.
            var longGap = index + 1 < doc.Lines.Count
                && (doc.Lines[index + 1].Time ?? 0) - (line.Time ?? 0) >= 3000;
            row.Dots.Visibility = longGap ? Visibility.Visible : Visibility.Collapsed;
            var breathing = _lyricsActive.Kind == LyricsActiveKind.Gap && _lyricsActive.Index == index;
            // Only the active gap animates; others sit at zero progress.
            row.Dots.SetProgress(breathing ? _lyricsGapProgress : 0, breathing);
            return;
        }
        var current = _lyricsActive.Kind == LyricsActiveKind.Line && _lyricsActive.Index == index;
        row.IsTabStop = true;
        row.IsHitTestVisible = true;
        AutomationProperties.SetAccessibilityView(row, AccessibilityView.Content);
        AutomationProperties.SetAccessibilityView(row.Words, AccessibilityView.Raw);
        AutomationProperties.SetAccessibilityView(row.TranslationText, AccessibilityView.Raw);
        row.Dots.Visibility = Visibility.Collapsed;
        row.Words.Text = line.Text;
        row.Words.Visibility = Visibility.Visible;
        row.TranslationText.Text = line.Translation ?? "";
        row.TranslationText.Visibility = line.Translation == null ? Visibility.Collapsed : Visibility.Visible;
        // While browsing, every line takes the same mid alpha, so the sung line does not compete
        // with the focused one.
        row.Words.Foreground = LyricsBrush(_lyricsBrowsing ? .7 : current ? 1 : .5);
        row.TranslationText.Foreground = LyricsBrush(_lyricsBrowsing ? .6 : current ? .85 : .55);
        var name = line.Translation == null ? line.Text : line.Text + ", " + line.Translation.Replace('\n', ' ');
        AutomationProperties.SetName(row, name);
        AutomationProperties.SetItemStatus(row, current ? Loc.T("Media_LyricsCurrentLine") : "");
        AutomationProperties.SetHelpText(row,
            PlayerEngine.FormatTime((line.Time ?? 0) / 1000.0) + ", " + Loc.T("Media_LyricsPlayFromHere"));
        // The position counts sung lines only, matching the ordinals built with the list.
        AutomationProperties.SetPositionInSet(row, _lyricsOrdinals[index]);
        AutomationProperties.SetSizeOfSet(row, _lyricsWordCount);
    }

    /// <summary>A row that cannot be pressed or focused; its text is read as text or not at all.</summary>
    private static void Inert(LyricsLineButton row, bool readAsText)
    {
        row.IsTabStop = false;
        row.IsHitTestVisible = false;
        AutomationProperties.SetAccessibilityView(row, AccessibilityView.Raw);
        AutomationProperties.SetName(row, "");
        AutomationProperties.SetItemStatus(row, "");
        AutomationProperties.SetHelpText(row, "");
        var view = readAsText ? AccessibilityView.Content : AccessibilityView.Raw;
        AutomationProperties.SetAccessibilityView(row.Words, view);
        AutomationProperties.SetAccessibilityView(row.TranslationText, view);
    }

    /// <summary>White at <paramref name="alpha"/>, one shared brush per value.</summary>
    private SolidColorBrush LyricsBrush(double alpha)
    {
        // Brushes are keyed by the exact double, which holds because callers pass fixed literals.
        if (_lyricsBrushes.TryGetValue(alpha, out var brush)) return brush;
        // Example: alpha .5 gives 128.
        brush = new SolidColorBrush(Color.FromArgb((byte)Math.Round(alpha * 255), 255, 255, 255));
        _lyricsBrushes[alpha] = brush;
        return brush;
    }

    /// <summary>
    /// Plays the line at its timestamp and re-anchors the clock at the target.
    /// </summary>
    private void LyricsLine_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not LyricsLineButton row || row.LineIndex < 0) return;
        if (_lyricsDoc is not { Synced: true } doc || row.LineIndex >= doc.Lines.Count) return;
        // A line without a timestamp cannot be played from, so the press is ignored.
        if (doc.Lines[row.LineIndex].Time is not { } ms) return;
        // Example: a track start of 120 s and a line at 15500 ms seek to 135.5 s in file time.
        var target = LyricsBaseSeconds + ms / 1000.0;
        _engine.SeekTo(target);
        if (_engine.IsPaused) _engine.Play();            // pressing a line is a request to hear it
        _lyricsAnchor = target;
        // The anchor and its timestamp are set together, because the clock extrapolates from this
        // pair.
        _lyricsAnchorAt = Stopwatch.GetTimestamp();
        EndLyricsBrowsing(follow: false);              // placement is FollowLyrics' business
        UpdateLyricsActive(force: true, animate: false);
    }

    /// <summary>
    /// Arrows and Home/End browse by sung lines and skip the text-less gap rows; the follower stays
    /// paused while browsing.
    /// </summary>
    internal void LyricsRepeater_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (_lyricsDoc is not { Synced: true } doc) return;
        switch (e.Key)
        {
            case VirtualKey.Up:
            case VirtualKey.Down:
            case VirtualKey.Home:
            case VirtualKey.End:
                break;
            default:
                return;
        }
        // Only these four keys are consumed; every other key passes on.
        e.Handled = true;
        // OriginalSource is the row the key was pressed on; otherwise browsing starts from the
        // active line.
        var from = e.OriginalSource is LyricsLineButton focusedRow && focusedRow.LineIndex >= 0
            ? focusedRow.LineIndex : _lyricsActive.Index;
        var target = e.Key switch
        {
            VirtualKey.Up => NextWordLine(doc, from, -1),
            VirtualKey.Down => NextWordLine(doc, from, 1),
            VirtualKey.Home => NextWordLine(doc, -1, 1),
            _ => NextWordLine(doc, doc.Lines.Count, -1),
        };
        // When there is no sung line in that direction, the key is still consumed and browsing
        // does not start.
        if (target < 0) return;
        BeginLyricsBrowsing();
        // GetOrCreateElement realises the row even when it is off-screen, so it can take focus and
        // be scrolled to.
        if (LyricsRepeater.GetOrCreateElement(target) is LyricsLineButton button)
            button.Focus(FocusState.Keyboard);
    }

    /// <summary>The next line in <paramref name="step"/> direction that is sung rather than a gap row.</summary>
    private static int NextWordLine(LyricsDocument doc, int from, int step)
    {
        for (var i = from + step; i >= 0 && i < doc.Lines.Count; i += step)
            if (doc.Lines[i].Text.Length > 0) return i;
        return -1;
    }

    /// <summary>
    /// Where the lyrics' time zero sits, in file time: the track start for track scope, otherwise the
    /// file base. Reads the song's own base, not the player's.
    /// </summary>
    private double LyricsBaseSeconds => _lyricsSong is { } song
        ? (_lyricsScope == LyricsScope.Track ? song.TrackStart : song.FileBase) : 0;

    /// <summary>
    /// Anchors the clock at the engine's published position.
    /// </summary>
    private void OnLyricsPosition()
    {
        _lyricsAnchor = _engine.Position;
        _lyricsAnchorAt = Stopwatch.GetTimestamp();
        // A routine tick does not force a restyle; the highlight moves only if the index changed.
        UpdateLyricsActive(force: false, animate: false);
    }

    /// <summary>Track changes and other clock changes re-anchor and refresh the clock.</summary>
    private void OnLyricsClockChanged()
    {
        _lyricsAnchor = _engine.Position;
        _lyricsAnchorAt = Stopwatch.GetTimestamp();
        RefreshLyricsClock();
        UpdateLyricsActive(force: false, animate: false);
    }

    private void OnLyricsSeeked(double target)
    {
        if (_closed) return;     // the handler can still fire after the window has closed
        // The engine's own target: the clock anchors at where the seek lands, not the old position.
        _lyricsAnchor = target;
        _lyricsAnchorAt = Stopwatch.GetTimestamp();
        // Browsing ends without activating a row, because the jump already sets where the list
        // follows.
        EndLyricsBrowsing(false);                        // a jump is the user's action, so the follower is back
        UpdateLyricsActive(force: true, animate: false);
    }
}
