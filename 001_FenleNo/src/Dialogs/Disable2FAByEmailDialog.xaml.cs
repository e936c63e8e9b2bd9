/*
 * Turns off two-factor sign-in through an emailed code, in two steps inside one dialog. The first
 * press of the primary button sends a code to the entered address; on success the dialog swaps
 * panels, and the same button then submits the code with the account password. The click handler
 * cancels closing and holds a deferral while each service call runs, so the dialog closes only
 * after a successful disable. Email and SuccessMessage are filled at that moment for the caller to
 * read. The _step field decides both the visible panel and which inputs enable the button.
 */
using System;
using System.Threading.Tasks;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

public sealed partial class Disable2FAByEmailDialog : ContentDialog
{
    private enum Step { Email, Confirm }

    private readonly GrpcClientService _grpc;
    private Step _step = Step.Email;

    public string Email { get; private set; } = "";
    public string SuccessMessage { get; private set; } = "";

    public Disable2FAByEmailDialog(XamlRoot xamlRoot, string email = "")
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        _grpc = App.Services.GetRequiredService<GrpcClientService>();

        Title               = Loc.T("Login_Disable2FA_Title");
        PrimaryButtonText   = Loc.T("Login_Disable2FA_SendCode");
        CloseButtonText     = Loc.T("Common_Cancel");

        EmailBox.Text = email;
        // With an empty or whitespace-only starting email, the button starts disabled.
        IsPrimaryButtonEnabled = IsStepValid;
        PrimaryButtonClick += OnPrimary;
        Opened += (_, _) => EmailBox.Focus(FocusState.Programmatic);
    }

    private bool IsStepValid => _step switch
    {
        Step.Email   => EmailBox.Text.Trim().Length > 0,
        Step.Confirm => CodeBox.Text.Trim().Length > 0 && PasswordField.Password.Length > 0,
        _            => false,
    };

    private void Validate(object sender, RoutedEventArgs e) => IsPrimaryButtonEnabled = IsStepValid;

    private async void OnPrimary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Closing is cancelled up front; only a successful disable sets Cancel back to false.
        args.Cancel = true;

        if (_step == Step.Email)
            await SendCodeAsync(args);
        else
            await DisableAsync(args);
    }

    private async Task SendCodeAsync(ContentDialogButtonClickEventArgs args)
    {
        var email = EmailBox.Text.Trim();
        // Repeats the IsStepValid check so blank input shows an error instead of calling the
        // service.
        if (email.Length == 0) { ShowError(Loc.T("Login_Error_MissingEmail")); return; }

        // The deferral makes the dialog wait for this click's outcome, so Cancel is read only
        // after the reply.
        var deferral = args.GetDeferral();
        SetBusy(true);
        try
        {
            (bool ok, string error) = await _grpc.SendDisable2FAEmailAsync(email);
            if (ok)
                GoToConfirmStep();
            else
                ShowError(error);
        }
        finally
        {
            SetBusy(false);
            // Errors from completing the deferral are logged so they do not escape the async void
            // handler.
            try { deferral.Complete(); } catch (Exception ex) { App.LogException(ex); }
        }
    }

    private void GoToConfirmStep()
    {
        _step = Step.Confirm;
        EmailStep.Visibility   = Visibility.Collapsed;
        ConfirmStep.Visibility = Visibility.Visible;
        PrimaryButtonText      = Loc.T("Login_Disable2FA_Disable");
        ErrorText.Visibility   = Visibility.Collapsed;
        CodeBox.Focus(FocusState.Programmatic);
    }

    private async Task DisableAsync(ContentDialogButtonClickEventArgs args)
    {
        string code     = CodeBox.Text.Trim();
        string password = PasswordField.Password;

        if (code.Length == 0)     { ShowError(Loc.T("Login_Error_MissingDisable2FACode")); return; }
        if (password.Length == 0) { ShowError(Loc.T("Login_Error_MissingPassword"));       return; }

        var deferral = args.GetDeferral();
        SetBusy(true);
        try
        {
            (bool ok, string error) = await _grpc.Disable2FAByEmailAsync(code, password);
            if (ok)
            {
                // The email box is collapsed during the confirm step, so this is the address the
                // code was sent to.
                Email          = EmailBox.Text.Trim();
                SuccessMessage = Loc.T("Login_Disable2FA_Success");
                args.Cancel    = false;
            }
            else
            {
                ShowError(error);
            }
        }
        finally
        {
            SetBusy(false);
            try { deferral.Complete(); } catch (Exception ex) { App.LogException(ex); }
        }
    }

    private void ShowError(string message)
    {
        // A null or empty error from the service falls back to a generic failure message.
        ErrorText.Text       = string.IsNullOrEmpty(message) ? Loc.T("Login_RequestFailed") : message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void SetBusy(bool busy)
    {
        BusyRing.IsActive    = busy;
        BusyRing.Visibility  = busy ? Visibility.Visible : Visibility.Collapsed;
        // After a call, the button re-enables only if the current step is filled in. For example,
        // right after moving to the confirm step with an empty code box, it stays disabled.
        IsPrimaryButtonEnabled = !busy && IsStepValid;
        EmailBox.IsEnabled     = !busy;
        CodeBox.IsEnabled      = !busy;
        PasswordField.IsEnabled = !busy;
        if (busy) ErrorText.Visibility = Visibility.Collapsed;
    }
}
