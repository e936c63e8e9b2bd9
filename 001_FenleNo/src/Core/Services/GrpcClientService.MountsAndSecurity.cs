using System.Globalization;
using System.Runtime.CompilerServices;
using FenleNo.Core.ProgressSync;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using NetGrpc = Grpc.Net.Client;
using FenleNoSrv.Protos;
using FenleNo.Core.Models;

namespace FenleNo.Core.Services
{
    /// <summary>
    /// gRPC 客户端服务
    /// 覆盖 FenleNoFileSrv 全部 RPC 方法
    /// </summary>
    public partial class GrpcClientService : IDisposable
    {
        /// <summary>
        /// Sends exactly one request on a client stream and then waits for the single reply;
        /// success needs the server to report every one of the length bytes as written.
        /// </summary>
        public async Task<(bool Success, string ErrorMessage)> WriteToFileStreamAsync(
            string fileHandle, ulong offset, byte[] data, int length,
            CancellationToken ct = default, bool closeFile = false,
            bool uploadImmediately = false)
        {
            // A handle that isn't a plain unsigned decimal is turned into an error result without
            // any RPC; no sign, space or thousands separator is accepted.
            if (!TryParseFileHandle(fileHandle, out var fileHandleValue))
            {
                return (false, string.Format(Loc.T("Error_InvalidFileHandle"), fileHandle));
            }

            try
            {
                // The stream gets a 300-second budget because one request may carry a large
                // buffer.
                using var call = Client.WriteToFileStream(AuthOptions(300, ct));
                var req = new WriteFileRequest
                {
                    FileHandle = fileHandleValue,
                    StartPos = offset,
                    Length = (ulong)length,
                    Buffer = UnsafeByteOperations.UnsafeWrap(data.AsMemory(0, length)),
                    CloseFile = closeFile,
                };

                // The flag is only set when true, so a false value leaves the field at its
                // default.
                if (uploadImmediately)
                {
                    req.UploadImmediately = true;
                }

                await call.RequestStream.WriteAsync(req);
                // The request stream must be completed before the response is awaited, or the
                // server keeps waiting for more requests and the response never arrives.
                await call.RequestStream.CompleteAsync();
                var result = await call.ResponseAsync;

                // BytesWritten is widened to long rather than narrowing it, so a count above int
                // range can never wrap into a false match with length.
                if ((long)result.BytesWritten != length)
                {
                    return (false, string.Format(Loc.T("Error_ShortWrite"), result.BytesWritten, length));
                }

                return (true, "");
            }
            catch (RpcException ex)
            {
                return (false, ex.Status.Detail);
            }
        }

        public async Task<(bool Success, string ErrorMessage)> CloseFileAsync(
            string fileHandle, CancellationToken ct = default)
        {
            if (!TryParseFileHandle(fileHandle, out var fileHandleValue))
            {
                return (false, string.Format(Loc.T("Error_InvalidFileHandle"), fileHandle));
            }

            try
            {
                var request = new CloseFileRequest { FileHandle = fileHandleValue };
                var result = await Client.CloseFileAsync(request, AuthOptions(300, ct));
                return (result.Success, result.ErrorMessage);
            }
            catch (RpcException ex)
            {
                return (false, ex.Status.Detail);
            }
        }

        /// <summary>Write 'data' as the entire content of (parentPath, name). If that path already
        /// exists in the drive it is first deleted, then: CreateFile + WriteToFileStream with
        /// closeFile=true.</summary>
        public async Task WriteWholeFileAsync(string parentPath, string name, byte[] data,
            CancellationToken ct = default)
        {
            // Joins with exactly one slash: for example "/a/" with "b" gives "/a/b", and "/a" with
            // "b" also gives "/a/b".
            var full = parentPath.EndsWith('/') ? parentPath + name : parentPath + "/" + name;
            // The delete runs first so that the create starts from an empty path; any failure
            // here, including the path not existing yet, is swallowed, so a real delete error only
            // shows up later as a create failure.
            try { await DeleteFilesAsync(new[] { full }, ct); } catch { /* may not exist yet */ }

            var (ok, err, fileHandle) = await CreateFileAsync(parentPath, name, ct);
            if (!ok) throw new IOException(err);
            var (writeOk, writeErr) = await WriteToFileStreamAsync(
                fileHandle, 0, data, data.Length, ct, closeFile: true, uploadImmediately: false);
            if (!writeOk) throw new IOException(writeErr);
        }

