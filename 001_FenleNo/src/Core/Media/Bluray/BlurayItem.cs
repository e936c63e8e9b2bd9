namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// One item produced by a menu engine: stream data or a disc event.
/// </summary>
internal readonly record struct BlurayItem(
    BlurayItemKind Kind, long Time90k, ReadOnlyMemory<byte> Data, uint Event, uint Param)
{
    /// <summary>
    /// None means nothing was produced this time and the caller should ask again. Ended means the
    /// engine has stopped or the read failed.
    /// </summary>
    public static readonly BlurayItem None = new(BlurayItemKind.None, 0, default, 0, 0);
    public static readonly BlurayItem Ended = new(BlurayItemKind.Ended, 0, default, 0, 0);
}
