using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

// A single read-only "Label **Value**" line. Either part may be bound
// rather than given a fixed string; an empty value shows as a dash.
public sealed partial class SettingsValueRow : UserControl
{
    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string),
            typeof(SettingsValueRow),
            new PropertyMetadata(string.Empty, OnChanged));

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(string),
            typeof(SettingsValueRow),
            new PropertyMetadata("—", OnChanged));

    public SettingsValueRow() => InitializeComponent();

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Both properties share this handler and rebuild the whole line, so the order in which Label
    /// and Value are set does not matter.
    /// </summary>
    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var row = (SettingsValueRow)d;
        row.LabelPart.Text = row.Label;
        // Null or empty values show as a dash, and the accessible name uses the shown text, so it
        // reads "Label: —" rather than ending in a blank.
        row.ValuePart.Text = string.IsNullOrEmpty(row.Value) ? "—" : row.Value;
        // One accessible name for the whole line, so a screen reader hears
        // "Status: server up" rather than the label and value as unrelated items.
        AutomationProperties.SetName(row, row.Label + ": " + row.ValuePart.Text);
    }
}
