/*
 * Shows a QR-code login dialog for one provider: once the dialog opens, it streams scan messages
 * from the gRPC service and updates the dialog for each one. An image arrives either as a picture
 * (a data URI, an address or raw base64) or as text that is turned into a QR code locally. Every
 * image route ends by setting QrImage and calling Reveal. Closing the dialog cancels the shared
 * token that stops the stream. Succeeded becomes true only after a Close message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;

namespace FenleNo.Dialogs
{
    public sealed partial class QrLoginDialog : ContentDialog
    {
        private readonly GrpcClientService _grpc;
        private readonly string _providerKey;
        /// <summary>
        /// Shared by the stream loop and the Closed handler; cancelling it from Closed is how the
        /// dialog stops the stream from its side.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        /// <summary>
        /// Stays false unless the server sends Close, so after dismissal it tells a completed login
        /// from a cancelled one.
        /// </summary>
        public bool Succeeded { get; private set; }

        public QrLoginDialog(XamlRoot xamlRoot, string providerKey, string providerName)
        {
            InitializeComponent();

            XamlRoot = xamlRoot;
            RequestedTheme = ThemeService.Effective;
            Title = Loc.T("Qr_Title");
            _grpc = App.Services.GetRequiredService<GrpcClientService>();
            _providerKey = providerKey;

            Logo.Provider = providerKey;
            ProviderText.Text = providerName;
            StatusText.Text = Loc.T("Qr_Starting");

            // Begin scanning once the dialog is on screen.
            Opened += (_, _) => _ = RunAsync();
            // Cancelling here covers every way the dialog closes, including the Hide after a Close
            // message and a user dismissal.
            Closed += (_, _) => _cts.Cancel();
        }

        private async Task RunAsync()
        {
            try
            {
                // Messages are handled one at a time in arrival order. A later image replaces an
                // earlier one, and Close closes the dialog.
                await foreach (QRCodeScanMessage message in _grpc.APILoginQRCode(_providerKey, _cts.Token))
                {
                    Handle(message);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other stream failure ends the loop for good: the error text is shown, the
                // spinner stops, and no retry is made.
                StatusText.Text = string.Format(Loc.T("Qr_Error"), ex.Message);
                Spinner.IsActive = false;
            }
        }

        private void Handle(QRCodeScanMessage message)
        {
            switch (message.MessageType)
            {
                case QRCodeScanMessageType.ShowImage:
                    // ShowImage is async void, so Handle returns before the image is decoded, and
                    // the next message can be processed in the meantime.
                    ShowImage(message.Message);
                    StatusText.Text = Loc.T("Qr_ScanPrompt");
                    break;

                case QRCodeScanMessageType.ShowImageContent:
                    ShowEncoded(message.Message);
                    StatusText.Text = Loc.T("Qr_ScanPrompt");
                    break;

                case QRCodeScanMessageType.ChangeStatus:
                    // Informational only.
                    // The Close/Error messages below are authoritative.
                    StatusText.Text = message.Message;
                    break;

                case QRCodeScanMessageType.Close:
                    // Set before Hide so the flag is already true once the dialog is dismissed.
                    Succeeded = true;
                    Hide();
                    break;

                case QRCodeScanMessageType.Error:
                    // Unlike the exception path, the stream keeps running after an Error message,
                    // so a later image or a Close can still update the dialog.
                    StatusText.Text = string.Format(Loc.T("Qr_Error"), message.Message);
                    Spinner.IsActive = false;
                    break;
            }
        }

        private async void ShowImage(string source)
        {
            try
            {
                // Checked before the absolute-address test so that data: strings are decoded here
                // and not handed to BitmapImage; for "data:image/png;base64,<payload>" only the
                // text after the first comma is base64-decoded.
                if (source.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                {
                    int comma = source.IndexOf(',');
                    // A data: string with no comma is ignored, which leaves the spinner running
                    // and any earlier image in place.
                    if (comma < 0)
                        return;
                    await SetImageBytesAsync(Convert.FromBase64String(source[(comma + 1)..]));
                    return;
                }

                if (Uri.TryCreate(source, UriKind.Absolute, out Uri? uri))
                {
                    // An address, not image bytes — hand it to the renderer directly.
                    QrImage.Source = new BitmapImage(uri);
                    Reveal();
                    return;
                }

                // Anything that is neither a data: string nor an absolute address is taken as bare
                // base64; invalid base64 throws FormatException, which the catch below reports as
                // an image failure.
                await SetImageBytesAsync(Convert.FromBase64String(source));
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                StatusText.Text = Loc.T("Qr_ImageFailed");
            }
        }

        private void ShowEncoded(string content)
        {
            using var generator = new QRCodeGenerator();
            using QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q);
            var code = new PngByteQRCode(data);
            byte[] png = code.GetGraphic(8);

            // Not awaited, so ShowEncoded returns before the image is shown.
            _ = SetImageBytesAsync(png);
        }

        private async Task SetImageBytesAsync(byte[] bytes)
        {
            using var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream();
            using (var writer = new Windows.Storage.Streams.DataWriter(stream))
            {
                writer.WriteBytes(bytes);
                await writer.StoreAsync();
                await writer.FlushAsync();
                // Detaching keeps the stream open when the writer is disposed at the end of this
                // block; otherwise disposing the writer would close the stream before the bitmap
                // reads it.
                writer.DetachStream();
            }
            // Rewinds to the start because writing left the position at the end, and
            // SetSourceAsync reads from the current position.
            stream.Seek(0);

            var image = new BitmapImage();
            await image.SetSourceAsync(stream);
            QrImage.Source = image;
            Reveal();
        }

        /// <summary>
        /// Shared final step for every image route: it makes the image visible and stops the
        /// spinner.
        /// </summary>
        private void Reveal()
        {
            QrImage.Visibility = Visibility.Visible;
            Spinner.IsActive = false;
        }
    }
}
