namespace FenleNo.Core.Media.Audio;

/// <summary>
/// Auto is the zero value; Always and Never override it either way.
/// </summary>
public enum PcmResamplingMode
{
    Auto,

    Always,

    Never,
}

/// <summary>
/// 音量控制落点。
/// </summary>
public enum VolumeControlMode
{
    /// <summary>在应用层调整音量。</summary>
    App,

    /// <summary>DAC 的 WASAPI 端点音量。</summary>
    Dac,
}
