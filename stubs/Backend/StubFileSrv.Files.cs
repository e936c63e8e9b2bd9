// Stands in for the backend's gRPC service FenleNoFileSrv: browsing and changing the drive, uploads through
// CreateFile/WriteToFileStream/CloseFile, download URLs (served by Program.cs on the same port), transfer
// counts and the push-message stream that reports each change.
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class StubFileSrv
{
    private const int ListBatch = 100;

    public override async Task GetSubFiles(ListSubFileRequest request, IServerStreamWriter<SubFilesReply> responseStream, ServerCallContext context)
    {
        foreach (var batch in state.Drive.List(request.Path).Chunk(ListBatch))
        {
            var reply = new SubFilesReply();
            reply.SubFiles.Add(batch);
            await responseStream.WriteAsync(reply);
        }
    }

    public override async Task GetSearchResults(SearchRequest request, IServerStreamWriter<SubFilesReply> responseStream, ServerCallContext context)
    {
        foreach (var batch in state.Drive.Search(request.Path, request.SearchFor).Chunk(ListBatch))
        {
            var reply = new SubFilesReply();
            reply.SubFiles.Add(batch);
            await responseStream.WriteAsync(reply);
        }
    }

    public override Task<FenleNoFile> FindFileByPath(FindFileByPathRequest request, ServerCallContext context) =>
        Task.FromResult(state.Drive.Describe(string.IsNullOrEmpty(request.ParentPath) ? request.Path : Drive.Join(request.ParentPath, request.Path)));

    public override Task<CreateFolderResult> CreateFolder(CreateFolderRequest request, ServerCallContext context)
    {
        state.Drive.CreateFolder(request.ParentPath, request.FolderName);
        state.FileSystemChanged(request.ParentPath);
        return Task.FromResult(new CreateFolderResult { Result = Ok() });
    }

    public override Task<FileOperationResult> RenameFile(RenameFileRequest request, ServerCallContext context)
    {
        state.Drive.Rename(request.TheFilePath, request.NewName);
        state.FileSystemChanged(Drive.Parent(request.TheFilePath));
        return Task.FromResult(Ok());
    }

    public override Task<FileOperationResult> RenameFiles(RenameFilesRequest request, ServerCallContext context)
    {
        foreach (var r in request.RenameFiles) RenameFile(r, context);
        return Task.FromResult(Ok());
    }

    public override Task<FileOperationResult> MoveFile(MoveFileRequest request, ServerCallContext context)
    {
        foreach (var path in request.TheFilePaths)
        {
            state.Drive.Move(path, request.DestPath);
            state.FileSystemChanged(Drive.Parent(path));
        }
        state.FileSystemChanged(request.DestPath);
        return Task.FromResult(Ok());
    }

    public override Task<FileOperationResult> CopyFile(CopyFileRequest request, ServerCallContext context)
    {
        foreach (var path in request.TheFilePaths) state.Drive.Copy(path, request.DestPath);
        state.FileSystemChanged(request.DestPath);
        return Task.FromResult(Ok());
    }

    private FileOperationResult Delete(IEnumerable<string> paths, bool permanently)
    {
        foreach (var path in paths)
        {
            state.Drive.Delete(path, permanently);
            state.FileSystemChanged(Drive.Parent(path));
        }
        return Ok();
    }

    public override Task<FileOperationResult> DeleteFile(FileRequest request, ServerCallContext context) =>
        Task.FromResult(Delete([request.Path], false));

    public override Task<FileOperationResult> DeleteFilePermanently(FileRequest request, ServerCallContext context) =>
        Task.FromResult(Delete([request.Path], true));

    public override Task<FileOperationResult> DeleteFiles(MultiFileRequest request, ServerCallContext context) =>
        Task.FromResult(Delete(request.Path, false));

    public override Task<FileOperationResult> DeleteFilesPermanently(MultiFileRequest request, ServerCallContext context) =>
        Task.FromResult(Delete(request.Path, true));

    public override Task<SpaceInfo> GetSpaceInfo(FileRequest request, ServerCallContext context)
    {
        state.Drive.Describe(request.Path);
        var (total, free) = state.Drive.Space(request.Path);
        return Task.FromResult(new SpaceInfo { TotalSpace = total, FreeSpace = free, UsedSpace = total - free });
    }

    /// <summary>A URL template for the file's bytes; {SCHEME} and {HOST} are the app's to fill.</summary>
    public override Task<DownloadUrlPathInfo> GetDownloadUrlPath(GetDownloadUrlPathRequest request, ServerCallContext context)
    {
        var file = state.Drive.Describe(request.Path);
        if (file.IsDirectory) throw new RpcException(new Status(StatusCode.InvalidArgument, $"{request.Path} is a folder"));
        var escaped = string.Join('/', file.FullPathName.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString));
        return Task.FromResult(new DownloadUrlPathInfo { DownloadUrlPath = "{SCHEME}://{HOST}/dl/" + escaped });
    }

    // ---- upload ----

    public override Task<CreateFileResult> CreateFile(CreateFileRequest request, ServerCallContext context) =>
        Task.FromResult(new CreateFileResult { FileHandle = state.Drive.CreateFile(request.ParentPath, request.FileName) });

    public override Task<FileOperationResult> CloseFile(CloseFileRequest request, ServerCallContext context)
    {
        state.FileSystemChanged(Drive.Parent(state.Drive.Close(request.FileHandle)));
        return Task.FromResult(Ok());
    }

    // ---- transfers and push ----

    public override Task<GetAllTasksCountResult> GetAllTasksCount(Empty request, ServerCallContext context) =>
        Task.FromResult(new GetAllTasksCountResult { UploadCount = (uint)state.Drive.OpenCount });

    public override async Task PushMessage(Empty request, IServerStreamWriter<FenleNoPushMessage> responseStream, ServerCallContext context)
    {
        var reader = state.Subscribe(context.CancellationToken);
        try
        {
            await foreach (var message in reader.ReadAllAsync(context.CancellationToken))
                await responseStream.WriteAsync(message);
        }
        catch (OperationCanceledException) { }
    }
}
