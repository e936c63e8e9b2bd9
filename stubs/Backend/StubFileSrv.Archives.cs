// Stands in for the backend's archive folders (ArchiveFolderAPI): a zip file of the drive opened as a read-only
// folder beside it ("a.zip" opens as "a", numbered when the name is taken), read with System.IO.Compression.
// While archive folders are on (SystemSettings.archiveFoldersEnabled), a loaded one is listed in its parent and
// lists the archive's entries under its path; unloading hides it, removing forgets it. Opening and loading need
// a plan ("invalid user plan" otherwise, as the app expects); other formats than zip are not read here.
using System.IO.Compression;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    /// <summary>The archives opened as folders.</summary>
    public List<ArchiveFolder> ArchiveFolders { get; } = [];
}

internal sealed partial class StubFileSrv
{
    private const string ArchiveApi = "ArchiveFolderAPI";

    private static string Norm(string path) => "/" + path.Replace('\\', '/').Trim('/');

    private void RequirePlan()
    {
        lock (state.Gate)
            if (state.SignedIn?.Plan is null) throw Refused("invalid user plan");
    }

    /// <summary>The archive folder holding a path (the folder itself or anything under it).</summary>
    private ArchiveFolder? ArchiveFolderOf(string path)
    {
        var p = Norm(path);
        lock (state.Gate)
            return state.ArchiveFolders.FirstOrDefault(f => p == f.FolderPath || p.StartsWith(f.FolderPath + "/"));
    }

    /// <summary>What the archive holds: file count and size, and the entries it can't read here.</summary>
    private ArchiveProbe Probe(string path)
    {
        var probe = new ArchiveProbe { Format = "zip" };
        if (ArchiveFolderOf(path) != null)
        {
            probe.Problem = ArchiveProbe.Types.Problem.InsideArchiveFolder;
            return probe;
        }
        if (state.Drive.Describe(path).IsDirectory) return probe;
        try
        {
            using var zip = ZipFile.OpenRead(state.Drive.Local(path));
            var encrypted = zip.Entries.Where(e => e.IsEncrypted).ToList();
            if (encrypted.Count > 0)
                probe.Unreadable.Add(new ArchiveUnreadable
                {
                    Reason = ArchiveUnreadable.Types.Reason.Encrypted,
                    Count = (ulong)encrypted.Count,
                    Example = encrypted[0].FullName,
                });
            probe.Supported = true;
        }
        catch (InvalidDataException e)
        {
            var head = new byte[2];
            using (var stream = File.OpenRead(state.Drive.Local(path))) stream.ReadAtLeast(head, 2, throwOnEndOfStream: false);
            probe.Problem = head is [(byte)'P', (byte)'K'] ? ArchiveProbe.Types.Problem.Damaged : ArchiveProbe.Types.Problem.NotArchive;
            probe.Message = e.Message;
        }
        return probe;
    }

    /// <summary>Counts the archive's files, or marks it missing when it is gone or unreadable.</summary>
    private void Load(ArchiveFolder folder)
    {
        folder.Loaded = true;
        try
        {
            using var zip = ZipFile.OpenRead(state.Drive.Local(folder.ArchivePath));
            var files = zip.Entries.Where(e => !e.FullName.EndsWith('/')).ToList();
            folder.FileCount = (ulong)files.Count;
            folder.TotalSize = (ulong)files.Sum(e => e.Length);
            folder.State = ArchiveFolder.Types.State.Ready;
            folder.Message = "";
        }
        catch (Exception e) when (e is IOException or InvalidDataException)
        {
            folder.State = ArchiveFolder.Types.State.Missing;
            folder.Message = e.Message;
        }
    }

    /// <summary>The folder's entries at a path inside it, or null when the path is in no loaded archive folder.</summary>
    private IEnumerable<FenleNoFile>? ArchiveEntries(string path)
    {
        lock (state.Gate)
            if (!state.Settings.ArchiveFoldersEnabled) return null;
        if (ArchiveFolderOf(path) is not { Loaded: true } folder) return null;
        var rel = Norm(path)[folder.FolderPath.Length..].Trim('/');
        var prefix = rel.Length == 0 ? "" : rel + "/";
        var written = Timestamp.FromDateTime(File.GetLastWriteTimeUtc(state.Drive.Local(folder.ArchivePath)));
        using var zip = ZipFile.OpenRead(state.Drive.Local(folder.ArchivePath));
        var entries = new SortedDictionary<string, FenleNoFile>(StringComparer.Ordinal);
        foreach (var e in zip.Entries)
        {
            var name = e.FullName.Replace('\\', '/');
            if (!name.StartsWith(prefix) || name.Length == prefix.Length) continue;
            var rest = name[prefix.Length..];
            var first = rest.Split('/')[0];
            var isDir = rest.Length > first.Length;
            if (entries.ContainsKey(first)) continue;
            var time = isDir ? written : Timestamp.FromDateTimeOffset(e.LastWriteTime);
            entries[first] = new FenleNoFile
            {
                Name = first,
                FullPathName = Drive.Join(Norm(path), first),
                IsDirectory = isDir,
                Size = isDir ? 0 : e.Length,
                CreateTime = time,
                WriteTime = time,
                AccessTime = time,
                ReadOnly = true,
                CloudAPI = new CloudAPI { Name = ArchiveApi, ReadOnly = true },
            };
        }
        if (prefix.Length > 0 && entries.Count == 0) throw NotFound(path);
        return entries.Values.ToList();
    }

