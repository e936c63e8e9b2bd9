using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using FenleNoSrv.Protos;
using Xunit;

namespace FenleNo.Tests.Services;

[Collection("Backend")]
public class CacheTests(BackendFixture backend)
{
    // Settings, cache section: the directory cache's vacuum is followed to its end, and the size shown after
    // it is what it left; a folder listed twice leaves an outdated listing for it to drop. Through the wrappers
    // SettingsViewModel polls: it reads Loc, whose resources load only under Windows, when it is made.
    [Fact]
    public async Task TheDirectoryCacheVacuumReportsItsProgressToTheEnd()
    {
        ShellSession.Connect(backend);
        var files = new FilesViewModel();
        await files.NavigateToPathAsync("/");
        await files.RefreshAsync();

        var (started, error) = await ShellSession.Grpc.VacuumDirCacheAsync();
        Assert.True(started, error);
        var progress = await ShellSession.Grpc.GetVacuumProgressAsync();
        while (progress!.IsRunning)
        {
            await Task.Delay(100);
            progress = await ShellSession.Grpc.GetVacuumProgressAsync();
        }

        Assert.Equal(VacuumStatus.VacuumCompleted, progress.Status);
        Assert.True(progress.SizeAfter < progress.SizeBefore);
        Assert.Equal((progress.SizeAfter, false), await ShellSession.Grpc.GetDirCacheDbSizeAsync());
    }
}
