using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace FenleNo.Core.Services;

/// <summary>
/// Browser sign-in for the OAuth cloud providers. A listener on 127.0.0.1 (a free port) is the
/// return address: the backend keeps it with a PKCE code verifier under a state (CreateOAuthState),
/// the browser goes to the provider's authorize page with that state, and the redirect that comes
/// back to the listener carries the state and the provider's tokens (or an error).
/// </summary>
public sealed class OAuthLoopbackService
{
    private const int AsfwAny = -1;

    private readonly GrpcClientService _grpc;
    private readonly Dictionary<string, OAuthProvider> _providers;

    public OAuthLoopbackService(GrpcClientService grpc, IEnumerable<OAuthProvider> providers)
    {
        _grpc = grpc;
        _providers = providers.ToDictionary(p => p.OAuthType);
    }

    /// <summary>
    /// Runs one browser sign-in for <paramref name="oauthType"/>. Null when the redirect carries an
    /// error, another state or no access token, when <paramref name="timeout"/> passes, or when
    /// <paramref name="cancellationToken"/> is cancelled.
    /// </summary>
    public async Task<OAuthTokens?> AuthorizeAsync(string oauthType, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        if (!_providers.TryGetValue(oauthType, out var provider))
            throw new InvalidOperationException("Unknown provider " + oauthType);

        var returnUrl = $"http://127.0.0.1:{FreePort()}/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(returnUrl);
        listener.Start();

        var codeVerifier = Base64Url(RandomNumberGenerator.GetBytes(32));
        var (ok, state, error) = await _grpc.CreateOAuthStateAsync(oauthType, returnUrl, codeVerifier, cancellationToken);
        if (!ok)
        {
            // A cancel during the call ends the sign-in as a cancel during the wait does.
            if (cancellationToken.IsCancellationRequested) return null;
            throw new InvalidOperationException(error);
        }

        AllowReturnToForeground();
        OpenBrowser(AuthorizeUrl(provider, state, Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)))));

        using var wait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        wait.CancelAfter(timeout);
        HttpListenerContext context;
        try
        {
            context = await listener.GetContextAsync().WaitAsync(wait.Token);
        }
        catch (OperationCanceledException)
        {
            return null;
        }

        var query = context.Request.QueryString;
        var accepted = query["error"] is null && query["state"] == state && !string.IsNullOrEmpty(query["access_token"]);
        var page = Encoding.UTF8.GetBytes(accepted
            ? "<html><body>Signed in. You can close this window and return to FenleNo.</body></html>"
            : "<html><body>Sign-in failed. You can close this window and return to FenleNo.</body></html>");
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.ContentLength64 = page.Length;
        await context.Response.OutputStream.WriteAsync(page, CancellationToken.None);
        context.Response.Close();
        ReturnToApp();
        if (!accepted)
            return null;
        ulong.TryParse(query["expires_in"], out var expiresIn);
        return new OAuthTokens(oauthType, query["refresh_token"] ?? "", query["access_token"]!, expiresIn);
    }

    /// <summary>
    /// Lets the browser opened next be brought to the front over this app: any process may take
    /// the foreground (ASFW_ANY) until the next input.
    /// </summary>
    public static void AllowReturnToForeground()
    {
        if (App.MainWindow is null) return;
        AllowSetForegroundWindow(AsfwAny);
    }

    /// <summary>Brings the main window back to the foreground from the browser.</summary>
    public static void ReturnToApp()
    {
        if (App.MainWindow is not { } window) return;
        SetForegroundWindow(WinRT.Interop.WindowNative.GetWindowHandle(window));
    }

    // The provider's authorize address with the authorization-code request and its PKCE challenge.
    private static string AuthorizeUrl(OAuthProvider provider, string state, string codeChallenge)
    {
        (string key, string value)[] fields =
        [
            ("response_type", "code"), ("client_id", provider.ClientId), ("redirect_uri", provider.RedirectUri),
            ("scope", provider.Scope), ("state", state), ("code_challenge", codeChallenge), ("code_challenge_method", "S256"),
            .. provider.ExtraParams,
        ];
        var query = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.key) + "=" + Uri.EscapeDataString(f.value)));
        return provider.AuthUrl + (provider.AuthUrl.Contains('?') ? "&" : "?") + query;
    }

    // A browser that cannot be opened leaves the wait running until its timeout or Cancel.
    private static void OpenBrowser(string url)
    {
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception ex) { App.LogException(ex); }
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int processId);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint hWnd);
}
