/*
 * Collects a new e-mail address and a new password, each typed twice, plus a cloud-sync checkbox
 * that starts checked. Every control is created in the constructor, so the properties never read a
 * null field. The primary button runs Validate and keeps the dialog open with the first failing
 * message. On success the caller reads NewEmail, NewPassword and SyncWithCloud.
 */
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

/// <summary>
/// Dialog zum Ändern von E-Mail und Passwort am vertrauenswürdigen Gerät.
/// Optional kann die Änderung mit dem Cloud-Konto synchronisiert werden.
/// </summary>
public sealed class TrustedDeviceEmailPasswordDialog : ContentDialog
{
    private readonly TextBox _email;
    private readonly TextBox _confirmEmail;
    private readonly PasswordBox _password;
    private readonly PasswordBox _confirmPassword;
    private readonly CheckBox _syncWithCloud;
    private readonly InfoBar _error;

    /// <summary>
    /// Trimmed, so surrounding spaces are ignored both in validation and in the returned value; the
    /// password, by contrast, is returned exactly as typed.
    /// </summary>
    public string NewEmail => _email.Text.Trim();
    public string NewPassword => _password.Password;
    /// <summary>
    /// IsChecked is nullable; only an explicit true counts, so an indeterminate state reads as
    /// false.
    /// </summary>
    public bool SyncWithCloud => _syncWithCloud.IsChecked == true;

    public TrustedDeviceEmailPasswordDialog()
    {
        _email = new TextBox { Header = Loc.T("Account_NewEmail") };
        _confirmEmail = new TextBox { Header = Loc.T("Account_ConfirmNewEmail") };
        _password = new PasswordBox { Header = Loc.T("Account_NewPassword") };
        _confirmPassword = new PasswordBox { Header = Loc.T("Account_ConfirmPassword") };
        _syncWithCloud = new CheckBox { Content = Loc.T("Account_SyncWithCloud"), IsChecked = true };
        _error = new InfoBar
        { Severity = InfoBarSeverity.Error, IsOpen = false, IsClosable = false, Margin = new Thickness(0, 4, 0, 0) };

        Title = Loc.T("Account_ChangeEmailAndPassword");
        PrimaryButtonText = Loc.T("Account_ChangeEmailAndPassword");
        CloseButtonText = Loc.T("Common_Cancel");
        DefaultButton = ContentDialogButton.Primary;
        AutomationProperties.SetName(_email, Loc.T("Account_NewEmail"));
        AutomationProperties.SetName(_confirmEmail, Loc.T("Account_ConfirmNewEmail"));
        AutomationProperties.SetName(_password, Loc.T("Account_NewPassword"));
        AutomationProperties.SetName(_confirmPassword, Loc.T("Account_ConfirmPassword"));

        var panel = new StackPanel { Spacing = 10, MinWidth = 340 };
        panel.Children.Add(_email);
        panel.Children.Add(_confirmEmail);
        panel.Children.Add(_password);
        panel.Children.Add(_confirmPassword);
        panel.Children.Add(_syncWithCloud);
        panel.Children.Add(_error);
        Content = panel;

        // Setting Cancel keeps the dialog open with the message shown; a null result lets it close
        // normally.
        PrimaryButtonClick += (_, args) =>
        {
            var problem = Validate();
            if (problem == null) return;
            args.Cancel = true;
            Show(problem);
        };
    }

    public void Show(string problem)
    {
        _error.Message = problem;
        _error.IsOpen = true;
    }

    private string Validate()
    {
        // Only a non-empty value containing an '@' is accepted; no further format check is made,
        // so "a@" passes.
        if (NewEmail.Length == 0 || !NewEmail.Contains('@'))
            return Loc.T("Account_Error_EmailInvalid");
        // Both sides are trimmed before comparing, so trailing spaces in the confirmation alone do
        // not cause a mismatch.
        if (NewEmail != _confirmEmail.Text.Trim())
            return Loc.T("Account_Error_EmailMismatch");
        // At least six characters; the confirmation is compared only after the length check
        // passes.
        if (_password.Password.Length < 6)
            return Loc.T("Account_Error_PasswordTooShort");
        if (_password.Password != _confirmPassword.Password)
            return Loc.T("Account_Error_PasswordMismatch");
        return null;
    }
}
