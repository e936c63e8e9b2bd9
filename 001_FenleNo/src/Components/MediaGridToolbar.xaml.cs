/*
 * Draws the toolbar above a media grid. It has one radio button per view mode, an item count, the
 * sort state, a filter button with a count badge, and a folders toggle. Clicks are only raised as
 * events; the owner reacts and pushes the resulting state back through the Set methods. Button i
 * always pairs with LibraryViewModeExtensions.All[i]. Localization and SetViewMode rely on that
 * index match. Language changes re-run the labels on the dispatcher, and the handler is added at
 * construction and removed on Unloaded.
 */
using System;
using System.Collections.Generic;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

public sealed partial class MediaGridToolbar : UserControl
{
    public event EventHandler<LibraryViewMode>? ViewModeChanged;
    public event EventHandler? SortInvoked;
    public event EventHandler? FilterInvoked;
    public event EventHandler? FoldersInvoked;

    private readonly List<RadioButton> _viewModeButtons = new();
    /// <summary>
    /// True only while SetViewMode is checking buttons, so the programmatic change is not reported
    /// back as a user choice.
    /// </summary>
    private bool _applying;
    /// <summary>
    /// Last folders state given while the button was visible, reused to rebuild its tooltip after a
    /// language change.
    /// </summary>
    private bool _foldersOn;

    public MediaGridToolbar()
    {
        this.InitializeComponent();
        this.BuildViewModes();
        this.ApplyLocalization();
        Loc.I.LanguageChanged += this.OnLanguageChanged;
        this.Unloaded += (_, _) => Loc.I.LanguageChanged -= this.OnLanguageChanged;
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
        => this.DispatcherQueue.TryEnqueue(this.ApplyLocalization);

    private void ApplyLocalization()
    {
        this.FilterLabelText.Text = Loc.T("Media_LibraryFilter");
        this.FoldersLabelText.Text = Loc.T("Media_LibraryFolders");
        // SetFolders with visible true would show a hidden button, so it is re-run only when the
        // button is already shown.
        if (this.FoldersButton.Visibility == Visibility.Visible)
        {
            this.SetFolders(true, this._foldersOn);
        }

        for (var i = 0; i < this._viewModeButtons.Count; i++)
        {
            // The label comes from the mode at the same index the button was built from.
            var label = LibraryViewModeExtensions.All[i].Label();
            AutomationProperties.SetName(this._viewModeButtons[i], label);
            ToolTipService.SetToolTip(this._viewModeButtons[i], label);
        }
    }

    private void BuildViewModes()
    {
        foreach (var mode in LibraryViewModeExtensions.All)
        {
            var button = new RadioButton
            {
                Style = (Style)Application.Current.Resources["MediaCViewModeToggleStyle"],
                GroupName = "MediaGridViewMode",
                Content = new FontIcon { Glyph = mode.Glyph(), FontSize = 13 },
            };
            // The RadioButton group unchecks the others, so only the newly checked button raises
            // this.
            button.Checked += (_, _) =>
            {
                if (!this._applying)
                {
                    this.ViewModeChanged?.Invoke(this, mode);
                }
            };
            this._viewModeButtons.Add(button);
            this.ViewModePanel.Children.Add(button);
        }
    }

    public void SetViewMode(LibraryViewMode mode)
    {
        this._applying = true;
        try
        {
            for (var i = 0; i < this._viewModeButtons.Count; i++)
            {
                // Setting IsChecked raises Checked synchronously, which the _applying flag
                // silences.
                this._viewModeButtons[i].IsChecked = LibraryViewModeExtensions.All[i] == mode;
            }
        }
        finally
        {
            // Reset in finally so a failure here cannot leave user clicks permanently muted.
            this._applying = false;
        }
    }

    /// <summary>
    /// The count, for example 12, fills the first slot of the localized format.
    /// </summary>
    public void SetCount(int total) => this.CountText.Text = string.Format(Loc.T("Media_LibraryItemsCount"), total);

    public void SetSort(LibrarySort sort, bool ascending)
    {
        this.SortLabelText.Text = sort.Label();
        this.SortDirectionIcon.Glyph = ascending ? "\uE74A" : "\uE74B";
        // The sort label fills slot 0 and the localized direction word fills slot 1.
        var tip = string.Format(Loc.T("Media_LibrarySortState"), sort.Label(), Loc.T(ascending ? "Media_SortAscending" : "Media_SortDescending"));
        AutomationProperties.SetName(this.SortButton, tip);
        ToolTipService.SetToolTip(this.SortButton, tip);
    }

    public void SetFilter(bool visible, int activeCount)
    {
        this.FilterButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        if (!visible)
        {
            // A hidden filter button keeps its old style and badge; the next visible call
            // refreshes them.
            return;
        }

        // For 0 active filters, the plain style, no badge and the generic label are used. For 3,
        // the active style, a badge reading 3 and the count-bearing tooltip are used.
        var anyActive = activeCount > 0;
        this.FilterButton.Style = (Style)Application.Current.Resources[anyActive ? "MediaCToolButtonActiveStyle" : "MediaCToolButtonStyle"];
        this.FilterCountBadge.Visibility = anyActive ? Visibility.Visible : Visibility.Collapsed;
        this.FilterCountText.Text = activeCount.ToString();
        var tip = anyActive ? string.Format(Loc.T("Media_LibraryFilterActive"), activeCount) : Loc.T("Media_LibraryFilter");
        AutomationProperties.SetName(this.FilterButton, tip);
        ToolTipService.SetToolTip(this.FilterButton, tip);
    }

    public void SetFolders(bool visible, bool on)
    {
        this.FoldersButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        if (!visible)
        {
            // Returning before storing `on` keeps _foldersOn at the last visible state.
            return;
        }

        this._foldersOn = on;
        this.FoldersButton.Style = (Style)Application.Current.Resources[on ? "MediaCToolButtonActiveStyle" : "MediaCToolButtonStyle"];
        this.FoldersIcon.Glyph = on ? "\uE8D5" : "\uE8B7";
        var tip = Loc.T(on ? "Media_LibraryFoldersOn" : "Media_LibraryFoldersOff");
        AutomationProperties.SetName(this.FoldersButton, tip);
        ToolTipService.SetToolTip(this.FoldersButton, tip);
    }

    /// <summary>
    /// None of the click handlers change toolbar state; the owner calls SetSort, SetFilter or
    /// SetFolders in response.
    /// </summary>
    private void Sort_Click(object sender, RoutedEventArgs e)
    {
        this.SortInvoked?.Invoke(this, EventArgs.Empty);
    }

    private void Folders_Click(object sender, RoutedEventArgs e)
    {
        this.FoldersInvoked?.Invoke(this, EventArgs.Empty);
    }

    private void Filter_Click(object sender, RoutedEventArgs e)
    {
        this.FilterInvoked?.Invoke(this, EventArgs.Empty);
    }
}
