/*
 * A ContentDialog that resets a forgotten password in two steps: it sends the entered email
 * through the gRPC client service, and on success switches to a step that takes a reset code and a
 * new password. The primary button handler always cancels the default close and dispatches on
 * _step. Only a successful reset clears that cancel, so every failure keeps the dialog open. While
 * a request runs, a deferral holds the click and SetBusy locks the inputs. After closing, callers
 * can read SuccessMessage.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using FenleNo.Core.Services;
using Windows.Foundation;
using Windows.UI.ViewManagement.Core;

namespace FenleNo.Dialogs;

/// <summary>
/// Dialog for resetting a forgotten account password
/// Two-step process: email verification -> reset account
/// </summary>
public sealed partial class ForgotPasswordDialog : ContentDialog
{
    /// <summary>
    /// Shared by IsStepValid, Validate and ResetAccountAsync, so the live hint, button state and
    /// submit check all agree.
    /// </summary>
    private const int MinimumPasswordLength = 6;
    private readonly GrpcClientService _grpc;
    /// <summary>
    /// Starts at Email; only GoToResetStep changes it, and nothing moves it back.
    /// </summary>
    private Step _step = Step.Email;

    private enum Step
    {
        Email,
        Reset
    }

    public string SuccessMessage { get; private set; } = "";

    public ForgotPasswordDialog(XamlRoot xamlRoot, string email = "")
    {
        InitializeComponent();

        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        _grpc = App.Services.GetRequiredService<GrpcClientService>();

        Title = Loc.T("Login_Reset_Title");
        PrimaryButtonText = Loc.T("Login_Reset_SendEmail");
        CloseButtonText = Loc.T("Common_Cancel");

        EmailBox.Text = email;
        // Evaluated once here, so an empty prefilled email leaves the button disabled until
        // Validate runs again.
        IsPrimaryButtonEnabled = IsStepValid;

        PrimaryButtonClick += OnPrimary;

        // Focus waits for Opened so it lands once the dialog is showing.
        Opened += (_, _) => EmailBox.Focus(FocusState.Programmatic);
    }

    // ---------- Validation ----------

    private bool IsStepValid => _step switch
    {
        Step.Email => EmailBox.Text.Trim().Length > 0,
        Step.Reset => CodeBox.Text.Trim().Length > 0
                      && NewPasswordField.Password.Length >= MinimumPasswordLength
                      && NewPasswordField.Password == ConfirmNewPasswordField.Password,
        _ => false,
    };

    /// <summary>
    /// On the reset step, a mismatch is shown only once the confirmation has text, and a length
    /// error only once something is typed. Mismatch wins: new "abc" with empty confirm shows too
    /// short, with confirm "abd" shows mismatch.
    /// </summary>
    private void Validate(object sender, RoutedEventArgs e)
    {
        if (_step == Step.Reset)
        {
            var newPwd = NewPasswordField.Password;
            var confirm = ConfirmNewPasswordField.Password;

            if (confirm.Length > 0 && newPwd != confirm)
                ShowError(Loc.T("Login_Error_PasswordsMismatch"));
            else if (newPwd.Length > 0 && newPwd.Length < MinimumPasswordLength)
                ShowError(Loc.T("Login_Error_PasswordTooShort"));
            else
                ErrorText.Visibility = Visibility.Collapsed;
        }

        IsPrimaryButtonEnabled = IsStepValid;
    }

    private async void OnPrimary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Set before any await, because this async void handler returns to the dialog at its first
        // await and the dialog reads Cancel then.
        args.Cancel = true;

        if (_step == Step.Email)
            await SendResetEmailAsync(args);
        else
            await ResetAccountAsync(args);
    }

    // ---------- Email ----------

    private async Task SendResetEmailAsync(ContentDialogButtonClickEventArgs args)
    {
        var email = EmailBox.Text.Trim();
        if (email.Length == 0)
        {
            ShowError(Loc.T("Login_Error_MissingEmail"));
            return;
        }

        // Taken only after the local check, so an empty email returns with Cancel still true and
        // no deferral to complete.
        var deferral = args.GetDeferral();
        SetBusy(true);

        try
        {
            var (success, error) = await _grpc.SendResetAccountEmailAsync(email);

            if (success)
            {
                // Cancel stays true here, so the dialog remains open and moves on to the reset
                // step.
                GoToResetStep();
            }
            else
            {
                ShowError(error);
            }
        }
        finally
        {
            // Re-evaluates IsStepValid, so right after GoToResetStep the button stays disabled
            // until a code and matching passwords are entered.
            SetBusy(false);
            // A failure to complete is logged rather than thrown, since nothing above this async
            // void chain can catch it.
            try
            { 
                deferral.Complete(); 
            }
            catch (Exception ex)
            { 
                App.LogException(ex); 
            }
        }
    }

    private void GoToResetStep()
    {
        _step = Step.Reset;
        EmailStep.Visibility = Visibility.Collapsed;
        ResetStep.Visibility = Visibility.Visible;
        PrimaryButtonText = Loc.T("Login_Reset_ResetAccount");
        ErrorText.Visibility = Visibility.Collapsed;

        CodeBox.Focus(FocusState.Programmatic);
    }

    // ---------- Reset ----------

    private async Task ResetAccountAsync(ContentDialogButtonClickEventArgs args)
    {
        var code = CodeBox.Text.Trim();
        var newPassword = NewPasswordField.Password;

        // Checked in order: code, empty password, mismatch, then length, so only the first problem
        // found is shown.
        if (code.Length == 0)
        {
            ShowError(Loc.T("Login_Error_MissingResetCode"));
            return;
        }
        if (newPassword.Length == 0)
        {
            ShowError(Loc.T("Login_Error_MissingNewPassword"));
            return;
        }
        if (newPassword != ConfirmNewPasswordField.Password)
        {
            ShowError(Loc.T("Login_Error_PasswordsMismatch"));
            return;
        }
        if (newPassword.Length < MinimumPasswordLength)
        {
            ShowError(Loc.T("Login_Error_PasswordTooShort"));
            return;
        }

        var deferral = args.GetDeferral();
        SetBusy(true);

        try
        {
            var (success, error) = await _grpc.ResetAccountAsync(code, newPassword);

            if (success)
            {
                SuccessMessage = Loc.T("Login_Reset_Success");
                // Cleared before the deferral completes, which lets the dialog close through the
                // primary button.
                args.Cancel = false;
            }
            else
            {
                ShowError(error);
            }
        }
        finally
        {
            SetBusy(false);
            try 
            { 
                deferral.Complete(); 
            }
            catch (Exception ex)
            { 
                App.LogException(ex); 
            }
        }
    }

    // ---------- UI helpers ----------

    private void ShowError(string message)
    {
        // A null or empty service error falls back to the generic failure text.
        ErrorText.Text = string.IsNullOrEmpty(message) ? Loc.T("Login_RequestFailed") : message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void SetBusy(bool busy)
    {
        BusyRing.IsActive = busy;
        BusyRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        IsPrimaryButtonEnabled = !busy && IsStepValid;
        EmailBox.IsEnabled = !busy;
        CodeBox.IsEnabled = !busy;
        NewPasswordField.IsEnabled = !busy;
        ConfirmNewPasswordField.IsEnabled = !busy;
        // Errors are hidden only when work starts, so an error shown inside the try stays visible
        // after SetBusy(false).
        if (busy)
            ErrorText.Visibility = Visibility.Collapsed;
    }
}
