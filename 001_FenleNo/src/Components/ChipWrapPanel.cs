using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace FenleNo.Components;

/// <summary>
/// Wraps children onto further lines when they do not fit the available width.
/// </summary>
public sealed class ChipWrapPanel : Panel
{
	public double Gap { get; set; } = 6;

	protected override Size MeasureOverride(Size available)
	{
		// Unbounded width never wraps, so every child stays on one row and the reported width
		// is that row's width.
		double width = available.Width;
		double x = 0, y = 0, rowHeight = 0, widest = 0;
		foreach (UIElement child in Children)
		{
			child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			Size desired = child.DesiredSize;
			// The x > 0 test keeps a child wider than the row on the current row instead of
			// leaving an empty row.
			if (x > 0 && x + desired.Width > width)
			{
				y += rowHeight + Gap;
				// x still holds the trailing Gap. For example, two 40-wide chips give x = 92 but a
				// row width of 86.
				widest = Math.Max(widest, x - Gap);
				x = 0;
				rowHeight = 0;
			}
			x += desired.Width + Gap;
			rowHeight = Math.Max(rowHeight, desired.Height);
		}
		widest = Math.Max(widest, x - Gap);
		y += rowHeight;
		return new Size(Math.Max(0, Math.Min(widest, width)), Math.Max(0, y));
	}

	protected override Size ArrangeOverride(Size final)
	{
		double x = 0, y = 0, rowHeight = 0;
		foreach (UIElement child in Children)
		{
			Size desired = child.DesiredSize;
			// This must stay the same wrap rule as in measure, which is where DesiredSize comes
			// from.
			if (x > 0 && x + desired.Width > final.Width)
			{
				y += rowHeight + Gap;
				x = 0;
				rowHeight = 0;
			}
			child.Arrange(new Rect(x, y, desired.Width, desired.Height));
			x += desired.Width + Gap;
			rowHeight = Math.Max(rowHeight, desired.Height);
		}
		return final;
	}
}
