using FenleNo.Books.Proto;

namespace FenleNo.Core.Documents;

/// <summary>
/// Supplies one page's text for the reader (<see cref="ReaderTextKind"/>): the document's
/// own extraction when it has one, otherwise OCR of the page's rendered pixels.
/// Only one page is read at a time.
/// </summary>
public sealed class PdfTextLoader : IDisposable
{
	private readonly BookClient _client = new();
	private readonly string _url;
	private readonly string _path;
	private readonly string _name;
	private readonly Func<int, double, Task<StreamingPdfDocument.RenderedPage?>> _render;
	private readonly Func<int, double> _aspect;
	private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcher;
	private bool? _opened;
	/// <summary>
	/// Gate of one: only one page is read at a time, and Dispose waits on it before disposing the
	/// client.
	/// </summary>
	private readonly SemaphoreSlim _turn = new(1, 1);
	private readonly CancellationTokenSource _cts = new();
	private readonly Dictionary<int, ReaderPageState> _states = [];
	/// <summary>
	/// Pages with a LoadAsync pending; this keeps repeated Want calls from queuing the same page
	/// twice.
	/// </summary>
	private readonly HashSet<int> _queued = [];
	private HashSet<int> _wanted = [];
	private bool _closed;

	public PdfTextLoader(
		string url,
		string path,
		string name,
		Func<int, double, Task<StreamingPdfDocument.RenderedPage?>> render,
		Func<int, double> aspect,
		Microsoft.UI.Dispatching.DispatcherQueue dispatcher)
	{
		_url = url;
		_path = path;
		_name = name;
		_render = render;
		_aspect = aspect;
		_dispatcher = dispatcher;
	}

	/// <summary>Raised on the UI thread when a page's state changes.</summary>
	public event EventHandler<int>? Changed;

	public ReaderPageState State(int page)
	{
		lock (_states)
			return _states.TryGetValue(page, out var s) ? s : ReaderPageState.Loading;
	}

	/// <summary>
	/// Announce the pages that will soon need text. Only the most recent call is wanted.
	/// Answered pages stay answered.
	/// </summary>
	public void Want(IReadOnlyList<int> pages)
	{
		List<int> start = [];
		lock (_states)
		{
			// Replacing the set means queued pages that are no longer wanted are skipped when
			// their turn comes.
			_wanted = [.. pages];
			foreach (var page in pages)
			{
				// Ready text and an unrecoverable answer both stay; any other state
				// is started again.
				var had = _states.TryGetValue(page, out var st) && st.Kind is ReaderTextKind.Ready or ReaderTextKind.Unavailable;
				if (had || !_queued.Add(page))
					continue;
				start.Add(page);
			}
		}
		foreach (var page in start)
			_ = LoadAsync(page);
	}

	private async Task LoadAsync(int page)
	{
		await _turn.WaitAsync();
		ReaderPageState? result = null;
		try
		{
			bool wanted;
			lock (_states)
				wanted = !_closed && _wanted.Contains(page);
			if (wanted)
				result = await ReadAsync(page);
		}
		catch (Exception ex) when (ex is not OutOfMemoryException)
		{
			result = ReaderPageState.Failed;
		}
		finally
		{
			lock (_states)
			{
				_queued.Remove(page);
				// A skipped page leaves result null and keeps its old state, so a later Want
				// starts it again.
				if (result != null && !_closed)
					_states[page] = result;
			}
			_turn.Release();
		}

		if (result != null)
			Raise(page);
	}

	private async Task<ReaderPageState> ReadAsync(int page)
	{
		var ct = _cts.Token;
		// Own extraction when the document has it; otherwise OCR of the rendered page.
		if (!_opened.HasValue)
		{
			try
			{
				await _client.OpenPdfAsync(_path, _url, _name, ct);
				_opened = true;
			}
			catch (BookException)
			{
				_opened = false;
			}
		}
		PdfPage? own = null;
		if (_opened == true)
		{
			try
			{
				own = await _client.PdfPageAsync(page, ct);
			}
			catch (BookException)
			{
				own = null;
			}
			// Pages marked NeedsOcr fall through to OCR, but their own text stays as the fallback
			// if rendering fails.
			if (own != null && !own.NeedsOcr)
				return new ReaderPageState(ReaderTextKind.Ready, ReaderPageText.From(own, false));
		}

		// The intermediate state is written directly so the interface can show recognition in
		// progress before the final result.
		lock (_states)
			_states[page] = ReaderPageState.Recognizing;
		Raise(page);

		var rendered = await _render(page, ReaderOcr.RenderWidth(_aspect(page)));
		if (rendered == null || _closed)
			return own == null ? ReaderPageState.Failed : new ReaderPageState(ReaderTextKind.Ready, ReaderPageText.From(own, false));
		var lines = await ReaderOcr.LinesAsync(rendered.Pixels, rendered.Width, rendered.Height);
		var layout = await _client.OcrLayoutAsync(lines, rendered.Width, rendered.Height, ct);
		return new ReaderPageState(ReaderTextKind.Ready, ReaderPageText.From(layout, true));
	}

	private void Raise(int page)
		=> _dispatcher.TryEnqueue(() =>
		{
			// Checked again on the UI thread because Dispose may run between the enqueue and the
			// callback.
			if (!_closed)
				Changed?.Invoke(this, page);
		});

	public void Dispose()
	{
		lock (_states)
		{
			if (_closed) return;
			_closed = true;
			_wanted.Clear();
		}
		// Cancel, then dispose the client once no request holds it.
		_cts.Cancel();
		// The client is disposed only after the running read releases the turn, so no request uses
		// a disposed client.
		_client.Cancel();
		_ = Task.Run(async () =>
		{
			await _turn.WaitAsync();
			_client.Dispose();
			_turn.Release();
		});
	}
}
