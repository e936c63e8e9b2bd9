using System.Runtime.InteropServices;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Native;
using static FenleNo.Core.Native.WasapiNative;

namespace FenleNo.Core.Media.Audio;

/// <summary>
/// Which endpoints exist and what they can actually play.
///
/// WASAPI is a list of devices, not a single "the DAC", so this asks each active render endpoint
/// what it will accept by probing `IAudioClient.IsFormatSupported` in exclusive mode — the only
/// mode our queue renders in. The probe is a handful of calls and never opens a stream, so it is
/// safe to repeat.
///
/// Endpoints come and go while the application is open, so the manager watches the MMDevice
/// notifications and re-probes (debounced — a replug produces a burst of events).
/// </summary>
public sealed class AudioDeviceManager : IDisposable
{
    /// <summary>
    /// Assigned under _gate and never released except in Dispose. Enumerate fills it if
    /// StartMonitoring has not, so later probes reuse one enumerator.
    /// </summary>
    private IMMDeviceEnumerator? _enumerator;
    private NotificationClient? _notifications;
    private bool _monitoring;
    private bool _disposed;
    private readonly object _gate = new();
    /// <summary>
    /// Refresh replaces this list and never edits it, so handing the reference out under the lock
    /// gives readers a consistent snapshot.
    /// </summary>
    private List<AudioDeviceInfo> _devices = new();
    /// <summary>
    /// Serialises whole probes. Lock order is _refreshGate, then _gate; taking them the other way
    /// round could deadlock against Refresh.
    /// </summary>
    private readonly object _refreshGate = new();
    /// <summary>
    /// Stays at MinValue until the first enumeration that succeeds, so any staleness check treats
    /// the capabilities as old until then.
    /// </summary>
    private DateTime _lastProbe = DateTime.MinValue;

    public static AudioDeviceManager Shared { get; } = new();

    public event EventHandler? DevicesChanged;

    /// <summary>
    /// The last set of active endpoints, in the order the system reports them, so the list is
    /// stable enough to bind to. Empty until the first probe finishes.
    /// </summary>
    public IReadOnlyList<AudioDeviceInfo> Devices
    {
        get
        {
            lock (_gate)
            {
                // The same instance comes back until the next successful Refresh swaps in a new
                // one.
                return _devices;
            }
        }
    }

    /// <summary>The endpoint the engine will open: the pinned one if it is still present, otherwise the default.</summary>
    public AudioDeviceInfo? Current
    {
        get
        {
            // One snapshot, so the pinned lookup and the fallback read the same list.
            IReadOnlyList<AudioDeviceInfo> devices = Devices;

            string? pinned = AudioSettings.OutputDeviceId;
            if (!string.IsNullOrEmpty(pinned))
            {
                // A pinned id that is no longer active falls through to the default rather than
                // yielding null.
                AudioDeviceInfo? chosen = devices.FirstOrDefault(d => d.Id == pinned);
                if (chosen is not null)
                {
                    return chosen;
                }
            }

            // If no entry is flagged default, for example because the default query failed, the
            // first one in sorted order is used. An empty list gives null.
            return devices.FirstOrDefault(d => d.IsDefault) ?? devices.FirstOrDefault();
        }
    }

    /// <summary>True when the current endpoint looks like a dedicated audio device.</summary>
    public bool IsExternalDacConnected => Current?.IsDac == true;

    private AudioDeviceManager()
    {
        // A new pinned output changes Current, so listeners hear about it too.
        AudioSettings.OutputDeviceChanged += (_, _) => RaiseCurrentChanged();
    }

