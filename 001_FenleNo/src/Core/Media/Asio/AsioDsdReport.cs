namespace FenleNo.Core.Media.Asio;

/// <summary>The drivers that can play DSD, and why each of the others cannot.</summary>
public sealed record AsioDsdReport(
    IReadOnlyList<AsioDsdCapability> Capable,
    IReadOnlyList<AsioDriverRejection> Rejected)
{
    /// <summary>
    /// A single shared instance in which both lists are empty.
    /// </summary>
    public static AsioDsdReport Empty { get; } =
        new(Array.Empty<AsioDsdCapability>(), Array.Empty<AsioDriverRejection>());
}
