using System;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace FenleNo.Pages;

/// <summary>
/// A card grid for an ItemsRepeater: as many columns as fit at MinItemWidth, the cards widened to fill the row
/// (up to MaxItemWidth), ColumnSpacing and RowSpacing between them. Rows take the height of the first card; only
/// the rows inside the realization rect are realized. (The XAML type info, entry 182, names it; no file held it.)
/// </summary>
public sealed class AdaptiveCardGridLayout : VirtualizingLayout
{
	double _minItemWidth = 240, _maxItemWidth = double.PositiveInfinity, _columnSpacing = 12, _rowSpacing = 12;
	int _columns = 1, _first, _last = -1;
	double _itemWidth, _rowHeight;

	public double MinItemWidth { get => _minItemWidth; set { _minItemWidth = value; InvalidateMeasure(); } }
	public double MaxItemWidth { get => _maxItemWidth; set { _maxItemWidth = value; InvalidateMeasure(); } }
	public double ColumnSpacing { get => _columnSpacing; set { _columnSpacing = value; InvalidateMeasure(); } }
	public double RowSpacing { get => _rowSpacing; set { _rowSpacing = value; InvalidateMeasure(); } }

	protected override Size MeasureOverride(VirtualizingLayoutContext context, Size availableSize)
	{
		int count = context.ItemCount;
		double width = double.IsInfinity(availableSize.Width) ? MinItemWidth : availableSize.Width;
		_columns = Math.Max(1, (int)((width + ColumnSpacing) / (Math.Max(1, MinItemWidth) + ColumnSpacing)));
		_itemWidth = Math.Max(0, Math.Min(MaxItemWidth, (width - (_columns - 1) * ColumnSpacing) / _columns));
		if (count == 0)
		{
			_last = -1;
			return new Size(0, 0);
		}

		var firstCard = context.GetOrCreateElementAt(0);
		firstCard.Measure(new Size(_itemWidth, double.PositiveInfinity));
		_rowHeight = Math.Max(1, firstCard.DesiredSize.Height);

		int rows = (count + _columns - 1) / _columns;
		double pitch = _rowHeight + RowSpacing;
		Rect view = context.RealizationRect;
		int firstRow = Math.Clamp((int)(view.Y / pitch), 0, rows - 1);
		int lastRow = Math.Clamp((int)((view.Y + view.Height) / pitch), firstRow, rows - 1);
		_first = firstRow * _columns;
		_last = Math.Min(count - 1, (lastRow + 1) * _columns - 1);
		for (int i = _first; i <= _last; i++)
			context.GetOrCreateElementAt(i).Measure(new Size(_itemWidth, _rowHeight));

		return new Size(width, rows * _rowHeight + (rows - 1) * RowSpacing);
	}

	protected override Size ArrangeOverride(VirtualizingLayoutContext context, Size finalSize)
	{
		// The first card is realized on every measure for the row height; it keeps its own slot.
		if (_last >= 0 && _first > 0)
			Place(context, 0);
		for (int i = _first; i <= _last; i++)
			Place(context, i);
		return finalSize;
	}

	void Place(VirtualizingLayoutContext context, int index)
	{
		int row = index / _columns, column = index % _columns;
		context.GetOrCreateElementAt(index).Arrange(new Rect(column * (_itemWidth + ColumnSpacing), row * (_rowHeight + RowSpacing), _itemWidth, _rowHeight));
	}
}
