using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace FenleNo.Media;

/// <summary>
/// The media section's text and line colours for the app's theme. The media pages take these
/// brushes as StaticResource, which does not follow a theme change, so the main window calls
/// Apply at start and on every change and the shared brushes are recoloured in place.
/// </summary>
internal static class MediaPalette
{
    private static readonly (string Key, Color Light, Color Dark)[] Brushes =
    [
        ("MediaCTextHiBrush", Color.FromArgb(0xFF, 0x1A, 0x1A, 0x1A), Color.FromArgb(0xFF, 0xF1, 0xF1, 0xF1)),
        ("MediaCLineBrush", Color.FromArgb(0xFF, 0xE1, 0xE4, 0xEA), Color.FromArgb(0xFF, 0x3A, 0x3C, 0x41)),
    ];

    public static void Apply(ElementTheme theme)
    {
        var resources = Application.Current.Resources;
        foreach (var (key, light, dark) in Brushes)
        {
            if (resources.TryGetValue(key, out var value) && value is SolidColorBrush brush)
                brush.Color = theme == ElementTheme.Light ? light : dark;
        }
    }
}
