// Stands in for the backend's virtual drive (the clouds it mounts under one tree): here the tree is one local
// folder given to the server, with each local folder added as a cloud listed at its top. Paths are "/"-rooted, as the app sends them. Files being uploaded stay open under
// a numeric handle from CreateFile until CloseFile (and can be paused meanwhile). Deleted items go to a recycle folder outside the tree.
using System.Collections.Concurrent;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed class Drive(string root, string recycle)
{
    private readonly string _root = Path.GetFullPath(root);
    private readonly ConcurrentDictionary<ulong, FileStream> _open = new();
    private long _nextHandle;

    /// <summary>Local folders added as clouds (APIAddLocalFolder): the name each lists under at the top of the tree, and the folder.</summary>
    public ConcurrentDictionary<string, string> Folders { get; } = new();

    /// <summary>The local path for a drive path; one that leaves the tree is NotFound.</summary>
    public string Local(string path)
    {
        var relative = path.Replace('\\', '/').TrimStart('/');
        var top = relative.Split('/')[0];
        var baseDir = Folders.TryGetValue(top, out var folder) ? folder : _root;
        if (folder != null) relative = relative[top.Length..].TrimStart('/');
        var full = Path.GetFullPath(Path.Combine(baseDir, relative));
        if (full != baseDir && !full.StartsWith(baseDir + Path.DirectorySeparatorChar))
            throw new RpcException(new Status(StatusCode.NotFound, $"{path} not found"));
        return full;
    }

    /// <summary>The drive path of a local path in the tree.</summary>
    private string DrivePath(string local)
    {
        foreach (var (name, folder) in Folders)
        {
            if (local == folder) return "/" + name;
            if (local.StartsWith(folder + Path.DirectorySeparatorChar))
                return Join("/" + name, Path.GetRelativePath(folder, local).Replace('\\', '/'));
        }
        return "/" + Path.GetRelativePath(_root, local).Replace('\\', '/');
    }

    public int OpenCount => _open.Count;

    private readonly ConcurrentDictionary<ulong, bool> _paused = new();

    /// <summary>The open uploads, oldest first: handle, drive path, bytes written so far, paused.</summary>
    public IEnumerable<(ulong Handle, string Path, long Written, bool Paused)> Uploads() =>
        _open.OrderBy(o => o.Key).Select(o => (o.Key, DrivePath(o.Value.Name),
            o.Value.Length, _paused.ContainsKey(o.Key)));

    /// <summary>Pauses or resumes open uploads; a paused one refuses writes. Unknown handles are skipped.</summary>
    public void SetPaused(IEnumerable<ulong> handles, bool paused)
    {
        foreach (var handle in handles.Where(_open.ContainsKey))
        {
            if (paused) _paused[handle] = true;
            else _paused.TryRemove(handle, out _);
        }
    }

    public static string Join(string parent, string name) => parent.TrimEnd('/') + "/" + name;

    public static string Parent(string path)
    {
        var trimmed = path.TrimEnd('/');
        var i = trimmed.LastIndexOf('/');
        return i <= 0 ? "/" : trimmed[..i];
    }

    public FenleNoFile Describe(string path)
    {
        var local = Local(path);
        FileSystemInfo info = Directory.Exists(local) ? new DirectoryInfo(local) : new FileInfo(local);
        if (!info.Exists) throw new RpcException(new Status(StatusCode.NotFound, $"{path} not found"));
        var isRoot = local == _root;
        return new FenleNoFile
        {
            Name = isRoot ? "/" : info.Name,
            FullPathName = isRoot ? "/" : DrivePath(local),
            IsDirectory = info is DirectoryInfo,
            IsRoot = isRoot,
            IsLocal = true,
            Size = info is FileInfo f ? f.Length : 0,
            CreateTime = Timestamp.FromDateTime(info.CreationTimeUtc),
            WriteTime = Timestamp.FromDateTime(info.LastWriteTimeUtc),
            AccessTime = Timestamp.FromDateTime(info.LastAccessTimeUtc),
            CanDeletePermanently = true,
            CanSearch = true,
        };
    }

    public IEnumerable<FenleNoFile> List(string path)
    {
        var local = Local(path);
        if (!Directory.Exists(local)) throw new RpcException(new Status(StatusCode.NotFound, $"{path} not found"));
        var names = new DirectoryInfo(local).EnumerateFileSystemInfos().Select(i => i.Name);
        if (local == _root) names = names.Concat(Folders.Keys);
        return names.Order(StringComparer.Ordinal).Select(name => Describe(Join(path, name)));
    }

    public IEnumerable<FenleNoFile> Search(string path, string text)
    {
        var local = Local(path);
        if (!Directory.Exists(local)) throw new RpcException(new Status(StatusCode.NotFound, $"{path} not found"));
        return Directory.EnumerateFileSystemEntries(local, "*", SearchOption.AllDirectories)
            .Where(p => Path.GetFileName(p).Contains(text, StringComparison.OrdinalIgnoreCase))
            .Select(p => Describe(DrivePath(p)));
    }

    public void CreateFolder(string parent, string name)
    {
        var local = Local(Join(parent, name));
        if (!Directory.Exists(Local(parent))) throw new RpcException(new Status(StatusCode.NotFound, $"{parent} not found"));
        if (File.Exists(local) || Directory.Exists(local))
            throw new RpcException(new Status(StatusCode.AlreadyExists, $"{Join(parent, name)} already exists"));
        Directory.CreateDirectory(local);
    }

    public ulong CreateFile(string parent, string name)
    {
        if (!Directory.Exists(Local(parent))) throw new RpcException(new Status(StatusCode.NotFound, $"{parent} not found"));
        var stream = new FileStream(Local(Join(parent, name)), FileMode.Create, FileAccess.Write, FileShare.Read);
        var handle = (ulong)Interlocked.Increment(ref _nextHandle);
        _open[handle] = stream;
        return handle;
    }

    public ulong Write(ulong handle, ulong startPos, ReadOnlySpan<byte> bytes)
    {
        if (!_open.TryGetValue(handle, out var stream))
            throw new RpcException(new Status(StatusCode.NotFound, $"file handle {handle} is not open"));
        if (_paused.ContainsKey(handle))
            throw new RpcException(new Status(StatusCode.FailedPrecondition, $"upload {handle} is paused"));
        lock (stream)
        {
            stream.Position = (long)startPos;
            stream.Write(bytes);
        }
        return (ulong)bytes.Length;
    }

    /// <summary>Closes an upload handle and gives the drive path of the file it wrote.</summary>
    public string Close(ulong handle)
    {
        if (!_open.TryRemove(handle, out var stream))
            throw new RpcException(new Status(StatusCode.NotFound, $"file handle {handle} is not open"));
        _paused.TryRemove(handle, out _);
        var name = stream.Name;
        stream.Dispose();
        return DrivePath(name);
    }

    public void Rename(string path, string newName)
    {
        var local = Movable(path);
        var target = Local(Join(Parent(path), newName));
        MoveEntry(local, target, path);
    }

    /// <summary>Deletes to the recycle folder, or for good.</summary>
    public void Delete(string path, bool permanently)
    {
        var local = Movable(path);
        if (!File.Exists(local) && !Directory.Exists(local))
            throw new RpcException(new Status(StatusCode.NotFound, $"{path} not found"));
        if (permanently)
        {
            if (Directory.Exists(local)) Directory.Delete(local, true);
            else File.Delete(local);
            return;
        }
        var bin = Path.Combine(recycle, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(bin);
        MoveEntry(local, Path.Combine(bin, Path.GetFileName(local)), path);
    }

    /// <summary>The local path of an entry that may be moved or deleted: neither the tree's root nor a local folder added as a cloud.</summary>
    internal string Movable(string path)
    {
        var local = Local(path);
        if (local == _root || Folders.Values.Contains(local))
            throw new RpcException(new Status(StatusCode.PermissionDenied, $"{path} is a root and can't be moved or deleted"));
        return local;
    }

    public (long Total, long Free) Space(string path)
    {
        var drive = new DriveInfo(Local(path));
        return (drive.TotalSize, drive.AvailableFreeSpace);
    }

    /// <summary>The file's bytes for a download URL, with Range.</summary>
    public IResult Download(string path)
    {
        var local = Local("/" + path);
        return File.Exists(local)
            ? Results.File(local, "application/octet-stream", enableRangeProcessing: true)
            : Results.NotFound();
    }

    private static void MoveEntry(string local, string target, string path)
    {
        if (File.Exists(target) || Directory.Exists(target))
            throw new RpcException(new Status(StatusCode.AlreadyExists, $"{Path.GetFileName(target)} already exists"));
        if (File.Exists(local)) File.Move(local, target);
        else if (Directory.Exists(local)) Directory.Move(local, target);
        else throw new RpcException(new Status(StatusCode.NotFound, $"{path} not found"));
    }

    internal static void CopyTree(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.EnumerateFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (var d in Directory.EnumerateDirectories(from)) CopyTree(d, Path.Combine(to, Path.GetFileName(d)));
    }
}
