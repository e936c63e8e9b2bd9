/*
 * Runs the cloud-sync calls end to end against the shared backend. It registers and signs in a
 * fresh account and adds a temp folder as a local cloud. It then reads the sync status and the
 * preview before enabling, after enabling, and after disabling with the cloud list cleared. The
 * preview's CloudDataVersion is what the enable call must hand back. The finally block removes the
 * folder cloud, deletes the folder and signs out, so later tests in the collection start from a
 * clean state.
 */
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNoSrv.Protos;
using Xunit;

namespace FenleNo.Tests.Account;

[Collection("Backend")]
public class CloudSyncTests(BackendFixture backend)
{
    // The calls CloudSyncEnableDialog and CloudSyncDisableDialog make. Enabling with the preview's version puts
    // this machine's clouds in the account's list; a preview older than the list is refused as stale.
    [Fact]
    public async Task SyncIsEnabledWithThePreviewsVersionAndDisabledWithTheListCleared()
    {
        ShellSession.Connect(backend);
        var user = await ShellSession.RegisterAsync("pw-sync-1");
        ShellSession.Grpc.SetToken((await ShellSession.Grpc.GetTokenAsync(user, "pw-sync-1")).Token!);
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"sync{Guid.NewGuid():N}")).FullName;
        Assert.True((await ShellSession.Grpc.AddLocalFolderAsync(folder)).Success);
        var grpc = ShellSession.Grpc;
        try
        {
            Assert.False((await grpc.GetCloudSyncStatusAsync())!.SyncWithCloud);
            var (before, _) = await grpc.PreviewCloudSyncAsync();
            // Before enabling, the folder's cloud appears in the preview with its full path as the
            // user name, known only locally.
            Assert.Equal(CloudSyncAccountState.OnlyLocal, before!.Accounts.Single(a => a.UserName == folder).State);

            var (result, stale, error) = await grpc.EnableCloudSyncAsync(false, before.CloudDataVersion);

            Assert.True(result is not null, error);
            Assert.False(stale);
            Assert.True((await grpc.GetCloudSyncStatusAsync())!.SyncWithCloud);
            var (after, _) = await grpc.PreviewCloudSyncAsync();
            Assert.True(after!.CloudHasData);
            Assert.Equal(CloudSyncAccountState.Same, after.Accounts.Single(a => a.UserName == folder).State);

            var (off, _) = await grpc.DisableCloudSyncAsync(clearCloudData: true);
            Assert.True(off!.CloudDataCleared);
            Assert.False((await grpc.GetCloudSyncStatusAsync())!.SyncWithCloud);
            // Clearing changed the cloud list, so the version taken from the second preview no
            // longer matches and enabling with it reports VersionMismatch.
            Assert.True((await grpc.EnableCloudSyncAsync(false, after.CloudDataVersion)).VersionMismatch);
        }
        finally
        {
            await grpc.RemoveCloudApiAsync("localfolder", folder, permanent: false);
            Directory.Delete(folder);
            await grpc.LogoutAsync();
        }
    }
}
