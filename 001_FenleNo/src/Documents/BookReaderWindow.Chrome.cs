/*
 * Runs the reader window's controls around the page: the error and busy display, screen-reader
 * announcements, theme and reading-direction appearance, input routing, and the chapter list.
 * Taps, wheel ticks, buttons and keys all lead to TurnLeftAsync/TurnRightAsync or
 * NextAsync/PreviousAsync, which choose the paged, fixed or scrolling routine from _mode. Physical
 * left and right pass through PagesTurnLeft before they become forward and back. Size, text-scale
 * and theme changes end in Relayout, which does nothing until _ready is set and a book is loaded.
 * Size changes wait on a 220 ms timer, so dragging the window edge re-renders once instead of on
 * every step.
 */
using System.Runtime.InteropServices;
using Windows.UI.Core;
using FenleNo.Books.Proto;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Grpc.Core;
using FenleNo.Core.Documents;
using FenleNo.Core.Services;
using VirtualKey = Windows.System.VirtualKey;

namespace FenleNo.Documents;

/// <summary>The ebook reader window.</summary>
public sealed partial class BookReaderWindow : Window
{
    /// <summary>
    /// A BookException offers the retry button only when its kind is Transient, RateLimited or
    /// Disconnected; non-book exceptions also offer it.
    /// </summary>
    private static bool CanRetry(Exception ex) =>
        ex is not BookException be || be.Kind is ErrorKind.Transient or ErrorKind.RateLimited
            or ErrorKind.Disconnected;

    /// <summary>
    /// Replaces whatever was showing with the error panel. It stops the spinner, clears the
    /// rendered content of every mode, hides the bottom bar and disables the contents and settings
    /// buttons. It then announces the message with important processing, so a screen reader reads
    /// it out.
    /// </summary>
    private void ShowError(string message, bool retry)
    {
        SetBusy(false);
        ClearPaged();
        ClearScrolled();
        ClearFixed();
        ErrorText.Text = message;
        RetryButton.Content = Loc.T("Book_TryAgain");
        RetryButton.Visibility = retry ? Visibility.Visible : Visibility.Collapsed;
        ErrorPanel.Visibility = Visibility.Visible;
        // SetBarsVisible also keeps the bottom bar collapsed while ErrorPanel is visible, so
        // toggling the bars cannot bring it back over the error.
        BottomBar.Visibility = Visibility.Collapsed;
        ContentsButton.IsEnabled = false;
        SettingsButton.IsEnabled = false;
        Announce(ErrorText, message, "FenleNo.BookError", important: true);
    }

