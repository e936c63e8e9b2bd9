namespace FenleNo.Core.Media.Dsd;

/// <summary>Rates and names of the DSD family.</summary>
public static class DsdFormat
{
    /// <summary>DSD64: 64 × 44.1 kHz.</summary>
    private const int Dsd64BitRate = 2_822_400;

    /// <summary>One-bit samples per second per channel.</summary>
    public static int BitRate(DsdRate rate) => Dsd64BitRate << (int)rate;

    /// <summary>DSD bytes per second per channel.</summary>
    public static int ByteRate(DsdRate rate) => BitRate(rate) / 8;

    /// <summary>The PCM rate that carries this DSD rate over DoP: 16 DSD bits per PCM frame.</summary>
    public static int DopRate(DsdRate rate) => BitRate(rate) / 16;

    /// <summary>The DSD rate a DoP carrier rate stands for, or null for a rate no DSD rate maps to.</summary>
    public static DsdRate? FromDopRate(int pcmRate)
    {
        foreach (var rate in Enum.GetValues<DsdRate>())
            if (DopRate(rate) == pcmRate) return rate;
        return null;
    }

    /// <summary>The DSD rate for a bit rate, or null.</summary>
    public static DsdRate? FromBitRate(long bitRate)
    {
        foreach (var rate in Enum.GetValues<DsdRate>())
            if (BitRate(rate) == bitRate) return rate;
        return null;
    }

    /// <summary>The highest rate a DoP version carries: 1.0 stops at DSD128 (352.8 kHz), 1.1 goes to DSD512.</summary>
    public static DsdRate MaxRate(DopVersion version) => version == DopVersion.V1_0 ? DsdRate.Dsd128 : DsdRate.Dsd512;

    /// <summary>"DSD64", "DSD128", …</summary>
    public static string DisplayName(DsdRate rate) => "DSD" + (64 << (int)rate);
}
