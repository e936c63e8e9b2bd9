using System;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;

namespace FenleNo.Media;

/// <summary>A lyrics line: its words, an optional translation and the interlude dots.</summary>
public sealed class LyricsLineButton : Button
{
    public LyricsLineButton()
    {
        Words = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.Bold
        };
        TranslationText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed
        };
        Dots = new LyricsDots();
        // Words, translation and dots stack in this order inside the button's one content panel.
        Content = new StackPanel { Spacing = 4, Children = { Words, TranslationText, Dots } };
    }

    public TextBlock Words { get; }
    public TextBlock TranslationText { get; }
    public LyricsDots Dots { get; }

    /// <summary>
    /// -1 until a line index is assigned.
    /// </summary>
    public int LineIndex { get; set; } = -1;
    internal bool Wired { get; set; }

    protected override AutomationPeer OnCreateAutomationPeer() => new LyricsLinePeer(this);
}

/// <summary>Reports a lyrics line to UI Automation as a list item.</summary>
internal sealed class LyricsLinePeer(LyricsLineButton owner) : ButtonAutomationPeer(owner)
{
    /// <summary>
    /// Reported as a list item so screen readers read the lines as entries of the LyricsListHost
    /// list.
    /// </summary>
    protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;
    protected override string GetClassNameCore() => "LyricsLineButton";
}

/// <summary>
/// The host of the lyrics lines, reported to UI Automation as a list.
/// </summary>
public sealed class LyricsListHost : Grid
{
    protected override AutomationPeer OnCreateAutomationPeer() => new LyricsListPeer(this);
}

internal sealed class LyricsListPeer(LyricsListHost owner) : FrameworkElementAutomationPeer(owner)
{
    protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.List;
    protected override string GetClassNameCore() => "LyricsListHost";
}

/// <summary>
/// Lyrics' interlude indicator: three dots that light up with progress through the gap.
/// <see cref="BreathScale"/> is the strip's render transform, so scaling it does not touch layout.
/// </summary>
public sealed class LyricsDots : StackPanel
{
    private const double DimDot = 0.3;

    private readonly Ellipse[] _dots = new Ellipse[3];

    /// <summary>The strip's render transform.</summary>
    public ScaleTransform BreathScale { get; } = new() { ScaleX = 1, ScaleY = 1 };

    public LyricsDots()
    {
        Orientation = Orientation.Horizontal;
        Spacing = 8;
        Margin = new Thickness(0, 8, 0, 8);
        HorizontalAlignment = HorizontalAlignment.Left;
        // Scale from the left edge, centred vertically.
        RenderTransformOrigin = new Windows.Foundation.Point(0.0, 0.5);
        RenderTransform = BreathScale;
        IsHitTestVisible = false;
        // Raw view keeps the dots out of the automation tree; they are decoration next to the
        // line's words.
        AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);
        for (int i = 0; i < _dots.Length; i++)
        {
            _dots[i] = new Ellipse { Width = 10, Height = 10, Fill = new SolidColorBrush(Microsoft.UI.Colors.White), Opacity = DimDot };
            Children.Add(_dots[i]);
        }
    }

    /// <param name="progress">0..1 through the gap.</param>
    public void SetProgress(double progress, bool shown)
    {
        for (int i = 0; i < _dots.Length; i++)
        {
            // Dot i lights in as progress crosses i/3.
            double local = Math.Clamp(progress * _dots.Length - i, 0d, 1d);
            // Lit dots run from DimDot (0.3) up to 1; when not shown every dot goes fully
            // transparent whatever the progress.
            _dots[i].Opacity = shown ? DimDot + (1d - DimDot) * local : 0d;
        }
    }
}
