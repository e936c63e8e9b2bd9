// Stands in for the backend's gRPC service FenleNoFileSrv: the writes of an upload (WriteToFileStream), into
// the file that CreateFile opened; a request with CloseFile set also closes it.
using FenleNoSrv.Protos;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class StubFileSrv
{
    public override async Task<WriteFileResult> WriteToFileStream(IAsyncStreamReader<WriteFileRequest> requestStream, ServerCallContext context)
    {
        ulong written = 0;
        await foreach (var request in requestStream.ReadAllAsync(context.CancellationToken))
        {
            written += state.Drive.Write(request.FileHandle, request.StartPos, request.Buffer.Span);
            if (request.CloseFile) state.FileSystemChanged(Drive.Parent(state.Drive.Close(request.FileHandle)));
        }
        return new WriteFileResult { BytesWritten = written };
    }
}
