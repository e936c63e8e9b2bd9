// Stands in for the backend's gRPC service FenleNoFileSrv: its tasks. Moves and copies settle a name the
// destination already holds by the request's conflict policy (Overwrite, Rename, Skip; none reports the
// conflict), a folder meeting a folder with handleConflictRecursively is merged (a merge task). Every copy is a
// copy task, run at once on the drive and kept with its counts until removed; restarting one copies again.
// Uploads (the files CreateFile opened) are paused, resumed and cancelled (closed and deleted) by key or all,
// and the end of each is pushed to the app as an upload status change.
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    public List<CopyTask> CopyTasks { get; } = [];
    public List<MergeTask> MergeTasks { get; } = [];
}

internal sealed partial class StubFileSrv
{
    private const int Overwrite = 0, Rename = 1, Skip = 2;

    private sealed class Tally
    {
        public ulong Files, Folders, Bytes, Skipped;
    }

    /// <summary>
    /// Moves or copies one item into a folder. A name the folder holds is AlreadyExists unless a policy is
    /// given; with one, a folder meeting a folder is merged when <paramref name="recursive"/>, else the policy
    /// settles the item itself.
    /// </summary>
    private Tally Transfer(string path, string destFolder, bool move, int? policy, bool recursive)
    {
        var source = move ? state.Drive.Movable(path) : state.Drive.Local(path);
        var target = state.Drive.Local(Drive.Join(destFolder, Path.GetFileName(path.TrimEnd('/'))));
        if (!File.Exists(source) && !Directory.Exists(source)) throw NotFound(path);
        if (!Directory.Exists(state.Drive.Local(destFolder))) throw NotFound(destFolder);
        if (policy is null && (File.Exists(target) || Directory.Exists(target))) throw Exists(Path.GetFileName(target));
        var tally = new Tally();
        var merge = recursive && Directory.Exists(source) && Directory.Exists(target);
        Place(source, target, move, policy ?? Overwrite, recursive, tally);
        if (merge)
            lock (state.Gate)
                state.MergeTasks.Add(new MergeTask
                {
                    SourcePath = path,
                    DestPath = destFolder,
                    Status = "Completed",
                    MergedFiles = tally.Files,
                    MergedFolders = tally.Folders,
                    OperationType = move ? MergeTask.Types.OperationType.Move : MergeTask.Types.OperationType.Copy,
                });
        return tally;
    }

    private static void Place(string source, string target, bool move, int policy, bool recursive, Tally tally)
    {
        var taken = File.Exists(target) || Directory.Exists(target);
        if (taken && recursive && Directory.Exists(source) && Directory.Exists(target))
        {
            foreach (var entry in Directory.EnumerateFileSystemEntries(source))
                Place(entry, Path.Combine(target, Path.GetFileName(entry)), move, policy, recursive, tally);
            tally.Folders++;
            if (move && !Directory.EnumerateFileSystemEntries(source).Any()) Directory.Delete(source);
            return;
        }
        if (taken)
        {
            if (policy == Skip) { tally.Skipped++; return; }
            if (policy == Rename) target = FreeName(target);
            else if (Directory.Exists(target)) Directory.Delete(target, true);
            else File.Delete(target);
        }
        if (File.Exists(source))
        {
            tally.Files++;
            tally.Bytes += (ulong)new FileInfo(source).Length;
            if (move) File.Move(source, target);
            else File.Copy(source, target);
            return;
        }
        foreach (var f in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            tally.Files++;
            tally.Bytes += (ulong)new FileInfo(f).Length;
        }
        tally.Folders++;
        if (move) Directory.Move(source, target);
        else Drive.CopyTree(source, target);
    }

    /// <summary>"a.txt" taken gives "a (1).txt", then "a (2).txt"...; folders number the same way.</summary>
    private static string FreeName(string target)
    {
        var dir = Path.GetDirectoryName(target)!;
        var ext = Directory.Exists(target) ? "" : Path.GetExtension(target);
        var stem = Path.GetFileName(target)[..^ext.Length];
        for (var n = 1; ; n++)
        {
            var candidate = Path.Combine(dir, $"{stem} ({n}){ext}");
            if (!File.Exists(candidate) && !Directory.Exists(candidate)) return candidate;
        }
    }

