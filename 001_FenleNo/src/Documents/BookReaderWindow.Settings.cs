/*
 * Builds the reader's settings popup and reacts to its controls. Each control writes the chosen
 * value into `_prefs`, then triggers a relayout, a theme update or a mode switch. Link taps become
 * a footnote flyout, an in-book jump or an external open, resolved through the book client when
 * needed. The layout toggle buttons are kept in sync with `_continuous`, `_dualPage` and
 * `_coverSeparate` and saved per file path. Teardown marks the window closed before releasing
 * resources, so pending link handlers stop after their awaits.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using FenleNo.Books.Proto;
using FenleNo.Core.Documents;
using FenleNo.Core.Models;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.System;
using Windows.Foundation;
using Windows.UI.ViewManagement;
using WinRT.Interop;
using Layout = FenleNo.Books.Proto.Layout;

namespace FenleNo.Documents;

public sealed partial class BookReaderWindow : Window
{
    /// <summary>Creates the settings popup: font-size buttons with a readout,
    /// the layout choices and the style switch.</summary>
    private FrameworkElement BuildSettingsPanel()
    {
        // Raised while the controls receive their starting values so their handlers ignore those
        // assignments; it must be lowered again before the panel is returned, or every later user
        // change would be ignored.
        _settingsUpdating = true;
        var panel = new StackPanel { Spacing = 14, Width = 300 };
        AutomationProperties.SetName(panel, FenleNo.Core.Services.Loc.T("Book_Settings"));
        panel.Children.Add(new TextBlock { Text = FenleNo.Core.Services.Loc.T("Book_Settings"), FontSize = 15, FontWeight = FontWeights.SemiBold });
        var sizeRow = new Grid { ColumnSpacing = 8 };
        sizeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        sizeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        sizeRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var decrease = new Button { Content = new FontIcon { Glyph = "\uE8E7", FontSize = 14 }, MinWidth = 44 };
        Label(decrease, "Reader_FontSmaller", "Ctrl+-");
        decrease.Click += (_, _) => StepFontSize(-1);
        var increase = new Button { Content = new FontIcon { Glyph = "\uE8E8", FontSize = 14 }, MinWidth = 44 };
        Label(increase, "Reader_FontLarger", "Ctrl++");
        increase.Click += (_, _) => StepFontSize(1);
        _fontSizeValue = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 14 };
        // Polite lets screen readers announce the new size after their current speech instead of
        // cutting it off.
        AutomationProperties.SetLiveSetting(_fontSizeValue, AutomationLiveSetting.Polite);
        Grid.SetColumn(_fontSizeValue, 1);
        Grid.SetColumn(increase, 2);
        sizeRow.Children.Add(decrease); sizeRow.Children.Add(_fontSizeValue); sizeRow.Children.Add(increase);
        var sizeGroup = new StackPanel { Spacing = 6 };
        sizeGroup.Children.Add(new TextBlock { Text = FenleNo.Core.Services.Loc.T("Book_FontSize"), FontSize = 13 });
        sizeGroup.Children.Add(sizeRow);
        panel.Children.Add(sizeGroup);
        // Runs only after `_fontSizeValue` is assigned; before that `UpdateFontSizeValue` returns
        // early.
        UpdateFontSizeValue();
        // Formats each spacing with one decimal in the current culture, so 1.5 reads "1,5" where
        // commas are decimal marks. A spacing that is not a preset gives index -1, which `Choice`
        // clamps to the first item.
        panel.Children.Add(Choice("Book_LineSpacing", BookReaderPrefs.LineSpacings.Select(s => s.ToString("0.0", System.Globalization.CultureInfo.CurrentCulture)).ToArray(), Array.IndexOf(BookReaderPrefs.LineSpacings, _prefs.LineSpacing),
            i => { _prefs.LineSpacing = BookReaderPrefs.LineSpacings[i]; Relayout(onlyIfGeometryChanged: false); }));
        // The enum value doubles as the item index, so the item order here must match the enum's
        // numbering; the same holds for font and theme.
        panel.Children.Add(Choice("Book_Margins", [FenleNo.Core.Services.Loc.T("Book_MarginSmall"), FenleNo.Core.Services.Loc.T("Book_MarginMedium"), FenleNo.Core.Services.Loc.T("Book_MarginLarge")], (int)_prefs.Margins,
            i => { _prefs.Margins = (BookMarginChoice)i; Relayout(onlyIfGeometryChanged: false); }));
        panel.Children.Add(Choice("Book_Font", [FenleNo.Core.Services.Loc.T("Book_FontBook"), FenleNo.Core.Services.Loc.T("Book_FontSerif"), FenleNo.Core.Services.Loc.T("Book_FontSans")], (int)_prefs.Font,
            i => { _prefs.Font = (BookFontChoice)i; Relayout(onlyIfGeometryChanged: false); }));
        panel.Children.Add(Choice("Book_Theme", [FenleNo.Core.Services.Loc.T("Book_ThemeAuto"), FenleNo.Core.Services.Loc.T("Book_ThemeWhite"),
            FenleNo.Core.Services.Loc.T("Book_ThemeSepia"), FenleNo.Core.Services.Loc.T("Book_ThemeDark"), FenleNo.Core.Services.Loc.T("Book_ThemeBlack")], (int)_prefs.Theme,
            i => { _prefs.Theme = (BookThemeChoice)i; ApplyTheme(relayout: true); }));
        // Offered only for reflowable books whose writing mode is not horizontal top-to-bottom;
        // the new mode task is not awaited.
        if (_book != null && _book.WritingMode != WritingMode.HorizontalTb && _book.Layout == Layout.Reflowable)
            panel.Children.Add(Choice("Book_Vertical", [FenleNo.Core.Services.Loc.T("Book_VerticalAsBook"), FenleNo.Core.Services.Loc.T("Book_VerticalHorizontal")], (int)_prefs.Vertical,
                i => { _prefs.Vertical = (BookVerticalChoice)i; ApplyDirection(); SwitchModeAsync(); }));
        var styles = new ToggleSwitch { Header = FenleNo.Core.Services.Loc.T("Book_BookStyles"), IsOn = _prefs.BookStyles };
        styles.Toggled += (_, _) => { if (_settingsUpdating) return; _prefs.BookStyles = styles.IsOn; Relayout(onlyIfGeometryChanged: false); };
        panel.Children.Add(styles);
        _settingsUpdating = false;
        // Height is capped at 640 so a long panel scrolls, with 12 pixels of padding on the right
        // of the content.
        return new ScrollViewer { Content = panel, MaxHeight = 640, Padding = new Thickness(0, 0, 12, 0) };
    }

    /// <summary>
    /// Items must be non-empty: with none, the clamp's upper bound becomes -1, below its lower
    /// bound, and `Math.Clamp` throws. Out-of-range starts are pulled in, e.g. 7 with five items
    /// selects index 4.
    /// </summary>
    private ComboBox Choice(string headerKey, string[] items, int selected, Action<int> changed)
    {
        var box = new ComboBox { Header = FenleNo.Core.Services.Loc.T(headerKey), HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var item in items)
            box.Items.Add(item);
        box.SelectedIndex = Math.Clamp(selected, 0, items.Length - 1);
        AutomationProperties.SetName(box, FenleNo.Core.Services.Loc.T(headerKey));
        box.SelectionChanged += (_, _) =>
        {
            // `SelectedIndex` is -1 when the selection is cleared, which must not reach the
            // callback as an index.
            if (!_settingsUpdating && box.SelectedIndex >= 0)
                changed(box.SelectedIndex);
        };
        return box;
    }

    /// <summary>Steps to the next preset size above/below the current one.</summary>
    private void StepFontSize(int direction)
    {
        // Assumes the presets are ascending. With illustrative steps {80, 100, 120} and a current
        // scale of 110, up gives 120 and down gives 100. Past either end the fallback is the
        // extreme preset, so `SetFontScale` sees no change.
        var scales = BookReaderPrefs.ScaleSteps;
        var current = _prefs.Scale;
        var next = direction > 0
            ? scales.FirstOrDefault(s => s > current, scales[^1])
            : scales.LastOrDefault(s => s < current, scales[0]);
        SetFontScale(next);
    }

    private void SetFontScale(int scale)
    {
        // Returning on an unchanged scale skips a needless relayout and a repeated announcement at
        // the ends of the range.
        if (scale == _prefs.Scale) return;
        _prefs.Scale = scale;
        UpdateFontSizeValue();
        Relayout(onlyIfGeometryChanged: false);
        Announce(Announcer, string.Format(FenleNo.Core.Services.Loc.T("Book_FontSizeValue"), scale), "FenleNo.BookFontSize");
    }

    private void UpdateFontSizeValue()
    {
        if (_fontSizeValue is null) return;
        // The readout shows the bare percentage, e.g. 120 becomes "120%", while the accessible
        // name uses the localized sentence.
        _fontSizeValue.Text = $"{_prefs.Scale}%";
        AutomationProperties.SetName(_fontSizeValue, string.Format(FenleNo.Core.Services.Loc.T("Book_FontSizeValue"), _prefs.Scale));
    }

    /// <summary>
    /// Every exception is caught inside, because one escaping an async void method would go to the
    /// dispatcher rather than a caller.
    /// </summary>
    private async void OnLink(Chunk chunk, int index)
    {
        // The tap time is stored before any validation, so even an invalid index counts as a link
        // tap.
        _linkTappedAt = Environment.TickCount64;
        // The client is read once so every await below uses the same instance.
        var client = _client;
        if (client is null || index < 0 || index >= chunk.Links.Count) return;
        var link = chunk.Links[index];
        try
        {
            if (link.Kind == LinkKind.External)
            {
                await OpenLinkAsync(link.Href);
                return;
            }
            // Links not resolved in advance, or lacking a place, are looked up by href through the
            // client; exactly one of href or place is sent.
            var byHref = !link.Resolved || link.Place is null;
            if (link.Noteref)
            {
                var note = await client.LinkAsync((int)chunk.Sec, byHref ? link.Href : null, byHref ? null : link.Place);
                // The window may have closed while the lookup ran; `Teardown` sets this flag
                // first.
                if (_closed) return;
                // Footnote text wins; only an empty note falls back to jumping to the note's
                // location.
                if (note.Note.Trim().Length > 0)
                    ShowFootnote(note.Note.Trim());
                else if (note.Found && note.Place is not null)
                    await JumpToPlaceAsync((int)note.Place.Sec, note.Place.Byte, "", userMove: true);
            }
            else if (!byHref)
            {
                // A resolved place needs no client round trip.
                await JumpToPlaceAsync((int)link.Place.Sec, link.Place.Byte, "", userMove: true);
            }
            else
            {
                var target = await client.LinkAsync((int)chunk.Sec, link.Href, null);
                if (_closed) return;
                if (target.Found && target.Place is not null)
                    await JumpToPlaceAsync((int)target.Place.Sec, target.Place.Byte, "", userMove: true);
            }
        }
        catch (BookException exception) when (exception.IsCancelled)
        {
        }
        catch (Exception exception)
        {
            App.LogException(exception);
        }
    }

    /// <summary>Shows a footnote in a flyout near the tapped position.</summary>
    private void ShowFootnote(string note)
    {
        var panel = new StackPanel { Spacing = 8, MaxWidth = 440 };
        panel.Children.Add(new TextBlock { Text = FenleNo.Core.Services.Loc.T("Book_Footnote"), FontSize = 13, FontWeight = FontWeights.SemiBold });
        panel.Children.Add(new TextBlock { Text = note, FontSize = 15, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true });
        AutomationProperties.SetName(panel, FenleNo.Core.Services.Loc.T("Book_Footnote"));
        var flyout = new Flyout
        {
            Content = new ScrollViewer { Content = panel, MaxHeight = 380 }
        };
        var options = new FlyoutShowOptions
        {
            Placement = FlyoutPlacementMode.Auto,
        };
        // The last pointer position is used only if it is under 1500 ms old, e.g. 400 ms ago it
        // anchors the flyout, 2 s ago placement falls back to automatic over `PageArea`.
        if (_lastPointer is { } point && Environment.TickCount64 - _lastPointerAt < 1500)
            options.Position = point;
        flyout.ShowAt(PageArea, options);
    }

    /// <summary>
    /// Recomputes visibility, enabled state, checked state and labels from the current fields so
    /// they never drift apart.
    /// </summary>
    private void UpdateLayoutToggles()
    {
        var hasBook = _book is not null;
        ContinuousButton.Visibility = hasBook ? Visibility.Visible : Visibility.Collapsed;
        foreach (var toggle in new[] { ContinuousButton, DualPageButton, CoverButton })
            toggle.IsEnabled = _ready;
        // Dual page is only shown in landscape and outside continuous mode.
        DualPageButton.Visibility = hasBook && IsLandscape && !_continuous ? Visibility.Visible : Visibility.Collapsed;
        CoverButton.Visibility = hasBook && TwoPagesAllowed ? Visibility.Visible : Visibility.Collapsed;
        ContinuousButton.IsChecked = _continuous;
        DualPageButton.IsChecked = _dualPage;
        CoverButton.IsChecked = _coverSeparate;
        SetToggleLabel(ContinuousButton, _continuous ? "Reader_ContinuousOn" : "Reader_ContinuousOff");
        SetToggleLabel(DualPageButton, _dualPage ? "Reader_DualPageOn" : "Reader_DualPageOff");
        SetToggleLabel(CoverButton, _coverSeparate ? "Reader_CoverOn" : "Reader_CoverOff");
    }

    private void ContinuousButton_Click(object sender, RoutedEventArgs e)
    {
        // By the time `Click` fires the toggle has already flipped, so `IsChecked` is the new
        // state.
        _continuous = ContinuousButton.IsChecked == true;
        if (_file is not null) _prefs.SaveContinuous(_file.Path, _continuous);
        // Refreshed before the mode switch because dual-page visibility depends on `_continuous`;
        // the switch task is not awaited.
        UpdateLayoutToggles();
        _ = SwitchModeAsync();
    }

    private void DualPageButton_Click(object sender, RoutedEventArgs e)
    {
        _dualPage = DualPageButton.IsChecked == true;
        if (_file is not null) _prefs.SaveDualPage(_file.Path, _dualPage);
        UpdateLayoutToggles();
        // Dual page and cover only change pagination, so a relayout suffices instead of a mode
        // switch.
        Relayout(onlyIfGeometryChanged: false);
    }

    private void CoverButton_Click(object sender, RoutedEventArgs e)
    {
        _coverSeparate = CoverButton.IsChecked == true;
        if (_file is not null) _prefs.SaveCoverSeparate(_file.Path, _coverSeparate);
        UpdateLayoutToggles();
        Relayout(onlyIfGeometryChanged: false);
    }

    /// <summary>
    /// Sets starting labels; `UpdateLayoutToggles` later replaces the toggle labels to match their
    /// actual state.
    /// </summary>
    private void ApplyLocalization()
    {
        ContentsTitle.Text = FenleNo.Core.Services.Loc.T("Book_Contents");
        AutomationProperties.SetName(ContentsList, Loc.T("Book_Contents"));
        SetToggleLabel(ContentsButton, "Reader_ContentsShow");
        Label(ContentsCloseButton, "Reader_ContentsHide");
        Label(SettingsButton, "Book_Settings");
        Label(FullscreenButton, "Media_FullscreenEnter", "F11");
        SetToggleLabel(ContinuousButton, "Reader_ContinuousOff");
        SetToggleLabel(DualPageButton, "Reader_DualPageOn");
        SetToggleLabel(CoverButton, "Reader_CoverOn");
        AutomationProperties.SetName(PositionSlider, FenleNo.Core.Services.Loc.T("Book_PositionSlider"));
        // Assertive makes screen readers interrupt current speech to read errors.
        AutomationProperties.SetLiveSetting(ErrorText, AutomationLiveSetting.Assertive);
        AutomationProperties.SetName(Busy, FenleNo.Core.Services.Loc.T("Common_Loading"));
    }

    private static void SetToggleLabel(FrameworkElement element, string key)
    {
        var label = FenleNo.Core.Services.Loc.T(key);
        AutomationProperties.SetName(element, label);
        ToolTipService.SetToolTip(element, label);
    }

    private static void Label(FrameworkElement element, string key, string? shortcut = null)
    {
        // The shortcut is appended in parentheses, e.g. the localized text followed by " (F11)".
        var label = shortcut is null ? FenleNo.Core.Services.Loc.T(key) : $"{FenleNo.Core.Services.Loc.T(key)} ({shortcut})";
        AutomationProperties.SetName(element, label);
        ToolTipService.SetToolTip(element, label);
    }
    private void Teardown()
    {
        // Set first so link handlers still awaiting the client stop when they resume.
        _closed = true;
        // The reading place is saved only when the book finished loading, so a half-loaded book
        // never overwrites it.
        if (_ready) SavePlaceOnLeaving();
        ProgressSyncService.OnReaderClosed();
        // Unsubscribing keeps theme and text-scale events from reaching a closed window.
        _theme.ThemeChanged -= OnAppThemeChanged;
        _uiSettings.TextScaleFactorChanged -= OnTextScaleChanged;
        _relayoutTimer?.Stop();
        // The load is cancelled before disposal, and the field is cleared so nothing reuses the
        // disposed source; the book is closed last.
        _loadCts?.Cancel();
        _loadCts?.Dispose();
        _loadCts = null;
        CloseBook();
    }
}
