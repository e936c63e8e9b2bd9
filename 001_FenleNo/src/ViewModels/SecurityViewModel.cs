/*
 * Loads the DAV server configuration and the DAV user list from the gRPC client service into
 * bindable properties. IsBusy is set for the duration of the load.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;

namespace FenleNo.ViewModels;

public partial class SecurityViewModel : ObservableObject
{
    private readonly GrpcClientService _grpc;

    public ObservableCollection<DavUser> DavUsers { get; } = [];
    public ObservableCollection<AccountSession> Sessions { get; } = [];

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _statusMessage = "";
    [ObservableProperty] private DavServerConfig? _davConfig;

    public SecurityViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            // The configuration and users are fetched one after the other. If the configuration
            // call throws, the user list is not refreshed, and finally still clears IsBusy.
            DavConfig = await _grpc.GetDavServerConfigAsync();

            var users = await _grpc.GetDavUsersAsync();
            // Refilling in place keeps the bound collection instance.
            DavUsers.Clear();
            foreach (var u in users) DavUsers.Add(u);
        }
        finally { IsBusy = false; }
    }
}
