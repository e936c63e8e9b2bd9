/*
 * Keeps a settings row's named parts in step with its dependency properties. Each change callback
 * pushes the new value into its part and, where needed, toggles that part's visibility. Two states
 * are derived from the current property values rather than only the event argument: chevron
 * visibility depends on both ShowChevron and TrailingContent, and the automation name joins Title
 * and Subtitle. Callbacks run only when a value actually changes, so a property left at its
 * default leaves its part as the XAML declares it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace FenleNo.Components;

/// <summary>
/// Settings row: icon + title + subtitle + trailing content/chevron
/// with a divider. An unset icon or subtitle collapses, and the chevron
/// is hidden while trailing content is set.
/// </summary>
public sealed partial class CDListItem : UserControl
{
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(CDListItem),
            new PropertyMetadata(string.Empty, OnGlyphChanged));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(CDListItem),
            new PropertyMetadata(string.Empty, OnTitleChanged));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(CDListItem),
            new PropertyMetadata(string.Empty, OnSubtitleChanged));

    /// <summary>
    /// A null default means no trailing content, which lets the chevron show.
    /// </summary>
    public static readonly DependencyProperty TrailingContentProperty =
        DependencyProperty.Register(nameof(TrailingContent), typeof(object), typeof(CDListItem),
            new PropertyMetadata(null, OnTrailingChanged));

    public static readonly DependencyProperty DenseProperty =
        DependencyProperty.Register(nameof(Dense), typeof(bool), typeof(CDListItem),
            new PropertyMetadata(false, OnDenseChanged));

    public static readonly DependencyProperty ShowDividerProperty =
        DependencyProperty.Register(nameof(ShowDivider), typeof(bool), typeof(CDListItem),
            new PropertyMetadata(false, OnDividerChanged));

    /// <summary>
    /// Defaults to true, but UpdateChevron still hides the chevron whenever TrailingContent is
    /// non-null.
    /// </summary>
    public static readonly DependencyProperty ShowChevronProperty =
        DependencyProperty.Register(nameof(ShowChevron), typeof(bool), typeof(CDListItem),
            new PropertyMetadata(true, OnChevronChanged));

    public CDListItem()
    {
        // Must run before any property is set, since every change callback writes to parts this
        // call creates.
        InitializeComponent();
    }

    public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string Subtitle { get => (string)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }
    public object? TrailingContent { get => GetValue(TrailingContentProperty); set => SetValue(TrailingContentProperty, value); }
    public bool Dense { get => (bool)GetValue(DenseProperty); set => SetValue(DenseProperty, value); }
    public bool ShowDivider { get => (bool)GetValue(ShowDividerProperty); set => SetValue(ShowDividerProperty, value); }
    public bool ShowChevron { get => (bool)GetValue(ShowChevronProperty); set => SetValue(ShowChevronProperty, value); }

    private static void OnGlyphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var item = (CDListItem)d;
        var glyph = (string)e.NewValue;
        item.IconPart.Glyph = glyph;
        // Collapsed rather than Hidden, so a row without an icon reserves no space for it.
        item.IconPart.Visibility = string.IsNullOrEmpty(glyph) ? Visibility.Collapsed : Visibility.Visible;
    }

    private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var item = (CDListItem)d;
        item.TitlePart.Text = (string)e.NewValue;
        // Title also feeds the accessible name, so that name is rebuilt on every title change.
        item.UpdateAutomationName();
    }

    private static void OnSubtitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var item = (CDListItem)d;
        var subtitle = (string)e.NewValue;
        item.SubtitlePart.Text = subtitle;
        // An empty or null subtitle collapses its line, leaving the title alone in the row.
        item.SubtitlePart.Visibility = string.IsNullOrEmpty(subtitle) ? Visibility.Collapsed : Visibility.Visible;
        // UpdateAutomationName reads the Subtitle property, which already holds the new value when
        // this callback runs.
        item.UpdateAutomationName();
    }

    private static void OnTrailingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var item = (CDListItem)d;
        item.TrailingPart.Content = e.NewValue;
        // UpdateChevron reads the TrailingContent property, which is already updated here, so
        // setting content hides the chevron in the same pass.
        item.UpdateChevron();
    }

    private static void OnDenseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var item = (CDListItem)d;
        // Dense cuts only the vertical padding, from 14 to 10. Horizontal padding stays at 16
        // either way.
        item.RowPart.Padding = (bool)e.NewValue
            ? new Thickness(16, 10, 16, 10)
            : new Thickness(16, 14, 16, 14);
    }

    private static void OnDividerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var item = (CDListItem)d;
        item.DividerPart.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
    }

    private static void OnChevronChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((CDListItem)d).UpdateChevron();
    }

    private void UpdateChevron()
    {
        // For example, with ShowChevron true and a switch as trailing content the chevron
        // collapses. Setting TrailingContent back to null shows it again.
        ChevronPart.Visibility = ShowChevron && TrailingContent == null ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateAutomationName()
    {
        // For example, Title "Sound" with Subtitle "On" gives "Sound, On". With an empty subtitle
        // the name is just "Sound".
        AutomationProperties.SetName(this,
            string.IsNullOrEmpty(Subtitle) ? Title : $"{Title}, {Subtitle}");
    }
}
