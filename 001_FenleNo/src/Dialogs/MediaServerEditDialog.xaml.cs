/*
 * Edits one server's direct-stream switch and path-mapping rules, working on copies until Save.
 * While a mapping asks for a folder, the form is swapped for an inline folder browser and the
 * dialog buttons are blanked. Dismissing the browser restores the form and completes the pending
 * request with the chosen path. Save clones the server, applies the switch and rules and upserts
 * the clone into the session.
 */
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

/// Per-server settings: the direct-stream switch and its path mappings,
/// written back to the session when the primary button is pressed. The
/// folder browser for a mapping is hosted inline in place of the form.
public sealed partial class MediaServerEditDialog : ContentDialog
{
    private readonly MediaServer _server;
    private readonly MediaClientSession _session;
    private readonly string _formTitle;
    private readonly string _primaryText;
    private readonly string _closeText;
    /// <summary>
    /// Non-null only while the inline picker is showing; it also blocks a second picker from
    /// opening.
    /// </summary>
    private TaskCompletionSource<string>? _pickerResult;

    public MediaServerEditDialog(XamlRoot xamlRoot, MediaServer server, MediaClientSession session)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        _server = server;
        _session = session;
        _formTitle = server.Name;
        _primaryText = Loc.T("Common_Save");
        _closeText = Loc.T("Common_Cancel");
        Title = _formTitle;
        PrimaryButtonText = _primaryText;
        CloseButtonText = _closeText;
        DirectLabel.Text = Loc.T("Media_DirectStreamSection");
        DirectHelp.Text = Loc.T("Media_DirectStreamHelp");
        DirectWarning.Text = Loc.T("Media_DirectStreamWarning");
        DirectToggle.OnContent = Loc.T("Media_DirectStreamToggle");
        DirectToggle.OffContent = Loc.T("Media_DirectStreamToggle");
        AutomationProperties.SetName(DirectToggle, Loc.T("Media_DirectStreamToggle"));
        DirectToggle.IsOn = server.IsDirectStreamEnabled;
        // Rules are cloned so that edits in the editor leave the server's own rules unchanged
        // unless Save is pressed.
        MappingEditor.Load(server.PathMappingRules.Select(r => r.Clone()), session.Client(server));
        MappingEditor.Visibility = server.IsDirectStreamEnabled ? Visibility.Visible : Visibility.Collapsed;
        MappingEditor.PickFolderAsync = PickFolderInlineAsync;
        PrimaryButtonClick += OnSave;
    }

    private Task<string?> PickFolderInlineAsync(string initial)
    {
        // A request that arrives while a picker is already open completes at once with null.
        if (_pickerResult != null)
        {
            return Task.FromResult<string?>(null);
        }
        var title = Loc.T("Media_MappingBrowse");
        var picker = new FolderPickerDialog(XamlRoot, title, initial, FolderPickerMode.Cloud,
            false, null, false, false, false, null, null);
        var content = picker.DetachForHosting(OnInlinePickerDismissed);
        content.Height = 500;
        // NaN means automatic width, so the picker stretches to the dialog's width instead of a
        // fixed size.
        content.Width = double.NaN;
        content.HorizontalAlignment = HorizontalAlignment.Stretch;
        _pickerResult = new TaskCompletionSource<string>();
        PickerHost.Child = content;
        FormRoot.Visibility = Visibility.Collapsed;
        PickerHost.Visibility = Visibility.Visible;
        Title = title;
        // A ContentDialog hides buttons whose text is empty, so the picker's own controls are the
        // only way out.
        PrimaryButtonText = "";
        CloseButtonText = "";
        picker.BeginHosted();
        return _pickerResult.Task!;
    }

    private void OnInlinePickerDismissed(string path)
    {
        PickerHost.Child = null;
        PickerHost.Visibility = Visibility.Collapsed;
        FormRoot.Visibility = Visibility.Visible;
        Title = _formTitle;
        PrimaryButtonText = _primaryText;
        CloseButtonText = _closeText;
        // The field is cleared before the result is set, so a continuation that opens another
        // picker is not refused by the guard.
        var pending = _pickerResult;
        _pickerResult = null;
        pending?.TrySetResult(path);
    }

    private void DirectToggle_Toggled(object sender, RoutedEventArgs e)
    {
        // Hiding the editor does not clear its rules, and Save stores them even when the switch is
        // off.
        MappingEditor.Visibility = DirectToggle.IsOn ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnSave(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The clone keeps _server untouched; the session receives the modified copy.
        var updated = _server.Clone();
        updated.DirectStreamEnabled = DirectToggle.IsOn;
        var rules = MappingEditor.Rules;
        // An empty rule list is saved as null rather than as an empty list.
        updated.PathMappings = rules.Count > 0 ? rules : null;
        _session.Upsert(updated, null);
    }
}
