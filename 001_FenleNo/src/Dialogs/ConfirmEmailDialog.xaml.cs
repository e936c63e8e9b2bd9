/*
 * Runs a two-step e-mail confirmation. The primary button first asks the gRPC client service to
 * send a confirmation mail. Once that succeeds, the dialog switches to a code step, where the same
 * button submits the trimmed code. Every button handler cancels the default close, so the dialog
 * closes only when the code call succeeds and clears Cancel again. The _step field, read by the
 * handlers, Validate and SetBusy, decides which call the primary button makes and when it may be
 * enabled.
 */
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using System;
using System.Threading.Tasks;

namespace FenleNo.Dialogs;

/// <summary>
/// Two-step e-mail confirmation: first sends the confirmation mail, then asks for the
/// received code. The dialog stays open until the code is accepted or the user cancels;
/// the secondary button resends the mail while on the code step.
/// </summary>
public sealed partial class ConfirmEmailDialog : ContentDialog
{
    private enum Step { Send, Code }

    private readonly GrpcClientService _grpc;
    private Step _step;

    /// <summary>Message to show after a successful confirmation ("" otherwise).</summary>
    public string SuccessMessage { get; private set; } = "";

    public ConfirmEmailDialog(XamlRoot xamlRoot, string email = "")
    {
        InitializeComponent();

        XamlRoot = xamlRoot;
        // Theme follows the app, never the OS.
        RequestedTheme = Core.Services.ThemeService.Effective;
        _grpc = App.Services.GetRequiredService<GrpcClientService>();

        Title = Loc.T("Account_ConfirmEmail");
        PrimaryButtonText = Loc.T("Account_SendConfirmEmail");
        CloseButtonText = Loc.T("Common_Cancel");

        if (!string.IsNullOrEmpty(email))
        {
            EmailText.Text = email;
            EmailText.Visibility = Visibility.Visible;
        }

        PrimaryButtonClick += OnPrimary;
        SecondaryButtonClick += OnResend;
    }

    private void Validate(object sender, RoutedEventArgs e)
    {
        // On the send step the button is always enabled; on the code step it needs non-blank text,
        // so "  " trims to length 0 and keeps it disabled.
        IsPrimaryButtonEnabled = _step == Step.Send || CodeBox.Text.Trim().Length > 0;
    }

    private async void OnPrimary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Keep the dialog open; only a confirmed code closes it.
        args.Cancel = true;
        if (_step == Step.Send)
            await SendAsync(args, advance: true);
        else
            await ConfirmAsync(args);
    }

    private async void OnResend(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        args.Cancel = true;
        // Passing advance false never changes the step, so a resend on the code step keeps the
        // typed code and the visible panels.
        await SendAsync(args, advance: false);
    }

    private async Task SendAsync(ContentDialogButtonClickEventArgs args, bool advance)
    {
        // The deferral holds the dialog's button handling until the awaited call ends; finally
        // completes it on every path, including the early return after an error.
        var deferral = args.GetDeferral();
        SetBusy(true);
        try
        {
            var (ok, error) = await _grpc.SendConfirmEmailAsync(default);
            if (!ok)
            {
                ShowError(error);
                return;
            }

            if (advance)
                GoToCodeStep();
        }
        finally
        {
            SetBusy(false);
            try { deferral.Complete(); }
            catch (Exception ex) { App.LogException(ex); }
        }
    }

    private void GoToCodeStep()
    {
        _step = Step.Code;
        SendStep.Visibility = Visibility.Collapsed;
        CodeStep.Visibility = Visibility.Visible;
        PrimaryButtonText = Loc.T("Account_ConfirmEmail");
        SecondaryButtonText = Loc.T("Account_SendConfirmEmail");
        // The button starts the code step disabled; Validate enables it once the code box holds
        // non-blank text.
        IsPrimaryButtonEnabled = false;
        ErrorText.Visibility = Visibility.Collapsed;
        CodeBox.Focus(FocusState.Programmatic);
    }

    private async Task ConfirmAsync(ContentDialogButtonClickEventArgs args)
    {
        var code = CodeBox.Text.Trim();
        if (code.Length == 0)
            return;

        var deferral = args.GetDeferral();
        SetBusy(true);
        try
        {
            var (ok, error) = await _grpc.ConfirmEmailAsync(code, default);
            if (ok)
            {
                SuccessMessage = Loc.T("Account_EmailConfirmed");
                // Resetting Cancel before the deferral completes lets the dialog close on success;
                // after a failure Cancel stays true and the dialog stays open.
                args.Cancel = false;
                return;
            }

            ShowError(error);
        }
        finally
        {
            SetBusy(false);
            try { deferral.Complete(); }
            catch (Exception ex) { App.LogException(ex); }
        }
    }

    private void ShowError(string message)
    {
        // An empty error message falls back to a generic localized failure text.
        ErrorText.Text = string.IsNullOrEmpty(message) ? Loc.T("Login_RequestFailed") : message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void SetBusy(bool busy)
    {
        BusyRing.IsActive = busy;
        BusyRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        // The enable rule matches Validate, so the button state after a call reflects the current
        // code text.
        IsPrimaryButtonEnabled = !busy && (_step == Step.Send || CodeBox.Text.Trim().Length > 0);
        IsSecondaryButtonEnabled = !busy;
        CodeBox.IsEnabled = !busy;
        if (busy)
            ErrorText.Visibility = Visibility.Collapsed;
    }
}
