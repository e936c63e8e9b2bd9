// Stands in for the backend's listener, which answers gRPC (HTTP/2 with prior knowledge, no TLS) and HTTP/1.1
// downloads on one port. Kestrel serves a cleartext endpoint with one protocol only, so the port is an HTTP/1.1
// endpoint whose connection middleware reads the start of each connection: one that opens with the HTTP/2
// connection preface goes on to the pipeline of a second, HTTP/2-only endpoint on an ephemeral loopback port.
using System.Buffers;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace FenleNo.Stubs.Backend;

internal sealed class PriorKnowledgeH2
{
    private static readonly byte[] Preface = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n"u8.ToArray();
    private ListenOptions? _http2;
    private ConnectionDelegate? _http2Pipeline;

    /// <summary>The HTTP/2-only endpoint whose pipeline takes the HTTP/2 connections.</summary>
    public void Http2Endpoint(ListenOptions listen)
    {
        listen.Protocols = HttpProtocols.Http2;
        _http2 = listen;
    }

    /// <summary>The shared port: HTTP/1.1, with HTTP/2 connections handed on.</summary>
    public void SharedEndpoint(ListenOptions listen)
    {
        listen.Protocols = HttpProtocols.Http1;
        listen.Use(next => async connection =>
        {
            if (await OpensWithPreface(connection))
            {
                // Kestrel adds its HTTP middleware to an endpoint when it binds, so the pipeline is built
                // on first use, after the server has started.
                _http2Pipeline ??= _http2!.Build();
                await _http2Pipeline(connection);
            }
            else
            {
                await next(connection);
            }
        });
    }

    private static async Task<bool> OpensWithPreface(ConnectionContext connection)
    {
        var input = connection.Transport.Input;
        while (true)
        {
            var result = await input.ReadAsync(connection.ConnectionClosed);
            var buffer = result.Buffer;
            var head = buffer.Slice(0, Math.Min(buffer.Length, Preface.Length)).ToArray();
            var isPrefix = head.AsSpan().SequenceEqual(Preface.AsSpan(0, head.Length));
            if (isPrefix && head.Length < Preface.Length && !result.IsCompleted)
            {
                // Nothing is consumed, but the next read waits for more than these bytes.
                input.AdvanceTo(buffer.Start, buffer.End);
                continue;
            }
            input.AdvanceTo(buffer.Start);
            return isPrefix && head.Length == Preface.Length;
        }
    }
}
