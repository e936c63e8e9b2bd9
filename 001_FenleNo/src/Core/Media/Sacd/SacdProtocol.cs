using FenleNo.Core.Media.Dsd;

namespace FenleNo.Core.Media.Sacd;

/// <summary>
/// sacd://&lt;2ch|mc&gt;/&lt;track&gt;/&lt;escaped image&gt; — one track (0 for the whole area) of an
/// SACD image, served to the engine as a DSF stream.
/// </summary>
public static class SacdProtocol
{
    public const string Scheme = "sacd";

    public static string BuildUrl(string image, bool multichannel, int track)
        => $"{Scheme}://{(multichannel ? "mc" : "2ch")}/{track}/{Uri.EscapeDataString(image)}";

    /// <summary>The image, area and track a sacd:// URL names, or null.</summary>
    public static (string Image, bool Multichannel, int Track)? Parse(string url)
    {
        var prefix = Scheme + "://";
        if (!url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
        var parts = url[prefix.Length..].Split('/', 3);
        if (parts.Length != 3 || !int.TryParse(parts[1], out var track)) return null;
        return (Uri.UnescapeDataString(parts[2]), parts[0] == "mc", track);
    }

    /// <summary>The DSF stream for a sacd:// URL, or null when the image, area or track is missing.</summary>
    public static SacdDsfStream? Open(string url)
    {
        if (Parse(url) is not { } p) return null;
        var image = p.Image.StartsWith("http", StringComparison.OrdinalIgnoreCase)
            ? SacdImage.Open(HttpRangeStream.TryOpen(p.Image) ?? throw new IOException("no range support"))
            : SacdImage.Open(p.Image);
        var area = image.SelectArea(p.Multichannel);
        var track = p.Track == 0 ? null : area?.Tracks.FirstOrDefault(t => t.Index == p.Track);
        if (area is null || (p.Track != 0 && track is null))
        {
            image.Dispose();
            return null;
        }
        return new SacdDsfStream(image, area, track);
    }

    public static void Register(nint ctx) => MpvStreamServer.Register(ctx, Scheme, Open);
}
