namespace FenleNo.Core.ProgressSync;

/// <summary>One file or folder on the fenleno.</summary>
public sealed record RemoteEntry(string Name, string FullPath, bool IsDirectory, long Size, long MtimeMs);
