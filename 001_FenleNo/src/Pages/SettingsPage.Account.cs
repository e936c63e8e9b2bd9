using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using FenleNo.Dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Pages;

/// <summary>
/// The Account tab's jobs that go through dialogs: two-step verification and its recovery codes,
/// e-mail and password, the bound devices, e-mail confirmation, deleting the account and the sync
/// of the account's cloud list. Membership is bound to <see cref="ViewModels.MembershipViewModel"/>.
/// </summary>
public sealed partial class SettingsPage
{
    private readonly GrpcClientService _accountGrpc = App.Services.GetRequiredService<GrpcClientService>();
    private bool _membershipJoined;
    private bool? _cloudSyncOn;

    private async void AccountTab_Loaded(object sender, RoutedEventArgs e)
    {
        if (!_membershipJoined)
        {
            _membershipJoined = true;
            // A purchase or an activation reloads the account; the page's plan, balance and the Pro
            // gate follow it.
            ViewModel.Membership.MembershipChanged += (_, account) => ViewModel.ApplyAccount(account);
        }
        await RefreshCloudSyncAsync();
        try { ReferralCodeText.Text = await _accountGrpc.GetReferralCodeAsync(); }
        catch (global::Grpc.Core.RpcException ex) { App.LogException(ex); }
    }

    // -------- two-step verification --------

