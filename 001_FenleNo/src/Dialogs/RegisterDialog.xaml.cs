/*
 * Collects an e-mail address and a password entered twice, and registers the account through the
 * gRPC service when the primary button is pressed. Validate gives live feedback and enables the
 * button. OnRegister repeats the checks, then calls the server while a deferral holds the dialog
 * open. On success it fills in Email and SuccessMessage and lets the dialog close; on failure the
 * dialog stays open with the error shown.
 */
using System;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs
{
    public sealed partial class RegisterDialog : ContentDialog
    {
        private readonly GrpcClientService _grpc;

        /// <summary>
        /// Set only after a successful registration; otherwise both stay empty.
        /// </summary>
        public string Email { get; private set; } = "";
        public string SuccessMessage { get; private set; } = "";

        public RegisterDialog(XamlRoot xamlRoot, string email = "")
        {
            InitializeComponent();

            XamlRoot = xamlRoot;
            RequestedTheme = ThemeService.Effective;
            _grpc = App.Services.GetRequiredService<GrpcClientService>();

            Title = Loc.T("Login_Register_Title");
            PrimaryButtonText = Loc.T("Login_CreateAccount");
            CloseButtonText = Loc.T("Common_Cancel");

            EmailBox.Text = email;

            PrimaryButtonClick += OnRegister;
            Opened += (_, _) => EmailBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// True only when the trimmed e-mail is non-empty, the password has at least 6 characters
        /// and both boxes match; "abcdef"/"abcdef" passes, while "abcde"/"abcde" fails on length.
        /// </summary>
        private bool IsValid =>
            EmailBox.Text.Trim().Length > 0
            && PasswordField.Password.Length >= MinimumPasswordLength
            && PasswordField.Password == ConfirmField.Password;

        private const int MinimumPasswordLength = 6;

        private void Validate(object sender, RoutedEventArgs e)
        {
            string password = PasswordField.Password;
            string confirm = ConfirmField.Password;

            // A mismatch is reported only once the confirm box has text, and it takes priority
            // over the length message; the too-short error waits until the password box is
            // non-empty, so an untouched form shows no error.
            if (confirm.Length > 0 && password != confirm)
                ShowError(Loc.T("Login_Error_PasswordsMismatch"));
            else if (password.Length > 0 && password.Length < MinimumPasswordLength)
                ShowError(Loc.T("Login_Error_PasswordTooShort"));
            else
                ErrorText.Visibility = Visibility.Collapsed;

            // The button state comes from IsValid, not from which message is shown, so an empty
            // form keeps the button disabled even though no error is visible.
            IsPrimaryButtonEnabled = IsValid;
        }

        private async void OnRegister(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            string email = EmailBox.Text.Trim();
            string password = PasswordField.Password;
            string confirm = ConfirmField.Password;

            // Each failed check sets Cancel so the dialog stays open; two empty passwords match
            // and pass the length check, so the missing-fields check below catches them.
            if (password != confirm)
            {
                args.Cancel = true;
                ShowError(Loc.T("Login_Error_PasswordsMismatch"));
                return;
            }

            if (password.Length > 0 && password.Length < MinimumPasswordLength)
            {
                args.Cancel = true;
                ShowError(Loc.T("Login_Error_PasswordTooShort"));
                return;
            }

            if (email.Length == 0 || password.Length == 0)
            {
                args.Cancel = true;
                ShowError(Loc.T("Login_Error_MissingFields"));
                return;
            }

            // The deferral makes the dialog wait for the awaited call before acting on Cancel,
            // which starts as true so the dialog stays open unless a success sets it back to
            // false.
            ContentDialogButtonClickDeferral deferral = args.GetDeferral();
            args.Cancel = true;
            SetBusy(true);

            try
            {
                (bool success, string message) = await _grpc.RegisterAsync(email, password);
                if (success)
                {
                    Email = email;
                    SuccessMessage = Loc.T("Login_Register_Success");
                    args.Cancel = false; // close
                }
                else
                {
                    // A blank server message falls back to the generic request-failed text inside
                    // ShowError.
                    ShowError(message);
                }
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                ShowError(Loc.T("Login_RequestFailed"));
            }
            finally
            {
                SetBusy(false);
                // Completing the deferral applies the final Cancel value; it runs after SetBusy,
                // so the controls are re-enabled either way, and a failure to complete is only
                // logged.
                try { deferral.Complete(); } catch (Exception ex) { App.LogException(ex); }
            }
        }

        private void ShowError(string message)
        {
            ErrorText.Text = string.IsNullOrEmpty(message) ? Loc.T("Login_RequestFailed") : message;
            ErrorText.Visibility = Visibility.Visible;
        }

        private void SetBusy(bool busy)
        {
            BusyRing.IsActive = busy;
            BusyRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;

            // After a failed attempt the button comes back only if the form is still valid.
            IsPrimaryButtonEnabled = !busy && IsValid;
            EmailBox.IsEnabled = !busy;
            PasswordField.IsEnabled = !busy;
            ConfirmField.IsEnabled = !busy;

            // Starting a request clears any earlier error; ending one leaves a new error visible.
            if (busy)
                ErrorText.Visibility = Visibility.Collapsed;
        }
    }
}
