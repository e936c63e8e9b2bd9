/*
 * Where volume is applied: in software, on device hardware, or not at all during bit-perfect
 * output.
 */
namespace FenleNo.Core.Media.Audio;

public enum VolumeRouting
{
    /// <summary>应用层软件音量。</summary>
    Software,

    /// <summary>设备端点音量。</summary>
    Hardware,

    /// <summary>比特完美输出时不调节音量。</summary>
    DisabledBitPerfect,
}
