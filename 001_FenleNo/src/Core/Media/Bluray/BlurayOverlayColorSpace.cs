/*
 * Overlay color space, either SDR or PQ.
 */
namespace FenleNo.Core.Media.Bluray;

public enum BlurayOverlayColorSpace
{
    Sdr,
    Pq,
}
