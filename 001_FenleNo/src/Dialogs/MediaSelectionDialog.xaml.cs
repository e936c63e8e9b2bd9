/*
 * Presents a list of options as a dialog where one click on an item is the whole choice. PickAsync
 * builds the dialog, waits for it to close and returns the clicked option's position, or null when
 * the user cancels. The option type exposes visibility and brush values for the list template,
 * derived from its init-only state.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Dialogs;

/// <summary>
/// All derived properties read init-only values, so an option's checkmark, glyph and colour are
/// fixed once it is created.
/// </summary>
public sealed class MediaSelectionOption
{
    public required string Label { get; init; }
    public bool IsChecked { get; init; }
    public string TrailingGlyph { get; init; } = "";
    public Visibility HasTrailingGlyph =>
        TrailingGlyph.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    public Visibility IsSelected =>
        IsChecked ? Visibility.Visible : Visibility.Collapsed;

    public Brush Foreground => IsChecked
        ? (Brush)Application.Current.Resources["MediaCBrandHiBrush"]
        : (Brush)Application.Current.Resources["MediaCTextHiBrush"];
}

public sealed partial class MediaSelectionDialog : ContentDialog
{
    private readonly ObservableCollection<MediaSelectionOption> _options = new();
    public int? SelectedIndex { get; private set; }

    public MediaSelectionDialog(XamlRoot xamlRoot, string title,
        IEnumerable<MediaSelectionOption> options, int scrollTo = -1)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        Title = title;
        CloseButtonText = Loc.T("Common_Cancel");
        foreach (var o in options)
        {
            _options.Add(o);
        }
        Options.ItemsSource = _options;
        // An out-of-range scrollTo, including the default -1, is ignored. The scroll waits for
        // Opened because the list has no items laid out before the dialog is shown.
        if (scrollTo >= 0 && scrollTo < _options.Count)
        {
            Opened += (_, _) => Options.ScrollIntoView(_options[scrollTo]);
        }
    }

    private void Options_ItemClick(object sender, ItemClickEventArgs e)
    {
        // A click IS the choice — no OK button.
        SelectedIndex = _options.IndexOf((MediaSelectionOption)e.ClickedItem);
        Hide();
    }

    public static async Task<int?> PickAsync(XamlRoot xamlRoot, string title,
        IEnumerable<MediaSelectionOption> options, int scrollTo = -1)
    {
        var dialog = new MediaSelectionDialog(xamlRoot, title, options, scrollTo);
        await dialog.ShowAsync();
        // SelectedIndex is only set by a click, so closing with Cancel returns null.
        return dialog.SelectedIndex;
    }
}
