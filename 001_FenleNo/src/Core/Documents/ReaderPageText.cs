using FenleNo.Books.Proto;
using Windows.Foundation;

namespace FenleNo.Core.Documents;

/// <summary>What the reader knows of one page's text: its kind and, when ready, the text.</summary>
public sealed record ReaderPageState(ReaderTextKind Kind, ReaderPageText? Text = null)
{
	public static readonly ReaderPageState Loading = new(ReaderTextKind.Loading);
	public static readonly ReaderPageState Recognizing = new(ReaderTextKind.Recognizing);
	public static readonly ReaderPageState Failed = new(ReaderTextKind.Failed);
}

/// <summary>A page's text as blocks and lines; every rect is a fraction (0-1) of the page.</summary>
public sealed record ReaderPageText(IReadOnlyList<ReaderTextBlock> Blocks, bool Recognized)
{
	public static ReaderPageText From(PdfPage page, bool recognized)
		=> new([.. page.Blocks.Select(b => new ReaderTextBlock(
			b.Text, b.Heading, Box(b.Left, b.Top, b.Right, b.Bottom),
			[.. b.Lines.Select(l => new ReaderTextLine(l.Text, Box(l.Left, l.Top, l.Right, l.Bottom)))]))], recognized);

	private static Rect Box(float left, float top, float right, float bottom)
		=> new(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
}

public sealed record ReaderTextBlock(string Text, bool Heading, Rect Rect, IReadOnlyList<ReaderTextLine> Lines);

public sealed record ReaderTextLine(string Text, Rect Rect);
