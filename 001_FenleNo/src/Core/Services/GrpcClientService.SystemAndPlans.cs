/*
 * Wraps the service's gRPC client for backup jobs, global settings, runtime statistics, live push
 * messages, update checks, membership plans and balance, and the account registration, reset and
 * two-factor flows. Most methods map generated proto messages into the app's own model types, so
 * callers never touch proto classes except for SystemSettings and push messages. Failure is
 * handled in three ways: read calls swallow any exception and return an empty list or null; action
 * calls catch RpcException and return a success flag with the status detail; plan, balance and
 * restart calls let exceptions reach the caller. Account calls made before login build their own
 * CallOptions with a fixed UTC deadline instead of AuthOptions. Password reset and email-based 2FA
 * removal each take two calls in order: first send the email, then submit the emailed code.
 */
using FenleNo.Core.Models;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using System.Runtime.CompilerServices;

namespace FenleNo.Core.Services
{
    public partial class GrpcClientService : IDisposable
    {
        /// <summary>
        /// Returns one BackupJob per backup the service reports, carrying its settings, status,
        /// per-replica state, schedules and file rules. An empty list can mean either no backups or
        /// a failed call, because the catch below takes every exception.
        /// </summary>
        public async Task<List<FenleNo.Core.Models.BackupJob>> GetBackupsAsync(CancellationToken ct = default)
        {
            try
            {
                // A single unary call fetches all backups, so the list is always rebuilt from one
                // server snapshot rather than merged with earlier data.
                var response = await Client.BackupGetAllAsync(new Empty(), AuthOptions());
                // The source path doubles as Id, because it is also the key that
                // SetBackupEnabledAsync and RemoveBackupAsync send back. Name is the last path
                // segment after trailing slashes are trimmed: "/data/photos/" gives "photos",
                // while "/" trims to "" and falls back to "/". Optional proto fields use Has*
                // checks: an absent mass-delete guard becomes 20, deep-scan passes 8 and hours 24,
                // and SyncOwnerMarker, DeepScanEnabled and ApplyToFile become true. An unset rule
                // oneof maps to Extensions with r.Extensions as its value, MinSize becomes a
                // decimal string, and Watching is true only for WatcherOn.
                return [.. response.Backups.Select(b => new FenleNo.Core.Models.BackupJob
                {
                    Id = b.Backup.SourcePath,
                    Name = System.IO.Path.GetFileName(b.Backup.SourcePath.TrimEnd('/')) is { Length: > 0 } n ? n : b.Backup.SourcePath,
                    SourcePath = b.Backup.SourcePath,
                    Destinations = [.. b.Backup.Destinations.Select(d => new FenleNo.Core.Models.BackupJobDestination
                    {
                        Path = d.DestinationPath,
                        IsEnabled = d.IsEnabled,
                        LastFinishTime = d.LastFinishTime?.ToDateTime()
                    })],
                    IsEnabled = b.Backup.IsEnabled,
                    Status = b.Status.ToString(),
                    // 规则与调度配置放到 BackupJob，列表载入时一并恢复。
                    WatchForChanges = b.Backup.FileSystemWatchEnabled,
                    WalkIntervalSeconds = b.Backup.WalkingThroughIntervalSecs,
                    SyncDeletedFiles = b.Backup.SyncDeleteFromDest,
                    ForceScanOnStart = b.Backup.ForceWalkingThroughOnStart,
                    IsScheduleEnabled = b.Backup.IsTimeSchedulesEnabled,
                    ReplaceRule = (int)b.Backup.FileReplaceRule,
                    DeleteRule = (int)b.Backup.FileDeleteRule,
                    CompletionRule = (int)b.Backup.FileCompletionRule,
                    SyncMode = b.Backup.HasSyncMode ? (int)b.Backup.SyncMode : 0,
                    ConflictPolicy = b.Backup.HasConflictPolicy ? (int)b.Backup.ConflictPolicy : 0,
                    ConflictCopyTag = b.Backup.HasConflictCopyTag ? b.Backup.ConflictCopyTag : "",
                    SyncDeletionsTwoWay = b.Backup.HasSyncDeletionsTwoWay && b.Backup.SyncDeletionsTwoWay,
                    TwoWayHardDelete = b.Backup.HasTwoWayHardDelete && b.Backup.TwoWayHardDelete,
                    HistoryRetentionDays = b.Backup.HasHistoryRetentionDays ? (int)b.Backup.HistoryRetentionDays : 0,
                    MassDeleteGuardPercent = b.Backup.HasMassDeleteGuardPercent ? (int)b.Backup.MassDeleteGuardPercent : 20,
                    BootstrapExtrasPolicy = b.Backup.HasBootstrapExtrasPolicy ? (int)b.Backup.BootstrapExtrasPolicy : 0,
                    // 老端不带这个字段 = 按同步备份处理（设计初衷就是自动标记）
                    SyncOwnerMarker = !b.Backup.HasSyncOwnerMarker || b.Backup.SyncOwnerMarker,
                    DeepScanEnabled = !b.Backup.HasDeepScanEnabled || b.Backup.DeepScanEnabled,
                    DeepScanEveryPasses = b.Backup.HasDeepScanEveryPasses ? (int)b.Backup.DeepScanEveryPasses : 8,
                    DeepScanMaxHours = b.Backup.HasDeepScanMaxHours ? (int)b.Backup.DeepScanMaxHours : 24,
                    OpenSyncIssues = (int)b.OpenSyncIssues,
                    HeldDeletionGuards = (int)b.HeldDeletionGuards,
                    TwoWayBootstrapped = b.TwoWayBootstrapped,
                    Replicas = [.. b.ReplicaStatuses.Select(r => new FenleNo.Core.Models.BackupReplicaInfo
                    {
                        Path = r.Path,
                        IsSource = r.IsSource,
                        State = (int)r.State,
                        Message = r.Message,
                        PendingChanges = (int)r.PendingChanges,
                        Watching = r.WatcherStatus == BackupStatus.Types.FileWatchStatus.WatcherOn,
                        IndexReady = r.IndexReady,
                        OpenIssues = (int)r.OpenIssues
                    })],
                    Schedules = [.. b.Backup.TimeSchedules.Select(TimeScheduleCodec.ToModel)],
                    FileRules = [.. b.Backup.FileBackupRules.Select(r => new FenleNo.Core.Models.BackupFileRule
                    {
                        Kind = r.RuleCase switch
                        {
                            FileBackupRule.RuleOneofCase.FileNames => FenleNo.Core.Models.BackupRuleKind.FileNames,
                            FileBackupRule.RuleOneofCase.Regex => FenleNo.Core.Models.BackupRuleKind.Regex,
                            FileBackupRule.RuleOneofCase.MinSize => FenleNo.Core.Models.BackupRuleKind.MinSize,
                            FileBackupRule.RuleOneofCase.RelativePaths => FenleNo.Core.Models.BackupRuleKind.RelativePaths,
                            FileBackupRule.RuleOneofCase.PathRegex => FenleNo.Core.Models.BackupRuleKind.PathRegex,
                            _ => FenleNo.Core.Models.BackupRuleKind.Extensions,
                        },
                        Value = r.RuleCase switch
                        {
                            FileBackupRule.RuleOneofCase.FileNames => r.FileNames,
                            FileBackupRule.RuleOneofCase.Regex => r.Regex,
                            FileBackupRule.RuleOneofCase.MinSize => r.MinSize.ToString(),
                            FileBackupRule.RuleOneofCase.RelativePaths => r.RelativePaths,
                            FileBackupRule.RuleOneofCase.PathRegex => r.PathRegex,
                            _ => r.Extensions,
                        },
                        IsEnabled = r.IsEnabled,
                        IsBlackList = r.IsBlackList,
                        ApplyToFolder = r.ApplyToFolder,
                        ApplyToFile = !r.HasApplyToFile || r.ApplyToFile,
                    })],
                })];
            }
            catch { return []; }
        }

