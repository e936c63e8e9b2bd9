namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// Each step doubles the rate: Dsd64 is 64 × 44.1 kHz = 2.8224 MHz, and Dsd128 is twice that.
/// </summary>
public enum DsdRate
{
    /// <summary>2.8224 MHz</summary>
    Dsd64,

    /// <summary>5.6448 MHz</summary>
    Dsd128,

    /// <summary>11.2896 MHz</summary>
    Dsd256,

    /// <summary>22.5792 MHz</summary>
    Dsd512,

    /// <summary>45.1584 MHz</summary>
    Dsd1024,
}
