namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// DSD 输出模式。
/// </summary>
public enum DsdOutputMode
{
    /// <summary>
    /// Auto is the zero value; the other members are explicit choices.
    /// </summary>
    Auto,

    /// <summary>DoP（DSD over PCM），标记交替 0x05/0xFA。</summary>
    Dop,

    /// <summary>DSD 位流直接输出。</summary>
    Native,

    /// <summary>PCM 转码输出。</summary>
    Pcm,
}
