using FenleNo.Core.Models;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using BoundDevice = FenleNo.Core.Models.BoundDevice;
using CopyTask = FenleNo.Core.Models.CopyTask;
using MountPoint = FenleNo.Core.Models.MountPoint;
using SpaceInfo = FenleNo.Core.Models.SpaceInfo;
using UploadOperatorType = FenleNo.Core.Models.UploadOperatorType;
using UploadStatus = FenleNo.Core.Models.UploadStatus;

namespace FenleNo.Core.Services;

/// <summary>
/// Wraps gRPC client calls to FenleNoFileSrv with JWT auth.
/// </summary>
public partial class GrpcClientService : IDisposable
{
    private GrpcChannel? _channel;
    private FenleNoFileSrv.FenleNoFileSrvClient? _client;
    private const int LoginDeadlineSeconds = 45;

    public bool IsConnected => _channel != null;

    public void Connect(string endpoint)
    {
        _channel?.Dispose();
        // The server presents a certificate whose hostname doesn't match the
        // address connected to, so it is not verified here; the device token
        // sent with every RPC is the authentication.
        var handler = new System.Net.Http.HttpClientHandler
        {
            ServerCertificateCustomValidationCallback =
                System.Net.Http.HttpClientHandler.DangerousAcceptAnyServerCertificateValidator,
        };
        // Large folder listings can exceed the 4MB default receive limit.
        _channel = GrpcChannel.ForAddress(endpoint, new GrpcChannelOptions
        {
            HttpHandler = handler,
            MaxReceiveMessageSize = null,   // unlimited
            MaxSendMessageSize = null,      // unlimited
        });
        _client = new FenleNoFileSrv.FenleNoFileSrvClient(_channel);
    }

    public void SetToken(string? token)
    {
        _deviceToken = token;
    }

    public void ClearToken()
    {
        _deviceToken = "";
    }

    private CallOptions AuthOptions(int timeoutSeconds = 30, CancellationToken ct = default)
    {
        return new CallOptions(
            headers: AuthHeaders(),
            deadline: DateTime.UtcNow.AddSeconds(timeoutSeconds),
            cancellationToken: ct);
    }

    private Metadata AuthHeaders()
    {
        var headers = new Metadata();
        if (!string.IsNullOrEmpty(_deviceToken))
            headers.Add("authorization", $"Bearer {_deviceToken}");
        return headers;
    }

    private FenleNoFileSrv.FenleNoFileSrvClient Client =>
        _client ?? throw new InvalidOperationException("gRPC not connected. Call Connect() first.");

    // ==================== Auth ====================

    public async Task<SystemInfo?> GetSystemInfoAsync(CancellationToken ct = default)
    {
        var info = await Client.GetSystemInfoAsync(new Empty(), AuthOptions(5, ct));
        return new SystemInfo
        {
            IsLoggedIn = info.IsLogin,
            UserName = info.UserName,
            FullUserName = info.HasFullUserName ? info.FullUserName : null,
        };
    }

    public async Task<(bool Success, string? Token, string? Error)> GetTokenAsync(
        string username, string password, CancellationToken ct = default)
    {
        try
        {
            LastLoginWasNetworkFault = false;
            var result = await Client.GetTokenAsync(
                new GetTokenRequest { UserName = username, Password = password },
                new CallOptions(cancellationToken: ct, deadline: DateTime.UtcNow.AddSeconds(LoginDeadlineSeconds)));
            if (result.Success)
                return (true, result.Token, "");
            return (false, "", result.ErrorMessage);
        }
        catch (RpcException ex)
        {
            LastLoginWasNetworkFault = LoginErrors.IsNetworkFault(ex);
            return (false, "", LoginErrors.Describe(ex));
        }
    }

    /// <summary>True when the last failed login was a network fault.
    /// Read it right after a failed login.</summary>
    public bool LastLoginWasNetworkFault { get; private set; }

