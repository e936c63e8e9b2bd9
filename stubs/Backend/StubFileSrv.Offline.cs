// Stands in for the backend's offline downloads (a cloud fetching links into one of its folders): the tasks are
// kept in memory, one a link, keyed by an info hash (a magnet's own, else a hash of the link). A link on this
// machine (http on loopback, such as this server's own /dl/ address) is fetched into the task's folder; any other
// stays waiting, as no other host is reached. The quota is the stand-in's own limit on the tasks it keeps.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    public List<OfflineTask> OfflineTasks { get; } = [];
}

/// <summary>One offline download: the folder it saves into and the row the app lists.</summary>
internal sealed class OfflineTask(string folder, OfflineFile file)
{
    public string Folder { get; } = folder;
    public OfflineFile File { get; } = file;
    public string? SavedPath { get; set; }
}

internal sealed partial class StubFileSrv
{
    private const int OfflineTaskLimit = 100;
    private const int OfflinePageRows = 20;
    private static readonly HttpClient Http = new();

    private static bool OnThisMachine(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback && (uri.Scheme == "http" || uri.Scheme == "https");

    private static string NameOf(string url)
    {
        if (Regex.Match(url, @"[?&]dn=([^&]+)") is { Success: true } dn) return Uri.UnescapeDataString(dn.Groups[1].Value.Replace('+', ' '));
        var name = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? Uri.UnescapeDataString(uri.Segments.LastOrDefault() ?? "") : "";
        return Path.GetFileName(name.Trim('/')) is { Length: > 0 } n ? n : "download";
    }

    private static string InfoHash(string url) =>
        Regex.Match(url, @"urn:btih:([0-9A-Za-z]+)") is { Success: true } m
            ? m.Groups[1].Value.ToLowerInvariant()
            : Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant();

    /// <summary>Downloads a URL into a drive folder under its own name (numbered when taken); gives the path written.</summary>
    private async Task<string> Fetch(string url, string folder, Action<long, long>? progress, CancellationToken ct)
    {
        var dir = state.Drive.Local(folder);
        if (!Directory.Exists(dir)) throw NotFound(folder);
        using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        if (!response.IsSuccessStatusCode)
            throw new RpcException(new Status(StatusCode.Unavailable, $"HTTP {(int)response.StatusCode} for {url}"));
        var header = response.Content.Headers.ContentDisposition;
        var name = Path.GetFileName((header?.FileNameStar ?? header?.FileName)?.Trim('"') ?? "") is { Length: > 0 } given ? given : NameOf(url);
        var target = Path.Combine(dir, name);
        if (File.Exists(target) || Directory.Exists(target)) target = FreeName(target);
        var total = response.Content.Headers.ContentLength ?? -1;
        await using (var source = await response.Content.ReadAsStreamAsync(ct))
        await using (var file = File.Create(target))
        {
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, ct)) > 0)
            {
                await file.WriteAsync(buffer.AsMemory(0, read), ct);
                progress?.Invoke(done += read, total);
            }
        }
        state.FileSystemChanged(Norm(folder));
        return Drive.Join(Norm(folder), Path.GetFileName(target));
    }

    /// <summary>Fetches a task's link in the background when it is on this machine; others stay waiting.</summary>
    private void Start(OfflineTask task)
    {
        var fetched = OnThisMachine(task.File.Url);
        lock (state.Gate)
        {
            task.File.Status = fetched ? OfflineFileStatus.OfflineDownloading : OfflineFileStatus.OfflineInit;
            task.File.PercendDone = 0;
        }
        if (!fetched) return;
        _ = Task.Run(async () =>
        {
            try
            {
                var saved = await Fetch(task.File.Url, task.Folder, (done, total) =>
                {
                    lock (state.Gate)
                    {
                        task.File.Size = (ulong)Math.Max(total, done);
                        task.File.PercendDone = total > 0 ? (double)done / total : 0;
                    }
                }, CancellationToken.None);
                lock (state.Gate)
                {
                    task.SavedPath = saved;
                    task.File.Name = Path.GetFileName(saved);
                    task.File.PercendDone = 1;
                    task.File.Status = OfflineFileStatus.OfflineFinished;
                }
            }
            catch (Exception e) when (e is HttpRequestException or IOException or RpcException)
            {
                lock (state.Gate) task.File.Status = OfflineFileStatus.OfflineError;
            }
        });
    }

    /// <summary>The tasks saving into a folder or under it; the root (or none) takes them all.</summary>
    private List<OfflineTask> OfflineTasksUnder(string path)
    {
        var p = Norm(path);
        return state.OfflineTasks.Where(t => p == "/" || t.Folder == p || t.Folder.StartsWith(p + "/")).ToList();
    }

    public override Task<FileOperationResult> AddOfflineFiles(AddOfflineFileRequest request, ServerCallContext context)
    {
        if (!state.Drive.Describe(request.ToFolder).IsDirectory) throw NotFound(request.ToFolder);
        var urls = request.Urls.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var added = new List<OfflineTask>();
        lock (state.Gate)
        {
            foreach (var url in urls)
            {
                var hash = InfoHash(url);
                if (state.OfflineTasks.Any(t => t.File.InfoHash == hash) || added.Any(t => t.File.InfoHash == hash)) continue;
                if (state.OfflineTasks.Count + added.Count >= OfflineTaskLimit) return Task.FromResult(Fail("the offline download quota is used up"));
                added.Add(new OfflineTask(Norm(request.ToFolder), new OfflineFile { InfoHash = hash, Url = url, Name = NameOf(url) }));
            }
            state.OfflineTasks.AddRange(added);
        }
        foreach (var task in added) Start(task);
        return Task.FromResult(Ok());
    }

    public override Task<OfflineFileListResult> ListOfflineFilesByPath(FileRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new OfflineFileListResult();
            result.OfflineFiles.Add(OfflineTasksUnder(request.Path).Select(t => t.File.Clone()));
            return Task.FromResult(result);
        }
    }

    public override Task<OfflineFileListAllResult> ListAllOfflineFiles(OfflineFileListAllRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var tasks = OfflineTasksUnder(request.Path);
            var result = new OfflineFileListAllResult
            {
                PageNo = request.Page,
                PageRowCount = OfflinePageRows,
                PageCount = (uint)((tasks.Count + OfflinePageRows - 1) / OfflinePageRows),
                TotalCount = (uint)tasks.Count,
            };
            result.OfflineFiles.Add(tasks.Skip((int)request.Page * OfflinePageRows).Take(OfflinePageRows).Select(t => t.File.Clone()));
            return Task.FromResult(result);
        }
    }

    public override Task<OfflineQuotaInfo> GetOfflineQuotaInfo(OfflineQuotaRequest request, ServerCallContext context)
    {
        lock (state.Gate)
            return Task.FromResult(new OfflineQuotaInfo
            {
                Total = OfflineTaskLimit,
                Used = state.OfflineTasks.Count,
                Left = OfflineTaskLimit - state.OfflineTasks.Count,
            });
    }

    /// <summary>Forgets tasks, deleting the files they saved when asked.</summary>
    private void RemoveOffline(IEnumerable<OfflineTask> tasks, bool deleteFiles)
    {
        foreach (var task in tasks.ToList())
        {
            state.OfflineTasks.Remove(task);
            if (!deleteFiles || task.SavedPath is not { } saved) continue;
            if (File.Exists(state.Drive.Local(saved))) state.Drive.Delete(saved, permanently: false);
            state.FileSystemChanged(task.Folder);
        }
    }

    public override Task<FileOperationResult> RemoveOfflineFiles(RemoveOfflineFilesRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var tasks = OfflineTasksUnder(request.Path).Where(t => request.InfoHashes.Contains(t.File.InfoHash)).ToList();
            RemoveOffline(tasks, request.DeleteFiles);
            return Task.FromResult(tasks.Count == request.InfoHashes.Count ? Ok() : Fail("no such offline download"));
        }
    }

    public override Task<Empty> ClearOfflineFiles(ClearOfflineFileRequest request, ServerCallContext context)
    {
        lock (state.Gate) RemoveOffline(OfflineTasksUnder(request.Path), request.DeleteFiles);
        return Task.FromResult(None);
    }

    public override Task<Empty> RestartOfflineTask(RestartOfflineFileRequest request, ServerCallContext context)
    {
        OfflineTask task;
        lock (state.Gate)
            task = OfflineTasksUnder(request.Path).FirstOrDefault(t => t.File.InfoHash == request.InfoHash)
                ?? throw NotFound($"offline download {request.InfoHash}");
        Start(task);
        return Task.FromResult(None);
    }
}
