// Stands in for the backend's gRPC service FenleNoFileSrv: the cloud accounts added on this machine, kept in
// memory. A local folder added as a cloud lists under its own name at the top of the drive (Drive.Folders).
// WebDAV, S3, SFTP, FTP, SMB and remote FenleNo accounts are recorded from the request once its fields check
// out; the servers they name are not reached, so they hold no files here. Cloud providers' OAuth and QR sign-ins
// answer with the protocol's refusal, and LAN discovery finds nothing, as no provider or network is reached.
using System.Security.Cryptography;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Stubs.Backend;

internal sealed partial class BackendState
{
    /// <summary>The cloud accounts added on this machine, in the order they were added.</summary>
    public List<CloudAccount> Clouds { get; } = [];
}

/// <summary>A cloud account: its kind (the add form's key), the account, the name shown, where it lists in the
/// tree (local folders only) and whether it stays out of the account's synced list.</summary>
internal sealed record CloudAccount(string Name, string UserName, string NickName, string? Path, bool DoNotSync)
{
    public const string LocalFolder = "localfolder";

    public CloudAPIConfig Config { get; set; } = new();

    public bool Is(string name, string userName) => Name == name && UserName == userName;
}

internal sealed partial class StubFileSrv
{
    private static APILoginResult Added() => new() { Success = true };
    private static APILoginResult NotAdded(string message) => new() { Success = false, ErrorMessage = message };
    private static string Unreachable(string provider) => $"{provider} can't be reached from this backend";

    /// <summary>Records a cloud account on this machine, replacing one with the same name and user; a local
    /// folder also lists in the tree.</summary>
    private void AddCloud(CloudAccount cloud)
    {
        RemoveCloud(cloud.Name, cloud.UserName, fromAccount: false);
        if (cloud.Path != null)
        {
            state.Drive.Folders[cloud.Path.TrimStart('/')] = cloud.UserName;
            state.FileSystemChanged("/");
        }
        state.Clouds.Add(cloud);
        SyncCloud(cloud, removed: false);
    }

    private bool RemoveCloud(string name, string userName, bool fromAccount)
    {
        if (state.Clouds.Find(c => c.Is(name, userName)) is not { } cloud) return false;
        state.Clouds.Remove(cloud);
        if (cloud.Path != null)
        {
            state.Drive.Folders.TryRemove(cloud.Path.TrimStart('/'), out _);
            state.FileSystemChanged("/");
        }
        if (fromAccount) SyncCloud(cloud, removed: true);
        return true;
    }

    private Task<APILoginResult> Record(string name, string? problem, string userName, bool doNotSync)
    {
        if (problem != null) return Task.FromResult(NotAdded(problem));
        lock (state.Gate) AddCloud(new CloudAccount(name, userName, "", null, doNotSync));
        return Task.FromResult(Added());
    }

    private static bool IsWebAddress(string text) =>
        Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    private static bool IsHost(string host) => Uri.CheckHostName(host) != UriHostNameType.Unknown;

    public override Task<APILoginResult> APIAddLocalFolder(AddLocalFolderRequest request, ServerCallContext context)
    {
        var folder = request.LocalFolderPath.Length > 0 ? Path.TrimEndingDirectorySeparator(Path.GetFullPath(request.LocalFolderPath)) : "";
        var name = Path.GetFileName(folder);
        if (!Directory.Exists(folder) || name.Length == 0)
            return Task.FromResult(NotAdded($"{request.LocalFolderPath} is not a folder on this machine"));
        lock (state.Gate)
        {
            var taken = state.Drive.Local("/" + name);
            if (Directory.Exists(taken) || File.Exists(taken)) return Task.FromResult(NotAdded($"/{name} already exists"));
            AddCloud(new CloudAccount(CloudAccount.LocalFolder, folder, name, "/" + name, false));
        }
        return Task.FromResult(Added());
    }

    public override Task<APILoginResult> APILoginWebDav(LoginWebDavRequest request, ServerCallContext context) =>
        Record("webdav", IsWebAddress(request.ServerUrl) ? null : "the server address must start with http:// or https://",
            $"{request.UserName}@{request.ServerUrl}", request.DoNotSyncToCloud);

    public override Task<APILoginResult> APILoginFenleNo(LoginFenleNoRequest request, ServerCallContext context) =>
        Record("fenleno", !IsWebAddress(request.GrpcUrl) ? "the server address must start with http:// or https://"
                : request.Token.Length == 0 ? "an API token is required" : null,
            request.GrpcUrl, request.DoNotSyncToCloud);

