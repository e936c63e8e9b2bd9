using System.Globalization;
using System.Runtime.InteropServices;
using FenleNo.Core.Native;
using static FenleNo.Core.Native.WasapiNative;

namespace FenleNo.Core.Media.Audio;

/// <summary>An endpoint's own (hardware or system) volume, read and written in dB through IAudioEndpointVolume.</summary>
public static class DeviceVolume
{
    /// <summary>"-12.0 dB (range -96.0 … 0.0 dB, step 0.5 dB)", or why it cannot be read.</summary>
    public static string Describe(string endpointId)
        => WithVolume(endpointId, volume =>
        {
            if (volume.GetMasterVolumeLevel(out var level) < 0) return "level not readable";
            return volume.GetVolumeRange(out var min, out var max, out var step) < 0
                ? $"{Db(level)} dB"
                : $"{Db(level)} dB (range {Db(min)} … {Db(max)} dB, step {Db(step)} dB)";
        });

    /// <summary>
    /// Writes the current level back in dB and reads it again, reporting whether the endpoint
    /// kept it. The level is left as it was.
    /// </summary>
    public static string VerifyRoundTrip(string endpointId)
        => WithVolume(endpointId, volume =>
        {
            if (volume.GetMasterVolumeLevel(out var before) < 0) return "level not readable";
            var context = Guid.Empty;
            var hr = volume.SetMasterVolumeLevel(before, ref context);
            if (hr < 0) return $"write refused (0x{hr:X8})";
            if (volume.GetMasterVolumeLevel(out var after) < 0) return "level not readable after the write";
            return Math.Abs(after - before) < 0.01f
                ? $"ok ({Db(after)} dB kept)"
                : $"wrote {Db(before)} dB, read back {Db(after)} dB";
        });

    private static string WithVolume(string endpointId, Func<IAudioEndpointVolume, string> use)
    {
        var enumerator = CreateEnumerator();
        if (enumerator is null) return "no audio endpoint API";
        try
        {
            if (enumerator.GetDevice(endpointId, out var device) < 0) return "endpoint not found";
            try
            {
                var volume = Activate<IAudioEndpointVolume>(device);
                if (volume is null) return "no endpoint volume";
                try { return use(volume); }
                finally { Marshal.ReleaseComObject(volume); }
            }
            finally { Marshal.ReleaseComObject(device); }
        }
        catch (Exception ex) { return "failed: " + ex.Message; }
        finally { Marshal.ReleaseComObject(enumerator); }
    }

    private static string Db(float value) => value.ToString("0.0", CultureInfo.InvariantCulture);
}
