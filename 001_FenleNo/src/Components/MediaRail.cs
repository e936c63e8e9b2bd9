/*
 * Wraps the inner list `Items` in a horizontal shelf with a caption and a See all button, and
 * hands the template and items straight to that list. A `HorizontalStripScroller` attached in the
 * constructor handles drag-scrolling, and its drag flag stops a click from firing after a drag.
 * Changes to the title or either flag, and the Loaded event, re-run `ApplyChrome`. `ScrollTo`
 * stores a pending item with a deadline and retries centring on each layout pass until the item's
 * container has a width or the deadline passes.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using FenleNo.Core.Services;

namespace FenleNo.Components;

/// <summary>
/// A horizontal shelf of media tiles with drag-to-scroll, an optional caption and an optional
/// See all affordance.
/// </summary>
public sealed partial class MediaRail : UserControl
{
    /// <summary>
    /// Title, ShowTitle and ShowSeeAll share `OnTitleChanged`, so changing any one of them
    /// reapplies all the chrome.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(MediaRail),
            new PropertyMetadata("", OnTitleChanged));

    /// <summary>
    /// Not stored locally; the callback copies the value to `Items.ItemTemplate`.
    /// </summary>
    public static readonly DependencyProperty ItemTemplateProperty =
        DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(MediaRail),
            new PropertyMetadata(null, OnTemplateChanged));

    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(MediaRail),
            new PropertyMetadata(null, OnItemsChanged));

    public static readonly DependencyProperty ShowTitleProperty =
        DependencyProperty.Register(nameof(ShowTitle), typeof(bool), typeof(MediaRail),
            new PropertyMetadata(true, OnTitleChanged));

    public static readonly DependencyProperty ShowSeeAllProperty =
        DependencyProperty.Register(nameof(ShowSeeAll), typeof(bool), typeof(MediaRail),
            new PropertyMetadata(false, OnTitleChanged));

    /// <summary>
    /// Gives the rail a section heading. When <see cref="ShowTitle"/> is off the caption is absent.
    /// </summary>
    public bool ShowTitle
    {
        get => (bool)GetValue(ShowTitleProperty);
        set => SetValue(ShowTitleProperty, value);
    }

    public bool ShowSeeAll
    {
        get => (bool)GetValue(ShowSeeAllProperty);
        set => SetValue(ShowSeeAllProperty, value);
    }

    public event EventHandler<object>? ItemInvoked;
    public event EventHandler? SeeAllInvoked;

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public DataTemplate? ItemTemplate
    {
        get => (DataTemplate?)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public object? ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// Owns the drag state and exposes `Strip`, the scroll viewer that centring moves.
    /// </summary>
    private readonly HorizontalStripScroller _scroller;
    /// <summary>
    /// A null value means no centring is pending; it pairs with the deadline below.
    /// </summary>
    private object? _pendingScrollItem;
    private DateTime _pendingScrollDeadline;
    private static readonly TimeSpan PendingScrollTimeout = TimeSpan.FromSeconds(3);

    public MediaRail()
    {
        InitializeComponent();
        _scroller = HorizontalStripScroller.Attach(Items);
        // Property callbacks run only on change, so default values would never reach the chrome
        // without this Loaded pass.
        Loaded += (_, _) => ApplyChrome();
    }

    private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaRail)d).ApplyChrome();

    private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaRail)d).Items.ItemTemplate = e.NewValue as DataTemplate;

    private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((MediaRail)d).Items.ItemsSource = e.NewValue;

    /// <summary>Shows or hides the caption and the See all affordance, and refreshes their names.</summary>
    private void ApplyChrome()
    {
        AutomationProperties.SetName(Items, Title);

        // With ShowTitle on and ShowSeeAll off, only `TitleText` shows; with both on, only the See
        // all button shows; with ShowTitle off, neither shows.
        bool headedRail = ShowTitle && ShowSeeAll;
        TitleText.Text = Title;
        TitleText.Visibility = ShowTitle && !ShowSeeAll ? Visibility.Visible : Visibility.Collapsed;
        SeeAllTitleText.Text = Title;
        SeeAllButton.Visibility = headedRail ? Visibility.Visible : Visibility.Collapsed;
        if (headedRail)
        {
            // The localized format string receives Title as argument {0}, and the result serves as
            // both the accessible name and the tooltip.
            var name = string.Format(Loc.T("Media_SeeAllIn"), Title);
            AutomationProperties.SetName(SeeAllButton, name);
            ToolTipService.SetToolTip(SeeAllButton, name);
        }
    }

    /// <summary>True once when the last press was a drag that scrolled; press handlers skip action.</summary>
    public bool ConsumeDrag() => _scroller.ConsumeDrag();

    /// <summary>
    /// Brings an item into view and centres it once its container has been laid out with a width.
    /// A deadline bounds how long the centring waits.
    /// </summary>
    public void ScrollTo(object item)
    {
        // Clearing first drops any earlier pending item and removes the handler, so the
        // subscription below never stacks.
        CancelPendingScroll();
        _pendingScrollItem = item;
        _pendingScrollDeadline = DateTime.UtcNow + PendingScrollTimeout;
        Items.ScrollIntoView(item);
        Items.LayoutUpdated += Items_LayoutUpdated; // settle-window retry; unsubscribed once applied
        TryCentrePending();
    }

    private void Items_LayoutUpdated(object? sender, object e) => TryCentrePending();

    private void TryCentrePending()
    {
        var item = _pendingScrollItem;
        if (item is null) return;
        // Past the deadline the pending item is dropped and no scroll happens.
        if (DateTime.UtcNow > _pendingScrollDeadline) { CancelPendingScroll(); return; }

        var sv = _scroller.Strip;
        // These early returns keep the item pending, so the next layout pass tries again.
        if (sv is null || sv.ViewportWidth <= 0) return;
        if (sv.Content is not UIElement content) return;
        if (Items.ContainerFromItem(item) is not FrameworkElement fe || fe.ActualWidth <= 0) return;

        // Cleared before scrolling, so layout passes caused by `ChangeView` do not centre again.
        CancelPendingScroll();
        var pt = fe.TransformToVisual(content).TransformPoint(new Windows.Foundation.Point(0, 0));
        // Example: an item at x=500 with width 200 in an 800-wide viewport gives 500 - 300 = 200,
        // which leaves its left edge 300 in from the viewport edge, so it is centred. An item at
        // x=100 gives -200, which is clamped to 0.
        var target = pt.X - (sv.ViewportWidth - fe.ActualWidth) / 2d;
        sv.ChangeView(Math.Max(0, target), null, null, disableAnimation: true);
    }

    private void CancelPendingScroll()
    {
        _pendingScrollItem = null;
        Items.LayoutUpdated -= Items_LayoutUpdated;
    }

    private void Items_ItemClick(object sender, ItemClickEventArgs e)
    {
        // A press that ended a scrolling drag uses up the flag here and raises nothing.
        if (_scroller.ConsumeDrag()) return;
        if (e.ClickedItem is { } item) ItemInvoked?.Invoke(this, item);
    }

    private void SeeAll_Click(object sender, RoutedEventArgs e)
        => SeeAllInvoked?.Invoke(this, EventArgs.Empty);
}
