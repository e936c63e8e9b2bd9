// Stands in for the backend's gRPC service FenleNoFileSrv: settings, mount points and backups, kept in
// memory as the messages the app sends (settings merged from the partial ones). Nothing is mounted for
// real: a mount point only records that it is mounted. Backups run in StubFileSrv.Backups.cs.
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class StubFileSrv
{
    private static RpcException NotFound(string what) => new(new Status(StatusCode.NotFound, $"{what} not found"));
    private static RpcException Exists(string what) => new(new Status(StatusCode.AlreadyExists, $"{what} already exists"));

    public override Task<SystemSettings> GetSystemSettings(Empty request, ServerCallContext context)
    {
        lock (state.Gate) return Task.FromResult(state.Settings.Clone());
    }

    public override Task<Empty> SetSystemSettings(SystemSettings request, ServerCallContext context)
    {
        // The app sends only what it changes: fields with presence count when set, the location when not
        // empty, and a list sent replaces the stored one (MergeFrom would append to it).
        lock (state.Gate)
        {
            if (request.ProcessBlackList != null) state.Settings.ProcessBlackList = null;
            if (request.UploadIgnoredExtensions != null) state.Settings.UploadIgnoredExtensions = null;
            state.Settings.MergeFrom(request);
        }
        return Task.FromResult(None);
    }

    // ---- mount points ----

    public override Task<GetMountPointsResult> GetMountPoints(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new GetMountPointsResult();
            foreach (var m in state.Mounts)
                result.MountPoints.Add(new MountPoint
                {
                    MountPoint_ = m.MountPoint,
                    Name = m.Name,
                    SourceDir = m.SourceDir,
                    LocalMount = m.LocalMount,
                    ReadOnly = m.ReadOnly,
                    AutoMount = m.AutoMount,
                    Permissions = m.Permissions,
                    IsMounted = state.Mounted.Contains(m.MountPoint),
                });
            return Task.FromResult(result);
        }
    }

    public override Task<MountPointResult> AddMountPoint(MountOption request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Mounts.Any(m => m.MountPoint == request.MountPoint))
                return Task.FromResult(new MountPointResult { FailReason = $"{request.MountPoint} already exists" });
            state.Drive.Describe(request.SourceDir);
            state.Mounts.Add(request.Clone());
            if (request.AutoMount) state.Mounted.Add(request.MountPoint);
            return Task.FromResult(new MountPointResult { Success = true });
        }
    }

    public override Task<MountPointResult> UpdateMountPoint(UpdateMountPointRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var i = state.Mounts.FindIndex(m => m.MountPoint == request.MountPoint);
            if (i < 0) return Task.FromResult(new MountPointResult { FailReason = $"{request.MountPoint} not found" });
            state.Mounts[i] = request.NewMountOption.Clone();
            if (state.Mounted.Remove(request.MountPoint)) state.Mounted.Add(request.NewMountOption.MountPoint);
            return Task.FromResult(new MountPointResult { Success = true });
        }
    }

    public override Task<MountPointResult> RemoveMountPoint(MountPointRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Mounts.RemoveAll(m => m.MountPoint == request.MountPoint) == 0)
                return Task.FromResult(new MountPointResult { FailReason = $"{request.MountPoint} not found" });
            state.Mounted.Remove(request.MountPoint);
            return Task.FromResult(new MountPointResult { Success = true });
        }
    }

    public override Task<MountPointResult> Mount(MountPointRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Mounts.All(m => m.MountPoint != request.MountPoint))
                return Task.FromResult(new MountPointResult { FailReason = $"{request.MountPoint} not found" });
            state.Mounted.Add(request.MountPoint);
            return Task.FromResult(new MountPointResult { Success = true });
        }
    }

    public override Task<MountPointResult> Unmount(MountPointRequest request, ServerCallContext context)
    {
        lock (state.Gate)
            return Task.FromResult(state.Mounted.Remove(request.MountPoint)
                ? new MountPointResult { Success = true }
                : new MountPointResult { FailReason = $"{request.MountPoint} is not mounted" });
    }

    /// <summary>No drive letters where the backend does not run on Windows.</summary>
    public override Task<HasDriveLettersResult> HasDriveLetters(Empty request, ServerCallContext context) =>
        Task.FromResult(new HasDriveLettersResult { HasDriveLetters = OperatingSystem.IsWindows() });

    public override Task<BoolResult> CanMountBothLocalAndCloud(Empty request, ServerCallContext context) =>
        Task.FromResult(new BoolResult { Result = true });

    // ---- backups ----

    public override Task<BackupList> BackupGetAll(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new BackupList();
            foreach (var b in state.Backups)
                result.Backups.Add(new BackupItem
                {
                    Backup = b.Clone(),
                    Status = RunOf(b.SourcePath).Status,
                    OpenSyncIssues = (uint)RunOf(b.SourcePath).Issues.Count(i => !i.Resolved),
                });
            return Task.FromResult(result);
        }
    }

    public override Task<Empty> BackupAdd(Backup request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Backups.Any(b => b.SourcePath == request.SourcePath)) throw Exists(request.SourcePath);
            state.Backups.Add(request.Clone());
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> BackupUpdate(Backup request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var i = state.Backups.FindIndex(b => b.SourcePath == request.SourcePath);
            if (i < 0) throw NotFound(request.SourcePath);
            state.Backups[i] = request.Clone();
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> BackupSetEnabled(BackupSetEnabledRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var backup = state.Backups.FirstOrDefault(b => b.SourcePath == request.SourcePath) ?? throw NotFound(request.SourcePath);
            backup.IsEnabled = request.IsEnabled;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> BackupRemove(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Backups.RemoveAll(b => b.SourcePath == request.Value) == 0) throw NotFound(request.Value);
            return Task.FromResult(None);
        }
    }
}
