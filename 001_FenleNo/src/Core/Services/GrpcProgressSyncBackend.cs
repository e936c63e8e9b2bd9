/*
 * Implements the progress-sync backend by forwarding listing, file writes, deletes, folder
 * creation and settings calls to the gRPC client, and by reading login and Pro state from AppState
 * and the shared Pro gate. Text downloads first ask gRPC for a URL path, then fetch it from the
 * local backend's HTTP port with a size cap. The exception helpers sort failures into ErrorKind
 * values by gRPC status code and message substrings, and they produce display messages for the
 * sync service.
 */
using FenleNo.Core.Models;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Utilities;
using FenleNoSrv.Protos;
using Grpc.Core;

namespace FenleNo.Core.Services;

/// <summary>
/// 进度同步后端：委托给既有 gRPC 服务 + 云帐号。
/// </summary>
public sealed class GrpcProgressSyncBackend : IProgressSyncBackend
{
    private readonly GrpcClientService _grpc;
    private readonly BackendService _backend;
    private readonly AppState _appState;

    public GrpcProgressSyncBackend(GrpcClientService grpc, BackendService backend, AppState appState)
    {
        _grpc = grpc;
        _backend = backend;
        _appState = appState;
    }

    public Task<IReadOnlyList<RemoteEntry>> ListAsync(string path, CancellationToken ct) =>
        _grpc.ListFolderFreshAsync(path, ct);

    public Task<IReadOnlyList<RemoteRoot>> ListRootsAsync(CancellationToken ct) =>
        _grpc.ListRootsForSyncAsync(ct);

    /// <summary>
    /// One static client is shared by every instance and call; the 60 second timeout applies to
    /// each whole request.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(60) };

    public async Task<string> DownloadTextAsync(string path, int maxBytes, CancellationToken ct)
    {
        var urlPath = await _grpc.GetDownloadUrlPathAsync(path, ct);
        if (string.IsNullOrEmpty(urlPath))
            throw new IOException($"no download address for {path}");
        var port = _backend.EffectiveHttpPort;
        var url = $"http://127.0.0.1:{port}" + urlPath
            .Replace("{SCHEME}", "http")
            .Replace("{HOST}", $"127.0.0.1:{port}");

        // Only the headers are awaited here, so the body is streamed in chunks and the size cap
        // below can stop the read early.
        using var response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        if (!response.IsSuccessStatusCode)
            throw new IOException($"HTTP {(int)response.StatusCode} for {path}");

        await using var stream = await response.Content.ReadAsStreamAsync(ct);
        using var buffer = new MemoryStream();
        var chunk = new byte[64 * 1024];
        int read;
        while ((read = await stream.ReadAsync(chunk, ct)) > 0)
        {
            buffer.Write(chunk, 0, read);
            // The cap is checked after each chunk, so up to one chunk beyond maxBytes may be
            // buffered before the throw, while a body of exactly maxBytes passes.
            if (buffer.Length > maxBytes) throw new IOException($"file too large: {path}");
        }
        // GetBuffer exposes the backing array, which can be longer than the data written, so it is
        // sliced to Length.
        var bytes = buffer.GetBuffer().AsSpan(0, (int)buffer.Length);
        if (bytes.StartsWith(new byte[] { 0xEF, 0xBB, 0xBF })) bytes = bytes[3..]; // 去 BOM
        return System.Text.Encoding.UTF8.GetString(bytes);
    }

    public Task WriteNewFileAsync(string dir, string name, byte[] bytes, CancellationToken ct) =>
        _grpc.CreateAndWriteFileAsync(dir, name, bytes, ct);

    /// <summary>
    /// Finished maps to true, a null outcome stays null, and every other outcome becomes false.
    /// </summary>
    public async Task<bool?> AwaitUploadAsync(string name, TimeSpan wait, CancellationToken ct) =>
        await CloudUploadWatcher.AwaitCompletionAsync(name, ct, wait) switch
        {
            CloudUploadWatcher.Outcome.Finished => true,
            null => null,
            _ => false,
        };

    public Task DeletePermanentlyAsync(string path, CancellationToken ct) =>
        _grpc.DeleteFilePermanentlyOrThrowAsync(path, ct);

    public Task CreateFolderAsync(string parent, string name, CancellationToken ct) =>
        _grpc.CreateFolderOrThrowAsync(parent, name, ct);

    public async Task<string?> MachineIdAsync(CancellationToken ct) =>
        await _grpc.GetMachineIdAsync(ct);

