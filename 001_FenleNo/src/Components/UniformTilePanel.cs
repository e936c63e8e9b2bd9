using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Components;

/// <summary>
/// Lays out children into a grid of equal-width cells: the column count is
/// dictated, never measured or adjusted. Every cell in a row shares that
/// row's height (the tallest child's), so a row of controls lines up even
/// when their content differs in size.
/// </summary>
public sealed class UniformTilePanel : Panel
{
    private double[] _rowHeights = System.Array.Empty<double>();

    /// <summary>
    /// Columns and Gap are plain properties, so changing them does not trigger a new layout pass by
    /// itself.
    /// </summary>
    public int Columns { get; set; } = 6;
    public double Gap { get; set; } = 10;

    protected override Size MeasureOverride(Size available)
    {
        // Columns below 1 are treated as 1, so the divisions here never divide by zero.
        var cols = System.Math.Max(1, Columns);
        // Ceiling division: 7 children at 6 columns gives 2 rows; no children gives 0 rows and a
        // zero height.
        var rows = (Children.Count + cols - 1) / cols;
        _rowHeights = new double[System.Math.Max(0, rows)];

        // With an unbounded width the widest child's natural width defines
        // the cell; otherwise the available width is split evenly.
        double cellWidth = double.IsInfinity(available.Width)
            ? WidestDesiredWidth(cols)
            : CellWidth(available.Width, cols);

        for (int i = 0; i < Children.Count; i++)
        {
            // Infinite height on purpose: each child reports the height it
            // needs at the cell width, and the row takes the tallest.
            Children[i].Measure(new Size(cellWidth, double.PositiveInfinity));
            var row = i / cols;
            _rowHeights[row] = System.Math.Max(_rowHeights[row], Children[i].DesiredSize.Height);
        }

        double total = 0;
        for (int r = 0; r < _rowHeights.Length; r++)
            total += _rowHeights[r] + (r > 0 ? Gap : 0);

        // Unbounded width reports cells plus gaps, e.g. 6 cells of 80 with gaps of 10 give 530.
        double width = double.IsInfinity(available.Width)
            ? cellWidth * cols + Gap * (cols - 1)
            : available.Width;
        return new Size(System.Math.Max(0, width), System.Math.Max(0, total));
    }

    protected override Size ArrangeOverride(Size final)
    {
        var cols = System.Math.Max(1, Columns);
        // Arrange always splits the final width, even when measure sized cells from the widest
        // child.
        var cellWidth = CellWidth(final.Width, cols);
        double y = 0;

        for (int i = 0; i < Children.Count; i++)
        {
            var col = i % cols;
            var row = i / cols;
            // The offset advances only at the first cell of each new row, by the previous row's
            // height plus one gap.
            if (col == 0 && row > 0)
                y += RowHeight(row - 1) + Gap;

            // Each child gets its full row height: a grid cell is the panel's
            // to define, not the child's.
            Children[i].Arrange(new Rect(col * (cellWidth + Gap), y, cellWidth, RowHeight(row)));
        }
        return final;
    }

    /// <summary>
    /// With 6 columns, a 10 gap and 650 available, each cell is (650 - 50) / 6 = 100; widths too
    /// small for the gaps clamp to 0.
    /// </summary>
    private double CellWidth(double available, int columns) =>
        System.Math.Max(0, (available - Gap * (columns - 1)) / columns);

    /// <summary>
    /// Out-of-range rows give 0, covering children added after the last measure pass.
    /// </summary>
    private double RowHeight(int row) =>
        row < 0 || row >= _rowHeights.Length ? 0 : _rowHeights[row];

    private double WidestDesiredWidth(int columns)
    {
        // The widest child defines the cell; each child is measured at its
        // natural size here and again at the cell width by the caller.
        double widest = 0;
        foreach (UIElement child in Children)
        {
            child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            widest = System.Math.Max(widest, child.DesiredSize.Width);
        }
        return widest;
    }
}
