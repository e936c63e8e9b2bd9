/*
 * Shows a small badge made of a text part, an optional icon part and a root border, all driven by
 * dependency properties. Each property has its own change callback that copies the new value
 * straight into the named XAML parts, so the control keeps no state beyond the dependency
 * properties themselves. Callbacks run only when a value changes, so a property left at its
 * default never touches the parts and they keep whatever the markup gave them.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Components;

/// <summary>
/// Compact pill badge — a status indicator with an optional leading icon.
/// Background and foreground are plain Brush dependency properties.
/// </summary>
public sealed partial class CDBadge : UserControl
{
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(CDBadge),
            new PropertyMetadata(string.Empty, OnTextChanged));

    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(CDBadge),
            new PropertyMetadata(string.Empty, OnGlyphChanged));

    /// <summary>
    /// A null brush is accepted but ignored by OnBackgroundChanged, so setting it back to null
    /// leaves the last brush on the badge.
    /// </summary>
    public static readonly DependencyProperty BackgroundColorProperty =
        DependencyProperty.Register(nameof(BackgroundColor), typeof(Brush), typeof(CDBadge),
            new PropertyMetadata(null, OnBackgroundChanged));

    public static readonly DependencyProperty ForegroundColorProperty =
        DependencyProperty.Register(nameof(ForegroundColor), typeof(Brush), typeof(CDBadge),
            new PropertyMetadata(null, OnForegroundChanged));

    /// <summary>
    /// Defaults to Small, which does not fire OnSizeChanged, so the font size and padding below are
    /// applied by code only after Size is first set to another value.
    /// </summary>
    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.Register(nameof(Size), typeof(CDBadgeSize), typeof(CDBadge),
            new PropertyMetadata(CDBadgeSize.Small, OnSizeChanged));

    public CDBadge()
    {
        InitializeComponent();
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public Brush? BackgroundColor
    {
        get => (Brush?)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }

    public Brush? ForegroundColor
    {
        get => (Brush?)GetValue(ForegroundColorProperty);
        set => SetValue(ForegroundColorProperty, value);
    }

    public CDBadgeSize Size
    {
        get => (CDBadgeSize)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var badge = (CDBadge)d;
        // A null text becomes empty; the display is uppercased but the automation name keeps the
        // original casing, e.g. "Synced" shows as SYNCED and is read as "Synced".
        var value = (string)e.NewValue ?? string.Empty;
        // Design: the badge text is rendered uppercase.
        badge.TextPart.Text = value.ToUpperInvariant();
        AutomationProperties.SetName(badge, value);
    }

    private static void OnGlyphChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var badge = (CDBadge)d;
        var value = (string)e.NewValue;
        badge.IconPart.Glyph = value;
        // A null or empty glyph collapses the icon so the badge shows its text alone.
        badge.IconPart.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
    }

    private static void OnBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is Brush brush)
            ((CDBadge)d).BadgeRoot.Background = brush;
    }

    private static void OnForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Ignores null in the same way as OnBackgroundChanged; one brush colors both the text and
        // the icon.
        if (e.NewValue is not Brush brush)
            return;
        var badge = (CDBadge)d;
        badge.TextPart.Foreground = brush;
        badge.IconPart.Foreground = brush;
    }

    private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var badge = (CDBadge)d;
        // Any value other than Large is laid out as Small: Large uses 12px text with 10 horizontal
        // and 3 vertical padding, Small uses 10px with 7 and 2.
        var large = (CDBadgeSize)e.NewValue == CDBadgeSize.Large;
        var fontSize = large ? 12.0 : 10.0;
        badge.TextPart.FontSize = fontSize;
        badge.IconPart.FontSize = fontSize;
        badge.BadgeRoot.Padding = large
            ? new Thickness(10, 3, 10, 3)
            : new Thickness(7, 2, 7, 2);
    }
}
