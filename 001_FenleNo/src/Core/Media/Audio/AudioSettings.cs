using System.Globalization;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Services;

namespace FenleNo.Core.Media.Audio;

/// <summary>
/// User-facing audio output preferences.
/// </summary>
public static class AudioSettings
{
    /// <summary>
    /// Until Initialize runs, getters return their defaults and setters store nothing, though most
    /// still raise Changed.
    /// </summary>
    private static SettingsStore? _store;

    // Stable keys. Changing one orphans a setting silently.
    private const string KeyDsdMode = "audio.dsdOutputMode";
    private const string KeyResampling = "audio.pcmResampling";
    private const string KeyTargetRate = "audio.targetSampleRate";
    private const string KeyExclusive = "audio.exclusiveMode";
    private const string KeyGain = "audio.dsdGainDb";
    private const string KeyVolumeMode = "audio.volumeControlMode";
    private const string KeyVolume = "audio.volume";
    private const string KeyDevice = "audio.outputDeviceId";
    private const string KeyPassthrough = "audio.passthroughMode";
    private const string KeyDopVersionPrefix = "audio.dopVersion.";

    /// <summary>
    /// Prefix for the per-device list of rates the device refused to
    /// carry DoP at.
    /// </summary>
    /// <remarks>
    /// Keyed by device id like <see cref="KeyDopVersionPrefix"/>, because
    /// the refusal is a property of the driver, not of the file.
    /// </remarks>
    private const string KeyUnsupportedDopPrefix = "audio.unsupportedDopRates.";

    /// <summary>The store backing every preference, shared with the rest of the app.</summary>
    public static void Initialize(SettingsStore store) => _store = store;

    /// <summary>Raised when a preference changes.</summary>
    public static event EventHandler? Changed;

    /// <summary>Raised when the saved output device changes.</summary>
    public static event EventHandler<string?>? OutputDeviceChanged;

    public static DsdOutputMode DsdOutputMode
    {
        // A missing or unparseable value reads as Auto.
        get => Enum.TryParse<DsdOutputMode>(_store?.Get(KeyDsdMode, ""), out var v) ? v : DsdOutputMode.Auto;
        set { _store?.Set(KeyDsdMode, value.ToString()); Raise(); }
    }

    /// <summary>
    /// Gain applied to DSD, in decibels, before modulation.
    /// </summary>
    /// <remarks>
    /// Before, not after: attenuating a DSD stream leaves the
    /// above-band noise the DAC's own filter would have removed, and
    /// adds more, so trimming afterwards would trade quantisation noise
    /// back in for the convenience.
    /// </remarks>
    public static double DsdGainDb
    {
        // The value is clamped on read as well as write, so an out-of-range stored value still
        // yields ±6 dB at most. Invariant culture keeps the decimal point stable across locales.
        // For example, -7.5 is stored as "-6.0".
        get => double.TryParse(_store?.Get(KeyGain, ""), CultureInfo.InvariantCulture, out var v)
            ? Math.Clamp(v, -6.0, 6.0) : 0.0;
        set { _store?.Set(KeyGain, Math.Clamp(value, -6.0, 6.0).ToString("0.0", CultureInfo.InvariantCulture)); Raise(); }
    }

    /// <summary>
    /// DoP revision assumed for a device.
    /// </summary>
    /// <remarks>
    /// The protocol carries no capability field, so support is declared
    /// rather than detected.
    /// </remarks>
    public static DopVersion GetDopVersion(string? deviceId) =>
        Enum.TryParse<DopVersion>(_store?.Get(KeyDopVersionPrefix + Normalize(deviceId), ""), out var v)
            ? v : DopVersion.V1_1;

    public static void SetDopVersion(string? deviceId, DopVersion version)
    {
        // Null and empty IDs both map to the "default" key.
        _store?.Set(KeyDopVersionPrefix + Normalize(deviceId), version.ToString());
        Raise();
    }

    /// <summary>
    /// Rates the device has refused DoP at, observed rather than stated.
    /// </summary>
    /// <remarks>
    /// A comma-separated list under one key: typically one or two entries
    /// per device, and always read whole, so splitting it across keys
    /// would invite the two halves to disagree.
    /// </remarks>
    public static IReadOnlySet<int> UnsupportedDopRates(string? deviceId)
    {
        // Entries that do not parse as positive integers are dropped. For example, "44100,x,-1"
        // gives {44100}.
        var text = _store?.Get(KeyUnsupportedDopPrefix + Normalize(deviceId), "");
        if (string.IsNullOrEmpty(text)) return new HashSet<int>();

        return text.Split(',', StringSplitOptions.RemoveEmptyEntries)
                   .Select(part => int.TryParse(part, out var rate) ? rate : 0)
                   .Where(rate => rate > 0)
                   .ToHashSet();
    }

