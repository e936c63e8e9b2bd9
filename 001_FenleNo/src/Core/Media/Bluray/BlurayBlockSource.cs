/*
 * Exposes a seekable stream as 2048-byte sectors through ReadBlocks. ReadBlocks copies out of 1
 * MiB chunks that GetChunk loads on demand and keeps in a least-recently-used cache of at most 48.
 * All cache access and stream reads happen under one lock, so concurrent readers wait while a
 * chunk is fetched. Dispose marks the source closed, so later reads fail.
 */
using System.Runtime.InteropServices;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Serves BUDA's libbluray reads with random access into a cloud/archive stream: 1 MiB chunks
/// (ringbuffer granularity) cached LRU — playlist/m2ts](ts) opens are scattered reads across
/// the image. Reads run on libbluray's own thread and block while a chunk downloads.
/// </summary>
internal sealed class BlurayBlockSource : IDisposable
{
    private const int ChunkBytes = 1 * 1024 * 1024;
    /// <summary>
    /// At most 48 chunks, about 48 MiB, are held at once.
    /// </summary>
    private const int MaxChunks = 48;
    /// <summary>
    /// Fill makes this many attempts before giving up on a chunk.
    /// </summary>
    private const int Retries = 3;

    private readonly Stream _stream;
    private readonly object _gate = new();
    private readonly Dictionary<long, byte[]> _chunks = new();
    /// <summary>
    /// Holds chunk indices with the most recently used at the front; it and _chunks are kept in
    /// step under _gate.
    /// </summary>
    private readonly LinkedList<long> _order = new();
    private bool _disposed;

    public BlurayBlockSource(Stream stream)
    {
        _stream = stream;
        Length = stream.Length;
    }

    public long Length { get; }

    /// <summary>Returns the number of 2 KiB sectors actually delivered (0 = EOF).</summary>
    public int ReadBlocks(nint buffer, int lba, int blockCount)
    {
        if (blockCount <= 0)
        {
            return 0;
        }
        // Converts a sector number to a byte offset: lba 600 gives 1,228,800, which lies in chunk
        // 1 at 180,224 bytes in.
        var offset = lba * 2048L;
        if (offset < 0 || offset >= Length)
        {
            return 0;
        }
        // Reads are clipped at the end of the stream; a trailing partial sector is copied into
        // buffer but dropped by the division on return.
        var total = (int)Math.Min(blockCount * 2048L, Length - offset);
        var copied = 0;
        while (copied < total)
        {
            var chunkIndex = (offset + copied) / ChunkBytes;
            var chunk = GetChunk(chunkIndex);
            if (chunk == null)
            {
                // With some data copied, the whole sectors so far are returned; with none, -1.
                return copied > 0 ? copied / 2048 : -1; // unrecoverable mid-read: signal error
            }
            var within = (int)(offset + copied - chunkIndex * ChunkBytes);
            var take = Math.Min(total - copied, chunk.Length - within);
            if (take <= 0)
            {
                break;
            }
            Marshal.Copy(chunk, within, buffer + copied, take);
            copied += take;
        }
        return copied / 2048;
    }

    private byte[]? GetChunk(long index)
    {
        // The lock is held across Fill, so a slow download blocks every other reader until it
        // finishes.
        lock (_gate)
        {
            if (_disposed)
            {
                return null;
            }
            if (_chunks.TryGetValue(index, out var cached))
            {
                Touch(index);
                return cached;
            }
            var start = index * ChunkBytes;
            if (start >= Length)
            {
                return null;
            }
            // The last chunk is sized to what remains of the stream.
            var bytes = new byte[(int)Math.Min(ChunkBytes, Length - start)];
            if (!Fill(start, bytes))
            {
                return null;
            }
            _chunks[index] = bytes;
            _order.AddFirst(index);
            // Evicts from the back of _order, the least recently used end.
            while (_order.Count > MaxChunks)
            {
                var evicted = _order.Last!.Value;
                _order.RemoveLast();
                _chunks.Remove(evicted);
            }
            return bytes;
        }
    }

    /// <summary>
    /// A short read that stops before the end of the stream counts as a failed attempt, and the
    /// seek and read are retried; an exception on the last attempt is logged and returns false.
    /// </summary>
    private bool Fill(long start, byte[] buffer)
    {
        for (var attempt = 0; attempt < Retries; attempt++)
        {
            try
            {
                _stream.Seek(start, SeekOrigin.Begin);
                var filled = 0;
                while (filled < buffer.Length)
                {
                    var read = _stream.Read(buffer, filled, buffer.Length - filled);
                    if (read <= 0)
                    {
                        break;
                    }
                    filled += read;
                }
                if (filled == buffer.Length)
                {
                    return true;
                }
                if (start + filled >= Length)
                {
                    // Genuine EOF mid-chunk (final partial chunk) — zero-fill the tail.
                    Array.Clear(buffer, filled, buffer.Length - filled);
                    return true;
                }
            }
            catch (Exception exception) when (attempt < Retries - 1)
            {
                MediaLog.Write($"[bluray] block read retry at {start}: {exception.Message}");
            }
            catch (Exception exception)
            {
                MediaLog.Write($"[bluray] block read failed at {start}: {exception.Message}");
                return false;
            }
        }
        return false;
    }

    private void Touch(long index)
    {
        // Linear search over at most 48 nodes to move a cache hit to the front.
        var node = _order.Find(index);
        if (node != null)
        {
            _order.Remove(node);
            _order.AddFirst(node);
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }
            // Once set, GetChunk returns null, so ReadBlocks reports -1 or a short count.
            _disposed = true;
            _chunks.Clear();
            _order.Clear();
        }
        _stream.Dispose();
    }
}
