/*
 * Draws a square provider tile, either a clipped logo image or a brand-colored tile with a symbol
 * glyph, chosen through CloudProviderInfo lookups. Both dependency properties route every change
 * to Apply, which rebuilds size, corners, the visible layer and the automation name from scratch,
 * so the order in which properties are set does not matter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using FenleNo.Core.Models;

namespace FenleNo.Components;

/// <summary>
/// Square rounded-corner cloud-provider logo tile (radius 0.25 × size) — a
/// logo image with no background, or a centered symbol on the brand-color
/// tile when no logo exists.
/// </summary>
public sealed partial class CDCloudTypeIcon : UserControl
{
    public static readonly DependencyProperty ProviderProperty =
        DependencyProperty.Register(nameof(Provider), typeof(string), typeof(CDCloudTypeIcon),
            new PropertyMetadata("fenleno", (d, _) => ((CDCloudTypeIcon)d).Apply()));

    public static readonly DependencyProperty LogoSizeProperty =
        DependencyProperty.Register(nameof(LogoSize), typeof(double), typeof(CDCloudTypeIcon),
            new PropertyMetadata(40.0, (d, _) => ((CDCloudTypeIcon)d).Apply()));

    public CDCloudTypeIcon()
    {
        InitializeComponent();
        // Default values do not raise the change callbacks, so this call is what lays out the tile
        // for the default provider and size.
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
        // A null provider falls back to the same key as the property default.
        var provider = Provider ?? "fenleno";
        var size = LogoSize;

        IconRoot.Width = size;
        IconRoot.Height = size;
        // Corner radius scales with the tile, e.g. the default 40 gives 10; the symbol glyph below
        // is half the tile size, 20.
        var radius = new CornerRadius(size * 0.25);
        LogoClip.CornerRadius = radius;
        SymbolTile.CornerRadius = radius;

        var logo = CloudProviderInfo.LogoAssetOrNull(provider);
        if (logo is null)
        {
            // No logo available: centered white symbol on brand tile.
            LogoClip.Visibility = Visibility.Collapsed;
            SymbolTile.Visibility = Visibility.Visible;
            SymbolTile.Background = CloudProviderInfo.BrandTileBrush(provider);
            SymbolMark.Glyph = CloudProviderInfo.SymbolGlyph(provider);
            SymbolMark.FontSize = size * 0.5;
        }
        else
        {
            // Logo on a transparent square — no background.
            SymbolTile.Visibility = Visibility.Collapsed;
            LogoClip.Visibility = Visibility.Visible;
            // Requests the logo at twice the tile size, 80 for a 40 tile.
            LogoImage.Source = CloudProviderInfo.LogoSource(provider, size * 2);
        }

        var name = CloudProviderInfo.DisplayName(provider);
        AutomationProperties.SetName(this, name);
    }
}
