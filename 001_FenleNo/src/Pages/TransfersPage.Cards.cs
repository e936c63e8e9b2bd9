using System.Collections.Generic;
using System.Linq;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace FenleNo.Pages;

/// <summary>
/// The helpers RefreshCards, the filter menus, the confirmation and the selection sync call: a
/// card's checked look and label, a menu's checked item, the danger colour, a list's selection.
/// </summary>
public sealed partial class TransfersPage
{
    /// <summary>Marks the card of the selected tab with the accent border and a tinted surface.</summary>
    private void Chk(Button card, int tab)
    {
        var selected = ViewModel.SelectedTab == tab;
        var accent = (SolidColorBrush)Application.Current.Resources["CDBrandBrush"];
        card.BorderBrush = selected ? accent : new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        card.Background = selected
            ? new SolidColorBrush(accent.Color) { Opacity = 0.12 }
            : (Brush)Application.Current.Resources["CDSurfaceVariantBrush"];
    }

    /// <summary>Writes a card's name with its count, and names the card for screen readers.</summary>
    private void Chl(Button card, string nameKey, int count, int tab)
    {
        var label = $"{Loc.T(nameKey)} ({count})";
        if (card.Content is Panel { Children.Count: > 0 } panel && panel.Children[0] is TextBlock title)
            title.Text = label;
        AutomationProperties.SetName(card, ViewModel.SelectedTab == tab ? label + ", " + Loc.T("Common_Selected") : label);
    }

    /// <summary>Checks the menu item whose tag equals the value (a null tag stands for "All").</summary>
    private static void MarkSelectedMenu(MenuFlyout menu, int? value)
    {
        foreach (var item in menu.Items.OfType<ToggleMenuFlyoutItem>())
            item.IsChecked = (item.Tag as int?) == value;
    }

    private static Color GetDangerColor() =>
        Application.Current.Resources.TryGetValue("DangerTextBrush", out var brush) && brush is SolidColorBrush danger
            ? danger.Color
            : Color.FromArgb(0xFF, 0xD9, 0x3A, 0x3A);

    /// <summary>Makes a list's selection exactly the given items.</summary>
    private static void SyncList(ListView list, IEnumerable<object> items)
    {
        var wanted = items.ToList();
        foreach (var item in list.SelectedItems.Except(wanted).ToList())
            list.SelectedItems.Remove(item);
        foreach (var item in wanted.Except(list.SelectedItems).ToList())
            list.SelectedItems.Add(item);
    }
}
