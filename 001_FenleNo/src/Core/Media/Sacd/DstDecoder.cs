using System.Runtime.InteropServices;

namespace FenleNo.Core.Media.Sacd;

/// <summary>The DST (Direct Stream Transfer) decoder library, sacddst, that compressed areas need.</summary>
public static class DstDecoder
{
    private const string Lib = "sacddst";

    private static readonly Lazy<bool> Loaded = new(() => NativeLibrary.TryLoad(Lib, typeof(DstDecoder).Assembly, null, out _));

    /// <summary>True when the decoder library can be loaded in this process.</summary>
    public static bool IsAvailable => Loaded.Value;
}