    /// <summary>The loaded archive folders whose parent is this folder, while archive folders are on.</summary>
    private IEnumerable<FenleNoFile> ArchiveFoldersIn(string path)
    {
        lock (state.Gate)
        {
            if (!state.Settings.ArchiveFoldersEnabled) return [];
            return state.ArchiveFolders.Where(f => f.Loaded && Drive.Parent(f.FolderPath) == Norm(path)).Select(f =>
            {
                var time = Timestamp.FromDateTime(File.GetLastWriteTimeUtc(state.Drive.Local(f.ArchivePath)));
                return new FenleNoFile
                {
                    Name = Path.GetFileName(f.FolderPath),
                    FullPathName = f.FolderPath,
                    IsDirectory = true,
                    IsArchiveFolder = true,
                    ArchiveFolderBadge = new ArchiveFolderBadge { Format = "zip", State = f.State },
                    CreateTime = time,
                    WriteTime = time,
                    AccessTime = time,
                    ReadOnly = true,
                    CloudAPI = new CloudAPI { Name = ArchiveApi, ReadOnly = true },
                };
            }).ToList();
        }
    }

    private ArchiveFolder FindArchiveFolder(string path)
    {
        var p = Norm(path);
        return state.ArchiveFolders.FirstOrDefault(f => f.FolderPath == p) ?? throw NotFound(path);
    }

    public override Task<ArchiveProbe> ProbeArchive(FileRequest request, ServerCallContext context) =>
        Task.FromResult(Probe(request.Path));

    public override Task<ArchiveFolder> OpenArchiveFolder(OpenArchiveFolderRequest request, ServerCallContext context)
    {
        RequirePlan();
        var probe = Probe(request.ArchivePath);
        if (!probe.Supported)
            throw new RpcException(new Status(StatusCode.FailedPrecondition, $"{request.ArchivePath} can't be opened as a folder ({probe.Problem})"));
        var archive = Norm(request.ArchivePath);
        lock (state.Gate)
        {
            var folder = state.ArchiveFolders.FirstOrDefault(f => f.ArchivePath == archive);
            if (folder == null)
            {
                var stem = Path.ChangeExtension(archive, null);
                var path = stem;
                for (var n = 1; state.ArchiveFolders.Any(f => f.FolderPath == path)
                        || File.Exists(state.Drive.Local(path)) || Directory.Exists(state.Drive.Local(path)); n++)
                    path = $"{stem} ({n})";
                folder = new ArchiveFolder { FolderPath = path, ArchivePath = archive };
                state.ArchiveFolders.Add(folder);
            }
            folder.AutoLoad = request.AutoLoad;
            folder.SolidMode = request.SolidMode;
            if (request.CoverImagePath.Length > 0) folder.CoverImagePath = request.CoverImagePath;
            Load(folder);
            state.FileSystemChanged(Drive.Parent(folder.FolderPath));
            return Task.FromResult(folder.Clone());
        }
    }

    public override Task<ArchiveFolderList> GetArchiveFolders(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new ArchiveFolderList();
            result.Folders.Add(state.ArchiveFolders.Select(f => f.Clone()));
            return Task.FromResult(result);
        }
    }

    public override Task<ArchiveFolder> UpdateArchiveFolder(UpdateArchiveFolderRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var folder = FindArchiveFolder(request.FolderPath);
            if (request.HasAutoLoad) folder.AutoLoad = request.AutoLoad;
            if (request.HasSolidMode) folder.SolidMode = request.SolidMode;
            if (request.HasCoverImagePath)
            {
                if (request.CoverImagePath.Length > 0) folder.CoverImagePath = request.CoverImagePath;
                else folder.ClearCoverImagePath();
            }
            return Task.FromResult(folder.Clone());
        }
    }

    public override Task<ArchiveFolder> LoadArchiveFolder(FileRequest request, ServerCallContext context)
    {
        RequirePlan();
        lock (state.Gate)
        {
            var folder = FindArchiveFolder(request.Path);
            Load(folder);
            state.FileSystemChanged(Drive.Parent(folder.FolderPath));
            return Task.FromResult(folder.Clone());
        }
    }

    public override Task<Empty> UnloadArchiveFolder(FileRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var folder = FindArchiveFolder(request.Path);
            folder.Loaded = false;
            folder.State = ArchiveFolder.Types.State.Unloaded;
            state.FileSystemChanged(Drive.Parent(folder.FolderPath));
        }
        return Task.FromResult(None);
    }

    public override Task<Empty> RemoveArchiveFolder(FileRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var folder = FindArchiveFolder(request.Path);
            state.ArchiveFolders.Remove(folder);
            state.FileSystemChanged(Drive.Parent(folder.FolderPath));
        }
        return Task.FromResult(None);
    }
}
