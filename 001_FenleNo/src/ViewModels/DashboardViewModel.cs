/*
 * Gathers the dashboard's figures from the gRPC client service. LoadAsync runs all the loaders at
 * once, and each loader writes its own observable property. RefreshStatsAsync repeats only the
 * run-info and download loaders. Cloud capacities are fetched per mounted path and summed with
 * saturation. Transfer counts arrive both from the run-info load and from AppState change
 * notifications, and the account status is passed on to the shared feature gate.
 */
using System.Collections.ObjectModel;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace FenleNo.ViewModels;

/// <summary>综合总览：账户、运行信息、云盘容量、统计计数、任务进度、更新提示。</summary>
public partial class DashboardViewModel : ObservableObject
{
  private readonly GrpcClientService _grpc;
  private readonly AppState _appState;

  [ObservableProperty] private AccountStatus? _accountStatus;
  [ObservableProperty] private RunInfo? _runInfo;
  [ObservableProperty] private TransferCounts _transferCounts = new();
  [ObservableProperty] private bool _isBusy;
  [ObservableProperty] private bool _hasUpdate;
  [ObservableProperty] private string _newVersion = "";
  [ObservableProperty] private int _mountCount;
  [ObservableProperty] private int _backupCount;
  [ObservableProperty] private bool _webDavEnabled;
  [ObservableProperty] private int _webDavUserCount;
  [ObservableProperty] private int _apiTokenCount;
  [ObservableProperty] private long _storageUsed;
  [ObservableProperty] private long _storageTotal;
  [ObservableProperty] private IReadOnlyList<DownloadTask> _activeDownloads = Array.Empty<DownloadTask>();

  public ObservableCollection<CloudApi> CloudApis { get; } = new();

  public DashboardViewModel()
  {
    _grpc = App.Services.GetRequiredService<GrpcClientService>();
    _appState = App.Services.GetRequiredService<AppState>();
    // Mirrors AppState's transfer counts into this view model between explicit loads, so the
    // dashboard follows changes made elsewhere.
    _appState.PropertyChanged += (_, e) =>
    {
      if (e.PropertyName == nameof(AppState.TransferCounts))
        TransferCounts = _appState.TransferCounts;
    };
  }

  [RelayCommand]
  public async Task LoadAsync()
  {
    // IsBusy stays true until all nine loaders finish. The finally resets it even when one of them
    // throws; in that case WhenAll rethrows only after the others have completed.
    IsBusy = true;
    try
    {
      await Task.WhenAll(
        LoadAccountAsync(),
        LoadRunInfoAsync(),
        LoadCloudsAsync(),
        LoadMountsAsync(),
        LoadBackupsAsync(),
        LoadWebDavAsync(),
        LoadApiTokensAsync(),
        LoadActiveDownloadsAsync(),
        CheckUpdateAsync()
      );
    }
    finally { IsBusy = false; }
  }

  /// <summary>轻量刷新：只更新会变化的统计（不重新拉云盘容量）。</summary>
  public async Task RefreshStatsAsync()
  {
    await Task.WhenAll(LoadRunInfoAsync(), LoadActiveDownloadsAsync());
  }

  private async Task LoadAccountAsync()
  {
    AccountStatus = await _grpc.GetAccountStatusAsync();
    // Hands the fresh status to the shared ProFeatureGate instance so that feature checks
    // elsewhere use it.
    FenleNo.Core.Services.ProFeatureGate.Shared.Update(AccountStatus);
  }

  private async Task LoadRunInfoAsync()
  {
    RunInfo = await _grpc.GetRunningInfoAsync();
    // Runs after the run-info call rather than alongside it. The value may later be replaced by
    // the AppState handler.
    TransferCounts = await _grpc.GetAllTasksCountAsync();
  }

  private async Task LoadCloudsAsync()
  {
    var apis = await _grpc.GetAllCloudApisAsync();
    // The collection is rebuilt before capacities are known, so items first show whatever sizes
    // the service returned and are then updated in place below.
    CloudApis.Clear();
    foreach (var a in apis) CloudApis.Add(a);
    _appState.CloudApiCount = apis.Count;

    // 容量拉取彼此独立（分别连接自己的挂载路径），并发进行，
    // 任一云盘卡死也不会阻塞其余的展示
    await Task.WhenAll(
      apis.Where(a => !string.IsNullOrEmpty(a.Path))
          .Select(async api =>
          {
            var space = await _grpc.GetSpaceInfoAsync(api.Path);
            // A null result leaves that API's existing sizes untouched, and those sizes still
            // count toward the totals below.
            if (space is null) return;
            api.TotalSpace = space.TotalSpace;
            api.UsedSpace = space.UsedSpace;
          }));

    // 借助饱和加法防止多个云盘容量叠加时溢出
    long usedSum = 0, totalSum = 0;
    foreach (var a in apis)
    {
      // Negative sizes count as zero, which also keeps b non-negative as SaturatingAdd requires.
      usedSum = SaturatingAdd(usedSum, Math.Max(0, a.UsedSpace));
      totalSum = SaturatingAdd(totalSum, Math.Max(0, a.TotalSpace));
    }
    StorageUsed = usedSum;
    StorageTotal = totalSum;

    // Raised after sizes have been written into items already in the collection, so bindings on
    // CloudApis re-read them.
    OnPropertyChanged(nameof(CloudApis));
  }

  private async Task LoadMountsAsync()
  {
    var mounts = await _grpc.GetMountPointsAsync();
    MountCount = mounts.Count;
  }

  private async Task LoadBackupsAsync()
  {
    var backups = await _grpc.GetBackupsAsync();
    BackupCount = backups.Count;
  }

  private async Task LoadWebDavAsync()
  {
    var config = await _grpc.GetDavServerConfigAsync();
    WebDavEnabled = config?.IsEnabled ?? false;

    var accounts = await _grpc.GetDavUsersAsync();
    WebDavUserCount = accounts.Count;
  }

  private async Task LoadApiTokensAsync()
  {
    var tokens = await _grpc.ListTokensAsync();
    ApiTokenCount = tokens.Count;
  }

  private async Task LoadActiveDownloadsAsync()
  {
    var result = await _grpc.GetDownloadListAsync();
    // Keeps only the first four download entries, copied into a new list so the property receives
    // a new reference.
    ActiveDownloads = result.Files.Take(4).ToList();
  }

  private async Task CheckUpdateAsync()
  {
    var (hasUpdate, version) = await _grpc.CheckUpdateAsync();
    HasUpdate = hasUpdate;
    NewVersion = version;
  }

  /// <summary>饱和加法：将溢出结果钳制到 long.MaxValue，防止越界为负数</summary>
  private static long SaturatingAdd(long a, long b)
  {
    // Comparing against long.MaxValue - b avoids computing the overflowing sum. For example, a =
    // long.MaxValue - 5 and b = 10 gives a > long.MaxValue - 10, so long.MaxValue is returned.
    if (a > long.MaxValue - b) return long.MaxValue;
    return a + b;
  }
}
