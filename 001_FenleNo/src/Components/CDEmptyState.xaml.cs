/*
 * Shows a centered empty-state panel: an icon glyph, a title, an optional description and an
 * optional command button. Each dependency property callback writes into its named XAML part;
 * Title and Description also rebuild the control's automation name from both texts, and ActionText
 * and ActionCommand share one callback that reconsiders the button as a whole. Nothing is stored
 * outside the dependency properties.
 */
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

/// <summary>
/// Centered empty/error state — a faint glyph (48px, disabled color), a title,
/// a description and an optional action button.
/// </summary>
public sealed partial class CDEmptyState : UserControl
{
    /// <summary>Convenience glyphs for the common empty states.</summary>
    public static class Glyphs
    {
        /// <summary>
        /// Values meant for the Glyph property; NoFiles holds the same string as the property's
        /// default glyph.
        /// </summary>
        public const string NoFiles = "\uE8B7";           // Folder
        public const string NoSearchResults = "\uE721";   // Search
        public const string NoCloudAccounts = "\uE753";   // Cloud
        public const string NoTransfers = "\uE896";       // Download
        public const string NoBackups = "\uE78C";         // SaveLocal
        public const string NoTokens = "\uE8D7";          // Permissions
        public const string NoDevices = "\uE7F4";         // TVMonitor
        public const string NoSessions = "\uE77B";        // Contact
    }

    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(CDEmptyState),
            new PropertyMetadata("\uE8B7", (d, e) => ((CDEmptyState)d).IconPart.Glyph = (string)e.NewValue));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(CDEmptyState),
            new PropertyMetadata(string.Empty, OnTitleChanged));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(CDEmptyState),
            new PropertyMetadata(string.Empty, OnDescriptionChanged));

    public static readonly DependencyProperty ActionTextProperty =
        DependencyProperty.Register(nameof(ActionText), typeof(string), typeof(CDEmptyState),
            new PropertyMetadata(string.Empty, OnActionChanged));

    public static readonly DependencyProperty ActionCommandProperty =
        DependencyProperty.Register(nameof(ActionCommand), typeof(ICommand), typeof(CDEmptyState),
            new PropertyMetadata(null, OnActionChanged));

    public CDEmptyState()
    {
        InitializeComponent();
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

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public string ActionText
    {
        get => (string)GetValue(ActionTextProperty);
        set => SetValue(ActionTextProperty, value);
    }

    public ICommand? ActionCommand
    {
        get => (ICommand?)GetValue(ActionCommandProperty);
        set => SetValue(ActionCommandProperty, value);
    }

    private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var state = (CDEmptyState)d;
        state.TitlePart.Text = (string)e.NewValue;
        // Builds the name from the new title and the current description, e.g. Title "No files"
        // with an empty description gives "No files." because Trim only removes the trailing
        // space.
        AutomationProperties.SetName(state, $"{state.Title}. {state.Description}".Trim());
    }

    private static void OnDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var state = (CDEmptyState)d;
        var value = (string)e.NewValue;
        state.DescriptionPart.Text = value;
        // A null or empty description collapses its text block so the title stands alone.
        state.DescriptionPart.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        AutomationProperties.SetName(state, $"{state.Title}. {value}".Trim());
    }

    private static void OnActionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var state = (CDEmptyState)d;
        // Reads both properties rather than e.NewValue because either one may have triggered the
        // call, so text and command can be set in any order.
        state.ActionPart.Content = state.ActionText;
        state.ActionPart.Command = state.ActionCommand;
        AutomationProperties.SetName(state.ActionPart, state.ActionText);
        // The button shows only when there is both a label and a command; empty text or a null
        // command hides it.
        state.ActionPart.Visibility =
            string.IsNullOrEmpty(state.ActionText) || state.ActionCommand is null
                ? Visibility.Collapsed
                : Visibility.Visible;
    }
}
