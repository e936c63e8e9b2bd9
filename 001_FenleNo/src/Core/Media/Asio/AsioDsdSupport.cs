using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Dsd;

namespace FenleNo.Core.Media.Asio;

/// <summary>
/// Finds the ASIO drivers that carry DSD natively, and which rates they carry.
/// <para>
/// Each driver is examined in this order: load → Init → CanDoDsd → SetIoFormat → CanSampleRate
/// for each DSD rate → channel count → the sample type of the first OUTPUT. A driver is reported
/// only when it accepts the DSD I/O format; a driver without it is a driver we cannot use.
/// </para>
/// </summary>
public static class AsioDsdSupport
{
    // ASIOSTDSDInt8MSB1: one byte of eight DSD samples, most significant bit first.
    private const int DsdInt8Msb1 = 33;

    /// <summary>
    /// Guards _cached and serializes probes.
    /// </summary>
    private static readonly object Gate = new();
    private static readonly DsdRate[] CandidateRates =
    {
        DsdRate.Dsd64, DsdRate.Dsd128, DsdRate.Dsd256, DsdRate.Dsd512, DsdRate.Dsd1024,
    };

    private static AsioDsdReport? _cached;

    /// <summary>The report for the drivers on this machine, probing them on first use.</summary>
    public static AsioDsdReport Current => Probe(refresh: false);

    /// <summary>True once the drivers have been examined — false before any probe has run.</summary>
    public static bool HasProbed
    {
        get { lock (Gate) { return _cached != null; } }
    }

    /// <summary>
    /// The report, probing when there is none yet or <paramref name="refresh"/> asks again.
    /// The probe runs on the shared ASIO apartment, where each driver's COM object is created
    /// and destroyed.
    /// </summary>
    public static AsioDsdReport Probe(bool refresh)
    {
        lock (Gate)
        {
            if (_cached != null && !refresh)
            {
                return _cached;
            }

            // The probe runs while the lock is held, so concurrent callers wait for one result
            // instead of probing the drivers twice.
            _cached = AsioApartment.Shared.Run(ProbeOnApartment);
            return _cached;
        }
    }

    private static AsioDsdReport ProbeOnApartment()
    {
        var capable = new List<AsioDsdCapability>();
        var rejected = new List<AsioDriverRejection>();

        var drivers = AsioDriverRegistry.Enumerate();
        MediaLog.Write($"[asio] probing {drivers.Count} registered driver(s); " +
            $"this process is {AsioDriverEntry.ProcessMachine}");

        foreach (var entry in drivers)
        {
            if (!entry.IsLoadable)
            {
                // Typically a driver DLL built for another architecture: an in-process driver
                // cannot be loaded across bitness.
                rejected.Add(new AsioDriverRejection(entry, DescribeUnloadable(entry)));
                continue;
            }
            Examine(entry, capable, rejected);
        }

        foreach (var c in capable)
        {
            MediaLog.Write($"[asio] CAPABLE {c.DriverName}: {c.RatesDisplay}, {c.OutputChannels} outputs");
        }
        foreach (var r in rejected)
        {
            MediaLog.Write($"[asio] rejected {r.Entry.Name}: {r.Reason}");
        }
        return new AsioDsdReport(capable, rejected);
    }

    /// <summary>
    /// The DSD-capable driver that matches a device, among those that accept
    /// <paramref name="rate"/>; matched by the device's name and adapter through
    /// <see cref="AsioDeviceMatcher"/>.
    /// </summary>
    public static AsioDsdCapability? ForDevice(AudioDeviceInfo? device, DsdRate rate)
    {
        // Filtering by rate first means the matcher can never pick a driver that refuses this
        // rate.
        var candidates = Current.Capable.Where(c => c.Rates.Contains(rate)).ToList();
        return AsioDeviceMatcher.Match(candidates, c => c.DriverName + " " + c.Entry.Name,
            device?.Name, device?.Adapter);
    }

    // --- One driver -------------------------------------------------------------------------

    private static void Examine(
        AsioDriverEntry entry,
        List<AsioDsdCapability> capable,
        List<AsioDriverRejection> rejected)
    {
        AsioDriver? driver = null;
        try
        {
            driver = AsioDriver.TryLoad(entry, MediaLog.Write);
            if (driver is null)
            {
                rejected.Add(new AsioDriverRejection(entry, "its COM object could not be created"));
                return;
            }
            // Init is given the desktop window as its window handle.
            if (!driver.Init(FenleNo.Core.Native.AsioNative.GetDesktopWindow()))
            {
                string why = driver.ErrorMessage;
                rejected.Add(new AsioDriverRejection(entry,
                    why.Length > 0 ? "init failed: " + why : "init failed"));
                return;
            }

            // If the driver reports an empty name, the registry entry's name is used.
            string name = driver.DriverName is { Length: > 0 } n ? n : entry.Name;
            // This is read before SetIoFormat and affects only the wording of a rejection.
            bool canDoDsd = driver.CanDoDsd();

            // SetIoFormat decides; CanDoDsd only words the rejection.
            if (!driver.SetIoFormat(true))
            {
                rejected.Add(new AsioDriverRejection(entry, canDoDsd
                    ? "the driver reports DSD but refused to switch to it"
                    : "the driver has no DSD mode"));
                return;
            }

            // Rates are tested after the switch to DSD, passing each DSD rate's bit rate as the
            // sample rate.
            var rates = CandidateRates.Where(r => driver.CanSampleRate(DsdFormat.BitRate(r))).ToList();
            if (rates.Count == 0)
            {
                rejected.Add(new AsioDriverRejection(entry, "no DSD rate was accepted"));
                return;
            }

            // Missing channel information counts as zero outputs.
            int outputs = driver.Channels?.Outputs ?? 0;
            if (outputs <= 0)
            {
                rejected.Add(new AsioDriverRejection(entry, "the driver has no outputs"));
                return;
            }

            // Only the first output's type is checked. Missing information gives -1, which never
            // matches DsdInt8Msb1.
            int sampleType = driver.DescribeOutputChannel(0)?.SampleType ?? -1;
            if (sampleType != DsdInt8Msb1)
            {
                rejected.Add(new AsioDriverRejection(entry,
                    $"unsupported DSD sample type {sampleType}"));
                return;
            }

            capable.Add(new AsioDsdCapability(entry, name, rates, outputs, sampleType));
            MediaLog.Write($"[asio] {name}: DSD via ASIO, {string.Join(", ", rates.Select(DsdFormat.DisplayName))}, " +
                $"{outputs} outputs");
        }
        catch (Exception ex)
        {
            rejected.Add(new AsioDriverRejection(entry, "probe crashed: " + ex.Message));
        }
        finally
        {
            // Every loaded driver is disposed here, capable ones included. The report keeps only
            // the entry and the probed values.
            driver?.Dispose();
        }
    }

    private static string DescribeUnloadable(AsioDriverEntry entry)
    {
        if (entry.Clsid == null)
        {
            return "its registration has no usable CLSID";
        }
        if (entry.DllPath == null)
        {
            return "its DLL is missing";
        }
        // Bitness is the one structural mismatch — say it plainly rather than "could not read".
        if (entry.Machine != AsioDriverEntry.ProcessMachine)
        {
            return $"its DLL is {entry.Machine} and this app is {AsioDriverEntry.ProcessMachine} — " +
                   "an ASIO driver loads in-process and must match";
        }
        return "its DLL could not be read";
    }
}
