using FenleNo.Core.Media.Asio;
using FenleNo.Core.Media.Dsd;

namespace FenleNo.Core.Media.Audio;

/// <summary>
/// A complete output design: the chain and the reason for it. The
/// renderer executes this without further decision-making, and the
/// diagnostics panel shows it verbatim, so anything we choose to do
/// is visible.
/// </summary>
/// <remarks>
/// Also reads a user preference on every resolve rather than taking
/// it as a parameter, which keeps one resolver covering both the
/// renderer and the preview ("Prepare to play" has to describe what
/// actually happens, not an idealised version of it).
/// </remarks>
/// <param name="Mode">
/// How the DSD bitstream is carried. <see cref="DsdOutputMode.Auto"/>
/// never reaches here; it is resolved to a concrete choice first.
/// </param>
/// <param name="SampleRate">
/// What the device is driven at under that mode: the DoP rate, or the
/// PCM rate the converter produces. May differ from the source's
/// natural PCM conversion (software resampling, or clamping to the
/// device's ceiling).
/// </param>
/// <param name="Exclusive">Exclusive-mode attempt; a request, not a guarantee.</param>
/// <param name="GainDb">DSD-domain gain applied before modulation.</param>
/// <param name="DemotedFrom">
/// When the plan is a demotion, the mode the user asked for. Null when
/// the chain is the one requested.
/// </param>
/// <param name="Reason">Human-readable, for the diagnostics panel.</param>
public sealed record AudioOutputPlan(
    DsdOutputMode Mode,
    int SampleRate,
    bool Exclusive,
    double GainDb,
    DsdOutputMode? DemotedFrom,
    string Reason)
{
    /// <summary>
    /// How the driver was reached, for a native plan; null otherwise.
    /// </summary>
    public AsioDsdCapability? Asio { get; init; }

    /// <summary>
    /// The formats to offer the device as bitstream. Empty means plain
    /// float PCM, the default and the universal one.
    /// </summary>
    public IReadOnlyList<PassthroughCodec> Passthrough { get; init; } = [];

    /// <summary>
    /// True when compressed bitstream will go out.
    /// </summary>
    public bool HasPassthrough => Passthrough.Count > 0;

    /// <summary>
    /// Whether the original data reaches the DAC with nothing of ours
    /// added to it.
    /// </summary>
    /// <remarks>
    /// Native always is, and DoP counts because the renderer writes the
    /// markers itself rather than tagging float samples an engine might
    /// touch. A PCM plan qualifies only when we took nothing from the
    /// signal: exclusive mode (so nothing else shares the stream, the
    /// only situation resampling is ever bit-perfect in), no gain, and
    /// DAC volume rather than our own multiply.
    /// </remarks>
    public bool IsBitPerfect =>
        Mode is DsdOutputMode.Native or DsdOutputMode.Dop
        || (Exclusive && GainDb == 0 && AudioSettings.VolumeControlMode == VolumeControlMode.Dac);

    /// <summary>
    /// Resolve a plan for a source and, when known, an output device.
    /// </summary>
    /// <param name="source">The file's audio characteristics.</param>
    /// <param name="device">
    /// The output device, used to find its highest PCM rate for the
    /// DoP ceiling and the PCM fallback. Null for "default device".
    /// </param>
    /// <param name="allowNative">
    /// False to ignore the Native preference, so a caller preparing a
    /// DSD file for a DoP engine gets DoP rather than a plan for a
    /// driver that may not be there.
    /// </param>
    public static AudioOutputPlan Resolve(AudioSourceProfile source, AudioDeviceInfo? device, bool allowNative = true)
    {
        var preferred = AudioSettings.DsdOutputMode;
        var exclusive = AudioSettings.ExclusiveMode;

        // Non-DSD sources never read the DSD mode or gain, and every PCM plan from this path
        // carries a gain of 0.
        if (!source.IsDsd) return ResolvePcm(source, device, exclusive);

        var gain = AudioSettings.DsdGainDb;

        if (preferred == DsdOutputMode.Native)
        {
            if (allowNative)
            {
                // A null capability falls through to the DoP or PCM resolution below.
                var asio = AsioDsdSupport.ForDevice(device, source.Rate);
                if (asio is not null)
                {
                    // Native is always exclusive with a gain of 0, so DsdGainDb never applies
                    // here. The rate is reported in DoP terms for the display.
                    return new AudioOutputPlan(DsdOutputMode.Native, DsdFormat.DopRate(source.Rate),
                        Exclusive: true, 0, DemotedFrom: null, "native DSD via " + asio.DriverName)
                    { Asio = asio };
                }
            }

            // Native silently becoming DoP is what made it look dead.
            var inner = ResolveDsd(source, device, gain, DsdOutputMode.Auto);
            // This is also reached when allowNative is false, so a caller that suppressed Native
            // still sees the plan marked as demoted from Native. Passing Auto inward keeps the
            // inner plan's DemotedFrom null, so Native is the only mode recorded.
            return inner with
            {
                DemotedFrom = DsdOutputMode.Native,
                Reason = "no usable ASIO driver carries raw DSD; " + inner.Reason,
            };
        }

        // An explicit PCM request skips every device check and is never a demotion.
        if (preferred == DsdOutputMode.Pcm)
        {
            var rate = PcmRateForDsd(source, device);
            return new AudioOutputPlan(DsdOutputMode.Pcm, rate, exclusive, gain, null,
                "PCM conversion requested");
        }

        // Only Auto and Dop reach this point. The requested mode decides whether a PCM result
        // counts as a demotion.
        return ResolveDsd(source, device, gain, preferred);
    }

    private static AudioOutputPlan ResolveDsd(AudioSourceProfile source, AudioDeviceInfo? device,
                                              double gain, DsdOutputMode requested)
    {
        var wantedRate = DsdFormat.DopRate(source.Rate);

        // No device handed in means nothing can answer "do you carry
        // DoP?". The renderer resolves per device before opening, so
        // this only braces a direct call.
        if (device == null) return Demote("no output device to ask");

        var version = AudioSettings.GetDopVersion(device.Id);

        // The DoP version ceiling is checked before the device, so a rate above it demotes without
        // asking the device.
        if (source.Rate > DsdFormat.MaxRate(version))
            return Demote($"{DsdFormat.DisplayName(source.Rate)} needs DoP 1.1");

        if (!device.SupportsDopFor(source.Rate))
            return Demote($"the device does not accept 24-bit at {AudioDeviceInfo.FormatRate(wantedRate)}");

        // A DoP plan forces exclusive mode whatever the preference, and carries no gain.
        return new AudioOutputPlan(DsdOutputMode.Dop, wantedRate,
            Exclusive: true, 0, DemotedFrom: null, "DoP at " + AudioDeviceInfo.FormatRate(wantedRate));

        // An Auto request that lands on PCM is not a demotion; only an explicit Dop request is.
        // Exclusive mode is read from the settings again here, not taken from Resolve.
        AudioOutputPlan Demote(string reason) =>
            new(DsdOutputMode.Pcm, PcmRateForDsd(source, device), AudioSettings.ExclusiveMode, gain,
                requested == DsdOutputMode.Dop ? DsdOutputMode.Dop : null, reason);
    }

    private static AudioOutputPlan ResolvePcm(AudioSourceProfile source, AudioDeviceInfo? device, bool exclusive)
    {
        var mode = AudioSettings.PcmResampling;
        var target = AudioSettings.TargetSampleRate;

        int rate;
        switch (mode)
        {
            case PcmResamplingMode.Always:
                // A pinned target wins; otherwise take the top of the
                // device's range rather than leaving the natural rate
                // and resampling (or failing) by accident.
                rate = target > 0 ? target : (device?.SupportedSampleRates.LastOrDefault() ?? source.SampleRate);
                break;
            case PcmResamplingMode.Never:
                rate = source.SampleRate;
                break;
            default: // Auto
                // A null device keeps the source rate, so the device! branch is only taken with a
                // device present.
                rate = (device?.Supports(source.SampleRate) ?? true)
                    ? source.SampleRate
                    : device!.BestSampleRate(source.SampleRate);
                break;
        }

        // This catches a 0 from LastOrDefault on an empty rate list. For example, a device with no
        // listed rates gives 0, which becomes the source rate.
        if (rate <= 0) rate = source.SampleRate;

        // The comparison is against the source rate, so a pinned target equal to it reads as
        // "unchanged".
        var reason = rate == source.SampleRate
            ? "source rate carried unchanged"
            : "resampled to " + AudioDeviceInfo.FormatRate(rate);

        // Hand compressed formats over only as the preference and the
        // device allow.
        var passthrough = PassthroughFor(device);
        return passthrough.Count == 0
            ? new AudioOutputPlan(DsdOutputMode.Pcm, rate, exclusive, 0, null, reason)
            : new AudioOutputPlan(DsdOutputMode.Pcm, rate, exclusive, 0, null,
                reason + "; bitstream offered for " + PassthroughFormats.Describe(passthrough))
            {
                Passthrough = passthrough,
            };
    }

    /// <summary>
    /// Formats offered to a device for this resolve, by the preference
    /// and the device's own announcement.
    /// </summary>
    /// <remarks>
    /// Exposed publicly rather than re-derived by the renderer when the
    /// sink has to be prepared but has not yet been handed a stream.
    /// </remarks>
    public static IReadOnlyList<PassthroughCodec> PassthroughFor(AudioDeviceInfo? device) =>
        AudioSettings.PassthroughMode switch
        {
            PassthroughMode.Off => [],
            PassthroughMode.Force => PassthroughFormats.All,
            _ => device?.PassthroughCodecs ?? [],
        };

    /// <summary>
    /// PCM rate for a DSD source: its natural conversion, clamped to
    /// what the device offers.
    /// </summary>
    /// <remarks>
    /// A worked example, since the division looks wrong until it is one:
    /// <list type="bullet">
    ///   <item><description>DSD64 at 2,822,400 Hz and one bit per sample gives 2,822,400 bits a second.</description></item>
    ///   <item><description>Packing 32 of those bits per output sample gives 88,200 samples a second.</description></item>
    ///   <item><description>88,200 Hz is therefore the natural PCM for DSD64 in 32-bit float.</description></item>
    /// </list>
    /// So the conversion is <c>DsdFormat.BitRate(source.Rate) / 32</c>.
    /// DSD128 comes out at 176,400 Hz.
    /// </remarks>
    private static int PcmRateForDsd(AudioSourceProfile source, AudioDeviceInfo? device)
    {
        // A pinned target still wins.
        var target = AudioSettings.TargetSampleRate;
        // A pinned target the device does not list is ignored here, not forced. With no device,
        // any positive target is taken.
        if (target > 0 && (device?.Supports(target) ?? true)) return target;

        var natural = DsdFormat.BitRate(source.Rate) / 32;

        if (device == null) return natural;
        if (device.Supports(natural)) return natural;

        // Then the highest rate the device has that does not exceed the
        // natural one. Not BestSampleRate: asking for exactly the
        // natural rate and being told "best is 44.1 kHz" when the
        // device has both is rendering the failure as the solution.
        // SupportedSampleRates is ascending, so the last qualifying
        // value is the quality-order winner.
        var atMost = device.SupportedSampleRates.Where(r => r <= natural).ToList();
        // BestSampleRate is reached only when every device rate is above the natural one. For
        // example, a device offering only 192,000 Hz for DSD64 (natural 88,200 Hz).
        return atMost.Count > 0 ? atMost[^1] : device.BestSampleRate(natural);
    }
}
