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
        public SecurityPage()
        {
            this.InitializeComponent();
        }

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
            await passwordDialog.ShowAsync();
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
            var dialog = new global::Microsoft.UI.Xaml.Controls.ContentDialog
            {
                Title = "Change Password",
                Content = "Password changed successfully.",
                CloseButtonText = "OK",
                XamlRoot = this.XamlRoot,
                RequestedTheme = FenleNo.Core.Services.ThemeService.Effective
            };
            await dialog.ShowAsync();
        }
    }
}

#pragma warning restore 1591
