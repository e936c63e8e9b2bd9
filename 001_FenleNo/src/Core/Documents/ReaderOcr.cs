using System.Runtime.InteropServices.WindowsRuntime;
using FenleNo.Books.Proto;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage;
using Windows.Storage.Streams;

namespace FenleNo.Core.Documents;

/// <summary>
/// Text recognition with the OCR engine that ships with Windows.
/// The engine reads BGRA8 bitmaps. Line boxes are reported relative to the bitmap size.
/// </summary>
internal static class ReaderOcr
{
	/// <summary>
	/// Engine creation is attempted once; a null result is cached through _tried so later calls
	/// return null without retrying.
	/// </summary>
	private static OcrEngine? _engine;
	private static bool _tried;

	private static OcrEngine? Engine
	{
		get
		{
			if (_tried)
				return _engine;
			_tried = true;
			_engine = OcrEngine.TryCreateFromUserProfileLanguages();
			return _engine;
		}
	}

	/// <summary>Lines recognized in a BGRA8 bitmap, or none when there is nothing to read.</summary>
	public static async Task<List<PdfLine>> LinesAsync(byte[] bgra, int width, int height)
	{
		var engine = Engine;
		if (engine == null || width <= 0 || height <= 0)
			return [];
		// Bitmaps over the engine's size limit yield no lines rather than being shrunk here;
		// callers render within RenderWidth to stay under it.
		if (width > OcrEngine.MaxImageDimension || height > OcrEngine.MaxImageDimension)
			return [];

		// CreateCopyFromBuffer copies the pixels, so the caller's array may be reused once this
		// returns.
		using var bitmap = SoftwareBitmap.CreateCopyFromBuffer(
			bgra.AsBuffer(), BitmapPixelFormat.Bgra8, width, height, BitmapAlphaMode.Premultiplied);
		return await LinesAsync(engine, bitmap);
	}

	/// <summary>
	/// Recognizes an encoded image and reports the lines with the size they were measured
	/// against (0,0 when there is nothing to read).
	/// </summary>
	public static async Task<(List<PdfLine> Lines, int Width, int Height)> LinesInImageAsync(byte[] encoded)
	{
		var engine = Engine;
		if (engine == null || encoded.Length == 0)
			return ([], 0, 0);

		using var stream = new InMemoryRandomAccessStream();
		await stream.WriteAsync(encoded.AsBuffer());
		stream.Seek(0);
		var decoder = await BitmapDecoder.CreateAsync(stream);
		double srcW = decoder.OrientedPixelWidth;
		double srcH = decoder.OrientedPixelHeight;
		if (srcW <= 0 || srcH <= 0)
			return ([], 0, 0);

		// Never enlarge; shrink so the longer side fits both the recognition size
		// and the engine's limit.
		var scale = Math.Min(2400.0 / Math.Max(srcW, srcH),
			OcrEngine.MaxImageDimension / Math.Max(srcW, srcH));
		// Worked example: a 4800x3000 image gets scale 0.5 and is decoded at 2400x1500; a 1200x900
		// image keeps scale 1.
		scale = Math.Min(1, scale);
		// The minimum of 1 keeps a very thin image from rounding to a zero-pixel side.
		var w = Math.Max(1u, (uint)Math.Round(srcW * scale));
		var h = Math.Max(1u, (uint)Math.Round(srcH * scale));

		var transform = new BitmapTransform
		{
			// The transform works in the frame's natural pixel size; swap the axes
			// when the orientation swapped them.
			ScaledWidth = (decoder.OrientedPixelWidth == decoder.PixelWidth) ? w : h,
			ScaledHeight = (decoder.OrientedPixelWidth == decoder.PixelWidth) ? h : w,
			InterpolationMode = BitmapInterpolationMode.Fant,
		};
		using var bitmap = await decoder.GetSoftwareBitmapAsync(
			BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied, transform,
			ExifOrientationMode.RespectExifOrientation, ColorManagementMode.DoNotColorManage);
		// The size returned is the decoded bitmap's, which is what the line boxes were divided by.
		return (await LinesAsync(engine, bitmap), bitmap.PixelWidth, bitmap.PixelHeight);
	}

	private static async Task<List<PdfLine>> LinesAsync(OcrEngine engine, SoftwareBitmap bitmap)
	{
		var width = bitmap.PixelWidth;
		var height = bitmap.PixelHeight;
		var result = await engine.RecognizeAsync(bitmap);

		var lines = new List<PdfLine>();
		foreach (var line in result.Lines)
		{
			// A line with no words has no box to measure, so it is dropped.
			if (line.Words.Count == 0)
				continue;

			// Words are joined with a space unless both sides are CJK.
			var text = new System.Text.StringBuilder();
			foreach (var word in line.Words)
			{
				if (text.Length > 0 && !(IsCjk(text[^1]) && word.Text.Length > 0 && IsCjk(word.Text[0])))
					text.Append(' ');
				text.Append(word.Text);
			}

			// The line box is the union of its word boxes, which are in bitmap pixels; dividing by
			// the bitmap size gives fractions from 0 to 1.
			var left = line.Words.Min(w => w.BoundingRect.Left);
			var top = line.Words.Min(w => w.BoundingRect.Top);
			var right = line.Words.Max(w => w.BoundingRect.Right);
			var bottom = line.Words.Max(w => w.BoundingRect.Bottom);

			lines.Add(new PdfLine
			{
				Text = text.ToString(),
				Left = (float)(left / width),
				Top = (float)(top / height),
				Right = (float)(right / width),
				Bottom = (float)(bottom / height),
			});
		}
		return lines;
	}

	/// <summary>
	/// The ranges cover CJK radicals through unified ideographs, Hangul syllables, compatibility
	/// ideographs and full-width forms.
	/// </summary>
	private static bool IsCjk(char c)
		=> (c >= 0x2E80 && c <= 0x9FFF) || (c >= 0xAC00 && c <= 0xD7FF)
			|| (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFF00 && c <= 0xFFEF);

	/// <summary>
	/// How wide to render a page for recognition.
	/// </summary>
	public static double RenderWidth(double aspect)
	{
		// Aspect is floored at 0.05, so a zero or negative aspect still gives a positive width of
		// 120.
		var a = Math.Max(0.05, aspect);
		// Wide pages render 2400 pixels wide; tall pages are narrowed so the height is near 2400,
		// matching the decode limit above.
		return a >= 1 ? 2400.0 : 2400.0 * a;
	}
}