    private async void TwoFactor_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Is2FAEnabled == true)
        {
            var ask = new AccountCredentialDialog(Loc.T("Security_2FA_DisableTitle"), "", needsTotp: true, needsPassword: false);
            if (!await ConfirmAccountChangeAsync(ask, ask.Show, async () =>
                {
                    var (ok, _, error) = await _accountGrpc.Disable2FAAsync(ask.TotpCode);
                    return (ok, error);
                }))
                return;
        }
        else
        {
            // The password opens the setup; the setup dialog turns 2FA on once a code from the app
            // checks out, and its recovery codes are shown once.
            (bool Success, string Secret, string QrCode, string ManualEntryKey, string ErrorMessage) setup = default;
            var ask = new AccountCredentialDialog(Loc.T("Security_2FA_SetupTitle"), "", needsTotp: false);
            if (!await ConfirmAccountChangeAsync(ask, ask.Show, async () =>
                {
                    setup = await _accountGrpc.Setup2FAAsync(ask.Password);
                    return (setup.Success, setup.ErrorMessage);
                }))
                return;
            var dialog = new TwoFactorSetupDialog(_accountGrpc, setup.QrCode, setup.ManualEntryKey)
            {
                XamlRoot = XamlRoot,
                RequestedTheme = ThemeService.Effective
            };
            if (await dialog.ShowAsync() == ContentDialogResult.Primary && dialog.RecoveryCodes.Count > 0)
                await RecoveryCodesDialog.ShowAsync(XamlRoot, dialog.RecoveryCodes);
        }
        await ViewModel.Load2FAStatusAsync();
    }

    private async void RecoveryCodes_Click(object sender, RoutedEventArgs e) => await ShowRecoveryCodesAsync(regenerate: false);

    private async void RegenerateRecoveryCodes_Click(object sender, RoutedEventArgs e) => await ShowRecoveryCodesAsync(regenerate: true);

    /// <summary>Both ask for a current code; regenerating replaces the codes the user holds.</summary>
    private async Task ShowRecoveryCodesAsync(bool regenerate)
    {
        IReadOnlyList<string> codes = [];
        var ask = regenerate
            ? new AccountCredentialDialog(Loc.T("Security_2FA_RegenerateCodes"), Loc.T("Security_2FA_RegenerateWarning"), needsTotp: true, needsPassword: false)
            : new AccountCredentialDialog(Loc.T("Security_2FA_RecoveryCodesTitle"), "", needsTotp: true, needsPassword: false);
        if (await ConfirmAccountChangeAsync(ask, ask.Show, async () =>
            {
                if (regenerate)
                {
                    var (ok, fresh, error) = await _accountGrpc.RegenerateRecoveryCodesAsync(ask.TotpCode);
                    codes = fresh;
                    return (ok, error);
                }
                var (found, held, _, message) = await _accountGrpc.GetRecoveryCodesAsync(ask.TotpCode);
                codes = held;
                return (found, message);
            }))
            await RecoveryCodesDialog.ShowAsync(XamlRoot, codes);
    }

    // -------- e-mail and password --------

    /// <summary>An account made on a trusted device sets its e-mail and password together; any
    /// other changes its e-mail with the code sent to the new address (and its 2FA code).</summary>
    private async void ChangeEmail_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsTrustedDeviceFlow)
        {
            var both = new TrustedDeviceEmailPasswordDialog();
            if (await ConfirmAccountChangeAsync(both, both.Show, () => _accountGrpc.ChangeEmailAndPasswordAsync(both.NewEmail, both.NewPassword, both.SyncWithCloud)))
                await ViewModel.ReloadAccountAsync();
            return;
        }
        var ask = new AccountCredentialDialog(Loc.T("Account_ChangeEmail"), "", needsTotp: false, newTextLabel: Loc.T("Account_NewEmail"));
        if (!await ConfirmAccountChangeAsync(ask, ask.Show, () => _accountGrpc.SendChangeEmailCodeAsync(ask.NewValue, ask.Password)))
            return;
        var code = new AccountCredentialDialog(Loc.T("Account_ChangeEmail"), string.Format(Loc.T("Account_ChangeEmailCodeSent"), ask.NewValue),
            needsTotp: ViewModel.Is2FAEnabled == true, newTextLabel: Loc.T("Account_EmailCode"), needsPassword: false);
        if (await ConfirmAccountChangeAsync(code, code.Show, () => _accountGrpc.ChangeEmailAsync(ask.NewValue, ask.Password, code.NewValue, code.TotpCode)))
            await ViewModel.ReloadAccountAsync();
    }

    private async void ChangePassword_Click(object sender, RoutedEventArgs e)
    {
        var ask = new AccountCredentialDialog(Loc.T("Account_ChangePassword"), "", needsTotp: ViewModel.Is2FAEnabled == true, newSecret: true);
        if (await ConfirmAccountChangeAsync(ask, ask.Show, () => _accountGrpc.ChangePasswordAsync(ask.Password, ask.NewValue, ask.TotpCode)))
            await ShowAccountMessageAsync(Loc.T("Account_ChangePassword"), Loc.T("Account_PasswordChanged"));
    }

    private async void ConfirmEmail_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new ConfirmEmailDialog(XamlRoot, ViewModel.Account?.Email ?? "");
        await dialog.ShowAsync();
        if (dialog.SuccessMessage.Length > 0)
            await ViewModel.ReloadAccountAsync();
    }

    // -------- devices and the account itself --------

    private async void Unbind_Click(object sender, RoutedEventArgs e)
    {
        var ask = new AccountCredentialDialog(Loc.T("Account_UnbindTitle"), Loc.T("Account_UnbindText"),
            needsTotp: ViewModel.Is2FAEnabled == true);
        if (await ConfirmAccountChangeAsync(ask, ask.Show, () => _accountGrpc.UnbindDeviceAsync(ask.Password, ask.TotpCode)))
            await ViewModel.ReloadAccountAsync();
    }

    /// <summary>A deleted account's session ends here as a sign-out does, and the window goes back
    /// to the login page.</summary>
    private async void DeleteAccount_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new DeleteAccountDialog(XamlRoot, ViewModel.Is2FAEnabled == true);
        await dialog.ShowAsync();
        if (!dialog.Deleted) return;
        var state = App.Services.GetRequiredService<AppState>();
        state.StopPushMessages();
        state.NotifyLoggedOut();
        _accountGrpc.SetToken(App.Services.GetRequiredService<BackendService>().DeviceToken);
        (App.MainWindow as FenleNo.MainWindow)?.RootFrame.Navigate(typeof(LoginPage));
    }

    // -------- the account's cloud list, synced across devices --------

    private async Task RefreshCloudSyncAsync()
    {
        _cloudSyncOn = (await _accountGrpc.GetCloudSyncStatusAsync())?.SyncWithCloud;
        CloudSyncPanel.Visibility = _cloudSyncOn is null ? Visibility.Collapsed : Visibility.Visible;
        CloudSyncText.Text = Loc.T(_cloudSyncOn == true ? "CloudSync_StatusOn" : "CloudSync_StatusOff");
        CloudSyncButton.Content = Loc.T(_cloudSyncOn == true ? "CloudSync_Disable" : "CloudSync_Enable");
    }

    private async void CloudSync_Click(object sender, RoutedEventArgs e)
    {
        string? result;
        if (_cloudSyncOn == true)
        {
            var off = new CloudSyncDisableDialog(_accountGrpc) { XamlRoot = XamlRoot, RequestedTheme = ThemeService.Effective };
            await off.ShowAsync();
            result = off.ResultMessage;
        }
        else
        {
            var on = new CloudSyncEnableDialog(_accountGrpc) { XamlRoot = XamlRoot, RequestedTheme = ThemeService.Effective };
            await on.ShowAsync();
            result = on.ResultMessage;
        }
        await RefreshCloudSyncAsync();
        if (result is not null) CloudSyncResultText.Text = result;
    }

    // -------- membership --------

    /// <summary>Opens the pending payment's page in the browser again.</summary>
    private async void PayWithAlipay_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Membership.BuildAlipayUri() is { } uri && await Windows.System.Launcher.LaunchUriAsync(uri))
            ViewModel.Membership.MarkAlipayLaunched();
    }

    // -------- helpers --------

    /// <summary>
    /// Shows the dialog until the call it confirms succeeds (true) or the user cancels (false); a
    /// refusal shows in the dialog's own error line.
    /// </summary>
    private async Task<bool> ConfirmAccountChangeAsync(ContentDialog dialog, Action<string> showError, Func<Task<(bool Ok, string Error)>> call)
    {
        dialog.XamlRoot = XamlRoot;
        dialog.RequestedTheme = ThemeService.Effective;
        while (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            var (ok, error) = await call();
            if (ok) return true;
            showError(GrpcErrorMessage.Describe(error) is { Length: > 0 } text ? text : Loc.T("Common_UnknownError"));
        }
        return false;
    }

    private async Task ShowAccountMessageAsync(string title, string text) => await new ContentDialog
    {
        XamlRoot = XamlRoot,
        RequestedTheme = ThemeService.Effective,
        Title = title,
        Content = text,
        CloseButtonText = Loc.T("Common_OK"),
    }.ShowAsync();
}
