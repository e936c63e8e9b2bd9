/*
 * Scrolls a list with no animation so that a given item sits in the vertical middle of the
 * viewport. CenterInView first brings the item's container into view at the leading edge, then
 * uses FindScrollViewer's depth-first walk of the visual tree to reach the list's inner
 * ScrollViewer and computes the offset that centers the container.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Core.Utilities;

/// <summary>
/// Brings an item to the middle of a ListView with an instant jump.
/// </summary>
public static class ScrollReveal
{
    public static void CenterInView(ListViewBase list, object item)
    {
        if (!list.Items.Contains(item)) return;

        list.UpdateLayout();
        list.ScrollIntoView(item, ScrollIntoViewAlignment.Leading);
        // The second layout pass lets the container realized by ScrollIntoView get its position
        // before it is measured.
        list.UpdateLayout();

        var scroller = FindScrollViewer(list);
        if (scroller?.Content is not UIElement content) return;
        if (list.ContainerFromItem(item) is not FrameworkElement container) return;

        var top = container.TransformToVisual(content).TransformPoint(new(0, 0)).Y;
        // Example: container top 500, viewport 400, item height 40 gives 500 - 180 = 320; an item
        // taller than the viewport gets a zero margin, so its top aligns with the top edge.
        var y = top - System.Math.Max(0, (scroller.ViewportHeight - container.ActualHeight) / 2);
        scroller.ChangeView(null, System.Math.Max(0, y), null, disableAnimation: true);
    }

    public static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        if (root is ScrollViewer scroller) return scroller;

        int childCount = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < childCount; i++)
        {
            if (FindScrollViewer(VisualTreeHelper.GetChild(root, i)) is { } found)
                return found;
        }
        return null;
    }
}
