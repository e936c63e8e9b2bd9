namespace FenleNo.Core.Media.Live.Producers;

/// <summary>
/// Folds interleaved multichannel PCM into one mono stream for the caption pipeline,
/// choosing whichever channel the fold should read.
/// </summary>
/// <remarks>
/// Averaging every channel puts the film's score into every line, while the centre is the
/// dialogue channel. A file can also carry a silent centre, so the first stretch of sound
/// decides: until a warmup with sound has been judged, frames are averaged; after it, the
/// centre is read alone when its RMS is at least <see cref="LiveRatio"/> of the average,
/// and all channels are averaged otherwise.
/// </remarks>
internal sealed class DialogueChannelFold
{
    /// <summary>
    /// Input must have exactly three interleaved channels with the centre last; a trailing partial
    /// frame is dropped.
    /// </summary>
    public const int Channels = 3;
    private const int CentreIndex = 2;
    public const int WarmupFrames = 8000; // 0.5 s at the decoder's 16 kHz
    public const double SilenceRms = 0.0001;
    public const double LiveRatio = 0.05;

    private double _centreEnergy, _allEnergy;
    private int _warmFrames;

    /// <summary><c>null</c> until the warmup has been judged.</summary>
    public bool? CentreLive { get; private set; }
    public double DecidedCentreRms { get; private set; }
    public double DecidedAverageRms { get; private set; }

    public int Fold(ReadOnlySpan<float> interleaved, Span<float> mono)
    {
        var frames = interleaved.Length / Channels;
        // Throws before writing, so the output is never partly filled.
        if (mono.Length < frames)
            throw new ArgumentException("Output shorter than the frames given.", nameof(mono));

        for (var i = 0; i < frames; i++)
        {
            var baseIdx = i * Channels;
            var l = interleaved[baseIdx];
            var r = interleaved[baseIdx + 1];
            var c = interleaved[baseIdx + CentreIndex];
            // Measurement stops once decided; the choice is never reconsidered for this instance.
            if (CentreLive is null) Measure(l, r, c);
            // Warmup frames and silent stretches are averaged, so speech is never dropped while
            // undecided.
            mono[i] = CentreLive is true ? c : (l + r + c) / Channels;
        }
        return frames;
    }

    private void Measure(float l, float r, float c)
    {
        _centreEnergy += c * (double)c;
        _allEnergy += l * (double)l + r * (double)r + c * (double)c;
        // For 8000 frames the RMS is taken over a full 0.5 s window; each undecided window starts
        // from zero.
        if (++_warmFrames < WarmupFrames) return;

        var centreRms = Math.Sqrt(_centreEnergy / _warmFrames);
        // Divides by frames times channels, the per-sample RMS across all channels, comparable
        // with the centre's.
        var averageRms = Math.Sqrt(_allEnergy / (_warmFrames * (double)Channels));
        _centreEnergy = 0;
        _allEnergy = 0;
        _warmFrames = 0;

        // Nothing sounded for this whole warmup: undecidable, so the next warmup is tallied.
        if (averageRms < SilenceRms) return;

        DecidedCentreRms = centreRms;
        DecidedAverageRms = averageRms;
        // With an average RMS of 0.1 the centre needs at least 0.005 to be read alone.
        CentreLive = centreRms >= LiveRatio * averageRms;
    }
}