    private void SetBusy(bool busy)
    {
        Busy.IsActive = busy;
        Busy.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Raises a UI Automation notification that screen readers speak without moving focus.
    /// activityId groups related messages, so a newer chapter or error message supersedes an older
    /// one with the same id.
    /// </summary>
    private static void Announce(UIElement element, string text, string activityId, bool important = false)
    {
        // Empty text raises nothing; an untitled chapter passed from MarkChapter trims to "" and
        // is skipped here.
        if (text.Length == 0) return;
        // The element may have no peer yet; create one.
        var peer = FrameworkElementAutomationPeer.FromElement(element)
                   ?? FrameworkElementAutomationPeer.CreatePeerForElement(element);
        if (peer is null) return;
        // A failure to notify is traced rather than thrown, so an announcement can never break the
        // page turn or error display that called it.
        try { peer.RaiseNotificationEvent(AutomationNotificationKind.Other,
            important ? AutomationNotificationProcessing.ImportantMostRecent
                      : AutomationNotificationProcessing.MostRecent,
            text, activityId); }
        catch (Exception ex) { AppDiagnostics.Trace(ex, "announce", "element", element.GetType().Name, text); }
    }

    // ---- appearance ------------------------------------------------------------------------

    private void OnAppThemeChanged(object? sender, ElementTheme theme) =>
        RootGrid.RequestedTheme = theme;

    /// <summary>
    /// Picks the palette from the theme preference and whether the root currently renders dark. The
    /// background and title bar are updated directly. A full Relayout runs only when the caller
    /// asks for one and the palette really differs, so repeated calls with the same theme do not
    /// re-render.
    /// </summary>
    private void ApplyTheme(bool relayout)
    {
        var next = BookPalette.For(_prefs.Theme, RootGrid.ActualTheme == ElementTheme.Dark);
        var changed = next != _palette;
        _palette = next;
        PageArea.Background = new SolidColorBrush(next.Background);
        _chrome.ApplyTitleBarTheme(next.IsDark ? ElementTheme.Dark : ElementTheme.Light);
        if (relayout && changed) Relayout();
    }

    /// <summary>True when going forward turns toward the left: vertical right-to-left writing or
    /// a right-to-left progression. A vertical book the reader has set to horizontal turns in the
    /// normal direction, except on fixed pages.</summary>
    private bool PagesTurnLeft
    {
        get
        {
            // With no book loaded the layout counts as left-to-right.
            if (_book is null) return false;
            var vertical = _book.WritingMode != WritingMode.HorizontalTb;
            // A vertical book the reader forced to horizontal reads left-to-right, except in Fixed
            // mode, where the pages keep their own layout. Example: a VerticalRl book set to
            // Horizontal in Paged mode returns false; the same book in Fixed mode falls through
            // and returns true.
            if (vertical && _prefs.Vertical == BookVerticalChoice.Horizontal &&
                _mode != ViewMode.Fixed) return false;
            // Vertical books turn left when written right-to-left in columns or when the spine
            // progression is Rtl. Horizontal books turn left only for Rtl progression, so a
            // horizontal Ltr book returns false.
            return vertical
                ? _book.WritingMode == WritingMode.VerticalRl ||
                  _book.Progression == Direction.Rtl
                : _book.Progression == Direction.Rtl;
        }
    }

    /// <summary>Makes the on-screen arrows and the scrub bar agree with the reading direction.</summary>
    private void ApplyDirection()
    {
        // When pages turn left, the left arrow moves forward, so the two buttons swap labels. The
        // slider also flows right-to-left, so dragging toward the left moves later in the book.
        var left = PagesTurnLeft;
        PositionSlider.FlowDirection = left ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        Label(BackButton, left ? "Book_NextPage" : "Book_PreviousPage", "←");
        Label(ForwardButton, left ? "Book_PreviousPage" : "Book_NextPage", "→");
    }

    /// <summary>
    /// Shows only the host that belongs to the current mode. The scroll margin is recomputed
    /// afterwards because it depends on which host is visible.
    /// </summary>
    private void ApplyModeVisibility()
    {
        PageCanvas.Visibility = _mode == ViewMode.Paged ? Visibility.Visible : Visibility.Collapsed;
        ScrollHost.Visibility = _mode == ViewMode.Scrolled ? Visibility.Visible : Visibility.Collapsed;
        StripScroller.Visibility = _mode == ViewMode.Strip ? Visibility.Visible : Visibility.Collapsed;
        FixedHost.Visibility = _mode == ViewMode.Fixed ? Visibility.Visible : Visibility.Collapsed;
        FixedScroller.Visibility = _mode == ViewMode.FixedColumn ? Visibility.Visible : Visibility.Collapsed;
        UpdateScrollMargin();
    }

    /// <summary>
    /// The system text scale, clamped to 1–2.25 and defaulting to 1 if it cannot be read,
    /// multiplies an 18 px base and the reader's percent scale. Example: system 1.5 with a Scale of
    /// 120 gives 18 × 1.5 × 1.2 = 32.4.
    /// </summary>
    private double BaseFontSize()
    {
        double system;
        try { system = _uiSettings.TextScaleFactor; }
        catch { system = 1; }
        system = Math.Clamp(system, 1, 2.25);
        return 18.0 * system * _prefs.Scale / 100.0;
    }

    /// <summary>
    /// The settings event is handed to the window's dispatcher queue, and the _closed check skips
    /// the work for a window that closed in the meantime.
    /// </summary>
    private void OnTextScaleChanged(Windows.UI.ViewManagement.UISettings sender, object args) =>
        DispatcherQueue.TryEnqueue(() => { if (!_closed) Relayout(); });

    private void PageArea_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateScrollMargin();
        UpdateLayoutToggles();
        // The timer is created on the first resize and then reused.
        _relayoutTimer ??= CreateRelayoutTimer();
        // Restarting the timer on every size change means Relayout runs 220 ms after the last
        // change. onlyIfGeometryChanged lets it skip a resize that ends at the same geometry.
        _relayoutTimer.Stop();
        _relayoutTimer.Start();
    }