    public async Task<string?> DeviceNameAsync(CancellationToken ct) =>
        (await _grpc.GetSystemSettingsAsync(ct))?.DeviceName;

    public async Task SetDeviceNameAsync(string name, CancellationToken ct)
    {
        // 取当前配置改名后写回，其余字段原样。
        var settings = await _grpc.GetSystemSettingsAsync(ct)
                       ?? throw new IOException("system settings unavailable");
        settings.DeviceName = name;
        // A false result from the save is turned into an exception, so callers only need to handle
        // one failure path.
        if (!await _grpc.SetSystemSettingsAsync(settings, ct))
            throw new IOException("device name not saved");
    }

    public async Task<string?> UserNameAsync(CancellationToken ct)
    {
        // 已登录且能取用户信息才有。
        if (!_appState.IsLoggedIn) return null;
        var info = await _grpc.GetSystemInfoAsync(ct);
        // A name is returned only when both the local AppState and the server's system info report
        // a login.
        return info.IsLoggedIn && !string.IsNullOrWhiteSpace(info.FullUserName) ? info.FullUserName : null;
    }

    public async Task<IReadOnlySet<string>?> SyncedAccountRootsAsync(CancellationToken ct)
    {
        // 同步开启时返回已建本地映射且未排除（LocalDoNotSync==false）的云帐号根名集合。
        var ss = await _grpc.GetCloudSyncStatusAsync(ct);
        if (ss == null) return null;                                               // 状态不可知
        if (!ss.SyncWithCloud) return new HashSet<string>(StringComparer.Ordinal); // 官方同步本就没开 → 空集（≠ null）
        var preview = (await _grpc.PreviewCloudSyncAsync(ct)).Item1;
        if (preview == null) return null;                                          // 映射预览不可知
        // A mapping such as "/Books/sub/" is trimmed to "Books/sub", and its first segment gives
        // "/Books"; accounts that share a root collapse into one entry.
        return preview.Accounts
            .Where(a => !a.LocalDoNotSync && a.LocalPath.Length > 0)
            .Select(a => "/" + a.LocalPath.Trim('/').Split('/')[0])
            .ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// While the Pro status is still unknown, a logged-in user is allowed; ProEnabled instead needs
    /// the status to be known and enabled.
    /// </summary>
    public bool ProAllowed =>
        _appState.IsLoggedIn && (!ProFeatureGate.Shared.IsKnown || ProFeatureGate.Shared.IsProEnabled);

    public bool ProEnabled => ProFeatureGate.Shared.IsKnown && ProFeatureGate.Shared.IsProEnabled;
    /// <summary>
    /// This checks only that some network interface is up, not that any server is reachable.
    /// </summary>
    public bool IsOnline => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();

    public ProgressSyncService.ErrorKind Classify(Exception e)
    {
        // The tests run in order, so a message matching several groups takes the first one; "token
        // quota" maps to SignIn because "token" is checked before "quota".
        var detail = (e as RpcException)?.Status.Detail ?? e.Message;
        var m = detail.ToLowerInvariant();
        var code = (e as RpcException)?.Status.StatusCode;
        if (code == StatusCode.PermissionDenied || code == StatusCode.Unauthenticated
            || m.Contains("relogin") || m.Contains("login") || m.Contains("token"))
            return ProgressSyncService.ErrorKind.SignIn;
        if (code == StatusCode.ResourceExhausted || m.Contains("429") || m.Contains("503")
            || m.Contains("31034") || m.Contains("风控") || m.Contains("too many") || m.Contains("rate"))
            return ProgressSyncService.ErrorKind.RateLimited;
        if (m.Contains("space") || m.Contains("quota") || m.Contains("full")
            || m.Contains("空间不足") || m.Contains("容量"))
            return ProgressSyncService.ErrorKind.Full;
        return ProgressSyncService.ErrorKind.Other;
    }

    public bool IsNotFound(Exception e) => GrpcClientService.IsNotFoundError(e);
    public bool IsAlreadyExists(Exception e) => GrpcClientService.IsAlreadyExistsError(e);

    /// <summary>
    /// An RpcException with an empty detail falls back to the status code name, for example
    /// "Unavailable".
    /// </summary>
    public string MessageOf(Exception e) => e is RpcException rpc
        ? (string.IsNullOrEmpty(rpc.Status.Detail) ? rpc.Status.StatusCode.ToString() : GrpcErrorMessage.Describe(rpc.Status.Detail))
        : e.Message;
}
