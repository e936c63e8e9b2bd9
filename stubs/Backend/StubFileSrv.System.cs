// Stands in for the backend's gRPC service FenleNoFileSrv: the running state of this process (its CPU time,
// memory and uptime, the open upload handles and the downloads being served with their speeds), its own version
// and .NET's, and updates (none is published for the stand-in). Downloads are the file URLs Program.cs serves
// (/dl/...); each keeps a record while it runs.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.AspNetCore.Http.Features;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    /// <summary>When the service started, or was last restarted.</summary>
    public DateTime StartedAt { get; set; } = DateTime.UtcNow;

    /// <summary>The last running-info sample: when, this process's CPU time and the bytes each open upload held.</summary>
    public (DateTime At, TimeSpan Cpu, Dictionary<ulong, long> Written) LastSample { get; set; } =
        (Process.GetCurrentProcess().StartTime.ToUniversalTime(), TimeSpan.Zero, []);

    /// <summary>The downloads being served, by number.</summary>
    public ConcurrentDictionary<long, Download> Downloads { get; } = new();
    private long _lastDownload;

    /// <summary>Serves a file's download URL, keeping its record (and counting the bytes sent) while it runs.</summary>
    public async Task ServeAsync(string path, HttpContext http)
    {
        var result = Drive.Download(path);
        var file = new FileInfo(Drive.Local("/" + path));
        if (!file.Exists)
        {
            await result.ExecuteAsync(http);
            return;
        }
        var download = new Download("/" + path.TrimStart('/'), file.Length, $"{http.Connection.RemoteIpAddress}:{http.Connection.RemotePort}");
        var id = Interlocked.Increment(ref _lastDownload);
        Downloads[id] = download;
        var body = http.Features.GetRequiredFeature<IHttpResponseBodyFeature>();
        http.Features.Set<IHttpResponseBodyFeature>(new StreamResponseBodyFeature(new Counted(body.Stream, download), body));
        try { await result.ExecuteAsync(http); }
        finally
        {
            http.Features.Set(body);
            Downloads.TryRemove(id, out _);
        }
    }

    /// <summary>A response body that counts what it sends into its download's record.</summary>
    private sealed class Counted(Stream inner, Download download) : Stream
    {
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() => inner.Flush();
        public override Task FlushAsync(CancellationToken cancellationToken) => inner.FlushAsync(cancellationToken);
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
            Interlocked.Add(ref download.Sent, count);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            await inner.WriteAsync(buffer, cancellationToken);
            Interlocked.Add(ref download.Sent, buffer.Length);
        }
    }
}

/// <summary>A download being served: the drive path, the file's length, the reader's address, the bytes sent so far.</summary>
internal sealed class Download(string path, long length, string reader)
{
    public string Path { get; } = path;
    public long Length { get; } = length;
    public string Reader { get; } = reader;
    public DateTime Started { get; } = DateTime.UtcNow;
    public long Sent;

    public double BytesPerSecond => Interlocked.Read(ref Sent) / Math.Max((DateTime.UtcNow - Started).TotalSeconds, 0.001);
}

internal sealed partial class StubFileSrv
{
    /// <summary>CPU use and upload speed over the time since the last call, the rest as they stand.</summary>
    public override Task<RunInfo> GetRunningInfo(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            using var process = Process.GetCurrentProcess();
            var now = DateTime.UtcNow;
            var uploads = state.Drive.Uploads().ToDictionary(u => u.Handle, u => u.Written);
            var (at, cpu, written) = state.LastSample;
            var seconds = Math.Max((now - at).TotalSeconds, 0.001);
            state.LastSample = (now, process.TotalProcessorTime, uploads);
            return Task.FromResult(new RunInfo
            {
                CpuUsage = Math.Clamp((process.TotalProcessorTime - cpu).TotalSeconds / seconds / Environment.ProcessorCount * 100, 0, 100),
                MemUsageKB = (ulong)process.WorkingSet64 / 1024,
                TotalMemoryKB = (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024,
                Uptime = (ulong)(now - state.StartedAt).TotalSeconds,
                UploadBytesPerSecond = uploads.Sum(u => u.Value - written.GetValueOrDefault(u.Key)) / seconds,
                DownloadBytesPerSecond = state.Downloads.Values.Sum(d => d.BytesPerSecond),
                FhTableCount = (ulong)uploads.Count,
                DirCacheCount = (ulong)state.DirCache.LiveCount,
                DbDirCacheCount = (ulong)state.DirCache.Rows,
            });
        }
    }

    public override Task<RuntimeInfo> GetRuntimeInfo(Empty request, ServerCallContext context)
    {
        var assembly = typeof(StubFileSrv).Assembly.GetName();
        return Task.FromResult(new RuntimeInfo
        {
            ProductName = assembly.Name ?? "",
            ProductVersion = assembly.Version?.ToString() ?? "",
            CloudAPIVersion = RuntimeInformation.FrameworkDescription,
            OsInfo = RuntimeInformation.OSDescription,
        });
    }

    /// <summary>The files the upload RPCs hold open for writing.</summary>
    public override Task<OpenFileHandleList> GetOpenFileHandles(Empty request, ServerCallContext context)
    {
        var result = new OpenFileHandleList();
        result.OpenFileHandles.Add(state.Drive.Uploads().Select(u => new OpenFileHandleInfo { FileHandle = u.Handle, FilePath = u.Path }));
        return Task.FromResult(result);
    }

    /// <summary>No newer version of the stand-in is published anywhere.</summary>
    public override Task<UpdateResult> HasUpdate(Empty request, ServerCallContext context) => Task.FromResult(new UpdateResult());

    public override Task<GetDownloadFileListResult> GetDownloadFileList(Empty request, ServerCallContext context)
    {
        var result = new GetDownloadFileListResult();
        foreach (var d in state.Downloads.Values)
        {
            var file = new DownloadFileInfo
            {
                FilePath = d.Path,
                FileLength = (ulong)d.Length,
                BytesPerSecond = d.BytesPerSecond,
                DownloadThreadCount = 1,
                DetailDownloadInfo = $"{Interlocked.Read(ref d.Sent)} of {d.Length} bytes sent",
            };
            file.Process.Add(d.Reader);
            result.DownloadFiles.Add(file);
        }
        result.GlobalBytesPerSecond = result.DownloadFiles.Sum(f => f.BytesPerSecond);
        return Task.FromResult(result);
    }
}
