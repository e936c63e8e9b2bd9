/*
 * Loads the WebDAV server settings and user list from the backend through a gRPC client service,
 * exposes them as bindable properties, and sends edits back. LoadAsync fills every setting,
 * rebuilds the URL and user collections, and raises change notices for the computed URL
 * properties. Adding, updating and toggling a user each call LoadAsync again afterwards so the
 * screen shows backend state. All commands share IsBusy, HasError and StatusMessage for feedback.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

public partial class WebDavViewModel : ObservableObject
{
    private readonly GrpcClientService _grpc;
    private readonly BackendService _backend;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _statusMessage = "";
    [ObservableProperty] private bool _hasError;
    [ObservableProperty] private bool _serverEnabled;
    [ObservableProperty] private bool _enableFenleNoAccount;
    [ObservableProperty] private string _fenleNoAccountRootPath = "/";
    [ObservableProperty] private bool _fenleNoAccountReadOnly;
    [ObservableProperty] private bool _enableAnonymousAccess;
    [ObservableProperty] private string _anonymousRootPath = "/";
    [ObservableProperty] private bool _anonymousReadOnly = true;
    [ObservableProperty] private bool _enableAccessLog;
    [ObservableProperty] private string _serverPath = "/dav";
    [ObservableProperty] private bool _serverRunning;
    [ObservableProperty] private bool _runningInContainer;
    [ObservableProperty] private int _httpPort;

    /// <summary>
    /// These computed flags get their change notices from the CollectionChanged handlers wired in
    /// the constructor.
    /// </summary>
    public bool HasNoUsers => Users.Count == 0;
    public bool HasNoServerUrls => ServerUrls.Count == 0;
    /// <summary>
    /// Built from the backend's port rather than HttpPort, so LoadAsync raises its change notice by
    /// hand.
    /// </summary>
    public string ConnectionUrl => $"http://localhost:{_backend.EffectiveHttpPort}{ServerPath}";
    public string ContainerNote => string.Format(Loc.T("WebDav_ContainerNote"), HttpPort);

    public ObservableCollection<DavUser> Users { get; } = new();
    public ObservableCollection<string> ServerUrls { get; } = new();

    /// <summary>
    /// Services come from App.Services, which must already be built when this view model is
    /// created.
    /// </summary>
    public WebDavViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _backend = App.Services.GetRequiredService<BackendService>();
        Users.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoUsers));
        ServerUrls.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasNoServerUrls));
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        HasError = false;
        try
        {
            var config = await _grpc.GetDavServerConfigAsync();
            // A null config counts as a load failure and leaves the earlier values in place, while
            // the finally block still clears IsBusy.
            if (config == null)
            {
                HasError = true;
                StatusMessage = Loc.T("WebDav_LoadFailed");
                return;
            }

            ServerEnabled = config.IsEnabled;
            // The running state is taken from the saved enabled flag rather than reported
            // separately.
            ServerRunning = config.IsEnabled;
            ServerPath = config.ServerPath;
            EnableFenleNoAccount = config.EnableFenleNoAccount;
            FenleNoAccountRootPath = config.FenleNoAccountRootPath;
            FenleNoAccountReadOnly = config.FenleNoAccountReadOnly;
            EnableAnonymousAccess = config.EnableAnonymousAccess;
            AnonymousRootPath = config.AnonymousRootPath;
            AnonymousReadOnly = config.AnonymousReadOnly;
            EnableAccessLog = config.EnableAccessLog;
            RunningInContainer = config.RunningInContainer;
            // When the config reports no HTTP port, the backend's port is still shown in
            // ContainerNote, but the loop below adds no http URL.
            HttpPort = config.HttpPort > 0 ? config.HttpPort : _backend.EffectiveHttpPort;
            ServerUrls.Clear();
            foreach (var addr in config.LanAddresses)
            {
                if (config.HttpPort > 0)
                    ServerUrls.Add($"http://{addr}:{config.HttpPort}{ServerPath}");
                if (config.HttpsEnabled && config.HttpsPort > 0)
                    ServerUrls.Add($"https://{addr}:{config.HttpsPort}{ServerPath}");
            }
            OnPropertyChanged(nameof(ConnectionUrl));
            OnPropertyChanged(nameof(ContainerNote));

            // Users are fetched only after the config succeeds; if this call throws, the finally
            // block still clears IsBusy.
            Users.Clear();
            foreach (var user in await _grpc.GetDavUsersAsync())
                Users.Add(user);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task SaveConfigAsync()
    {
        IsBusy = true;
        try
        {
            // Only the enable and access settings are sent; the path and ports are not part of the
            // saved config.
            var (ok, msg) = await _grpc.SetDavServerConfigAsync(new DavServerConfig
            {
                IsEnabled = ServerEnabled,
                EnableFenleNoAccount = EnableFenleNoAccount,
                FenleNoAccountRootPath = FenleNoAccountRootPath,
                FenleNoAccountReadOnly = FenleNoAccountReadOnly,
                EnableAnonymousAccess = EnableAnonymousAccess,
                AnonymousRootPath = AnonymousRootPath,
                AnonymousReadOnly = AnonymousReadOnly,
                EnableAccessLog = EnableAccessLog
            });
            StatusMessage = ok ? Loc.T("WebDav_ConfigSaved") : msg;
            HasError = !ok;
            // On success the running flag follows the new setting without reloading.
            if (ok) ServerRunning = ServerEnabled;
        }
        finally { IsBusy = false; }
    }

    public async Task<(bool ok, string msg)> AddUserAsync(DavUser user)
    {
        // The backend result is returned to the caller, and the list is reloaded only when the add
        // succeeded.
        var (ok, msg) = await _grpc.AddDavUserAsync(user);
        if (ok) await LoadAsync();
        return (ok, msg);
    }

    public async Task<(bool ok, string msg)> UpdateUserAsync(DavUser user, string? password)
    {
        // ToggleUserAsync also calls this service method with a null password.
        var (ok, msg) = await _grpc.ModifyDavUserAsync(user, password);
        if (ok) await LoadAsync();
        return (ok, msg);
    }

    [RelayCommand]
    private async Task RemoveUserAsync(DavUser user)
    {
        // The command parameter can arrive as null from the binding, so it is ignored.
        if (user is null) return;
        var (ok, msg) = await _grpc.RemoveDavUserAsync(user.UserName);
        // On success the item is dropped locally instead of reloading the whole list.
        if (ok)
            Users.Remove(user);
        else
        {
            StatusMessage = msg;
            HasError = true;
        }
    }

    [RelayCommand]
    private async Task ToggleUserAsync(DavUser user)
    {
        if (user is null) return;
        // The flag is flipped before sending so the changed object is what the backend receives,
        // and it is flipped back if the call fails.
        user.IsEnabled = !user.IsEnabled;
        var (ok, msg) = await _grpc.ModifyDavUserAsync(user, null);
        if (!ok)
        {
            user.IsEnabled = !user.IsEnabled;
            StatusMessage = msg;
            HasError = true;
        }
        // The reload runs whether or not the change succeeded, replacing the list with fresh
        // backend data.
        await LoadAsync();
    }
}
