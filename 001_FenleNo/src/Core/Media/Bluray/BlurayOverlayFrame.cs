/*
 * Holds one overlay image as a pixel array with its size and state flags.
 */
namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Record equality compares the Pixels array by reference, not by its contents.
/// </summary>
public sealed record BlurayOverlayFrame(
    uint[] Pixels,
    int Width,
    int Height,
    bool Empty,
    bool IgVisible = false,
    int IgContentGeneration = 0);
