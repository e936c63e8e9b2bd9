/*
 * Two byte sources each return up to length bytes starting at offset, one from an HTTP URL and one
 * from a local file. Near the end of the data they return a shorter array, and when offset is past
 * the end they return an empty one. The HTTP source handles servers that honour the Range header
 * and servers that ignore it.
 */
namespace FenleNo.Core.Services;

/// <summary>
/// HTTP 底层字节源：带 Range 与低优先级标记的原始读取。
/// </summary>
public sealed class RawHttpByteSource : IRawByteSource
{
    /// <summary>
    /// One static client is shared by all instances; each request has a 60 second timeout.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(60) };
    private readonly string _url;

    public RawHttpByteSource(string url, long? knownSize)
    {
        _url = url;
        KnownSize = knownSize;
    }

    public long? KnownSize { get; }

    public async Task<byte[]> ReadAsync(long offset, int length, CancellationToken ct)
    {
        if (length <= 0) return [];
        using var req = new HttpRequestMessage(HttpMethod.Get, _url);
        // The Range end is inclusive, so offset 100 with length 50 requests bytes 100-149.
        req.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(offset, offset + length - 1);
        req.Headers.TryAddWithoutValidation("X-CD-Priority", "low");
        using var resp = await Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
        // 带 Range 时：200 = 服务端忽略了 Range 返回全量——跳到 offset 后取 length；
        // 206 = 服务端按 Range 返回分片——直接取用。
        switch (resp.StatusCode)
        {
            case System.Net.HttpStatusCode.OK:
                {
                    await using var s = await resp.Content.ReadAsStreamAsync(ct);
                    var skip = new byte[65536];
                    long pos = 0;
                    // The full body is read and discarded in 64 KiB pieces until offset; if the
                    // stream ends first, the result is empty.
                    while (pos < offset)
                    {
                        var n = await s.ReadAsync(skip.AsMemory(0, (int)Math.Min(skip.Length, offset - pos)), ct);
                        if (n <= 0) return [];
                        pos += n;
                    }
                    var buf = new byte[length];
                    int filled = 0;
                    while (filled < length)
                    {
                        var n = await s.ReadAsync(buf.AsMemory(filled, length - filled), ct);
                        if (n <= 0) break;
                        filled += n;
                    }
                    // A body that ends before length bytes gives a trimmed copy of what was read.
                    return filled == length ? buf : buf[..filled];
                }
            case System.Net.HttpStatusCode.PartialContent:
                // The partial body is returned as sent, and its size is not checked against
                // length.
                return await resp.Content.ReadAsByteArrayAsync(ct);
            case System.Net.HttpStatusCode.RequestedRangeNotSatisfiable:
                return [];
            default:
                throw new HttpRequestException($"HTTP {(int)resp.StatusCode}");
        }
    }
}

/// <summary>
/// 本地文件字节源：按偏移读取文件片段。
/// </summary>
public sealed class RawFileByteSource : IRawByteSource
{
    private readonly string _path;

    public RawFileByteSource(string path)
    {
        _path = path;
        // The size is taken once here; each read reopens the file, so reads can see later growth
        // that KnownSize does not show.
        KnownSize = new FileInfo(_path).Length;
    }

    public long? KnownSize { get; }

    public async Task<byte[]> ReadAsync(long offset, int length, CancellationToken ct)
    {
        // FileShare.ReadWrite lets the read proceed while another process has the file open for
        // writing.
        await using var fs = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, useAsync: true);
        if (offset >= fs.Length) return [];
        fs.Position = offset;
        // With a 1000-byte file, offset 900 and length 500, the buffer holds 100 bytes.
        var buf = new byte[(int)Math.Min(length, fs.Length - offset)];
        int filled = 0;
        while (filled < buf.Length)
        {
            var n = await fs.ReadAsync(buf.AsMemory(filled), ct);
            if (n <= 0) break;
            filled += n;
        }
        return filled == buf.Length ? buf : buf[..filled];
    }
}
