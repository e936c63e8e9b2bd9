/*
 * Drives one API token through its whole life on a connected backend: ApiTokensViewModel creates
 * it, and the test finds it in the Tokens list by the token string the backend generated. The
 * token is then edited and removed, and a second removal is refused and leaves a status message.
 * Each assert reads vm.Tokens right after its call, so every call has to leave that list updated.
 */
using FenleNo.Core.Models;
using FenleNo.Tests.Backend;
using FenleNo.Tests.Shell;
using FenleNo.ViewModels;
using Xunit;

namespace FenleNo.Tests.Settings;

/// <summary>API tokens through ApiTokensViewModel with what ApiTokenDialog hands back, as ApiTokensPage calls it.</summary>
[Collection("Backend")]
public class ApiTokensTests(BackendFixture backend)
{
    [Fact]
    public async Task ATokenIsCreatedWithItsSecretEditedAndRemovedAndAnUnknownOneIsRefused()
    {
        ShellSession.Connect(backend);
        var vm = new ApiTokensViewModel();
        // A GUID suffix keeps this name apart from tokens left on the shared backend by other
        // tests.
        var name = $"token{Guid.NewGuid():N}";

        var created = await vm.CreateAsync(new ApiToken { Name = name, RootDir = "/share", ExpiresIn = 3600, Permissions = new ApiTokenPermissions() });
        Assert.NotEmpty(created!.Token);
        // The generated token string is the key here, and Assert.Single fails if the list holds it
        // zero times or twice.
        var listed = Assert.Single(vm.Tokens, t => t.Token == created.Token);
        Assert.Equal((name, "/share", 3600UL), (listed.Name, listed.RootDir, listed.ExpiresIn));

        // Editing keeps the token and turns the expiry off.
        Assert.True(await vm.ModifyAsync(new ApiToken { Token = created.Token, Name = name + "-2", RootDir = "/", ExpiresIn = 0, Permissions = listed.Permissions }));
        var edited = Assert.Single(vm.Tokens, t => t.Token == created.Token);
        Assert.Equal((name + "-2", true), (edited.Name, edited.NeverExpires));

        Assert.True(await vm.RemoveAsync(created.Token));
        Assert.DoesNotContain(vm.Tokens, t => t.Token == created.Token);
        // Removing the same token again returns false and sets StatusMessage.
        Assert.False(await vm.RemoveAsync(created.Token));
        Assert.NotEmpty(vm.StatusMessage);
    }
}
