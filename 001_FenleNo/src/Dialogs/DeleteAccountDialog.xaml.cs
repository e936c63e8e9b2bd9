/*
 * Runs account deletion as a two-step dialog. The explanation step's primary button asks the
 * server to email a code, and the confirm step's primary button performs the deletion through
 * GrpcClientService. _step decides which call OnPrimary makes. The preflight returned by the first
 * call shapes the second step (device count, balance warning) and sets the forfeit flag sent with
 * the delete. Each primary click is cancelled up front and held with a deferral while the call
 * runs, so the dialog closes only after a successful delete, which also sets Deleted.
 */
using System;
using System.Threading.Tasks;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using FenleNo.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace FenleNo.Dialogs;

public sealed partial class DeleteAccountDialog : ContentDialog
{
    private readonly GrpcClientService _grpc;
    /// <summary>
    /// Fixed by the caller: when true, the confirm step shows the TOTP box, requires it and sends
    /// its value with the delete.
    /// </summary>
    private readonly bool _needsTotp;
    private Step _step = Step.Explain;
    /// <summary>
    /// Null until the send-code call succeeds; read by IsStepValid and DeleteAsync.
    /// </summary>
    private DeleteAccountPreflight? _preflight;

    /// <summary>
    /// The localized word the user must retype, read once so that the header, placeholder and
    /// comparison all use the same text.
    /// </summary>
    private readonly string _confirmWord;

    public bool Deleted { get; private set; }

    public DeleteAccountDialog(XamlRoot xamlRoot, bool needsTotp)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = FenleNo.Core.Services.ThemeService.Effective;

        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _needsTotp = needsTotp;
        _confirmWord = Loc.T("Account_Delete_ConfirmWord");

        Title = Loc.T("Account_Delete_Title");
        PrimaryButtonText = Loc.T("Account_Delete_SendCode");
        CloseButtonText = Loc.T("Common_Cancel");

        ConfirmWordBox.Header = string.Format(Loc.T("Account_Delete_TypeToConfirm"), _confirmWord);
        ConfirmWordBox.PlaceholderText = _confirmWord;
        // The header holds the formatted instruction, so it is reused as the box's accessible
        // name.
        AutomationProperties.SetName(ConfirmWordBox, ConfirmWordBox.Header.ToString()!);

        BuildFacts();