    /// <summary>Copies one item as a copy task: the task keeps what was copied and skipped, or why it failed.</summary>
    private void CopyAsTask(string path, string destFolder, int? policy, bool recursive)
    {
        var task = new CopyTask
        {
            TaskMode = CopyTask.Types.TaskMode.Copy,
            SourcePath = path,
            DestPath = destFolder,
            StartTime = Timestamp.FromDateTime(DateTime.UtcNow),
        };
        try
        {
            var tally = Transfer(path, destFolder, move: false, policy, recursive);
            task.Status = CopyTask.Types.TaskStatus.Completed;
            task.TotalFiles = task.UploadedFiles = tally.Files;
            task.TotalFolders = tally.Folders;
            task.TotalBytes = task.UploadedBytes = tally.Bytes;
            task.SkippedFiles = tally.Skipped;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            task.Status = CopyTask.Types.TaskStatus.Failed;
            task.FailedFiles = 1;
            task.Errors.Add(new TaskError { Message = e.Message, Time = Timestamp.FromDateTime(DateTime.UtcNow) });
        }
        task.EndTime = Timestamp.FromDateTime(DateTime.UtcNow);
        lock (state.Gate)
        {
            state.CopyTasks.RemoveAll(t => t.SourcePath == path && t.DestPath == destFolder);
            state.CopyTasks.Add(task);
        }
        if (task.Status == CopyTask.Types.TaskStatus.Failed)
            throw new RpcException(new Status(StatusCode.Internal, task.Errors[0].Message));
    }

    // ---- copy tasks ----

