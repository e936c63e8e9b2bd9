/*
 * Each dependency property's change callback pushes its value into a named part of the XAML layout
 * rather than relying on bindings. Glyph and Accent go straight to the icon, while Title, Subtitle
 * and Count share one callback that rewrites all three text parts and the accessible name
 * together. Callbacks run only when a value changes, so each part keeps its XAML state until its
 * property is first set. The tap handler reads Command and CommandParameter at tap time, so both
 * can change after construction.
 */
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Components;

/// A dashboard tile for one feature: an icon, a title, a subtitle and a count shown when above 0.
/// Tapping it runs Command, when one is set.
public sealed partial class CDFeatureTile : UserControl
{
    /// <summary>
    /// The glyph is written straight into IconPart; the empty default leaves the icon's XAML glyph
    /// until a value is set.
    /// </summary>
    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(CDFeatureTile),
            new PropertyMetadata(string.Empty, (d, e) => ((CDFeatureTile)d).IconPart.Glyph = (string)e.NewValue));
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(CDFeatureTile),
            new PropertyMetadata(string.Empty, OnTextChanged));
    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(CDFeatureTile),
            new PropertyMetadata(string.Empty, OnTextChanged));
    /// <summary>
    /// Only a Brush is applied, so setting Accent back to null leaves the icon's last foreground in
    /// place.
    /// </summary>
    public static readonly DependencyProperty AccentProperty =
        DependencyProperty.Register(nameof(Accent), typeof(Brush), typeof(CDFeatureTile),
            new PropertyMetadata(null, (d, e) => { if (e.NewValue is Brush b) ((CDFeatureTile)d).IconPart.Foreground = b; }));
    /// <summary>
    /// With the default 0 the callback does not run, so the count part's first visibility comes
    /// from the XAML.
    /// </summary>
    public static readonly DependencyProperty CountProperty =
        DependencyProperty.Register(nameof(Count), typeof(int), typeof(CDFeatureTile),
            new PropertyMetadata(0, OnTextChanged));
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(CDFeatureTile),
            new PropertyMetadata(null));
    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(CDFeatureTile),
            new PropertyMetadata(null));

    public CDFeatureTile()
    {
        this.InitializeComponent();
        // A null Command compares as not true and does nothing; the same parameter goes to
        // CanExecute and Execute.
        Tapped += (_, _) =>
        {
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        };
    }

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    public Brush Accent
    {
        get => (Brush)GetValue(AccentProperty);
        set => SetValue(AccentProperty, value);
    }

    public int Count
    {
        get => (int)GetValue(CountProperty);
        set => SetValue(CountProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    /// <summary>
    /// Whichever of the three properties changed, all three parts are refreshed from the current
    /// values, so they never disagree.
    /// </summary>
    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var tile = (CDFeatureTile)d;
        tile.TitlePart.Text = tile.Title;
        tile.SubtitlePart.Text = tile.Subtitle;
        tile.CountPart.Text = tile.Count.ToString();
        // Zero or a negative count hides the badge.
        tile.CountPart.Visibility = tile.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Trimming spaces and dots drops the joiner when a part is empty: Title "Photos" with
        // Subtitle "" gives "Photos. ", which becomes "Photos".
        AutomationProperties.SetName(tile, $"{tile.Title}. {tile.Subtitle}".Trim(' ', '.'));
    }
}