    public override Task<APILoginResult> APILoginS3(LoginS3Request request, ServerCallContext context) =>
        Record("s3", request.AccessKeyId.Length == 0 || request.SecretAccessKey.Length == 0 ? "an access key and its secret are required"
                : request.Bucket.Length == 0 ? "a bucket is required"
                : request.Endpoint.Length > 0 && !IsWebAddress(request.Endpoint) ? "the endpoint must start with http:// or https://" : null,
            $"{request.AccessKeyId}@{request.Bucket}", request.DoNotSyncToCloud);

    public override Task<APILoginResult> APILoginSftp(LoginSftpRequest request, ServerCallContext context) =>
        Record("sftp", !IsHost(request.Host) ? "a host name or address is required"
                : request.UserName.Length == 0 ? "a user name is required"
                : request.Password.Length == 0 && request.PrivateKey.Length == 0 ? "a password or a private key is required" : null,
            $"{request.UserName}@{request.Host}:{(request.Port == 0 ? 22 : request.Port)}{request.RootPath}", request.DoNotSyncToCloud);

    public override Task<APILoginResult> APILoginFtp(LoginFtpRequest request, ServerCallContext context) =>
        Record("ftp", IsHost(request.Host) ? null : "a host name or address is required",
            $"{(request.UserName.Length > 0 ? request.UserName : "anonymous")}@{request.Host}:{(request.Port == 0 ? 21 : request.Port)}{request.RootPath}",
            request.DoNotSyncToCloud);

    public override Task<APILoginResult> APILoginSmb(LoginSmbRequest request, ServerCallContext context) =>
        Record("smb", !IsHost(request.Server) ? "a server name or address is required"
                : request.Share.Length == 0 ? "a share is required" : null,
            $"{request.UserName}@{request.Server}/{request.Share}{request.RootPath}", request.DoNotSyncToCloud);

