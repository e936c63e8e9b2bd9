/*
 * Keeps the API token list in step with the service. Each successful create, modify or remove
 * reloads the whole list through LoadAsync, while a failure only sets StatusMessage. IsEmpty is
 * raised both when the collection changes and when IsBusy flips, since it depends on both.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

/// <summary>API tokens of the service: list, create, modify and remove.</summary>
public partial class ApiTokensViewModel : ObservableObject
{
    private readonly GrpcClientService _grpc;

    public ApiTokensViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        Tokens.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEmpty));
    }

    public ObservableCollection<ApiToken> Tokens { get; } = new();

    [ObservableProperty]
    private bool _isBusy;

    partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(IsEmpty));

    /// <summary>Stays false while loading, so the empty state does not flash during a reload.</summary>
    public bool IsEmpty => !IsBusy && Tokens.Count == 0;

    [ObservableProperty]
    private string _statusMessage = "";

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var tokens = await _grpc.ListTokensAsync();
            // The list is cleared only after the fetch returns, so the old tokens stay shown while
            // waiting. If the fetch throws, the finally block still resets IsBusy and the old list
            // remains.
            Tokens.Clear();
            foreach (var token in tokens)
                Tokens.Add(token);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Creates a token; returns it (with its secret) or null after showing the error.</summary>
    public async Task<ApiToken?> CreateAsync(ApiToken request)
    {
        var (token, error) = await _grpc.CreateTokenAsync(request);
        // A null token marks a refusal, and the service's error text becomes the status message.
        if (token is null)
        {
            StatusMessage = error;
            return null;
        }
        // The reload refreshes the list, while the caller gets back the token the create call
        // returned.
        await LoadAsync();
        return token;
    }

    public async Task<bool> ModifyAsync(ApiToken token)
    {
        var (ok, message) = await _grpc.ModifyTokenAsync(token);
        if (!ok)
        {
            StatusMessage = message;
            return false;
        }
        await LoadAsync();
        return true;
    }

    public async Task<bool> RemoveAsync(string token)
    {
        // On failure it returns false without reloading, so the token stays listed.
        var (ok, message) = await _grpc.RemoveTokenAsync(token);
        if (!ok)
        {
            StatusMessage = message;
            return false;
        }
        await LoadAsync();
        return true;
    }
}
