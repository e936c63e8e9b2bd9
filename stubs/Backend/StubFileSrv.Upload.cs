// Stands in for the backend's gRPC service FenleNoFileSrv: the writes of an upload (WriteToFileStream), into
// the file that CreateFile opened; a request with CloseFile set also closes it. The upload list (the open files,
// keyed by their handle, filtered by name and status, paged) and pausing/resuming them by key.
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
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
            if (!request.CloseFile) continue;
            var path = state.Drive.Close(request.FileHandle);
            UploadEnded(request.FileHandle, path, UploadStatus.Finish);
            state.FileSystemChanged(Drive.Parent(path));
        }
        return new WriteFileResult { BytesWritten = written };
    }

    public override Task<GetUploadFileListResult> GetUploadFileList(GetUploadFileListRequest request, ServerCallContext context)
    {
        var rows = state.Drive.Uploads().Select(u => new UploadFileInfo
        {
            Key = u.Handle.ToString(),
            Status = u.Paused ? UploadStatus.Pause : UploadStatus.Transfer,
            DestPath = u.Path,
            FileName = Path.GetFileName(u.Path),
            TransferredBytes = u.Written,
        }).Where(r => (request.Filter.Length == 0 || r.DestPath.Contains(request.Filter, StringComparison.OrdinalIgnoreCase))
            && (request.Status == UploadFileInfo.Types.UploadStatus.Unknown || (int)r.Status == (int)request.Status)).ToList();
        var size = request.PageSize > 0 ? request.PageSize : rows.Count;
        var reply = new GetUploadFileListResult
        {
            TotalFiles = rows.Count,
            TotalTransferredLength = (ulong)rows.Sum(r => r.TransferredBytes),
        };
        reply.UploadFiles.Add(rows.Skip(Math.Max(0, request.Page) * size).Take(size));
        return Task.FromResult(reply);
    }

    public override Task<Empty> PauseUploadFiles(MultpleUploadFileKeyRequest request, ServerCallContext context) =>
        SetPaused(request, true);

    public override Task<Empty> ResumeUploadFiles(MultpleUploadFileKeyRequest request, ServerCallContext context) =>
        SetPaused(request, false);

    private Task<Empty> SetPaused(MultpleUploadFileKeyRequest request, bool paused)
    {
        state.Drive.SetPaused(request.Keys.Select(k => ulong.TryParse(k, out var h) ? h : 0), paused);
        return Task.FromResult(new Empty());
    }
}
