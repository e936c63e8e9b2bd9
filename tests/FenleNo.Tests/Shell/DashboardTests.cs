/*
 * Registers and logs in a user, adds a temporary local folder as a cloud, and loads
 * DashboardViewModel from App.Services. It checks the account name, the folder's cloud entry, the
 * storage total and the shell state's cloud count. The finally block removes the cloud, deletes
 * the folder and logs out.
 */
using FenleNo.Tests.Backend;
using FenleNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FenleNo.Tests.Shell;

[Collection("Backend")]
public class DashboardTests(BackendFixture backend)
{
    // The dashboard's load (every loader at once, as DashboardPage starts it) shows the account, the clouds
    // with their space summed into the storage hero, and the counts of the tiles.
    [Fact]
    public async Task TheDashboardLoadsTheAccountTheCloudsAndTheTiles()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("correct horse 7");
        await new LoginViewModel { Username = user, Password = "correct horse 7" }.LoginCommand.ExecuteAsync(null);
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"dash{Guid.NewGuid():N}")).FullName;
        // A local folder cloud is listed with its full path as UserName, and the Single below
        // finds it that way.
        Assert.True((await ShellSession.Grpc.AddLocalFolderAsync(folder)).Success);
        var dashboard = App.Services.GetRequiredService<DashboardViewModel>();
        try
        {
            await dashboard.LoadAsync();

            Assert.Equal(user, dashboard.AccountStatus!.UserName);
            var cloud = Assert.Single(dashboard.CloudApis, c => c.UserName == folder);
            // Other clouds may be present, so the total is only bounded below by this cloud's
            // TotalSpace.
            Assert.InRange(dashboard.StorageTotal, cloud.TotalSpace, long.MaxValue);
            Assert.True(cloud.TotalSpace > 0);
            Assert.NotNull(dashboard.RunInfo);
            // The shell state's CloudApiCount must match the number of clouds the dashboard
            // loaded.
            Assert.Equal(dashboard.CloudApis.Count, ShellSession.State.CloudApiCount);
        }
        finally
        {
            await ShellSession.Grpc.RemoveCloudApiAsync("localfolder", folder, permanent: false);
            // Directory.Delete without recursion needs the folder to be empty, and nothing was
            // written into it.
            Directory.Delete(folder);
            await ShellSession.Grpc.LogoutAsync();
        }
    }
}
