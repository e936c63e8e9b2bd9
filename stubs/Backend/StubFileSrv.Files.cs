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
        foreach (var batch in Listing(request.Path).Chunk(ListBatch))
        {
            var reply = new SubFilesReply();
            reply.SubFiles.Add(batch);
            await responseStream.WriteAsync(reply);
        }
    }

    public override async Task GetSearchResults(SearchRequest request, IServerStreamWriter<SubFilesReply> responseStream, ServerCallContext context)
    {
        foreach (var batch in state.Drive.Search(request.Path, request.SearchFor).Where(f => f.Name != KeyFile).Select(Shown).Chunk(ListBatch))
        {
            var reply = new SubFilesReply();
            reply.SubFiles.Add(batch);
            await responseStream.WriteAsync(reply);
        }
    }

    public override Task<FenleNoFile> FindFileByPath(FindFileByPathRequest request, ServerCallContext context) =>
        Task.FromResult(Shown(state.Drive.Describe(string.IsNullOrEmpty(request.ParentPath) ? request.Path : Drive.Join(request.ParentPath, request.Path))));

    /// <summary>
    /// A folder's entries as the app sees them: an archive folder's from its archive; any other's from the
    /// drive (refused under a locked encrypted folder), with the archive folders opened in it.
    /// </summary>
    private IEnumerable<FenleNoFile> Listing(string path) =>
        ArchiveEntries(path)
        ?? state.Drive.List(Unlocked(path)).Where(f => f.Name != KeyFile).Select(Shown).Concat(ArchiveFoldersIn(path));

    /// <summary>A drive entry with its encryption state and, for a cloud's root, its account; folders have detail properties.</summary>
    private FenleNoFile Shown(FenleNoFile file)
    {
        file.HasDetailProperties = file.IsDirectory;
        // A local folder added as a cloud is a cloud's root: it carries its account.
        lock (state.Gate)
            if (file.IsDirectory && state.Clouds.Find(c => c.Path == file.FullPathName) is { } cloud)
                file.CloudAPI = new CloudAPI { Name = cloud.Name, UserName = cloud.UserName, NickName = cloud.NickName };
        return WithEncryption(file);
    }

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
            Transfer(path, request.DestPath, move: true,
                request.HasConflictPolicy ? (int)request.ConflictPolicy : null, request.HandleConflictRecursively);
            state.FileSystemChanged(Drive.Parent(path));
        }
        state.FileSystemChanged(request.DestPath);
        return Task.FromResult(Ok());
    }

    public override Task<FileOperationResult> CopyFile(CopyFileRequest request, ServerCallContext context)
    {
        foreach (var path in request.TheFilePaths)
            CopyAsTask(path, request.DestPath, request.HasConflictPolicy ? (int)request.ConflictPolicy : null, request.HandleConflictRecursively);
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

    /// <summary>
    /// The path of the file's bytes on this server ("/dl/..."), which the app puts after its address; asked for a
    /// direct URL, the whole address the call came to.
    /// </summary>
    public override Task<DownloadUrlPathInfo> GetDownloadUrlPath(GetDownloadUrlPathRequest request, ServerCallContext context)
    {
        var file = state.Drive.Describe(request.Path);
        if (file.IsDirectory) throw new RpcException(new Status(StatusCode.InvalidArgument, $"{request.Path} is a folder"));
        var escaped = string.Join('/', file.FullPathName.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString));
        var info = new DownloadUrlPathInfo { DownloadUrlPath = "/dl/" + escaped };
        if (request.GetDirectUrl) info.DirectUrl = $"http://{context.Host}/dl/{escaped}";
        return Task.FromResult(info);
    }

    // ---- upload ----

    public override Task<CreateFileResult> CreateFile(CreateFileRequest request, ServerCallContext context) =>
        Task.FromResult(new CreateFileResult { FileHandle = state.Drive.CreateFile(request.ParentPath, request.FileName) });

    public override Task<FileOperationResult> CloseFile(CloseFileRequest request, ServerCallContext context)
    {
        var path = state.Drive.Close(request.FileHandle);
        UploadEnded(request.FileHandle, path, UploadStatus.Finish);
        state.FileSystemChanged(Drive.Parent(path));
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