    public async Task<(bool Success, string Error)> LoginAsync(
        string username, string password, bool syncToCloud, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.LoginAsync(
                new UserLoginRequest
                {
                    UserName = username,
                    Password = password,
                    SynDataToCloud = syncToCloud,
                },
                new CallOptions(cancellationToken: ct, deadline: DateTime.UtcNow.AddSeconds(LoginDeadlineSeconds)));
            if (result.Success || result.ErrorMessage == "already login")
                return (true, "");
            return (false, result.ErrorMessage);
        }
        catch (RpcException ex)
        {
            LastLoginWasNetworkFault = LoginErrors.IsNetworkFault(ex);
            return (false, LoginErrors.Describe(ex));
        }
    }

    public async Task<(bool Success, string? Token, string? Error)> LoginWith2FAAsync(
        string username, string password, string code, bool syncToCloud = true, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.LoginWith2FAAsync(
                new LoginWith2FARequest
                {
                    UserName = username,
                    Password = password,
                    TotpCode = code,
                    SynDataToCloud = syncToCloud,
                },
                new CallOptions(cancellationToken: ct, deadline: DateTime.UtcNow.AddSeconds(LoginDeadlineSeconds)));
            if (result.Success)
                return (true, result.Token, "");
            return (false, "", result.ErrorMessage);
        }
        catch (RpcException ex)
        {
            return (false, "", LoginErrors.Describe(ex));
        }
    }

    public async Task<(bool Success, string Error)> LogoutAsync(CancellationToken ct = default)
    {
        try
        {
            await Client.LogoutAsync(new UserLogoutRequest { LogoutFromCloudFS = true }, AuthOptions(30));
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    public async Task<AccountStatus?> GetAccountStatusAsync(CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetAccountStatusAsync(new Empty(), AuthOptions());
            // The proto's email_confirmed is declared `string`: it either carries
            // a "true"/"false" flag or the account email, so accept either reading.
            var raw = result.EmailConfirmed ?? "";
            var isFlag = raw.Equals("true", StringComparison.OrdinalIgnoreCase)
                || raw.Equals("false", StringComparison.OrdinalIgnoreCase);
            return new AccountStatus
            {
                UserName = result.UserName,
                Email = isFlag ? "" : raw,
                IsEmailConfirmed = isFlag ? raw.Equals("true", StringComparison.OrdinalIgnoreCase) : raw.Length > 0,
                Plan = result.AccountPlan?.PlanName ?? "",
                PlanDescription = result.AccountPlan?.Description ?? "",
                PlanExpiry = result.AccountPlan?.EndTime?.ToDateTime(),
                PlanId = result.AccountPlan?.PlanId ?? "",
                SecondPlan = result.SecondPlan?.PlanName ?? "",
                SecondPlanDescription = result.SecondPlan?.Description ?? "",
                SecondPlanExpiry = result.SecondPlan?.EndTime?.ToDateTime(),
                SecondPlanId = result.SecondPlan?.PlanId ?? "",
                IsTrustedDevice = result.TrustedDevice,
                UserNameIsDeviceId = result.UserNameIsDeviceId,
                Balance = result.AccountBalance,
                Roles = result.AccountRoles.Select(r => r.RoleName).ToList(),
                // Highest value per role name; null when any entry of that
                // role carries no value.
                RoleValues = result.AccountRoles
                    .GroupBy(r => r.RoleName)
                    .ToDictionary(g => g.Key, g => g.Any(r => !r.HasValue) ? (int?)null : g.Max(r => r.Value)),
                BoundDevices = result.BoundDevices.Select(d => new BoundDevice
                {
                    DeviceId = d.DeviceId,
                    ManufacturerId = d.ManufacturerId,
                    PartnerName = d.PartnerName,
                    Status = d.Status,
                    CreateTime = d.CreateTime,
                }).ToList(),
                PartnerReferralCode = result.HasPartnerReferralCode ? result.PartnerReferralCode : null,
            };
        }
        catch
        {
            return null;
        }
    }

    // ==================== File Browser ====================

#if false // duplicate of GetSubFilesAsync in GrpcClientService.CloudSync.cs, which maps every field through MapFile
    public async IAsyncEnumerable<FileItem> GetSubFilesAsync(
        string path, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        using var call = Client.GetSubFiles(new ListSubFileRequest { Path = path, ForceRefresh = false }, AuthOptions(300, ct));
        while (await call.ResponseStream.MoveNext())
        {
            foreach (var file in call.ResponseStream.Current.SubFiles)
            {
                yield return new FileItem
                {
                    FilePath = file.FilePath,
                    Name = file.Name,
                    IsDirectory = file.IsDirectory,
                    Size = file.Size,
                    CreateDate = file.CreateTime?.ToDateTime() ?? DateTime.MinValue,
                    AccessDate = file.AccessTime?.ToDateTime() ?? DateTime.MinValue,
                    WriteDate = file.WriteTime?.ToDateTime() ?? DateTime.MinValue,
                };
            }
        }
    }
#endif

#if false // duplicate of SearchFilesAsync in FenleNoGrpcService.streaming.cs, which calls GetSearchResults and maps through MapFile
    public async IAsyncEnumerable<FileItem> SearchAsync(
        string path, string query, bool fuzzyMatch = false,
        bool? contentSearch = null, bool? addResultToMountedSearchFolder = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        using var call = Client.SearchFiles(new SearchFileRequest
        {
            Path = path, Query = query, FuzzyMatch = fuzzyMatch,
            ContentSearch = contentSearch ?? false,
            AddResultToMountedSearchFolder = addResultToMountedSearchFolder ?? false,
        }, AuthOptions(300, ct));
        while (await call.ResponseStream.MoveNext())
        {
            foreach (var file in call.ResponseStream.Current.FoundFiles)
            {
                yield return new FileItem
                {
                    Path = file.FilePath,
                    Name = file.Name,
                    IsDirectory = file.IsDirectory,
                    Size = file.Size,
                    CreateTime = file.CreateTime?.ToDateTime() ?? DateTime.MinValue,
                    ModifiedTime = file.WriteTime?.ToDateTime() ?? DateTime.MinValue,
                    AccessTime = file.AccessTime?.ToDateTime() ?? DateTime.MinValue,
                };
            }
        }
    }
#endif

    public async Task<(bool Success, string Error)> CreateFolderAsync(
        string parentPath, string name, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.CreateFolderAsync(
                new CreateFolderRequest { ParentPath = parentPath, FolderName = name }, AuthOptions());
            return (result.Result.Success, result.Result.ErrorMessage);
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    public async Task<(bool Success, string Error)> RenameFileAsync(
        string path, string newName, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.RenameFileAsync(
                new RenameFileRequest { TheFilePath = path, NewName = newName }, AuthOptions());
            return (result.Success, result.ErrorMessage);
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    public async Task<(bool Success, string Error)> DeleteFileAsync(
        string path, bool permanent = false, CancellationToken ct = default)
    {
        try
        {
            FileOperationResult result;
            if (permanent)
                result = await Client.DeleteFilePermanentlyAsync(new FileRequest { Path = path }, AuthOptions());
            else
                result = await Client.DeleteFileAsync(new FileRequest { Path = path }, AuthOptions());
            return (result.Success, result.ErrorMessage);
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>Move files to another folder (or cloud). Destination is a FOLDER;
    /// the file keeps its own name.</summary>
    public async Task<(bool Success, string Error, bool Conflict)> MoveFileAsync(
        IEnumerable<string> sourcePaths, string destFolder,
        int? conflictPolicy = null,
        bool handleConflictRecursively = true, CancellationToken ct = default)
    {
        try
        {
            var req = new MoveFileRequest
            {
                TheFilePaths = { sourcePaths },
                DestPath = destFolder,
                MoveAcrossClouds = true,
                HandleConflictRecursively = handleConflictRecursively,
            };
            if (conflictPolicy != null) req.ConflictPolicy = (MoveFileRequest.Types.ConflictPolicy)conflictPolicy.Value;
            var result = await Client.MoveFileAsync(req, AuthOptions());
            return (result.Success, result.ErrorMessage, false);
        }
        catch (RpcException ex) when (ex.StatusCode == StatusCode.AlreadyExists)
        {
            // The server answers a name collision with AlreadyExists. Surfaced
            // separately so the caller can offer a replace/rename/skip choice
            // instead of a bare error.
            return (false, ex.Status.Detail, true);
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail, false);
        }
    }

    /// <summary>Copy files to another folder. Destination is a FOLDER; the
    /// file keeps its own name.</summary>
    public async Task<(bool Success, string Error, bool Conflict)> CopyFileAsync(
        IEnumerable<string> sourcePaths, string destFolder,
        int? conflictPolicy = null,
        bool handleConflictRecursively = true, CancellationToken ct = default)
    {
        try
        {
            var req = new CopyFileRequest
            {
                TheFilePaths = { sourcePaths },
                DestPath = destFolder,
                HandleConflictRecursively = handleConflictRecursively,
            };
            if (conflictPolicy != null) req.ConflictPolicy = (CopyFileRequest.Types.ConflictPolicy)conflictPolicy.Value;
            var result = await Client.CopyFileAsync(req, AuthOptions());
            return (result.Success, result.ErrorMessage, false);
        }
        catch (RpcException ex) when (ex.StatusCode == StatusCode.AlreadyExists)
        {
            return (false, ex.Status.Detail, true);
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail, false);
        }
    }

    public async Task<SpaceInfo?> GetSpaceInfoAsync(string path, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetSpaceInfoAsync(new FileRequest { Path = path }, AuthOptions());
            return new SpaceInfo { TotalSpace = result.TotalSpace, UsedSpace = result.UsedSpace, FreeSpace = result.FreeSpace };
        }
        catch
        {
            return null;
        }
    }

    public async Task<(bool Success, string Error)> AddOfflineFileAsync(
        string path, string url, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.AddOfflineFilesAsync(
                new AddOfflineFileRequest { Urls = url, ToFolder = path }, AuthOptions());
            return (result.Success, result.ErrorMessage);
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    public async Task<(bool Success, string Error)> AddSharedLinkAsync(
        string path, string url, CancellationToken ct = default)
    {
        try
        {
            await Client.AddSharedLinkAsync(
                new AddSharedLinkRequest { SharedLinkUrl = url, ToFolder = path }, AuthOptions());
            return (true, "");
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    // ==================== Transfers ====================

    public async Task<DownloadListResult> GetDownloadListAsync(CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetDownloadFileListAsync(new Empty(), AuthOptions(60, ct));
            return new DownloadListResult
            {
                Files = result.DownloadFiles.Select(d => new DownloadTask
                {
                    FilePath = d.FilePath,
                    FileSize = (long)d.FileLength,
                    BufferUsed = (long)d.TotalBufferUsed,
                    ConnectionCount = (int)d.DownloadThreadCount,
                    Processes = new System.Collections.ObjectModel.ReadOnlyCollection<string>(d.Process.ToArray()),
                    Speed = d.BytesPerSecond,
                    DetailInfo = d.DetailDownloadInfo,
                    ErrorMessage = d.HasLastDownloadError ? d.LastDownloadError : null,
                }).ToList(),
                GlobalBytesPerSecond = result.GlobalBytesPerSecond,
            };
        }
        catch
        {
            return new DownloadListResult();
        }
    }

    public async Task<UploadListResult> GetUploadListAsync(
        int page = 0, int pageSize = 100, string? filter = null,
        UploadStatus? statusFilter = null, UploadOperatorType? operatorFilter = null,
        CancellationToken ct = default)
    {
        try
        {
            var req = new GetUploadFileListRequest
            {
                Page = page,
                PageSize = pageSize,
                Filter = filter ?? "",
                Status = statusFilter == null ? FenleNoSrv.Protos.UploadFileInfo.Types.UploadStatus.Unknown : (FenleNoSrv.Protos.UploadFileInfo.Types.UploadStatus)statusFilter,
                Operator = operatorFilter == null ? FenleNoSrv.Protos.UploadFileInfo.Types.UploadOperatorType.Remove : (FenleNoSrv.Protos.UploadFileInfo.Types.UploadOperatorType)operatorFilter,
            };
            // Statistics come from this RPC too
            // (TotalFiles / TotalLength / TotalTransferredLength).
            var result = await Client.GetUploadFileListAsync(req, AuthOptions(60, ct));
            var total = result.TotalFiles > 0 ? result.TotalFiles : result.UploadFiles.Count;
            return new UploadListResult
            {
                Files = result.UploadFiles.Select(u => new UploadTask
                {
                    Key = u.Key,
                    Status = (UploadStatus)(int)u.Status,
                    DestinationPath = u.DestPath,
                    SourcePath = u.SourcePath,
                    FileSize = u.FileLength,
                    UploadedBytes = u.TransferredBytes,
                    Processes = new System.Collections.ObjectModel.ReadOnlyCollection<string>(u.Process.ToArray()),
                    Speed = u.BytesPerSecond,
                    DetailInfo = u.DetailUploadInfo,
                    ErrorMessage = u.HasErrorMessage ? u.ErrorMessage : null,
                    AdditionalCloudsProcess = new System.Collections.ObjectModel.ReadOnlyCollection<string>(u.AdditionalCloudsProcess.ToArray()),
                    OperatorType = (UploadOperatorType)(int)u.OperatorType,
                }).ToList(),
                GlobalBytesPerSecond = result.GlobalBytesPerSecond,
                TotalCount = total,
                TotalBytes = (long)result.TotalLength,
                FinishedBytes = (long)result.TotalTransferredLength,
            };
        }
        catch
        {
            return new UploadListResult();
        }
    }

    public async Task<List<CopyTask>> GetCopyTasksAsync(CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetCopyTasksAsync(new Empty(), AuthOptions(30, ct));
            return result.CopyTasks.Select(c => new CopyTask
            {
                TaskMode = (CopyTaskMode)(int)c.TaskMode,
                SourcePath = c.SourcePath,
                DestPath = c.DestPath,
                TotalFolders = (long)c.TotalFolders,
                TotalFiles = (long)c.TotalFiles,
                FailedFolders = (long)c.FailedFolders,
                FailedFiles = (long)c.FailedFiles,
                ProcessedFiles = (long)c.UploadedFiles,
                CancelledFiles = (long)c.CancelledFiles,
                SkippedFiles = (long)c.SkippedFiles,
                TotalBytes = (long)c.TotalBytes,
                ProcessedBytes = (long)c.UploadedBytes,
                IsPaused = c.Paused,
                StartTime = c.StartTime?.ToDateTime() ?? default,
                EndTime = c.EndTime?.ToDateTime(),
                Errors = [.. c.Errors.Select(e => new Models.TaskError { Message = e.Message, Time = e.Time?.ToDateTime() ?? default })],
                Status = (CopyTaskStatus)(int)c.Status,
            }).ToList();
        }
        catch
        {
            return [];
        }
    }

    public async Task<TransferCounts> GetAllTasksCountAsync(CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetAllTasksCountAsync(new Empty(), AuthOptions(5));
            return new TransferCounts
            {
                DownloadCount = (int)result.DownloadCount,
                UploadCount = (int)result.UploadCount,
                CopyCount = (int)result.CopyTaskCount,
            };
        }
        catch
        {
            return new TransferCounts();
        }
    }

    public async Task PauseAllUploadsAsync()
    {
        await Client.PauseAllUploadFilesAsync(new Empty(), AuthOptions());
    }

    public async Task ResumeAllUploadsAsync()
    {
        await Client.ResumeAllUploadFilesAsync(new Empty(), AuthOptions());
    }

    public async Task CancelAllUploadsAsync()
    {
        await Client.CancelAllUploadFilesAsync(new Empty(), AuthOptions());
    }

    public async Task ResumeAllCopyTasksAsync()
    {
        await Client.ResumeAllCopyTasksAsync(new Empty(), AuthOptions());
    }

    // ==================== Cloud & Clouds ====================

    public async Task<List<CloudApi>> GetAllCloudApisAsync(CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetAllCloudApisAsync(new Empty(), AuthOptions());
            return result.Apis.Select(a => new CloudApi
            {
                // Composite key: "{name}|{userName}"
                Id = $"{a.Name}|{a.UserName}",
                CloudName = a.Name,
                UserName = a.UserName,
                NickName = a.NickName,
                DisplayName = string.IsNullOrEmpty(a.NickName)
                    ? $"{a.Name} - {a.UserName}"
                    : $"{a.Name} - {a.NickName}",
                IsLocked = a.IsLocked,
                IsConnected = true, // returned = connected
                HasEventListener = a.IsCloudEventListenerRunning,
                SupportsUploadThread = a.SupportMultiThreadUploading,
                SupportsQpsLimit = a.SupportQpsLimit,
                SupportsHttpDownload = a.SupportHttpDownload,
                HasPromotions = a.HasPromotions,
                PromotionTitle = a.HasPromotionTitle ? a.PromotionTitle : "",
                IsReadOnly = a.ReadOnly,
                // Empty string when no path is on record.
                Path = a.HasPath ? a.Path : "",
            }).ToList();
        }
        catch
        {
            return [];
        }
    }

    /// <summary>Fetch the mount-point list once.</summary>
    public async Task<List<MountPoint>> GetMountPointsAsync(CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetMountPointsAsync(new Empty(), AuthOptions());
            return result.MountPoints.Select(m => new MountPoint
            {
                MountPointId = m.MountPoint_,
                Name = !string.IsNullOrEmpty(m.Name) ? m.Name : string.IsNullOrEmpty(m.MountPoint_) ? m.SourceDir : m.MountPoint_,
                SourcePath = m.SourceDir,
                MountPath = m.MountPoint_,
                IsMounted = m.IsMounted,
                AutoMount = m.AutoMount,
                ReadOnly = m.ReadOnly,
                IsLocalMount = m.LocalMount,
                Permissions = m.Permissions,
                ErrorMessage = m.FailReason,
            }).ToList();
        }
        catch
        {
            return [];
        }
    }

    public async Task<(bool Success, string Error)> MountAsync(string mountPoint, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.MountAsync(new MountPointRequest { MountPoint = mountPoint }, AuthOptions());
            return (result.Success, result.FailReason);
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    public async Task<(bool Success, string Error)> UnmountAsync(string mountPoint, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.UnmountAsync(new MountPointRequest { MountPoint = mountPoint }, AuthOptions());
            return (result.Success, result.FailReason);
        }
        catch (RpcException ex)
        {
            return (false, ex.Status.Detail);
        }
    }

    /// <summary>Live list of available Windows drive letters.</summary>
    public async Task<List<string>> GetAvailableDriveLettersAsync(CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetAvailableDriveLettersAsync(new Empty(), AuthOptions());
            return [.. result.DriveLetters];
        }
        catch
        {
            return [];
        }
    }
}
