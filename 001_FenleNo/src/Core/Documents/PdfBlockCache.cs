using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading;

namespace FenleNo.Core.Documents
{
    /// <summary>
    /// A remote file read in fixed blocks by HTTP range requests, each block fetched once and kept,
    /// so PDFium can read a large document from the backend without downloading all of it. Reads are
    /// synchronous: PDFium's read callback cannot wait.
    /// </summary>
    public sealed class PdfBlockCache
    {
        private const int BlockSize = 256 * 1024;
        private static readonly HttpClient Http = new();

        private readonly string _url;
        private readonly Dictionary<long, byte[]> _blocks = [];
        private readonly CancellationTokenSource _cts = new();

        /// <summary>The FPDF_FILEACCESS handed to PDFium; it lives as long as this cache.</summary>
        internal IntPtr Access { get; set; }

        public long Length { get; }

        private PdfBlockCache(string url, long length)
        {
            _url = url;
            Length = length;
        }

        ~PdfBlockCache()
        {
            if (Access != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Access);
            }
        }

        /// <summary>The cache over a URL whose length the server reports, or null when it cannot be read.</summary>
        public static PdfBlockCache? TryOpen(string url)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Range = new RangeHeaderValue(0, 0);
                using var response = Http.Send(request, HttpCompletionOption.ResponseHeadersRead);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                var length = response.Content.Headers.ContentRange?.Length ?? response.Content.Headers.ContentLength;
                return length > 0 ? new PdfBlockCache(url, length.Value) : null;
            }
            catch (Exception e) when (e is HttpRequestException or InvalidOperationException or TaskCanceledException or UriFormatException)
            {
                return null;
            }
        }

        /// <summary>Copies bytes from position into buffer; returns how many were read.</summary>
        public int Read(Span<byte> buffer, long position)
        {
            var done = 0;
            while (done < buffer.Length && position + done < Length)
            {
                var at = position + done;
                var block = Block(at / BlockSize);
                if (block == null)
                {
                    break;
                }
                var offset = (int)(at % BlockSize);
                var count = Math.Min(buffer.Length - done, block.Length - offset);
                if (count <= 0)
                {
                    break;
                }
                block.AsSpan(offset, count).CopyTo(buffer[done..]);
                done += count;
            }
            return done;
        }

        /// <summary>Stops all reading: every later read returns nothing.</summary>
        public void Cancel()
        {
            _cts.Cancel();
        }

        private byte[]? Block(long index)
        {
            lock (_blocks)
            {
                if (_blocks.TryGetValue(index, out var cached))
                {
                    return cached;
                }
            }
            if (_cts.IsCancellationRequested)
            {
                return null;
            }
            var start = index * BlockSize;
            var end = Math.Min(Length, start + BlockSize) - 1;
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, _url);
                request.Headers.Range = new RangeHeaderValue(start, end);
                using var response = Http.Send(request, _cts.Token);
                if (response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                {
                    return null;
                }
                var bytes = new byte[end - start + 1];
                using var stream = response.Content.ReadAsStream(_cts.Token);
                stream.ReadExactly(bytes);
                lock (_blocks)
                {
                    _blocks[index] = bytes;
                }
                return bytes;
            }
            catch (Exception e) when (e is HttpRequestException or OperationCanceledException or System.IO.IOException)
            {
                return null;
            }
        }
    }
}
