/*
 * Passthrough codecs (AC3, DTS, E-AC3, DTS-HD, TrueHD) and Auto, Off and Force modes.
 */
namespace FenleNo.Core.Media.Audio;

public enum PassthroughCodec
{
    Ac3,
    Dts,
    Eac3,
    DtsHd,
    TrueHd,
}

public enum PassthroughMode
{
    Auto,
    Off,
    Force,
}
