/*
 * A readable, seekable DSD stream that exposes its channel count, rate and byte length, plus the
 * native DSD sample packing layouts.
 */
namespace FenleNo.Core.Media.Dsd;

public interface IDsdSource : IDisposable
{
    int Channels { get; }

    DsdRate Rate { get; }

    long TotalDsdBytes { get; }

    int Read(Span<byte> destination);

    long SeekDsdBytes(long offset);
}

public enum NativeDsdLayout
{
    PlanarMsb,

    /// <summary>32 位交错打包（大端）。</summary>
    InterleavedU32Be,

    /// <summary>32 位交错打包（小端）。</summary>
    InterleavedU32Le,
}
