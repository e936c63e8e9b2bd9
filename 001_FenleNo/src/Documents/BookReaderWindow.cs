/*
 * Fixed-layout book pages are shown either as spreads of one or two pages, built by
 * ShowFixedAsync, or as one scrolling column, built by ShowFixedColumn and RefreshFixedColumn.
 * Page content arrives from the book client as chunks, which FixedChunkAsync caches in
 * _fixedChunks and trims around _fixedPage. A page carrying a picture becomes an image, with
 * recognised words laid over it when a screen reader is on; any other page is typeset as text.
 * Every new spread and ClearFixed raise _fixedSeq, and each awaiting step compares it with the
 * value it captured, so stale loads stop before touching the view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FenleNo.Books.Proto;
using FenleNo.Core.Documents;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Storage.Pickers;
using FenleNo.Media;
using WinRT.Interop;
using Image = Microsoft.UI.Xaml.Controls.Image;

namespace FenleNo.Documents;

/// <summary>
/// An e-book window.  Fixed-layout books are shown as their pages, either as single or paired views or as one
/// continuous column.
/// </summary>
public sealed partial class BookReaderWindow : Window
{
	// Fixed layout.
	int _fixedPage;
	/// <summary>
	/// Raised for each spread shown and by ClearFixed; picture and chunk loads capture it and drop
	/// their result once it has moved on.
	/// </summary>
	int _fixedSeq;
	PdfContinuousLayout? _column;
	(int Page, double? Size)? _pendingColumnJump;
	int _columnGeneration;
	bool _columnRefreshQueued;
	const double ColumnGap = 8;
	PageRef? _first, _second;
	PageGeometry? _geometry;
	ChunkPlace? _anchor;
	int _navSeq;
	bool _navBusy;
	/// <summary>
	/// The chunk cache is trimmed once it holds more than 16 entries, and the trim keeps only pages
	/// within 6 of the current page (8 * 3 / 4 in integer arithmetic).
	/// </summary>
	const int ChunkCacheSize = 8;
	bool _verticalUnavailable;

	const long ScreenBytes = 1500;

	bool _placeMoved;
	DispatcherTimer? _placeTimer;
	FrameworkElement? _syncNotice;
	int _moveCount;

	bool _sliderSetting;
	double _scrubFraction;
	DispatcherTimer? _scrubTimer;

	BookClient? _tocClient;
	BookTypesetting? _scrollType;
	bool _extending;
	int _scrollGeneration;
	const int MaxPieces = 24;
	bool _scrollPointerDown;
	bool _directManipulation;

	int _stripGeneration;
	double? _stripPendingOffset;
	bool _stripExtending;
	PageGeometry? _stripGeometry;

	readonly MediaSourceResolver _resolver;
	readonly ThemeService _theme;
	readonly BookReaderPrefs _prefs;
	readonly MediaWindowChrome _chrome;
	FileItem _file;
	BookClient? _client;
	FenleNo.Books.Proto.Book? _book;
	CancellationTokenSource? _loadCts;
	bool _closed;
	bool _ready;
	ViewMode _mode;
	bool _continuous;
	Point? _lastPointer;
	long _lastPointerAt;
	long _linkTappedAt;
	DispatcherTimer? _relayoutTimer;
	string? _reopenResolved;
	string? _openPath;
	string? _openUrl;
	int _wheelDelta;

	readonly Flyout _settingsFlyout;
	TextBlock? _fontSizeValue;
	bool _settingsUpdating;

	bool FixedTwoUp => TwoPagesAllowed;

	int FixedPageCount => _book?.Sections.Count ?? 0;

	int LastFixedSpread => Math.Max(0, PdfSpread.SpreadCount(FixedPageCount, FixedTwoUp, _coverSeparate) - 1);

	/// <summary>
	/// Steps by whole spreads, so a two-page view moves two pages at a time; the direction is added
	/// to the current spread index, and stepping before the first or past the last spread does
	/// nothing rather than wrapping.
	/// </summary>
	Task StepFixedAsync(int direction)
	{
		if (_book == null)
		{
			return Task.CompletedTask;
		}
		var spread = PdfSpread.SpreadOfPage(_fixedPage, FixedTwoUp, _coverSeparate) + direction;
		return spread < 0 || spread > LastFixedSpread
			? Task.CompletedTask
			: ShowFixedAsync(PdfSpread.FirstPage(spread, FixedTwoUp, _coverSeparate), true);
	}

	async Task<Chunk?> FixedChunkAsync(int page)
	{
		if (_fixedChunks.TryGetValue(page, out var cached))
		{
			return cached;
		}
		// The client is captured before the await; if the book was reopened meanwhile, the chunk
		// belongs to the old client and is neither cached nor returned.
		var client = _client;
		try
		{
			var chunk = await LoadChunkAsync(page, 0);
			if (client == null || client != _client)
			{
				return null;
			}
			_fixedChunks[page] = chunk;
			// Example: with 17 cached entries and _fixedPage 20, every key outside pages 14 to 26
			// is removed.
			if (_fixedChunks.Count > ChunkCacheSize * 2)
			{
				foreach (var key in _fixedChunks.Keys.Where(k => Math.Abs(k - _fixedPage) > ChunkCacheSize * 3 / 4).ToList())
				{
					_fixedChunks.Remove(key);
				}
			}
			return chunk;
		}
		catch (Exception ex) when (ex is BookException or OperationCanceledException)
		{
			return null;
		}
	}

	// The file's own pixel size is the page's aspect for pictures; the page size the server measured covers the rest.
	static FenleNo.Books.Proto.Image? PictureOf(Chunk? chunk)
	{
		if (chunk == null)
		{
			return null;
		}
		foreach (var block in chunk.Blocks)
		{
			if (block.Kind == BlockKind.Image && block.Image != null)
			{
				return block.Image;
			}
		}
		foreach (var block in chunk.Blocks)
		{
			foreach (var run in block.Runs)
			{
				if (run.Image != null)
				{
					return run.Image;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Width over height: a 1200 by 1600 picture gives 0.75; with neither picture nor page size
	/// known, 0.7071 is used.
	/// </summary>
	static double AspectOf(Chunk? chunk)
	{
		var pic = PictureOf(chunk);
		if (pic != null && pic.Width > 0 && pic.Height > 0)
		{
			return (double)pic.Width / pic.Height;
		}
		return chunk is { PageWidth: > 0, PageHeight: > 0 } ? chunk.PageWidth / chunk.PageHeight : 0.7071;
	}

	async Task ShowFixedAsync(int page, bool userMove)
	{
		if (_book == null || _client == null || FixedPageCount == 0)
		{
			return;
		}
		_fixedPage = Math.Clamp(page, 0, FixedPageCount - 1);
		var spread = PdfSpread.SpreadOfPage(_fixedPage, FixedTwoUp, _coverSeparate);
		var start = PdfSpread.FirstPage(spread, FixedTwoUp, _coverSeparate);
		// At least one page, and no more than remain, so a final spread with one page left shows
		// only that page.
		var count = Math.Max(1, Math.Min(PdfSpread.PagesInSpread(spread, FixedTwoUp, _coverSeparate), FixedPageCount - start));
		var seq = ++_fixedSeq;
		var chunks = new Chunk[count];
		for (var i = 0; i < count; i++)
		{
			// The busy indicator appears only when a page is not cached yet; the pages load one
			// after another.
			if (!_fixedChunks.ContainsKey(start + i))
			{
				SetBusy(true);
			}
			chunks[i] = await FixedChunkAsync(start + i);
			// Checked after each await, because a newer spread or a closed window makes this one
			// obsolete.
			if (_closed || seq != _fixedSeq)
			{
				return;
			}
		}
		SetBusy(false);
		const double margin = 16;
		var fit = Math.Max(1d, PageArea.ActualWidth - 2 * margin);
		var fitHeight = Math.Max(1d, PageArea.ActualHeight - TopInset - BottomInset - 2 * margin);
		var aspects = chunks.Select(AspectOf).ToArray();
		var total = aspects.Sum();
		// The spread's pages share one height, and their widths are height times aspect. Example:
		// fit 1000, fitHeight 700, aspects 0.75 + 0.75 = 1.5 give 1000 / 1.5 = 666.7, so each page
		// is 500 wide; the 0.01 floor keeps the division finite.
		var height = Math.Min(fitHeight, fit / Math.Max(0.01, total));
		FixedHost.Padding = new Thickness(margin, TopInset + margin, margin, BottomInset + margin);
		FixedSpread.Height = height;
		var flipped = PagesTurnLeft;
		// When pages turn left, the later page of a pair goes into the left slot.
		var order = count == 2 && flipped ? [1, 0] : Enumerable.Range(0, count).ToArray();
		var slots = new[] { FixedLeftSlot, FixedRightSlot };
		FixedLeftColumn.Width = new GridLength(height * aspects[order[0]]);
		FixedRightColumn.Width = new GridLength(count == 2 ? height * aspects[order[1]] : 0);
		FixedRightSlot.Visibility = count == 2 ? Visibility.Visible : Visibility.Collapsed;
		// Both slots are visited so the right slot is emptied even for a one-page spread.
		for (var slotIndex = 0; slotIndex < 2; slotIndex++)
		{
			var slot = slots[slotIndex];
			slot.Children.Clear();
			if (slotIndex >= count)
			{
				continue;
			}
			var pageInSpread = order[slotIndex];
			FillFixedSlot(slot, chunks[pageInSpread], start + pageInSpread, height * aspects[pageInSpread], height, seq);
		}
		UpdatePlaceDisplay();
		UpdateLayoutToggles();
		if (userMove)
		{
			MarkMoved();
		}
		// Keep the next step ready once this one is on screen.
		var next = start + count;
		if (next < FixedPageCount)
		{
			// The chunk is not awaited; once loaded it sits in _fixedChunks, ready for the next
			// step.
			FixedChunkAsync(next);
		}
	}

	void FillFixedSlot(Grid slot, Chunk? chunk, int page, double width, double height, int seq)
	{
		slot.Background = new SolidColorBrush(_palette.Background);
		// The page number in the accessible label is 1-based.
		var label = string.Format(CultureInfo.CurrentCulture, Loc.T("Reader_PageOf"), page + 1, FixedPageCount);
		var pic = PictureOf(chunk);
		if (pic != null)
		{
			var image = new Image { Stretch = Stretch.Uniform };
			AutomationProperties.SetName(image, pic.Alt.Length > 0 ? label + ", " + pic.Alt : label);
			slot.Children.Add(image);
			// The picture loads in the background; the image is already in the slot, so it fills
			// in when decoding ends.
			_ = LoadFixedPictureAsync(image, pic.Id, width, seq);
			// Recognise only where somebody can hear the result; sighted readers see the scan itself.
			if (ScreenReader.IsOn)
			{
				var canvas = ReaderTextOverlay.NewCanvas();
				slot.Children.Add(canvas);
				_ = RecognizeFixedPictureAsync(canvas, pic.Id, page, width, height, seq);
			}
			return;
		}
		if (chunk == null || chunk.Blocks.Count == 0)
		{
			return;
		}
		// Text pages are typeset to the slot size less 12 on each side, with neither dimension
		// below 120.
		var type = new BookTypesetting
		{
			BaseSize = BaseFontSize(),
			LineSpacing = _prefs.LineSpacing,
			Font = _prefs.Font,
			BookStyles = _prefs.BookStyles,
			Palette = _palette,
			ContentWidth = Math.Max(120, width - 24),
			ContentHeight = Math.Max(120, height - 24),
			Lang = _book?.Metadata?.Language ?? ""
		};
		var flow = new BookFlowBuilder(chunk, type, (i, _) => OnLink(chunk, i)).Build(true)[0];
		var panel = new RichTextBlock
		{
			Width = type.ContentWidth,
			TextWrapping = TextWrapping.Wrap,
			IsTextScaleFactorEnabled = false,
			FontSize = type.BaseSize,
			Foreground = type.TextBrush,
			Margin = new Thickness(12)
		};
		foreach (var paragraph in flow.Paragraphs)
		{
			panel.Blocks.Add(paragraph);
		}
		// The scroll viewer lets text longer than the slot be read in full.
		FrameworkElement content = new ScrollViewer { Content = panel };
		AutomationProperties.SetName(content, label);
		slot.Children.Add(content);
	}

	/// <summary>
	/// Decodes the picture at the slot width in physical pixels: a 500-wide slot at scale 1.5
	/// decodes to 750.
	/// </summary>
	async Task LoadFixedPictureAsync(Image target, string id, double width, int seq)
	{
		var client = _client;
		if (client == null)
		{
			return;
		}
		try
		{
			var resource = await client.ResourceAsync(id, CancellationToken.None);
			// The decoded picture is dropped if another spread was shown while the resource
			// loaded.
			if (_closed || seq != _fixedSeq)
			{
				return;
			}
			var scale = RootGrid.XamlRoot?.RasterizationScale ?? 1;
			target.Source = await BookImages.DecodeAsync(resource, width * scale);
		}
		catch (BookException e) when (e.IsCancelled)
		{
		}
		catch (Exception e)
		{
			App.LogException(e);
		}
	}

	// The words of the picture are recognised here and laid out by the server; the picture stays on screen the
	// whole time, behind a busy indicator until the words arrive.
	async Task RecognizeFixedPictureAsync(Canvas canvas, string id, int page, double width, double height, int seq)
	{
		// Results, failures included, are cached per resource id in _pictureTexts, so each picture
		// is recognised once. The state stays Failed when there is no client, the image width
		// comes back zero, or recognition throws.
		if (!_pictureTexts.TryGetValue(id, out var state))
		{
			ReaderTextOverlay.Fill(canvas, ReaderPageState.Recognizing, page + 1, width, height);
			state = ReaderPageState.Failed;
			var client = _client;
			if (client != null)
			{
				try
				{
					var resource = await client.ResourceAsync(id, CancellationToken.None);
					var (lines, imageWidth, imageHeight) = await ReaderOcr.LinesInImageAsync(resource.Data.ToByteArray());
					if (imageWidth > 0)
					{
						var layout = await client.OcrLayoutAsync(lines, imageWidth, imageHeight, CancellationToken.None);
						state = new(ReaderTextKind.Ready, Core.Documents.ReaderPageText.From(layout, true));
					}
				}
				catch (Exception e) when (e is not OutOfMemoryException)
				{
					if (e is not BookException { IsCancelled: true })
					{
						App.LogException(e);
					}
				}
			}
			// Stored before the sequence check below, so work finished for a spread that has since
			// gone is kept for when the page returns.
			_pictureTexts[id] = state;
		}
		if (_closed || seq != _fixedSeq)
		{
			return;
		}
		ReaderTextOverlay.Fill(canvas, state, page + 1, width, height);
	}

	void ClearFixed()
	{
		// Raising the sequence makes every load still in flight discard its result.
		_fixedSeq++;
		_fixedChunks.Clear();
		FixedLeftSlot.Children.Clear();
		FixedRightSlot.Children.Clear();
		_fixedPage = 0;
	}

	// One vertical column holding the whole fixed-layout book, each page fitted to the width of the view.
	void ShowFixedColumn(int page, bool userMove)
	{
		if (_book == null || FixedPageCount == 0)
		{
			return;
		}
		_fixedPage = Math.Clamp(page, 0, FixedPageCount - 1);
		// Stored as a pending jump so RefreshFixedColumn scrolls to this page instead of reading
		// the old scroll position.
		_pendingColumnJump = (_fixedPage, null);
		SetBusy(false);
		RefreshFixedColumn();
		UpdatePlaceDisplay();
		UpdateLayoutToggles();
		if (userMove)
		{
			MarkMoved();
		}
	}

	#region Layout

	// The aspect used for pages whose shape is not known yet: the current page's, else the first page's, else any.
	double ColumnFallbackAspect =>
		_aspects.TryGetValue(_fixedPage, out var aspect) ? aspect
		: _aspects.TryGetValue(0, out var first) ? first
		: _aspects.Values.DefaultIfEmpty(0.7071).First();

	// A picture's shape is known once its chunk has arrived, before its pixels.
	static double? KnownAspect(Chunk? chunk)
	{
		// Unlike AspectOf, an unknown shape gives null, letting the column apply its own fallback
		// aspect.
		var pic = PictureOf(chunk);
		return pic != null && pic.Width > 0 && pic.Height > 0
			? (double)pic.Width / pic.Height
			: chunk is { PageWidth: > 0, PageHeight: > 0 } ? chunk.PageWidth / chunk.PageHeight : null;
	}

	void RefreshFixedColumn()
	{
		_columnRefreshQueued = false;
		if (_mode != ViewMode.FixedColumn || _book == null || FixedScroller.ActualWidth < 1)
		{
			return;
		}
		// Order of preference: a pending jump, then the place the column is scrolled to, then the
		// current page with no size.
		var place = _pendingColumnJump ?? FixedColumnPlace() ?? (_fixedPage, null);
		_pendingColumnJump = null;
		// Aspects of 0.05 or less are treated as unknown, and ColumnFallbackAspect is used for
		// those pages.
		_column = new(FixedScroller.ActualWidth, ColumnGap, false, false,
			FixedPageCount,
			p => _aspects.TryGetValue(p, out var aspect) && aspect > 0.05 ? aspect : null,
			ColumnFallbackAspect);
		FixedCanvas.Width = _column.Width;
		FixedCanvas.Height = _column.TotalHeight;
		UpdateColumnPages();
		// Arranging is deferred until the scroller has its viewport, so the position is restored one turn later; a
		// generation counter keeps a restore that has been overtaken from moving the reader afterwards.
		var generation = ++_columnGeneration;
		DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
		{
			if (_closed || _mode != ViewMode.FixedColumn || generation != _columnGeneration)
			{
				return;
			}
			ScrollColumnTo(place.Page, place.Size);
		});
	}

	#endregion
}
