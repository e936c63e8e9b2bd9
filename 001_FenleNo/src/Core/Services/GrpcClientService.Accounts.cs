using FenleNo.Core.Models;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace FenleNo.Core.Services;

public partial class GrpcClientService
{
    /// <summary>
    /// Starts a Google Drive sign-in. Each proxy is set only when given, so a null leaves that
    /// request field unset.
    /// </summary>
    public async Task<FenleNoSrv.Protos.LoginGoogleDriveStartResult> LoginGoogleDriveStartAsync(
        string clientId, string clientSecret,
        ProxyInfo? apiProxy, ProxyInfo? dataProxy,
        CancellationToken ct = default)
    {
        var req = new LoginGoogleDriveStartRequest { ClientId = clientId, ClientSecret = clientSecret };
        if (apiProxy != null) req.ApiProxy = apiProxy;
        if (dataProxy != null) req.DataProxy = dataProxy;
        // A gRPC failure is returned as an unsuccessful result carrying the status detail, so
        // callers only check Success and never see an RpcException here.
        try { return await Client.ApiLoginGoogleDriveStartAsync(req, AuthOptions(30, ct)); }
        catch (Grpc.Core.RpcException rex)
        {
            return new FenleNoSrv.Protos.LoginGoogleDriveStartResult
            {
                Success = false,
                ErrorMessage = rex.Status.Detail
            };
        }
    }

    /// <summary>
    /// Finishes a Google Drive sign-in begun by LoginGoogleDriveStartAsync, using its session id
    /// and the redirected URL.
    /// </summary>
    public async Task<FenleNoSrv.Protos.LoginGoogleDriveFinishResult> LoginGoogleDriveFinishAsync(
        string sessionId, string redirectedUrl, uint waitSeconds, CancellationToken ct = default)
    {
        var req = new LoginGoogleDriveFinishRequest
        {
            SessionId = sessionId,
            RedirectedUrl = redirectedUrl,
            WaitSeconds = waitSeconds
        };
        // The deadline is the requested wait plus 30 seconds, so the server can wait the full time
        // and still reply. For example, waitSeconds 60 gives a 90 second deadline. Unlike the
        // other login calls, an RpcException is not caught here and reaches the caller.
        return await Client.ApiLoginGoogleDriveFinishAsync(req,
            AuthOptions((int)waitSeconds + 30, ct));
    }

