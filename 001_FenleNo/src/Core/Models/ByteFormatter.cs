using System.Globalization;

namespace FenleNo.Core.Models;

/// <summary>Byte counts and rates as short text (1024-based units).</summary>
public static class ByteFormatter
{
    private static readonly string[] Units = ["B", "KB", "MB", "GB", "TB", "PB"];

    /// <summary>1,572,864 gives "1.5 MB"; under 10 of a unit keeps one decimal.</summary>
    public static string Format(double bytes)
    {
        if (bytes <= 0) return "0 B";
        var idx = 0;
        while (bytes >= 1024 && idx < Units.Length - 1) { bytes /= 1024; idx++; }
        if (idx == 0) return string.Format(CultureInfo.CurrentCulture, "{0:F0} B", bytes);
        return string.Format(CultureInfo.CurrentCulture, bytes >= 10 ? "{0:F0} {1}" : "{0:F1} {1}", bytes, Units[idx]);
    }

    public static string FormatSpeed(double bytesPerSecond) => Format(bytesPerSecond) + "/s";

    /// <summary>The exact count with group separators, e.g. "1,572,864 B".</summary>
    public static string ExactBytes(long bytes) => bytes.ToString("N0", CultureInfo.CurrentCulture) + " B";
}
