/*
 * Wraps gRPC calls to the server for runtime info, device kickout, disk cache maintenance, log
 * listing, API tokens, upload, copy and merge task control, WebDAV settings and users, and webhook
 * config files. Each method builds a protobuf request, calls Client with AuthOptions carrying a
 * per-call timeout and the caller's token, and maps the reply onto a model type. Read methods
 * catch every exception and fall back to null, an empty list, zero or "". Write methods catch only
 * RpcException and return (false, Status.Detail), so any other exception reaches the caller. Batch
 * methods return true without calling the server when no keys are given.
 */
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using FenleNo.Core.Models;
using Protos = FenleNoSrv.Protos;
using StringValue = FenleNoSrv.Protos.StringValue;
using DavServerConfig = FenleNo.Core.Models.DavServerConfig;
using DavUser = FenleNo.Core.Models.DavUser;
using MergeTask = FenleNo.Core.Models.MergeTask;

namespace FenleNo.Core.Services;

/// <summary>gRPC 客户端服务：运行信息、设备、设置、传输、WebDAV 与 Webhook 通知 API。</summary>
public partial class GrpcClientService : IDisposable
{
    /// <summary>
    /// Uses a 10 second timeout, the shortest in this class. Any failure, including cancellation,
    /// returns null, so a null result does not say why the call failed.
    /// </summary>
    public async Task<Models.RuntimeInfo?> GetRuntimeInfoAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.GetRuntimeInfoAsync(new Empty(), AuthOptions(timeoutSeconds: 10, ct: ct));
            return new Models.RuntimeInfo
            {
                ProductName = resp.ProductName,
                ProductVersion = resp.ProductVersion,
                CloudApiVersion = resp.CloudAPIVersion,
                OsInfo = resp.OsInfo
            };
        }
        catch { return null; }
    }

    #region 踢出设备

    /// <summary>
    /// On success the message is empty. On a gRPC error it carries the server's status detail for
    /// display.
    /// </summary>
    public async Task<(bool success, string message)> KickoutDeviceAsync(string deviceId, CancellationToken ct = default)
    {
        try
        {
            await Client.KickoutDeviceAsync(new DeviceRequest { DeviceId = deviceId }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex) { return (false, ex.Status.Detail); }
    }

    #endregion

    #region 磁盘缓存管理 API

    /// <summary>获取磁盘缓存信息（总大小 + 是否正在整理）。</summary>
    public async Task<(ulong totalSizeBytes, bool isVacuuming)> GetDirCacheDbSizeAsync(CancellationToken ct = default)
    {
        try
        {
            // On any exception this returns (0, false), which looks the same as an empty cache
            // that is not being vacuumed.
            var r = await Client.GetDirCacheDbSizeAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            return (r.TotalSizeBytes, r.IsVacuuming);
        }
        catch { return (0, false); }
    }

    /// <summary>磁盘缓存 VACUUM 整理（同步等待）。</summary>
    public async Task<(bool success, string message)> VacuumDirCacheAsync(CancellationToken ct = default)
    {
        try
        {
            // The 60 second deadline covers the whole vacuum because the server answers only when
            // it finishes. A longer run ends as a deadline RpcException and returns false, and
            // GetVacuumProgressAsync can then be polled.
            await Client.VacuumDirCacheAsync(new Empty(), AuthOptions(timeoutSeconds: 60, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>查询整理进度。</summary>
    public async Task<VacuumProgress?> GetVacuumProgressAsync(CancellationToken ct = default)
    {
        try
        {
            var r = await Client.GetVacuumProgressAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            // ErrorMessage is an optional field, so HasErrorMessage is checked and a missing value
            // becomes "" rather than the proto default.
            return new VacuumProgress
            {
                Status = r.Status,
                SizeBefore = r.SizeBefore,
                SizeAfter = r.SizeAfter,
                ErrorMessage = r.HasErrorMessage ? r.ErrorMessage : ""
            };
        }
        catch { return null; }
    }

    /// <summary>清理全部磁盘缓存文件。</summary>
    public async Task<(bool success, string message)> PurgeFileBufferDiskCacheAsync(CancellationToken ct = default)
    {
        try
        {
            // Uses a 120 second timeout, the longest in this class, because the server purges
            // every cached file before it replies.
            await Client.PurgeFileBufferDiskCacheAsync(new Empty(), AuthOptions(timeoutSeconds: 120, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>设置磁盘缓存淘汰策略。</summary>
    public async Task<(bool success, string message)> SetDiskCacheEvictionStrategyAsync(EvictionStrategy strategy, CancellationToken ct = default)
    {
        try
        {
            await Client.SetDiskCacheEvictionStrategyAsync(new SetDiskCacheEvictionStrategyRequest { Strategy = strategy }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>获取文件夹磁盘缓存规则列表。</summary>
    public async Task<List<DiskCacheFolderRule>> ListDiskCacheFolderRulesAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.ListDiskCacheFoldersAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            // Copies each rule into a new model. The repeated Extensions field is copied into a
            // fresh list, so the result does not share the protobuf collection.
            return [.. resp.Folders.Select(f => new DiskCacheFolderRule
            {
                Path = f.Path,
                MaxFileSize = f.MaxFileSize,
                MinFileSize = f.MinFileSize,
                FilterMode = f.ExtensionFilterMode,
                Extensions = [.. f.Extensions],
                Enabled = f.Enabled
            })];
        }
        catch { return []; }
    }

    /// <summary>设置文件夹磁盘缓存规则。</summary>
    public async Task<(bool success, string message)> SetFolderDiskCacheRuleAsync(DiskCacheFolderRule rule, CancellationToken ct = default)
    {
        try
        {
            var req = new SetFolderDiskCacheRequest
            {
                Path = rule.Path,
                MaxFileSize = rule.MaxFileSize,
                MinFileSize = rule.MinFileSize,
                ExtensionFilterMode = rule.FilterMode,
                Enabled = rule.Enabled
            };
            // Protobuf repeated fields are read-only properties in C#, so the extensions have to
            // be added after the object initializer.
            req.Extensions.AddRange(rule.Extensions);
            await Client.SetFolderDiskCacheAsync(req, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    #endregion

    #region 日志文件

    /// <summary>列出日志文件。</summary>
    public async Task<List<LogFileInfo>> ListLogFilesAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.ListLogFilesAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            // ModifiedTime is a message field and can be null, so ?. leaves LastModified null when
            // the server did not send it. Timestamp.ToDateTime returns a UTC DateTime.
            return [.. resp.LogFiles.Select(f => new LogFileInfo
            {
                FileName = f.FileName,
                SizeBytes = f.FileSize,
                LastModified = f.ModifiedTime?.ToDateTime()
            })];
        }
        catch { return []; }
    }

    #endregion

    #region Api Token 管理

    /// <summary>获取全部 Api Token 列表。</summary>
    public async Task<List<ApiToken>> ListTokensAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.ListTokensAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            // Each TokenInfo goes through MapToken, which also works out the preset shown for the
            // token.
            return [.. resp.Tokens.Select(MapToken)];
        }
        catch { return []; }
    }

    /// <summary>修改 Token。需传递完整 ApiToken 配置。</summary>
    public async Task<(bool success, string message)> ModifyTokenAsync(ApiToken token, CancellationToken ct = default)
    {
        try
        {
            // An empty RootDir is sent as "/". ExpiresIn 0 means the token never expires. When
            // NeverExpires is false, ExpiresIn must have a value: with ExpiresIn = 3600 the
            // request carries 3600, but a null value throws InvalidOperationException, which the
            // RpcException handler does not catch.
            var req = new Protos.ModifyTokenRequest
            {
                Token = token.Token,
                RootDir = string.IsNullOrEmpty(token.RootDir) ? "/" : token.RootDir,
                FriendlyName = token.Name,
                ExpiresIn = token.NeverExpires ? 0UL : token.ExpiresIn!.Value,
                Permissions = token.Permissions.ToProto(),
                EnableGrpcLog = token.EnableGrpcLog,
                EnableStreamFileLog = token.EnableStreamFileLog
            };
            await Client.ModifyTokenAsync(req, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>删除指定 Token。</summary>
    public async Task<(bool success, string message)> RemoveTokenAsync(string token, CancellationToken ct = default)
    {
        try
        {
            await Client.RemoveTokenAsync(new StringValue { Value = token }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>
    /// ExpiresIn becomes null when the server omits the field, which is different from a sent zero.
    /// Preset is computed from the mapped permissions, not read from the server.
    /// </summary>
    private static ApiToken MapToken(TokenInfo t)
    {
        var perms = ApiTokenPermissions.FromProto(t.Permissions);
        return new ApiToken
        {
            Token = t.Token,
            Name = t.FriendlyName,
            RootDir = t.RootDir,
            ExpiresIn = t.HasExpiresIn ? t.ExpiresIn : null,
            EnableGrpcLog = t.EnableGrpcLog,
            EnableStreamFileLog = t.EnableStreamFileLog,
            Permissions = perms,
            Preset = ClassifyPermissions(perms)
        };
    }

    /// <summary>
    /// The permissions are compared with fresh preset instances in the order Admin, ReadWrite,
    /// ReadOnly, and the first match wins. Any other combination is Custom. The result depends on
    /// how ApiTokenPermissions.Equals compares instances.
    /// </summary>
    private static TokenPreset ClassifyPermissions(ApiTokenPermissions p)
    {
        if (p.Equals(ApiTokenPermissions.FullAccess())) return TokenPreset.Admin;
        if (p.Equals(ApiTokenPermissions.ReadWrite())) return TokenPreset.ReadWrite;
        if (p.Equals(ApiTokenPermissions.ReadOnly())) return TokenPreset.ReadOnly;
        return TokenPreset.Custom;
    }

    #endregion

    #region 上传/复制任务控制 API

    /// <summary>暂停指定上传文件。</summary>
    public Task<bool> PauseUploadsAsync(IEnumerable<string> keys, CancellationToken ct = default)
        => UploadActionAsync(keys, (req, opts) => Client.PauseUploadFilesAsync(req, opts), ct);

    /// <summary>
    /// Resume and cancel share UploadActionAsync and differ only in which client method the lambda
    /// calls.
    /// </summary>
    public Task<bool> ResumeUploadsAsync(IEnumerable<string> keys, CancellationToken ct = default)
        => UploadActionAsync(keys, (req, opts) => Client.ResumeUploadFilesAsync(req, opts), ct);

    public Task<bool> CancelUploadsAsync(IEnumerable<string> keys, CancellationToken ct = default)
        => UploadActionAsync(keys, (req, opts) => Client.CancelUploadFilesAsync(req, opts), ct);

    /// <summary>
    /// The call is passed as a lambda so this helper can build the request and options once for all
    /// three upload actions. The reply is Empty, so success only means the call finished without an
    /// exception.
    /// </summary>
    private async Task<bool> UploadActionAsync(
        IEnumerable<string> keys,
        Func<MultpleUploadFileKeyRequest, CallOptions, Grpc.Core.AsyncUnaryCall<Empty>> call,
        CancellationToken ct)
    {
        try
        {
            var req = new MultpleUploadFileKeyRequest();
            req.Keys.AddRange(keys);
            // The keys are enumerated into the request before this check. An empty sequence
            // therefore returns true with no call made.
            if (req.Keys.Count == 0) return true;
            await call(req, AuthOptions(timeoutSeconds: 30, ct: ct));
            return true;
        }
        catch { return false; }
    }

    /// <summary>暂停/继续单个复制任务。</summary>
    public async Task<bool> PauseCopyTaskAsync(string sourcePath, string destPath, bool pause, CancellationToken ct = default)
    {
        try
        {
            // One copy task is identified by its source and destination pair. pause = true pauses
            // it and false resumes it.
            await Client.PauseCopyTaskAsync(new PauseCopyTaskRequest { SourcePath = sourcePath, DestPath = destPath, Pause = pause }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return true;
        }
        catch { return false; }
    }

    /// <summary>取消复制任务。</summary>
    public async Task<bool> CancelCopyTaskAsync(string sourcePath, string destPath, CancellationToken ct = default)
    {
        try
        {
            await Client.CancelCopyTaskAsync(new CopyTaskRequest { SourcePath = sourcePath, DestPath = destPath }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return true;
        }
        catch { return false; }
    }

    /// <summary>重试复制任务。</summary>
    public async Task<bool> RestartCopyTaskAsync(string sourcePath, string destPath, CancellationToken ct = default)
    {
        try
        {
            await Client.RestartCopyTaskAsync(new CopyTaskRequest { SourcePath = sourcePath, DestPath = destPath }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return true;
        }
        catch { return false; }
    }

    /// <summary>暂停/继续全部复制任务。</summary>
    public async Task<bool> PauseAllCopyTasksAsync(bool pause, CancellationToken ct = default)
    {
        try
        {
            // The same flag as PauseCopyTaskAsync, applied to every copy task in one call.
            await Client.PauseAllCopyTasksAsync(new PauseAllCopyTasksRequest { Pause = pause }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return true;
        }
        catch { return false; }
    }

    /// <summary>清空已完成的复制任务。</summary>
    public async Task<bool> RemoveCompletedCopyTasksAsync(CancellationToken ct = default)
    {
        try
        {
            await Client.RemoveCompletedCopyTasksAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            return true;
        }
        catch { return false; }
    }

    /// <summary>清空全部复制任务。</summary>
    public async Task<bool> RemoveAllCopyTasksAsync(CancellationToken ct = default)
    {
        try
        {
            // Unlike the per-task methods above, this returns the server's Success flag. A call
            // that completes can still report false.
            var r = await Client.RemoveAllCopyTasksAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            return r.Success;
        }
        catch { return false; }
    }

    /// <summary>批量删除指定复制任务。</summary>
    public Task<bool> RemoveCopyTasksAsync(IEnumerable<string> keys, CancellationToken ct = default)
        => CopyTaskBatchAsync(keys, (req, opts) => Client.RemoveCopyTasksAsync(req, opts), ct);

    /// <summary>批量继续指定复制任务。</summary>
    public Task<bool> ResumeCopyTasksAsync(IEnumerable<string> keys, CancellationToken ct = default)
        => CopyTaskBatchAsync(keys, (req, opts) => Client.ResumeCopyTasksAsync(req, opts), ct);

    /// <summary>批量暂停/继续指定复制任务。</summary>
    public async Task<bool> PauseCopyTasksAsync(IEnumerable<string> keys, bool pause, CancellationToken ct = default)
    {
        try
        {
            var req = new PauseCopyTasksRequest { Pause = pause };
            req.TaskKeys.AddRange(keys);
            // An empty key list returns true without a call, matching CopyTaskBatchAsync.
            if (req.TaskKeys.Count == 0) return true;
            var r = await Client.PauseCopyTasksAsync(req, AuthOptions(timeoutSeconds: 30, ct: ct));
            return r.Success;
        }
        catch { return false; }
    }

    /// <summary>
    /// Shared by the batch remove and resume methods. It skips empty key lists and otherwise
    /// returns BatchOperationResult.Success. Any exception, including a failure while enumerating
    /// the keys, becomes false.
    /// </summary>
    private async Task<bool> CopyTaskBatchAsync(
        IEnumerable<string> keys,
        Func<CopyTaskBatchRequest, CallOptions, Grpc.Core.AsyncUnaryCall<BatchOperationResult>> call,
        CancellationToken ct)
    {
        try
        {
            var req = new CopyTaskBatchRequest();
            req.TaskKeys.AddRange(keys);
            if (req.TaskKeys.Count == 0) return true;
            var r = await call(req, AuthOptions(timeoutSeconds: 30, ct: ct));
            return r.Success;
        }
        catch { return false; }
    }

    /// <summary>获取合并任务状态列表。</summary>
    public async Task<List<MergeTask>> GetMergeTasksAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.GetMergeTasksAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            // Status holds the proto enum's name as text. The counters are cast to long. IsMove is
            // true only for the Move operation type; every other value counts as not a move.
            return [.. resp.MergeTasks.Select(t => new MergeTask
            {
                SourcePath = t.SourcePath,
                DestPath = t.DestPath,
                Status = t.Status.ToString(),
                MergedFiles = (long)t.MergedFiles,
                MergedFolders = (long)t.MergedFolders,
                ErrorMessage = t.HasErrorMessage ? t.ErrorMessage : "",
                IsMove = t.OperationType == Protos.MergeTask.Types.OperationType.Move
            })];
        }
        catch { return []; }
    }

    /// <summary>取消合并任务。</summary>
    public async Task<bool> CancelMergeTaskAsync(string sourcePath, string destPath, CancellationToken ct = default)
    {
        try
        {
            // Merge tasks are identified by the same source and destination pair as copy tasks,
            // but use their own request type.
            await Client.CancelMergeTaskAsync(new CancelMergeTaskRequest { SourcePath = sourcePath, DestPath = destPath }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return true;
        }
        catch { return false; }
    }

    #endregion

    #region WebDAV 服务器与用户

    public async Task<DavServerConfig?> GetDavServerConfigAsync(CancellationToken ct = default)
    {
        try
        {
            // Empty strings from the server are replaced with defaults: "/dav" for the server path
            // and "/" for both root paths. Ports arrive unsigned and are cast to int.
            var resp = await Client.GetDavServerConfigAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            return new DavServerConfig
            {
                IsEnabled = resp.DavServerEnabled,
                ServerPath = string.IsNullOrEmpty(resp.DavServerPath) ? "/dav" : resp.DavServerPath,
                EnableFenleNoAccount = resp.EnableFenlenoAccount,
                FenleNoAccountRootPath = string.IsNullOrEmpty(resp.FenlenoAccountRootPath) ? "/" : resp.FenlenoAccountRootPath,
                FenleNoAccountReadOnly = resp.FenlenoAccountReadOnly,
                EnableAnonymousAccess = resp.EnableAnonymousAccess,
                AnonymousRootPath = string.IsNullOrEmpty(resp.AnonymousRootPath) ? "/" : resp.AnonymousRootPath,
                AnonymousReadOnly = resp.AnonymousReadOnly,
                EnableAccessLog = resp.EnableAccessLog,
                LanAddresses = [.. resp.LanAddresses],
                HttpPort = (int)resp.HttpPort,
                HttpsPort = (int)resp.HttpsPort,
                HttpsEnabled = resp.HttpsEnabled,
                RunningInContainer = resp.RunningInContainer
            };
        }
        catch { return null; }
    }

    public async Task<List<DavUser>> GetDavUsersAsync(CancellationToken ct = default)
    {
        try
        {
            // This reuses the server-config RPC and keeps only its Users list, so loading both the
            // config and the users costs two round trips.
            var resp = await Client.GetDavServerConfigAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            return [.. resp.Users.Select(MapDavUser)];
        }
        catch { return []; }
    }

    /// <summary>修改 DAV 服务器配置（启用开关、账户访问、匿名访问、访问日志）。</summary>
    public async Task<(bool success, string message)> SetDavServerConfigAsync(DavServerConfig config, CancellationToken ct = default)
    {
        try
        {
            // Only the switches, root paths and read-only flags are sent. ServerPath, ports and
            // HTTPS settings from the model are not part of this request. The root paths are sent
            // as given, without the "/" default applied when reading.
            var req = new ModifyDavServerConfigRequest
            {
                EnableDavServer = config.IsEnabled,
                EnableFenlenoAccount = config.EnableFenleNoAccount,
                FenlenoAccountRootPath = config.FenleNoAccountRootPath,
                FenlenoAccountReadOnly = config.FenleNoAccountReadOnly,
                EnableAnonymousAccess = config.EnableAnonymousAccess,
                AnonymousRootPath = config.AnonymousRootPath,
                AnonymousReadOnly = config.AnonymousReadOnly,
                EnableAccessLog = config.EnableAccessLog
            };
            await Client.SetDavServerConfigAsync(req, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>添加 DAV 用户。</summary>
    public async Task<(bool success, string message)> AddDavUserAsync(DavUser user, CancellationToken ct = default)
    {
        try
        {
            // The password goes to the server in plain form inside the request, together with the
            // user's root path and flags.
            var req = new AddDavUserRequest
            {
                UserName = user.UserName,
                Password = user.Password,
                RootPath = user.RootPath,
                ReadOnly = user.ReadOnly,
                Enabled = user.IsEnabled,
                Guest = user.IsGuest
            };
            await Client.AddDavUserAsync(req, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>修改 DAV 用户配置。<paramref name="password"/> 为空时不修改密码。</summary>
    public async Task<(bool success, string message)> ModifyDavUserAsync(DavUser user, string? password = null, CancellationToken ct = default)
    {
        try
        {
            var req = new ModifyDavUserRequest
            {
                UserName = user.UserName,
                RootPath = user.RootPath,
                ReadOnly = user.ReadOnly,
                Enabled = user.IsEnabled,
                Guest = user.IsGuest
            };
            // A null or empty password leaves the request field at its proto default, so the
            // summary's "no change" case depends on how the server reads that default.
            if (!string.IsNullOrEmpty(password))
                req.Password = password;
            await Client.ModifyDavUserAsync(req, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>删除 DAV 用户。</summary>
    public async Task<(bool success, string message)> RemoveDavUserAsync(string userName, CancellationToken ct = default)
    {
        try
        {
            // StringValue here is the server's own wrapper type, chosen by the alias at the top,
            // not the well-known protobuf type.
            await Client.RemoveDavUserAsync(new StringValue { Value = userName }, AuthOptions(timeoutSeconds: 30, ct: ct));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>获取单个 WebDAV 用户信息。</summary>
    public async Task<DavUser?> GetDavUserAsync(string userName, CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.GetDavUserAsync(new StringValue { Value = userName }, AuthOptions(timeoutSeconds: 30, ct: ct));
            // Goes through MapDavUser like the list method, so one user and the list entries get
            // the same defaults.
            return MapDavUser(resp);
        }
        catch { return null; }
    }

    /// <summary>
    /// Shared by GetDavUsersAsync and GetDavUserAsync. An empty root path becomes "/". Password is
    /// not mapped, so users read back never carry one.
    /// </summary>
    private static DavUser MapDavUser(Protos.DavUser u) => new()
    {
        UserName = u.UserName,
        RootPath = string.IsNullOrEmpty(u.RootPath) ? "/" : u.RootPath,
        ReadOnly = u.ReadOnly,
        IsEnabled = u.Enabled,
        IsGuest = u.Guest
    };

    #endregion

    #region Webhook 通知多文件管理

    /// <summary>获取所有 Webhook 通知配置文件列表。</summary>
    public async Task<List<WebhookConfig>> GetWebhookConfigsAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.GetWebhookConfigsAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            // IsValid is copied from the server; the client does not check the content itself.
            return [.. resp.Webhooks.Select(w => new WebhookConfig
            {
                FileName = w.FileName,
                Content = w.Content,
                IsValid = w.IsValid
            })];
        }
        catch { return []; }
    }

    /// <summary>获取 Webhook 配置文件 JSON 模板。</summary>
    public async Task<string> GetWebhookConfigTemplateAsync(CancellationToken ct = default)
    {
        try
        {
            var resp = await Client.GetWebhookConfigTemplateAsync(new Empty(), AuthOptions(timeoutSeconds: 30, ct: ct));
            // Returns "" on any failure, so callers cannot tell a failed call from an empty
            // template.
            return resp.Result;
        }
        catch { return ""; }
    }

    /// <summary>添加 Webhook 通知配置文件。</summary>
    public async Task<(bool success, string message)> AddWebhookConfigAsync(string fileName, string content, CancellationToken ct = default)
    {
        // The call is wrapped in a lambda so that it starts inside WebhookWriteAsync's try block.
        // An RpcException thrown while starting the call is then handled the same way as one
        // raised while awaiting it.
        return await WebhookWriteAsync(() => Client.AddWebhookConfigAsync(new WebhookRequest { FileName = fileName, Content = content }, AuthOptions(timeoutSeconds: 30, ct: ct)));
    }

    /// <summary>修改 Webhook 通知配置文件。</summary>
    public async Task<(bool success, string message)> ChangeWebhookConfigAsync(string fileName, string content, CancellationToken ct = default)
    {
        return await WebhookWriteAsync(() => Client.ChangeWebhookConfigAsync(new WebhookRequest { FileName = fileName, Content = content }, AuthOptions(timeoutSeconds: 30, ct: ct)));
    }

    /// <summary>删除 Webhook 通知配置文件。</summary>
    public async Task<(bool success, string message)> RemoveWebhookConfigAsync(string fileName, CancellationToken ct = default)
    {
        return await WebhookWriteAsync(() => Client.RemoveWebhookConfigAsync(new StringValue { Value = fileName }, AuthOptions(timeoutSeconds: 30, ct: ct)));
    }

    /// <summary>
    /// Static because it only runs the given delegate; the caller's lambda supplies the client,
    /// request and AuthOptions. Only RpcException is turned into (false, detail).
    /// </summary>
    private static async Task<(bool success, string message)> WebhookWriteAsync(Func<Grpc.Core.AsyncUnaryCall<Empty>> call)
    {
        try
        {
            await call();
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    #endregion
}