    public override Task<GetCopyTaskResult> GetCopyTasks(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new GetCopyTaskResult();
            result.CopyTasks.Add(state.CopyTasks.Select(t => t.Clone()));
            return Task.FromResult(result);
        }
    }

    private CopyTask FindCopyTask(string source, string dest) =>
        state.CopyTasks.FirstOrDefault(t => t.SourcePath == source && t.DestPath == dest) ?? throw NotFound($"copy task {source}");

    private static bool Finished(CopyTask t) =>
        t.Status is CopyTask.Types.TaskStatus.Completed or CopyTask.Types.TaskStatus.Failed;

    /// <summary>Pauses or resumes running tasks; a finished one can't be.</summary>
    private static bool SetPaused(CopyTask task, bool pause)
    {
        if (Finished(task)) return false;
        task.Paused = pause;
        return true;
    }

    public override Task<Empty> PauseCopyTask(PauseCopyTaskRequest request, ServerCallContext context)
    {
        lock (state.Gate)
            if (!SetPaused(FindCopyTask(request.SourcePath, request.DestPath), request.Pause))
                throw new RpcException(new Status(StatusCode.FailedPrecondition, $"the copy of {request.SourcePath} has finished"));
        return Task.FromResult(None);
    }

    public override Task<BatchOperationResult> PauseCopyTasks(PauseCopyTasksRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var tasks = state.CopyTasks.Where(t => request.TaskKeys.Contains(t.SourcePath + ":" + t.DestPath)).ToList();
            var ok = tasks.Count == request.TaskKeys.Count;
            foreach (var t in tasks) ok &= SetPaused(t, request.Pause);
            return Task.FromResult(new BatchOperationResult { Success = ok });
        }
    }

    public override Task<BatchOperationResult> PauseAllCopyTasks(PauseAllCopyTasksRequest request, ServerCallContext context)
    {
        lock (state.Gate)
            foreach (var t in state.CopyTasks.Where(t => !Finished(t))) SetPaused(t, request.Pause);
        return Task.FromResult(new BatchOperationResult { Success = true });
    }

    public override Task<BatchOperationResult> ResumeCopyTasks(CopyTaskBatchRequest request, ServerCallContext context) =>
        PauseCopyTasks(new PauseCopyTasksRequest { TaskKeys = { request.TaskKeys }, Pause = false }, context);

    public override Task<BatchOperationResult> ResumeAllCopyTasks(Empty request, ServerCallContext context) =>
        PauseAllCopyTasks(new PauseAllCopyTasksRequest { Pause = false }, context);

    /// <summary>Copies the task's source again, over what an earlier run left at the destination.</summary>
    public override Task<Empty> RestartCopyTask(CopyTaskRequest request, ServerCallContext context)
    {
        lock (state.Gate) FindCopyTask(request.SourcePath, request.DestPath);
        CopyAsTask(request.SourcePath, request.DestPath, Overwrite, recursive: true);
        state.FileSystemChanged(request.DestPath);
        return Task.FromResult(None);
    }

    public override Task<Empty> CancelCopyTask(CopyTaskRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var task = FindCopyTask(request.SourcePath, request.DestPath);
            if (Finished(task)) throw new RpcException(new Status(StatusCode.FailedPrecondition, $"the copy of {request.SourcePath} has finished"));
            task.Status = CopyTask.Types.TaskStatus.Failed;
            task.Errors.Add(new TaskError { Message = "cancelled", Time = Timestamp.FromDateTime(DateTime.UtcNow) });
        }
        return Task.FromResult(None);
    }

    public override Task<BatchOperationResult> RemoveCopyTasks(CopyTaskBatchRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var removed = state.CopyTasks.RemoveAll(t => request.TaskKeys.Contains(t.SourcePath + ":" + t.DestPath));
            return Task.FromResult(new BatchOperationResult { Success = removed == request.TaskKeys.Count });
        }
    }

    public override Task<Empty> RemoveCompletedCopyTasks(Empty request, ServerCallContext context)
    {
        lock (state.Gate) state.CopyTasks.RemoveAll(t => t.Status == CopyTask.Types.TaskStatus.Completed);
        return Task.FromResult(None);
    }

    public override Task<BatchOperationResult> RemoveAllCopyTasks(Empty request, ServerCallContext context)
    {
        lock (state.Gate) state.CopyTasks.Clear();
        return Task.FromResult(new BatchOperationResult { Success = true });
    }

    // ---- merge tasks ----

    public override Task<GetMergeTasksResult> GetMergeTasks(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new GetMergeTasksResult();
            result.MergeTasks.Add(state.MergeTasks.Select(t => t.Clone()));
            return Task.FromResult(result);
        }
    }

    /// <summary>Merges run to their end when asked, so there is none left to cancel.</summary>
    public override Task<Empty> CancelMergeTask(CancelMergeTaskRequest request, ServerCallContext context)
    {
        lock (state.Gate)
            if (state.MergeTasks.Any(t => t.SourcePath == request.SourcePath && t.DestPath == request.DestPath))
                throw new RpcException(new Status(StatusCode.FailedPrecondition, $"the merge of {request.SourcePath} has finished"));
        throw NotFound($"merge task {request.SourcePath}");
    }

    // ---- uploads ----

    /// <summary>Pushes the end of an upload, which the app's CloudUploadWatcher waits for.</summary>
    private void UploadEnded(ulong handle, string path, UploadStatus status)
    {
        var local = state.Drive.Local(path);
        var length = File.Exists(local) ? new FileInfo(local).Length : 0;
        var change = new UploadFileInfo
        {
            Key = handle.ToString(),
            DestPath = path,
            FileName = Path.GetFileName(path),
            Status = status,
            StatusEnum = status,
            FileLength = length,
            Size = (ulong)length,
            TransferedBytes = (ulong)length,
        };
        var message = new FenleNoPushMessage
        {
            MessageType = FenleNoPushMessage.Types.MessageType.UploaderCount,
            TransferTaskStatus = new TransferTaskStatus { UploadCount = (ulong)state.Drive.OpenCount },
        };
        message.TransferTaskStatus.UploadFileStatusChanges.Add(change);
        state.Publish(message);
    }

    /// <summary>An upload cancelled is closed and its partial file deleted.</summary>
    private void CancelUploads(IEnumerable<ulong> handles)
    {
        foreach (var handle in handles.ToList())
        {
            string path;
            try { path = state.Drive.Close(handle); }
            catch (RpcException e) when (e.StatusCode == StatusCode.NotFound) { continue; }
            state.Drive.Delete(path, permanently: true);
            UploadEnded(handle, path, UploadStatus.Cancelled);
            state.FileSystemChanged(Drive.Parent(path));
        }
    }

    private IEnumerable<ulong> AllUploads() => state.Drive.Uploads().Select(u => u.Handle);

    public override Task<Empty> CancelUploadFiles(MultpleUploadFileKeyRequest request, ServerCallContext context)
    {
        CancelUploads(request.Keys.Select(k => ulong.TryParse(k, out var h) ? h : 0));
        return Task.FromResult(None);
    }

    public override Task<Empty> CancelAllUploadFiles(Empty request, ServerCallContext context)
    {
        CancelUploads(AllUploads());
        return Task.FromResult(None);
    }

    public override Task<Empty> PauseAllUploadFiles(Empty request, ServerCallContext context)
    {
        state.Drive.SetPaused(AllUploads(), true);
        return Task.FromResult(None);
    }

    public override Task<Empty> ResumeAllUploadFiles(Empty request, ServerCallContext context)
    {
        state.Drive.SetPaused(AllUploads(), false);
        return Task.FromResult(None);
    }
}
