/*
 * Prompts for an encrypted folder's password and asks the service to unlock it, keeping the dialog
 * open until the call succeeds. The Unlock handler defers the close and marks it cancelled before
 * awaiting. Only success clears that flag and stores the password, permanence choice and decrypted
 * path. SetBusy locks the inputs while the call runs.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace FenleNo.Dialogs;

public sealed partial class UnlockEncryptedFolderDialog : ContentDialog
{
    private readonly GrpcClientService _grpc;
    private readonly FileItem _folder;

    /// <summary>
    /// Stays empty unless an unlock succeeds.
    /// </summary>
    public string DecryptedPath { get; private set; } = "";

    public UnlockEncryptedFolderDialog(XamlRoot xamlRoot, FileItem folder, bool permanentUnlock = true)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        _folder = folder;
        _grpc = App.Services.GetRequiredService<GrpcClientService>();

        Title = Loc.T("Encryption_Title");
        PrimaryButtonText = Loc.T("Encryption_Unlock");
        SecondaryButtonText = Loc.T("Encryption_EnterWithoutDecrypting");
        CloseButtonText = Loc.T("Common_Cancel");

        FolderNameText.Text = folder.Name;
        // This only seeds the switch; the value used is read when Unlock is clicked.
        PermanentSwitch.IsOn = permanentUnlock;

        PrimaryButtonClick += OnUnlock;
        Opened += (_, _) => PasswordField.Focus(FocusState.Programmatic);
    }

    public (string Password, bool Permanent) Result { get; private set; }
    public bool PermanentUnlock => PermanentSwitch.IsOn;

    private void Validate(object sender, RoutedEventArgs e)
    {
        // Keeps Unlock disabled while the password box is empty.
        IsPrimaryButtonEnabled = PasswordField.Password.Length > 0;
    }

    private async void OnUnlock(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var password = PasswordField.Password;
        if (password.Length == 0)
        {
            args.Cancel = true;
            ShowError(Loc.T("FileProperties_PasswordRequired"));
            return;
        }

        // The deferral makes the dialog wait for this async handler. Setting Cancel before the
        // await keeps the dialog open on every path except success.
        var deferral = args.GetDeferral();
        args.Cancel = true;
        SetBusy(true);
        try
        {
            var permanent = PermanentSwitch.IsOn;
            var (ok, error, decryptedPath) = await _grpc.UnlockEncryptedFileWithPathAsync(_folder.Path, password, permanent);
            if (ok)
            {
                Result = (password, permanent);
                DecryptedPath = decryptedPath;
                args.Cancel = false;
                return;
            }

            // On failure the dialog stays open with the message so the user can retry.
            ShowError(error);
            return;
        }
        finally
        {
            SetBusy(false);
            // Also runs on success, re-enabling the controls before the dialog closes.
            deferral.Complete();
        }
    }

    private void ShowError(string message)
    {
        // An empty error from the service falls back to a generic failure text.
        ErrorText.Text = string.IsNullOrEmpty(message) ? Loc.T("Encryption_UnlockFailed") : message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void SetBusy(bool busy)
    {
        BusyRing.IsActive = busy;
        BusyRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        // When busy clears, Unlock is re-enabled only if a password is still present.
        IsPrimaryButtonEnabled = !busy && PasswordField.Password.Length > 0;
        IsSecondaryButtonEnabled = !busy;
        PasswordField.IsEnabled = !busy;
        PermanentSwitch.IsEnabled = !busy;
        // Hides the previous attempt's error while a new attempt runs.
        if (busy) ErrorText.Visibility = Visibility.Collapsed;
    }
}
