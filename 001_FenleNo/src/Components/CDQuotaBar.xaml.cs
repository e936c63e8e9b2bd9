/*
 * Draws a used-storage bar whose fill is a clipped region of a gradient that spans the whole
 * track, so the colours stay fixed while the fill grows. Apply sizes the clip from Fraction and
 * the track's measured width. It also runs from OnSizeChanged, because the width is unknown until
 * layout.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Components;

/// A horizontal storage-usage bar with a gradient fill.
public sealed partial class CDQuotaBar : UserControl
{
    public static readonly DependencyProperty FractionProperty =
        DependencyProperty.Register(nameof(Fraction), typeof(double), typeof(CDQuotaBar),
            new PropertyMetadata(0.0, (d, _) => ((CDQuotaBar)d).Apply()));
    public static readonly DependencyProperty BarHeightProperty =
        DependencyProperty.Register(nameof(BarHeight), typeof(double), typeof(CDQuotaBar),
            new PropertyMetadata(6.0, (d, e) => ((CDQuotaBar)d).TrackRoot.Height = (double)e.NewValue));

    public CDQuotaBar()
    {
        this.InitializeComponent();
        AutomationProperties.SetName(this, "Storage used");
    }

    public double Fraction
    {
        get => (double)GetValue(FractionProperty);
        set => SetValue(FractionProperty, value);
    }

    public double BarHeight
    {
        get => (double)GetValue(BarHeightProperty);
        set => SetValue(BarHeightProperty, value);
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e) => Apply();

    private void Apply()
    {
        var width = TrackRoot.ActualWidth;
        if (width <= 0) return; // re-applied once SizeChanged fires with a real width
        // With a 200-wide track and Fraction 0.37, the clip is 74 wide and the help text reads 37
        // percent. Values outside 0..1 pin the bar to empty or full.
        var fraction = Math.Clamp(Fraction, 0.0, 1.0);
        FillClip.Width = width * fraction;
        FillBrush.EndPoint = new Windows.Foundation.Point(width, BarHeight / 2);
        AutomationProperties.SetHelpText(this, $"{(int)Math.Round(fraction * 100)} percent");
    }
}
