using System.Runtime.InteropServices;
using static FenleNo.Core.Native.WasapiNative;

namespace FenleNo.Core.Media.Audio;

/// <summary>
/// The player's volume in a 0–1 level, sent where <see cref="AudioSettings.VolumeControlMode"/>
/// puts it: mpv's own mixer (software), the output device's endpoint volume (hardware, the
/// player's mixer held at full scale), or nowhere while native output owns the device.
/// </summary>
public sealed class PlayerVolumeController
{
    private readonly Action<double> _applySoftware;
    private bool _picture = true;

    /// <param name="applySoftware">Sets mpv's own volume, 0–1.</param>
    public PlayerVolumeController(Action<double> applySoftware)
    {
        _applySoftware = applySoftware;
        Level = AudioSettings.Volume;
    }

    /// <summary>Raised after the level, the mute state or the routing changed.</summary>
    public event EventHandler? Changed;

    public double Level { get; private set; }

    public bool IsMuted { get; private set; }

    public VolumeRouting Routing { get; private set; }

    /// <summary>False while native DSD output owns the device and mpv's mixer plays nothing.</summary>
    public bool SoftwarePathAvailable { get; set; } = true;

    /// <summary>Works out the routing again from the settings, and applies the level along it.</summary>
    /// <param name="picture">The source shows a picture; its volume always stays in the player.</param>
    public void RefreshRouting(bool picture)
    {
        _picture = picture;
        Routing = picture ? VolumeRouting.Software
            : AudioSettings.VolumeControlMode == VolumeControlMode.Dac ? VolumeRouting.Hardware
            : SoftwarePathAvailable ? VolumeRouting.Software
            : VolumeRouting.DisabledBitPerfect;
        Apply();
    }

    /// <summary>Applies the remembered level to a newly loaded source.</summary>
    /// <param name="isPhysical">The source shows a picture (a video or either disc kind).</param>
    public void ApplyOnLoad(bool isPhysical)
    {
        Level = AudioSettings.Volume;
        RefreshRouting(isPhysical);
    }

    /// <summary>Sets the level (0–1); <paramref name="saveSoftware"/> remembers it for the next source.</summary>
    public void Set(double level, bool saveSoftware)
    {
        if (Routing == VolumeRouting.DisabledBitPerfect) return;
        Level = Math.Clamp(level, 0, 1);
        if (saveSoftware) AudioSettings.Volume = Level;
        Apply();
    }

    public void ToggleMute()
    {
        if (Routing == VolumeRouting.DisabledBitPerfect) return;
        IsMuted = !IsMuted;
        Apply();
    }

    private void Apply()
    {
        switch (Routing)
        {
            case VolumeRouting.Software:
                if (SoftwarePathAvailable || _picture) _applySoftware(IsMuted ? 0 : Level);
                break;
            case VolumeRouting.Hardware:
                if (SoftwarePathAvailable) _applySoftware(1);
                SetEndpoint(AudioSettings.OutputDeviceId, Level, IsMuted);
                break;
            default:
                if (SoftwarePathAvailable) _applySoftware(1);
                break;
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Sets the endpoint volume of the device (null: the default render device).</summary>
    private static void SetEndpoint(string? deviceId, double level, bool muted)
    {
        IMMDeviceEnumerator? enumerator;
        try { enumerator = CreateEnumerator(); }
        catch (Exception) { return; } // no Core Audio on this system
        if (enumerator is null) return;
        try
        {
            // eRender = 0, eMultimedia = 1.
            int hr = deviceId is null
                ? enumerator.GetDefaultAudioEndpoint(0, 1, out var device)
                : enumerator.GetDevice(deviceId, out device);
            if (hr < 0) return;
            try
            {
                var volume = Activate<IAudioEndpointVolume>(device);
                if (volume is null) return;
                try
                {
                    var context = Guid.Empty;
                    volume.SetMasterVolumeLevelScalar((float)level, ref context);
                    volume.SetMute(muted, ref context);
                }
                finally { Marshal.ReleaseComObject(volume); }
            }
            finally { Marshal.ReleaseComObject(device); }
        }
        finally { Marshal.ReleaseComObject(enumerator); }
    }
}
