namespace FenleNo.Core.Media.Asio;

/// <summary>
/// Pairs an output device with the ASIO driver for the same hardware by the words their names
/// share (a driver "XYZ USB Audio ASIO" and a device "Speakers (XYZ USB Audio)").
/// </summary>
public static class AsioDeviceMatcher
{
    // Words every audio name carries and that say nothing about which hardware it is.
    private static readonly HashSet<string> Generic = new(StringComparer.OrdinalIgnoreCase)
    {
        "asio", "audio", "driver", "device", "usb", "speakers", "speaker", "output", "digital", "the", "and", "high", "definition",
    };

    /// <summary>The candidate sharing the most distinctive words with the device's name and adapter, or null when none shares any.</summary>
    public static T? Match<T>(IReadOnlyList<T> candidates, Func<T, string> name, string? deviceName, string? adapter)
        where T : class
    {
        var device = Words($"{deviceName} {adapter}");
        if (device.Count == 0) return null;
        T? best = null;
        var bestScore = 0;
        foreach (var candidate in candidates)
        {
            var score = Words(name(candidate)).Count(device.Contains);
            if (score > bestScore) (best, bestScore) = (candidate, score);
        }
        return best;
    }

    private static HashSet<string> Words(string text)
        => new(text.Split([' ', '(', ')', '-', '_', '/', ',', '.'], StringSplitOptions.RemoveEmptyEntries)
                   .Where(w => w.Length >= 2 && !Generic.Contains(w)),
               StringComparer.OrdinalIgnoreCase);
}
