/*
 * Builds a credential-change dialog whose fields depend on the constructor arguments: an optional
 * text field, the current-password box, a new-password pair and a TOTP box, followed by an error
 * bar. Fields that are not requested stay null, and both the public properties and Validate check
 * for null so they only consider fields that exist. Clicking the primary button runs Validate. The
 * first failing rule keeps the dialog open and shows its localized message. Otherwise the dialog
 * closes and the caller reads Password, NewValue and TotpCode.
 */
using FenleNo.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

/// <summary>
/// Dialog zum Ändern von Passwort oder Anzeigenamen. Pro Änderung wird das aktuelle
/// Passwort verlangt (Sicherheit) sowie – sofern aktiv – der TOTP-Code (Two-Factor).
/// </summary>
public sealed class AccountCredentialDialog : ContentDialog
{
    /// <summary>
    /// Each input field is created only when its constructor flag or label asks for it, and is null
    /// otherwise.
    /// </summary>
    private readonly PasswordBox _password;
    private readonly PasswordBox _newValue;
    private readonly PasswordBox _confirmValue;
    private readonly TextBox _newText;
    private readonly TextBox _totp;
    /// <summary>
    /// The error bar stays hidden until Show opens it; with IsClosable false the user cannot
    /// dismiss it, and a later call only replaces its message.
    /// </summary>
    private readonly InfoBar _error = new()
    { Severity = InfoBarSeverity.Error, IsOpen = false, IsClosable = false, Margin = new Thickness(0, 4, 0, 0) };

    public string Password => _password?.Password ?? "";
    /// <summary>
    /// When the text field exists, its trimmed text is returned even if the new-password pair also
    /// exists; otherwise the new password comes back untrimmed, and with neither field the result
    /// is an empty string.
    /// </summary>
    public string NewValue => _newText?.Text.Trim() ?? _newValue?.Password ?? "";
    /// <summary>
    /// Empty when no TOTP field was requested.
    /// </summary>
    public string TotpCode => _totp?.Text.Trim() ?? "";

    /// <param name="title">Dialogtitel.</param>
    /// <param name="message">Erläuternder Text.</param>
    /// <param name="needsTotp">Wenn true, wird ein Feld für den aktuellen TOTP-Code angezeigt.</param>
    /// <param name="newSecret">Wenn true, werden zwei Eingabefelder für das neue Passwort angezeigt.</param>
    /// <param name="newTextLabel">Wenn gesetzt, wird ein einzeiliges Textfeld (z. B. für den Anzeigenamen) angezeigt.</param>
    /// <param name="needsPassword">Wenn false, wird das Passwortfeld ausgeblendet (der neue Wert selbst wird gegengeprüft).</param>
    public AccountCredentialDialog(string title, string message, bool needsTotp,
        bool newSecret = false, string newTextLabel = null, bool needsPassword = true, string confirmText = null)
    {
        Title = title;
        // A caller-supplied confirmText replaces the default localized button label.
        PrimaryButtonText = confirmText ?? Loc.T("Common_Confirm");
        CloseButtonText = Loc.T("Common_Cancel");
        DefaultButton = ContentDialogButton.Primary;
        var panel = new StackPanel { Spacing = 10, MinWidth = 340 };
        if (!string.IsNullOrEmpty(message))
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Opacity = 0.8 });

        if (newTextLabel != null)
        {
            _newText = new TextBox { Header = newTextLabel };
            AutomationProperties.SetName(_newText, newTextLabel);
            panel.Children.Add(_newText);
        }

        if (needsPassword)
        {
            _password = new PasswordBox { Header = Loc.T("Account_CurrentPassword") };
            // The header doubles as the accessible name; a missing header gives an empty name.
            AutomationProperties.SetName(_password, _password.Header?.ToString() ?? "");
            panel.Children.Add(_password);
        }

        if (newSecret)
        {
            _newValue = new PasswordBox { Header = Loc.T("Account_NewPassword") };
            _confirmValue = new PasswordBox { Header = Loc.T("Account_ConfirmPassword") };
            AutomationProperties.SetName(_newValue, _newValue.Header?.ToString() ?? "");
            AutomationProperties.SetName(_confirmValue, _confirmValue.Header?.ToString() ?? "");
            panel.Children.Add(_newValue);
            panel.Children.Add(_confirmValue);
        }

        if (needsTotp)
        {
            // MaxLength 8 limits what can be typed; Validate only adds a check that the trimmed
            // code is not empty.
            _totp = new TextBox { Header = Loc.T("Security_2FA_Code"), MaxLength = 8 };
            AutomationProperties.SetName(_totp, _totp.Header?.ToString() ?? "");
            panel.Children.Add(_totp);
        }

        panel.Children.Add(_error);
        Content = panel;

        // Leaving Cancel unset lets the dialog close with the primary result; setting it keeps the
        // dialog open so the user can correct the input.
        PrimaryButtonClick += (_, args) =>
        {
            var problem = Validate();
            if (problem == null) return;
            args.Cancel = true;
            Show(problem);
        };
    }

    /// <summary>
    /// Public, so code outside the dialog can also put a message into the error bar.
    /// </summary>
    public void Show(string problem)
    {
        _error.Message = problem;
        _error.IsOpen = true;
    }

    /// <summary>
    /// Checks run in a fixed order and only the first failure is reported, e.g. an empty current
    /// password together with a mismatched new pair reports only the missing password; null means
    /// every present field passed.
    /// </summary>
    private string Validate()
    {
        if (_password != null && _password.Password.Length == 0)
            return Loc.T("Account_Error_PasswordRequired");
        if (_newText != null && _newText.Text.Trim().Length == 0)
            return Loc.T("Account_Error_ValueRequired");
        if (_newValue != null)
        {
            // Length is counted in characters: five characters fail, six pass.
            if (_newValue.Password.Length < 6)
                return Loc.T("Account_Error_PasswordTooShort");
            if (_newValue.Password != _confirmValue?.Password)
                return Loc.T("Account_Error_PasswordMismatch");
        }

        if (_totp != null && _totp.Text.Trim().Length == 0)
            return Loc.T("Account_Error_CodeRequired");
        return null;
    }
}