    /// <summary>
    /// Starts watching for endpoint changes. Safe to call more than once.
    ///
    /// Registration is best-effort: if the notification client cannot be registered the list is
    /// still probed once, it just will not refresh by itself.
    /// </summary>
    public void StartMonitoring()
    {
        lock (_gate)
        {
            if (_monitoring || _disposed)
            {
                return;
            }
            // Set before the background work starts, so concurrent callers start only one task. It
            // stays set even if that start fails, so a later call does not retry.
            _monitoring = true;
        }

        // Probing opens throwaway IAudioClients per endpoint, which can take a moment while a
        // driver negotiates. Keep it off whatever thread called this.
        Task.Run(() =>
        {
            try
            {
                IMMDeviceEnumerator? enumerator = WasapiNative.CreateEnumerator();
                if (enumerator is null)
                {
                    return;
                }

                // Published before registration so the Refresh below, through Enumerate, reuses
                // it.
                lock (_gate)
                {
                    _enumerator = enumerator;
                }

                var client = new NotificationClient(this);
                // An HRESULT: a negative value means failure. The client is then dropped, and the
                // probe below still runs once.
                int registered = enumerator.RegisterEndpointNotificationCallback(client);
                if (registered >= 0)
                {
                    lock (_gate)
                    {
                        // Kept only when registration succeeded, so Dispose unregisters only what
                        // was registered.
                        _notifications = client;
                    }
                }

                // Runs after registration, so a change that arrives during this first probe still
                // schedules a later one.
                Refresh();
            }
            catch (Exception ex)
            {
                MediaLog.Write($"audio device monitoring failed to start: {ex.Message}");
            }
        });
    }

    /// <summary>
    /// Re-probes every active endpoint. Synchronous and a few COM calls deep, so callers decide
    /// which thread it runs on (<see cref="StartMonitoring"/> uses the thread pool).
    /// </summary>
    public void Refresh()
    {
        // A second caller waits here and then probes again; it does not reuse the result of the
        // probe it waited on.
        lock (_refreshGate)
        {
            List<AudioDeviceInfo> next;
            try
            {
                next = Enumerate();
            }
            catch (Exception ex)
            {
                MediaLog.Write($"audio device enumeration failed: {ex.Message}");
                // The previous list stays. DevicesChanged is not raised and _lastProbe does not
                // advance.
                return;
            }

            lock (_gate)
            {
                _devices = next;
            }

            _lastProbe = DateTime.UtcNow;
        }

        // Raised outside both locks on the probing thread, often a pool thread, so handlers that
        // touch the UI have to marshal. Handlers can read Devices or call Refresh without
        // deadlocking.
        DevicesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Probes once if nothing is known yet.
    /// </summary>
    public void EnsureProbed()
    {
        lock (_gate)
        {
            // Fast path that skips waiting on a probe in progress.
            if (_devices.Count > 0)
            {
                return;
            }
        }

        // Waiting here lets a probe in progress finish. If it filled the list, no second probe
        // runs. An empty result counts as unprobed, so with no active outputs every call
        // enumerates again.
        lock (_refreshGate)
        {
            lock (_gate)
            {
                if (_devices.Count > 0)
                {
                    return;
                }
            }
        }

        Refresh();
    }

    /// <summary>
    /// Checks that the endpoint the engine is about to open still has what the last probe said it
    /// had, and probes again if it does not.
    ///
    /// An endpoint missing from the list is probed again right away. A digital output that
    /// reported no bitstream format is asked again in the background, but only once the last
    /// probe is older than <see cref="StaleCapability"/>.
    /// </summary>
    public void EnsureCurrentProbed()
    {
        // May block the caller for a full synchronous probe.
        EnsureProbed();

        string? pinned = AudioSettings.OutputDeviceId;
        // Unpinned means the live system default for multimedia render, asked now rather than
        // taken from the IsDefault flags. A default change that notifications have not delivered
        // yet is still caught.
        string? wanted = !string.IsNullOrEmpty(pinned) ? pinned : DefaultEndpointId();
        if (string.IsNullOrEmpty(wanted))
        {
            return;
        }

        bool known;
        lock (_gate)
        {
            known = _devices.Exists(d => d.Id == wanted);
        }

        if (!known)
        {
            MediaLog.Write($"[audio] output {wanted} is not in the probed list — re-probing");
            // Synchronous on the caller's thread, so the engine opens against the fresh list.
            Refresh();
            return;
        }

        AudioDeviceInfo? current = Current;
        if (current?.Kind is AudioDeviceKind.SpdIf or AudioDeviceKind.Hdmi && !current.SupportsPassthrough)
        {
            // A newly connected endpoint can take a moment to answer IsFormatSupported, so only
            // ask again once the last answer is genuinely stale — not on every play.
            if (DateTime.UtcNow - _lastProbe < StaleCapability)
            {
                // For example, a probe made 45 s ago is trusted and nothing happens; at 65 s a
                // background probe starts.
                return;
            }
            MediaLog.Write($"[audio] {current.Name} reported no bitstream formats — asking again in the background");
            // The current play goes ahead on the old answer; a new one arrives through
            // DevicesChanged.
            Task.Run(Refresh);
        }
    }

    private string? DefaultEndpointId()
    {
        try
        {
            // A separate enumerator from the cached one, so this asks the system as it stands now.
            IMMDeviceEnumerator? enumerator = WasapiNative.CreateEnumerator();
            if (enumerator is null)
            {
                return null;
            }
            if (enumerator.GetDefaultAudioEndpoint((int)EDataFlow.Render, (int)ERole.Multimedia, out IMMDevice device) >= 0)
            {
                try
                {
                    string? id;
                    return device.GetId(out id) >= 0 ? id : null;
                }
                finally
                {
                    Marshal.ReleaseComObject(device);
                }
            }
        }
        catch
        {
            // Assume the probed list is still right.
        }
        // Null makes EnsureCurrentProbed return without checking anything.
        return null;
    }

    private void RaiseCurrentChanged()
    {
        // The same event covers list changes and pin changes, so subscribers cannot tell which
        // happened.
        DevicesChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        IMMDeviceEnumerator? enumerator;
        NotificationClient? notifications;
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }
            // Later calls return at once, and StartMonitoring never starts again after this.
            _disposed = true;
            _monitoring = false;
            enumerator = _enumerator;
            notifications = _notifications;
            _enumerator = null;
            // Fields are cleared under the lock; the COM calls below run outside it.
            _notifications = null;
        }

