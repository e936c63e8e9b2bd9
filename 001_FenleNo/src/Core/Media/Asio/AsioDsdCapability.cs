using System.Collections.Generic;
using System.Linq;
using FenleNo.Core.Media.Dsd;

namespace FenleNo.Core.Media.Asio;

/// <summary>A driver's native DSD capability.</summary>
public sealed record AsioDsdCapability(
    AsioDriverEntry Entry,
    string? DriverName,
    IReadOnlyList<DsdRate> Rates,
    int OutputChannels,
    int SampleType)
{
    /// <summary>
    /// Comma-separated display names in list order. It is empty when there are no rates.
    /// </summary>
    public string RatesDisplay => string.Join(", ", Rates.Select(r => DsdFormat.DisplayName(r)));
}

/// <summary>A driver that was rejected, with the reason.</summary>
public sealed record AsioDriverRejection(AsioDriverEntry Entry, string Reason);
