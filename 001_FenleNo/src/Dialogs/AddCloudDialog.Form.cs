/*
 * Holds the provider catalogue behind the add-cloud tiles and the Google Drive form with its
 * sign-in flow. AddGoogleDriveForm creates a GoogleDriveForm, stores it in _google and lays out
 * its panels. UpdateGoogleDriveForm then keeps visibility and the primary button text in step with
 * the method choice and the refresh-token box. Client id and secret can be filled from a local or
 * cloud JSON client file, both parsed by ParseGoogleClientFile. StartGoogleSignInAsync asks the
 * server for a session and sign-in address, opens the browser, and long-polls until done; a pasted
 * redirect address is a second way to finish. _googleAttempt, _googleCts, _googleSessionId and
 * _googleAuthUrl are shared by every step, and EndGoogleSignIn bumps the attempt so late awaits
 * drop their results.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using FenleNo.Components;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using VirtualKey = Windows.System.VirtualKey;
using AppFocusState = Microsoft.UI.Xaml.FocusState;

namespace FenleNo.Dialogs;

public sealed partial class AddCloudDialog
{
    // How each provider's details are entered, and which providers there are, in the order the
    // tiles show. Tile captions are the providers' brand names, which are not translated; keys
    // pick each tile's logo.

    private enum FormKind
    {
        OAuth,          // connect the browser, log in there, come back
        Qr,             // the provider's app scans a QR code
        OAuthOrQr,      // the provider has both: a choice in the form picks this time's way
        GoogleDrive,    // the user's own OAuth client, or the app's built-in one
        WebDav,         // server URL + user + password
        S3,             // endpoint + bucket + keys
        Sftp,           // host + port + user + password or key
        Ftp,            // host + port + user + password
        Smb,            // server + share + optional workgroup + user + password
        LocalFolder,    // a folder already on this machine
        RemoteFenleNo, // another FenleNo client's gRPC endpoint + token
    }

    /// <summary>
    /// OAuthType is the name handed to the loopback OAuth service and the token login; it is empty
    /// for kinds that never take that path. IsLocal sends the tile to LocalProviderGrid instead of
    /// CloudProviderGrid.
    /// </summary>
    private sealed record Provider(string Key, string Name, FormKind Kind, string OAuthType = "", bool IsLocal = false);

    /// <summary>
    /// Array order is tile order within each of the two grids. QR-only entries need no OAuthType,
    /// because a QR login is handed back through PendingQrLogin with just Key and Name.
    /// </summary>
    private static readonly Provider[] Providers =
    [
        // Cloud drives
        new("onedrive", "OneDrive", FormKind.OAuth, "onedrive"),
        new("googledrive", "Google Drive", FormKind.GoogleDrive, "google_drive"),
        new("aliyundrive", "阿里云盘 Open", FormKind.OAuthOrQr, "aliyundrive"),
        new("cloud115open", "115 Open", FormKind.OAuthOrQr, "cloud115open"),
        new("cloud189", "天翼云盘 189", FormKind.Qr),
        new("baidu", "百度网盘", FormKind.OAuth, "baidupan"),
        new("xunlei", "迅雷云盘", FormKind.OAuth, "xunlei"),
        new("cloud123", "123 云盘", FormKind.OAuth, "pan123"),
        new("guangyapan", "光鸭云盘", FormKind.OAuthOrQr, "guangyapan"),
        // Servers and local storage
        new("webdav", "WebDAV", FormKind.WebDav, IsLocal: true),
        new("fenleno", "FenleNo", FormKind.RemoteFenleNo, IsLocal: true),
        new("s3", "S3 Compatible", FormKind.S3, IsLocal: true),
        new("sftp", "SFTP", FormKind.Sftp, IsLocal: true),
        new("ftp", "FTP", FormKind.Ftp, IsLocal: true),
        new("smb", "SMB", FormKind.Smb, IsLocal: true),
        new("localfolder", "Local Folder", FormKind.LocalFolder, IsLocal: true),
    ];

    /// <summary>
    /// The Google Drive form's controls, created once and laid out by AddGoogleDriveForm.
    /// </summary>
    private sealed class GoogleDriveForm
    {
        public readonly RadioButtons Method;        // own client / official client
        public readonly StackPanel OwnClient;       // client_id + client_secret, the default
        public readonly StackPanel OfficialClient;  // notes for the built-in client
        public readonly Button ImportFile;
        public readonly Button ImportFromCloud;
        public readonly TextBox ClientId;
        public readonly PasswordBox ClientSecret;
        public readonly CheckBox HaveRefreshToken;  // reveals RefreshToken
        public readonly TextBox RefreshToken;
        /// <summary>
        /// Not readonly: BuildOwnClientPanel assigns both after construction, from
        /// AddProxyExpander.
        /// </summary>
        public CloudConfigDialog.ProxyFields ApiProxy;
        public CloudConfigDialog.ProxyFields DataProxy;
        public readonly StackPanel Waiting;         // the sign-in step
        public readonly TextBox RedirectedUrl;
        public readonly Button Finish;
        public readonly Button OpenAgain;
        public readonly Button CancelSignIn;

        /// <summary>
        /// Index 1 is the second item AddGoogleDriveForm adds, the built-in client; index 0 is the
        /// user's own client.
        /// </summary>
        public bool UsesOfficialClient => Method.SelectedIndex == 1;
        /// <summary>
        /// The refresh-token box lives in the own-client panel, so a check left on while the
        /// built-in client is chosen is ignored here.
        /// </summary>
        public bool UsesRefreshToken => !UsesOfficialClient && HaveRefreshToken.IsChecked == true;

        /// <summary>
        /// Only creates the controls; items, event handlers and layout come from
        /// AddGoogleDriveForm, BuildOwnClientPanel and BuildWaitingPanel.
        /// </summary>
        public GoogleDriveForm()
        {
            Method = new RadioButtons { Header = Loc.T("GoogleDrive_Method") };
            OwnClient = new StackPanel { Spacing = 12 };
            OfficialClient = new StackPanel { Spacing = 12, Visibility = Visibility.Collapsed };
            ImportFile = new Button { Content = Loc.T("GoogleDrive_ImportClientFile") };
            ImportFromCloud = new Button { Content = Loc.T("GoogleDrive_ChooseFromCloud") };
            ClientId = new TextBox { Header = Loc.T("GoogleDrive_ClientId"), PlaceholderText = "….apps.googleusercontent.com", IsSpellCheckEnabled = false };
            ClientSecret = new PasswordBox { Header = Loc.T("GoogleDrive_ClientSecret") };
            HaveRefreshToken = new CheckBox { Content = Loc.T("GoogleDrive_HaveRefreshToken") };
            RefreshToken = new TextBox { Header = Loc.T("GoogleDrive_RefreshToken"), IsSpellCheckEnabled = false, Visibility = Visibility.Collapsed };
            Waiting = new StackPanel { Spacing = 10, Visibility = Visibility.Collapsed };
            RedirectedUrl = new TextBox { Header = Loc.T("GoogleDrive_RedirectedUrl"), PlaceholderText = "http://127.0.0.1:…/?state=…&code=…", IsSpellCheckEnabled = false };
            // Starts disabled; the RedirectedUrl TextChanged handler enables it once the pasted
            // text is not blank.
            Finish = new Button { Content = Loc.T("GoogleDrive_Finish"), IsEnabled = false };
            OpenAgain = new Button { Content = Loc.T("GoogleDrive_OpenAgain") };
            CancelSignIn = new Button { Content = Loc.T("CloudForm_CancelSignIn") };
        }
    }

    private static Brush VariantBrush => (Brush)Application.Current.Resources["CDOnSurfaceVariantBrush"];

    /// <summary>
    /// Secondary-coloured wrapping text for notes and hints; hints pass 12 for a smaller size.
    /// </summary>
    private static TextBlock WrappedText(string text, double fontSize = 14) => new()
    {
        Text = text,
        FontSize = fontSize,
        TextWrapping = TextWrapping.Wrap,
        Foreground = VariantBrush
    };

    private void AddGoogleDriveForm()
    {
        // _google is set before anything else, because UpdateGoogleDriveForm does nothing while it
        // is null.
        var form = _google = new GoogleDriveForm();
        form.Method.Items.Add(Loc.T("GoogleDrive_OwnClient"));
        form.Method.Items.Add(Loc.T("GoogleDrive_OfficialClient"));
        // The selection is set before SelectionChanged is subscribed, so the initial choice does
        // not run the handler.
        form.Method.SelectedIndex = 0;
        AutomationProperties.SetName(form.Method, Loc.T("GoogleDrive_Method"));
        form.Method.SelectionChanged += (_, _) => { ErrorBar.IsOpen = false; UpdateGoogleDriveForm(); };
        FormFields.Children.Add(form.Method);

        BuildOwnClientPanel(form);
        FormFields.Children.Add(form.OwnClient);
        form.OfficialClient.Children.Add(WrappedText(Loc.T("GoogleDrive_OfficialClientNote")));
        form.OfficialClient.Children.Add(WrappedText(Loc.T("CloudForm_OAuthExplanation")));
        FormFields.Children.Add(form.OfficialClient);
        // Applies the initial visibility and button text. ShowForm has already set _provider by
        // now, so the button-text branch runs.
        UpdateGoogleDriveForm();
    }

    // The user's own client needs a Google OAuth client created once in their own project, so
    // the panel links the setup guide first, and the client file fills both fields below it.
    private void BuildOwnClientPanel(GoogleDriveForm form)
    {
        var panel = form.OwnClient;
        panel.Children.Add(WrappedText(Loc.T("GoogleDrive_OwnClientIntro")));
        // A translation that is not an absolute address falls back to GuideUrlFallback.
        if (!Uri.TryCreate(Loc.T("GoogleDrive_GuideUrl"), UriKind.Absolute, out var guideUri))
            guideUri = new Uri(GuideUrlFallback);
        var guideLink = new HyperlinkButton
        {
            Content = new TextBlock { Text = Loc.T("GoogleDrive_SetupGuide"), TextWrapping = TextWrapping.Wrap }
        };
        guideLink.Click += async (_, _) => await Windows.System.Launcher.LaunchUriAsync(guideUri);
        AutomationProperties.SetName(guideLink, Loc.T("GoogleDrive_SetupGuide"));
        ToolTipService.SetToolTip(guideLink, guideUri.ToString());
        panel.Children.Add(guideLink);

        var filesRow = new StackPanel { Spacing = 6 };
        filesRow.Children.Add(new TextBlock { Text = Loc.T("GoogleDrive_ClientFile") });
        AutomationProperties.SetName(form.ImportFile, Loc.T("GoogleDrive_ImportClientFile"));
        AutomationProperties.SetHelpText(form.ImportFile, Loc.T("GoogleDrive_ClientFileHint"));
        form.ImportFile.Click += async (_, _) => await ImportGoogleClientFileAsync(form);
        AutomationProperties.SetName(form.ImportFromCloud, Loc.T("GoogleDrive_ChooseFromCloud"));
        AutomationProperties.SetHelpText(form.ImportFromCloud, Loc.T("GoogleDrive_ClientFileHint"));
        form.ImportFromCloud.Click += (_, _) => ChooseGoogleClientFileFromCloud(form);
        var fileButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        fileButtons.Children.Add(form.ImportFile);
        fileButtons.Children.Add(form.ImportFromCloud);
        filesRow.Children.Add(fileButtons);
        filesRow.Children.Add(WrappedText(Loc.T("GoogleDrive_ClientFileHint"), 12));
        panel.Children.Add(filesRow);

        AutomationProperties.SetName(form.ClientId, Loc.T("GoogleDrive_ClientId"));
        panel.Children.Add(form.ClientId);
        AutomationProperties.SetName(form.ClientSecret, Loc.T("GoogleDrive_ClientSecret"));
        panel.Children.Add(form.ClientSecret);
        form.HaveRefreshToken.Checked += (_, _) => UpdateGoogleDriveForm();
        form.HaveRefreshToken.Unchecked += (_, _) => UpdateGoogleDriveForm();
        panel.Children.Add(form.HaveRefreshToken);
        AutomationProperties.SetName(form.RefreshToken, Loc.T("GoogleDrive_RefreshToken"));
        panel.Children.Add(form.RefreshToken);

        // Both expanders sit inside the own-client panel. Only the own-client paths read them:
        // StartGoogleSignInAsync and AddGoogleDriveWithRefreshTokenAsync.
        form.ApiProxy = AddProxyExpander(panel, "CloudConfig_ApiProxy");
        form.DataProxy = AddProxyExpander(panel, "CloudConfig_DataProxy");

        // The waiting panel is also inside OwnClient. Switching to the built-in client would hide
        // it, which is why SetGoogleInputsEnabled disables Method during a sign-in.
        BuildWaitingPanel(form);
        panel.Children.Add(form.Waiting);
    }

    // A collapsed-by-default proxy field set, for forms with no stored account to edit.
    private static CloudConfigDialog.ProxyFields AddProxyExpander(Panel parent, string labelKey)
    {
        var content = new StackPanel { Spacing = 10 };
        var expander = new Expander
        {
            Header = Loc.T(labelKey),
            Content = content,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetName(expander, Loc.T(labelKey));
        parent.Children.Add(expander);
        // No stored settings to edit here.
        return new CloudConfigDialog.ProxyFields(content, null, labelKey);
    }

    private void BuildWaitingPanel(GoogleDriveForm form)
    {
        // A spinner beside an announced waiting note.
        var header = new Grid { ColumnSpacing = 10 };
        // An auto-width column for the spinner and a star column so the note takes the rest and
        // wraps.
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var ring = new ProgressRing { IsActive = true, Width = 20, Height = 20 };
        // A raw accessibility view keeps the spinner out of the screen reader's view, leaving only
        // the note to be read.
        AutomationProperties.SetAccessibilityView(ring, AccessibilityView.Raw);
        header.Children.Add(ring);
        var waitingText = new TextBlock { Text = Loc.T("GoogleDrive_Waiting"), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        // A polite live region lets the note be read without interrupting what the reader is
        // saying.
        AutomationProperties.SetLiveSetting(waitingText, AutomationLiveSetting.Polite);
        Grid.SetColumn(waitingText, 1);
        header.Children.Add(waitingText);
        form.Waiting.Children.Add(header);
        // When the browser's redirect does not reach the app, pasting the address it landed on
        // finishes the sign-in.
        form.Waiting.Children.Add(WrappedText(Loc.T("GoogleDrive_PasteHint"), 12));
        AutomationProperties.SetName(form.RedirectedUrl, Loc.T("GoogleDrive_RedirectedUrl"));
        AutomationProperties.SetHelpText(form.RedirectedUrl, Loc.T("GoogleDrive_PasteHint"));
        // The Enter handler below relies on this: Finish is enabled exactly when the trimmed paste
        // is not empty.
        form.RedirectedUrl.TextChanged += (_, _) => form.Finish.IsEnabled = form.RedirectedUrl.Text.Trim().Length > 0;
        form.RedirectedUrl.PreviewKeyDown += async (_, e) =>
        {
            if (e.Key != VirtualKey.Enter || !form.Finish.IsEnabled) return;   // disabled = empty
            // Marking the key handled stops it from being routed further once the paste is being
            // submitted.
            e.Handled = true;
            await SubmitPastedGoogleAddressAsync(form);
        };
        form.Waiting.Children.Add(form.RedirectedUrl);
        form.Finish.Style = (Style)Application.Current.Resources["AccentButtonStyle"];
        AutomationProperties.SetName(form.Finish, Loc.T("GoogleDrive_Finish"));
        form.Finish.Click += async (_, _) => await SubmitPastedGoogleAddressAsync(form);
        AutomationProperties.SetName(form.OpenAgain, Loc.T("GoogleDrive_OpenAgain"));
        form.OpenAgain.Click += async (_, _) =>
        {
            // Called before the browser is reopened, in the same order as StartGoogleSignInAsync.
            OAuthLoopbackService.AllowReturnToForeground();
            await OpenGoogleSignInPageAsync();
        };
        AutomationProperties.SetName(form.CancelSignIn, Loc.T("CloudForm_CancelSignIn"));
        form.CancelSignIn.Click += (_, _) =>
        {
            // Ending the attempt collapses the waiting panel, which may hold focus, so focus moves
            // back to the client id field.
            EndGoogleSignIn();
            form.ClientId.Focus(AppFocusState.Programmatic);
        };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttons.Children.Add(form.Finish);
        buttons.Children.Add(form.OpenAgain);
        buttons.Children.Add(form.CancelSignIn);
        form.Waiting.Children.Add(buttons);
    }

    private void UpdateGoogleDriveForm()
    {
        var form = _google;
        // Null when another provider's form is shown or before AddGoogleDriveForm has run.
        if (form == null) return;
        form.OwnClient.Visibility = form.UsesOfficialClient ? Visibility.Collapsed : Visibility.Visible;
        form.OfficialClient.Visibility = form.UsesOfficialClient ? Visibility.Visible : Visibility.Collapsed;
        form.RefreshToken.Visibility = form.UsesRefreshToken ? Visibility.Visible : Visibility.Collapsed;
        // The button text is only written while the Google Drive form is the one on screen.
        if (_provider?.Kind == FormKind.GoogleDrive) PrimaryButtonText = GooglePrimaryButtonText();
    }

    /// <summary>
    /// A null _google falls through to the sign-in text. The built-in client is checked first, but
    /// UsesRefreshToken already excludes it.
    /// </summary>
    private string GooglePrimaryButtonText() => _google switch
    {
        { UsesOfficialClient: true } => Loc.T("CloudForm_Continue"),
        { UsesRefreshToken: true } => Loc.T("Cloud_Connect"),
        _ => Loc.T("GoogleDrive_SignIn")
    };

    /// <summary>
    /// OnSubmit uses this to send the built-in client through RunOAuthLoginAsync with the
    /// provider's OAuthType.
    /// </summary>
    private bool UsesGoogleOfficialClient(Provider provider) =>
        provider.Kind == FormKind.GoogleDrive && _google is { UsesOfficialClient: true };

    // The client_secret_….apps.googleusercontent.com.json file Google offers for a desktop
    // ("installed") client fills both fields.
    private async Task ImportGoogleClientFileAsync(GoogleDriveForm form)
    {
        try
        {
            var picker = new FileOpenPicker();
            picker.FileTypeFilter.Add(".json");
            // A desktop file picker must be tied to a window handle. It uses the dialog's handle
            // if given, else the main window's; with neither, initialization is skipped.
            var hwnd = _windowHandle != 0 ? _windowHandle : App.MainWindow is { } w ? WinRT.Interop.WindowNative.GetWindowHandle(w) : 0;
            if (hwnd != 0) WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
            var file = await picker.PickSingleFileAsync();
            // A cancelled pick leaves the fields untouched.
            if (file == null) return;
            ApplyGoogleClientFile(form, await Windows.Storage.FileIO.ReadTextAsync(file));
        }
        catch (Exception ex) { App.LogException(ex); ShowFormError(Loc.T("GoogleDrive_ClientFileInvalid")); }
    }

    private void ApplyGoogleClientFile(GoogleDriveForm form, string text)
    {
        // Returns without an error, so an import that finishes mid sign-in is silently dropped.
        if (_googleCts != null) return;   // a sign-in in flight holds the values it started with
        // On a failed parse the fields keep their old values and only the error is shown.
        if (ParseGoogleClientFile(text) is { } parsed)
        {
            form.ClientId.Text = parsed.ClientId;
            form.ClientSecret.Password = parsed.ClientSecret;
            ErrorBar.IsOpen = false;
            return;
        }
        ShowFormError(Loc.T("GoogleDrive_ClientFileInvalid"));
    }

    private void ChooseGoogleClientFileFromCloud(GoogleDriveForm form)
    {
        // A picker already hosted means a second click is ignored.
        if (PickerHost.Child != null) return;
        var title = Loc.T("GoogleDrive_ChooseClientFileTitle");
        var picker = new FolderPickerDialog(XamlRoot, title, "/", FolderPickerMode.Cloud,
            pickFileExtensions: ["json"]);
        // The callback receives the picked path, or null or empty when the picker is dismissed
        // (see OnCloudClientFilePicked).
        var body = picker.DetachForHosting(path => OnCloudClientFilePicked(form, path));
        // The picker takes the form's place while it is open.
        body.HorizontalAlignment = HorizontalAlignment.Stretch;
        body.VerticalAlignment = VerticalAlignment.Stretch;
        // NaN width and height mean automatic size, so the picker fills PickerHost instead of
        // keeping a fixed dialog size.
        body.Width = double.NaN;
        body.Height = double.NaN;
        void FocusFirstFocusableElement(object sender, RoutedEventArgs e)
        {
            // Unsubscribes itself so focus is placed only on the first load.
            body.Loaded -= FocusFirstFocusableElement;
            if (Microsoft.UI.Xaml.Input.FocusManager.FindFirstFocusableElement(body) is Control control)
                control.Focus(AppFocusState.Programmatic);
        }
        body.Loaded += FocusFirstFocusableElement;
        PickerHost.Child = body;
        FormStep.Visibility = Visibility.Collapsed;
        PickerHost.Visibility = Visibility.Visible;
        Title = title;
        // A ContentDialog hides a button whose text is empty, so only the picker's own controls
        // stay usable.
        PrimaryButtonText = "";
        CloseButtonText = "";
        picker.BeginHosted();
    }

    private async void OnCloudClientFilePicked(GoogleDriveForm form, string? path)
    {
        // Guards against a second callback: the first one clears Child, and later ones return
        // here.
        if (PickerHost.Child == null) return;
        PickerHost.Child = null;
        PickerHost.Visibility = Visibility.Collapsed;
        FormStep.Visibility = Visibility.Visible;
        Title = Loc.T("Cloud_Add");
        CloseButtonText = Loc.T("Common_Cancel");
        // Restores the primary button text that was blanked when the picker opened.
        UpdateGoogleDriveForm();
        form.ImportFromCloud.Focus(AppFocusState.Programmatic);
        // Null or empty means the picker was dismissed without a choice.
        if (string.IsNullOrEmpty(path)) return;
        await ImportGoogleClientFileFromCloudAsync(form, path);
    }

    private async Task ImportGoogleClientFileFromCloudAsync(GoogleDriveForm form, string path)
    {
        ErrorBar.IsOpen = false;
        // Both import buttons stay disabled for the read, so two imports cannot overlap.
        form.ImportFile.IsEnabled = false;
        form.ImportFromCloud.IsEnabled = false;
        string? content = null;
        try { content = await ReadCloudTextAsync(path, CloudClientFileReadCap); }
        catch (Exception ex) { App.LogException(ex); }
        finally
        {
            if (_googleCts == null)   // a sign-in that started during the read holds the inputs
            {
                form.ImportFile.IsEnabled = true;
                form.ImportFromCloud.IsEnabled = true;
            }
        }
        // Null covers a thrown exception as well as the no-URL and failed-status returns of
        // ReadCloudTextAsync.
        if (content == null) ShowFormError(Loc.T("GoogleDrive_CloudReadFailed"));
        else ApplyGoogleClientFile(form, content);
    }

    // Reads at most maxBytes of a cloud file through its download URL, without a temp file.
    private async Task<string?> ReadCloudTextAsync(string path, int maxBytes)
    {
        // One 60-second token spans the URL lookup, the request and the body read together; the
        // HttpClient timeout is a second 60-second bound.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        var info = await _grpc.GetDownloadUrlInfoAsync(path, timeout.Token);
        // A null result or an empty URL template both mean the file cannot be read this way.
        if (info is not { UrlPathTemplate: { Length: > 0 } template }) return null;
        var url = App.Services.GetRequiredService<MediaSourceResolver>().ResolveStreamUrl(template);
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        // Reading only the headers first lets the body be streamed, so the byte cap below actually
        // limits what is pulled.
        using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
        if (!response.IsSuccessStatusCode) return null;
        await using var stream = await response.Content.ReadAsStreamAsync(timeout.Token);
        // The buffer is the cap. The loop stops when it is full or the stream ends, so a
        // 100000-byte file yields its first 65536 bytes, which then fail to parse as JSON.
        var buffer = new byte[maxBytes];
        var total = 0;
        while (total < buffer.Length)
        {
            var n = await stream.ReadAsync(buffer.AsMemory(total), timeout.Token);
            if (n == 0) break;
            total += n;
        }
        // Decodes only the bytes actually read; any byte-order mark is left for
        // ParseGoogleClientFile to strip.
        return System.Text.Encoding.UTF8.GetString(buffer, 0, total);
    }

    // Google's download is a JSON object holding the OAuth client under "installed". Nothing
    // else in it is used here.
    private static (string ClientId, string ClientSecret)? ParseGoogleClientFile(string text)
    {
        try
        {
            // A leading byte-order mark character is removed before parsing.
            using var doc = JsonDocument.Parse(text.TrimStart('\uFEFF'));
            // Every test must pass: root object, "installed" object, and both values strings. A
            // file whose client sits under any other top-level key yields null.
            if (doc.RootElement.ValueKind == JsonValueKind.Object
                && doc.RootElement.TryGetProperty("installed", out var installed)
                && installed.ValueKind == JsonValueKind.Object
                && installed.TryGetProperty("client_id", out var id) && id.ValueKind == JsonValueKind.String
                && installed.TryGetProperty("client_secret", out var secret) && secret.ValueKind == JsonValueKind.String)
                return (id.GetString() ?? "", secret.GetString() ?? "");
        }
        catch (JsonException) { }
        // Null means "not a usable client file", and callers show an error.
        return null;
    }

    // A proxy set to none is sent as no proxy at all.
    private static ProxyInfo? ProxyOrNull(CloudConfigDialog.ProxyFields? fields)
    {
        // Null fields, or a build that returns null, give no proxy.
        var info = fields?.Build();
        // A proxy of type Noproxy is sent as null, the same as leaving it unset.
        return info == null || info.ProxyType == ProxyType.Noproxy ? null : info;
    }

    private async Task StartGoogleSignInAsync(GoogleDriveForm form)
    {
        // Ends any earlier attempt first; that increments _googleAttempt, so the number taken next
        // is new and older awaits see the mismatch.
        CancelGoogleSignIn();
        var attempt = ++_googleAttempt;
        var cts = _googleCts = new CancellationTokenSource();
        ErrorBar.IsOpen = false;
        // Inputs and the primary button stay disabled until EndGoogleSignIn re-enables them.
        SetGoogleInputsEnabled(form, false);
        OAuthLoopbackService.AllowReturnToForeground();
        try
        {
            var started = await _grpc.LoginGoogleDriveStartAsync(
                form.ClientId.Text.Trim(), form.ClientSecret.Password.Trim(),
                ProxyOrNull(form.ApiProxy), ProxyOrNull(form.DataProxy), cts.Token);
            // The dialog moved on during the start call (Back, Close, another tile), so the result
            // is dropped.
            if (attempt != _googleAttempt) return;
            if (!started.Success)
            {
                EndGoogleSignIn();
                ShowFormError(GoogleErrorText(started.ErrorKind, started.ErrorMessage));
                return;
            }
            // Kept for the paste fallback and for Open again.
            _googleSessionId = started.SessionId;
            _googleAuthUrl = started.AuthUrl;
            ShowGoogleWaiting(form);
            await OpenGoogleSignInPageAsync();
            // Runs until done, failed or superseded, and StartGoogleSignInAsync stays pending for
            // that whole time.
            await PollGoogleSignInAsync(attempt, started.SessionId, cts.Token);
        }
        catch (Exception ex)
        {
            // Cancellation from EndGoogleSignIn lands here with the attempt already bumped, so
            // nothing is shown.
            if (attempt != _googleAttempt) return;
            App.LogException(ex);
            EndGoogleSignIn();
            ShowFormError(ex.Message);
        }
    }

    // Long-polls until the sign-in is done. Each window is bounded, so the Stopwatch marks a
    // call that returned instantly with nothing to be paced rather than hammered.
    private async Task PollGoogleSignInAsync(int attempt, string sessionId, CancellationToken ct)
    {
        LoginGoogleDriveFinishResult? result = null;
        // EndGoogleSignIn both bumps the attempt and cancels the token, so either check ends the
        // loop.
        while (attempt == _googleAttempt && !ct.IsCancellationRequested)
        {
            var asked = Stopwatch.StartNew();
            try
            {
                // An empty pasted address with GooglePollSeconds (20) asks the server to wait up
                // to that long for the browser.
                result = await _grpc.LoginGoogleDriveFinishAsync(sessionId, "", GooglePollSeconds, ct);
            }
            catch when (ct.IsCancellationRequested || attempt != _googleAttempt) { break; }
            catch (Grpc.Core.RpcException ex) when (ex.StatusCode is Grpc.Core.StatusCode.DeadlineExceeded or Grpc.Core.StatusCode.Unavailable)
            { // a transient failure: wait and poll again
                try { await Task.Delay(TimeSpan.FromSeconds(3), ct); }
                catch (OperationCanceledException) { break; }
                continue;
            }
            catch (Grpc.Core.RpcException ex)
            {
                EndGoogleSignIn();
                ShowFormError(string.IsNullOrEmpty(ex.Status.Detail) ? Loc.T("Cloud_AddFailed") : ex.Status.Detail);
                break;
            }
            // Not done means the window passed without the browser finishing, so the loop asks
            // again.
            if (result.Done)
            {
                CompleteGoogleSignIn(attempt, result);
                return;
            }
            // Answers in under a second are followed by a one-second pause, so an immediate
            // not-done reply is asked at most about once a second; a full 20-second window needs
            // no pause.
            if (asked.Elapsed < TimeSpan.FromSeconds(1))
                try { await Task.Delay(TimeSpan.FromSeconds(1), ct); } catch (OperationCanceledException) { break; }
            result = null;
        }
    }

    // The panel's paste fallback: the address the browser landed on finishes the sign-in when
    // the redirect did not reach the app.
    private async Task SubmitPastedGoogleAddressAsync(GoogleDriveForm form)
    {
        // Needs both values: _googleCts is set when a start begins, but the session id only once
        // the server has answered.
        if (_googleSessionId is not { } sessionId || _googleCts is not { } cts) return;
        var pasted = form.RedirectedUrl.Text.Trim();
        if (pasted.Length == 0) return;
        var attempt = _googleAttempt;
        ErrorBar.IsOpen = false;
        form.Finish.IsEnabled = false;
        try
        {
            // A wait of 0 with the pasted address asks the server to finish from that address
            // instead of waiting.
            var result = await _grpc.LoginGoogleDriveFinishAsync(sessionId, pasted, 0, cts.Token);
            if (attempt != _googleAttempt) return;
            // An unreadable paste leaves the sign-in running so the user can paste again. Any
            // other result goes to CompleteGoogleSignIn, which acts only on done results.
            if (!result.Success && result.ErrorKind == "pasted_url_invalid")
            {
                ShowFormError(GoogleErrorText(result.ErrorKind, result.ErrorMessage));
                return;
            }
            CompleteGoogleSignIn(attempt, result);
        }
        catch (Exception ex)
        {
            // A cancelled token means the sign-in was ended while the call ran, so nothing is
            // shown.
            if (attempt != _googleAttempt || cts.IsCancellationRequested) return;
            App.LogException(ex);
            ShowFormError(ex is Grpc.Core.RpcException { Status.Detail: { Length: > 0 } detail } ? detail : Loc.T("Cloud_AddFailed"));
        }
        finally
        {
            // After a superseded attempt, EndGoogleSignIn has already cleared the box, so Finish
            // is left alone.
            if (attempt == _googleAttempt)
                form.Finish.IsEnabled = form.RedirectedUrl.Text.Trim().Length > 0;
        }
    }

    private void CompleteGoogleSignIn(int attempt, LoginGoogleDriveFinishResult result)
    {
        // The poll and the paste can both finish; EndGoogleSignIn bumps the attempt, so whichever
        // arrives second returns here.
        if (attempt != _googleAttempt || !result.Done) return; // a superseded attempt completed late
        EndGoogleSignIn();
        if (result.Success)
        {
            // Read by the dialog's caller once it closes.
            Succeeded = true;
            Announce(Loc.T("GoogleDrive_Added"), AutomationNotificationKind.ActionCompleted,
                AutomationNotificationProcessing.ImportantMostRecent);
            OAuthLoopbackService.ReturnToApp();
            // Closing runs the Closed handler's CancelGoogleSignIn, which does nothing because
            // _googleCts is already null.
            Hide();
        }
        else ShowFormError(GoogleErrorText(result.ErrorKind, result.ErrorMessage));
    }

    // Opens the sign-in address in the default browser, falling back to the shell.
    private async Task OpenGoogleSignInPageAsync()
    {
        // After EndGoogleSignIn the address is empty, so this does nothing.
        if (!Uri.TryCreate(_googleAuthUrl, UriKind.Absolute, out var uri)) return;
        try
        {
            // A false result or an exception falls through to shell execution of the same address.
            if (await Windows.System.Launcher.LaunchUriAsync(uri)) return;
        }
        catch (Exception ex) { App.LogException(ex); }
        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex) { App.LogException(ex); ShowFormError(ex.Message); }
    }

    private void ShowGoogleWaiting(GoogleDriveForm form)
    {
        // Clears any address left from an earlier attempt before focus moves to the paste box.
        form.RedirectedUrl.Text = "";
        form.Finish.IsEnabled = false;
        form.Waiting.Visibility = Visibility.Visible;
        form.RedirectedUrl.Focus(AppFocusState.Programmatic);
        Announce(Loc.T("GoogleDrive_Waiting"), AutomationNotificationKind.Other,
            AutomationNotificationProcessing.ImportantAll);
    }

    // Every exit of an attempt - done, cancelled, failed, back, or Close - funnels here, so the
    // long-poll cannot outlive the dialog.
    private void EndGoogleSignIn()
    {
        // The increment comes before Cancel, so awaits resuming from the cancellation already see
        // a newer attempt.
        _googleAttempt++;
        _googleCts?.Cancel();
        _googleCts = null;
        _googleSessionId = null;
        _googleAuthUrl = "";
        if (_google is { } form)
        {
            form.Waiting.Visibility = Visibility.Collapsed;
            form.RedirectedUrl.Text = "";
            SetGoogleInputsEnabled(form, true);
        }
    }

    private void CancelGoogleSignIn()
    {
        // Only ends a sign-in that is in flight, so the attempt number and input states are
        // untouched otherwise.
        if (_googleCts != null) EndGoogleSignIn();
    }

    private void SetGoogleInputsEnabled(GoogleDriveForm form, bool enabled)
    {
        form.Method.IsEnabled = enabled;
        form.ImportFile.IsEnabled = enabled;
        form.ImportFromCloud.IsEnabled = enabled;
        form.ClientId.IsEnabled = enabled;
        form.ClientSecret.IsEnabled = enabled;
        form.HaveRefreshToken.IsEnabled = enabled;
        // The primary button is included, so Add cannot start a second sign-in while one is
        // running.
        IsPrimaryButtonEnabled = enabled;
    }

    private async Task<(bool Ok, string Error)> AddGoogleDriveWithRefreshTokenAsync()
    {
        // With no Google form the empty error becomes the generic failure text in OnSubmit.
        if (_google is not { } form) return (false, "");
        return await _grpc.LoginGoogleDriveRefreshTokenAsync(
            form.ClientId.Text.Trim(), form.ClientSecret.Password.Trim(), form.RefreshToken.Text.Trim(),
            ProxyOrNull(form.ApiProxy), ProxyOrNull(form.DataProxy));
    }

    // The server's error_kinds, restated as sentences; the server message shows through as-is.
    private static string GoogleErrorText(string? kind, string message) => kind switch
    {
        "invalid_client_id" => Loc.T("GoogleDrive_Err_InvalidClientId"),
        "access_denied" => Loc.T("GoogleDrive_Err_AccessDenied"),
        "drive_not_granted" => Loc.T("GoogleDrive_Err_DriveNotGranted"),
        "invalid_client" => Loc.T("GoogleDrive_Err_InvalidClient"),
        "code_expired" => Loc.T("GoogleDrive_Err_CodeExpired"),
        "no_refresh_token" => Loc.T("GoogleDrive_Err_NoRefreshToken"),
        "drive_api_disabled" => Loc.T("GoogleDrive_Err_DriveApiDisabled"),
        "network" => Loc.T("GoogleDrive_Err_Network"),
        "session_expired" => Loc.T("GoogleDrive_Err_SessionExpired"),
        "pasted_url_invalid" => Loc.T("GoogleDrive_Err_PastedUrlInvalid"),
        _ => string.IsNullOrEmpty(message) ? Loc.T("Cloud_AddFailed") : message
    };

    // Shows an error in the info bar, closing it first so a repeated error opens it again.
    private void ShowFormError(string message)
    {
        ErrorBar.IsOpen = false;
        Notify(message, InfoBarSeverity.Error);
    }

    // Raises a screen-reader notification from the form title's automation peer.
    private void Announce(string text, AutomationNotificationKind kind, AutomationNotificationProcessing processing)
    {
        // FromElement returns an existing peer or null; in that case one is created for the title.
        var peer = FrameworkElementAutomationPeer.FromElement(FormTitle)
            ?? FrameworkElementAutomationPeer.CreatePeerForElement(FormTitle);
        // The last argument is the activity id that tags these notifications for the screen
        // reader.
        peer?.RaiseNotificationEvent(kind, processing, text, "FenleNo.AddCloud.GoogleDrive");
    }
}
