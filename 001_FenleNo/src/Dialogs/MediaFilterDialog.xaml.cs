/*
 * Shows a modal editor for a media library filter and hands back the edited filter only when Apply
 * is pressed. The constructor clones the incoming state into a working copy. It wires the
 * play-state radio buttons and feature toggles to write straight into that copy. It then builds an
 * always-present video-type chip section plus one chip section per non-empty vocabulary. Each
 * section keeps its own search text and expanded flag in closures and re-renders through a local
 * Refresh. Reset mutates the same working copy in place and rebuilds the sections, while Cancel
 * leaves Result unset.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Dialogs;

/// <summary>
/// The library filter panel. Holds its own working copy so a Cancel is free —
/// the rail only ever sees the committed state.
///
/// Long vocabularies (a library can have hundreds of genres) collapse to a capped, searchable
/// chip grid rather than a wall nobody scans. Selection is separate from visibility:
/// chips hidden by the current search or the cap stay selected, and the count says how many.
/// </summary>
public sealed partial class MediaFilterDialog : ContentDialog
{
    // Below this a plain list is faster than a search box; above it the box earns its place.
    private const int SearchThreshold = 16;
    /// <summary>
    /// Collapsed sections show at least this many chips, raised to the section's selection count so
    /// no selected chip is cut off.
    /// </summary>
    private const int CollapsedCap = 40;
    // Even expanded, never render more chips than this.
    private const int HardCap = 600;

    /// <summary>
    /// Every control writes into this clone, so the caller's state is untouched unless the dialog
    /// is applied.
    /// </summary>
    private readonly LibraryFilterState _working;
    /// <summary>
    /// Awaited before a section first expands; afterwards that section re-reads its option source.
    /// </summary>
    private readonly Func<Task> _requestAllOptions;

    /// <summary>
    /// Assigned only by the Apply button, so it stays null after Cancel or a light dismiss.
    /// </summary>
    public LibraryFilterState Result { get; private set; }

    /// <summary>
    /// Filled in the same order as LibraryPlayStateExtensions.All, which lets Reset match buttons
    /// to states by index.
    /// </summary>
    private readonly List<RadioButton> _playStateButtons = [];

    public MediaFilterDialog(
        XamlRoot xamlRoot,
        LibraryFilterState current,
        IReadOnlyList<string> genres,
        IReadOnlyList<string> tags,
        IReadOnlyList<string> ratings,
        IReadOnlyList<int> years,
        Func<Task> requestAllOptions)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;

        _working = current.Clone();
        _requestAllOptions = requestAllOptions;
        Title = Loc.T("Media_FilterTitle");
        PrimaryButtonText = Loc.T("Media_FilterApply");
        SecondaryButtonText = Loc.T("Media_FilterReset");
        CloseButtonText = Loc.T("Common_Cancel");

        PlayStateLabel.Text = Loc.T("Media_FilterPlayState");
        FeaturesLabel.Text = Loc.T("Media_FilterFeatures");
        BuildPlayState();
        BuildToggle(FavoritesToggle, Loc.T("Media_FilterFavorites"), _working.FavoritesOnly,
            on => _working.FavoritesOnly = on);
        BuildToggle(SubtitlesToggle, Loc.T("Media_FilterHasSubtitles"), _working.HasSubtitles,
            on => _working.HasSubtitles = on);
        BuildToggle(HdToggle, Loc.T("Media_FilterHd"), _working.IsHd,
            on => _working.IsHd = on);
        BuildToggle(UhdToggle, Loc.T("Media_FilterUhd"), _working.Is4K,
            on => _working.Is4K = on);
        BuildSections(genres, tags, ratings, years);

        // Hands out the working object itself rather than a further copy.
        PrimaryButtonClick += (_, _) => Result = _working;
        SecondaryButtonClick += (_, a) =>
        {
            a.Cancel = true; // keep the dialog open; reset all the way to empty
            Reset(genres, tags, ratings, years);
        };
    }

    private void Reset(
        IReadOnlyList<string> genres,
        IReadOnlyList<string> tags,
        IReadOnlyList<string> ratings,
        IReadOnlyList<int> years)
    {
        var empty = new LibraryFilterState();
        _working.PlayState = empty.PlayState;
        _working.FavoritesOnly = empty.FavoritesOnly;
        _working.HasSubtitles = empty.HasSubtitles;
        _working.IsHd = empty.IsHd;
        _working.Is4K = empty.Is4K;
        _working.Genres.Clear();
        _working.Tags.Clear();
        _working.Ratings.Clear();
        _working.Years.Clear();
        _working.VideoTypes.Clear();
        // Checking the default state's button raises its Checked handler, which writes the same
        // PlayState back.
        for (var i = 0; i < _playStateButtons.Count; i++)
            _playStateButtons[i].IsChecked = LibraryPlayStateExtensions.All[i] == _working.PlayState;
        // Setting IsOn raises Toggled, so each toggle's apply callback also writes false into the
        // working copy.
        FavoritesToggle.IsOn = false;
        SubtitlesToggle.IsOn = false;
        HdToggle.IsOn = false;
        UhdToggle.IsOn = false;
        // Rebuilding makes the chips reflect the cleared sets and recreates the year string set
        // from the now-empty Years list.
        BuildSections(genres, tags, ratings, years);
    }

    private void BuildPlayState()
    {
        // Both lists are cleared first so that a second call cannot leave duplicate buttons or
        // stale indexes.
        PlayStatePanel.Children.Clear();
        _playStateButtons.Clear();
        foreach (var state in LibraryPlayStateExtensions.All)
        {
            var label = LibraryPlayStateExtensions.Label(state);
            var button = new RadioButton
            {
                Content = label,
                GroupName = "MediaFilterPlayState",
                IsChecked = state == _working.PlayState,
                MinWidth = 0,
                Margin = new Thickness(0, 0, 4, 0),
            };
            AutomationProperties.SetName(button, label);
            var captured = state;
            // All buttons share one GroupName, so checking one unchecks the rest and only the
            // newly checked state is written.
            button.Checked += (_, _) => _working.PlayState = captured;
            _playStateButtons.Add(button);
            PlayStatePanel.Children.Add(button);
        }
    }

    private static void BuildToggle(ToggleSwitch toggle, string label, bool value, Action<bool> apply)
    {
        // Both contents carry the same label, so the text does not change with the switch
        // position.
        toggle.OnContent = label;
        toggle.OffContent = label;
        toggle.IsOn = value;
        AutomationProperties.SetName(toggle, label);
        // Reads IsOn at event time, so programmatic changes such as those in Reset are forwarded
        // too.
        toggle.Toggled += (_, _) => apply(toggle.IsOn);
    }

    private void BuildSections(
        IReadOnlyList<string> genres,
        IReadOnlyList<string> tags,
        IReadOnlyList<string> ratings,
        IReadOnlyList<int> years)
    {
        // Clearing first lets Reset call this again without stacking duplicate sections.
        Sections.Children.Clear();

        // The only closed vocabulary, so it is always shown.
        AddSection(Loc.T("Media_FilterVideoTypes"),
            () => LibraryVideoTypes.All.Select(v => (v.Item1, v.Item2)).ToList(),
            _working.VideoTypes);

        // For open vocabularies the value and the label are the same string, and an empty list
        // produces no section.
        if (genres.Count > 0)
            AddSection(Loc.T("Media_FilterGenre"),
                () => genres.Select(g => (g, g)).ToList(), _working.Genres);

        if (tags.Count > 0)
            AddSection(Loc.T("Media_FilterTags"),
                () => tags.Select(t => (t, t)).ToList(), _working.Tags);

        if (ratings.Count > 0)
            AddSection(Loc.T("Media_FilterParentalRating"),
                () => ratings.Select(r => (r, r)).ToList(), _working.Ratings);

        if (years.Count > 0)
        {
            // Years are ints server-side; carry them as strings in the selection set.
            var asStrings = new HashSet<string>(_working.Years.Select(y => y.ToString()));
            AddSection(Loc.T("Media_FilterYear"),
                () => years.Select(y => (y.ToString(), y.ToString())).ToList(),
                asStrings,
                onChanged: () =>
                {
                    // Rebuilds the int list from the whole string set on every change. For
                    // example, checking a "1999" chip adds it to asStrings, and Years is then
                    // refilled with 1999 plus the other selections, dropping any string that fails
                    // to parse.
                    _working.Years.Clear();
                    foreach (var s in asStrings)
                        if (int.TryParse(s, out var y)) _working.Years.Add(y);
                });
        }
    }

    /// <summary>
    /// Chips add to and remove from the passed set directly. onChanged is only needed when another
    /// structure must mirror that set.
    /// </summary>
    private void AddSection(
        string title,
        Func<List<(string Value, string Label)>> source,
        HashSet<string> selected,
        Action? onChanged = null)
    {
        // Reassigned after the full vocabulary is requested, so the closures below always read the
        // current list.
        var options = source();
        var query = "";
        var expanded = false;

        var count = new TextBlock
        {
            FontSize = 11,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            Foreground = (Brush)Application.Current.Resources["MediaCBrandHiBrush"],
            VerticalAlignment = VerticalAlignment.Center,
        };
        var clear = new Button
        {
            Content = Loc.T("Media_FilterClear"),
            Style = (Style)Application.Current.Resources["MediaCToolButtonStyle"],
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetName(clear, string.Format(Loc.T("Media_FilterClearIn"), title));

        var header = new Grid { ColumnSpacing = 8 };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var label = new TextBlock
        {
            Text = title,
            Style = (Style)Application.Current.Resources["MediaCGroupLabelStyle"],
            VerticalAlignment = VerticalAlignment.Center,
        };
        header.Children.Add(label);
        Grid.SetColumn(count, 1);
        header.Children.Add(count);
        Grid.SetColumn(clear, 2);
        header.Children.Add(clear);

        var search = new TextBox
        {
            Style = (Style)Application.Current.Resources["MediaCTextBoxStyle"],
            PlaceholderText = Loc.T("Media_FilterSearch"),
            Visibility = options.Count > SearchThreshold ? Visibility.Visible : Visibility.Collapsed,
        };
        AutomationProperties.SetName(search, string.Format(Loc.T("Media_FilterSearchIn"), title));

        var chips = new ChipWrapPanel();
        var expand = new Button
        {
            Style = (Style)Application.Current.Resources["MediaCToolButtonStyle"],
            Visibility = Visibility.Collapsed,
            HorizontalAlignment = HorizontalAlignment.Left,
        };

        void UpdateCount()
        {
            // Counts only selected values present in options, so a selection missing from the list
            // adds nothing to the badge.
            var allSelectedCount = options.Count(o => selected.Contains(o.Value));
            count.Text = allSelectedCount > 0 ? allSelectedCount.ToString() : "";
            clear.Visibility = allSelectedCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        void Refresh()
        {
            // An empty query reuses options as is; otherwise labels are matched as
            // case-insensitive substrings in the current culture.
            var matching = query.Length == 0
                ? options
                : options.Where(o => o.Label.Contains(query, StringComparison.CurrentCultureIgnoreCase)).ToList();

            // Selected values stay at the top — hiding a selection is how
            // "I checked it but it doesn't show" happens.
            var visible = matching.Where(o => selected.Contains(o.Value))
                .Concat(matching.Where(o => !selected.Contains(o.Value))).ToList();

            // Selections are counted across all options, so the cap can exceed the matching list,
            // and Take simply returns fewer.
            var allSelectedCount = options.Count(o => selected.Contains(o.Value));
            // For example, 100 matching options with 45 selected give a cap of 45 while collapsed.
            // The 45 selected chips are shown first, 55 are hidden, and the button offers all 100.
            var cap = expanded ? HardCap : Math.Max(CollapsedCap, allSelectedCount);
            var shown = visible.Take(cap).ToList();
            var hidden = visible.Count - shown.Count;

            chips.Children.Clear();
            foreach (var (value, shownLabel) in shown)
            {
                var captured = value;
                // IsChecked is set before the handlers are attached, so building chips raises no
                // Checked events.
                var chip = new ToggleButton
                {
                    Content = shownLabel,
                    IsChecked = selected.Contains(value),
                    Style = (Style)Application.Current.Resources["MediaCFilterChipStyle"],
                };
                AutomationProperties.SetName(chip, shownLabel);
                // Toggling updates only the set and the badge without calling Refresh, so a chip
                // does not jump to the top until the next re-render.
                chip.Checked += (_, _) => { selected.Add(captured); onChanged?.Invoke(); UpdateCount(); };
                chip.Unchecked += (_, _) => { selected.Remove(captured); onChanged?.Invoke(); UpdateCount(); };
                chips.Children.Add(chip);
            }

            // The label counts the matching options after search, not the whole vocabulary. "Show
            // less" appears only when expanding revealed more than the collapsed cap.
            if (!expanded && hidden > 0)
            {
                expand.Content = string.Format(Loc.T("Media_FilterShowAll"), visible.Count);
                expand.Visibility = Visibility.Visible;
            }
            else if (expanded && visible.Count > CollapsedCap)
            {
                expand.Content = Loc.T("Media_FilterShowLess");
                expand.Visibility = Visibility.Visible;
            }
            else
            {
                expand.Visibility = Visibility.Collapsed;
            }
            // Falls back to an empty name when the button has never had text set.
            AutomationProperties.SetName(expand, expand.Content as string ?? "");

            UpdateCount();
        }

        // Leading and trailing spaces are ignored, so a query of only spaces shows every option.
        search.TextChanged += (_, _) => { query = search.Text.Trim(); Refresh(); };
        clear.Click += (_, _) =>
        {
            // Removes only values in this section's options, leaving any other entries in the set
            // alone.
            foreach (var o in options) selected.Remove(o.Value);
            onChanged?.Invoke();
            Refresh();
        };
        expand.Click += async (_, _) =>
        {
            // Expanding asks for the full vocabulary and lists it once it has arrived.
            if (!expanded) { await _requestAllOptions(); options = source(); }
            // Collapsing skips the request and keeps the larger option list already loaded.
            expanded = !expanded;
            Refresh();
        };

        var stack = new StackPanel { Spacing = 8 };
        stack.Children.Add(header);
        stack.Children.Add(search);
        stack.Children.Add(chips);
        stack.Children.Add(expand);
        Sections.Children.Add(stack);

        // Initial render; later renders come from search, clear and expand.
        Refresh();
    }
}
