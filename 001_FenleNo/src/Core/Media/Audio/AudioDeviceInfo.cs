using FenleNo.Core.Media.Dsd;

namespace FenleNo.Core.Media.Audio;

/// <summary>
/// One output endpoint, with the capabilities the UI needs to show
/// honestly — in particular, DSD over DoP is surfaced as a user
/// decision and is only ever offered on a device that has advertised
/// the rate; it is never forced.
/// </summary>
public sealed class AudioDeviceInfo
{
    /// <summary>
    /// Stable identifier: the IMMDevice endpoint id. This — not the
    /// friendly name — is what the engine selects, because two
    /// endpoints can share a name and an id must stay valid across
    /// renames.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>Friendly name, e.g. "USB Audio (DAC-H)".</summary>
    public required string Name { get; init; }

    /// <summary>Host adapter name.</summary>
    public string? Adapter { get; init; }

    public AudioDeviceKind Kind { get; init; } = AudioDeviceKind.Unknown;

    /// <summary>
    /// Sample rates the device mode supports exactly, ascending —
    /// not a min/max hull.
    /// </summary>
    public IReadOnlyList<int> SupportedSampleRates { get; init; } = Array.Empty<int>();

    /// <summary>
    /// Deepest integer format the endpoint advertises. This is
    /// informational, never a quality claim.
    /// </summary>
    public int MaxBitDepth { get; init; } = 16;

    public int ChannelCount { get; init; } = 2;

    public TimeSpan Latency { get; init; }

    /// <summary>DoP rates this device advertised, ascending.</summary>
    public IReadOnlyList<DsdRate> DopRates { get; init; } = Array.Empty<DsdRate>();

    /// <summary>Bit-perfect DSD rates this device accepts.</summary>
    public IReadOnlyList<DsdRate> NativeDsdRates { get; init; } = Array.Empty<DsdRate>();

    public bool IsDefault { get; init; }

    /// <summary>Passthrough codecs this device advertised.</summary>
    public IReadOnlyList<PassthroughCodec> PassthroughCodecs { get; init; }
        = Array.Empty<PassthroughCodec>();

    /// <summary>Whether the endpoint has hardware volume control.</summary>
    public bool HasHardwareVolume { get; init; }

    /// <summary>
    /// Whether this looks like a DAC rather than built-in output.
    /// Display only.
    /// </summary>
    public bool IsExternal => Kind is not (AudioDeviceKind.BuiltIn or AudioDeviceKind.Unknown);

    /// <summary>True for anything that is plausibly a DAC or digital output.</summary>
    public bool IsDac => Kind is AudioDeviceKind.Usb or AudioDeviceKind.SpdIf or AudioDeviceKind.Unknown;

    /// <summary>Whether this endpoint advertised any DoP rate.</summary>
    public bool SupportsDop => DopRates.Count > 0;

    /// <summary>Whether this endpoint advertised any passthrough codec.</summary>
    public bool SupportsPassthrough => PassthroughCodecs.Count > 0;

    /// <summary>"Dolby Digital, DTS" — or a dash when nothing was advertised.</summary>
    public string PassthroughDisplay => PassthroughFormats.Describe(PassthroughCodecs);

    /// <summary>Whether the device accepts any native DSD rate.</summary>
    public bool SupportsNativeDsd => NativeDsdRates.Count > 0;

    /// <summary>Deepest DoP rate the device advertised, or null.</summary>
    public DsdRate? MaxDopRate => DopRates.Count > 0 ? DopRates[^1] : null;

    /// <summary>Compact sample-rate summary for list rows: "44.1 kHz – 192 kHz".</summary>
    public string SampleRatesCompact
    {
        get
        {
            // An empty list shows a dash rather than throwing on index 0.
            if (SupportedSampleRates.Count == 0) return "—";
            var low = SupportedSampleRates[0];
            var high = SupportedSampleRates[^1];
            // Assumes ascending order; a single-rate device shows one value, not "48 kHz – 48
            // kHz".
            return low == high ? FormatRate(low) : $"{FormatRate(low)} – {FormatRate(high)}";
        }
    }

