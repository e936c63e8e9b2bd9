/*
 * Stacks children into equal-width columns, masonry style. MeasureOverride works out the column
 * count and width from the available width and places each child in the currently shortest column.
 * ArrangeOverride stores nothing of its own and repeats that same choice, using the count and
 * width that Measure saved.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace FenleNo.Components;

/// <summary>
/// 瀑布流面板，支持定宽多列布局
/// </summary>
public sealed class WaterfallPanel : Panel
{
    /// <summary>每列最小宽度</summary>
    public double ColumnWidth { get; set; } = 250;

    /// <summary>列间距</summary>
    public double Spacing { get; set; } = 12;

    private int _columns = 1;
    private double _actualColumnWidth;

    protected override Size MeasureOverride(Size available)
    {
        // An unbounded or non-positive width falls back to ColumnWidth, which always gives exactly
        // one column.
        var totalWidth = double.IsInfinity(available.Width) || available.Width <= 0
            ? ColumnWidth
            : available.Width;

        // 根据最小列宽计算实际列数（保证每列宽度不小于 ColumnWidth）
        _columns = Math.Max(1, (int)((totalWidth + Spacing) / (ColumnWidth + Spacing)));
        // With 800 available, ColumnWidth 250 and Spacing 12, (800+12)/262 gives 3 columns, each
        // (800-24)/3 ≈ 258.7 wide.
        _actualColumnWidth = (totalWidth - Spacing * (_columns - 1)) / _columns;

        var heights = new double[_columns];
        foreach (var child in Children)
        {
            child.Measure(new Size(_actualColumnWidth, double.PositiveInfinity));
            var col = ShortestColumn(heights);
            // Each child adds its height plus one Spacing, so the tallest column carries one extra
            // Spacing, which the returned height subtracts.
            heights[col] += child.DesiredSize.Height + Spacing;
        }

        var maxHeight = heights.Length > 0 ? heights.Max() : 0;
        return new Size(totalWidth, Math.Max(0, maxHeight - Spacing));
    }

    protected override Size ArrangeOverride(Size final)
    {
        var heights = new double[_columns];

        foreach (var child in Children)
        {
            var col = ShortestColumn(heights);
            var x = col * (_actualColumnWidth + Spacing);
            var y = heights[col];
            var h = child.DesiredSize.Height;

            child.Arrange(new Rect(x, y, _actualColumnWidth, h));
            heights[col] += h + Spacing;
        }

        return final;
    }

    private static int ShortestColumn(double[] heights)
    {
        var min = 0;
        for (var i = 1; i < heights.Length; i++)
        {
            // Strict comparison sends ties to the leftmost column.
            if (heights[i] < heights[min]) min = i;
        }

        return min;
    }
}
