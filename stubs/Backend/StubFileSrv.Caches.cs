// Stands in for the backend's gRPC service FenleNoFileSrv: its caches and its log files.
//  - The directory cache: each folder listing the app is given (GetSubFiles, seen by DirCacheRecorder) is appended
//    to dircache.db in the working folder, as the real cache's database grows, and kept live in memory until it
//    is expired; vacuuming rewrites the file with the live listings only, in the background, reporting progress.
//  - The file-buffer disk cache: its folder (the settings' location, else "cache" in the working folder) with its
//    segments, its eviction strategy and the per-folder rules. The stand-in's drive is local, so nothing is
//    buffered into it.
//  - The log: the stand-in writes its warnings, and its start and stop, to logs/ in the working folder (FileLog).
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Core.Interceptors;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    public DirCache DirCache { get; } = new(Path.Combine(workDir, "dircache.db"));

    public EvictionStrategy Eviction { get; set; }

    /// <summary>The per-folder disk cache rules, by path.</summary>
    public List<DiskCacheFolder> CacheFolders { get; } = [];

    public string DiskCacheRoot => Settings.FileBufferDiskCacheLocation is { Length: > 0 } location ? location : Path.Combine(workDir, "cache");

    /// <summary>The folder of the cache's own files, inside its location.</summary>
    public string DiskCacheSegments => Path.Combine(DiskCacheRoot, "segments");

    public string LogFolder => Path.Combine(workDir, "logs");
}

internal sealed class DirCache(string file)
{
    private readonly Dictionary<string, string> _live = [];
    private VacuumProgressResult _progress = new();

    public int LiveCount { get { lock (_live) return _live.Count; } }

    /// <summary>The listings the file holds, live or not.</summary>
    public int Rows { get; private set; }

    public long Size => File.Exists(file) ? new FileInfo(file).Length : 0;

    public VacuumProgressResult Progress { get { lock (_live) return _progress.Clone(); } }

    public void Listed(string path, IEnumerable<string> names)
    {
        var row = path + "\t" + DateTime.UtcNow.Ticks + "\t" + string.Join("\t", names) + "\n";
        lock (_live)
        {
            File.AppendAllText(file, row);
            _live[path] = row;
            Rows++;
        }
    }

    /// <summary>Expires the listings of a folder and of everything under it.</summary>
    public void Expire(string path)
    {
        var under = path.TrimEnd('/') + "/";
        lock (_live)
            foreach (var key in _live.Keys.Where(k => k == path || k.StartsWith(under)).ToList())
                _live.Remove(key);
    }

    /// <summary>Starts a vacuum unless one runs.</summary>
    public bool StartVacuum()
    {
        lock (_live)
        {
            if (_progress.Status == VacuumStatus.VacuumRunning) return false;
            _progress = new VacuumProgressResult { Status = VacuumStatus.VacuumRunning, SizeBefore = (ulong)Size };
        }
        _ = Task.Run(Vacuum);
        return true;
    }

    private void Vacuum()
    {
        lock (_live)
        {
            try
            {
                File.WriteAllText(file + ".tmp", string.Concat(_live.Values));
                File.Move(file + ".tmp", file, true);
                Rows = _live.Count;
                _progress = new VacuumProgressResult { Status = VacuumStatus.VacuumCompleted, SizeBefore = _progress.SizeBefore, SizeAfter = (ulong)Size };
            }
            catch (IOException e)
            {
                _progress = new VacuumProgressResult { Status = VacuumStatus.VacuumFailed, SizeBefore = _progress.SizeBefore, ErrorMessage = e.Message };
            }
        }
    }
}

/// <summary>Records in the directory cache each folder listing GetSubFiles sends.</summary>
internal sealed class DirCacheRecorder(BackendState state) : Interceptor
{
    public override async Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request,
        IServerStreamWriter<TResponse> responseStream, ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        if (request is not ListSubFileRequest listing)
        {
            await continuation(request, responseStream, context);
            return;
        }
        var names = new List<string>();
        await continuation(request, new Seen<TResponse>(responseStream, r => names.AddRange(((SubFilesReply)(object)r!).SubFiles.Select(f => f.Name))), context);
        state.DirCache.Listed(listing.Path, names);
    }

    private sealed class Seen<T>(IServerStreamWriter<T> inner, Action<T> seen) : IServerStreamWriter<T>
    {
        public WriteOptions? WriteOptions { get => inner.WriteOptions; set => inner.WriteOptions = value; }

        public Task WriteAsync(T message)
        {
            seen(message);
            return inner.WriteAsync(message);
        }
    }
}

