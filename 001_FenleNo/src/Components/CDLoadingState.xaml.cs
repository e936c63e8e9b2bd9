/*
 * Shows one of two loading presentations inside a single control: an active ring with an optional
 * message, or a progress bar with a percentage label. Each dependency property's change callback
 * writes straight into the named parts. A part therefore reflects a property only after that
 * property has changed, and until then keeps the state InitializeComponent gave it. ShowProgress
 * decides which parts are visible, while Message and Progress update their text and values
 * whatever the current mode is.
 */
using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

/// Unified loading state: a ring with a message, or a labelled
/// percentage bar.
public sealed partial class CDLoadingState : UserControl
{
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(CDLoadingState),
            new PropertyMetadata(string.Empty, OnMessageChanged));
    public static readonly DependencyProperty ShowProgressProperty =
        DependencyProperty.Register(nameof(ShowProgress), typeof(bool), typeof(CDLoadingState),
            new PropertyMetadata(false, OnProgressModeChanged));
    public static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register(nameof(Progress), typeof(double), typeof(CDLoadingState),
            new PropertyMetadata(0.0, OnProgressChanged));

    public CDLoadingState() => InitializeComponent();

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public bool ShowProgress
    {
        get => (bool)GetValue(ShowProgressProperty);
        set => SetValue(ShowProgressProperty, value);
    }

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    /// <summary>
    /// An empty or null message collapses the text part so the ring stands alone, and the same
    /// message becomes the control's accessible name.
    /// </summary>
    private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CDLoadingState)d;
        var message = (string)e.NewValue;
        control.MessagePart.Text = message;
        control.MessagePart.Visibility =
            string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        AutomationProperties.SetName(control, message);
    }

    /// <summary>
    /// The ring is stopped through IsActive as well as collapsed, so a hidden ring does not keep
    /// animating. The bar and the percent text always share one visibility, the opposite of the
    /// ring's.
    /// </summary>
    private static void OnProgressModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CDLoadingState)d;
        var showProgress = (bool)e.NewValue;
        control.RingPart.IsActive = !showProgress;
        control.RingPart.Visibility = showProgress ? Visibility.Collapsed : Visibility.Visible;
        control.BarPart.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
        control.PercentPart.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
    }

    private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (CDLoadingState)d;
        var progress = (double)e.NewValue;
        control.BarPart.Value = progress;
        // Progress is treated as a 0..1 fraction and truncated to a whole percent, so 0.456 shows
        // 45% and 0.999 shows 99%. The bar itself receives the raw, unscaled value.
        control.PercentPart.Text = ((int)(progress * 100)).ToString(CultureInfo.CurrentCulture) + "%";
    }
}
