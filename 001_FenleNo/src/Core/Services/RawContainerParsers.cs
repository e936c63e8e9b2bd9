namespace FenleNo.Core.Services;

/// <summary>
/// Embedded-image discovery for camera-RAW containers.
/// </summary>
public static class RawPreviewExtractor
{
    /// <summary>Which representation of the container to produce.</summary>
    public enum Output
    {
        /// <summary>
        /// Used only as a selector passed through to the parser.
        /// </summary>
        Full,
        Metadata,
    }

    public static Task<RawPreviewImage> ExtractAsync(
        IRawByteSource source, Output output, RgbJpegEncoder encoder, CancellationToken ct = default)
        => new RawContainerParser(new RawBlockReader(source, ct), encoder, ct).RunAsync(output);
}

/// <summary>
/// All structure the parser needs, fetched in cached fixed-size blocks within a
/// bounded read budget, so the rest of the file is never downloaded.
/// </summary>
internal sealed class RawBlockReader
{
    private const long Block = 64 * 1024;
    private const long ReadBudget = 8L * 1024 * 1024;

    private readonly Dictionary<long, byte[]> _blocks = new();
    private readonly CancellationToken ct;
    private long _fetched;

    public RawBlockReader(IRawByteSource source, CancellationToken ct)
    {
        this.ct = ct;
        Source = source;
        Size = source.KnownSize;
    }

    public IRawByteSource Source { get; }

    /// <summary>Total file size once known; null while it may yet be wrong.</summary>
    public long? Size { get; private set; }

    /// <summary>
    /// Returns fewer than count bytes, or none, when the range runs past the known end of file or a
    /// block came back short.
    /// </summary>
    public async Task<byte[]> BytesAsync(long offset, int count)
    {
        if (offset < 0 || count <= 0) return [];
        if (Size is long size && offset >= size) return [];
        long first = offset / Block;
        // For example offset 65530 and count 10 give blocks 0 and 1, since the last byte at 65539
        // falls in block 1.
        long last = (offset + count - 1) / Block;
        for (long b = first; b <= last;)
        {
            if (_blocks.ContainsKey(b)) { b++; continue; }
            // Coalesce each run of missing blocks into one source read.
            long end = b;
            while (end < last && !_blocks.ContainsKey(end + 1)) end++;
            await LoadAsync(b, end);
            b = end + 1;
        }
        using var ms = new MemoryStream(count);
        long pos = offset, stop = offset + count;
        while (pos < stop)
        {
            long idx = pos / Block;
            if (!_blocks.TryGetValue(idx, out var chunk)) break;
            int skip = (int)(pos - idx * Block);
            // An empty or short cached block means end of data, and the copy stops there.
            if (skip >= chunk.Length) break;
            int take = (int)Math.Min(chunk.Length - skip, stop - pos);
            ms.Write(chunk, skip, take);
            pos += take;
        }
        return ms.ToArray();
    }

    private async Task LoadAsync(long firstBlock, long lastBlock)
    {
        long start = firstBlock * Block;
        int length = (int)((lastBlock - firstBlock + 1) * Block);
        // The whole requested span is charged before the read, even if the source returns less, so
        // at most 128 full blocks fit in the budget.
        _fetched += length;
        if (_fetched > ReadBudget) throw new RawPreviewException("read budget exceeded");
        var data = await Source.ReadAsync(start, length, ct);
        for (long b = firstBlock; b <= lastBlock; b++)
        {
            int off = (int)((b - firstBlock) * Block);
            // Blocks past the returned data are cached as empty, so later requests for them
            // neither refetch nor count against the budget again.
            _blocks[b] = off < data.Length
                ? data[off..Math.Min(data.Length, off + (int)Block)]
                : Array.Empty<byte>();
        }
        // A short read marks EOF for every offset at or past the data actually held.
        if (data.Length < length) Size = Math.Min(Size ?? start + data.Length, start + data.Length);
    }
}

internal sealed class TiffEntry
{
    public TiffEntry(ushort tag, ushort type, uint count, byte[] field, bool le)
    {
        Tag = tag;
        Type = type;
        Count = count;
        Field = field;
        Le = le;
    }

    public ushort Tag { get; }

    public ushort Type { get; }

    public uint Count { get; }

    public byte[] Field { get; }

    public bool Le { get; }

    /// <summary>Stored value bytes, or null for an unknown type or an implausible count.</summary>
    public int? ByteCount => RawBytes.TypeSize(Type) is int s && Count <= 64 * 1024 * 1024
        ? s * (int)Count
        : null;

    /// <summary>The value field read as a 32-bit offset.</summary>
    public long Offset => RawBytes.Rd32(Field, 0, Le);

    /// <summary>
    /// Reads only the first element of the value field, and null for types other than these integer
    /// codes.
    /// </summary>
    public long? InlineUInt => Type switch
    {
        1 or 6 or 7 => Field[0],
        3 or 8 => RawBytes.Rd16(Field, 0, Le),
        4 or 9 or 13 => RawBytes.Rd32(Field, 0, Le),
        _ => null,
    };
}

/// <summary>An EXIF entry as read from the container.</summary>
public sealed record RawExifField(ushort Tag, ushort Type, uint Count, byte[] Value, bool Le);
