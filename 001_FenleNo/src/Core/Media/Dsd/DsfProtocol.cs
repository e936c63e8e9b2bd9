using FenleNo.Core.Media.Sacd;

namespace FenleNo.Core.Media.Dsd;

/// <summary>
/// dsf://&lt;escaped source&gt; — a DSD source served to the engine as a DSF file, so its own
/// decoder converts it to PCM. An SACD area comes through <see cref="SacdDsfStream"/>.
/// </summary>
public static class DsfProtocol
{
    public const string Scheme = "dsf";

    public static string BuildUrl(string source) => $"{Scheme}://{Uri.EscapeDataString(source)}";

    public static Stream? Open(string url)
    {
        var prefix = Scheme + "://";
        if (!url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
        var source = Uri.UnescapeDataString(url[prefix.Length..]);
        return source.StartsWith("sacd://", StringComparison.OrdinalIgnoreCase)
            ? SacdProtocol.Open(source)
            : source.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? HttpRangeStream.TryOpen(source)
                : new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
    }

    public static void Register(nint ctx) => MpvStreamServer.Register(ctx, Scheme, Open);
}