    public async Task<(bool Success, string Error)> LoginGoogleDriveRefreshTokenAsync(
        string clientId, string clientSecret, string refreshToken,
        ProxyInfo? apiProxy, ProxyInfo? dataProxy,
        CancellationToken ct = default)
    {
        var req = new LoginGoogleDriveRefreshTokenRequest
        {
            ClientId = clientId,
            ClientSecret = clientSecret,
            RefreshToken = refreshToken
        };
        if (apiProxy != null) req.ApiProxy = apiProxy;
        if (dataProxy != null) req.DataProxy = dataProxy;
        try
        {
            // This call gets a 120 second deadline, longer than the 30 seconds used by the start
            // call.
            var r = await Client.ApiLoginGoogleDriveRefreshTokenAsync(req, AuthOptions(120, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    /// <summary>
    /// Signs in with OAuth tokens the caller already holds, sending them to the backend call for
    /// the named provider.
    /// </summary>
    public async Task<(bool Success, string Error)> LoginWithOAuthTokensAsync(
        string oauthType, OAuthTokens tokens, CancellationToken ct = default)
    {
        var options = AuthOptions(120, ct);
        try
        {
            APILoginResult result;
            // The oauthType keys must match exactly, including case. Any other value yields a
            // failed result without calling the backend.
            switch (oauthType)
            {
                case "onedrive":
                    result = await Client.APILoginOneDriveOAuthAsync(new LoginOneDriveOAuthRequest {
                        RefreshToken = tokens.RefreshToken, AccessToken = tokens.AccessToken, ExpiresIn = tokens.ExpiresIn }, options);
                    break;
                case "google_drive":
                    result = await Client.ApiLoginGoogleDriveOAuthAsync(new LoginGoogleDriveOAuthRequest {
                        RefreshToken = tokens.RefreshToken, AccessToken = tokens.AccessToken, ExpiresIn = tokens.ExpiresIn }, options);
                    break;
                case "baidupan":
                    result = await Client.APILoginBaiduPanOAuthAsync(new LoginBaiduPanOAuthRequest {
                        RefreshToken = tokens.RefreshToken, AccessToken = tokens.AccessToken, ExpiresIn = tokens.ExpiresIn }, options);
                    break;
                case "xunlei":
                    result = await Client.ApiLoginXunleiOAuthAsync(new LoginXunleiOAuthRequest {
                        RefreshToken = tokens.RefreshToken, AccessToken = tokens.AccessToken, ExpiresIn = tokens.ExpiresIn }, options);
                    break;
                case "pan123":
                    result = await Client.ApiLogin123panOAuthAsync(new Login123panOAuthRequest {
                        RefreshToken = tokens.RefreshToken, AccessToken = tokens.AccessToken, ExpiresIn = tokens.ExpiresIn }, options);
                    break;
                case "aliyundrive":
                    result = await Client.APILoginAliyundriveOAuthAsync(new LoginAliyundriveOAuthRequest {
                        RefreshToken = tokens.RefreshToken, AccessToken = tokens.AccessToken, ExpiresIn = tokens.ExpiresIn }, options);
                    break;
                case "cloud115open":
                    result = await Client.APILogin115OpenOAuthAsync(new Login115OpenOAuthRequest {
                        RefreshToken = tokens.RefreshToken, AccessToken = tokens.AccessToken, ExpiresIn = tokens.ExpiresIn }, options);
                    break;
                case "guangyapan":
                    result = await Client.APILoginGuangYaPanOAuthAsync(new LoginGuangYaPanOAuthRequest {
                        RefreshToken = tokens.RefreshToken, AccessToken = tokens.AccessToken, ExpiresIn = tokens.ExpiresIn }, options);
                    break;
                default:
                    result = new APILoginResult { Success = false, ErrorMessage = "Unknown provider " + oauthType };
                    break;
            }
            return (result.Success, result.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    public async Task<(bool Success, string Error)> Login115CookieAsync(
        string cookieJson, CancellationToken ct = default)
    {
        try
        {
            var r = await Client.APILogin115EditthiscookieAsync(new Login115EditthiscookieRequest
            {
                EditThiscookieString = cookieJson
            }, AuthOptions(60, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

#if false // duplicate of APILoginQRCode in GrpcClientService.SyncPreviewAndUploads.cs, which calls the provider's own QR login RPC
    /// <summary>
    /// Passes on each scan status message as the server sends it; cancelling ct stops both the read
    /// and the call.
    /// </summary>
    public async IAsyncEnumerable<QRCodeScanMessage> ScanQrCodeAsync(
        string providerKey,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        // The stream stays open for up to 300 seconds, and disposing the call ends it when
        // enumeration stops early.
        using var call = Client.GetQRCodeForScan(new GetQRCodeForScanRequest
        {
            ProviderKey = providerKey
        }, AuthOptions(300, ct));

        await foreach (var msg in call.ResponseStream.ReadAllAsync(ct))
            yield return msg;
    }
#endif

    public async Task<List<Models.CloudMembership>> GetCloudMembershipsAsync(
        string path, CancellationToken ct = default)
    {
        try
        {
            var result = await Client.GetCloudMembershipsAsync(
                new FileRequest { Path = path }, AuthOptions(30, ct));
            return result.Memberships.Select(m => new Models.CloudMembership
            {
                Identity = m.Identity,
                Level = m.HasLevel ? m.Level : "",
                ExpireTime = m.ExpireTime?.ToDateTime()
            }).ToList();
        }
        catch { return new(); }
    }

    public async Task<CloudAPIConfig?> GetCloudApiConfigAsync(
        string cloudName, string userName, CancellationToken ct = default)
    {
        try
        {
            return await Client.GetCloudAPIConfigAsync(new GetCloudAPIConfigRequest
            {
                CloudName = cloudName, UserName = userName
            }, AuthOptions(30, ct));
        }
        catch { return null; }
    }

    public async Task<(bool Success, string Error)> SetCloudApiConfigAsync(
        string cloudName, string userName, CloudAPIConfig config, CancellationToken ct = default)
    {
        try
        {
            await Client.SetCloudAPIConfigAsync(new SetCloudAPIConfigRequest
            {
                CloudName = cloudName, UserName = userName, Config = config
            }, AuthOptions(30, ct));
            // Success is reported whenever the call returns without an RpcException. The reply is
            // not inspected.
            return (true, "");
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    // `permanent` maps to RemoveCloudAPIRequest.PermanentRemove.
    public async Task<(bool Success, string Error)> RemoveCloudApiAsync(
        string cloudName, string userName, bool permanent, CancellationToken ct = default)
    {
        try
        {
            var r = await Client.RemoveCloudAPIAsync(new RemoveCloudAPIRequest
            {
                CloudName = cloudName, UserName = userName, PermanentRemove = permanent
            }, AuthOptions(30, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }

    /// <summary>
    /// Asks the backend whether another cloud API can be added; the reason for a refusal comes back
    /// in Error.
    /// </summary>
    public async Task<(bool Success, string Error)> CanAddMoreCloudApisAsync(
        CancellationToken ct = default)
    {
        try
        {
            var r = await Client.CanAddMoreCloudApisAsync(new Empty(), AuthOptions(30, ct));
            return (r.Success, r.ErrorMessage);
        }
        catch (Grpc.Core.RpcException rex) { return (false, rex.Status.Detail); }
    }
}
