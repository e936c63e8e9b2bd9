using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace FenleNo.Components;

/// <summary>
/// One labelled row in a settings card: leading copy (title + wrapped
/// description) on the left, the trailing control pinned right, with an
/// optional divider above for stacking rows inside one card. The page
/// supplies the control; this row supplies consistent alignment and the
/// automation name that ties the control to its copy.
/// </summary>
[ContentProperty(Name = "Control")]
public sealed partial class SettingsRow : UserControl
{
    // True while the control's accessible name is one this row applied,
    // so re-binding the row retitles the control instead of clobbering a
    // caller-supplied name.
    private bool _controlNameIsOurs;

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(SettingsRow),
            new PropertyMetadata(string.Empty, (d, e) =>
            {
                var row = (SettingsRow)d;
                var title = (string)e.NewValue;
                row.TitlePart.Text = title;
                // The row itself is also named by the title, and the control is renamed in step
                // when the title changes.
                AutomationProperties.SetName(row, title);
                row.ApplyControlName();
            }));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(SettingsRow),
            new PropertyMetadata(string.Empty, (d, e) =>
            {
                var row = (SettingsRow)d;
                var text = (string)e.NewValue;
                row.DescriptionPart.Text = text;
                row.DescriptionPart.Visibility = string.IsNullOrEmpty(text)
                    ? Visibility.Collapsed : Visibility.Visible;
                // The description becomes help text, so it is read after the name rather than lost
                // when the text is collapsed.
                AutomationProperties.SetHelpText(row, text);
            }));

    /// <summary>
    /// Assigning a new control resets ownership of its name, so a name this row set on the previous
    /// control is not treated as the caller's.
    /// </summary>
    public static readonly DependencyProperty ControlProperty =
        DependencyProperty.Register(nameof(Control), typeof(object), typeof(SettingsRow),
            new PropertyMetadata(null, (d, e) =>
            {
                var row = (SettingsRow)d;
                row.ControlPart.Content = e.NewValue;
                // A new control starts with no name from this row, so it is safe
                // to apply ours unless the caller already named it explicitly.
                row._controlNameIsOurs = false;
                row.ApplyControlName();
            }));

    /// <summary>
    /// The divider sits in its own row above the content, so it spans both the copy and the
    /// control.
    /// </summary>
    public static readonly DependencyProperty HasDividerProperty =
        DependencyProperty.Register(nameof(HasDivider), typeof(bool), typeof(SettingsRow),
            new PropertyMetadata(false, (d, e) =>
                ((SettingsRow)d).DividerPart.Visibility =
                    (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

    public SettingsRow() => InitializeComponent();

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

    public object? Control
    {
        get => GetValue(ControlProperty);
        set => SetValue(ControlProperty, value);
    }

    public bool HasDivider
    {
        get => (bool)GetValue(HasDividerProperty);
        set => SetValue(HasDividerProperty, value);
    }

    // A switch, combo, or slider is its own focus target; a screen reader lands
    // on it and announces the bare control with no hint of which setting it
    // belongs to. Name it for the row. Deferred until Title is bound (and re-run
    // when Control arrives), and skipped when the caller already named the
    // control themselves -- a caller's name is more specific.
    private void ApplyControlName()
    {
        if (Control is not FrameworkElement element)
            return;
        // A name already on the element that this row did not apply is kept; a name this row
        // applied earlier is overwritten when Title changes.
        if (!_controlNameIsOurs &&
            !string.IsNullOrEmpty(AutomationProperties.GetName(element)))
            return;
        // An empty title never overwrites or sets a name, and ownership is left unchanged.
        if (Title.Length == 0)
            return;
        AutomationProperties.SetName(element, Title);
        // From here on, Title changes retitle this control until a different Control is assigned.
        _controlNameIsOurs = true;
    }
}
