using System;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace FenleNo.Media;

/// <summary>
/// The floating band's line: two stacked layers that swap with an opacity crossfade.
/// </summary>
public sealed class LyricsCurrentLine : Button
{
    /// <summary>Duration of the crossfade.</summary>
    private const double FadeMs = 250;

    private readonly LyricsLineLayer[] _layers = { new LyricsLineLayer(), new LyricsLineLayer() };
    private int _front;
    private Storyboard? _fade;

    public LyricsCurrentLine()
    {
        Content = new Grid
        {
            // A centre strip, not a column stretched across the area; the two layers overlap on this one grid.
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Children = { _layers[0], _layers[1] },
        };
    }

    /// <summary>The staged visual state — tests read these instead of the rendered children.</summary>
    public string ShownWords { get; private set; } = "";
    public string ShownTranslation { get; private set; } = "";

    public void Show(string words, string translation, bool animate)
    {
        // An unchanged line is a no-op, so repeated calls with the same text neither restart nor
        // flicker the crossfade.
        if (words == ShownWords && translation == ShownTranslation)
        {
            return;
        }

        ShownWords = words;
        ShownTranslation = translation;
        var outgoing = _layers[_front];
        var incoming = _layers[1 - _front];
        // The front index flips before any animation, so a newer Show always crossfades out of the
        // layer this call just filled.
        _front = 1 - _front;
        // A fade still running is stopped and dropped; its Completed handler then sees a different
        // _fade and leaves the layers alone.
        _fade?.Stop();
        _fade = null;
        // Stage the incoming layer before anything animates.
        incoming.Set(words, translation);
        // An empty line fades to nothing instead of showing an empty card.
        double incomingOpacity = words.Length > 0 ? 1d : 0d;
        // Taken before the reset so a half-faded outgoing layer fades out from where it visibly
        // is, with no jump to full opacity.
        double outgoingOpacity = outgoing.Opacity;
        incoming.Opacity = incomingOpacity;
        outgoing.Opacity = 0d;
        if (!animate)
        {
            // Without animation the outgoing layer is cleared at once, which also collapses it
            // through Set.
            outgoing.Set("", "");
            return;
        }

        var fade = new Storyboard();
        fade.Children.Add(Fade(incoming, 0d, incomingOpacity));
        fade.Children.Add(Fade(outgoing, outgoingOpacity, 0d));
        fade.Completed += (_, _) =>
        {
            // Sheds only its own completion — a newer Show has swapped _fade and owns the layers now.
            if (!ReferenceEquals(_fade, fade))
            {
                return;
            }

            // After the swap, 1 - _front is the outgoing layer; clearing it collapses the hidden
            // card so it takes no layout.
            _layers[1 - _front].Set("", "");
            _fade = null;
        };
        _fade = fade;
        fade.Begin();
    }

    private static DoubleAnimation Fade(UIElement target, double from, double to)
    {
        var animation = new DoubleAnimation { From = from, To = to };
        animation.Duration = new Duration(TimeSpan.FromMilliseconds(FadeMs));
        Storyboard.SetTarget(animation, target);
        Storyboard.SetTargetProperty(animation, "Opacity");
        return animation;
    }
}

/// <summary>One half of the crossfade: a card holding the words and their translation.</summary>
internal sealed class LyricsLineLayer : Grid
{
    private readonly TextBlock _words;
    private readonly TextBlock _translation;

    public LyricsLineLayer()
    {
        // Starts transparent until a line is shown on it.
        Opacity = 0d;
        Padding = new Thickness(12, 4, 12, 6);
        CornerRadius = new CornerRadius(8);
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Bottom;
        Background = new SolidColorBrush(Windows.UI.Color.FromArgb(0x73, 0x00, 0x00, 0x00));
        AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);
        _words = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeights.SemiBold,
            LineHeight = 21,
            LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
            MaxLines = 2,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = new SolidColorBrush(Microsoft.UI.Colors.White),
        };
        _translation = new TextBlock
        {
            FontSize = 13,
            LineHeight = 17,
            LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
            MaxLines = 1,
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = new SolidColorBrush(Windows.UI.Color.FromArgb(0xBF, 0xFF, 0xFF, 0xFF)),
            Visibility = Visibility.Collapsed,
        };
        AutomationProperties.SetAccessibilityView(_words, AccessibilityView.Raw);
        AutomationProperties.SetAccessibilityView(_translation, AccessibilityView.Raw);
        Children.Add(new StackPanel { Spacing = 2, Children = { _words, _translation } });
    }

    public void Set(string words, string translation)
    {
        _words.Text = words;
        _translation.Text = translation;
        _translation.Visibility = translation.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        // An empty line collapses the whole card, background included.
        Visibility = words.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
    }
}

/// <summary>
/// Opacity of a lyric line from where its centre sits in the viewport: 1 well inside, fading to 0 across
/// bands at the top and bottom edges. A band is at most 72 px or 18% of the viewport, and no deeper than
/// the content above or below.
/// </summary>
internal static class LyricsFade
{
    public static double For(Windows.Foundation.Rect viewport, double height, double above, double below)
    {
        // An empty, negative, NaN or infinite viewport gives 0, hiding the line, because the bands
        // below cannot be worked out.
        if (!(viewport.Height > 0) || double.IsInfinity(viewport.Height) || double.IsInfinity(viewport.Y))
        {
            return 0;
        }

        // Example: a 300 px viewport gives a 54 px band; 500 px or more is capped at 72 px.
        double band = Math.Min(72d, viewport.Height * 0.18);
        double centre = height / 2d;
        // With nothing above, the top band is 0 and the line is fully shown right up to the top
        // edge, so the first line never starts faded.
        double topBand = Math.Min(band, Math.Max(0d, above));
        double bottomBand = Math.Min(band, Math.Max(0d, below));
        double fromTop = centre - viewport.Y;
        double toBottom = viewport.Y + viewport.Height - centre;
        // A zero band turns into a step: 1 while the centre is inside the viewport, 0 once it has
        // passed the edge.
        double top = topBand > 0d ? fromTop / topBand : fromTop >= 0d ? 1 : 0;
        double bottom = bottomBand > 0d ? toBottom / bottomBand : toBottom >= 0d ? 1 : 0;
        // Example with band 54 and the centre 27 px below the top: top is 0.5, so opacity 0.5
        // unless the bottom is lower.
        return Math.Clamp(Math.Min(Math.Min(1d, top), bottom), 0d, 1d);
    }
}