    public override Task<CloudAPIList> GetAllCloudApis(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var result = new CloudAPIList();
            foreach (var c in state.Clouds)
            {
                var api = new CloudAPI { Name = c.Name, UserName = c.UserName, NickName = c.NickName };
                if (c.Path != null) api.Path = c.Path;
                result.Apis.Add(api);
            }
            return Task.FromResult(result);
        }
    }

    /// <summary>A provider's membership levels; a local folder has none.</summary>
    public override Task<CloudMemberships> GetCloudMemberships(FileRequest request, ServerCallContext context)
    {
        state.Drive.Describe(request.Path);
        return Task.FromResult(new CloudMemberships());
    }

    public override Task<FileOperationResult> RemoveCloudAPI(RemoveCloudAPIRequest request, ServerCallContext context)
    {
        lock (state.Gate)
            return Task.FromResult(RemoveCloud(request.CloudName, request.UserName, request.PermanentRemove)
                ? Ok() : Fail($"{request.CloudName} {request.UserName} not found"));
    }

    public override Task<CloudAPIConfig> GetCloudAPIConfig(GetCloudAPIConfigRequest request, ServerCallContext context)
    {
        lock (state.Gate)
            return Task.FromResult((state.Clouds.Find(c => c.Is(request.CloudName, request.UserName))
                ?? throw NotFound($"{request.CloudName} {request.UserName}")).Config.Clone());
    }

    public override Task<Empty> SetCloudAPIConfig(SetCloudAPIConfigRequest request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var cloud = state.Clouds.Find(c => c.Is(request.CloudName, request.UserName)) ?? throw NotFound($"{request.CloudName} {request.UserName}");
            cloud.Config = request.Config?.Clone() ?? new();
            return Task.FromResult(None);
        }
    }

    /// <summary>The stand-in sets no limit on the number of cloud accounts.</summary>
    public override Task<FileOperationResult> CanAddMoreCloudApis(Empty request, ServerCallContext context) => Task.FromResult(Ok());

    /// <summary>A fresh state for a browser sign-in; no provider is reached to redeem it.</summary>
    public override Task<CreateOAuthStateResult> CreateOAuthState(CreateOAuthStateRequest request, ServerCallContext context) =>
        Task.FromResult(request.OauthType.Length == 0 || !IsWebAddress(request.ReturnUrl)
            ? new CreateOAuthStateResult { ErrorMessage = "an OAuth type and an http(s) return address are required" }
            : new CreateOAuthStateResult { Success = true, State = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant() });

    // ---- cloud providers: none is reached ----

    public override Task<APILoginResult> APILogin115Editthiscookie(Login115EditthiscookieRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("115")));

    public override Task<APILoginResult> APILogin115OpenOAuth(Login115OpenOAuthRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("115 Open")));

    public override Task<APILoginResult> APILoginAliyundriveOAuth(LoginAliyundriveOAuthRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("Aliyundrive")));

    public override Task<APILoginResult> APILoginBaiduPanOAuth(LoginBaiduPanOAuthRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("Baidu")));

    public override Task<APILoginResult> APILoginOneDriveOAuth(LoginOneDriveOAuthRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("OneDrive")));

    public override Task<APILoginResult> APILoginGuangYaPanOAuth(LoginGuangYaPanOAuthRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("GuangYaPan")));

    public override Task<APILoginResult> ApiLoginXunleiOAuth(LoginXunleiOAuthRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("Xunlei")));

    public override Task<APILoginResult> ApiLogin123panOAuth(Login123panOAuthRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("123pan")));

    public override Task<APILoginResult> ApiLoginGoogleDriveOAuth(LoginGoogleDriveOAuthRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("Google Drive")));

    public override Task<APILoginResult> ApiLoginGoogleDriveRefreshToken(LoginGoogleDriveRefreshTokenRequest request, ServerCallContext context) =>
        Task.FromResult(NotAdded(Unreachable("Google Drive")));

    public override Task<LoginGoogleDriveStartResult> ApiLoginGoogleDriveStart(LoginGoogleDriveStartRequest request, ServerCallContext context) =>
        Task.FromResult(new LoginGoogleDriveStartResult { ErrorKind = "network", ErrorMessage = Unreachable("Google Drive") });

    /// <summary>No sign-in was started (ApiLoginGoogleDriveStart refuses), so every session is unknown.</summary>
    public override Task<LoginGoogleDriveFinishResult> ApiLoginGoogleDriveFinish(LoginGoogleDriveFinishRequest request, ServerCallContext context) =>
        Task.FromResult(new LoginGoogleDriveFinishResult { Done = true, ErrorKind = "session_expired", ErrorMessage = $"no sign-in {request.SessionId}" });

    private static Task RefuseQr(IServerStreamWriter<QRCodeScanMessage> stream, string provider) =>
        stream.WriteAsync(new QRCodeScanMessage { MessageType = QRCodeScanMessageType.Error, Message = Unreachable(provider) });

    public override Task APILogin115QRCode(Login115QrCodeRequest request, IServerStreamWriter<QRCodeScanMessage> responseStream, ServerCallContext context) =>
        RefuseQr(responseStream, "115");

    public override Task APILogin115OpenQRCode(Login115OpenQRCodeRequest request, IServerStreamWriter<QRCodeScanMessage> responseStream, ServerCallContext context) =>
        RefuseQr(responseStream, "115 Open");

    public override Task APILoginAliyunDriveQRCode(LoginAliyundriveQRCodeRequest request, IServerStreamWriter<QRCodeScanMessage> responseStream, ServerCallContext context) =>
        RefuseQr(responseStream, "Aliyundrive");

    public override Task APILogin189QRCode(Login189QRCodeRequest request, IServerStreamWriter<QRCodeScanMessage> responseStream, ServerCallContext context) =>
        RefuseQr(responseStream, "189");

    public override Task APILoginGuangYaPanQRCode(LoginGuangYaPanQRCodeRequest request, IServerStreamWriter<QRCodeScanMessage> responseStream, ServerCallContext context) =>
        RefuseQr(responseStream, "GuangYaPan");

    /// <summary>The stand-in looks for no servers on the network.</summary>
    public override Task<DiscoverSmbServersResult> DiscoverSmbServers(Empty request, ServerCallContext context) =>
        Task.FromResult(new DiscoverSmbServersResult());

    public override Task<DiscoverSmbSharesResult> DiscoverSmbShares(DiscoverSmbSharesRequest request, ServerCallContext context) =>
        Task.FromResult(new DiscoverSmbSharesResult());

    /// <summary>The letters that neither a mount point nor one of this machine's drives uses.</summary>
    public override Task<GetAvailableDriveLettersResult> GetAvailableDriveLetters(Empty request, ServerCallContext context)
    {
        lock (state.Gate)
        {
            var used = state.Mounts.Select(m => m.MountPoint).Concat(DriveInfo.GetDrives().Select(d => d.Name))
                .Where(p => p.TrimEnd('/', '\\') is { Length: 2 } t && t[1] == ':')
                .Select(p => char.ToUpperInvariant(p[0])).ToHashSet();
            var result = new GetAvailableDriveLettersResult();
            result.DriveLetters.Add(Enumerable.Range('A', 26).Select(c => (char)c).Where(c => !used.Contains(c)).Select(c => $"{c}:"));
            return Task.FromResult(result);
        }
    }
}