        // ── 静态工具方法 ────────────────────────────────────────
        private static bool TryParseFileHandle(string value, out ulong handle)
        {
            // NumberStyles.None allows only the digits 0-9, so "12", "012" and "0" parse, but "
            // 12" and "+12" do not.
            return ulong.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out handle);
        }

        // ── 静态工具方法 ────────────────────────────────────────
        private static Models.OfflineFile MapOfflineFile(FenleNoSrv.Protos.OfflineFile f)
        {
            return new Models.OfflineFile
            {
                Name = f.Name,
                InfoHash = f.InfoHash,
                Url = f.Url,
                Size = (long)f.Size,
                Status = f.Status switch
                {
                    OfflineFileStatus.OfflineInit => "Init",
                    OfflineFileStatus.OfflineDownloading => "Downloading",
                    OfflineFileStatus.OfflineFinished => "Finished",
                    OfflineFileStatus.OfflineError => "Error",
                    _ => "Unknown"
                },
                Progress = f.PercendDone
            };
        }

#if false // duplicate of LocalGetSubFilesAsync in GrpcClientService.SyncPreviewAndUploads.cs, which calls LocalGetSubFiles with FolderOnly
        /// <summary>
        /// Lazily streams sub-folder paths; the call is disposed when enumeration ends or is
        /// abandoned, and cancelling ct stops the read.
        /// </summary>
        public async System.Collections.Generic.IAsyncEnumerable<string> LocalGetSubFoldersAsync(string parentFolder,
            [EnumeratorCancellation] CancellationToken ct = default)
        {
            using var call = Client.LocalGetSubFolders(
                new LocalGetSubFolderRequest { ParentFolder = parentFolder },
                AuthOptions(30, ct));

            await foreach (var reply in call.ResponseStream.ReadAllAsync(ct))
            {
                yield return reply.SubPath;
            }
        }
#endif

