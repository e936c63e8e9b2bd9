/*
 * Logs in to a WebDAV server with a unique address and finds the resulting cloud through
 * CloudAccountsViewModel. It then saves changed API settings and checks that they read back equal,
 * and that a save under an unknown user name fails with a message. The cloud is removed,
 * non-permanently, at the end.
 */
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using FenleNoSrv.Protos;
using Xunit;

namespace FenleNo.Tests.Backups;

/// <summary>
/// A cloud's configuration as CloudAccountsPage.Card_ConfigureRequested reads it for
/// CloudConfigDialog and saves the dialog's Result.
/// </summary>
[Collection("Backend")]
public class CloudConfigTests(BackendFixture backend)
{
    [Fact]
    public async Task ACloudsConfigurationSavedIsReadBackAndAnUnknownAccountIsRefused()
    {
        ShellSession.Connect(backend);
        var grpc = ShellSession.Grpc;
        var server = $"https://dav{Guid.NewGuid():N}.example.com/dav";
        Assert.True((await grpc.LoginWebDavAsync(server, "me", "pw", false)).Success);
        var clouds = new CloudAccountsViewModel();
        await clouds.LoadAsync();
        // The cloud is matched by its user name ending in the unique server address, the one part
        // of it the test controls.
        var cloud = Assert.Single(clouds.CloudApis, c => c.UserName.EndsWith(server));

        var config = (await grpc.GetCloudApiConfigAsync(cloud.CloudName, cloud.UserName))!;
        config.MaxDownloadThreads = 8;
        config.MaxQueriesPerSecond = 2.5;
        config.CustomUserAgent = "agent";
        config.ApiProxy = new ProxyInfo { ProxyType = ProxyType.Http, Host = "127.0.0.1", Port = 3128, Username = "", Password = "" };
        Assert.True((await grpc.SetCloudApiConfigAsync(cloud.CloudName, cloud.UserName, config)).Success);
        Assert.Equal(config, await grpc.GetCloudApiConfigAsync(cloud.CloudName, cloud.UserName));

        // "nobody" is not an account of this cloud, so this save must fail with a non-empty error.
        var (ok, error) = await grpc.SetCloudApiConfigAsync(cloud.CloudName, "nobody", config);
        Assert.False(ok);
        Assert.NotEmpty(error);
        await clouds.RemoveAsync(cloud, permanent: false);
    }
}
