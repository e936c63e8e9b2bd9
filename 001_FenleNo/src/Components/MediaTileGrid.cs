using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace FenleNo.Components;
/// <summary>
/// Centring maths for tile <c>ItemsWrapGrid</c>s in the media section pages
/// (<see cref="MediaSectionBar"/>' callers): WinUI's wrap panel starts at the left edge and
/// leaves the spare width of a full row empty on the right, so each page measures its own
/// width and pads half of that slack onto the left.
/// </summary>
public static class MediaTileGrid
{
    /// <summary>Gap between tiles, in every media grid.</summary>
    public const double Gap = 14;

    /// <summary>
    /// Sets the <c>Padding</c> of a tile grid of the given pixel <paramref name="tileWidth"/>
    /// so its rows are horizontally centred within <paramref name="available"/> pixels, or
    /// zero padding when the space cannot hold a single tile.
    /// </summary>
    public static void Centre(Control grid, double available, double tileWidth)
    {
        // A zero width from a missing resource, or an unmeasured NaN width, leaves the padding as
        // it was.
        if (tileWidth <= 0 || double.IsNaN(available)) return;
        var pitch = tileWidth + Gap;
        // Narrower than one tile plus gap: any earlier padding is cleared so the single tile
        // starts at the edge.
        if (available < pitch)
        {
            grid.Padding = new Thickness(0);
            return;
        }
        // Example: available 500, tile 100, pitch 114 gives 4 columns, rowWidth 442, leftGap 29,
        // rightRoom 44, so padding 29.
        var columns = (int)(available / pitch);
        var rowWidth = columns * pitch - Gap;
        var leftGap = Math.Floor((available - rowWidth) / 2);
        // Half the slack on the left, but never enough to drop the row's last column
        // below the viewport — columns must win over tidiness.
        var rightRoom = available - columns * pitch;
        // Only the left edge is padded; the panel's own right-side slack supplies the other half.
        grid.Padding = new Thickness(Math.Max(0, Math.Min(leftGap, rightRoom)), 0, 0, 0);
    }

    /// <summary>
    /// The pixel width a tile-size resource wants,
    /// 0 when the resource is missing — which makes <see cref="Centre"/> a no-op.
    /// </summary>
    public static double TileWidth(string resourceKey) =>
        Microsoft.UI.Xaml.Application.Current.Resources.TryGetValue(resourceKey, out var value) && value is double width
            ? width
            : 0;
}
