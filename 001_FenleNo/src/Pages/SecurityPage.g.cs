#pragma warning disable 1591

namespace FenleNo.Pages
{
    /// <summary>
    /// SecurityPage
    /// </summary>
    public sealed partial class SecurityPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// SecurityPage
        /// </summary>
        private readonly FenleNo.Core.Services.GrpcClientService _grpc =
            Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<FenleNo.Core.Services.GrpcClientService>(App.Services);

        public SecurityPage()
        {
            this.InitializeComponent();
        }

        protected override async void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            SessionsList.ItemsSource = await _grpc.GetSessionsAsync();
            // An account with two-step verification changes its password with a current code.
            TotpBox.Visibility = await _grpc.Check2FAStatusAsync() == true
                ? global::Microsoft.UI.Xaml.Visibility.Visible
                : global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        private global::Microsoft.UI.Xaml.Controls.ContentDialog Message(string title, string content) => new()
        {
            Title = title,
            Content = content,
            CloseButtonText = "OK",
            XamlRoot = this.XamlRoot,
            RequestedTheme = FenleNo.Core.Services.ThemeService.Effective
        };

        private async void Setup2FA_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            var pwdBox = new global::Microsoft.UI.Xaml.Controls.PasswordBox
            {
                Header = "Current Password (required to enable 2FA)"
            };
            global::Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(pwdBox, "Password for 2FA setup");
            var passwordDialog = new global::Microsoft.UI.Xaml.Controls.ContentDialog
            {
                Title = "Setup Two-Factor Authentication",
                PrimaryButtonText = "Continue",
                CloseButtonText = "Cancel",
                DefaultButton = global::Microsoft.UI.Xaml.Controls.ContentDialogButton.Primary,
                XamlRoot = this.XamlRoot,
                RequestedTheme = FenleNo.Core.Services.ThemeService.Effective,
                Content = pwdBox
            };
            if (await passwordDialog.ShowAsync() != global::Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary)
            {
                return;
            }
            var setup = await _grpc.Setup2FAAsync(pwdBox.Password);
            if (!setup.Success)
            {
                await Message("Setup Two-Factor Authentication", setup.ErrorMessage).ShowAsync();
                return;
            }
            // The setup dialog shows the QR code and turns 2FA on once a code from the app checks
            // out; the recovery codes it returns are shown once.
            var setupDialog = new FenleNo.Dialogs.TwoFactorSetupDialog(_grpc, setup.QrCode, setup.ManualEntryKey)
            {
                XamlRoot = this.XamlRoot,
                RequestedTheme = FenleNo.Core.Services.ThemeService.Effective
            };
            if (await setupDialog.ShowAsync() == global::Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary
                && setupDialog.RecoveryCodes.Count > 0)
            {
                await Message("Recovery codes", string.Join(global::System.Environment.NewLine, setupDialog.RecoveryCodes)).ShowAsync();
            }
        }

        private async void ChangePassword_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(CurrentPasswordBox.Password) || string.IsNullOrWhiteSpace(NewPasswordBox.Password))
            {
                var warn = new global::Microsoft.UI.Xaml.Controls.ContentDialog
                {
                    Title = "Validation",
                    Content = "Please fill in all password fields.",
                    CloseButtonText = "OK",
                    XamlRoot = this.XamlRoot,
                    RequestedTheme = FenleNo.Core.Services.ThemeService.Effective
                };
                await warn.ShowAsync();
                return;
            }
            if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
            {
                var warn = new global::Microsoft.UI.Xaml.Controls.ContentDialog
                {
                    Title = "Validation",
                    Content = "New passwords do not match.",
                    CloseButtonText = "OK",
                    XamlRoot = this.XamlRoot,
                    RequestedTheme = FenleNo.Core.Services.ThemeService.Effective
                };
                await warn.ShowAsync();
                return;
            }
            var (ok, error) = await _grpc.ChangePasswordAsync(CurrentPasswordBox.Password, NewPasswordBox.Password, TotpBox.Text.Trim());
            if (ok)
            {
                CurrentPasswordBox.Password = NewPasswordBox.Password = ConfirmPasswordBox.Password = "";
                TotpBox.Text = "";
            }
            await Message("Change Password", ok ? "Password changed successfully." : error).ShowAsync();
        }
    }
}

#pragma warning restore 1591
