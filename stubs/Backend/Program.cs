// Stands in for the FenleNo backend process that the native library cloudapi hosts in the app (it commands
// cloud storage and cannot be had here). Started by stubs/cloudapi as
//   dotnet FenleNo.Stubs.Backend.dll --workdir <dir> [--root <drive folder>] [--parent-pid <pid>]
// it reads http_port from <dir>/config.toml, serves gRPC (h2c) and file downloads (HTTP/1.1 with Range) on
// 127.0.0.1:<http_port>, and writes a fresh device token to <dir>/device_token.txt once it listens.
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using FenleNo.Stubs.Backend;

var workDir = Arg("--workdir") ?? Directory.GetCurrentDirectory();
var root = Arg("--root") ?? Path.Combine(workDir, "drive");
var port = ConfigToml.HttpPort(Path.Combine(workDir, "config.toml"));
var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
Directory.CreateDirectory(root);

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Logging.AddProvider(new FileLog(Path.Combine(workDir, "logs")));
builder.Logging.AddFilter<FileLog>("Microsoft.Hosting.Lifetime", LogLevel.Information);
var h2 = new PriorKnowledgeH2();
builder.WebHost.ConfigureKestrel(k =>
{
    // gRPC comes as HTTP/2 with prior knowledge, downloads as HTTP/1.1: one port serves both.
    k.Listen(IPAddress.Loopback, port, h2.SharedEndpoint);
    k.Listen(IPAddress.Loopback, 0, h2.Http2Endpoint);
});
builder.Services.AddSingleton(new BackendState(token, workDir, root));
builder.Services.AddSingleton<DeviceTokenInterceptor>();
builder.Services.AddSingleton<DirCacheRecorder>();
builder.Services.AddGrpc(o =>
{
    o.Interceptors.Add<DeviceTokenInterceptor>();
    o.Interceptors.Add<DirCacheRecorder>();
});

var app = builder.Build();
app.MapGrpcService<StubFileSrv>();
app.MapGet("/dl/{**path}", (string path, BackendState state, HttpContext http) => state.ServeAsync(path, http));
// Test hooks, only when the test run sets FENLENO_BACKEND_TEST_HOOKS=1 in the stand-in's environment: a test's own
// call gives an account a plan (POST /test/plan?user=<name>&plan=<id>), or gives the billing an activation code for
// a plan (POST /test/code?code=<code>&plan=<id>), with the device token. Nothing in the app calls them.
if (Environment.GetEnvironmentVariable("FENLENO_BACKEND_TEST_HOOKS") == "1")
{
    app.MapPost("/test/plan", (string user, string plan, HttpRequest request, BackendState state) =>
    {
        if (request.Headers.Authorization != "Bearer " + state.DeviceToken) return Results.Unauthorized();
        lock (state.Gate)
        {
            if (!state.Accounts.TryGetValue(user, out var account)) return Results.NotFound();
            account.Plan = new FenleNoSrv.Protos.AccountPlan { PlanId = plan, PlanName = plan };
        }
        return Results.Ok();
    });
    app.MapPost("/test/code", (string code, string plan, HttpRequest request, BackendState state) =>
    {
        if (request.Headers.Authorization != "Bearer " + state.DeviceToken) return Results.Unauthorized();
        lock (state.Gate) state.ActivationCodes[code] = plan;
        return Results.Ok();
    });
}

var tokenPath = Path.Combine(workDir, "device_token.txt");
app.Lifetime.ApplicationStarted.Register(() => File.WriteAllText(tokenPath, token));
app.Lifetime.ApplicationStopped.Register(() => File.Delete(tokenPath));
if (int.TryParse(Arg("--parent-pid"), out var parentPid))
{
    // The app hosts the real backend in its own process, so this one ends with the process that started it.
    _ = Task.Run(async () =>
    {
        while (!app.Lifetime.ApplicationStopping.IsCancellationRequested)
        {
            try { using var parent = Process.GetProcessById(parentPid); if (parent.HasExited) break; }
            catch (ArgumentException) { break; }
            await Task.Delay(500);
        }
        app.Lifetime.StopApplication();
    });
}
app.Run();

string? Arg(string name)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
}
