// Stands in for the backend's gRPC service FenleNoFileSrv: what the inspector reads about a file (its totals,
// metadata and original path, from the file on disk), saving a shared link into a folder (a link on this
// machine, such as this server's own /dl/ address, is fetched there), and this machine's folders for the
// local folder picker.
using FenleNoSrv.Protos;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class StubFileSrv
{
    /// <summary>Where an entry really is: an archive folder's is its archive; a drive entry is where it is listed.</summary>
    private string OriginalPath(string path)
    {
        if (ArchiveFolderOf(path) is { } folder && Norm(path) == folder.FolderPath) return folder.ArchivePath;
        return state.Drive.Describe(path).FullPathName;
    }

    public override Task<FileDetailProperties> GetFileDetailProperties(FileRequest request, ServerCallContext context)
    {
        if (ArchiveFolderOf(request.Path) is { } folder && Norm(request.Path) == folder.FolderPath)
            return Task.FromResult(new FileDetailProperties
            {
                OriginalPath = folder.ArchivePath,
                TotalFileCount = (long)folder.FileCount,
                TotalSize = (long)folder.TotalSize,
            });
        var result = new FileDetailProperties { OriginalPath = OriginalPath(request.Path) };
        var local = state.Drive.Local(result.OriginalPath);
        if (File.Exists(local))
        {
            result.TotalFileCount = 1;
            result.TotalSize = new FileInfo(local).Length;
            return Task.FromResult(result);
        }
        foreach (var entry in new DirectoryInfo(local).EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
        {
            if (entry is FileInfo f)
            {
                if (f.Name == KeyFile) continue;
                result.TotalFileCount++;
                result.TotalSize += f.Length;
            }
            else result.TotalFolderCount++;
        }
        return Task.FromResult(result);
    }

    public override Task<StringResult> GetOriginalPath(FileRequest request, ServerCallContext context) =>
        Task.FromResult(new StringResult { Result = OriginalPath(request.Path) });

    public override Task<FileMetaData> GetMetaData(FileRequest request, ServerCallContext context)
    {
        var file = state.Drive.Describe(request.Path);
        var result = new FileMetaData();
        result.Metadata["name"] = file.Name;
        result.Metadata["size"] = file.Size.ToString();
        result.Metadata["isDirectory"] = file.IsDirectory ? "true" : "false";
        result.Metadata["createTime"] = file.CreateTime.ToDateTime().ToString("O");
        result.Metadata["writeTime"] = file.WriteTime.ToDateTime().ToString("O");
        result.Metadata["accessTime"] = file.AccessTime.ToDateTime().ToString("O");
        return Task.FromResult(result);
    }

    public override async Task<Google.Protobuf.WellKnownTypes.Empty> AddSharedLink(AddSharedLinkRequest request, ServerCallContext context)
    {
        if (!OnThisMachine(request.SharedLinkUrl))
            throw new RpcException(new Status(StatusCode.FailedPrecondition, "only links on this machine can be fetched here"));
        await Fetch(request.SharedLinkUrl, request.ToFolder, null, context.CancellationToken);
        return None;
    }

    /// <summary>
    /// The folders (and files, unless folderOnly) of a folder of this machine, as full paths; "/" on Windows
    /// lists the drives when asked.
    /// </summary>
    public override async Task LocalGetSubFiles(LocalGetSubFilesRequest request, IServerStreamWriter<LocalGetSubFilesResult> responseStream, ServerCallContext context)
    {
        var parent = request.ParentFolder.Length == 0 ? "/" : request.ParentFolder;
        IEnumerable<string> entries;
        if (parent == "/" && OperatingSystem.IsWindows() && request.IncludeAvailableDrive)
            entries = DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.RootDirectory.FullName);
        else if (Directory.Exists(parent))
        {
            var options = new EnumerationOptions { IgnoreInaccessible = true };
            entries = request.FolderOnly
                ? Directory.EnumerateDirectories(parent, "*", options)
                : Directory.EnumerateFileSystemEntries(parent, "*", options);
        }
        else throw NotFound(parent);
        foreach (var batch in entries.Order(StringComparer.Ordinal).Chunk(ListBatch))
        {
            var reply = new LocalGetSubFilesResult();
            reply.SubFiles.Add(batch);
            await responseStream.WriteAsync(reply);
        }
    }
}
