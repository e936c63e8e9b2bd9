using System.Net.Http;
using System.Text.Json;
using FenleNo.Components;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using VirtualKey = Windows.System.VirtualKey;
using AppFocusState = Microsoft.UI.Xaml.FocusState;

namespace FenleNo.Dialogs;

/// <summary>
/// Add a cloud: a list of provider tiles, then the chosen provider's sign-in form. The FormKind
/// behind each provider and the Google Drive form live in AddCloudDialog.Form.cs.
/// </summary>
public sealed partial class AddCloudDialog : ContentDialog
{
    // How long each long-poll waits, in seconds: the window a browser has to be interacted with
    // before the call gives up and hands back whatever it holds.
    private const uint GooglePollSeconds = 20;

    // The "Connect your own Google project" guide, opened by the form's setup guide link when
    // the localized address is unusable.
    private const string GuideUrlFallback = "https://docs.example/en/google-drive-client.html";

    // A client file is a few hundred bytes; the cap keeps a wrong pick of something large from
    // pulling the whole file through the download before it is rejected as not-JSON.
    private const int CloudClientFileReadCap = 65536;

    // The Google Drive form's reference tree, or null while another provider is shown.
    private GoogleDriveForm? _google;

    /// <summary>
    /// Set only by a completed Google sign-in, which closes the dialog itself; the other add paths
    /// close it through the primary button instead.
    /// </summary>
    public bool Succeeded { get; private set; }

    private readonly GrpcClientService _grpc;
    private readonly nint _windowHandle;
    private readonly Dictionary<string, FrameworkElement> _fields = new();

    // Which provider the form is showing, which decides how the Add button starts the login.
    private Provider? _provider;

    // Lets Cancel abandon a browser login instead of leaving the dialog arguing with it forever.
    private CancellationTokenSource? _browserLoginCts;
    /// <summary>
    /// Set by the info bar's Cancel button, so an abandoned browser login shows no error and the
    /// submit handler hides the dialog afterwards.
    /// </summary>
    private bool _browserLoginAbandoned;

    // The Google sign-in in flight, or null when none is: the gRPC session id, the long-poll's
    // cancellation. `_googleAttempt` lets every await tell whether the dialog has moved on.
    private int _googleAttempt;
    private CancellationTokenSource? _googleCts;
    private string? _googleSessionId;
    /// <summary>
    /// Empty whenever no sign-in is in flight, so Open again does nothing once the attempt has
    /// ended.
    /// </summary>
    private string _googleAuthUrl = "";   // re-openable via "Open again"

    /// <summary>
    /// A windowHandle of zero leaves the folder picker uninitialised; the client file picker falls
    /// back to the main window's handle.
    /// </summary>
    public AddCloudDialog(XamlRoot xamlRoot, nint windowHandle = 0)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = FenleNo.Core.Services.ThemeService.Effective;
        Title = Loc.T("Cloud_Add");
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _windowHandle = windowHandle;
        BuildProviderList();

