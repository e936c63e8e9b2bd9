namespace FenleNo.Core.Media.Asio;

/// <summary>One driver channel as ASIOGetChannelInfo describes it: index, ASIO sample type, name.</summary>
public sealed record AsioChannelDescription(int Index, int SampleType, string Name);
