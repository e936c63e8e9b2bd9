using System.Text;
using FenleNo.Core.Media.Asio;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Dsd;

namespace FenleNo.Core.Media.Diagnostics;

/// <summary>
/// What ASIO sees on this machine, and what it will let us do with DSD.
///
/// ASIO is COM, every driver registers under HKLM\SOFTWARE\ASIO rather than
/// with Windows Audio, and the driver's own word for what it can do has to be
/// asked of it directly. This reads the registry, tries to load every driver,
/// and reports the channel counts, latencies, buffer sizes and - the whole
/// point - whether the driver will accept <c>kAsioSetIoFormat</c> and which
/// DSD rates it will take afterwards.
/// </summary>
public static class AsioProbe
{
    /// <summary>
    /// Builds the whole report as text and returns it; the registry listing comes first so a driver
    /// that cannot load still appears, with its reason.
    /// </summary>
    public static string Run()
    {
        var report = new StringBuilder();
        report.AppendLine("ASIO NATIVE-DSD PROBE");
        report.AppendLine("=====================");
        report.AppendLine($"Process architecture : {AsioDriverEntry.ProcessMachine}");
        report.AppendLine();

        var drivers = AsioDriverRegistry.Enumerate();
        // With nothing registered there is nothing to load or query, so the report ends here
        // instead of probing an empty list.
        if (drivers.Count == 0)
        {
            report.AppendLine("No ASIO drivers are registered (HKLM\\SOFTWARE\\ASIO is empty).");
            report.AppendLine();
            report.AppendLine("Native DSD needs an ASIO driver that speaks the DSD extension -");
            report.AppendLine("usually the DAC vendor's own driver. Until one is installed, DSD");
            report.AppendLine("is delivered as DoP, which is bit-identical at the DAC.");
            return report.ToString();
        }

        report.AppendLine($"Registered drivers ({drivers.Count}):");
        foreach (var entry in drivers)
        {
            report.AppendLine($"  {entry.Name}");
            report.AppendLine($"    CLSID    : {entry.Clsid?.ToString("B") ?? "(unparseable)"}");
            report.AppendLine($"    DLL      : {entry.DllPath ?? "(missing)"}");
            report.AppendLine($"    Machine  : {entry.Machine}");
            report.AppendLine($"    Loadable : {(entry.IsLoadable ? "yes" : "NO - " + WhyNot(entry))}");
        }
        report.AppendLine();

        // Only loadable entries are examined, and each inside the shared apartment, because every
        // query after this point is a COM call.
        foreach (var entry in drivers.Where(e => e.IsLoadable))
            AsioApartment.Shared.Run(() => Examine(entry, report));

        // What would a real PlaybackAction pick?
        AudioSettings.Initialize(new Core.Services.SettingsStore());
        // The settings and device probe run after the per-driver pass, so the closing section
        // reflects the selection a playback action would make rather than the raw driver list.
        AudioDeviceManager.Shared.EnsureProbed();

        var pinned = AudioDeviceManager.Shared.Current;
        report.AppendLine($"Pinned/default output : {pinned?.Name ?? "(none)"}");
        foreach (var rate in new[] { DsdRate.Dsd64, DsdRate.Dsd128, DsdRate.Dsd256, DsdRate.Dsd512 })
        {
            var capability = AsioDsdSupport.ForDevice(pinned, rate);
            report.AppendLine($"  {DsdFormat.DisplayName(rate),-8}: " +
                              (capability == null ? "no ASIO driver - DoP/PCM fallback"
                                                  : $"native via {capability.DriverName}"));
        }

        return report.ToString();
    }

    private static string WhyNot(AsioDriverEntry entry)
    {
        // The checks run in the same order as the registration fields: with no CLSID nothing else
        // matters, and with no DLL the architecture is never compared.
        if (entry.Clsid == null) return "broken registration";
        if (entry.DllPath == null) return "DLL missing";
        return $"a {entry.Machine} DLL cannot load into a {AsioDriverEntry.ProcessMachine} process";
    }

    /// <summary>Everything that needs a COM call. Runs inside the STA.</summary>
    private static void Examine(AsioDriverEntry entry, StringBuilder report)
    {
        report.AppendLine($"-- {entry.Name} --");

        using var driver = AsioDriver.TryLoad(entry, null);
        if (driver == null) { report.AppendLine("  CoCreateInstance failed."); report.AppendLine(); return; }

        // The desktop window is passed as the owner handle because the probe has no window of its
        // own to give.
        if (!driver.Init(Native.AsioNative.GetDesktopWindow()))
        {
            report.AppendLine($"  init failed: {driver.ErrorMessage}");
            report.AppendLine();
            return;
        }

        report.AppendLine($"  Reports itself as : {driver.DriverName}");

        if (driver.Channels is (var inCount, var outCount))
            report.AppendLine($"  Channels          : {inCount} in / {outCount} out");
        if (driver.Latencies is (var inLat, var outLat))
            report.AppendLine($"  Latency           : {inLat} in / {outLat} out samples");
        if (driver.BufferSizes is (var min, var max, var preferred, var granularity))
            report.AppendLine($"  PCM buffers       : min {min}, max {max}, " +
                              $"preferred {preferred}, granularity {granularity}");

        // The whole point of this probe.
        bool claims = driver.CanDoDsd();
        report.AppendLine($"  kAsioCanDoIoFormat: {(claims ? "yes" : "refused")}");

        // Switching is tried even when the capability query refused, since a driver's answer to
        // the query and its behaviour on the switch are reported separately.
        bool switched = driver.SetIoFormat(dsd: true);
        if (!switched)
        {
            report.AppendLine($"  DSD               : NOT available (kAsioSetIoFormat refused)");
            report.AppendLine();
            return;
        }

        report.AppendLine($"  kAsioSetIoFormat  : accepted (driver is in DSD mode)");

        // kAsioCanSampleRate only means something once the driver is in DSD mode,
        // where it is expressed in DSD bits per second.
        var accepted = new List<string>();
        // DSD1024 is probed here but not in the pinned-device summary, which stops at DSD512.
        foreach (var rate in new[] { DsdRate.Dsd64, DsdRate.Dsd128, DsdRate.Dsd256, DsdRate.Dsd512, DsdRate.Dsd1024 })
        {
            if (driver.CanSampleRate(DsdFormat.BitRate(rate)))
                accepted.Add(DsdFormat.DisplayName(rate));
        }
        report.AppendLine($"  DSD rates         : {(accepted.Count > 0 ? string.Join(", ", accepted) : "none accepted")}");

        var channel = driver.DescribeOutputChannel(0);
        if (channel != null)
        {
            var type = channel.SampleType switch
            {
                0x21 => "DSDInt8MSB1 (supported)",
                0x20 => "DSDInt8LSB1 (NOT supported)",
                0x28 => "DSDInt8NER8 (NOT supported)",
                _    => $"type {channel.SampleType}",
            };
            report.AppendLine($"  DSD sample type   : {type}");
        }

        // Buffer sizes are read a second time because in DSD mode they are counted in DSD samples,
        // one bit each, rather than PCM frames.
        if (driver.BufferSizes is (var dsdMin, var dsdMax, var dsdPreferred, var dsdGranularity))
            report.AppendLine($"  DSD buffers       : min {dsdMin}, max {dsdMax}, " +
                              $"preferred {dsdPreferred}, granularity {dsdGranularity} " +
                              $"(units: DSD samples = bits)");

        report.AppendLine();
    }
}
