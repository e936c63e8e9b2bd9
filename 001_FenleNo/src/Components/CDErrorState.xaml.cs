/*
 * A user control that shows an error title, a message, optional details and optional retry and
 * dismiss buttons. Each dependency property has a change callback that copies the new value onto a
 * named XAML part, so the state lives in the properties and the parts only mirror it. A message
 * change also renames the control for accessibility and raises a live-region event. Details and
 * commands decide whether their parts are visible. The constructor sets the localized title text
 * that the message callback later reads.
 */
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using FenleNo.Core.Services;

namespace FenleNo.Components;

public sealed partial class CDErrorState : UserControl
{
    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public string Details
    {
        get => (string)GetValue(DetailsProperty);
        set => SetValue(DetailsProperty, value);
    }

    public ICommand? RetryCommand
    {
        get => (ICommand?)GetValue(RetryCommandProperty);
        set => SetValue(RetryCommandProperty, value);
    }

    public ICommand? DismissCommand
    {
        get => (ICommand?)GetValue(DismissCommandProperty);
        set => SetValue(DismissCommandProperty, value);
    }

    /// <summary>
    /// The callback does not run for the default value, so MessagePart keeps its XAML text until
    /// Message is first set.
    /// </summary>
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(CDErrorState), new PropertyMetadata(string.Empty, OnMessageChanged));

    public static readonly DependencyProperty DetailsProperty =
        DependencyProperty.Register(nameof(Details), typeof(string), typeof(CDErrorState), new PropertyMetadata(string.Empty, OnDetailsChanged));

    /// <summary>
    /// Both command properties share one callback that reads both values again, so changing either
    /// one refreshes both buttons.
    /// </summary>
    public static readonly DependencyProperty RetryCommandProperty =
        DependencyProperty.Register(nameof(RetryCommand), typeof(ICommand), typeof(CDErrorState), new PropertyMetadata(null, OnCommandsChanged));

    public static readonly DependencyProperty DismissCommandProperty =
        DependencyProperty.Register(nameof(DismissCommand), typeof(ICommand), typeof(CDErrorState), new PropertyMetadata(null, OnCommandsChanged));

    public CDErrorState()
    {
        InitializeComponent();

        TitlePart.Text = Loc.T("Common_Error");

        DismissPart.Content = Loc.T("Common_Dismiss");
        RetryPart.Content = Loc.T("Common_Retry");

        AutomationProperties.SetName(DismissPart, Loc.T("Common_Dismiss"));
        AutomationProperties.SetName(RetryPart, Loc.T("Common_Retry"));
    }

    private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CDErrorState)d;
        control.MessagePart.Text = (string)e.NewValue;
        // The accessible name joins the title and the message: a title of "Error" and a message of
        // "Save failed" give "Error. Save failed".
        AutomationProperties.SetName(control, control.TitlePart.Text + ". " + (string)e.NewValue);

        // There may be no automation peer for the control yet, and then the null check skips the
        // event.
        var peer = FrameworkElementAutomationPeer.FromElement(control);
        peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
    }

    private static void OnDetailsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CDErrorState)d;
        var details = e.NewValue as string;
        control.DetailsPart.Text = details;
        // Null or empty details collapse the part, so no blank row takes up space.
        control.DetailsPart.Visibility = string.IsNullOrEmpty(details) ? Visibility.Collapsed : Visibility.Visible;
    }

    private static void OnCommandsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CDErrorState)d;
        control.RetryPart.Command = control.RetryCommand;
        control.DismissPart.Command = control.DismissCommand;

        // A button with no command is collapsed, not disabled.
        control.RetryPart.Visibility = control.RetryCommand is null ? Visibility.Collapsed : Visibility.Visible;
        control.DismissPart.Visibility = control.DismissCommand is null ? Visibility.Collapsed : Visibility.Visible;
    }
}
