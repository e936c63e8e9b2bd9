using FenleNo.Core.Media.Dsd;

namespace FenleNo.Core.Media.Audio;

/// <summary>
/// The stream being played, described once: whether it is DSD and at which rate, its PCM sample
/// rate, its channel count and, where known, its bit depth.
/// </summary>
public readonly record struct AudioSourceProfile(
    bool IsDsd,
    DsdRate Rate,
    int SampleRate,
    int Channels)
{
    /// <summary>
    /// Neither factory sets it, so it stays 0 unless given with an init; 0 stands for an unknown
    /// depth.
    /// </summary>
    public int BitDepth { get; init; }

    /// <summary>A DSD stream, carried at its DoP rate, on the given channel count.</summary>
    public static AudioSourceProfile Dsd(DsdRate rate, int channels)
        => new(true, rate, DsdFormat.DopRate(rate), channels);

    /// <summary>
    /// A PCM stream.
    ///
    /// The DSD rate means nothing for it and is left at <see cref="DsdRate.Dsd64"/>.
    /// </summary>
    public static AudioSourceProfile Pcm(int sampleRate, int channels)
        => new(false, DsdRate.Dsd64, sampleRate, channels);
}
