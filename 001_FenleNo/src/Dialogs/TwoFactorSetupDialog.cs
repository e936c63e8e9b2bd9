/*
 * Shows the two-factor setup: an optional QR image decoded from a data URL or raw base64, an
 * optional read-only manual key, and a code box. The primary handler cancels the close by default
 * and holds a deferral while the entered code is sent through Enable2FAAsync. It clears Cancel
 * only when the service reports success, and then stores the returned recovery codes. An empty
 * code or a failed call shows a localized message in the error bar and keeps the dialog open. An
 * image that cannot be decoded is left out instead of raising an error.
 */
using System.Collections.Generic;
using FenleNo.Core.Services;
using FenleNo.Core.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace FenleNo.Dialogs;

/// <summary>
/// 2FA einrichten: QR-Code und manuelles Geheimnis zum Abscannen anzeigen, dann den ersten
/// Code eingeben. Es wird erst dann aktiviert, wenn der Code wirklich stimmt, sodass niemand
/// sich selbst aussperren kann. Im Erfolgsfall werden die einmalig gültigen Backup-Codes
/// in <see cref="RecoveryCodes" /> zurückgegeben.
/// </summary>
public sealed class TwoFactorSetupDialog : ContentDialog
{
    /// <summary>
    /// Service used to confirm the first code; the dialog makes no other call on it.
    /// </summary>
    private readonly GrpcClientService _grpc;
    /// <summary>
    /// Source text for the QR image, decoded once while BuildContent runs.
    /// </summary>
    private readonly string _qrCode;
    private readonly string _manualKey;
    private readonly TextBox _code = new() { MaxLength = 8 };
    private readonly InfoBar _error = new()
        { Severity = InfoBarSeverity.Error, IsOpen = false, IsClosable = false, Margin = new Thickness(0, 4, 0, 0) };

    /// <summary>Die einmalig gültigen Backup-Codes, sobald die Aktivierung erfolgreich war.</summary>
    public IReadOnlyList<string> RecoveryCodes { get; private set; } = System.Array.Empty<string>();

    public TwoFactorSetupDialog(GrpcClientService grpc, string qrCode, string manualKey)
    {
        _grpc = grpc; _qrCode = qrCode; _manualKey = manualKey;

        Title = Loc.T("Security_2FA_SetupTitle");
        PrimaryButtonText = Loc.T("Common_Confirm");
        CloseButtonText = Loc.T("Common_Cancel");
        DefaultButton = ContentDialogButton.Primary;
        Content = BuildContent();

        PrimaryButtonClick += async (_, args) =>
        {
            // The deferral makes the dialog wait for this async handler before acting on Cancel;
            // every return path below completes it.
            var deferral = args.GetDeferral();
            args.Cancel = true; // only close once the code has been verified
            var code = _code.Text.Trim();
            // An empty code is rejected locally without calling the service.
            if (code.Length == 0)
            {
                ShowError(Loc.T("Account_Error_CodeRequired"));
                deferral.Complete();
                return;
            }

            // The tuple carries the success flag, the recovery codes and a message that is used
            // only when ok is false.
            var (ok, recoveryCodes, message) = await _grpc.Enable2FAAsync(code);
            if (!ok)
            {
                ShowError(message);
                deferral.Complete();
                return;
            }

            RecoveryCodes = recoveryCodes;
            args.Cancel = false; // close the dialog
            deferral.Complete();
        };
    }

    private void ShowError(string message)
    {
        // The raw service message is passed through GrpcErrorMessage.Describe; a null or empty
        // result falls back to the generic unknown-error text.
        _error.Message = GrpcErrorMessage.Describe(message) is { Length: > 0 } localized
            ? localized
            : Loc.T("Common_UnknownError");
        _error.IsOpen = true;
    }

    private UIElement BuildContent()
    {
        var panel = new StackPanel { Spacing = 10, MinWidth = 360 };
        panel.Children.Add(new TextBlock
        { Text = Loc.T("Security_2FA_ScanQR"), TextWrapping = TextWrapping.Wrap, Opacity = 0.8 });

        var qr = DecodeDataUrl(_qrCode);
        if (qr != null)
            panel.Children.Add(new Image { Source = qr, Width = 180, Height = 180, HorizontalAlignment = HorizontalAlignment.Center });

        // The key box is added only for a non-empty key; being read-only, its text can be selected
        // but not edited.
        if (_manualKey.Length > 0)
        {
            panel.Children.Add(new TextBlock
            { Text = Loc.T("Security_2FA_ManualEntry"), FontSize = 12, Opacity = 0.8 });
            var key = new TextBox { Text = _manualKey, IsReadOnly = true, FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Consolas") };
            AutomationProperties.SetName(key, Loc.T("Security_2FA_ManualEntry"));
            panel.Children.Add(key);
        }

        _code.Header = Loc.T("Security_2FA_Code");
        AutomationProperties.SetName(_code, Loc.T("Security_2FA_Code"));
        panel.Children.Add(_code);
        panel.Children.Add(_error);

        // The ScrollViewer caps the content at 520 units high so the image, key and code field
        // stay reachable in small windows.
        return new ScrollViewer { Content = panel, MaxHeight = 520 };
    }

    /// <summary>Einen <c>data:image/...;base64,...</c>-Code (oder einen rohen Base64-Code) als Bitmap dekodieren.</summary>
    internal static BitmapImage DecodeDataUrl(string dataUrl)
    {
        // Invalid base64 from FromBase64String and any stream or bitmap error are caught below and
        // turn into null.
        try
        {
            if (string.IsNullOrEmpty(dataUrl)) return null;
            // Everything after the first comma is the payload, e.g. "header,payload" yields
            // "payload"; with no comma the whole string is treated as base64.
            var comma = dataUrl.IndexOf(',');
            var base64 = comma < 0 ? dataUrl : dataUrl[(comma + 1)..];
            var bytes = System.Convert.FromBase64String(base64);

            var image = new BitmapImage();
            using var stream = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(stream))
            {
                writer.WriteBytes(bytes);
                // StoreAsync commits the buffered bytes into the stream; the call is awaited
                // synchronously because this method is not async.
                writer.StoreAsync().AsTask().GetAwaiter().GetResult();
                // Detaching keeps the writer's disposal from closing the stream that SetSource
                // still needs.
                writer.DetachStream();
            }
            // Writing leaves the position at the end, so the stream is rewound before the bitmap
            // reads it.
            stream.Seek(0);
            image.SetSource(stream);
            return image;
        }
        catch { return null; } // an unreadable code simply stays blank; the key is entered by hand
    }
}
