using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

/// <summary>
/// Dialog to create a new folder. Name validation is evaluated inline
/// (the cloud's policies are NOT checked).
/// </summary>
public sealed partial class NewFolderDialog : ContentDialog
{
    /// <summary>Folder name typed by the user.</summary>
    public string Result { get; private set; }

    /// <param name="xamlRoot">Window XamlRoot.</param>
    /// <param name="parentPath">Parent folder path (informational).</param>
    public NewFolderDialog(XamlRoot xamlRoot, string parentPath = "")
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        Title = Loc.T("Files_NewFolder");
        PrimaryButtonText = Loc.T("Common_Create");
        CloseButtonText = Loc.T("Common_Cancel");

        if (!string.IsNullOrEmpty(parentPath))
        {
            AutomationProperties.SetHelpText(NameBox, parentPath);
        }

        Opened += (_, _) => NameBox.Focus(FocusState.Programmatic);
        // Result stays null when the dialog is cancelled; it is set only when the primary button
        // is clicked.
        PrimaryButtonClick += (_, _) => Result = NameBox.Text;
    }

    private void OnNameChanged(object sender, TextChangedEventArgs e)
    {
        var name = NameBox.Text;
        var problem = FileNameValidator.Problem(name);
        ErrorText.Text = problem is null ? "" : Loc.T(problem);
        ErrorText.Visibility = problem is null ? Visibility.Collapsed : Visibility.Visible;
        // Empty text gives no problem but must still block Create, so the length check is needed
        // alongside the validator.
        IsPrimaryButtonEnabled = name.Length > 0 && problem is null;
    }
}

/// <summary>
/// Client-side validation of cloud names (only /\:*?"&lt;&gt;| are invalid,
/// plus names starting or ending with a space or a dot). It does NOT
/// evaluate per-cloud policies.
/// </summary>
internal static class FileNameValidator
{
    private static readonly char[] Invalid = new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' };

    /// <summary>null if valid, otherwise an i18n key with the reason.</summary>
    internal static string? Problem(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null; // empty: the button is disabled, but no error shown
        }
        // Forbidden characters take precedence: a name with both a bad character and a bad edge
        // reports only the character error.
        if (name.IndexOfAny(Invalid) >= 0)
        {
            return "Files_NameInvalidChars";
        }
        // Only the first and last characters are checked, so " a b " fails and "a b" passes; a
        // one-character name like "." fails on both ends.
        if (name[0] is ' ' or '.' || name[^1] is ' ' or '.')
        {
            return "Files_NameInvalidEdges";
        }
        return null;
    }

    /// <summary>
    /// Same rule as the dialog's button state: empty is never valid even though Problem returns
    /// null for it.
    /// </summary>
    internal static bool IsValid(string name) => name.Length > 0 && Problem(name) is null;
}