        PrimaryButtonClick += OnPrimary;
    }

    /// <summary>
    /// Fills FactsPanel with one icon-and-text row per entry below, naming each row by its text for
    /// screen readers.
    /// </summary>
    private void BuildFacts()
    {
        (string icon, string key)[] rows =
        [
            ("\uE75C", "Account_Delete_Erased"),
            ("\uE7EF", "Account_Delete_Ended"),
            ("\uE8EA", "Account_Delete_Released"),
            ("\uE715", "Account_Delete_EmailFreed"),
        ];
        foreach (var (icon, key) in rows)
        {
            var row = new Grid { ColumnSpacing = 10 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var glyph = new FontIcon { Glyph = icon, FontSize = 14, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 2, 0, 0) };
            glyph.Foreground = (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"];
            // Decorative — the row's Text IS the name, so announce it once (the
            // AutomationProperties.SetName below) instead of the Text element and an
            // unnamed FontIcon each contributing their own copy or an empty gap.
            AutomationProperties.SetAccessibilityView(glyph, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw);

            var text = new TextBlock
            {
                Text = Loc.T(key),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"],
            };
            Grid.SetColumn(text, 1);

            row.Children.Add(glyph);
            row.Children.Add(text);
            AutomationProperties.SetName(row, text.Text);
            FactsPanel.Children.Add(row);
        }
    }

    /// <summary>
    /// The explanation step is always valid. The confirm step needs the code, the password, TOTP
    /// when required, the forfeit box when the preflight demands it, and the confirm word, compared
    /// trimmed and case-insensitively: with a word of "DELETE", typing " delete " passes.
    /// </summary>
    private bool IsStepValid
    {
        get
        {
            if (_step == Step.Explain) return true;
            if (CodeBox.Text.Trim().Length == 0) return false;
            if (PasswordField.Password.Length == 0) return false;
            if (_needsTotp && TotpBox.Text.Trim().Length == 0) return false;
            // Must be checked whenever a balance exists — an unchecked box here means
            // the user may not understand the balance is gone for good.
            if (_preflight?.RequiresBalanceForfeit == true && ForfeitBalanceCheck.IsChecked != true) return false;
            return string.Equals(ConfirmWordBox.Text.Trim(), _confirmWord, StringComparison.OrdinalIgnoreCase);
        }
    }

    private void Validate(object sender, RoutedEventArgs e) => IsPrimaryButtonEnabled = IsStepValid;

    private async void OnPrimary(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Keeps the dialog open by default; only a successful DeleteAsync lets it close.
        args.Cancel = true;

        if (_step == Step.Explain)
        {
            await SendCodeAsync(args);
        }
        else
        {
            await DeleteAsync(args);
        }
    }

    private async Task SendCodeAsync(ContentDialogButtonClickEventArgs args)
    {
        // The deferral makes the dialog wait for the awaited call before acting on args.Cancel.
        var deferral = args.GetDeferral();
        SetBusy(true);
        try
        {
            var (ok, preflight, error) = await _grpc.SendDeleteAccountEmailAsync();
            if (ok && preflight is not null)
            {
                // This runs before the finally block, so SetBusy(false) then checks IsStepValid
                // against the confirm step and leaves the button disabled until the new fields are
                // filled.
                GoToConfirmStep(preflight);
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
                // Any exception from completing the deferral is logged instead of escaping the
                // async void handler.
                deferral.Complete();
            }
            catch (Exception ex)
            {
                App.LogException(ex);
            }
        }
    }

    private void GoToConfirmStep(DeleteAccountPreflight preflight)
    {
        _preflight = preflight;
        _step = Step.Confirm;
        ExplainStep.Visibility = Visibility.Collapsed;
        ConfirmStep.Visibility = Visibility.Visible;
        PrimaryButtonText = Loc.T("Account_Delete_Action");
        ErrorText.Visibility = Visibility.Collapsed;

        CodeSentText.Text = string.Format(Loc.T("Account_Delete_CodeSent"), preflight.Email);
        CodeExpiryText.Text = string.Format(Loc.T("Account_Delete_CodeExpiry"), preflight.ExpiresInMinutes);

        // Only shown when a device was actually released — saying it unconditionally
        // would scare off anyone who has no paired devices, over nothing.
        if (preflight.BoundDeviceCount > 0)
        {
            DevicesReleasedText.Text = string.Format(Loc.T("Account_Delete_DevicesReleased"), preflight.BoundDeviceCount);
            DevicesReleasedText.Visibility = Visibility.Visible;
        }

        if (preflight.RequiresBalanceForfeit)
        {
            BalanceWarningText.Text = string.Format(Loc.T("Account_Delete_BalanceWarning"), preflight.BalanceFormatted);
            BalancePanel.Visibility = Visibility.Visible;
        }

        // Shown only when TOTP is needed, matching the check in IsStepValid.
        TotpBox.Visibility = _needsTotp ? Visibility.Visible : Visibility.Collapsed;

        IsPrimaryButtonEnabled = IsStepValid;
        CodeBox.Focus(FocusState.Programmatic);
    }

    private async Task DeleteAsync(ContentDialogButtonClickEventArgs args)
    {
        var deferral = args.GetDeferral();
        SetBusy(true);
        try
        {
            // The TOTP value is sent only when required, and the forfeit flag is true only when
            // the preflight demanded it; IsStepValid has already required the checkbox in that
            // case.
            var (ok, error) = await _grpc.DeleteAccountAsync(
                CodeBox.Text.Trim(),
                PasswordField.Password,
                _needsTotp ? TotpBox.Text.Trim() : null,
                _preflight?.RequiresBalanceForfeit == true);

            if (ok)
            {
                // Deleted lets the caller tell a completed deletion from a cancel after the dialog
                // closes.
                Deleted = true;
                // Success: let the dialog close itself.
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

    private void ShowError(string? message)
    {
        // An empty description falls back to the generic unknown-error text.
        var friendly = GrpcErrorMessage.Describe(message);
        ErrorText.Text = friendly.Length > 0 ? friendly : Loc.T("Common_UnknownError");
        ErrorText.Visibility = Visibility.Visible;
    }

    private void SetBusy(bool busy)
    {
        BusyRing.IsActive = busy;
        BusyRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        // Leaving the busy state recomputes validity, so the button comes back only if the current
        // step's inputs still pass.
        IsPrimaryButtonEnabled = !busy && IsStepValid;
        CodeBox.IsEnabled = !busy;
        PasswordField.IsEnabled = !busy;
        TotpBox.IsEnabled = !busy;
        ConfirmWordBox.IsEnabled = !busy;
        ForfeitBalanceCheck.IsEnabled = !busy;
        if (busy)
        {
            // Starting a call hides the previous error; ending one leaves any new error visible.
            ErrorText.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Explain is the initial step; GoToConfirmStep moves to Confirm, and nothing moves back.
    /// </summary>
    private enum Step
    {
        Explain,
        Confirm,
    }
}
