using System;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Components;

/// <summary>
/// The panel that shows one Media page using the chosen view mode.
///
/// Poster and thumbnail tiles sit in a <see cref="GridView"/>; list and banner rows sit in a
/// <see cref="ListView"/>. Only the control for the current mode is visible and bound.
///
/// Tiles are centred within the panel rather than packed to the leading edge: with few items a
/// wide panel otherwise leaves them glued to the left. The panel lays them out through
/// MediaTileGrid.Centre.
/// </summary>
public sealed partial class MediaItemsPresenter : UserControl
{
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(MediaItemsPresenter),
            new PropertyMetadata(null, OnItemsChanged));

    public static readonly DependencyProperty ViewModeProperty =
        DependencyProperty.Register(nameof(ViewMode), typeof(LibraryViewMode), typeof(MediaItemsPresenter),
            new PropertyMetadata(LibraryViewMode.Poster, OnViewModeChanged));

    /// <summary>
    /// Changing the name reuses the view-mode callback because the automation name combines both
    /// values.
    /// </summary>
    public static readonly DependencyProperty ListNameProperty =
        DependencyProperty.Register(nameof(ListName), typeof(string), typeof(MediaItemsPresenter),
            new PropertyMetadata("", OnViewModeChanged));

    public event EventHandler<MediaItemViewModel>? ItemInvoked;

    public object? ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public LibraryViewMode ViewMode
    {
        get => (LibraryViewMode)GetValue(ViewModeProperty);
        set => SetValue(ViewModeProperty, value);
    }

    public string ListName
    {
        get => (string)GetValue(ListNameProperty);
        set => SetValue(ListNameProperty, value);
    }

    public MediaItemsPresenter()
    {
        InitializeComponent();

        // Apply also runs on load so the visible control is bound and named even if no property
        // changed after construction.
        Loaded += (_, _) => Apply();
        Wrapped.ContainerContentChanging += OnContainerContentChanging;
        Stacked.ContainerContentChanging += OnContainerContentChanging;
        // Tiles are re-centred on every resize because the centring depends on the panel's actual
        // width.
        SizeChanged += (_, _) => CentreTiles();
    }

    /// <summary>
    /// Raised when a container is prepared for one of the last twelve items, so the host can
    /// fetch the next page before the user reaches the end.
    /// </summary>
    public event EventHandler? NearEnd;

    private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // Recycled containers are being cleared, not shown, so they must not count as nearing the
        // end.
        if (args.InRecycleQueue)
        {
            return;
        }
        // Only items the list currently holds are counted, so an empty list never raises NearEnd;
        // with 100 items, containers for indexes 88 to 99 raise it.
        int count = sender.Items.Count;
        // NearEnd fires once per prepared container in that range, not once per page, so the host
        // can receive it many times for the same page.
        if (count > 0 && args.ItemIndex >= count - LibraryPaging.PrefetchTrigger)
        {
            NearEnd?.Invoke(this, EventArgs.Empty);
        }
    }

    private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaItemsPresenter)d).Apply();

    private static void OnViewModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaItemsPresenter)d).Apply();

    private void Apply()
    {
        bool wrapped = ViewMode is LibraryViewMode.Poster or LibraryViewMode.Thumbnail;
        string key = ViewMode switch
        {
            LibraryViewMode.Poster => "MediaCPosterTemplate",
            LibraryViewMode.Thumbnail => "MediaCThumbTemplate",
            LibraryViewMode.Banner => "MediaCBannerTemplate",
            _ => "MediaCListTemplate",
        };

        // Resolve the template from the app resources.
        DataTemplate? template = Application.Current.Resources[key] as DataTemplate;
        // Only the control for the current mode keeps the items; the other is unbound so two
        // controls never hold the same source at once.
        if (wrapped)
        {
            Wrapped.ItemTemplate = template;
            Wrapped.ItemsSource = ItemsSource;
            Stacked.ItemsSource = null;
        }
        else
        {
            Stacked.ItemTemplate = template;
            Stacked.ItemsSource = ItemsSource;
            Wrapped.ItemsSource = null;
        }

        // Visibility is set before CentreTiles, which does nothing unless the grid is visible.
        Wrapped.Visibility = wrapped ? Visibility.Visible : Visibility.Collapsed;
        Stacked.Visibility = wrapped ? Visibility.Collapsed : Visibility.Visible;
        CentreTiles();

        // Name the whole grid / list for automation, including the view mode.
        string name = ListName.Length > 0 ? string.Format(Loc.T("Media_ListNameWithView"), ListName, ViewMode.Label()) : ViewMode.Label();
        AutomationProperties.SetName(Wrapped, name);
        AutomationProperties.SetName(Stacked, name);
    }

    /// <summary>
    /// Centres the grid's tiles for the panel's current width, using the tile width of the view mode.
    /// </summary>
    private void CentreTiles()
    {
        if (Wrapped.Visibility != Visibility.Visible)
        {
            return;
        }

        // Banner and list modes never reach here because the grid is collapsed for them, so any
        // other mode uses the poster width.
        string widthKey = ViewMode == LibraryViewMode.Thumbnail ? "MediaCThumbWidth" : "MediaCPosterWidth";
        MediaTileGrid.Centre(Wrapped, ActualWidth, MediaTileGrid.TileWidth(widthKey));
    }

    /// <summary>Scroll the active list back to its first row.</summary>
    public void ScrollToTop()
    {
        // The active list is chosen by visibility, which Apply keeps in step with the view mode.
        ListViewBase list = Wrapped.Visibility == Visibility.Visible ? Wrapped : Stacked;
        // An empty list has no first item to scroll to, so nothing happens.
        if (list.Items.Count > 0)
        {
            list.ScrollIntoView(list.Items[0]);
        }
    }

    private void Items_ItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is MediaItemViewModel item)
        {
            ItemInvoked?.Invoke(this, item);
        }
    }
}