    private DispatcherTimer CreateRelayoutTimer()
    {
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(220) };
        timer.Tick += (_, _) =>
        {
            // The timer stops itself, so each burst of resizing produces one tick.
            timer.Stop();
            if (!_closed) Relayout(onlyIfGeometryChanged: true);
        };
        return timer;
    }

    /// <summary>Re-renders after a size, font or layout change, keeping the reading place.</summary>
    private void Relayout(bool onlyIfGeometryChanged = false)
    {
        if (!_ready || _book is null) return;
        switch (_mode)
        {
            // Each mode re-renders in its own way: Fixed re-shows the current fixed page without
            // counting it as a user move, and FixedColumn refreshes without the geometry check.
            case ViewMode.Paged: RelayoutPagedAsync(onlyIfGeometryChanged); break;
            case ViewMode.Scrolled: RelayoutScrolled(onlyIfGeometryChanged); break;
            case ViewMode.Strip: RelayoutStrip(onlyIfGeometryChanged); break;
            case ViewMode.Fixed: ShowFixedAsync(_fixedPage, userMove: false); break;
            case ViewMode.FixedColumn: RefreshFixedColumn(); break;
        }
    }

    // ---- input -----------------------------------------------------------------------------

    private void Surface_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Remember where and when the press began.
        _lastPointer = e.GetCurrentPoint(PageArea).Position;
        // TickCount64 is a monotonic millisecond count, on the same clock as _linkTappedAt and the
        // wheel timestamps.
        _lastPointerAt = Environment.TickCount64;
    }

    private void Surface_Tapped(object sender, TappedRoutedEventArgs e)
    {
        if (!_ready) return;
        // A link's own tap just navigated; do not also turn the page.
        if (Environment.TickCount64 - _linkTappedAt < 600) return;
        // A tap on a scroll bar must not turn the page.
        if (IsInScrollBar(e.OriginalSource as DependencyObject)) return;

        // The page is split into thirds by tap position. Example: with a 900 px width, x below 300
        // turns left, x above 600 turns right, and the middle toggles the bars. The width floor of
        // 1 keeps the split meaningful before layout gives a real width.
        var x = e.GetPosition(PageArea).X;
        var width = Math.Max(1, PageArea.ActualWidth);
        if (x < width / 3)
        {
            TurnLeftAsync();
            return;
        }
        if (x > width * 2 / 3)
        {
            TurnRightAsync();
            return;
        }
        ToggleBars();
    }

    /// <summary>
    /// Walks up at most 16 ancestors from the tapped element. A null source, or a scroll bar
    /// further up than that, counts as not in a scroll bar.
    /// </summary>
    private static bool IsInScrollBar(DependencyObject? element)
    {
        for (var steps = 0; element is not null && steps < 16; element = VisualTreeHelper.GetParent(element), steps++)
        {
            if (element is ScrollBar) return true;
        }
        return false;
    }

    private void Surface_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        // Only Paged and Fixed mode turn pages with the wheel. Handling the event stops the
        // default scrolling.
        if (!_ready || _mode is not (ViewMode.Paged or ViewMode.Fixed)) return; // the scrolling modes scroll by themselves
        var props = e.GetCurrentPoint(PageArea).Properties;
        var delta = props.MouseWheelDelta;
        if (delta == 0) return;
        e.Handled = true;

        // Ctrl+wheel changes the size.
        if (IsDown(VirtualKey.Control))
        {
            StepFontSize(delta > 0 ? 1 : -1);
            return;
        }

        var horizontal = props.IsHorizontalMouseWheel;
        // A vertical wheel moving down (negative delta) always means forward. A horizontal wheel's
        // forward sign follows PagesTurnLeft, so the swipe direction matches the way the pages
        // turn.
        var forward = horizontal ? (PagesTurnLeft ? delta < 0 : delta > 0) : delta < 0;
        var now = Environment.TickCount64;
        // A classic detent reports exactly 120 per notch. A touchpad, a delta under 120, or a
        // delta that is not a multiple of 120 is treated as a precise device. Example: 40 is
        // precise, while 240 (two notches) is classic.
        var precise = e.Pointer.PointerDeviceType == Microsoft.UI.Input.PointerDeviceType.Touchpad
            || Math.Abs(delta) < 120 || delta % 120 != 0;
        if (precise)
        {
            // High-resolution wheels and touchpads report a stream of small deltas. Coalesce them
            // into one page turn, with a cooldown, instead of racing through dozens of pages.
            if (now < _wheelGestureUntil) { _wheelGestureUntil = now + 250; return; }
            // Deltas add up until they reach one notch's worth. Example: three deltas of 40 reach
            // 120 and turn one page, then the sum resets and the cooldown starts. Opposite signs
            // cancel each other.
            _wheelDelta += delta;
            if (Math.Abs(_wheelDelta) < 120) return;
            _wheelDelta = 0;
            _wheelGestureUntil = now + 250;
        }
        else
        {
            // Classic wheel: one detent per page, but ignore the rest of a burst (free-wheel
            // ratchets emit several detents at once).
            if (now - _wheelTurnAt < 150) return;
            // Classic wheels may turn at most one page per 150 ms.
            _wheelTurnAt = now;
        }
        if (forward) NextAsync(); else PreviousAsync();
    }

    private void ToggleBars() => SetBarsVisible(!_barsVisible);

    /// <summary>
    /// Stores the state so ToggleBars flips it next time. The scroll margin is updated because the
    /// bars cover part of the scrolling area.
    /// </summary>
    private void SetBarsVisible(bool visible)
    {
        _barsVisible = visible;
        TopBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        BottomBar.Visibility = visible && ErrorPanel.Visibility != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
        UpdateScrollMargin();
    }

    /// <summary>
    /// Left and right are physical sides of the screen. With pages turning left, the left side
    /// means next and the right side means previous.
    /// </summary>
    private Task TurnLeftAsync() => PagesTurnLeft ? NextAsync() : PreviousAsync();
    private Task TurnRightAsync() => PagesTurnLeft ? PreviousAsync() : NextAsync();

    private void BackButton_Click(object sender, RoutedEventArgs e) => TurnLeftAsync();
    private void ForwardButton_Click(object sender, RoutedEventArgs e) => TurnRightAsync();

    /// <summary>
    /// Scrolled, Strip and FixedColumn move by a screenful instead of a page.
    /// </summary>
    private Task NextAsync() => _mode switch {
        ViewMode.Paged => NextPagedAsync(),
        ViewMode.Fixed => StepFixedAsync(1),
        _ => ScrollByScreensAsync(1), // the other modes advance by a screenful
    };

    private Task PreviousAsync() => _mode switch {
        ViewMode.Paged => PreviousPagedAsync(),
        ViewMode.Fixed => StepFixedAsync(-1),
        _ => ScrollByScreensAsync(-1),
    };

    /// <summary>The modes that scroll rather than turn pages.</summary>
    private bool IsContinuousMode => _mode is ViewMode.Scrolled or ViewMode.Strip or ViewMode.FixedColumn;

    private void Root_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // These are the virtual-key codes of the main keyboard's plus and minus keys, which
        // VirtualKey has no named members for.
        const VirtualKey OemPlus = (VirtualKey)187, OemMinus = (VirtualKey)189;
        var ctrl = IsDown(VirtualKey.Control);
        // Keys that a list, field or slider already uses (arrows, digits, Enter...) belong to
        // the control; the window's keys must not fire a second time underneath them.
        if (e.Key != VirtualKey.Escape && e.Key != VirtualKey.F11 && !ctrl && FocusIsInControlThatTakesArrows())
            return;
        switch (e.Key)
        {
            case VirtualKey.Escape:
                if (ContentsPanel.Visibility == Visibility.Visible) CloseContents();
                else ToggleBars();
                break;
            case VirtualKey.F11: ToggleFullscreen(); break;
            // The when clause applies to both keys, so Ctrl+0 on either keypad resets the scale to
            // 100 percent.
            case VirtualKey.NumberPad0 or VirtualKey.Number0 when ctrl: SetFontScale(100); break;
            case VirtualKey.Add or OemPlus when ctrl: StepFontSize(1); break;
            case VirtualKey.Subtract or OemMinus when ctrl: StepFontSize(-1); break;
            // In Scrolled mode Left scrolls back a screen, and in FixedColumn mode it steps a
            // column page. Every other mode turns toward the left side.
            case VirtualKey.Left when !ctrl:
                if (!_ready) return;
                switch (_mode) {
                    case ViewMode.Scrolled: ScrollByScreensAsync(-1); break;
                    case ViewMode.FixedColumn: StepColumnPageAsync(-1); break;
                    default: TurnLeftAsync(); break;
                }
                break;
            case VirtualKey.Right when !ctrl:
                if (!_ready) return;
                switch (_mode) {
                    case ViewMode.Scrolled: ScrollByScreensAsync(1); break;
                    case ViewMode.FixedColumn: StepColumnPageAsync(1); break;
                    default: TurnRightAsync(); break;
                }
                break;
            case VirtualKey.Up when !ctrl:
                if (!_ready) return;
                if (IsContinuousMode) ScrollByFractionAsync(-0.12); else PreviousAsync();
                break;
            case VirtualKey.Down when !ctrl:
                if (!_ready) return;
                if (IsContinuousMode) ScrollByFractionAsync(0.12); else NextAsync();
                break;
            // Setting IsChecked from code does not raise Click, so the handler is called directly
            // after flipping the toggle.
            case VirtualKey.S when !ctrl:
                if (!_ready) return;
                ContinuousButton.IsChecked = !(ContinuousButton.IsChecked ?? false);
                ContinuousButton_Click(sender, new RoutedEventArgs());
                break;
            case VirtualKey.D when !ctrl:
                // Dual-page and cover shortcuts do nothing while their buttons are hidden, which
                // keeps the keyboard in line with what the toolbar offers.
                if (!_ready || DualPageButton.Visibility != Visibility.Visible) return;
                DualPageButton.IsChecked = !(DualPageButton.IsChecked ?? false);
                DualPageButton_Click(sender, new RoutedEventArgs());
                break;
            case VirtualKey.C when !ctrl:
                if (!_ready || CoverButton.Visibility != Visibility.Visible) return;
                CoverButton.IsChecked = !(CoverButton.IsChecked ?? false);
                CoverButton_Click(sender, new RoutedEventArgs());
                break;
            case VirtualKey.PageUp:
                if (!_ready) return; PreviousAsync(); break;
            case VirtualKey.PageDown:
                if (!_ready) return; NextAsync(); break;
            // Space turns the page; shift+space turns back.
            case VirtualKey.Space:
                // When a button has focus, Space is left alone so the button can act on it.
                if (!_ready || FocusIsOnButton()) return;
                if (IsDown(VirtualKey.Shift)) PreviousAsync(); else NextAsync();
                break;
            case VirtualKey.Home:
                if (!_ready) return;
                GoToStartAsync(); break;
            case VirtualKey.End:
                if (!_ready) return;
                GoToEndAsync(); break;
            case VirtualKey.T when !ctrl:
                if (!ContentsButton.IsEnabled) return;
                ContentsButton.IsChecked = !(ContentsButton.IsChecked ?? false);
                ContentsButton_Click(sender, new RoutedEventArgs());
                break;
            // Unlisted keys return without setting Handled, so they still reach the focused
            // control.
            default:
                return;
        }
        // Marking the preview event handled stops the focused control from acting on the same key
        // again.
        e.Handled = true;
    }

    /// <summary>True when keyboard focus is on a control that uses the arrow keys itself.</summary>
    private bool FocusIsInControlThatTakesArrows()
    {
        // Walks up at most 32 ancestors from the focused element. The contents list and position
        // slider are checked by identity, and any text box, combo box, slider or list is checked
        // by type.
        if (RootGrid.XamlRoot is null) return false;
        var element = FocusManager.GetFocusedElement(RootGrid.XamlRoot) as UIElement;
        for (var steps = 0; element is not null && steps < 32; steps++,
             element = VisualTreeHelper.GetParent(element) as UIElement)
        {
            if (element == ContentsList || element == PositionSlider) return true;
            if (element is TextBox or ComboBox or Slider or ListViewBase) return true;
        }
        return false;
    }

    private bool FocusIsOnButton() =>
        RootGrid.XamlRoot is not null && FocusManager.GetFocusedElement(RootGrid.XamlRoot) is ButtonBase;

    private static bool IsDown(VirtualKey key) =>
        Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(key).HasFlag(CoreVirtualKeyStates.Down);

    private void FullscreenButton_Click(object sender, RoutedEventArgs e) => ToggleFullscreen();

    /// <summary>
    /// _chrome reports the new fullscreen state, and the icon and label follow it.
    /// </summary>
    private void ToggleFullscreen()
    {
        var fullscreen = _chrome.ToggleFullscreen();
        FullscreenIcon.Glyph = fullscreen ? "\uE73F" : "\uE740";
        Label(FullscreenButton, fullscreen ? "Media_FullscreenExit" : "Media_FullscreenEnter",
            "F11");
    }

    // ---- chapters --------------------------------------------------------------------------

    private void BuildContents()
    {
        // Rebuilds every row from _toc, so row i is chapter i, which MarkChapter relies on. Depth
        // indents 16 px per level, capped at 6 levels. Example: depth 2 gives a 46 px left margin,
        // and depth 9 stops at 110. Top-level entries are larger and semi-bold. Tag stores the
        // index for the click handler, and the automation name lets screen readers read the title.
        ContentsList.Items.Clear();
        for (var i = 0; i < _toc.Count; i++)
        {
            var item = _toc[i];
            var title = TitleOf(item);
            var text = new TextBlock
            {
                Margin = new Thickness(14 + Math.Min(item.Depth, 6) * 16, 0, 12, 0),
                Text = title,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
                FontSize = item.Depth == 0 ? 13 : 12,
                FontWeight = item.Depth == 0 ? Microsoft.UI.Text.FontWeights.SemiBold
                                             : Microsoft.UI.Text.FontWeights.Normal,
                Tag = i
            };
            var container = new ListViewItem
            {
                Content = text,
                Padding = new Thickness(0, 7, 0, 7),
                MinHeight = 0
            };
            AutomationProperties.SetName(container, title);
            ContentsList.Items.Add(container);
        }

        // With no chapters, the contents button is disabled and an open panel is closed. The
        // selection is then restored without speaking it.
        ContentsButton.IsEnabled = _toc.Count > 0;
        if (_toc.Count == 0 && ContentsPanel.Visibility == Visibility.Visible) CloseContents();
        MarkChapter(_chapterIndex, announce: false);
    }

    private static string TitleOf(TocItem entry)
    {
        // Titles are trimmed, and a blank or whitespace-only title shows as a dash.
        if (!string.IsNullOrWhiteSpace(entry.Title)) return entry.Title.Trim();
        return "—"; // an entry with no title
    }

    /// <summary>Updates the chapter titles in place when the list keeps its length; otherwise
    /// rebuilds the list and keeps keyboard focus on the same row.</summary>
    private void RefreshContents()
    {
        // When the count is unchanged, only titles that differ are rewritten, so focus, selection
        // and scroll position stay where they are.
        if (ContentsList.Items.Count == _toc.Count)
        {
            for (var i = 0; i < _toc.Count; i++)
            {
                if (ContentsList.Items[i] is not ListViewItem row) continue;
                if (row.Content is not TextBlock text) continue;
                var title = TitleOf(_toc[i]);
                if (text.Text != title)
                {
                    text.Text = title;
                    AutomationProperties.SetName(row, title);
                }
            }
            ContentsButton.IsEnabled = _toc.Count > 0;
            MarkChapter(_chapterIndex, announce: false);
            return;
        }
        try
        {
            // The focused row is captured before the rebuild destroys it. It is clamped to the new
            // length. Example: focus on row 12 with 5 rows left moves focus to row 4.
            var focused = FocusedContentsRow();
            BuildContents();
            if (focused >= 0 && ContentsList.Items.Count > 0)
            {
                var index = Math.Min(focused, ContentsList.Items.Count - 1);
                // UpdateLayout realizes the containers, so ContainerFromIndex can return the row
                // before focus is set.
                ContentsList.UpdateLayout();
                if (ContentsList.ContainerFromIndex(index) is Control container)
                    container.Focus(FocusState.Programmatic);
            }
        }
        catch (Exception ex) { AppDiagnostics.Trace(ex, "contents", "refresh"); }
    }

    /// <summary>The row - not the text inside it - that holds keyboard focus, whether focus is on
    /// the row itself or on an element inside it.</summary>
    private int FocusedContentsRow()
    {
        if (RootGrid.XamlRoot is null) return -1;
        var element = FocusManager.GetFocusedElement(RootGrid.XamlRoot) as DependencyObject;
        // The walk stops at the first non-UI element or after 32 levels; a row found before then
        // gives its index.
        for (var steps = 0; element is UIElement && steps < 32; steps++, element = VisualTreeHelper.GetParent(element))
        {
            if (element is ListViewItem row)
                return ContentsList.IndexFromContainer(row);
        }
        return -1;
    }

    private void ContentsButton_Click(object sender, RoutedEventArgs e)
    {
        // The toggle has already flipped its IsChecked before Click fires, so that value is the
        // requested state.
        var show = ContentsButton.IsChecked == true;
        ContentsPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        SetToggleLabel(ContentsButton, show ? "Reader_ContentsHide" : "Reader_ContentsShow");
        if (show) FocusContents();
    }

    private void ContentsClose_Click(object sender, RoutedEventArgs e) => CloseContents();

    private void CloseContents()
    {
        ContentsButton.IsChecked = false;
        ContentsPanel.Visibility = Visibility.Collapsed;
        SetToggleLabel(ContentsButton, "Reader_ContentsShow");
        // Focus returns to the contents button so keyboard users do not lose their place when the
        // panel closes.
        ContentsButton.Focus(FocusState.Programmatic); // back where it was opened from
    }

    /// <summary>Focus set in the same layout pass as opening the panel can vanish; defer it to a
    /// later, low-priority pass.</summary>
    private void FocusContents()
    {
        // The Low priority runs focusing after the layout pass that shows the panel.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, FocusContentsSelection);
    }

    private void Contents_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Items without an int Tag, or with an index outside _toc, are ignored, so a stale row
        // from an earlier list cannot jump into a chapter that no longer exists.
        if (e.ClickedItem is not FrameworkElement { Tag: int index } || index < 0 || index >= _toc.Count)
            return;
        var place = _toc[index].Place;
        // An entry without a place cannot be jumped to, so the click does nothing.
        if (place is null) return;
        JumpToPlaceAsync((int)place.Sec, place.Byte, text: "", userMove: true);
    }

    private void MarkChapter(int index, bool announce)
    {
        // Whether the chapter changed is taken before _chapterIndex is overwritten, so only a real
        // change is announced.
        var changed = index != _chapterIndex;
        _chapterIndex = index;
        // The selection follows the chapter when the index is in range and is cleared otherwise.
        // Each write is skipped when nothing changes, to avoid extra selection events.
        if (index >= 0 && index < ContentsList.Items.Count)
        {
            if (ContentsList.SelectedIndex != index) ContentsList.SelectedIndex = index;
        }
        else if (ContentsList.SelectedIndex >= 0)
        {
            ContentsList.SelectedIndex = -1;
        }
        if (changed && announce && index >= 0 && index < _toc.Count)
            Announce(Announcer, _toc[index].Title.Trim(), "FenleNo.BookChapter");
    }
}
