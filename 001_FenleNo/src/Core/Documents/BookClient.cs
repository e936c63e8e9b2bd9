/*
 * Each public method fills one case of a Request and names the Response case it expects; CallAsync
 * does the rest. A semaphore lets only one call at a time use the native handle. The blocking
 * native call runs on the thread pool, and the caller's token is wired to the handle's cancel.
 * After Dispose closes the handle, new calls throw ObjectDisposedException and Cancel does
 * nothing.
 */
using FenleNo.Books.Proto;
using FenleNo.Core.Native;
using Google.Protobuf;

namespace FenleNo.Core.Documents;

/// <summary>
/// One open book (or PDF) in the native book service: each call sends a Request through
/// <see cref="BookNative"/> and reads its Response; an Error answer becomes a BookException.
/// Calls run one at a time on the thread pool.
/// </summary>
public sealed class BookClient : IDisposable
{
	/// <summary>
	/// One native instance per client, created with the object and closed only by Dispose.
	/// </summary>
	private readonly ulong _handle = BookNative.cdbook_new();
	/// <summary>
	/// One permit, so a second call waits here until the running one releases it.
	/// </summary>
	private readonly SemaphoreSlim _turn = new(1, 1);
	private bool _disposed;

	/// <summary>Opens the file at path, or else the one at url; callers pass the one they have.</summary>
	public async Task<Book> OpenAsync(string? path, string? url, string name, long size, CancellationToken ct = default)
		=> (await CallAsync(new Request { Open = new() { Path = path ?? "", Url = url ?? "", Name = name, Size = (ulong)Math.Max(0, size) } }, Response.KindOneofCase.Book, ct)).Book;

	/// <summary>
	/// This is the same Open request with Pdf set and no size, and it expects a Pdf answer instead
	/// of a Book.
	/// </summary>
	public async Task<PdfInfo> OpenPdfAsync(string? path, string? url, string name, CancellationToken ct = default)
		=> (await CallAsync(new Request { Open = new() { Path = path ?? "", Url = url ?? "", Name = name, Pdf = true } }, Response.KindOneofCase.Pdf, ct)).Pdf;

	public async Task<Chunk> ChunkAsync(int sec, ulong byteOffset, CancellationToken ct = default)
		=> (await CallAsync(new Request { Chunk = new() { Sec = (uint)sec, Byte = byteOffset } }, Response.KindOneofCase.Chunk, ct)).Chunk;

	public async Task<Resource> ResourceAsync(string id, CancellationToken ct = default)
		=> (await CallAsync(new Request { Resource = new() { Id = id } }, Response.KindOneofCase.Resource, ct)).Resource;

	public async Task<Resource> CoverAsync(CancellationToken ct = default)
		=> (await CallAsync(new Request { Cover = new() }, Response.KindOneofCase.Resource, ct)).Resource;

	public async Task<Located> LocateAsync(int sec, ulong byteOffset, string? text, double fraction, CancellationToken ct = default)
		=> (await CallAsync(new Request { Locate = new() { Sec = (uint)sec, Byte = byteOffset, Text = text ?? "", Fraction = fraction } }, Response.KindOneofCase.Located, ct)).Located;

	public async Task<TextAt> TextAtAsync(int sec, ulong byteOffset, CancellationToken ct = default)
		=> (await CallAsync(new Request { Text = new() { Sec = (uint)sec, Byte = byteOffset } }, Response.KindOneofCase.Text, ct)).Text;

	public async Task<LinkTarget> LinkAsync(int sec, string? href, Place? place, CancellationToken ct = default)
		=> (await CallAsync(new Request { Link = new() { Sec = (uint)sec, Href = href ?? "", Place = place } }, Response.KindOneofCase.Link, ct)).Link;

	public async Task<Toc> TocAsync(CancellationToken ct = default)
		=> (await CallAsync(new Request { Toc = new() }, Response.KindOneofCase.Toc, ct)).Toc;

	public async Task<PdfPage> PdfPageAsync(int page, CancellationToken ct = default)
		=> (await CallAsync(new Request { PdfPage = new() { Page = (uint)page } }, Response.KindOneofCase.PdfPage, ct)).PdfPage;

	/// <summary>Has the service group OCR lines (fractions of the bitmap) into the page's blocks.</summary>
	public async Task<PdfPage> OcrLayoutAsync(IEnumerable<PdfLine> lines, int width, int height, CancellationToken ct = default)
	{
		// The page size travels with the lines, which are appended to the repeated field.
		var request = new Request { OcrLayout = new() { Width = (uint)width, Height = (uint)height } };
		request.OcrLayout.Lines.Add(lines);
		return (await CallAsync(request, Response.KindOneofCase.PdfPage, ct)).PdfPage;
	}

	/// <summary>Stops the running call; it answers with ErrorKind.Cancelled.</summary>
	public void Cancel()
	{
		// Once disposed the handle is closed, so it is not touched again.
		if (!_disposed)
			BookNative.cdbook_cancel(_handle);
	}

	public void Dispose()
	{
		if (_disposed) return;
		// The flag is set before closing, so a second Dispose returns early and the handle is
		// closed once.
		_disposed = true;
		BookNative.cdbook_close(_handle);
	}

	private async Task<Response> CallAsync(Request request, Response.KindOneofCase expected, CancellationToken ct)
	{
		// These checks come before taking the turn, so a disposed or already cancelled client
		// never queues.
		ObjectDisposedException.ThrowIf(_disposed, this);
		ct.ThrowIfCancellationRequested();
		// If the wait is cancelled it throws before the try, so no permit is released that was
		// never taken.
		await _turn.WaitAsync(ct);
		try
		{
			// The registration is made only after the turn is taken and is removed when this call
			// ends. That way a token firing later cannot cancel another caller's call.
			using var registration = ct.Register(Cancel);
			// The native call blocks, so it runs off the caller's thread; it is stopped through
			// the handle's cancel, not by abandoning the task.
			var bytes = await Task.Run(() => BookNative.Call(_handle, request.ToByteArray()));
			var response = Response.Parser.ParseFrom(bytes);
			if (response.KindCase == Response.KindOneofCase.Error)
				throw new BookException(response.Error.Kind, response.Error.Message);
			// A mismatched answer is reported with both kinds, for example "expected Toc, got
			// Chunk".
			if (response.KindCase != expected)
				throw new BookException(ErrorKind.KindMalformed, $"expected {expected}, got {response.KindCase}");
			return response;
		}
		finally
		{
			// Releasing in finally keeps a throwing call from blocking every later one.
			_turn.Release();
		}
	}
}
