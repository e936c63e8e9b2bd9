/*
 * Runs a step-by-step flow for adding a media server, in which the user scans for or types an
 * address, reads its public info and then signs in by password, by a code approved elsewhere, or
 * through an account service that lists linked servers. ConnectAsync and ConnectServer_ItemClick
 * set _client, _info and _kind. Each sign-in route ends in Park, which stores a Pending record and
 * shows the direct-stream step. Finish_Click then turns that record into a MediaServer and upserts
 * it with its token. SetBusy and _busy stop a second request from starting while one is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Components;
using FenleNo.Core.MediaClient;
using FenleNo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace FenleNo.Pages;

public sealed partial class MediaAddServerPage : Page, IMediaServerPage
{
    /// <summary>
    /// Always null, since no saved server exists yet while one is being added.
    /// </summary>
    public MediaServer? Server => null;

    /// <summary>
    /// Each value matches one panel, and Show makes only that panel visible.
    /// </summary>
    private enum Step { Connect, SignIn, QuickConnect, ConnectLogin, ConnectServers, DirectStream }

    /// <summary>A fully signed-in server, parked on the direct-stream step until Finish saves it.</summary>
    private sealed record Pending(string BaseUrl, string Token, string UserId, string? UserName,
                                  string? ServerId, string? Name);

    /// <summary>
    /// Taken from the app's service container in the constructor; Finish_Click saves the new server
    /// into it.
    /// </summary>
    private readonly MediaClientSession _session;
    /// <summary>
    /// Bound as ItemsSource in the constructor, so adding or clearing items updates the list on
    /// screen.
    /// </summary>
    private readonly ObservableCollection<DiscoveredServer> _discovered = new();
    private readonly ObservableCollection<EmbyConnectServer> _connectServers = new();

    /// <summary>
    /// Set only after a connect or a server exchange succeeds; the sign-in and code handlers return
    /// early while it is null, and the polling loop reads it from a background thread.
    /// </summary>
    private EmbyJellyfinClient? _client;
    private PublicSystemInfo? _info;
    private MediaServerKind _kind = MediaServerKind.Unknown;
    /// <summary>
    /// Set only by Park and cleared once Finish_Click has saved, so Finish does nothing before a
    /// sign-in completes.
    /// </summary>
    private Pending? _pending;
    /// <summary>
    /// Kept from the account sign-in because ConnectServer_ItemClick needs it to exchange a listed
    /// server for a local login.
    /// </summary>
    private string? _connectUserId;
    /// <summary>
    /// Holds at most one polling loop; StartQuickConnectPolling cancels any earlier one before it
    /// creates a new source.
    /// </summary>
    private CancellationTokenSource? _quickConnectCts;
    /// <summary>
    /// Mirrors SetBusy so the Enter-key handlers and the address box's TextChanged handler respect
    /// the busy state.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Makes auto-configuration run only the first time the toggle is turned on after each Park.
    /// </summary>
    private bool _autoConfigured;

    public MediaAddServerPage()
    {
        InitializeComponent();
        _session = App.Services.GetRequiredService<MediaClientSession>();
        DiscoveredList.ItemsSource = _discovered;
        ConnectServersList.ItemsSource = _connectServers;
        ApplyLocalization();
        Loc.I.LanguageChanged += OnLanguageChanged;
        // On unload the page unsubscribes and stops any polling, so a removed page gets no
        // language updates and leaves no poll running.
        Unloaded += (_, _) => { Loc.I.LanguageChanged -= OnLanguageChanged; CancelQuickConnectPolling(); };
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        MediaNav.SetTitle(Loc.T("Media_AddTitle"));
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
        => DispatcherQueue.TryEnqueue(ApplyLocalization);

    private void ApplyLocalization()
    {
        HeaderTitle.Text = Loc.T("Media_AddTitle");
        HeaderSubtitle.Text = Loc.T("Media_AddSubtitle");
        ScanText.Text = Loc.T("Media_AddScan");
        ScanningText.Text = Loc.T("Media_AddScanning");
        NoneFoundText.Text = Loc.T("Media_AddNoneFound");
        AddressLabel.Text = Loc.T("Media_AddAddress");
        ConnectText.Text = Loc.T("Media_AddConnect");
        EmbyConnectText.Text = Loc.T("Media_AddEmbyConnect");
        UsernameLabel.Text = Loc.T("Media_AddUsername");
        PasswordLabel.Text = Loc.T("Media_AddPassword");
        SignInText.Text = Loc.T("Media_AddSignIn");
        QuickConnectText.Text = Loc.T("Media_AddSignInWithCode");
        SignInBackText.Text = Loc.T("Common_Back");
        CodePromptText.Text = Loc.T("Media_AddCodePrompt");
        CodeWaitingText.Text = Loc.T("Media_AddCodeWaiting");
        CodeCancelText.Text = Loc.T("Common_Cancel");
        ConnectPromptText.Text = Loc.T("Media_AddEmbyConnectPrompt");
        ConnectUserLabel.Text = Loc.T("Media_AddEmbyConnectUser");
        ConnectPasswordLabel.Text = Loc.T("Media_AddPassword");
        ConnectSignInText.Text = Loc.T("Media_AddSignIn");
        ConnectBackText.Text = Loc.T("Common_Back");
        ConnectServersLabel.Text = Loc.T("Media_AddEmbyConnectServers");
        ConnectServersBackText.Text = Loc.T("Common_Back");
        DirectTitle.Text = Loc.T("Media_DirectStreamTitle");
        DirectBody.Text = Loc.T("Media_DirectStreamBody");
        // Both states get the same text, so the toggle's label does not change when it flips.
        DirectToggle.OnContent = Loc.T("Media_DirectStreamToggle");
        DirectToggle.OffContent = Loc.T("Media_DirectStreamToggle");
        AutomationProperties.SetName(DirectToggle, Loc.T("Media_DirectStreamToggle"));
        DirectHint.Text = Loc.T("Media_DirectStreamHint");
        FinishText.Text = Loc.T("Media_DirectStreamContinue");

        // These copy the label texts set above, so they must run after those assignments to get
        // the current language.
        AutomationName(AddressBox, AddressLabel.Text);
        AutomationName(UsernameBox, UsernameLabel.Text);
        AutomationName(PasswordBox, PasswordLabel.Text);
        AutomationName(ConnectUserBox, ConnectUserLabel.Text);
        AutomationName(ConnectPasswordBox, ConnectPasswordLabel.Text);
        AutomationName(DiscoveredList, Loc.T("Media_AddDiscoveredServers"));
        AutomationName(ConnectServersList, ConnectServersLabel.Text);
    }

    private static void AutomationName(FrameworkElement element, string name)
        => AutomationProperties.SetName(element, name);

    private void Show(Step step)
    {
        ConnectStep.Visibility = Vis(step == Step.Connect);
        SignInStep.Visibility = Vis(step == Step.SignIn);
        QuickConnectStep.Visibility = Vis(step == Step.QuickConnect);
        ConnectLoginStep.Visibility = Vis(step == Step.ConnectLogin);
        ConnectServersStep.Visibility = Vis(step == Step.ConnectServers);
        DirectStreamStep.Visibility = Vis(step == Step.DirectStream);
    }

    private static Visibility Vis(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    private void ClearError() => ErrorBar.IsOpen = false;

    private void ShowError(string message)
    {
        ErrorBar.Title = Loc.T("Media_AddFailed");
        ErrorBar.Message = message;
        ErrorBar.IsOpen = true;
    }

    private void SetBusy(bool busy)
    {
        _busy = busy;
        ScanButton.IsEnabled = !busy;
        // Connect also needs a non-blank address, so an address of only spaces leaves it disabled
        // even when the page is not busy.
        ConnectButton.IsEnabled = !busy && AddressBox.Text.Trim().Length > 0;
        EmbyConnectButton.IsEnabled = !busy;
        SignInButton.IsEnabled = !busy;
        QuickConnectButton.IsEnabled = !busy;
        ConnectSignInButton.IsEnabled = !busy;
        DiscoveredList.IsEnabled = !busy;
        ConnectServersList.IsEnabled = !busy;
    }

    private async void Scan_Click(object sender, RoutedEventArgs e)
    {
        ClearError();
        _discovered.Clear();
        DiscoveredList.Visibility = Visibility.Collapsed;
        NoneFoundText.Visibility = Visibility.Collapsed;
        // The list and the empty message are hidden while scanning; after the scan only one of
        // them is shown.
        ScanningRow.Visibility = Visibility.Visible;
        SetBusy(true);
        try
        {
            foreach (var server in await MediaServerDiscovery.ScanAsync())
                _discovered.Add(server);
            // Exactly one of the list or the none-found text becomes visible, depending on whether
            // anything was found.
            DiscoveredList.Visibility = Vis(_discovered.Count > 0);
            NoneFoundText.Visibility = Vis(_discovered.Count == 0);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            // Runs on success and on failure, so the spinner row is always hidden and the buttons
            // are enabled again.
            ScanningRow.Visibility = Visibility.Collapsed;
            SetBusy(false);
        }
    }

    private async void Discovered_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Clicking a found server puts its address in the box and takes the same path as typing it
        // and pressing Connect.
        if (e.ClickedItem is not DiscoveredServer server) return;
        AddressBox.Text = server.Address;
        await ConnectAsync();
    }

    private void Address_TextChanged(object sender, TextChangedEventArgs e)
        => ConnectButton.IsEnabled = !_busy && AddressBox.Text.Trim().Length > 0;

    private async void Address_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter is ignored while busy, which stops a second connect from starting over one still
        // running.
        if (e.Key != Windows.System.VirtualKey.Enter || _busy) return;
        e.Handled = true;
        await ConnectAsync();
    }

    private async void Connect_Click(object sender, RoutedEventArgs e)
        => await ConnectAsync();

    private async Task ConnectAsync()
    {
        ClearError();
        SetBusy(true);
        try
        {
            // Starts with an unknown kind; a null result means the text could not be used as an
            // address.
            var client = EmbyJellyfinClient.Create(AddressBox.Text, MediaServerKind.Unknown);
            if (client is null) { ShowError(Loc.T("Media_ErrorInvalidUrl")); return; }

            // The fields below are assigned only after this fetch succeeds, so a failed connect
            // keeps any earlier client and info.
            var info = await client.FetchPublicInfoAsync();
            _info = info;
            // The kind is read from the client only after the public info has been fetched.
            _kind = client.Kind;
            _client = client;
            // An empty server name falls back to the kind's display name.
            ServerCardName.Text = string.IsNullOrEmpty(info.ServerName) ? _kind.DisplayName() : info.ServerName;
            // TrimEnd drops the separator when the version is empty, so a display name X with no
            // version gives "X · ", which becomes "X".
            ServerCardDetail.Text = $"{_kind.DisplayName()} · {info.Version}".TrimEnd(' ', '·');
            // The code sign-in button is shown only when the server reports that this sign-in
            // method is enabled.
            QuickConnectButton.Visibility = Vis(await client.QuickConnectEnabledAsync());
            Show(Step.SignIn);
            UsernameBox.Focus(FocusState.Programmatic);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void BackToConnect_Click(object sender, RoutedEventArgs e)
    {
        ClearError();
        Show(Step.Connect);
    }

    private void BackToConnectLogin_Click(object sender, RoutedEventArgs e)
    {
        ClearError();
        Show(Step.ConnectLogin);
    }

    private void EmbyConnect_Click(object sender, RoutedEventArgs e)
    {
        ClearError();
        Show(Step.ConnectLogin);
        ConnectUserBox.Focus(FocusState.Programmatic);
    }

    private async void Password_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != Windows.System.VirtualKey.Enter || _busy) return;
        e.Handled = true;
        await SignInAsync();
    }

    private async void SignIn_Click(object sender, RoutedEventArgs e)
        => await SignInAsync();

    private async Task SignInAsync()
    {
        if (_client is null) return;
        if (UsernameBox.Text.Trim().Length == 0)
        {
            ShowError(Loc.T("Media_AddUsernameRequired"));
            return;
        }

        ClearError();
        SetBusy(true);
        try
        {
            // The username is trimmed but the password is passed exactly as typed.
            var auth = await _client.AuthenticateAsync(UsernameBox.Text.Trim(), PasswordBox.Password);
            // A reply without either an access token or a user id counts as a failed sign-in, even
            // if no exception was thrown.
            if (string.IsNullOrEmpty(auth.AccessToken) || string.IsNullOrEmpty(auth.User?.Id))
            {
                ShowError(Loc.T("Media_ErrorAuthFailed"));
                return;
            }

            Park(new Pending(_client.BaseUrl.ToString().TrimEnd('/'), auth.AccessToken,
                auth.User!.Id!, auth.User.Name, auth.ServerId, Name: null));
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async void QuickConnect_Click(object sender, RoutedEventArgs e)
    {
        if (_client is null) return;
        ClearError();
        SetBusy(true);
        try
        {
            var initiated = await _client.QuickConnectInitiateAsync();
            // Both values are needed: the code is shown to the user and the secret is used for
            // polling.
            if (string.IsNullOrEmpty(initiated.Code) || string.IsNullOrEmpty(initiated.Secret))
            {
                ShowError(Loc.T("Media_ErrorAuthFailed"));
                return;
            }
            CodeText.Text = initiated.Code;
            AutomationName(CodeText, string.Format(Loc.T("Media_AddCodeA11y"), initiated.Code));
            Show(Step.QuickConnect);
            // Polling starts only after the code step is visible; the loop runs in the background
            // and the handler returns at once.
            StartQuickConnectPolling(initiated.Secret);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void StartQuickConnectPolling(string secret)
    {
        // Any earlier loop is cancelled first, so starting a new code never leaves two loops
        // polling.
        CancelQuickConnectPolling();
        _quickConnectCts = new CancellationTokenSource();
        var ct = _quickConnectCts.Token;
        _ = Task.Run(async () =>
        {
            while (!ct.IsCancellationRequested)
            {
                // The wait is cancellable, and cancelling it throws, which ends the loop.
                try { await Task.Delay(TimeSpan.FromSeconds(3), ct); } catch { return; }
                // Checked again after the wait because cancellation or a cleared client may have
                // happened during the three seconds.
                if (ct.IsCancellationRequested || _client is null) return;
                try
                {
                    bool approved = await _client.QuickConnectApprovedAsync(secret, ct);
                    // Not yet approved, so the loop waits three seconds and asks again.
                    if (!approved) continue;
                    // Approval is handed to the UI thread because finishing changes controls; the
                    // loop then ends.
                    DispatcherQueue.TryEnqueue(async () => await FinishQuickConnectAsync(secret));
                    return;
                }
                catch (OperationCanceledException) { return; }
                catch { /* transient — keep polling until the user cancels */ }
            }
        }, ct);
    }

    private void CancelQuickConnectPolling()
    {
        // Cancel comes before Dispose so that a running loop sees the request; the method does
        // nothing when no loop exists.
        _quickConnectCts?.Cancel();
        _quickConnectCts?.Dispose();
        _quickConnectCts = null;
    }

    private async Task FinishQuickConnectAsync(string secret)
    {
        // Polling is stopped first so that no other approval handoff can follow this one.
        CancelQuickConnectPolling();
        if (_client is null) return;
        try
        {
            var auth = await _client.AuthenticateWithQuickConnectAsync(secret);
            if (string.IsNullOrEmpty(auth.AccessToken) || string.IsNullOrEmpty(auth.User?.Id))
            {
                ShowError(Loc.T("Media_ErrorAuthFailed"));
                // On any failure the user is sent back to the sign-in step, where another method
                // can be tried.
                Show(Step.SignIn);
                return;
            }
            Park(new Pending(_client.BaseUrl.ToString().TrimEnd('/'), auth.AccessToken,
                auth.User!.Id!, auth.User.Name, auth.ServerId, Name: null));
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
            Show(Step.SignIn);
        }
    }

    private void CancelQuickConnect_Click(object sender, RoutedEventArgs e)
    {
        CancelQuickConnectPolling();
        Show(Step.SignIn);
    }

    private async void ConnectSignIn_Click(object sender, RoutedEventArgs e)
    {
        // Signs in to the account service and then lists the servers linked to that account.
        if (ConnectUserBox.Text.Trim().Length == 0)
        {
            ShowError(Loc.T("Media_AddUsernameRequired"));
            return;
        }

        ClearError();
        SetBusy(true);
        try
        {
            var connect = new EmbyConnectClient();
            var auth = await connect.AuthenticateAsync(ConnectUserBox.Text.Trim(), ConnectPasswordBox.Password);
            var userId = auth.User?.Id;
            var accessToken = auth.AccessToken;
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(accessToken))
            {
                ShowError(Loc.T("Media_ErrorAuthFailed"));
                return;
            }

            _connectUserId = userId;
            // Cleared before refilling, so signing in again does not list the same servers twice.
            _connectServers.Clear();
            foreach (var server in await connect.ServersAsync(userId, accessToken))
                _connectServers.Add(server);
            Show(Step.ConnectServers);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private async void ConnectServer_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Needs both a clicked server and a user id saved from an earlier account sign-in;
        // otherwise the click is ignored.
        if (e.ClickedItem is not EmbyConnectServer server || _connectUserId is not { Length: > 0 } connectUserId)
            return;

        ClearError();
        SetBusy(true);
        try
        {
            var connect = new EmbyConnectClient();
            // The exchange gives the server's address plus a user id and token for that server.
            var (baseUrl, userId, token) = await connect.ExchangeAsync(server, connectUserId);

            // This route only leads to servers of the Emby kind, so the kind is set directly
            // rather than detected.
            _kind = MediaServerKind.Emby;
            _client = EmbyJellyfinClient.Create(baseUrl, MediaServerKind.Emby, token, userId);
            // Public info is best effort here: it is null when the client could not be created or
            // when the fetch fails.
            _info = _client is null ? null : await TryPublicInfoAsync(_client);
            Park(new Pending(baseUrl, token, userId, null,
                _info?.Id ?? server.Id, _info?.ServerName ?? server.Name));
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    private static async Task<PublicSystemInfo?> TryPublicInfoAsync(EmbyJellyfinClient client)
    {
        // Any exception becomes null, so an unreachable server does not stop the exchange from
        // being parked.
        try { return await client.FetchPublicInfoAsync(); }
        catch { return null; }
    }

    private void Park(Pending pending)
    {
        _pending = pending;
        // Resets the direct-stream step for each new sign-in: toggle off, editor hidden, no rules,
        // and auto-config allowed to run again.
        _autoConfigured = false;
        DirectToggle.IsOn = false;
        MappingEditor.Visibility = Visibility.Collapsed;
        // The editor gets the current client, so auto-config can query the newly signed-in server.
        MappingEditor.Load(Array.Empty<PathMappingRule>(), _client);
        Show(Step.DirectStream);
    }

    private async void DirectToggle_Toggled(object sender, RoutedEventArgs e)
    {
        MappingEditor.Visibility = Vis(DirectToggle.IsOn);
        // Auto-config runs only the first time the toggle is turned on; turning it off and on
        // again keeps the user's edits.
        if (DirectToggle.IsOn && !_autoConfigured)
        {
            _autoConfigured = true;
            await MappingEditor.RunAutoConfigAsync(true);
        }
    }

    private void Finish_Click(object sender, RoutedEventArgs e)
    {
        if (_pending is not Pending p) return;

        // Rules are kept only when direct streaming is on; an empty rule list is stored as null.
        var mappings = DirectToggle.IsOn ? MappingEditor.Rules : new List<PathMappingRule>();
        var server = new MediaServer
        {
            Name = p.Name ?? _info?.ServerName ?? _kind.DisplayName(),
            BaseUrl = p.BaseUrl,
            Kind = _kind,
            ServerId = p.ServerId,
            UserId = p.UserId,
            UserName = p.UserName,
            Version = _info?.Version,
            DirectStreamEnabled = DirectToggle.IsOn,
            PathMappings = mappings.Count > 0 ? mappings : null,
        };
        // The token is passed next to the server record instead of inside it; clearing _pending
        // afterwards makes a second click do nothing.
        _session.Upsert(server, p.Token);
        _pending = null;
        // The page goes back only when there is a page to return to; otherwise it stays on the
        // finished step.
        if (MediaNav.CanGoBack)
            MediaNav.GoBack();
    }
}