        /// <summary>设置备份启用状态，返回 (成功, 错误信息)</summary>
        public async Task<(bool, string)> SetBackupEnabledAsync(string sourcePath, bool enabled, CancellationToken ct = default)
        {
            // Only RpcException is caught, so any other exception still reaches the caller. On
            // failure the tuple carries the server's status detail.
            try
            {
                // The backup is identified by its source path, the same value GetBackupsAsync puts
                // into BackupJob.Id.
                await Client.BackupSetEnabledAsync(new BackupSetEnabledRequest
                {
                    SourcePath = sourcePath,
                    IsEnabled = enabled
                }, AuthOptions());
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        /// <summary>删除备份任务，返回 (成功, 错误信息)</summary>
        public async Task<(bool, string)> RemoveBackupAsync(string sourcePath, CancellationToken ct = default)
        {
            try
            {
                // The request type is fully qualified because Google.Protobuf.WellKnownTypes,
                // which is also imported, has its own StringValue; the generated client expects
                // the service's type.
                await Client.BackupRemoveAsync(new FenleNoSrv.Protos.StringValue { Value = sourcePath }, AuthOptions());
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        // ===== 全局系统设置（SystemSettings）=====

        /// <summary>获取全局系统设置</summary>
        public async Task<FenleNoSrv.Protos.SystemSettings?> GetSystemSettingsAsync(CancellationToken ct = default)
        {
            // Any failure gives null, so callers treat null as "settings unavailable" and must not
            // save over it.
            try { return await Client.GetSystemSettingsAsync(new Empty(), AuthOptions()); }
            catch { return null; }
        }

        /// <summary>保存全局系统设置</summary>
        public async Task<bool> SetSystemSettingsAsync(FenleNoSrv.Protos.SystemSettings settings, CancellationToken ct = default)
        {
            // Unlike the getter, a failed save is logged through App.LogException before false is
            // returned; no detail message goes back to the caller.
            try { await Client.SetSystemSettingsAsync(settings, AuthOptions()); return true; }
            catch (Exception ex) { App.LogException(ex); return false; }
        }

        /// <summary>
        /// Builds a RunInfo snapshot. Unsigned or wider proto counters are cast explicitly to long
        /// or int, and memory values stay in kilobytes. Any failure returns null.
        /// </summary>
        public async Task<FenleNo.Core.Models.RunInfo?> GetRunningInfoAsync(CancellationToken ct = default)
        {
            try
            {
                // AuthOptions gets 5 here, a smaller value than the 30 or 60 passed by the plan
                // calls below.
                var info = await Client.GetRunningInfoAsync(new Empty(), AuthOptions(5));
                return new FenleNo.Core.Models.RunInfo
                {
                    CpuUsage = info.CpuUsage,
                    MemoryUsageKb = (long)info.MemUsageKB,
                    TotalMemoryKb = (long)info.TotalMemoryKB,
                    UptimeSeconds = (long)info.Uptime,
                    DownloadSpeed = (long)info.DownloadBytesPerSecond,
                    UploadSpeed = (long)info.UploadBytesPerSecond,
                    FileHandleCount = (int)info.FhTableCount,
                    DirCacheCount = (int)info.DirCacheCount,
                    DbDirCacheCount = (int)info.DbDirCacheCount,
                    TempFileCount = (int)info.TempFileCount
                };
            }
            catch { return null; }
        }

        // 文件缓冲磁盘缓存统计。
        public async Task<FenleNo.Core.Models.DiskCacheStats?> GetFileBufferDiskCacheStatsAsync(CancellationToken ct = default)
        {
            try
            {
                // The cancellation token is passed on to AuthOptions, so cancelling the caller's
                // token can abort this request.
                var stats = await Client.GetFileBufferDiskCacheStatsAsync(new Google.Protobuf.WellKnownTypes.Empty(), AuthOptions(5, ct));
                // Fields are copied one to one; the eviction strategy and root directory arrive as
                // the server sends them and are not interpreted here.
                return new FenleNo.Core.Models.DiskCacheStats
                {
                    TotalBytes = stats.TotalBytes,
                    EntryCount = stats.EntryCount,
                    MaxBytes = stats.MaxBytes,
                    SegmentCount = stats.SegmentCount,
                    RootDir = stats.RootDir,
                    Enabled = stats.Enabled,
                    EvictionStrategy = stats.EvictionStrategy,
                };
            }
            catch { return null; }
        }

        /// <summary>
        /// Lists the files the service currently holds open; any failure returns an empty list.
        /// </summary>
        public async Task<List<FenleNo.Core.Models.OpenFileHandle>> GetOpenFileHandlesAsync(CancellationToken ct = default)
        {
            try
            {
                var response = await Client.GetOpenFileHandlesAsync(new Empty(), AuthOptions());
                // The numeric handle is cast to int for the model, and paths are kept as sent.
                return [.. response.OpenFileHandles.Select(f => new FenleNo.Core.Models.OpenFileHandle
                {
                    Path = f.FilePath,
                    HandleId = (int)f.FileHandle
                })];
            }
            catch { return []; }
        }

        /// <summary>
        /// Lists connected devices; the proto's OsType becomes the model's Platform, and any
        /// failure returns an empty list.
        /// </summary>
        public async Task<List<FenleNo.Core.Models.OnlineDevice>> GetOnlineDevicesAsync(CancellationToken ct = default)
        {
            try
            {
                var response = await Client.GetOnlineDevicesAsync(new Empty(), AuthOptions());
                return [.. response.Devices.Select(d => new FenleNo.Core.Models.OnlineDevice
                {
                    DeviceId = d.DeviceId,
                    DeviceName = d.DeviceName,
                    Platform = d.OsType,
                    IpAddress = d.IpAddress
                })];
            }
            catch { return []; }
        }

        // ===== 实时推送 =====
        public async IAsyncEnumerable<FenleNoPushMessage> SubscribePushMessagesAsync(
            [EnumeratorCancellation] CancellationToken ct = default)
        {
            // The push subscription is a server-streaming call and is the only method here that
            // authenticates with AuthHeaders rather than AuthOptions.
            var request = new Empty();
            // The using declaration disposes the call when enumeration ends, including when the
            // consumer leaves an await foreach early, which closes the stream.
            using var call = Client.PushMessage(request, headers: AuthHeaders(), cancellationToken: ct);
            // MoveNext returns false once the server completes the stream, which ends the
            // enumeration normally. Cancelling ct, including a token given through
            // WithCancellation thanks to EnumeratorCancellation, and any stream error are not
            // caught here, so they surface in the consumer's loop.
            while (await call.ResponseStream.MoveNext(ct))
                yield return call.ResponseStream.Current;
        }

        /// <summary>
        /// On any failure this reports no update with an empty version string rather than throwing,
        /// so an update check can run in the background without its own try/catch.
        /// </summary>
        public async Task<(bool hasUpdate, string version)> CheckUpdateAsync(CancellationToken ct = default)
        {
            try
            {
                var r = await Client.HasUpdateAsync(new Empty(), AuthOptions(10));
                // The null-coalescing keeps the version string non-null for callers that display
                // it directly.
                return (r.HasUpdate, r.NewVersion ?? "");
            }
            catch { return (false, ""); }
        }

        /// <summary>
        /// No try/catch: a failed restart request throws to the caller.
        /// </summary>
        public async Task RestartServiceAsync()
        {
            await Client.RestartServiceAsync(new Empty(), AuthOptions());
        }

        // ===== 工具方法 =====

        private static Models.FileItem MapFile(FenleNoSrv.Protos.FenleNoFile f) => Models.FileItem.FromProto(f);
        /// <summary>
        /// Disposing the client disposes the shared channel. The null-conditional call also makes
        /// Dispose safe to run when no channel exists.
        /// </summary>
        public void Dispose() { _channel?.Dispose(); GC.SuppressFinalize(this); }

        // ===== 会员活动 =====

        public async Task<IReadOnlyList<Models.FenleNoPlan>> GetFenleNoPlansAsync(CancellationToken ct = default)
        {
            // Plan and balance calls below catch nothing, so RpcException and cancellation go
            // straight to the caller, which must handle them.
            var response = await Client.GetFenleNoPlansAsync(new Empty(), AuthOptions(30, ct));
            // Each proto plan goes through MapPlan, and the result is a new list the caller owns.
            return [.. response.Plans.Select(MapPlan)];
        }

        public async Task<Models.JoinPlanResult> JoinPlanAsync(string planId, string? couponCode = null, CancellationToken ct = default)
        {
            var request = new JoinPlanRequest { PlanId = planId };
            // The coupon is set only when non-empty, so without a coupon the optional proto field
            // stays unset instead of carrying an empty string.
            if (!string.IsNullOrEmpty(couponCode)) request.CouponCode = couponCode;
            // Joining and activation share MapJoinPlan, so both return the same result shape,
            // including optional payment details.
            return MapJoinPlan(await Client.JoinPlanAsync(request, AuthOptions(60, ct)));
        }

        public async Task<Models.CouponCodeResult> CheckCouponCodeAsync(string planId, string couponCode, CancellationToken ct = default)
        {
            // Checks a coupon against a specific plan; the discount amount's meaning depends on
            // IsPercentage, which is passed through unchanged.
            var response = await Client.CheckCouponCodeAsync(new CheckCouponCodeRequest { PlanId = planId, CouponCode = couponCode }, AuthOptions(30, ct));
            return new Models.CouponCodeResult
            {
                CouponCode = response.CouponCode,
                CouponDescription = response.CouponDescription,
                IsPercentage = response.IsPercentage,
                CouponDiscountAmount = response.CouponDiscountAmount
            };
        }

        public async Task<Models.CheckActivationCodeResult> CheckActivationCodeAsync(string code, CancellationToken ct = default)
        {
            // Looking up an activation code only returns the plan it unlocks; ActivatePlanAsync is
            // the call that redeems it.
            var response = await Client.CheckActivationCodeAsync(new FenleNoSrv.Protos.StringValue { Value = code }, AuthOptions(30, ct));
            return new Models.CheckActivationCodeResult
            {
                PlanId = response.PlanId,
                PlanName = response.PlanName,
                PlanDescription = response.PlanDescription
            };
        }

        public async Task<Models.JoinPlanResult> ActivatePlanAsync(string code, CancellationToken ct = default)
        {
            // Sends the same StringValue wrapper as the code check and maps the reply like a plan
            // purchase.
            return MapJoinPlan(await Client.ActivatePlanAsync(new FenleNoSrv.Protos.StringValue { Value = code }, AuthOptions(60, ct)));
        }

        public async Task<IReadOnlyList<Models.BalanceLog>> GetBalanceLogAsync(CancellationToken ct = default)
        {
            var response = await Client.GetBalanceLogAsync(new Empty(), AuthOptions(30, ct));
            // Log entries are mapped one by one by MapBalanceLog, keeping the server's order.
            return [.. response.Logs.Select(MapBalanceLog)];
        }

        public async Task TransferBalanceAsync(string toUserName, double amount, string password, CancellationToken ct = default)
        {
            // Returns nothing on success; a rejected transfer (for example a wrong password) can
            // only surface as an exception.
            await Client.TransferBalanceAsync(new TransferBalanceRequest
            {
                ToUserName = toUserName,
                Amount = amount,
                Password = password
            }, AuthOptions(60, ct));
        }

        public async Task<string> GetReferralCodeAsync(CancellationToken ct = default)
        {
            // The referral code comes back wrapped in a value message and is unwrapped here.
            var response = await Client.GetReferralCodeAsync(new Empty(), AuthOptions(30, ct));
            return response.Value;
        }

        /// <summary>
        /// Absent optional fields map to neutral values: a missing duration becomes 0 seconds, and
        /// a missing original price or role value becomes null so the UI can tell "not set" from
        /// zero.
        /// </summary>
        private static Models.FenleNoPlan MapPlan(FenleNoSrv.Protos.FenleNoPlan p) => new()
        {
            Id = p.Id,
            Name = p.Name,
            Description = p.Description,
            DurationSeconds = p.HasDuration ? p.Duration : 0,
            DurationDescription = p.DurationDescription,
            Price = p.Price,
            OriginalPrice = p.HasOriginalPrice ? p.OriginalPrice : null,
            PayableByBalance = p.PayableByBalance,
            IsActive = p.IsActive,
            PlanRoles = [.. p.PlanRoles.Select(r => new Models.PlanRole
            {
                Name = r.RoleName,
                Description = r.Description,
                Value = r.HasValue ? r.Value : null
            })]
        };

        /// <summary>
        /// PaymentInfo is null when the server sends none. Otherwise its payment-method map is
        /// copied into a new Dictionary, and each optional string (coupon, machine id, check code)
        /// is null when absent.
        /// </summary>
        private static Models.JoinPlanResult MapJoinPlan(FenleNoSrv.Protos.JoinPlanResult r) => new()
        {
            Success = r.Success,
            Balance = r.Balance,
            PlanName = r.PlanName,
            PlanDescription = r.PlanDescription,
            ExpireTime = r.ExpireTime?.ToDateTime(),
            PaymentInfo = r.PaymentInfo is { } p
                ? new Models.PaymentInfo
                {
                    UserId = p.UserId,
                    PlanId = p.PlanId,
                    PaymentMethods = new Dictionary<string, string>(p.PaymentMethods),
                    CouponCode = p.HasCouponCode ? p.CouponCode : null,
                    MachineId = p.HasMachineId ? p.MachineId : null,
                    CheckCode = p.HasCheckCode ? p.CheckCode : null
                }
                : null
        };

        /// <summary>
        /// A missing operation time becomes DateTime.MinValue, and a null source becomes an empty
        /// string, so the model's fields are never null.
        /// </summary>
        private static Models.BalanceLog MapBalanceLog(FenleNoSrv.Protos.BalanceLog l) => new()
        {
            BalanceBefore = l.BalanceBefore,
            BalanceAfter = l.BalanceAfter,
            BalanceChange = l.BalanceChange,
            Operation = (int)l.Operation,
            OperationSource = l.OperationSource ?? "",
            OperationId = l.OperationId,
            OperationTime = l.OperationTime?.ToDateTime() ?? DateTime.MinValue
        };

        /// <summary>
        /// Registration runs before login, so it sends no auth options. A reply with Success false
        /// returns the server's own error message, while transport errors are turned into text by
        /// LoginErrors.Describe.
        /// </summary>
        public async Task<(bool, string)> RegisterAsync(string username, string password, CancellationToken ct = default)
        {
            try
            {
                // The deadline is an absolute UTC time 45 seconds from now, as gRPC deadlines
                // expect UTC.
                var deadline = DateTime.UtcNow.AddSeconds(45);
                var r = await Client.RegisterAsync(new UserRegisterRequest { UserName = username, Password = password }, new CallOptions(deadline: deadline, cancellationToken: ct));
                return (r.Success, r.ErrorMessage);
            }
            catch (RpcException ex) { return (false, LoginErrors.Describe(ex)); }
        }

        // ---- 找回/重置账户（SendResetAccountEmail 与 ResetAccount）----

        /// <summary>重置账户·第一步：输入邮箱，请求发送重置验证码</summary>
        public async Task<(bool, string)> SendResetAccountEmailAsync(string email, CancellationToken ct = default)
        {
            try
            {
                // First step of the reset flow, with a 60-second deadline and no authentication
                // because the user cannot log in yet.
                await Client.SendResetAccountEmailAsync(new SendResetAccountEmailRequest { Email = email }, new CallOptions(deadline: DateTime.UtcNow.AddSeconds(60), cancellationToken: ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        /// <summary>重置账户·第二步：提交重置验证码和新账户密码</summary>
        public async Task<(bool, string)> ResetAccountAsync(string resetCode, string newPassword, CancellationToken ct = default)
        {
            try
            {
                // Second step: the code from the email from SendResetAccountEmailAsync is
                // submitted together with the new password. Failures return the status detail.
                await Client.ResetAccountAsync(new ResetAccountRequest { ResetCode = resetCode, NewPassword = newPassword }, new CallOptions(deadline: DateTime.UtcNow.AddSeconds(60), cancellationToken: ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        // ---- 通过邮箱关闭双重认证（SendDisable2FAEmail 与 Disable2FAByEmail）----

        /// <summary>关闭 2FA·第一步：输入邮箱，发送关闭验证码</summary>
        public async Task<(bool, string)> SendDisable2FAEmailAsync(string email, CancellationToken ct = default)
        {
            try
            {
                // First step of removing two-factor authentication by email; it must be called
                // before Disable2FAByEmailAsync so that a code exists to submit.
                await Client.SendDisable2FAEmailAsync(new SendDisable2FAEmailRequest { Email = email }, new CallOptions(deadline: DateTime.UtcNow.AddSeconds(60), cancellationToken: ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        /// <summary>关闭 2FA·第二步：提交邮箱验证码和账户密码</summary>
        public async Task<(bool, string)> Disable2FAByEmailAsync(string disableCode, string password, CancellationToken ct = default)
        {
            try
            {
                // Second step, with a shorter 30-second deadline than the email-sending calls,
                // since no email has to be sent.
                await Client.Disable2FAByEmailAsync(new Disable2FAByEmailRequest { DisableCode = disableCode, Password = password }, new CallOptions(deadline: DateTime.UtcNow.AddSeconds(30), cancellationToken: ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        /// <summary>第三方账号授权登录：用第三方的令牌换取 JWT</summary>
        public async Task<(bool ok, string jwt, string error)> LoginWithThirdPartyAccountAsync(
            string cloudName, string refreshToken, string accessToken, ulong expiresIn,
            bool syncToCloud = true, CancellationToken ct = default)
        {
            try
            {
                // The third-party tokens and their expiry are passed through unchanged, and
                // syncToCloud fills the request's SynDataToCloud flag.
                var response = await Client.LoginWithThirdPartyAccountAsync(
                    new LoginWithThirdPartyAccountRequest
                    {
                        CloudName = cloudName,
                        RefreshToken = refreshToken,
                        AccessToken = accessToken,
                        ExpiresIn = expiresIn,
                        SynDataToCloud = syncToCloud
                    },
                    new CallOptions(deadline: DateTime.UtcNow.AddSeconds(30), cancellationToken: ct));
                // A reply with Success false gives an empty JWT and the server's error message; a
                // successful reply gives the token and an empty error.
                return response.Success
                    ? (true, response.Token, "")
                    : (false, "", response.ErrorMessage);
            }
            catch (RpcException ex) { return (false, "", ex.Status.Detail); }
        }

        /// <summary>发送确认邮件。</summary>
        public async Task<(bool, string)> SendConfirmEmailAsync(CancellationToken ct = default)
        {
            try
            {
                // This call needs an existing login, so unlike the other account calls it sends
                // AuthOptions, passing the caller's token.
                await Client.SendConfirmEmailAsync(new Empty(), AuthOptions(60, ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }
    }
}
