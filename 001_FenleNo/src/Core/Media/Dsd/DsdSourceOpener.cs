using FenleNo.Core.Media.Sacd;

namespace FenleNo.Core.Media.Dsd;

/// <summary>Opens a DSD source from a local path, an http URL or a sacd:// URL.</summary>
public static class DsdSourceOpener
{
    /// <summary>The source, or null when the address does not hold DSD this reader can play.</summary>
    public static IDsdSource? Open(string url)
    {
        Stream? stream = url.StartsWith("sacd://", StringComparison.OrdinalIgnoreCase)
            ? SacdProtocol.Open(url)
            : url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? HttpRangeStream.TryOpen(url)
                : new FileStream(url, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return stream is null ? null : Parse(stream);
    }

    /// <summary>True for names of the container this reader parses (DSF).</summary>
    public static bool LooksLikeDsd(string name)
        => name.EndsWith(".dsf", StringComparison.OrdinalIgnoreCase);

    /// <summary>Parses a DSF stream, taking ownership of it; null when it is not one.</summary>
    public static IDsdSource? Parse(Stream stream) => DsfDsdSource.TryOpen(stream, ownsStream: true);
}
