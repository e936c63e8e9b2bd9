/*
 * Signs in to the Emby Connect cloud service and turns a Connect account into a session on one
 * linked media server. A caller runs AuthenticateAsync to get an account token and user id. It
 * passes those to ServersAsync to list the linked servers. It then hands one server and the user
 * id to ExchangeAsync, which trades that server's access key for a local user id and token. Every
 * request goes through SendAsync, which maps transport failures, non-success status codes and
 * undecodable JSON to MediaClientException but lets caller cancellation through unchanged.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using FenleNo.Core.Services;

namespace FenleNo.Core.MediaClient;

/// <summary>
/// Emby Connect cloud sign-in for the WebUI playback step: account login -> list linked servers
/// -> per-server access exchange.
/// All calls are async and return a result or throw <see cref="MediaClientException"/>.
/// </summary>
public sealed class EmbyConnectClient
{
    /// <summary>
    /// Paths below start with a slash, so new Uri(Base, path) replaces any path on the base rather
    /// than appending to it.
    /// </summary>
    private static readonly Uri Base = new("https://connect.emby.media");
    /// <summary>
    /// One static client serves every instance and call, so this 20-second timeout applies to each
    /// request.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    /// <summary>
    /// Case-insensitive matching lets keys such as "accessToken" and "AccessToken" bind to the same
    /// property.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    /// <summary>Application header ("FenleNo/<version>").</summary>
    private static string AppHeader => "FenleNo/" + MediaClientFeature.AppVersion;

    /// <summary>Step 1: account sign-in -> account token + user id.</summary>
    public async Task<EmbyConnectAuth> AuthenticateAsync(string nameOrEmail, string password, CancellationToken ct = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(Base, "/service/user/authenticate"));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.TryAddWithoutValidation("X-Application", AppHeader);
        // Credentials go as a URL-encoded form body, not as JSON.
        request.Content = FormBody(new Dictionary<string, string>
        {
            ["nameOrEmail"] = nameOrEmail,
            ["rawpw"] = password,
        });
        return await SendAsync<EmbyConnectAuth>(request, ct);
    }

    /// <summary>Step 2: account-level Connect servers ("server list"), with hosting `Url` + `AccessKey`.</summary>
    public async Task<List<EmbyConnectServer>> ServersAsync(string connectUserId, string token, CancellationToken ct = default)
    {
        // The user id is escaped so characters such as '&' or '=' cannot break the query string.
        var url = new UriBuilder(new Uri(Base, "/service/servers")) { Query = "userId=" + Uri.EscapeDataString(connectUserId) }.Uri;
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.TryAddWithoutValidation("X-Application", AppHeader);
        request.Headers.TryAddWithoutValidation("X-Connect-UserToken", token);
        return await SendAsync<List<EmbyConnectServer>>(request, ct);
    }

    /// <summary>
    /// Step 3: exchange the server-specific <c>accesskey</c> for that server's LOCAL account + token.
    /// We try the server's local address first, then the external Url.
    /// Returns (baseUrl, localUserId, accessToken).
    /// </summary>
    public async Task<(string BaseUrl, string UserId, string Token)> ExchangeAsync(
        EmbyConnectServer server, string connectUserId, CancellationToken ct = default)
    {
        var key = server.AccessKey;
        if (string.IsNullOrEmpty(key)) throw MediaClientException.NotConnected();

        // The local address comes before the external Url, and null or empty entries are dropped.
        // If both are empty, the loop never runs and the NotConnected error below is thrown.
        var candidates = new[] { server.LocalAddress, server.Url }
            .Where(a => !string.IsNullOrEmpty(a))
            .Select(a => a!)
            .ToList();

        // Seeded so there is still something to throw when no candidate yields a usable result.
        Exception last = MediaClientException.NotConnected();
        foreach (var candidate in candidates)
        {
            // Candidates that NormalizedUrl turns into null are skipped without recording an
            // error.
            var baseUrl = EmbyJellyfinClient.NormalizedUrl(candidate);
            if (baseUrl == null) continue;
            var url = new UriBuilder(new Uri(baseUrl, "/Connect/Exchange"))
                { Query = "format=json&ConnectUserId=" + Uri.EscapeDataString(connectUserId) }.Uri;
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The accesskey travels to the server that issued it, so it goes as its token here, not on Connect.
            request.Headers.TryAddWithoutValidation("X-Emby-Token", key);
            try
            {
                var result = await SendAsync<ConnectExchangeResult>(request, ct);
                // A successful reply lacking either field is not treated as an error; the loop
                // simply tries the next candidate.
                if (!string.IsNullOrEmpty(result.LocalUserId) && !string.IsNullOrEmpty(result.AccessToken))
                    return (baseUrl.ToString().TrimEnd('/'), result.LocalUserId!, result.AccessToken!);
            }
            catch (Exception ex) { last = ex; }
        }
        // Only the most recent failure surfaces; exceptions from earlier candidates are replaced.
        throw last;
    }

    private static async Task<T> SendAsync<T>(HttpRequestMessage request, CancellationToken ct)
    {
        HttpResponseMessage response;
        // Only cancellation of ct is rethrown as is. An HttpClient timeout also throws
        // OperationCanceledException, but ct is not cancelled then, so it is wrapped as
        // MediaClientException.
        try { response = await Http.SendAsync(request, ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex) { throw new MediaClientException(ex.Message); }

        using (response)
        {
            // The status is checked before reading, so error bodies never reach the JSON decoder.
            if (!response.IsSuccessStatusCode) throw MediaClientException.Http(response.StatusCode);
            var data = await response.Content.ReadAsByteArrayAsync(ct);
            try
            {
                var decoded = JsonSerializer.Deserialize<T>(data, Json);
                // A literal JSON null deserializes to null and is reported as a decoding error
                // too.
                return decoded ?? throw MediaClientException.Decoding();
            }
            catch (JsonException) { throw MediaClientException.Decoding(); }
        }
    }

    private static FormUrlEncodedContent FormBody(Dictionary<string, string> values) => new(values);
}

/// <summary>Recoverable configuration/network error for the media-server client.</summary>
public sealed class MediaClientException(string message, HttpStatusCode? status = null) : Exception(message)
{
    /// <summary>
    /// Only the Http factory sets this; every other error leaves it null.
    /// </summary>
    public HttpStatusCode? Status { get; } = status;

    public static MediaClientException InvalidUrl() => new(Loc.T("Media_ErrorInvalidUrl"));
    public static MediaClientException NotConnected() => new(Loc.T("Media_ErrorNotConnected"));
    /// <summary>
    /// The message is formatted with the numeric code, e.g. 404 for NotFound.
    /// </summary>
    public static MediaClientException Http(HttpStatusCode status) => new(string.Format(Loc.T("Media_ErrorHttp"), (int)status), status);
    public static MediaClientException Decoding() => new(Loc.T("Media_ErrorDecoding"));
}
