// Stands in for the backend's gRPC service FenleNoFileSrv: settings, mount points, backups, API tokens, the
// WebDAV server's users and webhooks, kept in memory as the messages the app sends. Nothing is mounted or
// copied for real: a mount point only records that it is mounted.
using System.Security.Cryptography;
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
        lock (state.Gate) state.Settings = request.Clone();
        return Task.FromResult(None);
    }

    // ---- mount points ----

    public override Task<GetMountPointsResult> GetMountPoints(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new GetMountPointsResult();
            foreach (var m in state.Mounts)
                result.MountPoints_.Add(new MountPoint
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
            foreach (var b in state.Backups) result.Backups.Add(new BackupStatus { Backup = b.Clone() });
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

    // ---- API tokens ----

    public override Task<ListTokensResult> ListTokens(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new ListTokensResult();
            result.Tokens.Add(state.Tokens.Select(t => t.Clone()));
            return Task.FromResult(result);
        }
    }

    public override Task<TokenInfo> CreateToken(CreateTokenRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var token = new TokenInfo
            {
                Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                RootDir = request.RootDir,
                FriendlyName = request.FriendlyName,
                Permissions = request.Permissions,
                EnableGrpcLog = request.EnableGrpcLog,
                EnableStreamFileLog = request.EnableStreamFileLog,
            };
            if (request.HasExpiresIn) token.ExpiresIn = request.ExpiresIn;
            state.Tokens.Add(token);
            return Task.FromResult(token.Clone());
        }
    }

    public override Task<TokenInfo> ModifyToken(ModifyTokenRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var token = state.Tokens.FirstOrDefault(t => t.Token == request.Token) ?? throw NotFound("token");
            token.RootDir = request.RootDir;
            token.FriendlyName = request.FriendlyName;
            token.Permissions = request.Permissions;
            token.EnableGrpcLog = request.EnableGrpcLog;
            token.EnableStreamFileLog = request.EnableStreamFileLog;
            if (request.ExpiresIn == 0) token.ClearExpiresIn();
            else token.ExpiresIn = request.ExpiresIn;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> RemoveToken(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.Tokens.RemoveAll(t => t.Token == request.Value) == 0) throw NotFound("token");
            return Task.FromResult(None);
        }
    }

    // ---- WebDAV server ----

    public override Task<DavServerConfig> GetDavServerConfig(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var config = state.DavConfig.Clone();
            config.Users.Clear();
            config.Users.Add(state.DavUsers.Select(u => u.Clone()));
            return Task.FromResult(config);
        }
    }

    public override Task<Empty> SetDavServerConfig(ModifyDavServerConfigRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var c = state.DavConfig;
            c.DavServerEnabled = request.EnableDavServer;
            c.EnableFenlenoAccount = request.EnableFenlenoAccount;
            c.FenlenoAccountRootPath = request.FenlenoAccountRootPath;
            c.FenlenoAccountReadOnly = request.FenlenoAccountReadOnly;
            c.EnableAnonymousAccess = request.EnableAnonymousAccess;
            c.AnonymousRootPath = request.AnonymousRootPath;
            c.AnonymousReadOnly = request.AnonymousReadOnly;
            c.EnableAccessLog = request.EnableAccessLog;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> AddDavUser(AddDavUserRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.DavUsers.Any(u => u.UserName == request.UserName)) throw Exists(request.UserName);
            state.DavUsers.Add(new DavUser
            {
                UserName = request.UserName,
                Password = request.Password,
                RootPath = request.RootPath,
                ReadOnly = request.ReadOnly,
                Enabled = request.Enabled,
                Guest = request.Guest,
            });
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> ModifyDavUser(ModifyDavUserRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var user = state.DavUsers.FirstOrDefault(u => u.UserName == request.UserName) ?? throw NotFound(request.UserName);
            user.RootPath = request.RootPath;
            user.ReadOnly = request.ReadOnly;
            user.Enabled = request.Enabled;
            user.Guest = request.Guest;
            if (request.HasPassword) user.Password = request.Password;
            return Task.FromResult(None);
        }
    }

    public override Task<Empty> RemoveDavUser(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            if (state.DavUsers.RemoveAll(u => u.UserName == request.Value) == 0) throw NotFound(request.Value);
            return Task.FromResult(None);
        }
    }

    public override Task<DavUser> GetDavUser(FenleNoSrv.Protos.StringValue request, ServerCallContext context)
    {
        lock (state.Gate)
            return Task.FromResult((state.DavUsers.FirstOrDefault(u => u.UserName == request.Value) ?? throw NotFound(request.Value)).Clone());
    }
}