        // No primary button while the provider list shows; ShowForm sets the caption once a tile
        // is chosen.
        PrimaryButtonText = "";
        PrimaryButtonClick += OnSubmit;
        // Closing cancels both kinds of sign-in, so neither a browser wait nor a Google long-poll
        // keeps running after the dialog is gone.
        Closed += (_, _) => { _browserLoginCts?.Cancel(); CancelGoogleSignIn(); };
    }

    private void BuildProviderList()
    {
        // Two tile panels hold the cards: cloud providers, and servers and local storage.
        foreach (var provider in Providers)
            (provider.IsLocal ? LocalProviderGrid : CloudProviderGrid).Children.Add(BuildProviderCard(provider));
    }

    private Button BuildProviderCard(Provider provider)
    {
        var content = new StackPanel
        {
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        content.Children.Add(new CDCloudTypeIcon { Provider = provider.Key, LogoSize = 40, HorizontalAlignment = HorizontalAlignment.Center });
        content.Children.Add(new TextBlock
        {
            Text = provider.Name,
            FontSize = 11,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxLines = 2,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = (Brush)Application.Current.Resources["CDOnSurfaceBrush"]
        });
        var button = new Button
        {
            Content = content,
            Height = 96,
            Padding = new Thickness(4, 8, 4, 8),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center,
            CornerRadius = (CornerRadius)Application.Current.Resources["RadiusSmall"]
        };
        AutomationProperties.SetName(button, provider.Name);
        // Each tile's handler gets its own provider reference.
        var captured = provider;
        button.Click += (_, _) => ShowForm(captured);
        return button;
    }

    private void ShowForm(Provider provider)
    {
        // Cancel first, so a late result from the old form's attempt fails the attempt check and
        // cannot touch the new form.
        CancelGoogleSignIn();   // a sign-in in flight belongs to the form being replaced
        _google = null;
        _provider = provider;
        // Clearing the field map keeps Text, Number and Flag from reading controls that belonged
        // to the previous form.
        _fields.Clear();
        FormFields.Children.Clear();
        ErrorBar.IsOpen = false;
        FormLogo.Provider = provider.Key;
        FormTitle.Text = provider.Name;

        switch (provider.Kind)
        {
            case FormKind.OAuth:
                AddExplanation("CloudForm_OAuthExplanation");
                break;
            case FormKind.Qr:
                AddExplanation("CloudForm_QrExplanation");
                break;
            case FormKind.OAuthOrQr:
                AddExplanation("CloudForm_OAuthOrQrExplanation");
                AddChoice("useQr", "CloudForm_SignInWithBrowser", "CloudForm_SignInWithQr");
                break;
            case FormKind.GoogleDrive:
                AddGoogleDriveForm();
                break;
            case FormKind.WebDav:
                AddText("serverUrl", "CloudForm_ServerUrl", "https://example.com/dav");
                AddText("userName", "CloudForm_Username");
                AddPassword("password", "CloudForm_Password");
                break;
            case FormKind.RemoteFenleNo:
                AddText("grpcUrl", "CloudForm_GrpcUrl", "http://192.168.1.10:19798");
                AddPassword("token", "CloudForm_Token");
                AddToggle("insecureTls", "CloudForm_InsecureTls");
                FormFields.Children.Add(new HelpLink
                {
                    TitleKey = "Help_ConnectFenleNo",
                    Topic = HelpTopic.ConnectFenleNo
                });
                break;
            case FormKind.S3:
                AddText("accessKeyId", "CloudForm_AccessKeyId");
                AddPassword("secretAccessKey", "CloudForm_SecretAccessKey");
                AddText("region", "CloudForm_Region", "us-east-1");
                AddText("bucket", "CloudForm_Bucket");
                AddText("endpoint", "CloudForm_Endpoint", "https://s3.example.com");
                AddToggle("pathStyle", "CloudForm_PathStyle");
                break;
            case FormKind.Sftp:
                AddText("host", "CloudForm_Host");
                AddNumber("port", "CloudForm_Port", 22);
                AddText("userName", "CloudForm_Username");
                AddPassword("password", "CloudForm_Password");
                AddMultiline("privateKey", "CloudForm_PrivateKey");
                AddPassword("passphrase", "CloudForm_Passphrase");
                AddText("rootPath", "CloudForm_RootPath", "/");
                break;
            case FormKind.Ftp:
                AddText("host", "CloudForm_Host");
                AddNumber("port", "CloudForm_Port", 21);
                AddText("userName", "CloudForm_Username");
                AddPassword("password", "CloudForm_Password");
                AddToggle("useTls", "CloudForm_UseTls");
                AddText("rootPath", "CloudForm_RootPath", "/");
                break;
            case FormKind.Smb:
                AddDiscoverable("server", "CloudForm_Server", "\uE774",
                    "CloudForm_DiscoverServers", "CloudForm_SelectServer",
                    "CloudForm_NoServersFound", DiscoverSmbServersAsync);
                AddNumber("port", "CloudForm_Port", 445);
                AddText("workgroup", "CloudForm_Workgroup");
                var discoverShares = AddDiscoverable("share", "CloudForm_Share", "\uE8B7", "CloudForm_DiscoverShares", "CloudForm_SelectShare", "CloudForm_NoSharesFound", DiscoverSmbSharesAsync);
                // Share discovery needs a server to ask, so the button follows the server field.
                if (_fields["server"] is TextBox serverBox)
                {
                    discoverShares.IsEnabled = serverBox.Text.Trim().Length > 0;
                    serverBox.TextChanged += (_, _) => discoverShares.IsEnabled = serverBox.Text.Trim().Length > 0;
                }
                AddText("userName", "CloudForm_Username");
                AddPassword("password", "CloudForm_Password");
                AddText("rootPath", "CloudForm_RootPath", "/");
                break;
            case FormKind.LocalFolder:
                AddFolderPicker("localFolderPath", "CloudForm_LocalFolder");
                break;
        }
        // Only the credential-based providers get the offline toggle; browser, QR and Google
        // sign-ins and local folders do not.
        if (provider.Kind is not (FormKind.OAuth or FormKind.Qr or FormKind.OAuthOrQr or FormKind.GoogleDrive or FormKind.LocalFolder))
            AddToggle("doNotSyncToCloud", "CloudForm_DoNotSyncToCloud");

        ProviderStep.Visibility = Visibility.Collapsed;
        FormStep.Visibility = Visibility.Visible;
        // OAuth and QR captions are only what the button starts with; the real work happens in
        // OnSubmit.
        PrimaryButtonText = provider.Kind switch
        {
            FormKind.OAuth or FormKind.OAuthOrQr => Loc.T("CloudForm_Continue"),
            FormKind.GoogleDrive => GooglePrimaryButtonText(),
            FormKind.Qr => Loc.T("CloudForm_ShowQr"),
            _ => Loc.T("Cloud_Connect")
        };
    }

    private void AddExplanation(string textKey)
    {
        FormFields.Children.Add(new TextBlock
        {
            Text = Loc.T(textKey),
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"]
        });
    }

    private void AddChoice(string key, string firstKey, string secondKey)
    {
        // Index 0 is the browser and 1 is QR, which is the order Choice("useQr") relies on.
        var radio = new RadioButtons { SelectedIndex = 0 };
        radio.Items.Add(Loc.T(firstKey));
        radio.Items.Add(Loc.T(secondKey));
        AutomationProperties.SetName(radio, Loc.T("Cloud_ChooseProvider"));
        _fields[key] = radio;
        FormFields.Children.Add(radio);
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        CancelGoogleSignIn();   // going back abandons a sign-in in flight
        _provider = null;
        FormStep.Visibility = Visibility.Collapsed;
        ProviderStep.Visibility = Visibility.Visible;
        // An empty caption hides the primary button, and OnSubmit also refuses while no provider
        // is set.
        PrimaryButtonText = "";
    }

    // Field helpers. Each creates one labelled control and records it under the key OnSubmit
    // reads it back by.
    private void AddText(string key, string labelKey, string placeholder = "")
    {
        var box = new TextBox { Header = Loc.T(labelKey), PlaceholderText = placeholder };
        Register(key, labelKey, box);
    }

    private void AddMultiline(string key, string labelKey)
    {
        var box = new TextBox
        {
            Header = Loc.T(labelKey),
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            Height = 80
        };
        Register(key, labelKey, box);
    }

    private void AddPassword(string key, string labelKey)
    {
        var box = new PasswordBox { Header = Loc.T(labelKey) };
        Register(key, labelKey, box);
    }

    private void AddNumber(string key, string labelKey, double value)
    {
        // The range 1 to 65535 covers valid TCP ports; Number truncates the double to uint.
        var box = new NumberBox
        {
            Header = Loc.T(labelKey),
            Value = value,
            Minimum = 1,
            Maximum = 65535,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline
        };
        Register(key, labelKey, box);
    }

    private void AddToggle(string key, string labelKey)
    {
        var toggle = new ToggleSwitch { Header = Loc.T(labelKey) };
        Register(key, labelKey, toggle);
    }

    private void AddFolderPicker(string key, string labelKey)
    {
        var box = new TextBox { Header = Loc.T(labelKey), IsReadOnly = true };
        var browse = new Button { Content = Loc.T("Common_Browse"), Margin = new Thickness(0, 8, 0, 0) };
        AutomationProperties.SetName(browse, Loc.T("CloudForm_BrowseFolder"));
        browse.Click += async (_, _) =>
        {
            var picker = new FolderPicker();
            // The folder picker will not open with an empty filter list, so "*" is added.
            picker.FileTypeFilter.Add("*");
            // Unpackaged WinUI pickers need an owner window; without a handle the call is left
            // uninitialised.
            if (_windowHandle != 0)
                WinRT.Interop.InitializeWithWindow.Initialize(picker, _windowHandle);
            var folder = await picker.PickSingleFolderAsync();
            if (folder != null) box.Text = folder.Path;
        };
        Register(key, labelKey, box);
        FormFields.Children.Add(browse);
    }

    // A text field with a Discover button beside it: the button lists what the network answers
    // in a combo box below, choosing fills the field, and the field stays typeable for anything
    // discovery does not find. The button goes busy while discovery runs: a subnet probe can
    // take a few seconds.
    private Button AddDiscoverable(
        string key, string labelKey, string glyph, string actionKey, string chooseKey,
        string emptyKey, Func<Task<IReadOnlyList<(string Value, string Label)>>> discover)
    {
        var box = new TextBox { Header = Loc.T(labelKey) };
        AutomationProperties.SetName(box, Loc.T(labelKey));
        var mark = new FontIcon { Glyph = glyph, FontSize = 14 };
        var button = new Button
        {
            Content = mark,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(8, 0, 0, 0)
        };
        AutomationProperties.SetName(button, Loc.T(actionKey));
        ToolTipService.SetToolTip(button, Loc.T(actionKey));
        var choices = new ComboBox { Header = Loc.T(chooseKey), Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(0, 8, 0, 0) };
        AutomationProperties.SetName(choices, Loc.T(chooseKey));
        // Values are kept apart from the combo's labels: the label can be "name (address)" while
        // the field gets only the address.
        List<string> values = [];
        choices.SelectionChanged += (_, _) =>
        {
            // A negative index comes from clearing the items, and that must not wipe what was
            // typed.
            if (choices.SelectedIndex >= 0 && choices.SelectedIndex < values.Count)
                box.Text = values[choices.SelectedIndex];
        };
        button.Click += async (_, _) =>
        {
            button.IsEnabled = false;
            button.Content = new ProgressRing { Width = 16, Height = 16, IsActive = true };
            ErrorBar.IsOpen = false;
            try
            {
                var found = await discover();
                // Results replace the earlier list completely; they are never merged.
                values.Clear();
                choices.Items.Clear();
                foreach (var (value, label) in found)
                {
                    values.Add(value);
                    choices.Items.Add(label);
                }
                choices.Visibility = found.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
                if (found.Count == 0) Notify(Loc.T(emptyKey), InfoBarSeverity.Informational);
                else if (box.Text.Trim().Length == 0) box.Text = values[0];
            }
            catch (Exception ex)
            {
                App.LogException(ex);
                // The gRPC status detail is the server's own message, and it is preferred over the
                // generic exception text.
                Notify(ex is Grpc.Core.RpcException { Status.Detail: { Length: > 0 } detail } ? detail : ex.Message, InfoBarSeverity.Error);
            }
            finally
            {
                // The glyph is restored on every exit, failures included.
                button.Content = mark;
                button.IsEnabled = true;
            }
        };
        var row = new Grid();
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(button, 1);
        row.Children.Add(box);
        row.Children.Add(button);
        _fields[key] = box;
        FormFields.Children.Add(row);
        FormFields.Children.Add(choices);
        return button;
    }

    private async Task<IReadOnlyList<(string Value, string Label)>> DiscoverSmbServersAsync() =>
        (await _grpc.DiscoverSmbServersAsync()).Select(s => (s.Address, string.IsNullOrEmpty(s.Name) ? s.Address : $"{s.Name} ({s.Address})")).ToList();

    private async Task<IReadOnlyList<(string Value, string Label)>> DiscoverSmbSharesAsync()
    {
        var port = Number("port");
        // A port of zero means the box was empty or missing, so the SMB default 445 is used
        // instead.
        return (await _grpc.DiscoverSmbSharesAsync(Text("server"), port == 0 ? 445 : port, Text("userName"), Text("password"), Text("workgroup")))
            .Select(share => (share, share)).ToList();
    }

    private void Notify(string message, InfoBarSeverity severity = InfoBarSeverity.Informational)
    {
        ErrorBar.Severity = severity;
        ErrorBar.Message = message;
        ErrorBar.IsOpen = true;
    }

    private void Register(string key, string labelKey, FrameworkElement element)
    {
        // Every control names its label too, so a screen reader is not left with bare fields.
        AutomationProperties.SetName(element, Loc.T(labelKey));
        _fields[key] = element;
        FormFields.Children.Add(element);
    }

    /// <summary>
    /// Text fields are trimmed but passwords are not, because spaces can belong to a secret. A
    /// missing key returns "".
    /// </summary>
    private string Text(string key) => _fields.TryGetValue(key, out var element)
        ? element switch
        {
            TextBox box => box.Text.Trim(),
            PasswordBox box => box.Password,
            _ => ""
        }
        : "";

    /// <summary>
    /// A missing or empty number box gives 0; a cleared NumberBox holds NaN, which becomes 0 when
    /// cast to uint.
    /// </summary>
    private uint Number(string key) => _fields.TryGetValue(key, out var element) && element is NumberBox box
        ? (uint)box.Value : 0;

    private bool Flag(string key) => _fields.TryGetValue(key, out var element) && element is ToggleSwitch toggle && toggle.IsOn;

    // The form's add path. Which login runs follows the provider chosen on the list: browser
    // and QR kinds go through the provider's own sign-in, the others send their fields to the
    // server, and Local Folder sends the picked path.
    private async void OnSubmit(ContentDialog _, ContentDialogButtonClickEventArgs args)
    {
        var provider = _provider;
        // Cancel keeps the dialog open when the primary button is somehow pressed on the provider
        // list.
        if (provider == null) { args.Cancel = true; return; } // still on the provider list
        // Google Drive with the user's own client and no refresh token: the button starts a
        // browser sign-in whose waiting panel lives in the form, so the dialog stays open and
        // nothing is deferred.
        if (provider.Kind == FormKind.GoogleDrive && _google is { UsesOfficialClient: false, UsesRefreshToken: false })
        {
            // The sign-in is awaited without a deferral, so the dialog stays open and the later
            // outcome is reported through Succeeded and Hide.
            args.Cancel = true;
            await StartGoogleSignInAsync(_google);
            return;
        }

        // Every other run awaits gRPC, and a ContentDialog closes the instant the primary handler
        // returns. Take a deferral before the first await so a slow sign-in keeps the dialog up,
        // and only Complete() it at the single exit.
        var deferral = args.GetDeferral();
        // Defaults to staying open; each path sets Cancel to false only when it succeeds.
        args.Cancel = true;
        IsPrimaryButtonEnabled = false;
        ErrorBar.IsOpen = false;
        try
        {
            if (provider.Kind is FormKind.OAuth or FormKind.Qr or FormKind.OAuthOrQr || UsesGoogleOfficialClient(provider))
            {
                if (provider.Kind == FormKind.Qr || (provider.Kind == FormKind.OAuthOrQr && Choice("useQr") == 1))
                {
                    // QR runs outside the dialog, so it closes at once and the caller reads
                    // PendingQrLogin.
                    PendingQrLogin = (provider.Key, provider.Name);
                    args.Cancel = false;
                    return;
                }
                var (ok, error) = await RunOAuthLoginAsync(provider);
                if (ok) args.Cancel = false;
                else if (!string.IsNullOrEmpty(error)) Notify(error, InfoBarSeverity.Error);
                return;
            }
            // A bad login stays open with the error shown, so the user can correct it and retry.
            var offline = Flag("doNotSyncToCloud");
            var (ok2, error2) = provider.Kind switch
            {
                FormKind.WebDav => await _grpc.LoginWebDavAsync(
                    Text("serverUrl"), Text("userName"), Text("password"), offline),
                FormKind.RemoteFenleNo => await _grpc.LoginRemoteFenleNoAsync(
                    Text("grpcUrl"), Text("token"), Flag("insecureTls"), offline),
                FormKind.S3 => await _grpc.LoginS3Async(
                    Text("accessKeyId"), Text("secretAccessKey"), Text("region"), Text("bucket"),
                    Text("endpoint"), Flag("pathStyle"), 4, offline),
                FormKind.Sftp => await _grpc.LoginSftpAsync(
                    Text("host"), Number("port"), Text("userName"), Text("password"),
                    Text("privateKey"), Text("passphrase"), Text("rootPath"), offline),
                FormKind.Ftp => await _grpc.LoginFtpAsync(
                    Text("host"), Number("port"), Text("userName"), Text("password"),
                    Flag("useTls"), Text("rootPath"), offline),
                FormKind.Smb => await _grpc.LoginSmbAsync(
                    Text("server"), Text("share"), Number("port"), Text("userName"),
                    Text("password"), Text("workgroup"), Text("rootPath"), offline),
                FormKind.LocalFolder => await AddLocalFolderAsync(),
                FormKind.GoogleDrive => await AddGoogleDriveWithRefreshTokenAsync(),
                _ => (false, "")
            };
            if (ok2) args.Cancel = false;
            else Notify(string.IsNullOrEmpty(error2) ? Loc.T("Cloud_AddFailed") : error2, InfoBarSeverity.Error);
        }
        finally
        {
            // A failed run leaves the dialog open, so the button comes back. A successful one has
            // already closed it, and this write lands on the dismissed dialog's own button.
            IsPrimaryButtonEnabled = true;
            // Complete can throw once the dialog has been dismissed; that is logged rather than
            // allowed to crash the async void handler.
            try { deferral.Complete(); } catch (Exception ex) { App.LogException(ex); }
            // A browser login the user abandoned closes the dialog.
            if (_browserLoginAbandoned) Hide();
        }
    }

    // The choice index of a RadioButtons pair field (CloudForm's useQr): 0 = the provider's
    // browser OAuth, 1 = QR.
    private int Choice(string key) => _fields.TryGetValue(key, out var element) && element is RadioButtons radio
        ? radio.SelectedIndex : 0;

    // Runs the browser OAuth login through the loopback service, with a Cancel button on the
    // info bar while the browser holds it.
    private async Task<(bool Ok, string Error)> RunOAuthLoginAsync(Provider provider)
    {
        // Reset for every run so an earlier abandonment does not hide this one.
        _browserLoginAbandoned = false;
        _browserLoginCts = new CancellationTokenSource();
        ErrorBar.Severity = InfoBarSeverity.Informational;
        ErrorBar.Message = Loc.T("CloudForm_WaitingForBrowser");
        ErrorBar.ActionButton = BuildAbandonButton();
        // While the browser holds the login, the bar cannot be closed; only its Cancel button ends
        // the wait.
        ErrorBar.IsClosable = false;
        ErrorBar.IsOpen = true;
        try
        {
            var loopback = App.Services.GetRequiredService<OAuthLoopbackService>();
            var tokens = await loopback.AuthorizeAsync(
                provider.OAuthType, TimeSpan.FromMinutes(5), cancellationToken: _browserLoginCts.Token);
            if (tokens is null)
                return (false, _browserLoginAbandoned ? "" : Loc.T("CloudForm_OAuthCancelled"));
            return await _grpc.LoginWithOAuthTokensAsync(provider.OAuthType, tokens);
        }
        catch (OperationCanceledException) { return (false, ""); }
        catch (Exception ex) { App.LogException(ex); return (false, ex.Message); }
        finally
        {
            ErrorBar.ActionButton = null;
            ErrorBar.IsClosable = true;
            // Puts back the error styling that Notify and the other messages expect.
            ErrorBar.Severity = InfoBarSeverity.Error;
            ErrorBar.IsOpen = false;
            // The source is disposed and cleared, so a late abandon click reaches nothing through
            // the null check.
            _browserLoginCts.Dispose();
            _browserLoginCts = null;
        }
    }

    private Button BuildAbandonButton()
    {
        var button = new Button { Content = Loc.T("Common_Cancel") };
        AutomationProperties.SetName(button, Loc.T("CloudForm_CancelSignIn"));
        ToolTipService.SetToolTip(button, Loc.T("CloudForm_CancelSignIn"));
        button.Click += (_, _) =>
        {
            _browserLoginAbandoned = true;
            // Disabled after one press so repeated clicks cannot fire again.
            button.IsEnabled = false;
            _browserLoginCts?.Cancel();
        };
        return button;
    }

    // A QR login handed back to the caller to run once this dialog has closed.
    public (string Key, string Name)? PendingQrLogin { get; private set; }

    // Local Folder needs a picked path; the server adds the folder.
    private async Task<(bool Ok, string Error)> AddLocalFolderAsync()
    {
        var path = Text("localFolderPath");
        // The path box is read-only, so an empty value only means the user never browsed.
        if (string.IsNullOrEmpty(path)) return (false, Loc.T("CloudForm_LocalFolderRequired"));
        return await _grpc.AddLocalFolderAsync(path);
    }
}
