namespace FenleNo.Core.Media.Sacd;

/// <summary>One track of an SACD area, from the area TOC's track lists (SACDTRL1/SACDTRL2).</summary>
public sealed record SacdTrack(int Index, uint StartLsn, uint LengthLsn, TimeSpan Start, TimeSpan Duration, string? Title);