        /// <summary>
        /// G2 挂载引导：本机盘符探测。查询失败返回 false。
        /// </summary>
        public async Task<bool> HasDriveLettersAsync(CancellationToken ct = default)
        {
            // Any failure, including cancellation, is reported as false, the same as "no drive
            // letters".
            try
            {
                var reply = await Client.HasDriveLettersAsync(new Empty(), AuthOptions(30, ct));
                return reply.HasDriveLetters;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// G2 挂载引导：是否可同时以本地和云端方式挂载。查询失败返回 false。
        /// </summary>
        public async Task<bool> CanMountBothLocalAndCloudAsync(CancellationToken ct = default)
        {
            // As with HasDriveLettersAsync, errors and cancellation read as "not supported".
            try
            {
                var reply = await Client.CanMountBothLocalAndCloudAsync(new Empty(), AuthOptions(30, ct));
                return reply.Result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>添加挂载点</summary>
        public async Task<(bool Success, string FailReason)> AddMountPointAsync(
            Models.MountPoint mount, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.AddMountPointAsync(BuildOption(mount), AuthOptions(30, ct));
                return (result.Success, result.FailReason);
            }
            catch (RpcException ex)
            {
                return (false, ex.Status.Detail);
            }
        }

        /// <summary>更新挂载点（服务器用 MountPoint 路由查找；NewMountOption 整体覆盖）</summary>
        public async Task<(bool Success, string FailReason)> UpdateMountPointAsync(
            string originalMountPath, Models.MountPoint mount, CancellationToken ct = default)
        {
            try
            {
                // MountPoint holds the old path used to find the entry, while the new option,
                // which may carry a different path, replaces every field.
                var req = new UpdateMountPointRequest
                {
                    MountPoint = originalMountPath,
                    NewMountOption = BuildOption(mount),
                };
                var result = await Client.UpdateMountPointAsync(req, AuthOptions(30, ct));
                return (result.Success, result.FailReason);
            }
            catch (RpcException ex)
            {
                return (false, ex.Status.Detail);
            }
        }

        /// <summary>移除挂载点</summary>
        public async Task<(bool Success, string FailReason)> RemoveMountPointAsync(
            string mountPath, CancellationToken ct = default)
        {
            try
            {
                var req = new MountPointRequest { MountPoint = mountPath };
                var result = await Client.RemoveMountPointAsync(req, AuthOptions(30, ct));
                return (result.Success, result.FailReason);
            }
            catch (RpcException ex)
            {
                return (false, ex.Status.Detail);
            }
        }

        // ── 静态工具方法 ────────────────────────────────────────
        private static MountOption BuildOption(Models.MountPoint m)
        {
            return new MountOption
            {
                MountPoint = m.MountPath,
                SourceDir = m.SourcePath,
                LocalMount = m.IsLocalMount,
                ReadOnly = m.ReadOnly,
                AutoMount = m.AutoMount,
                Name = m.Name,
                Permissions = m.Permissions,
            };
        }

        // ── Auto-progress: fresh listing + sync helpers (FenleNo.Core.ProgressSync.RemoteEntry) ────

        /// <summary>List one folder from the FenleNo gRPC service (ForceRefresh, so the server
        /// really asks the cloud provider rather than serving a stale cache — unlike
        /// GetSubFilesAsync). Metadata only: no byte transfer.
        ///
        /// Returns <c>null</c> for a path that doesn't exist anymore (e.g. deleted from the web
        /// app); other failures (transport, auth) propagate so a single fetch error can't later be
        /// mistaken for "the folder is empty" (which would queue its whole on-disk tree for
        /// deletion).</summary>
        public async Task<IReadOnlyList<RemoteEntry>?> ListFolderFreshAsync(string path, CancellationToken ct = default)
        {
            // Miss once → re-probe the path and retry. Still missing after the re-probe → null
            // since it doesn't exist anymore, not an error.
            try { return await this.ListFolderOnceAsync(path, ct); }
            catch (RpcException ex) when (IsNotFoundError(ex))
            {
                // A failed re-probe means the path is really gone, so null is returned instead of
                // an error.
                if (!await this.RevealPathAsync(path, ct)) return null;
                // Only one retry is made; a second NotFound is reported as null, and any other
                // failure propagates.
                try { return await this.ListFolderOnceAsync(path, ct); }
                catch (RpcException retryEx) when (IsNotFoundError(retryEx)) { return null; }
            }
        }

        /// <summary>One <c>GetSubFiles(ForceRefresh)</c> read-out, mapped to sync-model entries.
        /// A missing path throws <see cref="RpcException"/> with <see cref="StatusCode.NotFound"/>
        /// (see <see cref="ListFolderFreshAsync"/> for the null / re-probe handling).</summary>
        private async Task<List<RemoteEntry>> ListFolderOnceAsync(string path, CancellationToken ct)
        {
            // ForceRefresh may need a round trip to the cloud provider, which is why this call
            // gets 120 seconds, double the cached root listing.
            using var call = Client.GetSubFiles(
                new ListSubFileRequest { Path = path, ForceRefresh = true },
                AuthOptions(120, ct));
            var entries = new List<RemoteEntry>();
            // The server may split one folder across many replies; every batch is gathered before
            // returning, so a partial listing is never returned as if it were complete.
            await foreach (var batch in call.ResponseStream.ReadAllAsync(ct))
            {
                foreach (var f in batch.SubFiles)
                    entries.Add(new RemoteEntry(f.Name, f.FullPathName, f.IsDirectory, f.Size, MtimeMsOf(f)));
            }
            return entries;
        }

        /// <summary>Lists the remote top-level roots (non-recursive; no forceRefresh — served from the server's cache).</summary>
        public async Task<IReadOnlyList<RemoteRoot>> ListRootsForSyncAsync(CancellationToken ct = default)
        {
            // Only "/" is listed, and ForceRefresh=false lets the server answer from its cache.
            using var call = Client.GetSubFiles(
                new ListSubFileRequest { Path = "/", ForceRefresh = false },
                AuthOptions(60, ct));
            var roots = new List<RemoteRoot>();
            await foreach (var batch in call.ResponseStream.ReadAllAsync(ct))
            {
                foreach (var f in batch.SubFiles)
                {
                    roots.Add(new RemoteRoot(
                        f.Name, f.IsDirectory, f.IsCloudRoot,
                        f.IsLocal, f.ReadOnly, f.IsArchiveFolder,
                        f.CloudAPI?.Name, f.CloudAPI?.ReadOnly ?? false,
                        f.CanDeletePermanently));
                }
            }
            return roots;
        }

        /// <summary>
        /// Unlike WriteWholeFileAsync this does not delete an existing file first, and it asks for
        /// an immediate upload; a failed create is thrown as RpcException rather than IOException.
        /// </summary>
        public async Task CreateAndWriteFileAsync(string parentPath, string name, byte[] data, CancellationToken ct = default)
        {
            var createResult = await Client.CreateFileAsync(
                new CreateFileRequest { ParentPath = parentPath, FileName = name },
                AuthOptions(60, ct));
            var (ok, err) = await WriteToFileStreamAsync(
                createResult.FileHandle.ToString(CultureInfo.InvariantCulture),
                0, data, data.Length, ct, closeFile: true, uploadImmediately: true);
            if (!ok) throw new IOException(err);
        }

        public async Task DeleteFilePermanentlyOrThrowAsync(string path, CancellationToken ct = default)
        {
            var result = await Client.DeleteFilePermanentlyAsync(
                new FileRequest { Path = path }, AuthOptions(60, ct));
            if (!result.Success) throw new IOException(result.ErrorMessage);
        }

        /// <summary>Create a folder at (parentPath, name) if it doesn't already exist — "exists"
        /// (the server's-own message, or AlreadyExists by status code) is treated as success, so
        /// a single call handles both the fresh-root and recreate-in-an-existing-parent cases.</summary>
        public async Task CreateFolderOrThrowAsync(string parentPath, string name, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.CreateFolderAsync(
                    new CreateFolderRequest { ParentPath = parentPath, FolderName = name },
                    AuthOptions(60, ct));
                // A reply that failed but whose message contains "exist" in any case is taken as
                // the folder already being there, so the call is idempotent. This is a plain
                // substring match, so other messages containing that word also count as success.
                if (!result.Result.Success &&
                    !result.Result.ErrorMessage.Contains("exist", StringComparison.OrdinalIgnoreCase))
                    throw new IOException(string.IsNullOrEmpty(result.Result.ErrorMessage)
                        ? $"can't create {parentPath}/{name}" : result.Result.ErrorMessage);
            }
            catch (RpcException ex) when (IsAlreadyExistsError(ex)) { }
        }

        /// <summary>The drive's machine id.</summary>
        public async Task<string> GetMachineIdAsync(CancellationToken ct = default)
        {
            var reply = await Client.GetMachineIdAsync(new Google.Protobuf.WellKnownTypes.Empty(), AuthOptions(30, ct));
            return reply.Result;
        }

        /// <summary><c>FenleNoFile.WriteTime</c> (a protobuf Timestamp) as Unix epoch ms.</summary>
        private static long MtimeMsOf(FenleNoFile f)
        {
            var ts = f.WriteTime;
            // A missing timestamp maps to 0. Sub-millisecond nanos are cut off: Seconds=2,
            // Nanos=1_999_999 gives 2001.
            return ts is null ? 0L : ts.Seconds * 1000L + ts.Nanos / 1_000_000;
        }

        /// <summary>True for "entry/path not found" errors.</summary>
        internal static bool IsNotFoundError(Exception e)
        {
            // The status code is checked first; text matching is only the fallback, for servers
            // that report the error with a different code.
            var status = (e as RpcException)?.Status;
            if (status?.StatusCode == StatusCode.NotFound) return true;
            // For exceptions that aren't RpcException the exception message is matched instead, so
            // any error whose text holds these words counts as not-found.
            var detail = status?.Detail ?? e.Message;
            var m = detail.ToLowerInvariant();
            // The English words are matched after lower-casing; the Chinese phrase is matched as
            // is.
            return m.Contains("not found") || m.Contains("not exist") || m.Contains("不存在");
        }

        /// <summary>True when a write failed because the target already exists — treated as
        /// "already there, don't overwrite" by the sync recreate paths.</summary>
        internal static bool IsAlreadyExistsError(Exception e)
        {
            var status = (e as RpcException)?.Status;
            // As in IsNotFoundError, the status code wins and the message text is only a fallback.
            if (status?.StatusCode == StatusCode.AlreadyExists) return true;
            var detail = status?.Detail ?? e.Message;
            var m = detail.ToLowerInvariant();
            return m.Contains("already exist") || m.Contains("已存在");
        }

        // ─── 2FA / 设备接口 ────────────────────────────────────────────────────

        /// <summary>查询两步验证状态（true=已启用，false=未启用，null=查询失败）</summary>
        public async Task<bool?> Check2FAStatusAsync(CancellationToken ct = default)
        {
            try
            {
                var result = await Client.Check2FAStatusAsync(new Google.Protobuf.WellKnownTypes.Empty(), AuthOptions(20, ct));
                return result.TwoFactorEnabled;
            }
            catch { return null; }
        }

        /// <summary>
        /// 开启两步验证：第一步（提交密码）。
        /// 返回 Secret（TOTP key）、QrCode、ManualEntryKey。
        /// </summary>
        public async Task<(bool Success, string Secret, string QrCode, string ManualEntryKey, string ErrorMessage)> Setup2FAAsync(
            string password, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.Setup2FAAsync(new Setup2FARequest { Password = password }, AuthOptions(30, ct));
                return (true, result.Secret, result.QrCode, result.ManualEntryKey, "");
            }
            catch (RpcException ex) { return (false, "", "", "", ex.Status.Detail); }
        }

        /// <summary>开启两步验证：第二步（验证 TOTP code）。返回恢复码列表。</summary>
        public async Task<(bool Success, IReadOnlyList<string> RecoveryCodes, string ErrorMessage)> Enable2FAAsync(
            string totpCode, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.Enable2FAAsync(new TwoFactorAuthCodeRequest { TotpCode = totpCode }, AuthOptions(30, ct));
                return (true, result.RecoveryCodes.ToList(), "");
            }
            catch (RpcException ex) { return (false, Array.Empty<string>(), ex.Status.Detail); }
        }

