/*
 * Checks the engine's running info as the dashboard and the system status view load it. A file
 * created and left open must show up in the handle count and the open-file list, and its handle is
 * closed at the end.
 */
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FenleNo.Tests.Services;

[Collection("Backend")]
public class RunningInfoTests(BackendFixture backend)
{
    // The dashboard's stats refresh and the system status show the engine's running info; an upload
    // held open is among the open files.
    [Fact]
    public async Task TheDashboardAndSystemStatusShowTheEnginesRunningInfo()
    {
        ShellSession.Connect(backend);
        var name = $"open{Guid.NewGuid():N}.bin";
        // The handle stays open until the end so that FileHandleCount is at least 1 and the path
        // is listed.
        var (_, _, handle) = await ShellSession.Grpc.CreateFileAsync("/", name);
        var dashboard = App.Services.GetRequiredService<DashboardViewModel>();
        var status = new SystemStatusViewModel();

        await dashboard.RefreshStatsAsync();
        await status.LoadAsync();

        Assert.InRange(dashboard.RunInfo!.MemoryUsageKb, 1, dashboard.RunInfo.TotalMemoryKb);
        Assert.True(dashboard.RunInfo.FileHandleCount >= 1);
        Assert.NotNull(status.RunInfo);
        // A single LoadAsync leaves exactly one entry in History.
        Assert.Single(status.History);
        Assert.NotEqual("", status.DiskCache!.RootDir);
        Assert.Contains(await ShellSession.Grpc.GetOpenFileHandlesAsync(), h => h.Path == "/" + name);
        await ShellSession.Grpc.CloseFileAsync(handle);
    }
}
