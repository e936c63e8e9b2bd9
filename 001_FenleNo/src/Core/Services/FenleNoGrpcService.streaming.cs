using System.Net.Http;
using FenleNo.Core.Models;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;

namespace FenleNo.Core.Services;

public partial class GrpcClientService
{
    /// <summary>
    /// Subscribes to the server's FenleNoPushMessage stream and yields each
    /// message as it arrives, until the call ends or <paramref name="ct"/> is cancelled.
    /// </summary>
    public async IAsyncEnumerable<FenleNoPushMessage> SubscribePushMessages(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        // The call carries the auth headers and ct but no deadline, so the stream stays open for
        // as long as the server keeps it; only cancellation or the server ending it stops the
        // loop.
        using var stream = Client.PushMessage(new Empty(), headers: AuthHeaders(), cancellationToken: ct);
        // Passing ct to ReadAllAsync as well lets a cancel break out of a pending read instead of
        // waiting for the next message.
        await foreach (var msg in stream.ResponseStream.ReadAllAsync(ct))
            yield return msg;
    }

    /// <summary>
    /// Server-side search of a fenleno for files and folders matching
    /// <paramref name="query"/> under <paramref name="path"/>.
    /// <b>Server-streaming:</b> results are yielded incrementally as each batch
    /// arrives rather than buffered. Cancel <paramref name="ct"/> to stop early.
    /// </summary>
    public async IAsyncEnumerable<FileItem> SearchFilesAsync(
        string       path,
        string       query,
        bool         fuzzyMatch = false,
        bool?        contentSearch = null,
        bool?        addResultToMountedSearchFolder = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        // Path, SearchFor and FuzzyMatch are always set; FuzzyMatch goes out even when false.
        var request = new SearchRequest
        {
            Path        = path,
            SearchFor   = query,
            FuzzyMatch  = fuzzyMatch,
        };
        // Optional flags: only sent when turned on, otherwise the server applies its own defaults.
        if (contentSearch == true)                  request.ContentSearch = true;
        // A null or false flag leaves the field unset, so false and null both reach the server the
        // same way.
        if (addResultToMountedSearchFolder == true) request.AddResultToMountedSearchFolder = true;

        // Bound the call so a wedged server can't hold the stream slot forever;
        // cancel ct to stop early.
        using var call = Client.GetSearchResults(request, AuthOptions(120, ct));
        // Yield each matching file as its batch arrives rather than buffering
        // the entire match set first.
        await foreach (var msg in call.ResponseStream.ReadAllAsync(ct))
            foreach (var f in msg.SubFiles)
                yield return MapFile(f);
    }
}