        /// <summary>关闭两步验证</summary>
        public async Task<(bool Success, string Message, string ErrorMessage)> Disable2FAAsync(
            string totpCode, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.Disable2FAAsync(new TwoFactorAuthCodeRequest { TotpCode = totpCode }, AuthOptions(30, ct));
                return (true, result.Message, "");
            }
            catch (RpcException ex) { return (false, "", ex.Status.Detail); }
        }

        /// <summary>获取恢复码（需 TOTP 验证）</summary>
        public async Task<(bool Success, IReadOnlyList<string> Codes, int Total, string ErrorMessage)> GetRecoveryCodesAsync(
            string totpCode, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.GetRecoveryCodesAsync(new TwoFactorAuthCodeRequest { TotpCode = totpCode }, AuthOptions(30, ct));
                // Total comes from the server and is cast to int; it is not checked against the
                // number of codes returned.
                return (true, result.RecoveryCodes.ToList(), (int)result.Total, "");
            }
            catch (RpcException ex) { return (false, Array.Empty<string>(), 0, ex.Status.Detail); }
        }

        /// <summary>重新生成恢复码（需 TOTP 验证）</summary>
        public async Task<(bool Success, IReadOnlyList<string> RecoveryCodes, string ErrorMessage)> RegenerateRecoveryCodesAsync(
            string totpCode, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.RegenerateRecoveryCodesAsync(new TwoFactorAuthCodeRequest { TotpCode = totpCode }, AuthOptions(30, ct));
                return (true, result.RecoveryCodes.ToList(), "");
            }
            catch (RpcException ex) { return (false, Array.Empty<string>(), ex.Status.Detail); }
        }

        /// <summary>解绑设备（需密码 + 可选 TOTP）</summary>
        public async Task<(bool Success, string ErrorMessage)> UnbindDeviceAsync(
            string password, string? totpCode = null, CancellationToken ct = default)
        {
            try
            {
                var req = new UnbindDeviceRequest { Password = password };
                // Empty TOTP codes are left unset instead of being sent as empty strings; the same
                // rule holds in ChangePassword, ChangeEmail and DeleteAccount.
                if (!string.IsNullOrEmpty(totpCode)) req.TotpCode = totpCode;
                await Client.UnbindDeviceAsync(req, AuthOptions(30, ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        // ─── 会话接口 ────────────────────────────────────────────────────────

        /// <summary>获取会话列表</summary>
        public async Task<IReadOnlyList<AccountSession>> GetSessionsAsync(CancellationToken ct = default)
        {
            try
            {
                var result = await Client.GetSessionsAsync(new Google.Protobuf.WellKnownTypes.Empty(), AuthOptions(20, ct));
                return result.Sessions.Select(s => new AccountSession
                {
                    Id = s.Id,
                    DeviceId = s.DeviceId,
                    DeviceName = s.DeviceName,
                    DeviceOsType = s.DeviceOsType,
                    CreatedAt = s.CreatedAt,
                    LastUsedAt = s.LastUsedAt,
                    LastIpAddress = s.LastIpAddress,
                }).ToList();
            }
            catch { return Array.Empty<AccountSession>(); }
        }

        // ─── 账户接口 ────────────────────────────────────────────────────────

        /// <summary>修改密码</summary>
        public async Task<(bool Success, string ErrorMessage)> ChangePasswordAsync(
            string oldPassword, string newPassword, string? totpCode = null, CancellationToken ct = default)
        {
            try
            {
                var req = new ChangePasswordRequest { OldPassword = oldPassword, NewPassword = newPassword };
                if (!string.IsNullOrEmpty(totpCode)) req.TotpCode = totpCode;
                var result = await Client.ChangePasswordAsync(req, AuthOptions(30, ct));
                // This method reads the reply's own success flag, while most account calls here
                // count any reply without an RpcException as success.
                return result.Success ? (true, "") : (false, result.ErrorMessage);
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        /// <summary>发送修改邮箱验证码</summary>
        public async Task<(bool Success, string ErrorMessage)> SendChangeEmailCodeAsync(
            string newEmail, string password, CancellationToken ct = default)
        {
            try
            {
                await Client.SendChangeEmailCodeAsync(new SendChangeEmailCodeRequest { NewEmail = newEmail, Password = password }, AuthOptions(30, ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        /// <summary>修改邮箱</summary>
        public async Task<(bool Success, string ErrorMessage)> ChangeEmailAsync(
            string newEmail, string password, string? changeCode = null, string? totpCode = null,
            CancellationToken ct = default)
        {
            try
            {
                var req = new ChangeEmailRequest { NewEmail = newEmail, Password = password };
                if (!string.IsNullOrEmpty(changeCode)) req.ChangeCode = changeCode;
                if (!string.IsNullOrEmpty(totpCode)) req.TotpCode = totpCode;
                await Client.ChangeEmailAsync(req, AuthOptions(30, ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        /// <summary>修改邮箱和密码（同时变更）</summary>
        public async Task<(bool Success, string ErrorMessage)> ChangeEmailAndPasswordAsync(
            string newEmail, string newPassword, bool syncUserDataWithCloud,
            CancellationToken ct = default)
        {
            try
            {
                await Client.ChangeEmailAndPasswordAsync(new ChangeEmailAndPasswordRequest
                {
                    NewEmail = newEmail,
                    NewPassword = newPassword,
                    SyncUserDataWithCloud = syncUserDataWithCloud
                }, AuthOptions(30, ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }

        /// <summary>查询当前账户云端同步状态</summary>
        public async Task<FenleNoSrv.Protos.CloudSyncStatus?> GetCloudSyncStatusAsync(CancellationToken ct = default)
        {
            try
            {
                return await Client.GetCloudSyncStatusAsync(new Empty(), AuthOptions(30, ct));
            }
            catch (RpcException) { return null; }
        }

#if false // duplicate of PreviewCloudSyncAsync in GrpcClientService.SyncPreviewAndUploads.cs
        public async Task<(FenleNoSrv.Protos.CloudSyncPreview? Preview, string ErrorMessage)> PreviewCloudSyncAsync(CancellationToken ct = default)
        {
            try
            {
                return (await Client.PreviewCloudSyncAsync(new Empty(), AuthOptions(30, ct)), "");
            }
            catch (RpcException ex) { return (null, ex.Status.Detail); }
        }
#endif

#if false // duplicate of EnableCloudSyncAsync in GrpcClientService.CloudSync.cs, which sends the strategy and tells a version mismatch apart
        public async Task<(FenleNoSrv.Protos.CloudSyncResult Result, bool Changed, string ErrorMessage)>
            EnableCloudSyncAsync(bool localOverwritesRemote,
                                 string expectedCloudDataVersion, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.EnableCloudSyncAsync(new EnableCloudSyncRequest
                {
                    LocalOverwritesRemote = localOverwritesRemote,
                    ExpectedCloudDataVersion = expectedCloudDataVersion,
                }, AuthOptions(60, ct));
                return (result, result.Changed, "");
            }
            catch (RpcException ex) { return (null!, false, ex.Status.Detail); }
        }
#endif

#if false // duplicate of DisableCloudSyncAsync in GrpcClientService.CloudSync.cs
        public async Task<(FenleNoSrv.Protos.DisableCloudSyncResult Result, string ErrorMessage)>
            DisableCloudSyncAsync(bool clearCloudData, CancellationToken ct = default)
        {
            try
            {
                var result = await Client.DisableCloudSyncAsync(new DisableCloudSyncRequest
                {
                    ClearCloudData = clearCloudData,
                }, AuthOptions(60, ct));
                return (result, "");
            }
            catch (RpcException ex) { return (null!, ex.Status.Detail); }
        }
#endif

        /// <summary>启动「注销账号」流程：服务端会发验证码邮件，同时返回当前账户预检数据。</summary>
        public async Task<(bool Success, DeleteAccountPreflight? Preflight, string ErrorMessage)>
            SendDeleteAccountEmailAsync(CancellationToken ct = default)
        {
            try
            {
                var reply = await Client.SendDeleteAccountEmailAsync(
                    new Empty(), AuthOptions(30, ct));
                return (true, new DeleteAccountPreflight
                {
                    Email = reply.Email,
                    Balance = reply.Balance,
                    HasActiveSubscription = reply.HasActiveSubscription,
                    BoundDeviceCount = (int)reply.BoundDeviceCount,
                    ExpiresInMinutes = (int)reply.ExpiresInMinutes,
                }, "");
            }
            catch (RpcException ex) { return (false, null, ex.Status.Detail); }
        }

        /// <summary>最终确认注销：deleteCode=验证码 / password=登录密码 / totpCode=2FA 码
        /// （若开启 2FA 则必填）/ forfeitBalance=余额确认勾选。</summary>
        public async Task<(bool Success, string ErrorMessage)>
            DeleteAccountAsync(string deleteCode, string password, string totpCode,
                bool forfeitBalance, CancellationToken ct = default)
        {
            try
            {
                var req = new DeleteAccountRequest
                {
                    DeleteCode = deleteCode,
                    Password = password,
                    ForfeitBalance = forfeitBalance,
                };
                if (!string.IsNullOrEmpty(totpCode)) req.TotpCode = totpCode;
                await Client.DeleteAccountAsync(req, AuthOptions(60, ct));
                return (true, "");
            }
            catch (RpcException ex) { return (false, ex.Status.Detail); }
        }
    }
}
