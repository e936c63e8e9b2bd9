namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// dop://&lt;bits&gt;/&lt;escaped source&gt; — a DSD source served to the engine as a WAVE stream of
/// DoP frames in a 24- or 32-bit container.
/// </summary>
public static class DopProtocol
{
    public const string Scheme = "dop";

    public static string BuildUrl(string source, int containerBits)
        => $"{Scheme}://{(containerBits == 24 ? 24 : 32)}/{Uri.EscapeDataString(source)}";

    /// <summary>The container bits and the source a dop:// URL names, or null.</summary>
    public static (int Bits, string Source)? Parse(string url)
    {
        var prefix = Scheme + "://";
        if (!url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
        var rest = url[prefix.Length..];
        var slash = rest.IndexOf('/');
        if (slash <= 0 || !int.TryParse(rest[..slash], out var bits)) return null;
        return (bits, Uri.UnescapeDataString(rest[(slash + 1)..]));
    }

    /// <summary>The DoP stream a dop:// URL stands for, or null.</summary>
    public static DopWaveStream? Open(string url)
    {
        if (Parse(url) is not { } parsed) return null;
        var source = DsdSourceOpener.Open(parsed.Source);
        return source is null ? null : new DopWaveStream(source, parsed.Bits);
    }

    public static void Register(nint ctx) => MpvStreamServer.Register(ctx, Scheme, Open);
}
