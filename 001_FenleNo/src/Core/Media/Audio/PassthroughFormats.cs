namespace FenleNo.Core.Media.Audio;

/// <summary>
/// The compressed formats that can be sent as an IEC 61937 bitstream: their names, the engine's
/// names for them (mpv audio-spdif) and the link shapes a device is asked about.
/// </summary>
public static class PassthroughFormats
{
    /// <summary>One way of carrying a codec over the link, as WAVEFORMATEXTENSIBLE_IEC61937 describes it.</summary>
    public sealed record Shape(Guid SubFormat, int LinkRate, int LinkChannels, uint ChannelMask, int EncodedRate, int EncodedChannels);

    public static IReadOnlyList<PassthroughCodec> All { get; } = Enum.GetValues<PassthroughCodec>();

    // KSDATAFORMAT_SUBTYPE_IEC61937_* sub-formats.
    private static readonly Guid Ac3 = new("00000092-0000-0010-8000-00aa00389b71");
    private static readonly Guid Dts = new("00000008-0000-0010-8000-00aa00389b71");
    private static readonly Guid Eac3 = new("0000000a-0cea-0010-8000-00aa00389b71");
    private static readonly Guid DtsHd = new("0000000b-0cea-0010-8000-00aa00389b71");
    private static readonly Guid Mlp = new("0000000c-0cea-0010-8000-00aa00389b71");

    public static IEnumerable<Shape> Shapes(PassthroughCodec codec) => codec switch
    {
        PassthroughCodec.Ac3 => [new(Ac3, 48_000, 2, 0x3, 48_000, 6)],
        PassthroughCodec.Dts => [new(Dts, 48_000, 2, 0x3, 48_000, 6)],
        PassthroughCodec.Eac3 => [new(Eac3, 192_000, 2, 0x3, 48_000, 6)],
        PassthroughCodec.DtsHd => [new(DtsHd, 192_000, 8, 0x63F, 192_000, 8), new(DtsHd, 192_000, 2, 0x3, 192_000, 8)],
        PassthroughCodec.TrueHd => [new(Mlp, 192_000, 8, 0x63F, 192_000, 8)],
        _ => [],
    };

    public static string DisplayName(PassthroughCodec codec) => codec switch
    {
        PassthroughCodec.Ac3 => "Dolby Digital",
        PassthroughCodec.Dts => "DTS",
        PassthroughCodec.Eac3 => "Dolby Digital Plus",
        PassthroughCodec.DtsHd => "DTS-HD",
        PassthroughCodec.TrueHd => "Dolby TrueHD",
        _ => codec.ToString(),
    };

    public static string Describe(IEnumerable<PassthroughCodec> codecs)
    {
        var names = codecs.Select(DisplayName).ToList();
        return names.Count == 0 ? "none" : string.Join(", ", names);
    }

    /// <summary>The engine's audio-spdif list, e.g. "ac3,dts,eac3".</summary>
    public static string EngineList(IEnumerable<PassthroughCodec> codecs)
        => string.Join(",", codecs.Select(c => c switch
        {
            PassthroughCodec.Ac3 => "ac3",
            PassthroughCodec.Dts => "dts",
            PassthroughCodec.Eac3 => "eac3",
            PassthroughCodec.DtsHd => "dts-hd",
            _ => "truehd",
        }));
}
