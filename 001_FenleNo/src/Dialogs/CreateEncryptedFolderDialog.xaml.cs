using FenleNo.Core.Services;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;

namespace FenleNo.Dialogs;

/// <summary>
/// Dialog to create an **empty encrypted folder** from scratch: name + folder password
/// (+ the "remember" switch, default off). The key derivation and the creation happen in
/// the caller; here only data collection with validation (name non-empty + password ==
/// confirmation).
/// </summary>
public sealed partial class CreateEncryptedFolderDialog : ContentDialog
{
    public CreateEncryptedFolderDialog(XamlRoot xamlRoot, string parentPath)
    {
        InitializeComponent();

        XamlRoot = xamlRoot;
        // Theme follows the app, never the OS.
        RequestedTheme = Core.Services.ThemeService.Effective;
        ParentPath = parentPath;

        Title = Loc.T("Files_NewEncryptedFolder");
        PrimaryButtonText = Loc.T("Common_Create");
        CloseButtonText = Loc.T("Common_Cancel");

        // Captured only on the primary click; the wrapped key is always "" because this dialog
        // creates a new folder.
        PrimaryButtonClick += (_, _) =>
            Result = (NameBox.Text, PasswordField.Password, "", SavePasswordSwitch.IsOn);
        Opened += (_, _) => NameBox.Focus(FocusState.Programmatic);
    }

    /// <summary>Path of the folder where it gets created.</summary>
    public string ParentPath { get; }

    /// <summary>(folderName, folderPassword, wrappedKey: "" on create, rememberPassword).</summary>
    public (string Name, string Password, string WrappedKey, bool RememberPassword) Result { get; private set; }

    private void Validate(object sender, RoutedEventArgs e)
    {
        var pwd = PasswordField.Password;
        var confirm = ConfirmField.Password;
        // An empty password never counts as matching, even when the confirmation is empty too.
        var match = pwd.Length > 0 && pwd == confirm;
        // The mismatch text waits until both fields have content, so it does not appear while the
        // user is still typing the first one.
        MismatchText.Visibility = pwd.Length > 0 && confirm.Length > 0 && !match
            ? Visibility.Visible : Visibility.Collapsed;
        // The name is checked without trimming, so a name of only spaces still enables Create.
        IsPrimaryButtonEnabled = NameBox.Text.Length > 0 && match;
    }
}
