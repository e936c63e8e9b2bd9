using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace FenleNo.Components;

/// <summary>
/// A titled page section. Accepts arbitrary single content via
/// `Body`, so a card can host one row, several rows in a stack, or
/// any element the page needs. The section heading is hidden while
/// the title is empty.
/// </summary>
[ContentProperty(Name = "Body")]
public sealed partial class SettingsCard : UserControl
{
    /// <summary>
    /// The default is the empty string, so the heading stays collapsed until a non-empty title
    /// arrives; a null title also collapses it.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string),
            typeof(SettingsCard),
            new PropertyMetadata(string.Empty, OnTitleChanged));

    /// <summary>
    /// Content is forwarded straight to the presenter; null clears the card body.
    /// </summary>
    public static readonly DependencyProperty BodyProperty =
        DependencyProperty.Register(nameof(Body), typeof(object),
            typeof(SettingsCard),
            new PropertyMetadata(null, (d, e) =>
                ((SettingsCard)d).BodyPart.Content = e.NewValue));

    public SettingsCard() => InitializeComponent();

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public object? Body
    {
        get => GetValue(BodyProperty);
        set => SetValue(BodyProperty, value);
    }

    private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var card = (SettingsCard)d;
        var title = (string)e.NewValue;
        card.TitlePart.Text = title;
        card.TitlePart.Visibility = string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;
        // The card's accessible name follows the title, so a screen reader announces the section
        // by its heading.
        AutomationProperties.SetName(card, title);
    }
}
