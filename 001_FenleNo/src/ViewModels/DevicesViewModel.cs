/*
 * Lists the online devices reported by the gRPC client service and lets one be kicked out. After a
 * successful kick the list is reloaded; after a failed one the service's message is shown.
 */
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;

namespace FenleNo.ViewModels;

/// <summary>在线设备 ViewModel：列出当前登录账户的设备，支持踢下线</summary>
public partial class DevicesViewModel : ObservableObject
{
  private readonly GrpcClientService _grpc;

  public ObservableCollection<OnlineDevice> Devices { get; } = new();

  [ObservableProperty] private bool _isBusy;
  [ObservableProperty] private string _statusMessage = "";
  /// <summary>
  /// Derived from IsBusy and the collection size and re-raised by the CollectionChanged handler and
  /// OnIsBusyChanged. It reads false while a load is running, even after Clear has emptied the
  /// list.
  /// </summary>
  public bool IsEmpty => !IsBusy && Devices.Count == 0;

  public DevicesViewModel()
  {
    _grpc = App.Services.GetRequiredService<GrpcClientService>();
    Devices.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEmpty));
  }

  [RelayCommand]
  public async Task LoadAsync()
  {
    IsBusy = true;
    try
    {
      var list = await _grpc.GetOnlineDevicesAsync();
      Devices.Clear();
      foreach (var d in list) Devices.Add(d);
    }
    finally { IsBusy = false; }
  }

  public async Task KickoutAsync(string deviceId)
  {
    // StatusMessage is set only on failure, and a later successful kick does not clear it.
    var (ok, msg) = await _grpc.KickoutDeviceAsync(deviceId);
    if (ok)
      await LoadAsync();
    else
      StatusMessage = msg;
  }

  partial void OnIsBusyChanged(bool value) => OnPropertyChanged(nameof(IsEmpty));
}