    /// <summary>
    /// Empty when no DoP rate was advertised, unlike the dash used for sample rates and
    /// passthrough.
    /// </summary>
    public string DopRatesDisplay =>
        string.Join(", ", DopRates.Select(r => DsdFormat.DisplayName(r)));

    public string NativeDsdRatesDisplay =>
        string.Join(", ", NativeDsdRates.Select(r => DsdFormat.DisplayName(r)));

    internal static string FormatRate(int rate)
    {
        // Rates under 1000 stay in Hz, avoiding "0.5 kHz" style output.
        if (rate < 1000) return $"{rate} Hz";
        var khz = rate / 1000.0;
        // Whole kHz prints without decimals (48000 gives "48 kHz"); otherwise one decimal, so
        // 44100 gives "44.1 kHz" and 22050 rounds to "22.1 kHz".
        return khz % 1 == 0 ? $"{(int)khz} kHz" : $"{khz:0.#} kHz";
    }

    /// <summary>
    /// Always one decimal, so a zero latency shows "0.0 ms".
    /// </summary>
    public string LatencyDisplay => $"{Latency.TotalMilliseconds:0.0} ms";

    /// <summary>
    /// The device name the engine selects: the part of the endpoint id
    /// after its last "}.", prefixed with "wasapi/". An id without that
    /// separator is used whole.
    /// </summary>
    public string EngineDeviceName
    {
        get
        {
            // Ordinal search for the last "}." so a braced GUID prefix is stripped; an id ending
            // in "}." yields an empty name after "wasapi/".
            var dot = Id.LastIndexOf("}.", StringComparison.Ordinal);
            var guid = dot >= 0 ? Id[(dot + 2)..] : Id;
            return "wasapi/" + guid;
        }
    }

    /// <summary>Whether this endpoint will accept the exact requested rate.</summary>
    public bool Supports(int sampleRate) => SupportedSampleRates.Contains(sampleRate);

    /// <summary>
    /// The exact rate to open for a source rate: the source rate is
    /// requested exactly, and only when it is not supported is the
    /// nearest higher <i>same-family</i> rate chosen. Returns the
    /// source rate unchanged when no supported rate is known.
    /// </summary>
    public int BestSampleRate(int sourceRate)
    {
        // With no known rates there is nothing to choose between, so the source rate is passed
        // through and the open call decides.
        if (SupportedSampleRates.Count == 0) return sourceRate;
        if (SupportedSampleRates.Contains(sourceRate)) return sourceRate;

        // Any rate not a multiple of 44100 is treated as the 48000 family, so 32000 or 22050 count
        // as 48 kHz-family here; 88200 % 44100 == 0 picks 44100.
        var family = sourceRate % 44100 == 0 ? 44100 : 48000;
        // Taking the first match relies on SupportedSampleRates being ascending; unsorted input
        // would yield some higher rate, not the nearest. Example: source 88200 with {48000, 96000,
        // 176400} gives 176400, not 96000.
        var nearestHigher = SupportedSampleRates
            .Where(r => r > sourceRate && r % family == 0)
            .ToList();

        if (nearestHigher.Count > 0) return nearestHigher[0];

        // No same-family rate above it — fall back to the nearest
        // higher supported rate of either family.
        foreach (var rate in SupportedSampleRates)
            if (rate > sourceRate) return rate;

        // Every supported rate is below the source here, so the highest one is returned, which is
        // a downsample.
        return SupportedSampleRates[^1];
    }

    /// <summary>
    /// Whether this device advertised DoP at <paramref name="rate"/>.
    /// DoP is a user decision presented only when the rate is
    /// advertised by the device.
    /// </summary>
    public bool SupportsDopFor(DsdRate rate) => DopRates.Contains(rate);
}
