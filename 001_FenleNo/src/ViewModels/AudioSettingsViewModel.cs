/*
 * Binds the audio settings page to the persisted AudioSettings store and the shared
 * AudioDeviceManager. On construction it loads stored options into picker indices, builds the
 * device list and starts device monitoring. After that, each generated property-changed hook
 * writes its option back, unless the _loading flag is set; the flag stops write-back while the
 * code itself assigns properties. Device-change events are marshalled to the UI thread through the
 * dispatcher before the list is rebuilt. The native DSD status is probed on a background task only
 * when DSD mode index 1 is selected, and the result is posted back through the dispatcher for
 * display.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Core.Media.Asio;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.ViewModels;

/// <summary>
/// Audio output settings: the selected output device and its capabilities,
/// which can be re-scanned, plus the DSD output mode, PCM resampling,
/// passthrough and volume control options.
/// </summary>
public partial class AudioSettingsViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Entry 0 is always AudioDeviceChoice.SystemDefault and the rest follow the manager's devices
    /// in order, so SelectedDeviceIndex indexes this collection directly.
    /// </summary>
    public ObservableCollection<AudioDeviceChoice> Devices { get; } = new();

    /// <summary>
    /// Captured at construction, so the view model must be created on the UI thread; probe results
    /// and device-change refreshes are posted through it.
    /// </summary>
    private readonly DispatcherQueue _dispatcher =
        DispatcherQueue.GetForCurrentThread();
    /// <summary>
    /// Starts true so the assignments made by Load and RefreshDevices during construction are not
    /// written back to AudioSettings; the constructor clears it afterwards. Methods that raise it
    /// temporarily save and restore the previous value, so it stays true while construction is
    /// still running.
    /// </summary>
    private bool _loading = true;

    [ObservableProperty] private int _selectedDeviceIndex;

    [ObservableProperty] private string _deviceName = "";
    [ObservableProperty] private string _deviceKind = "";
    [ObservableProperty] private string _deviceSampleRates = "—";
    [ObservableProperty] private string _deviceBitDepth = "—";
    [ObservableProperty] private string _deviceChannels = "—";
    [ObservableProperty] private string _deviceLatency = "—";
    [ObservableProperty] private string _deviceDopRates = "";
    [ObservableProperty] private string _devicePassthrough = "";
    [ObservableProperty] private bool _deviceSupportsDop;
    [ObservableProperty] private bool _deviceHasHardwareVolume;
    [ObservableProperty] private bool _hasNoDevice = true;

    [ObservableProperty] private int _dsdModeIndex;
    [ObservableProperty] private string _nativeDsdStatusTitle = "";
    [ObservableProperty] private string _nativeDsdStatusDetail = "";
    [ObservableProperty] private bool _nativeDsdAvailable;
    [ObservableProperty] private int _dopVersionIndex;
    [ObservableProperty] private double _dsdGainDb;
    [ObservableProperty] private int _resamplingIndex;
    [ObservableProperty] private int _targetRateIndex;
    [ObservableProperty] private bool _exclusiveMode;
    [ObservableProperty] private int _passthroughModeIndex;
    [ObservableProperty] private int _volumeModeIndex;

    /// <summary>
    /// Choices for the resampling target. TargetRateIndex 0 means no fixed target (stored as 0), so
    /// list entry i is shown at index i+1; for example, 96000 is entry 3 and index 4.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<int> TargetRates { get; } =
        new[] { 44100, 48000, 88200, 96000, 176400, 192000, 352800, 384000, 705600, 768000 };

    /// <summary>
    /// Load runs before RefreshDevices while _loading is still true, so neither the stored values
    /// nor the restored selection are written back. RefreshNativeDsdStatus runs after the flag is
    /// cleared and does anything only if the loaded DSD mode is native.
    /// </summary>
    public AudioSettingsViewModel()
    {
        Devices.Add(AudioDeviceChoice.SystemDefault);
        AudioDeviceManager.Shared.DevicesChanged += OnDevicesChanged;
        AudioDeviceManager.Shared.StartMonitoring();
        Load();
        RefreshDevices();
        _loading = false;

        RefreshNativeDsdStatus();
    }

    public void Dispose()
    {
        AudioDeviceManager.Shared.DevicesChanged -= OnDevicesChanged;
    }

    /// <summary>
    /// Rebuilding the list redoes the device captions, and the empty property name tells bindings
    /// that every property changed, so the computed descriptions call Loc.T again. The DSD status
    /// is then probed again.
    /// </summary>
    public void RefreshLocalizedText()
    {
        RefreshDevices();
        OnPropertyChanged(string.Empty);
        RefreshNativeDsdStatus();
    }

    public Visibility DeviceVisibility => HasNoDevice ? Visibility.Collapsed : Visibility.Visible;
    public Visibility NoDeviceVisibility => HasNoDevice ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The handler changes no bindable state itself; it only queues RefreshDevices on the captured
    /// dispatcher.
    /// </summary>
    private void OnDevicesChanged(object? sender, EventArgs e)
    {
        _dispatcher.TryEnqueue(RefreshDevices);
    }

    /// <summary>
    /// Forces the manager to rescan and rebuilds the list. When native DSD mode is selected, it
    /// also reruns the ASIO probe with argument true on a worker task, then refreshes the status on
    /// the UI thread, which probes again with false.
    /// </summary>
    [RelayCommand]
    private void RescanDevices()
    {
        AudioDeviceManager.Shared.Refresh();
        RefreshDevices();
        if (DsdModeIndex == 1)
        {
            Task.Run(() => AsioDsdSupport.Probe(true))
                .ContinueWith(_ => _dispatcher.TryEnqueue(RefreshNativeDsdStatus));
        }
    }

    /// <summary>
    /// Clears the stored unsupported DoP rates for the current device, passing a null Id when there
    /// is none, then rescans so the capability text reflects the cleared list.
    /// </summary>
    [RelayCommand]
    private void ResetDeviceCapabilities()
    {
        AudioSettings.ClearUnsupportedDopRates(
            AudioDeviceManager.Shared.Current?.Id);
        RescanDevices();
    }

    /// <summary>
    /// Rebuilds the list with _loading forced on, so clearing and reselecting neither writes the
    /// selection back nor triggers OnSelectedDeviceIndexChanged's refreshes. Capabilities are
    /// refreshed explicitly at the end instead.
    /// </summary>
    private void RefreshDevices()
    {
        var mgr = AudioDeviceManager.Shared;
        var pinned = AudioSettings.OutputDeviceId;

        var wasLoading = _loading;
        _loading = true;
        Devices.Clear();
        Devices.Add(AudioDeviceChoice.SystemDefault);
        foreach (var d in mgr.Devices)
        {
            // The caption joins rates, bit depth and an optional DoP marker with middle dots; with
            // MaxBitDepth 24 and DoP support it reads "<rates> · 24-bit · DoP".
            var caps = d.SupportsDop
                ? $"{d.SampleRatesCompact} · {d.MaxBitDepth}-bit · DoP"
                : $"{d.SampleRatesCompact} · {d.MaxBitDepth}-bit";
            Devices.Add(new AudioDeviceChoice(d.Id, d.Name, caps, d.IsDefault));
        }
        // A null pinned Id means the system default at index 0. FindIndex returns -1 when the
        // pinned device is gone, and the next step maps that to 0.
        var saved = pinned is null
            ? 0
            : Devices.ToList().FindIndex(d => d.Id == pinned);
        SelectedDeviceIndex = saved < 0 ? 0 : saved;
        _loading = wasLoading;

        RefreshCapabilities();
    }

    /// <summary>
    /// Shows AudioDeviceManager.Shared.Current, not the list entry at SelectedDeviceIndex. With no
    /// current device it resets every field to placeholders and turns off the DoP and
    /// hardware-volume flags.
    /// </summary>
    private void RefreshCapabilities()
    {
        var d = AudioDeviceManager.Shared.Current;
        HasNoDevice = d is null;
        if (d is null)
        {
            DeviceName = Loc.T("Audio_NoDevice");
            DeviceChannels = DeviceLatency =
                DeviceBitDepth = DeviceSampleRates = "—";
            DeviceDopRates = "";
            DevicePassthrough = "";
            DeviceSupportsDop = false;
            DeviceHasHardwareVolume = false;
            return;
        }

        // The adapter is appended only when it is non-empty and differs from the name; name
        // "Speakers" with adapter "USB DAC" gives "Speakers · USB DAC".
        DeviceName = d.Adapter is { Length: > 0 } adapter && adapter != d.Name
            ? $"{d.Name} · {adapter}"
            : d.Name;

        // Any kind not listed falls through to the unknown label.
        var kind = d.Kind switch
        {
            AudioDeviceKind.Usb => "Audio_KindUsb",
            AudioDeviceKind.Bluetooth => "Audio_KindBluetooth",
            AudioDeviceKind.Hdmi => "Audio_KindHdmi",
            AudioDeviceKind.SpdIf => "Audio_KindSpdif",
            AudioDeviceKind.Network => "Audio_KindNetwork",
            AudioDeviceKind.BuiltIn => "Audio_KindBuiltIn",
            _ => "Audio_KindUnknown"
        };
        DeviceKind = Loc.T(kind);
        DeviceSampleRates = d.SampleRatesCompact;
        DeviceBitDepth = $"{d.MaxBitDepth}-bit";
        DeviceChannels = d.ChannelCount.ToString();
        DeviceLatency = d.LatencyDisplay;
        DeviceSupportsDop = d.SupportsDop;
        DeviceDopRates = d.SupportsDop ? d.DopRatesDisplay : Loc.T("Audio_DopUnsupported");
        DeviceHasHardwareVolume = d.HasHardwareVolume;
        DevicePassthrough = d.SupportsPassthrough ? d.PassthroughDisplay : Loc.T("");

        // The DoP version is stored per device. _loading is raised around the assignment so that
        // showing the stored value does not save it again through OnDopVersionIndexChanged. V1_1
        // maps to index 1 and any other value to 0.
        var dopVersion = AudioSettings.GetDopVersion(d.Id);
        var was = _loading;
        _loading = true;
        DopVersionIndex = dopVersion == DopVersion.V1_1 ? 1 : 0;
        _loading = was;
    }

    /// <summary>
    /// Index 0 and any unlisted index describe Auto, matching Load and OnDsdModeIndexChanged, which
    /// both treat unknown values as Auto.
    /// </summary>
    public string DsdModeDescription => Loc.T(DsdModeIndex switch
    {
        1 => "Audio_DsdModeNativeDescription",
        2 => "Audio_DsdModeDopDescription",
        3 => "Audio_DsdModePcmDescription",
        _ => "Audio_DsdModeAutoDescription"
    });

    public Visibility NativeDsdWarningVisibility =>
        DsdModeIndex == 1 ? Visibility.Visible : Visibility.Collapsed;

    public InfoBarSeverity NativeDsdStatusSeverity =>
        NativeDsdAvailable ? InfoBarSeverity.Success : InfoBarSeverity.Warning;

    /// <summary>
    /// Returns at once unless native mode is selected. The current device is captured on the UI
    /// thread before the task starts, while the probe and the DSD64 match run off it. Overlapping
    /// calls each post their own result, so the last one enqueued sets the displayed status.
    /// </summary>
    private void RefreshNativeDsdStatus()
    {
        if (DsdModeIndex != 1)
            return;

        NativeDsdStatusTitle = Loc.T("Audio_NativeDsdChecking");
        NativeDsdStatusDetail = "";
        var device = AudioDeviceManager.Shared.Current;
        Task.Run(() =>
        {
            var report = AsioDsdSupport.Probe(false);
            var chosen = AsioDsdSupport.ForDevice(device, DsdRate.Dsd64);
            _dispatcher.TryEnqueue(() => PresentNativeDsdStatus(report, chosen, device));
        });
    }

    /// <summary>
    /// Picks one explanation in priority order: a driver matched to the device; a DSD-capable
    /// driver that does not match this device; a rejected driver built for a different machine than
    /// this process; any other rejected driver; or no driver at all.
    /// </summary>
    private void PresentNativeDsdStatus(
        AsioDsdReport report,
        AsioDsdCapability? chosen,
        AudioDeviceInfo? device)
    {
        if (chosen is not null)
        {
            NativeDsdAvailable = true;
            NativeDsdStatusTitle = Loc.T("Audio_NativeDsdAvailable");
            NativeDsdStatusDetail = string.Format(
                Loc.T("Audio_NativeDsdAvailableDetail"), chosen.DriverName, chosen.RatesDisplay);
            return;
        }

        NativeDsdAvailable = false;
        NativeDsdStatusTitle = Loc.T("Audio_NativeDsdUnavailable");
        if (report.Capable.Count > 0)
        {
            NativeDsdStatusDetail = string.Format(
                Loc.T("Audio_NativeDsdNoMatchDetail"),
                report.Capable[0].DriverName, device?.Name ?? "");
            return;
        }

        // Only rejected entries with a CLSID and a DLL path count as architecture mismatches, so
        // incomplete registrations fall through to the generic rejected message.
        var wrongArch = report.Rejected.FirstOrDefault(r =>
            r.Entry is not null &&
            r.Entry.Clsid is not null && r.Entry.DllPath is not null &&
            r.Entry.Machine != AsioDriverEntry.ProcessMachine);
        if (wrongArch is not null)
        {
            NativeDsdStatusDetail = string.Format(
                Loc.T("Audio_NativeDsdWrongArchDetail"),
                wrongArch.Entry.Name, wrongArch.Entry.Machine,
                AsioDriverEntry.ProcessMachine);
        }
        else if (report.Rejected.Count > 0)
        {
            NativeDsdStatusDetail = string.Format(
                Loc.T("Audio_NativeDsdNoDsdDetail"),
                report.Rejected[0].Entry.Name);
        }
        else
        {
            NativeDsdStatusDetail = Loc.T("Audio_NativeDsdNoDriverDetail");
        }
    }

    /// <summary>
    /// The target-rate picker is hidden only for resampling index 2 (Never).
    /// </summary>
    public Visibility TargetRateVisibility =>
        ResamplingIndex == 2 ? Visibility.Collapsed : Visibility.Visible;

    public string PassthroughModeDescription => Loc.T(PassthroughModeIndex switch
    {
        1 => "Audio_PassthroughOffDescription",
        2 => "Audio_PassthroughForceDescription",
        _ => "Audio_PassthroughAutoDescription"
    });

    public string VolumeModeDescription => Loc.T(VolumeModeIndex == 1
        ? "Audio_VolumeModeDacDescription"
        : "Audio_VolumeModeAppDescription");

    /// <summary>
    /// Maps each stored enum to its picker index; these indices must stay in step with the reverse
    /// switches in the change handlers below.
    /// </summary>
    private void Load()
    {
        DsdModeIndex = AudioSettings.DsdOutputMode switch
        {
            DsdOutputMode.Native => 1,
            DsdOutputMode.Dop => 2,
            DsdOutputMode.Pcm => 3,
            _ => 0
        };

        ResamplingIndex = AudioSettings.PcmResampling switch
        {
            PcmResamplingMode.Always => 1,
            PcmResamplingMode.Never => 2,
            _ => 0
        };
        var target = AudioSettings.TargetSampleRate;
        var at = TargetRates.ToList().IndexOf(target);
        // A stored rate of 0, or one not in TargetRates, shows as index 0; for example, 44100 is
        // at position 0 and shows as index 1.
        TargetRateIndex = target > 0 && at >= 0 ? at + 1 : 0;

        PassthroughModeIndex = AudioSettings.PassthroughMode switch
        {
            PassthroughMode.Off => 1,
            PassthroughMode.Force => 2,
            _ => 0
        };

        ExclusiveMode = AudioSettings.ExclusiveMode;
        VolumeModeIndex = AudioSettings.VolumeControlMode == VolumeControlMode.Dac
            ? 1
            : 0;
        DsdGainDb = AudioSettings.DsdGainDb;
    }

    /// <summary>
    /// Ignores any index outside Devices, such as -1. Otherwise it pins the chosen device's Id and
    /// refreshes the capabilities and the DSD status.
    /// </summary>
    partial void OnSelectedDeviceIndexChanged(int value)
    {
        if (_loading || value < 0 || value >= Devices.Count) return;
        AudioSettings.OutputDeviceId = Devices[value].Id;
        RefreshCapabilities();
        RefreshNativeDsdStatus();
    }

    /// <summary>
    /// The two visibility properties are computed, so they must be notified whenever HasNoDevice
    /// changes.
    /// </summary>
    partial void OnHasNoDeviceChanged(bool value)
    {
        OnPropertyChanged(nameof(DeviceVisibility));
        OnPropertyChanged(nameof(NoDeviceVisibility));
    }

    /// <summary>
    /// Reverses the Load mapping, so any index other than 1 to 3 is saved as Auto. Choosing native
    /// mode starts a status probe; for the other modes RefreshNativeDsdStatus returns immediately.
    /// </summary>
    partial void OnDsdModeIndexChanged(int value)
    {
        if (_loading) return;
        AudioSettings.DsdOutputMode = value switch
        {
            1 => DsdOutputMode.Native,
            2 => DsdOutputMode.Dop,
            3 => DsdOutputMode.Pcm,
            _ => DsdOutputMode.Auto
        };
        OnPropertyChanged(nameof(DsdModeDescription));
        OnPropertyChanged(nameof(NativeDsdWarningVisibility));
        RefreshNativeDsdStatus();
    }

    partial void OnNativeDsdAvailableChanged(bool value) =>
        OnPropertyChanged(nameof(NativeDsdStatusSeverity));

    /// <summary>
    /// Saved against the current device's Id, which is null when no device is present.
    /// </summary>
    partial void OnDopVersionIndexChanged(int value)
    {
        if (_loading) return;
        AudioSettings.SetDopVersion(AudioDeviceManager.Shared.Current?.Id,
            value == 1 ? DopVersion.V1_1 : DopVersion.V1_0);
    }

    partial void OnDsdGainDbChanged(double value)
    {
        if (_loading) return;
        AudioSettings.DsdGainDb = value;
    }

    partial void OnResamplingIndexChanged(int value)
    {
        if (_loading) return;
        AudioSettings.PcmResampling = value switch
        {
            1 => PcmResamplingMode.Always,
            2 => PcmResamplingMode.Never,
            _ => PcmResamplingMode.Auto
        };
        OnPropertyChanged(nameof(TargetRateVisibility));
    }

    /// <summary>
    /// Index 0 or an out-of-range index saves 0; index 4 saves TargetRates[3], which is 96000.
    /// </summary>
    partial void OnTargetRateIndexChanged(int value)
    {
        if (_loading) return;
        AudioSettings.TargetSampleRate =
            value > 0 && value <= TargetRates.Count ? TargetRates[value - 1] : 0;
    }

    partial void OnExclusiveModeChanged(bool value)
    {
        if (_loading) return;
        AudioSettings.ExclusiveMode = value;
    }

    partial void OnPassthroughModeIndexChanged(int value)
    {
        if (_loading) return;
        AudioSettings.PassthroughMode = value switch
        {
            1 => PassthroughMode.Off,
            2 => PassthroughMode.Force,
            _ => PassthroughMode.Auto
        };
        OnPropertyChanged(nameof(PassthroughModeDescription));
    }

    /// <summary>
    /// Index 1 saves Dac and every other index saves App, matching the Load mapping.
    /// </summary>
    partial void OnVolumeModeIndexChanged(int value)
    {
        if (_loading) return;
        AudioSettings.VolumeControlMode = value == 1
            ? VolumeControlMode.Dac
            : VolumeControlMode.App;
        OnPropertyChanged(nameof(VolumeModeDescription));
    }
}
