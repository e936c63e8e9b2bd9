/*
 * Serves byte ranges from a source in 65,536-byte blocks kept in memory, so repeated reads fetch
 * nothing again. Read turns an offset and count into block indexes, and Load fills each run of
 * missing blocks with one Fetch call. Read then copies the cached pieces into the result. The size
 * comes from the first length Fetch reports, or from a short read. Any Fetch exception sets
 * Failed, which stops all later fetching, and the three subclasses fetch from an array, a file
 * handle or HTTP ranges.
 */
using System.Net;
using System.Net.Http;

namespace FenleNo.Core.Media;

public abstract class RangedReader : IDisposable
{
    public const int BlockSize = 1 << 16;

    private readonly Dictionary<long, byte[]> _blocks = [];
    private long? _size;

    protected abstract int Fetch(long offset, byte[] buffer, int count, out long? size);

    public bool Failed { get; private set; }

    public long? Size
    {
        get
        {
            // Fetches block 0 only to learn the size, unless it is already known, fetching failed
            // or block 0 is cached.
            if (_size is null && !Failed && !_blocks.ContainsKey(0)) Load(0, 0);
            return _size;
        }
    }

    public byte[] Read(long offset, int count)
    {
        // An empty result covers a negative offset, a non-positive count, or an offset at or past
        // a known size.
        if (offset < 0 || count <= 0) return [];
        var end = offset + count;
        if (_size is { } size) end = Math.Min(end, size);
        if (end <= offset) return [];
        // Example: offset 70000 and count 100000 give end 170000, first block 1 and last block
        // 169999 / 65536 = 2.
        var first = offset / BlockSize;
        var last = (end - 1) / BlockSize;
        Load(first, last);
        var buf = new byte[end - offset];
        var got = 0;
        for (var b = first; b <= last; b++)
        {
            if (!_blocks.TryGetValue(b, out var block)) break;
            var bs = b * BlockSize;
            var from = (int)Math.Max(0, offset - bs);
            var to = (int)Math.Min(block.Length, end - bs);
            if (to > from)
            {
                Array.Copy(block, from, buf, got, to - from);
                got += to - from;
            }
            // A short block marks the end of the data, so no later block is read.
            if (block.Length < BlockSize) break;
        }
        // The result is cut short when fetching failed or the data ended early.
        return got == buf.Length ? buf : buf[..got];
    }

    private void Load(long first, long last)
    {
        for (var b = first; b <= last && !Failed; b++)
        {
            if (_blocks.ContainsKey(b)) continue;
            // Blocks that start at or beyond a known size are not fetched.
            if (_size is { } size && b * BlockSize >= size) return;
            var e = b;
            while (e < last && !_blocks.ContainsKey(e + 1)) e++;
            var count = (int)((e - b + 1) * BlockSize);
            var buf = new byte[count];
            int got;
            // Only the first reported size is kept, and an exception stops all loading.
            try { got = Fetch(b * BlockSize, buf, count, out var s); _size ??= s; }
            catch { Failed = true; break; }
            // A short read means the data ends inside this run.
            if (got < count) _size ??= b * BlockSize + got;
            for (var x = b; x <= e; x++)
            {
                var start = (int)((x - b) * BlockSize);
                var len = Math.Clamp(got - start, 0, BlockSize);
                _blocks[x] = buf[start..(start + len)];
                // Nothing follows a short block, so the rest of the run is left uncached.
                if (len < BlockSize) return;
            }
            // The loop increment then moves past the run just loaded.
            b = e;
        }
    }

    protected virtual void Dispose(bool disposing) { }
    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
}

public sealed class BytesRangedReader(byte[] data) : RangedReader
{
    protected override int Fetch(long offset, byte[] buffer, int count, out long? size)
    {
        size = data.Length;
        if (offset >= data.Length) return 0;
        var n = (int)Math.Min(count, data.Length - offset);
        Array.Copy(data, offset, buffer, 0, n);
        return n;
    }
}

public sealed class FileRangedReader(string path) : RangedReader
{
    private readonly Microsoft.Win32.SafeHandles.SafeFileHandle _handle = File.OpenHandle(
        path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, FileOptions.RandomAccess);

    protected override int Fetch(long offset, byte[] buffer, int count, out long? size)
    {
        // The length is read again on every call, so a growing file reports its current size.
        size = RandomAccess.GetLength(_handle);
        var total = 0;
        while (total < count)
        {
            var n = RandomAccess.Read(_handle, buffer.AsSpan(total, count - total), offset + total);
            if (n <= 0) break;
            total += n;
        }
        return total;
    }

    protected override void Dispose(bool disposing) => _handle.Dispose();
}

public sealed class HttpRangedReader(HttpClient http, string url) : RangedReader
{
    protected override int Fetch(long offset, byte[] buffer, int count, out long? size)
    {
        size = null;
        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        // Range ends are inclusive, hence the minus one.
        req.Headers.Range = new(offset, offset + count - 1);
        using var res = http.Send(req, HttpCompletionOption.ResponseHeadersRead);
        switch (res.StatusCode)
        {
            case HttpStatusCode.PartialContent:
                var r = res.Content.Headers.ContentRange;
                // A response starting at another offset throws, which sets Failed.
                if (r?.From is { } got && got != offset)
                    throw new HttpRequestException($"range from {got}, asked from {offset}");
                size = r?.Length;
                break;
            // A full-body 200 is accepted only at offset 0, and reading stops after count bytes.
            case HttpStatusCode.OK when offset == 0:
                size = res.Content.Headers.ContentLength;
                break;
            // 416 means the offset is past the end, and its Content-Range may still carry the
            // total length.
            case HttpStatusCode.RequestedRangeNotSatisfiable:
                size = res.Content.Headers.ContentRange?.Length;
                return 0;
            default:
                throw new HttpRequestException($"HTTP {(int)res.StatusCode}");
        }
        using var s = res.Content.ReadAsStream();
        var total = 0;
        while (total < count)
        {
            var n = s.Read(buffer, total, count - total);
            if (n <= 0) break;
            total += n;
        }
        return total;
    }
}
