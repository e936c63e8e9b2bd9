/*
 * Renders one dashboard statistic and keeps an accessible name in step with its text. Each text
 * property's callback copies its value into a named part. Every one of them except Glyph also
 * rebuilds the automation name from Label, Value, Suffix and Sub. Accent recolours the icon, the
 * label and the fraction fill together. The optional fraction bar is sized from the track's
 * measured width, so it is recomputed both when Fraction changes and whenever the track resizes.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Components;

/// A dashboard statistic: an iconed label, a large value, a short
/// subline and an optional thin fraction bar.
public sealed partial class CDStatCard : UserControl
{
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(CDStatCard),
            new PropertyMetadata(string.Empty, (d, e) => ((CDStatCard)d).IconPart.Glyph = (string)e.NewValue));
    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(CDStatCard),
            new PropertyMetadata(string.Empty, OnLabelChanged));
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(string), typeof(CDStatCard),
            new PropertyMetadata(string.Empty, OnValueChanged));
    public static readonly DependencyProperty SuffixProperty =
        DependencyProperty.Register(nameof(Suffix), typeof(string), typeof(CDStatCard),
            new PropertyMetadata(string.Empty, (d, e) => { var c = (CDStatCard)d; c.SuffixPart.Text = (string)e.NewValue; c.UpdateAutomationName(); }));
    public static readonly DependencyProperty SubProperty =
        DependencyProperty.Register(nameof(Sub), typeof(string), typeof(CDStatCard),
            new PropertyMetadata(string.Empty, (d, e) => { var c = (CDStatCard)d; c.SubPart.Text = (string)e.NewValue; c.UpdateAutomationName(); }));
    public static readonly DependencyProperty AccentProperty =
        DependencyProperty.Register(nameof(Accent), typeof(Brush), typeof(CDStatCard),
            new PropertyMetadata(null, OnAccentChanged));
    public static readonly DependencyProperty FractionProperty =
        DependencyProperty.Register(nameof(Fraction), typeof(double?), typeof(CDStatCard),
            new PropertyMetadata(null, (d, _) => ((CDStatCard)d).ApplyFractionWidth()));

    public CDStatCard()
    {
        this.InitializeComponent();
        // This call is made here because callbacks do not run for the empty defaults. With
        // everything empty, the name starts as ': .' after trimming until a property is set.
        UpdateAutomationName();
        // ActualWidth is 0 before layout, so a Fraction set early would give a zero-width fill.
        // Re-running on the track's SizeChanged corrects it once the width is known.
        FractionTrack.SizeChanged += (_, _) => ApplyFractionWidth();
    }

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string Suffix
    {
        get => (string)GetValue(SuffixProperty);
        set => SetValue(SuffixProperty, value);
    }

    public string Sub
    {
        get => (string)GetValue(SubProperty);
        set => SetValue(SubProperty, value);
    }

    public Brush Accent
    {
        get => (Brush)GetValue(AccentProperty);
        set => SetValue(AccentProperty, value);
    }

    /// 0..1 usage bar under the meta line; null hides it.
    public double? Fraction
    {
        get => (double?)GetValue(FractionProperty);
        set => SetValue(FractionProperty, value);
    }

    private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CDStatCard)d;
        // Only the displayed label is upper-cased, and a null label shows as empty. The automation
        // name uses Label as it was set.
        control.LabelPart.Text = ((string)e.NewValue)?.ToUpperInvariant() ?? string.Empty;
        control.UpdateAutomationName();
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CDStatCard)d;
        control.ValuePart.Text = (string)e.NewValue;
        control.UpdateAutomationName();
    }

    private static void OnAccentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null or non-brush value is ignored, so clearing Accent leaves the previous colours on
        // the parts.
        if (e.NewValue is not Brush brush) return;
        var control = (CDStatCard)d;
        control.IconPart.Foreground = brush;
        control.LabelPart.Foreground = brush;
        control.FractionPart.Background = brush;
    }

    private void ApplyFractionWidth()
    {
        FractionTrack.Visibility = Fraction.HasValue ? Visibility.Visible : Visibility.Collapsed;
        // With a 120-wide track, 0.5 gives a 60-wide fill and 1.4 is pinned to the full 120. A
        // null Fraction collapses the track and leaves the fill width as it was.
        if (Fraction is double fraction)
            FractionPart.Width = FractionTrack.ActualWidth * Math.Clamp(fraction, 0.0, 1.0);
    }

    /// <summary>
    /// With Label 'Used', Value '1.2', Suffix 'TB' and Sub 'of 2 TB', the name is 'Used: 1.2TB. of
    /// 2 TB'. Trim only removes the trailing space left when Sub is empty.
    /// </summary>
    private void UpdateAutomationName() =>
        AutomationProperties.SetName(this, $"{Label}: {Value}{Suffix}. {Sub}".Trim());
}
