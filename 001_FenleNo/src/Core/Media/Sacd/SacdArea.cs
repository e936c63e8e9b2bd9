namespace FenleNo.Core.Media.Sacd;

/// <summary>One audio area of an SACD (stereo or multichannel), from its area TOC.</summary>
public sealed class SacdArea
{
    public SacdAreaKind Kind { get; init; }
    public int Channels { get; init; }

    /// <summary>The TOC's frame format: 0 is DST-compressed, 2 and 3 are plain DSD.</summary>
    public int FrameFormat { get; init; }
    public bool IsCompressed => FrameFormat == 0;
    public uint AudioStartLsn { get; init; }
    public uint AudioLengthLsn { get; init; }
    public TimeSpan Duration { get; init; }
    public IReadOnlyList<SacdTrack> Tracks { get; init; } = [];

    public string Describe()
        => $"{(Kind == SacdAreaKind.Multichannel ? "Multichannel" : "Stereo")}, {Channels} ch, " +
           $"{(IsCompressed ? "DST" : "DSD")}, {Tracks.Count} tracks";
}
