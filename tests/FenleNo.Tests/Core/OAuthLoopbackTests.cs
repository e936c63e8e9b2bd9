using System.Net;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace FenleNo.Tests.Core;

/// <summary>
/// The browser sign-in (AddCloudDialog's OAuth providers, Sign in with Xunlei): the test plays the backend's
/// CreateOAuthState on a loopback gRPC server and the browser's return, sending the redirect to the return
/// address the service handed the backend.
/// </summary>
public sealed class OAuthLoopbackTests : IAsyncLifetime
{
    private readonly StateServer _states = new();
    private readonly GrpcClientService _grpc = new();
    private WebApplication? _app;
    private OAuthLoopbackService _service = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, 0, o => o.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        builder.Services.AddSingleton(_states);
        _app = builder.Build();
        _app.MapGrpcService<StateServer>();
        await _app.StartAsync();
        var address = _app.Urls.First();
        _grpc.Connect(address);
        // The authorize page is a dead path on the test's own server: a browser, if one opens, reaches nothing.
        _service = new OAuthLoopbackService(_grpc,
            [new OAuthProvider("xunlei", address + "/authorize", "client", address + "/relay", "user", [])]);
    }

    public async Task DisposeAsync()
    {
        _grpc.Dispose();
        await _app!.StopAsync();
        await _app.DisposeAsync();
    }

    [Fact]
    public async Task TheRedirectsTokensComeBack()
    {
        var flow = _service.AuthorizeAsync("xunlei", TimeSpan.FromMinutes(1));
        var (returnUrl, state) = await _states.Created.Task;

        await Redirect(returnUrl, $"state={state}&access_token=at&refresh_token=rt&expires_in=3600");

        Assert.StartsWith("http://127.0.0.1:", returnUrl);
        Assert.Equal(new OAuthTokens("xunlei", "rt", "at", 3600), await flow);
    }

    [Theory]
    [InlineData("state=forged&access_token=at&refresh_token=rt&expires_in=3600")]
    [InlineData("state={state}&error=access_denied")]
    public async Task AWrongStateOrAnErrorGivesNull(string query)
    {
        var flow = _service.AuthorizeAsync("xunlei", TimeSpan.FromMinutes(1));
        var (returnUrl, state) = await _states.Created.Task;

        await Redirect(returnUrl, query.Replace("{state}", state));

        Assert.Null(await flow);
    }

    [Fact]
    public async Task CancellingEndsTheWait()
    {
        using var cts = new CancellationTokenSource();
        var flow = _service.AuthorizeAsync("xunlei", TimeSpan.FromMinutes(1), cancellationToken: cts.Token);
        await _states.Created.Task;

        // Late enough that the state's reply is back and the listener is waiting.
        cts.CancelAfter(TimeSpan.FromMilliseconds(300));

        Assert.Null(await flow.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    private static async Task Redirect(string returnUrl, string query)
    {
        using var http = new HttpClient();
        (await http.GetAsync(returnUrl + "?" + query)).EnsureSuccessStatusCode();
    }

    /// <summary>The backend's CreateOAuthState: keeps the return address under a fresh state.</summary>
    private sealed class StateServer : FenleNoFileSrv.FenleNoFileSrvBase
    {
        public TaskCompletionSource<(string ReturnUrl, string State)> Created { get; } =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        public override Task<CreateOAuthStateResult> CreateOAuthState(CreateOAuthStateRequest request, ServerCallContext context)
        {
            if (request.CodeVerifier.Length < 43)
                return Task.FromResult(new CreateOAuthStateResult { ErrorMessage = "PKCE code verifier missing" });
            var state = Guid.NewGuid().ToString("N");
            Created.SetResult((request.ReturnUrl, state));
            return Task.FromResult(new CreateOAuthStateResult { Success = true, State = state });
        }
    }
}
