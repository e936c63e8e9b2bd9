namespace FenleNo.Core.Media;

/// <summary>One TRACK entry of a cue sheet, with the FILE it belongs to.</summary>
public sealed record CueTrack(int Number, string? Title, string? Performer, string FileName);