    public static void RecordUnsupportedDopRate(string? deviceId, int pcmRate)
    {
        // A SortedSet keeps the stored text in ascending order. Recording a rate already present
        // returns without writing or raising Changed.
        var rates = new SortedSet<int>(UnsupportedDopRates(deviceId));
        if (!rates.Add(pcmRate)) return;

        _store?.Set(KeyUnsupportedDopPrefix + Normalize(deviceId), string.Join(',', rates));
        Raise();
    }

    public static void ClearUnsupportedDopRates(string? deviceId)
    {
        // An empty string, not a removed key; the reader treats empty as no refused rates.
        _store?.Set(KeyUnsupportedDopPrefix + Normalize(deviceId), "");
        Raise();
    }

    public static PcmResamplingMode PcmResampling
    {
        get => Enum.TryParse<PcmResamplingMode>(_store?.Get(KeyResampling, ""), out var v) ? v : PcmResamplingMode.Auto;
        set { _store?.Set(KeyResampling, value.ToString()); Raise(); }
    }

    /// <summary>Pinned PCM target rate in Hz, or 0 for automatic.</summary>
    public static int TargetSampleRate
    {
        // 0 means automatic; callers act on a target only when it is above 0.
        get => _store?.GetInt(KeyTargetRate, 0) ?? 0;
        set { _store?.Set(KeyTargetRate, value); Raise(); }
    }

    public static bool ExclusiveMode
    {
        get => _store?.GetBool(KeyExclusive, false) ?? false;
        set { _store?.Set(KeyExclusive, value); Raise(); }
    }

    /// <summary>
    /// Whether to hand compressed audio to the device as a bitstream.
    /// </summary>
    public static PassthroughMode PassthroughMode
    {
        get => Enum.TryParse<PassthroughMode>(_store?.Get(KeyPassthrough, ""), out var v) ? v : PassthroughMode.Auto;
        set { _store?.Set(KeyPassthrough, value.ToString()); Raise(); }
    }

    /// <summary>
    /// Where volume is applied.
    /// </summary>
    public static VolumeControlMode VolumeControlMode
    {
        // The default App volume means a PCM plan is never bit-perfect until Dac is chosen.
        get => Enum.TryParse<VolumeControlMode>(_store?.Get(KeyVolumeMode, ""), out var v) ? v : VolumeControlMode.App;
        set { _store?.Set(KeyVolumeMode, value.ToString()); Raise(); }
    }

    /// <summary>
    /// Remembered volume, 0.0 to 1.0, applied when playback opens.
    /// </summary>
    /// <remarks>
    /// Clamped through both ends so a corrupt value cannot open a file
    /// at double (or negative) gain, and stored to three figures so a
    /// drag does not write a thousand nearly identical entries.
    /// </remarks>
    public static double Volume
    {
        // Defaults to full volume. For example, 0.33333 is stored as "0.333". Unlike the other
        // setters, this one raises no Changed event.
        get => double.TryParse(_store?.Get(KeyVolume, ""), CultureInfo.InvariantCulture, out var v)
            ? Math.Clamp(v, 0.0, 1.0) : 1.0;
        set => _store?.Set(KeyVolume, Math.Clamp(value, 0.0, 1.0).ToString("0.###", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Saved output device ID, or null for the system default.
    /// </summary>
    /// <remarks>
    /// A missing or empty value means the system default.
    /// </remarks>
    public static string? OutputDeviceId
    {
        get
        {
            var v = _store?.Get(KeyDevice, "");
            return string.IsNullOrEmpty(v) ? null : v;
        }
        set
        {
            // Setting the current ID again writes nothing and raises neither event.
            if (OutputDeviceId == value) return;
            _store?.Set(KeyDevice, value ?? "");
            // OutputDeviceChanged fires before Changed, and both fire after the store holds the
            // new ID.
            OutputDeviceChanged?.Invoke(null, value);
            Raise();
        }
    }

    private static void Raise() => Changed?.Invoke(null, EventArgs.Empty);

    /// <summary>Stable key fragment from a device ID; the ID contains characters that make awkward key names.</summary>
    private static string Normalize(string? deviceId) =>
        string.IsNullOrEmpty(deviceId) ? "default"
            : string.Create(deviceId.Length, deviceId, (span, source) =>
            {
                // Output is the same length as the ID, lowercased, with every non-alphanumeric
                // character replaced by '_'. For example, "A:b/1" becomes "a_b_1". IDs that differ
                // only in case or punctuation therefore share a key.
                for (var i = 0; i < source.Length; i++)
                    span[i] = char.IsLetterOrDigit(source[i]) ? char.ToLowerInvariant(source[i]) : '_';
            });
}
