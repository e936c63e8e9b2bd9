/*
 * Draws a square brand mark for a provider key. It uses either an image on a rounded plate or,
 * when no logo asset exists, a glyph on a brand-coloured tile. Apply rebuilds the whole look from
 * Provider and LogoSize. It runs from the constructor and from both properties' change callbacks,
 * so the default 'fenleno' mark at size 40 is drawn without any property being set.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using FenleNo.Core.Models;

namespace FenleNo.Components;

/// A provider's brand mark, used in hero headers, provider pickers and settings.
public sealed partial class CDProviderLogo : UserControl
{
    /// <summary>
    /// A null Provider is treated as "fenleno" in Apply as well.
    /// </summary>
    public static readonly DependencyProperty ProviderProperty =
        DependencyProperty.Register(nameof(Provider), typeof(string), typeof(CDProviderLogo),
            new PropertyMetadata("fenleno", (d, _) => ((CDProviderLogo)d).Apply()));
    public static readonly DependencyProperty LogoSizeProperty =
        DependencyProperty.Register(nameof(LogoSize), typeof(double), typeof(CDProviderLogo),
            new PropertyMetadata(40.0, (d, _) => ((CDProviderLogo)d).Apply()));

    public CDProviderLogo()
    {
        this.InitializeComponent();
        Apply();
    }

    public string Provider
    {
        get => (string)GetValue(ProviderProperty);
        set => SetValue(ProviderProperty, value);
    }

    public double LogoSize
    {
        get => (double)GetValue(LogoSizeProperty);
        set => SetValue(LogoSizeProperty, value);
    }

    private void Apply()
    {
        var provider = Provider ?? "fenleno";
        var size = LogoSize;
        LogoRoot.Width = size;
        LogoRoot.Height = size;
        // All geometry scales from LogoSize. At 40 the corners round at 10, the glyph is 20 and
        // the image margin is 4.4.
        var radius = new CornerRadius(size * 0.25);
        Plate.CornerRadius = radius;
        SymbolTile.CornerRadius = radius;

        // Only one of Plate and SymbolTile is visible at a time, because each branch collapses the
        // other.
        if (CloudProviderInfo.LogoAssetOrNull(provider) == null)
        {
            Plate.Visibility = Visibility.Collapsed;
            SymbolTile.Visibility = Visibility.Visible;
            SymbolTile.Background = CloudProviderInfo.BrandTileBrush(provider);
            SymbolMark.Glyph = CloudProviderInfo.SymbolGlyph(provider);
            SymbolMark.FontSize = size * 0.5;
        }
        else
        {
            SymbolTile.Visibility = Visibility.Collapsed;
            Plate.Visibility = Visibility.Visible;
            LogoImage.Margin = new Thickness(size * 0.11);
            // The image source is requested at twice the box size, so a 40 box asks for 80.
            LogoImage.Source = CloudProviderInfo.LogoSource(provider, size * 2);
        }
        AutomationProperties.SetName(this, CloudProviderInfo.DisplayName(provider));
    }
}