        try
        {
            // Unregistering goes through the enumerator the callback was registered on, so it must
            // happen before that enumerator is released.
            if (enumerator is not null && notifications is not null)
            {
                enumerator.UnregisterEndpointNotificationCallback(notifications);
            }
        }
        catch
        {
            // Nothing more to undo if unregistering fails.
        }

        if (enumerator is not null)
        {
            Marshal.ReleaseComObject(enumerator);
        }
    }

    // ------------------------------------------------------------------------------------------
    // Enumeration and probing
    // ------------------------------------------------------------------------------------------

    private List<AudioDeviceInfo> Enumerate()
    {
        IMMDeviceEnumerator? enumerator = _enumerator ?? WasapiNative.CreateEnumerator();
        if (enumerator is null)
        {
            return new List<AudioDeviceInfo>();
        }

        lock (_gate)
        {
            // If StartMonitoring has published an enumerator meanwhile, that one stays cached;
            // this pass still uses the local one.
            _enumerator ??= enumerator;
        }

        string? defaultId = null;
        if (enumerator.GetDefaultAudioEndpoint((int)EDataFlow.Render, (int)ERole.Multimedia, out IMMDevice defaultDevice) >= 0)
        {
            // defaultId stays null when this fails, so no entry is marked default and ordering
            // starts with IsDac.
            defaultDevice.GetId(out defaultId);
            Marshal.ReleaseComObject(defaultDevice);
        }

        // Active only: disabled, unplugged and not-present endpoints never appear.
        if (enumerator.EnumAudioEndpoints((int)EDataFlow.Render, (int)DeviceStateFlags.Active, out IMMDeviceCollection collection) < 0)
        {
            return new List<AudioDeviceInfo>();
        }

        var devices = new List<AudioDeviceInfo>();
        try
        {
            collection.GetCount(out int count);
            for (int i = 0; i < count; i++)
            {
                if (collection.Item(i, out IMMDevice device) < 0)
                {
                    continue;
                }

                try
                {
                    // One driver that throws is logged and left out, rather than emptying the
                    // whole list.
                    AudioDeviceInfo? info = Probe(device, defaultId);
                    if (info is not null)
                    {
                        devices.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    MediaLog.Write($"audio device probe failed: {ex.Message}");
                }
                finally
                {
                    // Probe does not release the device, so it is released here on every path.
                    Marshal.ReleaseComObject(device);
                }
            }
        }
        finally
        {
            Marshal.ReleaseComObject(collection);
        }

        // Default first, then dedicated devices ahead of built-in ones, then by name — so the
        // list opens on the most likely choice rather than re-sorting between probes.
        return devices
            .OrderByDescending(d => d.IsDefault)
            .ThenByDescending(d => d.IsDac)
            .ThenBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    private static AudioDeviceInfo? Probe(IMMDevice device, string? defaultId)
    {
        // An endpoint without an id cannot be pinned or matched, so it is left out.
        if (device.GetId(out string? id) < 0 || string.IsNullOrEmpty(id))
        {
            return null;
        }

        string? friendlyName = null;
        string? interfaceName = null;
        string? description = null;
        uint formFactor = 0;
        byte[]? engineFormatBlob = null;
        string? busName = null;

        // If the store cannot be opened, formFactor stays 0 and the bus name null, which
        // ClassifyDevice reads as Network.
        if (device.OpenPropertyStore((int)StorageAccess.Read, out IPropertyStore store) >= 0)
        {
            try
            {
                friendlyName = WasapiNative.ReadString(store, WasapiNative.PkeyDeviceFriendlyName);
                description = WasapiNative.ReadString(store, WasapiNative.PkeyDeviceDescription);
                interfaceName = WasapiNative.ReadString(store, WasapiNative.PkeyInterfaceFriendlyName);
                busName = WasapiNative.ReadString(store, WasapiNative.PkeyDeviceEnumeratorName);
                formFactor = WasapiNative.ReadUInt32(store, WasapiNative.PkeyEndpointFormFactor);
                engineFormatBlob = WasapiNative.ReadBlob(store, WasapiNative.PkeyEngineDeviceFormat);
            }
            finally
            {
                Marshal.ReleaseComObject(store);
            }
        }

        // May be null. Then no format is probed and only the engine-format fallback below can
        // supply a rate.
        IAudioClient? client = WasapiNative.Activate<IAudioClient>(device);

        int systemChannels = ChannelsFromBlob(engineFormatBlob);
        long minDevicePeriod = 0;
        long maxDevicePeriod = 0;
        var sampleRates = new List<int>();
        var bitDepths = new List<int>();
        var dopRates = new List<DsdRate>();
        List<PassthroughCodec> passthrough = [];

        // Decided before probing because ProbePassthrough skips non-digital kinds.
        var kind = ClassifyDevice(busName, formFactor);

        TimeSpan latency = TimeSpan.Zero;
        if (client is not null)
        {
            try
            {
                // The minimum device period (GetDevicePeriod's second value; the first is the
                // default period) stands in for the endpoint's latency.
                if (client.GetDevicePeriod(out maxDevicePeriod, out minDevicePeriod) >= 0)
                {
                    // The period comes in 100-ns units, the same as TimeSpan ticks: 30000 reads as
                    // 3 ms.
                    latency = TimeSpan.FromTicks(minDevicePeriod);
                }

                ProbeFormats(client, systemChannels, sampleRates, bitDepths, dopRates);
                // Also updates LastKnownPassthrough for this id.
                passthrough = ProbePassthrough(client, kind, id);
            }
            finally
            {
                Marshal.ReleaseComObject(client);
            }
        }

        // No accepted rate — fall back to the single device format so the device still reports
        // something it plays.
        if (sampleRates.Count == 0)
        {
            // For example, an engine format of 48000 Hz at 24 bits lists just 48000 and depth 24.
            // A missing blob lists nothing, and MaxBitDepth becomes 16.
            int fallbackRate = RateFromBlob(engineFormatBlob);
            if (fallbackRate > 0)
            {
                sampleRates.Add(fallbackRate);
            }

            int fallbackDepth = BitsFromBlob(engineFormatBlob);
            if (fallbackDepth > 0)
            {
                bitDepths.Add(fallbackDepth);
            }
        }

        // DoP rates recorded as not working on this endpoint are dropped from what the probe
        // reported.
        var unsupported = AudioSettings.UnsupportedDopRates(id);
        // Keyed by endpoint id. The recorded entries are PCM carrier rates, so each DSD rate is
        // converted with DopRate before it is compared.
        if (unsupported.Count > 0)
        {
            dopRates.RemoveAll(rate => unsupported.Contains(DsdFormat.DopRate(rate)));
        }

        // DoP is carried in a PCM container, so it is only kept for endpoints that can be
        // expected to pass that container through unaltered.
        bool canCarryDsd = kind is AudioDeviceKind.Usb or AudioDeviceKind.SpdIf or AudioDeviceKind.Unknown;
        // Bluetooth, HDMI, built-in and network endpoints lose all DoP rates regardless of the
        // probe.
        if (!canCarryDsd)
        {
            dopRates.Clear();
        }

        MediaLog.Write(
            $"[audio] endpoint \"{friendlyName ?? description}\" bus={busName ?? "?"} " +
            $"formFactor={formFactor} → {kind}, {systemChannels}ch, " +
            $"bitstream: {(passthrough.Count == 0 ? "none" : PassthroughFormats.Describe(passthrough))}");

        return new AudioDeviceInfo
        {
            Id = id,
            Name = friendlyName ?? description ?? "Audio device",
            Adapter = string.IsNullOrWhiteSpace(interfaceName) ? null : interfaceName,
            Kind = kind,
            SupportedSampleRates = sampleRates,
            MaxBitDepth = bitDepths.Count > 0 ? bitDepths.Max() : 16,
            ChannelCount = systemChannels,
            Latency = latency,
            IsDefault = id == defaultId,
            DopRates = dopRates,
            // Native DSD is not probed.
            NativeDsdRates = [],
            PassthroughCodecs = passthrough,
            // Asked, not guessed.
            HasHardwareVolume = HasHardwareVolume(device),
        };
    }

    /// <summary>
    /// Finds out which rates and bit depths the endpoint will take when asked for exclusive PCM
    /// on its own channel count, falling back to stereo.
    /// </summary>
    private static void ProbeFormats(
        IAudioClient client,
        int channels,
        List<int> rates,
        List<int> depths,
        List<DsdRate> dopRates)
    {
        // Rates are tried in CandidateRates order, so SupportedSampleRates keeps that ascending
        // order.
        foreach (int rate in CandidateRates)
        {
            // Every depth is asked; the deepest one the endpoint accepts counts.
            int bestDepth = 0;
            foreach ((int containerBits, int validBits) in CandidateDepths)
            {
                if (!Accepts(client, rate, channels, containerBits, validBits))
                {
                    continue;
                }

                if (validBits > bestDepth)
                {
                    bestDepth = validBits;
                }
            }

            // If nothing at all is accepted on the native channel count, some endpoints
            // expose the format on stereo only — accept on that rather than dropping the rate.
            if (bestDepth == 0 && channels != 2)
            {
                // A rate accepted only on stereo is still listed, while ChannelCount keeps
                // reporting the native count.
                foreach ((int containerBits, int validBits) in CandidateDepths)
                {
                    if (!Accepts(client, rate, channels: 2, containerBits, validBits))
                    {
                        continue;
                    }

                    if (validBits > bestDepth)
                    {
                        bestDepth = validBits;
                    }
                }
            }

            if (bestDepth == 0)
            {
                continue;
            }

            rates.Add(rate);
            // Depths are kept distinct; only their maximum is published.
            if (!depths.Contains(bestDepth))
            {
                depths.Add(bestDepth);
            }

            // DoP needs the endpoint to take PCM at least 24 bits deep at a DoP rate.
            if (bestDepth >= 24 && DsdFormat.FromDopRate(rate) is { } rateForDop)
            {
                dopRates.Add(rateForDop);
            }
        }
    }

    private static bool Accepts(IAudioClient client, int rate, int channels, int container, int valid)
    {
        var waveFormat = WasapiNative.WaveFormatExtensibleBlob.Pcm(rate, channels, container, valid);

        int size = Marshal.SizeOf<WasapiNative.WaveFormatExtensibleBlob>();
        IntPtr buffer = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(waveFormat, buffer, false);

            // An endpoint held by another process accepts nothing here, so it lists only the
            // engine-format fallback.
            int hr = client.IsFormatSupported(
                (int)WasapiNative.AudioClientShareMode.Exclusive,
                buffer,
                out IntPtr closest);

            // Any closest match is allocated by the callee with CoTaskMem and must be freed
            // whatever hr says.
            if (closest != IntPtr.Zero)
            {
                WasapiNative.CoTaskMemFree(closest);
            }

            // Only S_OK counts. S_FALSE means the endpoint substituted something, which would
            // silently alter playback.
            return hr == 0;
        }
        catch
        {
            // A driver that throws on a sample rate it dislikes should not take the probe down.
            return false;
        }
        finally
        {
            // Freed on every path, including when IsFormatSupported throws.
            Marshal.FreeHGlobal(buffer);
        }
    }

    // ------------------------------------------------------------------------------------------
    // Classification
    // ------------------------------------------------------------------------------------------

    /// <summary>
    /// Whether the endpoint takes its volume in hardware.
    ///
    /// Querying costs an activation, so the result is kept with the rest of the probe rather than
    /// asked again at each use.
    /// </summary>
    private static bool HasHardwareVolume(IMMDevice device)
    {
        // No volume interface reads as software volume.
        IAudioEndpointVolume? volume = WasapiNative.Activate<IAudioEndpointVolume>(device);
        if (volume is null)
        {
            return false;
        }

        try
        {
            return volume.QueryHardwareSupport(out uint support) >= 0
                && (support & WasapiNative.ENDPOINT_HARDWARE_SUPPORT_VOLUME) != 0;
        }
        finally
        {
            Marshal.ReleaseComObject(volume);
        }
    }

    /// <summary>
    /// Form factors 7, 8 and 9 are checked before the bus name, so a USB device reporting SPDIF is
    /// classed SpdIf. With no known bus and an unlisted form factor the result is Unknown, which is
    /// still probed for DoP and bitstream.
    /// </summary>
    private static AudioDeviceKind ClassifyDevice(string? busName, uint formFactor)
    {
        // UnknownDigitalPassthrough, SPDIF
        if (formFactor is 7 or 8)
        {
            return AudioDeviceKind.SpdIf;
        }

        // DigitalAudioDisplayDevice
        if (formFactor == 9)
        {
            return AudioDeviceKind.Hdmi;
        }

        // The bus prefix is authoritative where it exists: a USB DAC reports form factor
        // "speakers", which is useless for deciding what to do with it.
        if (!string.IsNullOrEmpty(busName))
        {
            if (busName.StartsWith("USB", StringComparison.OrdinalIgnoreCase))
            {
                return AudioDeviceKind.Usb;
            }
            if (busName.StartsWith("BTH", StringComparison.OrdinalIgnoreCase))
            {
                return AudioDeviceKind.Bluetooth;
            }
            if (busName.StartsWith("HDAUDIO", StringComparison.OrdinalIgnoreCase))
            {
                return AudioDeviceKind.BuiltIn;
            }
        }

        return formFactor switch
        {
            0 => AudioDeviceKind.Network,   // RemoteNetworkDevice
            1 => AudioDeviceKind.BuiltIn,   // Speakers
            2 => AudioDeviceKind.BuiltIn,   // LineLevel
            3 => AudioDeviceKind.BuiltIn,   // Headphones
            5 => AudioDeviceKind.Bluetooth, // Headset
            6 => AudioDeviceKind.Bluetooth, // Handset
            _ => AudioDeviceKind.Unknown,
        };
    }

    /// <summary>
    /// Asks the endpoint which compressed formats it will take as IEC 61937 bitstream.
    ///
    /// This is a different question from the PCM probe above: PCM acceptance tells us the endpoint
    /// can play 192 kHz, bitstream acceptance tells us it can take a compressed frame without
    /// decoding it first.
    ///
    /// Only probed for endpoints that could plausibly take it — asking a USB DAC whether it likes
    /// E-AC-3 is a waste of a probe.
    /// </summary>
    private static List<PassthroughCodec> ProbePassthrough(IAudioClient client, AudioDeviceKind kind, string id)
    {
        var accepted = new List<PassthroughCodec>();

        // Bitstream goes out a digital output, so only such an endpoint — or one whose kind is
        // unknown — is asked.
        bool digitalOutput = kind is AudioDeviceKind.SpdIf or AudioDeviceKind.Hdmi or AudioDeviceKind.Unknown;
        // Returns before the cache is touched, so an entry for this id stays as it was.
        if (!digitalOutput)
        {
            return accepted;
        }

        // An endpoint held by another process answers `AUDCLNT_E_DEVICE_IN_USE`, which says
        // nothing about the format. The last known answer is kept for it below instead.
        bool busy = false;

        foreach (PassthroughCodec codec in PassthroughFormats.All)
        {
            // A Busy shape does not end the codec; its remaining shapes are still tried.
            foreach (PassthroughFormats.Shape shape in PassthroughFormats.Shapes(codec))
            {
                BitstreamAnswer answer = AcceptsBitstream(client, shape);

                if (answer == BitstreamAnswer.Busy)
                {
                    busy = true;
                    continue;
                }

                // A no for one shape still leaves the next one to try; the first yes settles the
                // codec.
                if (answer != BitstreamAnswer.Yes)
                {
                    continue;
                }

                accepted.Add(codec);
                MediaLog.Write(
                    $"[audio] passthrough accepted: {PassthroughFormats.DisplayName(codec)} " +
                    $"at {shape.LinkChannels}ch/{AudioDeviceInfo.FormatRate(shape.LinkRate)}");
                // Leaves only the shape loop; the next codec is still probed.
                break;
            }
        }

        // One yes is enough to replace the cached set with only the accepted codecs, even if other
        // shapes answered Busy.
        if (accepted.Count > 0)
        {
            // Reached only from Refresh under _refreshGate of the single Shared instance, so the
            // dictionary has one writer at a time. The cached list is the same instance that is
            // returned.
            LastKnownPassthrough[id] = accepted;
            return accepted;
        }

        // Every shape answered, and none said yes, so the cached answer is dropped.
        if (!busy)
        {
            LastKnownPassthrough.Remove(id);
            return accepted;
        }

        if (!LastKnownPassthrough.TryGetValue(id, out List<PassthroughCodec>? last))
        {
            return accepted;
        }

        MediaLog.Write(
            $"[audio] endpoint is busy and could not be asked — keeping what it said last: " +
            $"{PassthroughFormats.Describe(last)}");
        // A copy, so the caller's list and the cache never share an instance.
        return [.. last];
    }

    private enum BitstreamAnswer
    {
        No,
        Yes,
        Busy,
    }

    private static BitstreamAnswer AcceptsBitstream(IAudioClient client, PassthroughFormats.Shape shape)
    {
        var waveFormat = WasapiNative.WaveFormatIec61937Blob.Create(
            shape.SubFormat,
            shape.LinkRate,
            shape.LinkChannels,
            shape.ChannelMask,
            shape.EncodedRate,
            shape.EncodedChannels);

        int size = Marshal.SizeOf<WasapiNative.WaveFormatIec61937Blob>();
        IntPtr buffer = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(waveFormat, buffer, false);

            int hr = client.IsFormatSupported(
                (int)WasapiNative.AudioClientShareMode.Exclusive,
                buffer,
                out IntPtr closest);

            if (closest != IntPtr.Zero)
            {
                WasapiNative.CoTaskMemFree(closest);
            }

            // The answer that matters: somebody else is using the endpoint, so it cannot be asked
            // and the previous answer is still the right one.
            if (hr == unchecked((int)WasapiNative.AUDCLNT_E_DEVICE_IN_USE))
            {
                return BitstreamAnswer.Busy;
            }

            // Only S_OK counts. S_FALSE means the endpoint substituted something of its own, and
            // playing that back would be wrong without saying so.
            return hr == 0 ? BitstreamAnswer.Yes : BitstreamAnswer.No;
        }
        catch
        {
            // A driver that chokes on a format it has never seen should read as a no, not take
            // the probe down.
            return BitstreamAnswer.No;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// The codecs each endpoint last accepted, keyed by endpoint id, for when it is busy and
    /// cannot be asked.
    ///
    /// A successful probe always replaces the entry, and a probe that gets a plain no removes it.
    /// </summary>
    private static readonly Dictionary<string, List<PassthroughCodec>> LastKnownPassthrough = new();

    private static int ChannelsFromBlob(byte[]? blob)
    {
        // Read as a WAVEFORMATEX header, with nChannels at offset 2. A null or short blob gives 2,
        // and so does a mono engine format: 1 becomes 2.
        return blob is { Length: >= 4 } ? Math.Max(BitConverter.ToUInt16(blob, 2), (ushort)2) : 2;
    }

    private static int RateFromBlob(byte[]? blob)
    {
        // nSamplesPerSec at offset 4; 0 when the blob is too short, which the caller treats as no
        // fallback.
        return blob is { Length: >= 8 } ? (int)BitConverter.ToUInt32(blob, 4) : 0;
    }

    private static int BitsFromBlob(byte[]? blob)
    {
        // wBitsPerSample at offset 14, the container size; 0 when the blob is too short.
        return blob is { Length: >= 16 } ? BitConverter.ToUInt16(blob, 14) : 0;
    }

    // ------------------------------------------------------------------------------------------
    // Device change notifications
    // ------------------------------------------------------------------------------------------

    private sealed class NotificationClient(AudioDeviceManager owner) : WasapiNative.IMMNotificationClient
    {
        // USB devices enumerate, change state and raise default-device events for a noticeable
        // while; probing on each of those is wasteful, so one probe is run a short time after
        // the last event.
        private static readonly TimeSpan SettleDelay = TimeSpan.FromMilliseconds(1200);

        /// <summary>
        /// 1 while a probe is scheduled and not yet started, otherwise 0.
        /// </summary>
        private int _pending;

        public int OnDeviceStateChanged(string deviceId, int newState) => Schedule();

        public int OnDeviceAdded(string deviceId) => Schedule();

        public int OnDeviceRemoved(string deviceId) => Schedule();

        public int OnDefaultDeviceChanged(int dataFlow, int role, string? defaultDeviceId) => Schedule();

        /// <summary>
        /// Property changes never trigger a probe, so a format changed in the endpoint's settings
        /// is picked up only by the next probe.
        /// </summary>
        public int OnPropertyValueChanged(string deviceId, WasapiNative.PropertyKey key) => 0;

        private int Schedule()
        {
            // Exchange collapses a burst into one pending probe rather than many.
            if (Interlocked.Exchange(ref _pending, 1) == 1)
            {
                return 0;
            }

            Task.Run(async () =>
            {
                // The delay runs from the event that set the flag; events that arrive within it
                // are absorbed.
                await Task.Delay(SettleDelay);
                // Cleared before probing, so an event during the probe schedules another one
                // instead of being lost.
                Interlocked.Exchange(ref _pending, 0);

                try
                {
                    owner.Refresh();
                }
                catch (Exception ex)
                {
                    MediaLog.Write($"audio device refresh failed: {ex.Message}");
                }
            });

            // Always S_OK; failures are reported only through the log.
            return 0;
        }
    }

    // ------------------------------------------------------------------------------------------

    // How long a capability probe is trusted before the device is asked again.
    private static readonly TimeSpan StaleCapability = TimeSpan.FromSeconds(60);

    // PCM rates offered to exclusive mode, 44.1/48 kHz first, up to the rates only DoP uses.
    private static readonly int[] CandidateRates = [44100, 48000, 88200, 96000, 176400, 192000, 352800, 384000, 705600, 768000, 1411200, 2822400];

    // (container bits, valid bits), deepest first. Limited to whole-byte depths: 16/16 is the
    // universal fallback; 32/32 also carries 24-bit material losslessly.
    private static readonly (int Container, int Valid)[] CandidateDepths =
    [
        (32, 32),
        (32, 24),
        (24, 24),
        (16, 16),
    ];
}
