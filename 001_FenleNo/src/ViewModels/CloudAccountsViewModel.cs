/*
 * Builds the list of cloud accounts in two phases. First it fetches the accounts, fills in storage
 * figures for those with a Path concurrently, sorts them, publishes the count to the shared
 * AppState and raises change notifications for the totals. After IsBusy is cleared it fetches
 * memberships for each account with a Path, keeps one per account in MembershipsByCloud and raises
 * MembershipsChanged. Remove and refresh actions end with a full LoadAsync.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

public partial class CloudAccountsViewModel : ObservableObject
{
    private readonly GrpcClientService _grpc;
    private readonly AppState _appState;

    public CloudAccountsViewModel()
    {
        _grpc = App.Services.GetRequiredService<GrpcClientService>();
        _appState = App.Services.GetRequiredService<AppState>();
        CloudApis.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEmpty));
    }

    [ObservableProperty]
    private bool _isBusy;

    partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(IsEmpty));

    public bool IsEmpty => !IsBusy && CloudApis.Count == 0;

    [ObservableProperty]
    private string _statusMessage = "";

    [ObservableProperty]
    private CloudApi? _selectedApi;

    public ObservableCollection<CloudApi> CloudApis { get; } = new();

    /// <summary>
    /// Keyed by cloud Id, with entries only for accounts that have a Path and at least one
    /// membership. The dictionary is not observable, so MembershipsChanged is the only signal that
    /// it changed.
    /// </summary>
    public Dictionary<string, CloudMembership> MembershipsByCloud { get; } = new();

    /// <summary>
    /// These totals are recalculated on every read, and NotifyTotals must be called whenever
    /// CloudApis changes.
    /// </summary>
    public long TotalStorageUsed => CloudApis.Sum(c => c.UsedSpace);
    public long TotalStorageAvailable => CloudApis.Sum(c => c.TotalSpace);
    /// <summary>
    /// The check avoids a division by zero. For example, 30 used of 120 available gives 0.25.
    /// </summary>
    public double TotalUsageFraction =>
        TotalStorageAvailable <= 0 ? 0 : (double)TotalStorageUsed / TotalStorageAvailable;
    public string TotalStorageText =>
        $"{ByteFormatter.Format(TotalStorageUsed)} / {ByteFormatter.Format(TotalStorageAvailable)}";

    /// <summary>
    /// Invoked after memberships finish loading.
    /// </summary>
    public event EventHandler? MembershipsChanged;

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var apis = await _grpc.GetAllCloudApisAsync();

            // Accounts whose space request returns null keep the sizes they came with, and the
            // values are written before the objects enter CloudApis.
            await Task.WhenAll(apis.Where(a => !string.IsNullOrEmpty(a.Path)).Select(async api =>
            {
                var info = await _grpc.GetSpaceInfoAsync(api.Path!);
                if (info == null) return;
                api.TotalSpace = info.TotalSpace;
                api.UsedSpace = info.UsedSpace;
            }));

            CloudApis.Clear();
            // Sorted case-insensitively by cloud name, then by user name.
            foreach (var api in apis
                .OrderBy(a => a.CloudName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(a => a.UserName, StringComparer.OrdinalIgnoreCase))
            {
                CloudApis.Add(api);
            }

            _appState.CloudApiCount = CloudApis.Count;

            NotifyTotals();
        }
        finally
        {
            // The membership load runs after this block, so the list is shown first, and an
            // exception while listing skips the membership load entirely.
            IsBusy = false;
        }

        // Fetch membership info after the list is visible.
        await LoadMembershipsAsync();
    }

    /// <summary>
    /// Fetches membership details for each registered cloud in parallel and updates
    /// <see cref="MembershipsByCloud"/>, then fires <see cref="MembershipsChanged"/>.
    /// </summary>
    private async Task LoadMembershipsAsync()
    {
        // ToList takes a snapshot, so changes to CloudApis during the awaits do not affect which
        // accounts are queried.
        var cloudsWithPath = CloudApis.Where(c => !string.IsNullOrEmpty(c.Path)).ToList();
        var tasks = cloudsWithPath.Select(async cloud =>
        {
            var memberships = await _grpc.GetCloudMembershipsAsync(cloud.Path!);
            return (cloudId: cloud.Id, memberships);
        });

        var results = await Task.WhenAll(tasks);

        // The dictionary is cleared only after every request succeeds. If any request throws, the
        // old entries remain.
        MembershipsByCloud.Clear();
        foreach (var (cloudId, memberships) in results)
        {
            // A non-expired membership is preferred. With [expired A, active B] the result is B,
            // with [expired A, expired C] it is A, and with an empty list no entry is stored.
            var bestMembership = memberships.FirstOrDefault(m => !m.IsExpired)
                                 ?? memberships.FirstOrDefault();
            if (bestMembership != null)
                MembershipsByCloud[cloudId] = bestMembership;
        }

        MembershipsChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task RemoveAsync(CloudApi api, bool permanent)
    {
        if (api == null) return;

        // The account is identified by cloud name and user name, not by Id.
        var (ok, message) = await _grpc.RemoveCloudApiAsync(api.CloudName, api.UserName, permanent);
        if (ok)
            await LoadAsync();
        else
            StatusMessage = message;
    }

    [RelayCommand]
    private async Task RefreshSpaceAsync(CloudApi? api)
    {
        if (api == null || string.IsNullOrEmpty(api.Path)) return;
        // The returned info is discarded. LoadAsync then requests space info again for every
        // account.
        await _grpc.GetSpaceInfoAsync(api.Path);
        await LoadAsync();
    }

    private void NotifyTotals()
    {
        OnPropertyChanged(nameof(TotalStorageUsed));
        OnPropertyChanged(nameof(TotalStorageAvailable));
        OnPropertyChanged(nameof(TotalUsageFraction));
        OnPropertyChanged(nameof(TotalStorageText));
    }
}