/// <summary>Writes the stand-in's log lines to backend-&lt;date&gt;.log in a folder.</summary>
internal sealed class FileLog(string folder) : ILoggerProvider, ILogger
{
    public ILogger CreateLogger(string categoryName) => this;

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        var line = $"{DateTime.UtcNow:O} {logLevel} {formatter(state, exception)}{(exception == null ? "" : " " + exception)}\n";
        lock (this)
        {
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, $"backend-{DateTime.UtcNow:yyyyMMdd}.log"), line);
        }
    }

    public void Dispose() { }
}

internal sealed partial class StubFileSrv
{
    // ---- directory cache ----

    public override Task<GetDirCacheDbSizeResult> GetDirCacheDbSize(Empty request, ServerCallContext context) =>
        Task.FromResult(new GetDirCacheDbSizeResult
        {
            TotalSizeBytes = (ulong)state.DirCache.Size,
            IsVacuuming = state.DirCache.Progress.Status == VacuumStatus.VacuumRunning,
        });

    public override Task<Empty> VacuumDirCache(Empty request, ServerCallContext context) =>
        state.DirCache.StartVacuum() ? Task.FromResult(None)
            : throw new RpcException(new Status(StatusCode.FailedPrecondition, "a vacuum is already running"));

    public override Task<VacuumProgressResult> GetVacuumProgress(Empty request, ServerCallContext context) =>
        Task.FromResult(state.DirCache.Progress);

    public override Task<Empty> ForceExpireDirCache(FileRequest request, ServerCallContext context)
    {
        state.DirCache.Expire(request.Path);
        return Task.FromResult(None);
    }

    // ---- file-buffer disk cache ----

    public override Task<FileBufferDiskCacheStats> GetFileBufferDiskCacheStats(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var segments = state.DiskCacheSegments;
            var files = Directory.Exists(segments) ? new DirectoryInfo(segments).GetFiles("*", SearchOption.AllDirectories) : [];
            return Task.FromResult(new FileBufferDiskCacheStats
            {
                Enabled = true,
                RootDir = state.DiskCacheRoot,
                MaxBytes = state.Settings.FileBufferDiskCacheMaxBytes,
                EvictionStrategy = state.Eviction,
                EntryCount = (ulong)(Directory.Exists(segments) ? Directory.EnumerateFileSystemEntries(segments).Count() : 0),
                SegmentCount = (ulong)files.Length,
                TotalBytes = (ulong)files.Sum(f => f.Length),
            });
        }
    }

    public override Task<Empty> PurgeFileBufferDiskCache(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (Directory.Exists(state.DiskCacheSegments)) Directory.Delete(state.DiskCacheSegments, true);
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> SetDiskCacheEvictionStrategy(SetDiskCacheEvictionStrategyRequest request, ServerCallContext context)
    {
        lock (state.Gate) state.Eviction = request.Strategy;
        return Task.FromResult(None);
    }

    public override Task<Empty> SetFolderDiskCache(SetFolderDiskCacheRequest request, ServerCallContext context)
    {
        if (!state.Drive.Describe(request.Path).IsDirectory)
            throw new RpcException(new Status(StatusCode.InvalidArgument, $"{request.Path} is not a folder"));
        if (request.MaxFileSize > 0 && request.MinFileSize > request.MaxFileSize)
            throw new RpcException(new Status(StatusCode.InvalidArgument, "the smallest size is above the largest"));
        lock (state.Gate)
        {
            state.CacheFolders.RemoveAll(f => f.Path == request.Path);
            var rule = new DiskCacheFolder
            {
                Path = request.Path,
                Enabled = request.Enabled,
                MaxFileSize = request.MaxFileSize,
                MinFileSize = request.MinFileSize,
                ExtensionFilterMode = request.ExtensionFilterMode,
            };
            rule.Extensions.Add(request.Extensions);
            state.CacheFolders.Add(rule);
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> RemoveFolderDiskCache(FileRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.CacheFolders.RemoveAll(f => f.Path == request.Path) == 0) throw NotFound(request.Path);
            return Task.FromResult(None);
        }
    }

    public override Task<ListDiskCacheFoldersReply> ListDiskCacheFolders(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new ListDiskCacheFoldersReply();
            result.Folders.Add(state.CacheFolders.Select(f => f.Clone()));
            return Task.FromResult(result);
        }
    }

    // ---- logs ----

    public override Task<ListLogFileResult> ListLogFiles(Empty request, ServerCallContext context)
    {
        var result = new ListLogFileResult();
        if (Directory.Exists(state.LogFolder))
            result.LogFiles.Add(new DirectoryInfo(state.LogFolder).GetFiles("*.log").OrderBy(f => f.Name).Select(f => new LogFile
            {
                // A path under the working directory, where the app opens it (LogFileInfo.LocalPath).
                FileName = Path.Combine(Path.GetFileName(state.LogFolder), f.Name),
                FileSize = (ulong)f.Length,
                ModifiedTime = Timestamp.FromDateTime(f.LastWriteTimeUtc),
            }));
        return Task.FromResult(result);
    }
}
