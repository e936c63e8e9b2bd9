/*
 * Saves a WebDAV server config through the gRPC client and loads it into WebDavViewModel. A user
 * then goes through an add, a refused duplicate add, a disable by toggle and a removal. The view
 * model reloads from the backend before the final check.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Settings;

/// <summary>The WebDAV page's server settings and users through WebDavViewModel, as WebDavPage calls it.</summary>
[Collection("Backend")]
public class WebDavTests(BackendFixture backend)
{
    [Fact]
    public async Task ServerSettingsAreReadBackAndAUserIsAddedRefusedTwiceDisabledAndRemoved()
    {
        ShellSession.Connect(backend);
        // What SaveConfigAsync sends from the page's switches.
        Assert.True((await ShellSession.Grpc.SetDavServerConfigAsync(new DavServerConfig
        {
            IsEnabled = true, EnableAnonymousAccess = true, AnonymousRootPath = "/public", AnonymousReadOnly = true,
        })).success);
        var vm = new WebDavViewModel();
        await vm.LoadAsync();
        // FenleNoAccountRootPath was not sent in the config, yet the test expects it to load as /.
        Assert.Equal((true, true, "/public", "/"), (vm.ServerEnabled, vm.EnableAnonymousAccess, vm.AnonymousRootPath, vm.FenleNoAccountRootPath));

        var user = new DavUser { UserName = $"dav{Guid.NewGuid():N}", Password = "pw", RootPath = "/share", IsEnabled = true };
        Assert.True((await vm.AddUserAsync(user)).ok);
        // Adding the same user name again returns ok false together with a message.
        var (again, message) = await vm.AddUserAsync(user);
        Assert.False(again);
        Assert.NotEmpty(message);

        // Toggling a user that was added as enabled leaves it disabled. The row is then looked up
        // again rather than reused.
        await vm.ToggleUserCommand.ExecuteAsync(Assert.Single(vm.Users, u => u.UserName == user.UserName));
        Assert.False(Assert.Single(vm.Users, u => u.UserName == user.UserName).IsEnabled);
        await vm.RemoveUserCommand.ExecuteAsync(vm.Users.Single(u => u.UserName == user.UserName));
        // Reloading means the removal is checked against the backend's list, not only the local
        // collection.
        await vm.LoadAsync();
        Assert.DoesNotContain(vm.Users, u => u.UserName == user.UserName);
    }
}
