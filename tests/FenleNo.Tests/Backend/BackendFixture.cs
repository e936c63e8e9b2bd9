using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Grpc.Net.Client;
using Xunit;

namespace FenleNo.Tests.Backend;

internal static class BackendHome
{
    /// <summary>
    /// BackendService.WorkingDirectory follows LocalApplicationData (XDG_DATA_HOME on Linux) when it is
    /// first touched, so the test process points it at a temp folder before anything else runs.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTempDataHome()
    {
        if (OperatingSystem.IsWindows()) return;
        var home = Path.Combine(Path.GetTempPath(), "fenleno-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { Directory.Delete(home, true); } catch (IOException) { }
        };
    }
}

/// <summary>
/// Starts the backend as MainWindow.InitializeAsync does (BackendService.StartAsync through the cloudapi
/// library, then Connect and SetToken on the program's GrpcClientService, <see cref="Client"/>) on a free loopback
/// port written to config.toml, and stops it at the end. <see cref="Grpc"/> is the API's generated client on the
/// same port, for tests that set up data below the program's wrappers.
/// </summary>
public sealed class BackendFixture : IAsyncLifetime
{
    public BackendService Backend { get; } = new();
    public GrpcClientService Client { get; } = new();
    public FenleNoFileSrv.FenleNoFileSrvClient Grpc { get; private set; }
    public string Token { get; private set; } = "";
    private GrpcChannel? _channel;

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(BackendService.WorkingDirectory);
        File.WriteAllText(Path.Combine(BackendService.WorkingDirectory, "config.toml"),
            $"[webconfig]\nhttp_port = {FreePort()}\nenable_https = false\n");
        // The cloudapi stand-in starts the backend with this process's native environment, which
        // Environment.SetEnvironmentVariable leaves alone on Linux.
        SetEnv("FENLENO_BACKEND_TEST_HOOKS", "1", 1);
        Token = await Backend.StartAsync(TimeSpan.FromSeconds(30));
        Client.Connect($"http://localhost:{Backend.EffectiveHttpPort}");
        Client.SetToken(Token);
        _channel = GrpcChannel.ForAddress($"http://localhost:{Backend.EffectiveHttpPort}");
        Grpc = new(_channel);
    }

    /// <summary>The stand-in's test hook: only a test's own call makes an account paid.</summary>
    public async Task GrantPlanAsync(string user, string plan = "pro")
    {
        using var http = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post,
            $"http://localhost:{Backend.EffectiveHttpPort}/test/plan?user={Uri.EscapeDataString(user)}&plan={plan}");
        request.Headers.Authorization = new("Bearer", Token);
        (await http.SendAsync(request)).EnsureSuccessStatusCode();
    }

    /// <summary>The stand-in's test hook: the billing holds an activation code for a plan.</summary>
    public async Task AddActivationCodeAsync(string code, string plan)
    {
        using var http = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post,
            $"http://localhost:{Backend.EffectiveHttpPort}/test/code?code={Uri.EscapeDataString(code)}&plan={plan}");
        request.Headers.Authorization = new("Bearer", Token);
        (await http.SendAsync(request)).EnsureSuccessStatusCode();
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        _channel?.Dispose();
        await Backend.StopAsync(TimeSpan.FromSeconds(10));
    }

    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int SetEnv(string name, string value, int overwrite);

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}

[CollectionDefinition("Backend")]
public sealed class BackendCollection : ICollectionFixture<BackendFixture>;
